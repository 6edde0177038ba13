/*
 * Runs patch_update.exe under mono in a game folder whose NEW_ launcher is a shell script that
 * writes its arguments to relaunched.txt. The test then checks that the old launcher now holds the
 * script's bytes, that the NEW_ file is gone, and that the updater's own arguments reached the
 * relaunched program.
 */
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace PatchLauncher.Tests
{
    public class PatchUpdateTests
    {
        [Fact]
        public void SwapsTheLauncherAndRelaunchesItWithTheSameArguments()
        {
            var folder = GameFolder.Create();
            var launcher = Path.Combine(folder, "BRAMEMEXPatchLauncher.exe");
            var newLauncher = Path.Combine(folder, "NEW_BRAMEMEXPatchLauncher.exe");
            File.WriteAllText(launcher, "old launcher");
            var script = Encoding.ASCII.GetBytes("#!/bin/sh\necho \"$@\" > relaunched.txt\n");
            File.WriteAllBytes(newLauncher, script);
            // The script must be executable, or the relaunch cannot run it.
            Process.Start("chmod", "+x \"" + newLauncher + "\"").WaitForExit();

            var update = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "patch_update.exe") + "\" --ReleaseChannel Beta")
            {
                WorkingDirectory = folder,
                UseShellExecute = false
            });
            Assert.True(update.WaitForExit(30000));

            var relaunched = Path.Combine(folder, "relaunched.txt");
            // The relaunched script can finish after the updater exits, so this polls for up to
            // 100 × 100 ms, about 10 seconds.
            for (var i = 0; i < 100 && !File.Exists(relaunched); i++)
                Thread.Sleep(100);
            Assert.Equal(script, File.ReadAllBytes(launcher));
            Assert.False(File.Exists(newLauncher));
            // Trim drops the newline that echo appends.
            Assert.Equal("--ReleaseChannel Beta", File.ReadAllText(relaunched).Trim());
        }
    }
}
