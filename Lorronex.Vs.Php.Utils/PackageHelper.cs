using System;
using Microsoft.Win32;

namespace Lorronex.Vs.Php.Utils
{
    /// <summary>
    /// The product's settings under HKEY_LOCAL_MACHINE\SOFTWARE\Lorronex\Vs.Php, which the
    /// installer writes: InstallDir (the install folder), and DeployTrace and DeployLevel for the
    /// FTP trace of the deploy connection.
    /// </summary>
    public class PackageHelper
    {
        public const string HKLMRootKeyName = @"SOFTWARE\Lorronex\Vs.Php";

        /// <summary>
        /// Null when the product's key is absent.
        /// </summary>
        public static RegistryKey GetHKLMRootKey()
        {
            return Registry.LocalMachine.OpenSubKey(HKLMRootKeyName);
        }

        /// <summary>
        /// Null when the key or its InstallDir value is absent.
        /// </summary>
        public static string GetInstallDir()
        {
            RegistryKey root = GetHKLMRootKey();
            if (root == null)
                return null;
            using (root)
            {
                return root.GetValue("InstallDir") as string;
            }
        }
    }
}
