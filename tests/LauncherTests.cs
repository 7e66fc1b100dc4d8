/*
 * Checks how the launcher hands a URL to a browser command. Each test writes a shell script that
 * stands in for the browser and echoes its arguments into url.txt. It then runs the launcher under
 * mono with a URL and either a browser command argument or, when that argument is null, the http
 * open command set in the registry. Finally it compares what the script recorded.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

// The tests share the registry, the loopback servers and the folders they point at.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Lorronex.Vs.Php.Tests
{
    public class LauncherTests
    {
        // Runs the launcher as its users do, under Mono, with a stand-in browser script that
        // records its arguments, and returns what it recorded.
        static string Launch(string dir, string url, string browserCommand)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lorronex.Vs.Php.BrowserLauncher.exe");
            string args = "\"" + exe + "\" " + url + (browserCommand == null ? "" : " \"" + browserCommand + "\"");
            using (Process p = Process.Start(new ProcessStartInfo("mono", args) { UseShellExecute = false }))
            {
                // Waiting at most a minute and requiring exit code 0 makes a hung or failing
                // launcher fail here instead of leaving url.txt missing or stale.
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            // Trim drops the newline that echo appends.
            return File.ReadAllText(Path.Combine(dir, "url.txt")).Trim();
        }

        static string WriteBrowser(string dir)
        {
            string script = Path.Combine(dir, "browser.sh");
            // "$@" joins every argument with single spaces and overwrites url.txt, so the test
            // sees which words the browser got and their order.
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(dir, "url.txt") + "\"\n");
            // The script is made executable so the launcher can start it directly by path.
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            return script;
        }

        [Fact]
        public void SecondArgumentCommandGetsTheUrlInPlaceOfPercentOne()
        {
            string dir = TestFolders.Create();
            string script = WriteBrowser(dir);

            Assert.Equal("-new http://127.0.0.1/a.php -last", Launch(dir, "http://127.0.0.1/a.php", script + " -new %1 -last"));
        }

        [Fact]
        public void SecondArgumentPathWithSpacesNamesTheBrowserWhole()
        {
            // The folder name holds a space, so the script path does too; the launcher must run it
            // as one path, and the script then records only the URL.
            string dir = Directory.CreateDirectory(Path.Combine(TestFolders.Create(), "my browser")).FullName;
            string script = WriteBrowser(dir);

            Assert.Equal("http://127.0.0.1/c.php", Launch(dir, "http://127.0.0.1/c.php", script));
        }

        [Fact]
        public void RegistryCommandWithoutPercentOneGetsTheUrlAppended()
        {
            string dir = TestFolders.Create();
            string script = WriteBrowser(dir);
            // This registry command has no %1, so the URL is expected after the existing -nohome
            // argument.
            using (new RegistryValue(Registry.ClassesRoot, @"http\shell\open\command", "", "\"" + script + "\" -nohome"))
            {
                Assert.Equal("-nohome http://127.0.0.1/b.php", Launch(dir, "http://127.0.0.1/b.php", null));
            }
        }
    }
}
