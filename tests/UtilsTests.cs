/*
 * Tests the registry-based browser lookup in BrowserTools, IIS7Manager against an
 * applicationHost.config built for each test, and the FastCGI XML templates that FastCgiHelper
 * returns. Registry values are set through RegistryValue, which puts the old value back on
 * disposal. Leftover keys are then deleted by hand. IIS7Manager tests point the windir environment
 * variable at a temporary folder in the constructor and restore it in Dispose. Many asserts build
 * a new IIS7Manager so that they check what was saved to disk, not what one instance holds in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Lorronex.Vs.Php.Utils;
using Lorronex.Vs.Php.Utils.IIS;
using Microsoft.Win32;
using Xunit;

namespace Lorronex.Vs.Php.Tests
{
    public class BrowserToolsTests
    {
        /// <summary>
        /// Per-user http association; the tests expect its ProgId value to be consulted before the
        /// machine-wide http command.
        /// </summary>
        const string UserChoice = @"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice";

        [Fact]
        public void DefaultBrowserComesFromTheUserChoiceProgIdElseFromTheHttpCommand()
        {
            // Both the ProgId's command and the plain http command are set, so the first assert
            // can tell which one GetDefaultBrowser picked.
            using (new RegistryValue(Registry.ClassesRoot, @"TestBrowserURL\shell\open\command", "", "\"/opt/tb/tb.exe\" \"%1\""))
            using (new RegistryValue(Registry.ClassesRoot, @"http\shell\open\command", "", "/opt/fallback.exe -nohome"))
            {
                using (new RegistryValue(Registry.CurrentUser, UserChoice, "ProgId", "TestBrowserURL"))
                {
                    Assert.Equal("\"/opt/tb/tb.exe\" \"%1\"", new BrowserTools().GetDefaultBrowser());
                }
                // Disposing RegistryValue removes only the ProgId value and leaves the UserChoice
                // key, so the key tree is deleted to reach the http fallback; false suppresses the
                // error when the key is absent.
                Registry.CurrentUser.DeleteSubKeyTree(UserChoice, false);

                Assert.Equal("/opt/fallback.exe -nohome", new BrowserTools().GetDefaultBrowser());
            }
        }

        [Fact]
        public void UserChoiceNamingAnUnknownProgIdThrows()
        {
            using (new RegistryValue(Registry.CurrentUser, UserChoice, "ProgId", "NoSuchProgId"))
            {
                // Assert.Throws matches the exact type Exception, not a subclass, and the message
                // must name the unresolved ProgId.
                Exception e = Assert.Throws<Exception>(() => new BrowserTools().GetDefaultBrowser());
                Assert.Contains("NoSuchProgId", e.Message);
            }
            Registry.CurrentUser.DeleteSubKeyTree(UserChoice, false);
        }

        [Fact]
        public void FirefoxAndInternetExplorerCommandsAreReadFromTheirClassesOrNullWithoutThem()
        {
            // Deleting first makes the absent case hold whatever the machine had registered
            // beforehand.
            Registry.ClassesRoot.DeleteSubKeyTree("FirefoxURL", false);
            Registry.ClassesRoot.DeleteSubKeyTree(@"Applications\iexplore.exe", false);
            Assert.False(new BrowserTools().IsFirefoxInstalled());
            Assert.Null(new BrowserTools().GetInternetExplorerExe());

            using (new RegistryValue(Registry.ClassesRoot, @"FirefoxURL\shell\open\command", "", "\"/opt/firefox/firefox.exe\" \"%1\""))
            using (new RegistryValue(Registry.ClassesRoot, @"Applications\iexplore.exe\shell\open\command", "", "\"/opt/ie/iexplore.exe\" -nohome"))
            {
                BrowserTools tools = new BrowserTools();
                Assert.True(tools.IsFirefoxInstalled());
                Assert.Equal("\"/opt/firefox/firefox.exe\" \"%1\"", tools.GetFirefoxExe());
                Assert.Equal("\"/opt/ie/iexplore.exe\" -nohome", tools.GetInternetExplorerExe());
            }
            // The key created by RegistryValue outlives its disposal, so it is removed here.
            Registry.ClassesRoot.DeleteSubKeyTree("FirefoxURL", false);
        }
    }

    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets new temporary folders and an
    /// unchanged config file.
    /// </summary>
    public class IIS7ManagerTests : IDisposable
    {
        /// <summary>
        /// Temporary folder that the windir variable points to while the test runs.
        /// </summary>
        readonly string windir;
        /// <summary>
        /// Physical path shared by all three sites in the config.
        /// </summary>
        readonly string root;
        /// <summary>
        /// Folder of the test binaries without a trailing separator, passed as the install
        /// directory.
        /// </summary>
        readonly string installDir;
        /// <summary>
        /// Previous windir value, put back in Dispose.
        /// </summary>
        readonly string oldWindir;

        public IIS7ManagerTests()
        {
            windir = TestFolders.Create();
            root = TestFolders.Create();
            installDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\');
            string config = Path.Combine(windir, "system32", "inetsrv", "config");
            Directory.CreateDirectory(config);
            // The three sites cover the binding cases checked by the root URL test: http on port
            // 80 with no host, https on 8443 with a host, and http on 443 with an IP. handlers
            // starts locked with Deny, and fastCgi holds one application with no arguments.
            File.WriteAllText(Path.Combine(config, "applicationHost.config"),
@"<?xml version=""1.0"" encoding=""UTF-8""?>
<configuration>
  <configSections>
    <sectionGroup name=""system.webServer"">
      <section name=""handlers"" overrideModeDefault=""Deny"" />
    </sectionGroup>
  </configSections>
  <system.applicationHost>
    <sites>
      <site name=""Default Web Site"" id=""1"">
        <application path=""/"">
          <virtualDirectory path=""/"" physicalPath=""" + root + @""" />
        </application>
        <bindings><binding protocol=""http"" bindingInformation=""*:80:"" /></bindings>
      </site>
      <site name=""Shop"" id=""2"">
        <application path=""/""><virtualDirectory path=""/"" physicalPath=""" + root + @""" /></application>
        <bindings><binding protocol=""https"" bindingInformation=""*:8443:shop.local"" /></bindings>
      </site>
      <site name=""Intranet"" id=""3"">
        <application path=""/""><virtualDirectory path=""/"" physicalPath=""" + root + @""" /></application>
        <bindings><binding protocol=""http"" bindingInformation=""10.0.0.5:443:"" /></bindings>
      </site>
    </sites>
  </system.applicationHost>
  <system.webServer>
    <fastCgi>
      <application fullPath=""C:\php\php-cgi.exe"" />
    </fastCgi>
  </system.webServer>
</configuration>");
            oldWindir = Environment.GetEnvironmentVariable("windir");
            // Set only after the config exists under the new windir, so any manager created later
            // reads this file.
            Environment.SetEnvironmentVariable("windir", windir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("windir", oldWindir);
        }

        [Fact]
        public void SitesAreListedWithIdAndName()
        {
            // Sites yields id and name pairs in document order.
            Assert.Equal(new[]
            {
                new KeyValuePair<long, string>(1, "Default Web Site"),
                new KeyValuePair<long, string>(2, "Shop"),
                new KeyValuePair<long, string>(3, "Intranet"),
            }, new IIS7Manager(installDir).Sites);
        }

        [Fact]
        public void VirtualDirectoryIsCreatedThenEditedAndNamesInUseAreUnavailable()
        {
            string blog = TestFolders.Create();
            string blog2 = TestFolders.Create();
            // A folder that already exists under the site root counts as in use even though the
            // config has no entry for it.
            Directory.CreateDirectory(Path.Combine(root, "taken"));
            IIS7Manager manager = new IIS7Manager(installDir);
            Assert.True(manager.IsVirtualDirAvailable(1, "blog"));
            Assert.False(manager.IsVirtualDirAvailable(1, "taken"));

            manager.CreateVirtualDirectory(1, "blog", blog);

            Assert.False(manager.IsVirtualDirAvailable(1, "blog"));
            // A new instance rereads the file, which shows that CreateVirtualDirectory saved its
            // change.
            Assert.Equal(blog, new IIS7Manager(installDir).GetVirtualDirectoryPath(1, "/blog"));

            // Creating the same name again replaces its path, and the trailing backslash is
            // expected to be dropped, as the next assert shows.
            new IIS7Manager(installDir).CreateVirtualDirectory(1, "blog", blog2 + "\\");

            IIS7Manager reread = new IIS7Manager(installDir);
            Assert.Equal(blog2, reread.GetVirtualDirectoryPath(1, "/blog"));
            Assert.Null(reread.GetVirtualDirectoryPath(1, "/none"));
            // GetVirtualDirectories returns path and name pairs whose physical path matches the
            // given folder.
            Assert.Equal(new[] { new KeyValuePair<string, string>("/blog", "blog") }, reread.GetVirtualDirectories(1, blog2));
            // A trailing backslash on the queried folder still matches, and the site root is
            // reported with "/" as both path and name.
            Assert.Equal(new[] { new KeyValuePair<string, string>("/", "/") }, reread.GetVirtualDirectories(1, root + "\\"));
        }

        [Fact]
        public void VirtualNamesWithSlashesAndUnknownSitesAreRefused()
        {
            IIS7Manager manager = new IIS7Manager(installDir);
            // A slash or a backslash in a name raises a plain Exception instead of returning
            // false.
            Assert.Throws<Exception>(() => manager.IsVirtualDirAvailable(1, "a/b"));
            Assert.Throws<Exception>(() => manager.IsVirtualDirAvailable(1, "a\\b"));
            Assert.Equal("Invalid site id", Assert.Throws<Exception>(() => manager.GetRootUrl(9, "/")).Message);
            // Site 9 does not exist; the failure surfaces with this message prefix.
            Assert.StartsWith("Fail to create virtual directory.",
                Assert.Throws<Exception>(() => manager.CreateVirtualDirectory(9, "x", root)).Message);
        }

        [Fact]
        public void ConfigureWebOnTheSiteRootWritesWebConfigFromTheTemplateAndBacksUpTheOldOne()
        {
            IIS7Manager manager = new IIS7Manager(installDir);
            File.WriteAllText(Path.Combine(root, "web.config"), "old");

            // The handler value uses the "path|arguments" form and is expected verbatim in
            // scriptProcessor, with every $$ placeholder of the template filled.
            manager.ConfigureWeb(1, "/", root, @"C:\php\php-cgi.exe|-c shop");

            string written = File.ReadAllText(Path.Combine(root, "web.config"));
            Assert.Contains(@"scriptProcessor=""C:\php\php-cgi.exe|-c shop""", written);
            Assert.DoesNotContain("$$", written);
            // The previous web.config content is kept as web.config.old.
            Assert.Equal("old", File.ReadAllText(Path.Combine(root, "web.config.old")));
        }

        [Fact]
        public void ConfiguredFastCgiIsListedByItsProjectFolderUnlessItLiesInTheInstallDir()
        {
            IIS7Manager manager = new IIS7Manager(@"C:\Lorronex");
            // Of the two entries, one lies outside the install directory and one inside it.
            manager.ConfigureFastCgi(@"C:\php\php-cgi.exe", "-c shop", @"C:\sites\shop");
            manager.ConfigureFastCgi(@"C:\Lorronex\PHP 5.3\php-cgi.exe", "-c own", @"C:\Lorronex\own");

            IIS7Manager reread = new IIS7Manager(@"C:\Lorronex");
            // Only the entry outside C:\Lorronex is listed, keyed "fullPath|arguments" and named
            // after the last folder of its project directory: C:\sites\shop gives "shop". The
            // entry without arguments that was already in the config is not listed either.
            Assert.Equal(new[] { new KeyValuePair<string, string>(@"C:\php\php-cgi.exe|-c shop", "shop") }, reread.FastCGI);
            Assert.Equal(@"C:\sites\shop", reread.GetFastCGIPHPRC("shop"));
            // For the entry inside the install directory, PHPRC is expected to be the install
            // directory itself, not C:\Lorronex\own.
            Assert.Equal(@"C:\Lorronex", reread.GetFastCGIPHPRC("own"));
        }

        [Fact]
        public void RootUrlLeavesOutOnlyTheProtocolsOwnPort()
        {
            IIS7Manager manager = new IIS7Manager(installDir);
            // "*:80:" under http drops the default port, and the empty host becomes 127.0.0.1.
            Assert.Equal("http://127.0.0.1/", manager.GetRootUrl(1, "/"));
            // A port other than 443 stays for https, and "blog" is joined after a single slash.
            Assert.Equal("https://shop.local:8443/blog", manager.GetRootUrl(2, "blog"));
            // 443 is not http's own port, so it stays in the URL.
            Assert.Equal("http://10.0.0.5:443/", manager.GetRootUrl(3, "/"));
        }

        [Fact]
        public void IISIsConfiguredOnceHandlersAreUnlockedAndFastCgiRunsFromTheInstallDir()
        {
            // IsFastCgiConfigured is expected to compare against this InstallDir value; after
            // disposal it no longer holds, as the final assert shows.
            using (new RegistryValue(Registry.LocalMachine, PackageHelper.HKLMRootKeyName, "InstallDir", @"C:\Lorronex"))
            {
                IIS7Manager manager = new IIS7Manager(@"C:\Lorronex");
                Assert.False(manager.IsIISConfigured());

                // Unlocking handlers alone is not enough for IsIISConfigured.
                manager.OverrideHandler();
                Assert.False(new IIS7Manager(@"C:\Lorronex").IsIISConfigured());

                // php-cgi under the install directory with empty arguments completes the
                // configuration.
                manager.ConfigureFastCgi(@"C:\Lorronex\PHP 5.3\php-cgi.exe", "", @"C:\sites\shop");
                IIS7Manager reread = new IIS7Manager(@"C:\Lorronex");
                Assert.True(reread.IsFastCgiConfigured());
                Assert.True(reread.IsIISConfigured());
            }
            Assert.False(new IIS7Manager(@"C:\Lorronex").IsFastCgiConfigured());
        }
    }

    public class FastCgiHelperTests
    {
        [Fact]
        public void RegistrationTemplateAndExampleAgreeWithConfigureFastCgi()
        {
            // Both embedded templates must satisfy the same checks.
            foreach (string name in new[] { "Lorronex.Vs.Php.Utils.IIS.fastCgi.xml", "Lorronex.Vs.Php.Utils.IIS.fastCgiExample.xml" })
            {
                // Placeholders are filled with sample paths, then the asserts check that fullPath
                // lies under the install directory, that PHPRC equals the project directory and
                // that instanceMaxRequests is 10000.
                string filled = FastCgiHelper.GetResource(name)
                    .Replace("$$INSTALLDIR$$", @"C:\Lorronex").Replace("$$PROJECTDIR$$", @"C:\sites\shop");
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(filled);
                XmlElement app = (XmlElement)doc.SelectSingleNode("//application");
                Assert.StartsWith(@"C:\Lorronex\", app.GetAttribute("fullPath"));
                Assert.Equal(@"C:\sites\shop", ((XmlElement)app.SelectSingleNode("environmentVariables/environmentVariable[@name='PHPRC']")).GetAttribute("value"));
                Assert.Equal("10000", app.GetAttribute("instanceMaxRequests"));
            }
        }
    }

    /// <summary>
    /// Sets a registry value for the length of a test and puts the old one back.
    /// </summary>
    sealed class RegistryValue : IDisposable
    {
        readonly RegistryKey key;
        readonly string name;
        readonly object old;

        public RegistryValue(RegistryKey hive, string path, string name, string value)
        {
            // CreateSubKey opens the key or creates it, so the value can be set even on a clean
            // machine.
            key = hive.CreateSubKey(path);
            this.name = name;
            // Read before overwriting; null means the value did not exist.
            old = key.GetValue(name);
            key.SetValue(name, value);
            // Flush commits the value before the code under test reads it.
            key.Flush();
        }

        public void Dispose()
        {
            // With no earlier value, only the value is deleted and the key stays, which is why
            // tests remove key trees themselves.
            if (old == null) key.DeleteValue(name, false); else key.SetValue(name, old);
            key.Flush();
            key.Close();
        }
    }

    static class TestFolders
    {
        public static string Create()
        {
            // The "N" format gives 32 hex digits with no hyphens, so each call gets its own
            // folder; FullName returns its absolute path.
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "lorronex-" + Guid.NewGuid().ToString("N"))).FullName;
        }
    }
}
