using System;
using System.Windows.Forms;
using System.Diagnostics;
using Microsoft.Win32;

namespace Lorronex.Vs.Php.BrowserLauncher 
{
	public class Launcher
	{
		public Launcher()
		{
		}

		[STAThread]
		static void Main(string[] args)
		{
			try
			{
				//first, find our browser executable
				string browserExe, arguments = "";
				if(args.Length < 1)
				{
					return;	// not enough args
				}
				
				if(args.Length == 2)
				{
					// specifies an alternate browser to use
					browserExe = args[1];
				}
				else
				{
					using(RegistryKey urlHandlerKey = Registry.ClassesRoot.OpenSubKey(@"http\shell\open\command"))
						browserExe = (string) urlHandlerKey.GetValue(null);
				}
				
				int endquote;
				// A registry command looks like "C:\b\x.exe" -arg "%1"; the quoted path becomes
				// the executable and the rest the arguments.
				if (browserExe[0] == '\"')	//case where path is in quotes
				{
					endquote = browserExe.IndexOf('"', 1);
					if(endquote == -1)
					{
						throw new Exception("Invalid command: " + browserExe);
					}
					arguments = browserExe.Substring(endquote + 1);
					browserExe = browserExe.Substring(1, endquote - 1);
				}
				else
				{
					// A path with spaces whose quotes the shell has removed names the browser whole.
					int space = browserExe.IndexOf(' ');
					if(space > -1 && !System.IO.File.Exists(browserExe))
					{
						arguments = browserExe.Substring(space+1);
						browserExe = browserExe.Substring(0, space);
					}
				}
					
				// with a '%1' in the passed in arguments, use the URL given, otherwise
				// just append on the end.
				if(arguments.IndexOf("%1",0) >= 0)
				{
					arguments = arguments.Replace("%1", args[0]);
				}
				else
				{
					// Without a %1 placeholder the URL is appended after a space.
					arguments = arguments + " " + args[0];
				}
				
				Process launchedProc = new Process();
				launchedProc.StartInfo = new ProcessStartInfo(browserExe, arguments);
				DateTime startTime = DateTime.Now;
				launchedProc.Start();
				launchedProc.WaitForExit();
				
				// some browsers (Mozilla) don't keep the entire session within the started process
				// we must wait for the other browser processes
				TimeSpan runTime = launchedProc.ExitTime.Subtract(startTime);
				launchedProc.Close();
				// A launcher that exits within 10 seconds is taken to have handed the session to
				// an already running instance, so we wait on that instance by name instead.
				if(runTime.TotalSeconds < 10)
				{
					// process didn't run long, so we assume that it's a non-process-wrapping browser
					int slash = browserExe.LastIndexOf('\\');
					int dot = browserExe.LastIndexOf('.');
					// Process names exclude folder and extension, e.g. C:\b\firefox.exe gives
					// "firefox"; a name without an extension is kept whole.
					if(dot <= slash)
						dot = browserExe.Length;
					string proc = browserExe.Substring(slash+1, dot - slash - 1);
					Process[] procs = Process.GetProcessesByName(proc);
					if(procs.Length == 0)
					{
						// no other processes
						return;
					}
					// Only the first matching process is waited on; other instances with the same
					// name are not.
					procs[0].WaitForExit();
					foreach(Process p in procs)
						p.Close();
				}

			}
			catch(Exception e)
			{
				MessageBox.Show(e.Message, "VS.Php", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
