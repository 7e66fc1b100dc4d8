using System;
using Microsoft.Win32;
using System.Runtime.InteropServices; 

namespace Lorronex.Vs.Php.Utils
{
    /// <summary>
    /// COM clients locate this class by this fixed Guid, so changing it breaks existing
    /// registrations.
    /// </summary>
    [ComVisible(true)]
    [Guid("F87862AC-961E-43c2-9BD7-152FDF14918C")]
    public class BrowserTools : IBrowserTools
    {
        /// <summary>
        /// Retrieves the default browser. This is achieved by reading
        /// the registry.
        /// </summary>
        /// <exception cref="System.Exception">
        /// Can not determine default browser. Fail to find browser in registry.
        /// </exception>
        /// <returns>
        /// Returns an executable command string which may look as such:
        /// "C:\Program Files\Internet Explorer\iexplore.exe" -nohome
        /// </returns>
        public String GetDefaultBrowser()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(
                @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice");

            if (regKey == null)
            {
                // Firefox removes passive changes to its UserChoice key (it overwrites
                // it when it gets a chance) so we also use the less desirable
                // Classes\http\shell\open\command as a fallback.
                regKey = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command");
                if (regKey == null)
                {
                    throw new Exception(
                        "Can not determine default browser. Fail to find browser in registry.");
                }
                return regKey.GetValue("").ToString();
            }

            // The UserChoice ProgId names a class under HKEY_CLASSES_ROOT whose open command
            // launches the chosen browser.
            String progId = regKey.GetValue("ProgId").ToString();

            regKey = Registry.ClassesRoot.OpenSubKey(progId + @"\shell\open\command");

            if (regKey == null)
            {
                throw new Exception(
                    "Can not determine default browser. Fail to find ProdId " +
                    progId);
            }

            // An empty value name reads the key's default value. This is a full command line that
            // may carry quotes and arguments, not a bare path.
            return regKey.GetValue("").ToString();
        }

        /// <summary>
        /// Detects whether Firefox is installed
        /// </summary>
        /// <returns>
        /// Returns true if Firefox is installed, otherwise false.
        /// </returns>
        public Boolean IsFirefoxInstalled()
        {
            // Only the presence of the FirefoxURL class key counts as installed. The executable
            // itself is never checked.
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("FirefoxURL");

            if (regKey == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns full path of the Firefox executable. 
        /// </summary>
        /// <returns>
        /// E.g: "Applications\firefox.exe" "%1"; null when Firefox is not registered.
        /// </returns>
        public string GetFirefoxExe()
        {
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey("FirefoxURL\\shell\\open\\command");
            if (regKey == null)
            {
                return null;
            }

            // Like the other getters, this returns the raw command string, quotes and "%1"
            // included.
            return regKey.GetValue("").ToString();
        }

        /// <summary>
        /// Returns full path of the Internet Explorer executable.
        /// </summary>
        /// <returns>
        /// E.g: "Internet Explorer\iexplore.exe" -nohome; null when Internet Explorer is not
        /// registered.
        /// </returns>
        public string GetInternetExplorerExe()
        {
            RegistryKey regKey = Registry.ClassesRoot.OpenSubKey(
                "Applications\\iexplore.exe\\shell\\open\\command");
            if (regKey == null)
            {
                return null;
            }

            // The value is read from the Applications registration of iexplore.exe, not from the
            // default browser choice.
            return regKey.GetValue("").ToString();
        }
    }
}
