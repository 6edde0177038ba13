namespace Patch_Launcher {
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Text;

  public static class Replay {
    // The patch versions that recorded games can be played with; each one's files sit in Patchs\<Version>.
    public static readonly ReplayPatch[] Patchs = new[] { 4200, 4100, 4000, 3100, 3000, 2004, 2000, 1200, 1000 }
      .Select(version => new ReplayPatch(version)).ToArray();

    private static string EnabledFile => Path.Combine(Game.Paths[0], "Patchs", "Enabled.txt");

    // A recorded game is "l33t", a 4-byte length, then a zlib stream that begins with the game's version.
    public static int? ReadVersion(string path) {
      try {
        using(var file = File.OpenRead(path)) {
          var header = new byte[10];
          if(file.Read(header, 0, header.Length) != header.Length || Encoding.ASCII.GetString(header, 0, 4) != "l33t")
            return null;
          using(var reader = new BinaryReader(new DeflateStream(file, CompressionMode.Decompress)))
            return reader.ReadInt32();
        }
      } catch {
        return null;
      }
    }

    public class ReplayPatch {
      public ReplayPatch(int version) {
        this.Version = version;
      }

      public int Version { get; }

      // Setting it copies this version's files over the game folder and records it as the enabled one.
      public bool Enabled {
        get { return File.Exists(EnabledFile) && File.ReadAllText(EnabledFile) == this.Version.ToString(); }
        set {
          if(!value)
            return;
          var folder = Path.Combine(Game.Paths[0], "Patchs", this.Version.ToString());
          foreach(var file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories)) {
            var target = Path.Combine(Game.Paths[0], file.Substring(folder.Length + 1));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            File.Copy(file, target, true);
          }
          File.WriteAllText(EnabledFile, this.Version.ToString());
        }
      }
    }
  }
}
