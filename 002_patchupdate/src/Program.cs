using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace patch_update
{
    /// <summary>
    /// Swaps in a downloaded launcher: stops the running copy, deletes the old file, renames the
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
            
            // Only the first matching process is stopped; a second running copy would keep the
            // file locked and the delete loop below would spin.
            Process targetProcess = Process.GetProcessesByName("BRAMEMEXPatchLauncher").FirstOrDefault();
            if (targetProcess != null)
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
                // Retries every 100 ms until the old file is gone, because a killed process can
                // hold the file briefly; this has no timeout.
                while (File.Exists(_launcherPath))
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
                
                // Arguments are rejoined with spaces and no quoting, so an argument containing a
                // space arrives split.
                string[] commands = Environment.GetCommandLineArgs().Skip(1).ToArray();
                Process newProcess = new Process
                {
                    StartInfo =
                    {
                        UseShellExecute = false,
                        FileName = _launcherPath,
                        Verb = "runas",
                        Arguments = string.Join(" ", commands)
                    }
                };
                
                try
                {
                    newProcess.Start();
                }
                catch { }
            }
            catch { }
        }
    }
}
