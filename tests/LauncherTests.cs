using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Lorronex.Vs.Php.Tests
{
    public class LauncherTests
    {
        // Runs the launcher as its users do, under Mono, and returns what the stand-in browser
        // script recorded as its arguments.
        static string Launch(string url, string browserCommand, string record)
        {
            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Lorronex.Vs.Php.BrowserLauncher.exe");
            string args = "\"" + exe + "\" " + url + (browserCommand == null ? "" : " \"" + browserCommand + "\"");
            ProcessStartInfo psi = new ProcessStartInfo("mono", args) { UseShellExecute = false };
            using (Process p = Process.Start(psi))
            {
                Assert.True(p.WaitForExit(60000));
                Assert.Equal(0, p.ExitCode);
            }
            return File.ReadAllText(record).Trim();
        }

        static string WriteBrowser(string dir)
        {
            string script = Path.Combine(dir, "browser.sh");
            File.WriteAllText(script, "#!/bin/sh\necho \"$@\" > \"" + Path.Combine(dir, "url.txt") + "\"\n");
            Process.Start("chmod", "+x \"" + script + "\"").WaitForExit();
            return script;
        }

        [Fact]
        public void SecondArgumentCommandGetsTheUrlInPlaceOfPercentOne()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string script = WriteBrowser(dir);

            string got = Launch("http://127.0.0.1/a.php", script + " -new %1 -last", Path.Combine(dir, "url.txt"));

            Assert.Equal("-new http://127.0.0.1/a.php -last", got);
        }

        [Fact]
        public void RegistryCommandWithoutPercentOneGetsTheUrlAppended()
        {
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            string script = WriteBrowser(dir);
            RegistryKey key = Registry.ClassesRoot.CreateSubKey(@"http\shell\open\command");
            object old = key.GetValue("");
            key.SetValue("", "\"" + script + "\" -nohome");
            key.Flush();
            try
            {
                string got = Launch("http://127.0.0.1/b.php", null, Path.Combine(dir, "url.txt"));
                Assert.Equal("-nohome http://127.0.0.1/b.php", got);
            }
            finally
            {
                if (old == null) key.DeleteValue(""); else key.SetValue("", old);
                key.Close();
            }
        }
    }
}
