using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace patch_update
{
    /// <summary>
    /// Swaps in a downloaded launcher: stops the running copies, deletes the old file, renames the
    /// new one, then relaunches it with this process's arguments.
    /// </summary>
    class Program
    {
        private static string _launcherPath;
        private static string _newLauncherPath;
        
        static void Main(string[] args)
        {
            _launcherPath = "BRAMEMEXPatchLauncher.exe";
            _newLauncherPath = "NEW_BRAMEMEXPatchLauncher.exe";
            
            // Every running copy is stopped, so that none keeps the file locked.
            foreach (Process targetProcess in Process.GetProcessesByName("BRAMEMEXPatchLauncher"))
            {
                try
                {
                    targetProcess.Kill();
                    targetProcess.WaitForExit();
                }
                catch { }
            }
            
            ReplaceLauncher();
        }
        
        private static void ReplaceLauncher()
        {
            try
            {
                // Retries every 100 ms for up to 10 seconds until the old file is gone, because a killed
                // process can hold the file briefly; past that, the move below fails and says why.
                for (int tries = 0; File.Exists(_launcherPath) && tries < 100; tries++)
                {
                    try
                    {
                        File.Delete(_launcherPath);
                    }
                    catch
                    {
                        Thread.Sleep(100);
                    }
                }
                
                // Paths are relative, so both files must sit in the current working directory.
                File.Move(_newLauncherPath, _launcherPath);
                
                while (File.Exists(_newLauncherPath))
                {
                    Thread.Sleep(100);
                }
                
                // Each argument is quoted, doubling the backslashes before a quote or the end, so that
                // an argument containing a space arrives whole.
                string[] arguments = Environment.GetCommandLineArgs().Skip(1)
                    .Select(argument => "\"" + Regex.Replace(Regex.Replace(argument, @"(\\*)""", "$1$1\\\""), @"(\\+)$", "$1$1") + "\"").ToArray();
                Process newProcess = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        FileName = _launcherPath,
                        Verb = "runas",
                        Arguments = string.Join(" ", arguments)
                    }
                };
                
                newProcess.Start();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.Message);
                Environment.ExitCode = 1;
            }
        }
    }
}
