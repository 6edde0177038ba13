/*
 * Wraps System.IO.Compression's ZipArchive over a stream the caller provides. Open builds the
 * wrapper, ReadCentralDir lists the archive's entries, ExtractFile writes one entry out, and Close
 * disposes the archive while leaving the stream open.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace Patch_Launcher.Util {
	public class Zip {
		private ZipArchive _archive;

		public class ZipFileEntry {
			public string FilenameInZip;
			internal ZipArchiveEntry Entry;
		}

		public static Zip Open(Stream stream, FileAccess access) {
			// Any access other than Read opens the archive in Update mode, which needs a seekable,
			// writable stream. leaveOpen is true, so the stream outlives Close.
			return new Zip { _archive = new ZipArchive(stream, access == FileAccess.Read ? ZipArchiveMode.Read : ZipArchiveMode.Update, true) };
		}

		public List<ZipFileEntry> ReadCentralDir() {
			return _archive.Entries.Select(entry => new ZipFileEntry { FilenameInZip = entry.FullName, Entry = entry }).ToList();
		}

		// Writes the entry to path, over any file there; a folder entry creates the folder.
		public bool ExtractFile(ZipFileEntry entry, string path) {
			try {
				// Names that end in "/" are folder entries, such as "RM3/", and they have no
				// content to copy.
				if (entry.FilenameInZip.EndsWith("/")) {
					Directory.CreateDirectory(path);
					return true;
				}
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var input = entry.Entry.Open())
				using (var output = File.Create(path))
					input.CopyTo(output);
				return true;
			} catch {
				return false;
			}
		}

		public void Close() {
			_archive.Dispose();
		}
	}
}
