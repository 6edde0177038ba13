using System;
using System.IO;
using Patch_Launcher;
using Xunit;

// The tests point Game.Paths at folders of their own, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PatchLauncher.Tests
{
    static class GameFolder
    {
        // A new empty game folder, made the launcher's Game.Paths[0].
        public static string Create()
        {
            var folder = Path.Combine(Path.GetTempPath(), "patch-launcher-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Game.Paths[0] = folder;
            return folder;
        }
    }
}
