/*
 * Finds the game folder and the game's user folder, tells whether any of the game's executables is
 * running, and marks each installed executable for the current user to run as administrator.
 */
namespace Patch_Launcher {
  using System;
  using System.IO;
  using System.Linq;
  using Microsoft.Win32;

  public static class Game {
    // The game's executables that the launcher starts.
    private static readonly string[] Executables = { "age3y", "age3f", "age3t", "age3xpmod" };

    // [0] the game folder, where the launcher runs from; [1] the game's user folder.
    public static readonly string[] Paths = {
      AppDomain.CurrentDomain.BaseDirectory,
      Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "My Games", "Age of Empires 3")
    };

    public static bool Running => Executables.Any(name => Util.Process.Running(name));

    public static void SetAppCompatFlagsAuto() {
      // CreateSubKey opens the Layers key and creates it if it is missing; it is under
      // HKEY_CURRENT_USER, so the user's own rights are enough to write it.
      using(var layers = Registry.CurrentUser.CreateSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\AppCompatFlags\Layers")) {
        // Only executables that exist in the game folder are marked, each by its full path.
        foreach(var path in Executables.Select(name => Path.Combine(Paths[0], name + ".exe")).Where(File.Exists)) {
          // An existing value is left as it is, so a setting already made for that file is kept,
          // and repeated calls change nothing.
          if(layers.GetValue(path) == null)
            layers.SetValue(path, "~ RUNASADMIN");
        }
      }
    }
  }
}
