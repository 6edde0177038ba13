/*
 * Checks the install steps: Zip extracts an update archive into the game folder, including its
 * folder entries, replaces older files, and returns false where it cannot write. Patch.Version
 * stores and reads back the installed version.
 */
using System.IO;
using System.IO.Compression;
using System.Text;
using Patch_Launcher;
using Patch_Launcher.Util;
using Xunit;

namespace PatchLauncher.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Builds an in-memory zip with an empty folder entry first and then one file.
        /// PatchServiceTests also uses it to stock the service folder.
        /// </summary>
        public static byte[] MakeZip(string fileName, byte[] fileBytes, string folderEntry)
        {
            var memory = new MemoryStream();
            // leaveOpen is true, so disposing the archive writes its central directory into memory
            // before the bytes are read.
            using (var archive = new ZipArchive(memory, ZipArchiveMode.Create, true))
            {
                archive.CreateEntry(folderEntry);
                using (var entry = archive.CreateEntry(fileName).Open())
                    entry.Write(fileBytes, 0, fileBytes.Length);
            }
            return memory.ToArray();
        }

        [Fact]
        public void ExtractsTheUpdateIntoTheGameFolderAndStoresItsVersion()
        {
            var folder = GameFolder.Create();
            var bytes = Encoding.UTF8.GetBytes("<strings/>");
            var zip = Zip.Open(new MemoryStream(MakeZip("Data/strings.xml", bytes, "RM3/")), FileAccess.Read);
            // A fresh folder has no version file, so Version is null.
            Assert.Null(Patch.Version);

            // As MainWindow.InstallUpdate does.
            var list = zip.ReadCentralDir();
            foreach (var fileEntry in list)
                Assert.True(zip.ExtractFile(fileEntry, Path.Combine(Game.Paths[0], fileEntry.FilenameInZip)));
            zip.Close();
            Patch.Version = "4.2.0.1";

            // The archive holds two entries: the folder entry and the file.
            Assert.Equal(2, list.Count);
            Assert.Equal(bytes, File.ReadAllBytes(Path.Combine(folder, "Data", "strings.xml")));
            Assert.True(Directory.Exists(Path.Combine(folder, "RM3")));
            Assert.Equal("4.2.0.1", Patch.Version);
        }

        [Fact]
        public void ExtractFileOverwritesAFileAndFailsWhereItCantWrite()
        {
            var folder = GameFolder.Create();
            var target = Path.Combine(folder, "Data", "strings.xml");
            Directory.CreateDirectory(Path.Combine(folder, "Data"));
            // The old text is longer than the new one, so the check shows that the file is
            // truncated rather than only overwritten at its start.
            File.WriteAllText(target, "an older and longer file");
            var zip = Zip.Open(new MemoryStream(MakeZip("Data/strings.xml", Encoding.UTF8.GetBytes("new"), "Data/")), FileAccess.Read);
            var file = zip.ReadCentralDir().Find(entry => entry.FilenameInZip == "Data/strings.xml");

            Assert.True(zip.ExtractFile(file, target));
            Assert.Equal("new", File.ReadAllText(target));
            // Data already exists as a folder, so File.Create on that path throws, and ExtractFile
            // returns false.
            Assert.False(zip.ExtractFile(file, Path.Combine(folder, "Data")));
        }
    }
}
