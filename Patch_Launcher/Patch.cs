namespace Patch_Launcher {
  using System.IO;

  public static class Patch {
    private static string VersionFile => Path.Combine(Game.Paths[0], "BRAMEMEX Patch Version.txt");

    // The installed patch version; null when none is recorded.
    public static string Version {
      get { return File.Exists(VersionFile) ? File.ReadAllText(VersionFile).Trim() : null; }
      set { File.WriteAllText(VersionFile, value); }
    }
  }
}
