/*
 * Registers a project with IIS FastCGI by filling an embedded XML template with the install and
 * project paths, writing it to a temp file, and running appcmd from an elevated temporary .cmd
 * script that reads that file as its input. RegisterProject waits for the script to exit. On a
 * nonzero exit code, a second template is filled the same way and shown in a dialog. GetResource
 * reads the embedded resources as text.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using System.Text;

namespace Lorronex.Vs.Php.Utils.IIS
{
    public class FastCgiHelper
    {
        public void RegisterProject(string projectDir)
        {
            string cmd = GetResource("Lorronex.Vs.Php.Utils.IIS.fastCgi.xml");
            string installDir = PackageHelper.GetInstallDir();

            // Escape keeps the paths valid inside the XML, so a folder named "A&B" is inserted as
            // "A&amp;B".
            cmd = cmd.Replace("$$INSTALLDIR$$", System.Security.SecurityElement.Escape(installDir));
            cmd = cmd.Replace("$$PROJECTDIR$$", System.Security.SecurityElement.Escape(projectDir));

            FileInfo tmpInput = new FileInfo(System.IO.Path.GetTempFileName());

            FileStream fileStream = tmpInput.OpenWrite();

            byte[] toWrite = System.Text.Encoding.UTF8.GetBytes(cmd);
            fileStream.Write(toWrite, 0, toWrite.Length);
            fileStream.Close();

            // GetTempFileName creates an empty file, and the script is a second file with ".cmd"
            // appended to that name, so both must be deleted afterwards.
            string tmpName = System.IO.Path.GetTempFileName();
            FileInfo tmpShell = new FileInfo(tmpName + ".cmd");
            fileStream = tmpShell.OpenWrite();

            // The XML file is redirected into appcmd's standard input, and it is quoted so temp
            // paths with spaces still work.
            string cmdLine = String.Format(
                @"{0} set config /in < ""{1}""",
                Environment.ExpandEnvironmentVariables(
                    @"%windir%\system32\inetsrv\appcmd.exe"),
                    tmpInput.FullName);

            toWrite = System.Text.Encoding.UTF8.GetBytes(cmdLine);
            fileStream.Write(toWrite, 0, toWrite.Length);
            fileStream.Close();

            Process p = new Process();

            p.StartInfo.FileName = tmpShell.FullName;
            // The "runas" verb only takes effect through shell execution.
            p.StartInfo.UseShellExecute = true;

            // By default windows 7 and Vista do not permit users to execute
            // these commands without being elevated.
            p.StartInfo.Verb = "runas";

            // Just in case.
            p.StartInfo.CreateNoWindow = true;

            // The temp files are deleted only after the elevated process has exited, because it
            // still reads them while running, or when it could not be started.
            try
            {
                p.Start();
                p.WaitForExit();
            }
            finally
            {
                tmpShell.Delete();
                tmpInput.Delete();
                File.Delete(tmpName);
            }

            // This is only reached after the process has run and exited, because a failed Start
            // throws out of the try.
            if (p.ExitCode != 0)
            {
                string cmd2 = GetResource("Lorronex.Vs.Php.Utils.IIS.fastCgiExample.xml");

                cmd2 = cmd2.Replace("$$INSTALLDIR$$", System.Security.SecurityElement.Escape(installDir));
                cmd2 = cmd2.Replace("$$PROJECTDIR$$", System.Security.SecurityElement.Escape(projectDir));

                FastCGIRegistrationFormHelper helper =
                    new FastCGIRegistrationFormHelper(cmd2);

                helper.ShowDialog();
            }
        }

        /// <summary>
        /// Retrieves a resource file.
        /// </summary>
        /// <param name="resourceName">
        /// The name of the resource.
        /// </param>
        /// <returns></returns>
        public static string GetResource(String resourceName)
        {
            Stream stream;
            Assembly assembly = Assembly.GetExecutingAssembly();

            // GetManifestResourceStream returns null for an unknown name, and the StreamReader
            // constructor then throws.
            stream = assembly.GetManifestResourceStream(resourceName);

            TextReader tr = new StreamReader(stream);
            string content = tr.ReadToEnd();
            tr.Close();

            return content;
        }
    }
}
