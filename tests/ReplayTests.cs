/*
 * Checks that Replay reads a game version from a recorded-game file and switches the game folder
 * to a stored patch. The file is built by hand: a four-byte marker, the inflated length, two
 * header bytes, then deflated data whose first four bytes are the version. Replay.Patchs entries
 * copy files when Enabled is set, and at most one stays enabled.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Patch_Launcher;
using Xunit;

namespace PatchLauncher.Tests
{
    public class ReplayTests
    {
        [Fact]
        public void ReadsTheVersionOfARecordedGame()
        {
            var folder = GameFolder.Create();
            // Payload is the Int32 4100 in machine byte order followed by 18 ASCII bytes, so
            // inflated.Length is 22.
            var inflated = BitConverter.GetBytes(4100).Concat(Encoding.ASCII.GetBytes("recorded game data")).ToArray();
            var recordedGame = new MemoryStream();
            recordedGame.Write(Encoding.ASCII.GetBytes("l33t"), 0, 4);
            recordedGame.Write(BitConverter.GetBytes(inflated.Length), 0, 4);
            recordedGame.Write(new byte[] { 0x78, 0x9C }, 0, 2);
            // leaveOpen is true so recordedGame stays usable for ToArray after disposal flushes
            // the compressed bytes.
            using (var deflate = new DeflateStream(recordedGame, CompressionMode.Compress, true))
                deflate.Write(inflated, 0, inflated.Length);
            var path = Path.Combine(folder, "game.age3Yrec");
            File.WriteAllBytes(path, recordedGame.ToArray());
            var notOne = Path.Combine(folder, "notes.age3Yrec");
            File.WriteAllText(notOne, "not a recorded game");

            Assert.Equal(4100, Replay.ReadVersion(path));
            // A plain text file with the same extension yields null instead of throwing.
            Assert.Null(Replay.ReadVersion(notOne));
        }

        [Fact]
        public void EnablingAPatchCopiesItsFilesAndRecordsIt()
        {
            var folder = GameFolder.Create();
            Directory.CreateDirectory(Path.Combine(folder, "Patchs", "4100", "Data"));
            File.WriteAllText(Path.Combine(folder, "Patchs", "4100", "age3f.exe"), "4100 executable");
            File.WriteAllText(Path.Combine(folder, "Patchs", "4100", "Data", "protoy.xml"), "4100 units");

            Replay.Patchs.First(patch => patch.Version == 4100).Enabled = true;

            // Files, including those in subfolders such as Data, land at the same relative path in
            // the game folder.
            Assert.Equal("4100 executable", File.ReadAllText(Path.Combine(folder, "age3f.exe")));
            Assert.Equal("4100 units", File.ReadAllText(Path.Combine(folder, "Data", "protoy.xml")));
            Assert.Equal(4100, Replay.Patchs.Single(patch => patch.Enabled).Version);
            // No Patchs/4000 folder exists, so enabling it throws; ThrowsAny also accepts derived
            // types such as DirectoryNotFoundException.
            Assert.ThrowsAny<IOException>(() => Replay.Patchs.First(patch => patch.Version == 4000).Enabled = true);
            // The failed attempt leaves 4100 as the only enabled patch.
            Assert.Equal(4100, Replay.Patchs.Single(patch => patch.Enabled).Version);
        }
    }
}
