/*
 * Runs a single-window launcher whose screens are grids swapped by ShowGrid, with three shared
 * bottom buttons whose click actions live in delegate fields that each screen rebinds. Startup
 * first checks command-line switches, which can show an error screen, run a hidden helper task and
 * shut down, or pick the release channel. Otherwise InitializeWindow shows the main screen and
 * asks a web service for the latest version on a pool thread. An accepted update flows from
 * DownloadUpdate to InstallUpdate, which extracts the archive into Game.Paths[0] and hands off to
 * patch_update.exe. Worker threads touch the UI only through Dispatcher calls, and _releaseType is
 * read by every version query and by the post-install restart.
 */
namespace Patch_Launcher {
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.IO.Compression;
  using System.Linq;
  using System.Net.NetworkInformation;
  using System.Reflection;
  using System.Text.RegularExpressions;
  using System.Threading;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Xml.Linq;
  using Microsoft.Win32;
  using Util;
  using WebServices;
  using Diag = System.Diagnostics;
  using Timer = System.Windows.Threading.DispatcherTimer;
  using WebClient = System.Net.WebClient;

  public partial class MainWindow : Window {
    /// <summary>
    /// Page addresses that the button actions open in the default browser through
    /// Diag.Process.Start.
    /// </summary>
    private const string SiteUrl                      = "http://launcher-portal.example/index.php";
    private const string RegisterUrl                  = "http://launcher-portal.example/ucp.php?mode=register";
    private const string DiscussionUrl                = "http://launcher-portal.example/viewforum.php?f=80";
    private const string SupportUrl                   = "http://launcher-portal.example/viewforum.php?f=110";
    private const string DownloadUrl                  = "http://launcher-portal.example/download/file.php?patch=latest";
    private const string UpdateNotesUrl               = "https://docs.google.com/document/d/UPDATE_NOTES_DOCUMENT_ID";
    private const string PatchNotesUrl                = "https://docs.google.com/document/d/PATCH_NOTES_DOCUMENT_ID";
    private const string VisualCUrl                   = "http://launcher-portal.example/download/file.php?patch=dependency";
    private const string SpectatorUIMapsUrl           = "http://launcher-portal.example/assets/ui/BRAMEMEX_Maps_UI_AutoInstaller.exe";
    /// <summary>
    /// Bit values for the first byte of EPCFG.bin, written and tested in the Patch case of Options.
    /// </summary>
    private const byte   OPTION_HOOK                  = 0x01;
    private const byte   OPTION_NONE                  = 0x00;
    /// <summary>
    /// Passed to NativeMethods.CreateSymbolicLink so that RMF is created as a directory link.
    /// </summary>
    private const int    SYMBOLIC_LINK_FLAG_DIRECTORY = 0x01;
    /// <summary>
    /// Default channel. InstallUpdate adds a --ReleaseChannel argument to the restart only when
    /// _releaseType differs from this exact string.
    /// </summary>
    private const string productionChannel            = "Production 2";

    /// <summary>
    /// Selects which settings store Options reads or writes. OptionsCinematic and OptionsFps share
    /// Cfg because both flags live in the one user.cfg file.
    /// </summary>
    private enum OptionsType {
      Patch,
      Profile,
      Cfg,
      Con
    }

    private enum OptionsAction {
      Load,
      Save
    }

    /// <summary>
    /// The grid now on screen. ShowGrid and ShowMainWindow collapse it before showing the next one,
    /// so only one screen is visible at a time.
    /// </summary>
    private Grid   _gridCurrent;
    /// <summary>
    /// Actions for the three shared buttons. Each screen reassigns the ones it shows, and the
    /// constructor's handlers call whatever is stored at click time, so the action that runs is
    /// whichever was bound last.
    /// </summary>
    private Action _zeroButtonClick;
    private Action _firstButtonClick;
    private Action _secondButtonClick;

    /// <summary>
    /// Release channel sent with every latest-version request. The argument after --ReleaseChannel
    /// replaces it.
    /// </summary>
    private string _releaseType = productionChannel;

    /// <summary>
    /// Every control is wired before the command line is examined, so the error screens that
    /// CommandLine may show already have working buttons.
    /// </summary>
    public MainWindow() {
      this.InitializeComponent();

      this.BramemexLogo.Click += (s, e) => {
        try {
          Diag.Process.Start(SiteUrl);
        } catch { }
      };

      this.CloseButton.Click  +=  (s, e) => this.Close();
      this.MainLaunch.Click   +=  (s, e) => this.LaunchGame();
      this.TreatyLaunch.Click +=  (s, e) => this.TreatyGame();
      this.MainOptions.Click  +=  (s, e) => this.ShowOptionsWindow();
      this.MainTools.Click    +=  (s, e) => this.ShowToolsWindow();

      // These calls go through the delegate fields rather than fixed methods, because the meaning
      // of each button changes from screen to screen.
      this.ZeroButton.Click   +=  (s, e) => this._zeroButtonClick();
      this.FirstButton.Click  +=  (s, e) => this._firstButtonClick();
      this.SecondButton.Click +=  (s, e) => this._secondButtonClick();

      // Each checkbox click saves at once. ShowOptionsWindow loads by setting IsChecked from code,
      // and that does not raise Click, so loading never triggers a save.
      this.OptionsHook.Click    += (s, e) => this.Options(OptionsType.Patch,   OptionsAction.Save);
      this.OptionsRecord.Click  += (s, e) => this.Options(OptionsType.Profile, OptionsAction.Save);
      // Both user.cfg checkboxes save the Cfg store, which rewrites both flags together from their
      // current states.
      this.OptionsCinematic.Click += (s, e) => this.Options(OptionsType.Cfg,     OptionsAction.Save);
      this.OptionsFps.Click     += (s, e) => this.Options(OptionsType.Cfg,     OptionsAction.Save);
      this.OptionsRotator.Click += (s, e) => this.Options(OptionsType.Con,     OptionsAction.Save);

      this.ToolsRecordedGame.Click  += (s, e) => this.ShowRecordedGameWindow();
      this.ToolsGameRanger.Click    += (s, e) => this.ShowGameRangerWindow();
      this.ToolsLaunchXPMOD.Click   += (s, e) => this.LaunchXPMOD();
      this.ToolsBetaLaunch.Click    += (s, e) => this.LaunchBeta();
      this.ToolsSpectatorUIMapsDownload.Click += (s, e) => Diag.Process.Start(SpectatorUIMapsUrl);

      // Lets the window be dragged with the left button from any spot whose mouse-down reaches the
      // window.
      this.MouseDown += (s, e) => {
        if(Mouse.LeftButton == MouseButtonState.Pressed)
          this.DragMove();
      };

      {
        // Index 0 is the executable itself, so a switch is present only when there are at least
        // two entries. A true result means the switch has taken over startup, and the main screen
        // must not be built.
        var rawarguments = Environment.GetCommandLineArgs();
        if(rawarguments.Length > 1 && this.CommandLine(rawarguments))
          return;
      }

      // Runs only on a normal start or after --ReleaseChannel, before the main screen and the
      // version check are set up.
      Game.SetAppCompatFlagsAuto();
      this.InitializeWindow();
    }

    /// <summary>
    /// Returns true when the switch replaces normal startup. The error-screen switches return at
    /// once and leave the window open on their screen. --SymbolicLink and --SendReport fall through
    /// to the shutdown below, so they run hidden and then exit. --ReleaseChannel and unknown
    /// switches return false. Switches that read arguments[2] or later need those entries to exist.
    /// </summary>
    private bool CommandLine(String[] arguments) {
      switch(arguments[1]) {

        case "--SymbolicLink": {
          SymbolicLink();
          break;
        }

        case "--SendReport": {
          SendReport(arguments);
          break;
        }

        case "--UnexpectedError": {
          ShowUnexpectedError(arguments);
          return true;
        }

        case "--WarningDll": {
          ShowWarningDll();
          return true;
        }

        case "--SuspiciousBehavior": {
          ShowSuspiciousBehavior(arguments);
          return true;
        }

        case "--VisualCWarning": {
          ShowVisualCWarning();
          return true;
        }

        // Takes the next argument as the channel. For example, "--ReleaseChannel Beta" from
        // LaunchBeta sets _releaseType to Beta, and the constructor then continues normal startup.
        case "--ReleaseChannel": {
          _releaseType = arguments[2];
          return false;
        }

        default: {
          return false;
        }

      }

      // Reached only by the two hidden helper switches, so the process ends once their work has
      // returned.
      Application.Current.Shutdown();
      return true;
    }

    /// <summary>
    /// Shows the main screen, enables both launch buttons when a ten-second timer fires, and checks
    /// for an update on a pool thread. Several error screens also bind this as their return action,
    /// so each call starts a fresh timer and a fresh version query.
    /// </summary>
    private void InitializeWindow() {
      this.ShowMainWindow();
      var timer = new Timer { Interval = TimeSpan.FromSeconds(10) };

      timer.Tick += (s, e) => {
        // Stopping on the first tick means the buttons are enabled once and the timer does not
        // repeat.
        timer.Stop();
        this.MainLaunch.IsEnabled = true;
        this.TreatyLaunch.IsEnabled = true;
      };
      timer.Start();

      // The web request blocks, so it runs off the UI thread. Each result branch writes to
      // MainInfo through Dispatcher.Invoke.
      ThreadPool.QueueUserWorkItem(_ => {
        var webService = new LatestPatchVersion();
        webService.Request.ReleaseType = _releaseType;
        webService.DoRequest();

        // Once the server has answered, the timer interval drops to zero, so the launch buttons
        // are not held back for the rest of the ten seconds.
        timer.Interval = TimeSpan.Zero;
        // Order matters. A null response means no answer at all, a matching version means up to
        // date, and only after that is a null version treated as an invalid reply.
        if(webService.Response == null) {
          this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            (Action)(() => { this.MainInfo.Text = Texts.Main.UpdatesUnavailable; }));
          return;
        } else if(webService.Response.Version == Patch.Version) {
          this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            (Action)(() => { this.MainInfo.Text = Texts.Main.NoNewUpdates; }));
          return;
        } else if(webService.Response.Version == null) {
          this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal,
            (Action)(() => { this.MainInfo.Text = Texts.Main.InvalidUpdate; }));
          return;
        }

        // Makes the info text clickable so it reopens the offer screen, and binds the second
        // button to start the download with this response.
        this.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, (Action)(() => {
          this.MainInfo.Text = Texts.Main.OutdatedVersion;
          this.MainInfo.MouseDown += (s, e) => this.ShowUpdateOfferWindow();
          this._secondButtonClick = () => this.DownloadUpdate(webService);
          this.MainInfo.Cursor = Cursors.Hand;
        }));

        // FileSize arrives as text, is scaled by 4/3 and is shown in mebibytes. For example,
        // 3145728 becomes 4194304 bytes and shows as 4.00 MB. DownloadUpdate applies the same
        // factor to the size it passes to the download.
        var fileSize = Double.Parse(webService.Response.FileSize);
        fileSize = fileSize * 4 / 3 / 1024 / 1024;
        // Queued after the Invoke above, so the offer screen opens by itself. The second-button
        // binding is repeated because ShowUpdateOfferWindow binds only the back action.
        this.Dispatcher.BeginInvoke((Action)(() => {
          this.ShowUpdateOfferWindow();
          this.UpdateWarningCurrentVersion.Text = String.Format(Texts.Update.YourCurrentVersion, Patch.Version);
          this.UpdateWarningChannel.Text = _releaseType;
          this.UpdateWarningDate.Text = webService.Response.Date;
          this.UpdateWarningVersion.Text = webService.Response.Version;
          this.UpdateWarningSize.Text = fileSize.ToString("0.00 MB");
          this._secondButtonClick = () => this.DownloadUpdate(webService);
        }));
      });
    }

    /// <summary>
    /// Switches to the download screen and starts Soap.Download with the file name and the scaled
    /// size. The first callback reports by code: 0 passes the downloaded data to InstallUpdate as
    /// the archive stream, and 1 shows a failure screen whose texts come from that same object and
    /// whose retry calls this method again with the same response. The second callback receives
    /// progress figures already formatted as text.
    /// </summary>
    private void DownloadUpdate(LatestPatchVersion webService) {
      this.ProgressBar(true);
      this.ShowGrid(this.UpdateDownloadGrid);
      this.UpdateDownloadVersion.Text = String.Format(
        Texts.Update.DownloadingUpdate, webService.Response.Version
      );
      this.UpdateDownloadSpeed.Text = "0.00 MB/s";
      this.UpdateDownloadTransferred.Text = "0.00 / 0.00 MB";
      this.UpdateDownloadRemaining.Text = String.Format("{0}..", Texts.Global.Connecting);

      this.ZeroButton.Content = Texts.Update.PatchNotes;
      this.FirstButton.Content = Texts.Update.UpdateNotes;
      this.SecondButton.Content = Texts.Update.Discussion;
      this._zeroButtonClick  = () => Diag.Process.Start(PatchNotesUrl);
      this._firstButtonClick = () => Diag.Process.Start(UpdateNotesUrl);
      this._secondButtonClick = () => Diag.Process.Start(DiscussionUrl);
      // The middle button is hidden right after being labelled, so only the patch-notes and
      // discussion links can be used during the download.
      this.FirstButton.Visibility = Visibility.Collapsed;

      // Same 4/3 scaling as the offer screen, done here in Int32 arithmetic. FileSize * 4 must fit
      // in an int, which limits FileSize to at most 536870911.
      var fileSize = Int32.Parse(webService.Response.FileSize);
      fileSize = fileSize * 4 / 3;
      Soap.Download(webService.Response.FileName, fileSize, (code, downloadData) => {
        switch(code) {

          case 0: {
            this.InstallUpdate(downloadData, webService.Response.Version);
            break;
          }

          case 1: {
            this.ProgressBar(false);
            this.ShowGenericWindow();
            this.GenericTextHeader.Text = downloadData.textHeader;
            this.GenericText1.Text = downloadData.text1;
            this.GenericText2.Text = downloadData.text2;
            this.GenericText3.Text = downloadData.text3;
            this.ZeroButton.Content = Texts.Global.ForumSupport;
            this.FirstButton.Content = Texts.Global.InBrowser;
            this.SecondButton.Content = Texts.Global.TryAgain;
            this._zeroButtonClick = () => Diag.Process.Start(SupportUrl);
            this._firstButtonClick = () => Diag.Process.Start(DownloadUrl);
            this._secondButtonClick = () => this.DownloadUpdate(webService);
            break;
          }

        }
      }, (percent, speed, transferred, remaining) => {
        // Only percent is numeric and moves the bar; the other three values are shown as they
        // arrive.
        this.ProgressBar(percent);
        this.UpdateDownloadSpeed.Text = speed;
        this.UpdateDownloadTransferred.Text = transferred;
        this.UpdateDownloadRemaining.Text = remaining;
      });
    }

    /// <summary>
    /// Installs the downloaded archive into Game.Paths[0] on a pool thread, then restarts through
    /// patch_update.exe. If age3f is running, it first shows a screen asking for it to be closed.
    /// Process.Running receives a continuation that reruns this method with checkForGameRunning
    /// false, so the rerun skips that check. Every retry reuses the same stream.
    /// </summary>
    private void InstallUpdate(Stream stream, String version, Boolean checkForGameRunning = true) {
      if(checkForGameRunning && Process.Running("age3f", () => InstallUpdate(stream, version, false))) {
        this.ProgressBar(false);
        this.ShowGenericWindow();
        this.GenericTextHeader.Text = Texts.Update.GameRunning;
        this.GenericText1.Text = Texts.Update.NeedCloseFirstInstall;
        this.GenericText2.Text = Texts.Update.WeCloseOrYourself;
        this.FirstButton.Content = Texts.Update.IClosed;
        this.SecondButton.Content = Texts.Update.CloseIt;
        this.FirstButton.IsEnabled = false;
        this.ZeroButton.Visibility = Visibility.Collapsed;
        // Kills the first age3f process found. Only when that throws does it check again: if the
        // game is still running it disables the button, otherwise it installs. After a kill that
        // does not throw, this handler does not call InstallUpdate itself.
        this._secondButtonClick = () => {
          try {
            Diag.Process.GetProcessesByName("age3f").FirstOrDefault()?.Kill();
          } catch {
            if(Process.Running("age3f")) {
              this.SecondButton.IsEnabled = false;
              MessageBox.Show(Texts.Update.UnknownCantCloseGameNecessary,
              Texts.Global.LauncherTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } else {
              this.InstallUpdate(stream, version, false);
            }
          }
        };
        return;
      }

      // Disables Close so the window cannot be closed while files are being extracted.
      this.CloseButton.IsEnabled = false;
      this.ProgressBar(true);
      this.ShowGenericWindow();
      this.GenericTextHeader.Text = Texts.Update.InstallingUpdate;
      this.GenericText1.Text = Texts.Update.PleaseWaitWhileUpdateInstalled;
      this.GenericText2.Text = Texts.Update.InstallationCompleteRestartLauncher;
      this.GenericText3.Text = String.Format(Texts.Update.ProgressComplete, 0);

      this.ZeroButton.Content = Texts.Update.PatchNotes;
      this.FirstButton.Content = Texts.Update.UpdateNotes;
      this.SecondButton.Content = Texts.Update.Discussion;
      this._zeroButtonClick  = () => Diag.Process.Start(PatchNotesUrl);
      this._firstButtonClick = () => Diag.Process.Start(UpdateNotesUrl);
      this._secondButtonClick = () => Diag.Process.Start(DiscussionUrl);

      ThreadPool.QueueUserWorkItem(s => {
        // age3re.exe exists only while the mode toggled in ShowGameRangerWindow is on. In that
        // mode, age3y.exe holds the former age3f.exe and age3re.exe holds the former age3y.exe.
        // Moving age3re.exe back to age3y.exe returns the folder to its normal naming before
        // extraction. Failures here are ignored, and extraction still runs.
        var fileSource = Path.Combine(Game.Paths[0], "age3re.exe");

        if(File.Exists(fileSource)) {
          var fileName = Path.Combine(Game.Paths[0], "age3y.exe");
          try {
            File.Delete(fileName);
            File.Move(fileSource, fileName);
          } catch { }
        }

        // Declared outside the try so that the catch can close an archive opened before the
        // failure.
        Zip zip = null;
        try {
          zip = Zip.Open(stream, FileAccess.Read);
          var list = zip.ReadCentralDir();
          var max = list.Count;
          var i = 0d;
          // An entry that would resolve outside Game.Paths[0], or that fails to extract, throws.
          // That abandons the remaining entries and lands in the error screen, and entries already
          // written stay in place.
          foreach(var fileEntry in list) {
            var filePath = Path.Combine(Game.Paths[0], fileEntry.FilenameInZip);
            if(!IsInsideFolder(Game.Paths[0], filePath))
              throw new Exception();
            if(!zip.ExtractFile(fileEntry, filePath))
              throw new Exception();

            try {
              // An entry whose name contains RMF or RMT, then a forward slash, then BRAMEMEX or
              // Blitz, matched without regard to case, is also copied over any existing copy into
              // Game.Paths[1]\RM3 under its bare file name. For example, rmt/blitz/a.xs goes to
              // RM3\a.xs. A failed copy is ignored.
              var re = new Regex(@"RM[FT][\/](?:BRAMEMEX|Blitz)", RegexOptions.IgnoreCase);
              if(re.IsMatch(fileEntry.FilenameInZip))
                File.Copy(filePath, Path.Combine(Game.Paths[1], "RM3/" + Path.GetFileName(filePath)), true);
            } catch { }

            // i is a double so the division is not integer division. With 4 entries the bar
            // reaches 25, 50, 75 and 100, and the text shows the value truncated to int.
            var percent = (++i / max) * 100d;
            this.Dispatcher.BeginInvoke((Action)(() => {
              this.ProgressBar(percent);
              this.GenericText3.Text = String.Format(Texts.Update.ProgressComplete, (int) percent);
            }));
          }
          zip.Close();

          // Queued after all progress updates. It records the new version, starts patch_update.exe
          // with the channel argument only for a non-production channel, and closes the launcher.
          this.Dispatcher.BeginInvoke((Action)(() => {
            Patch.Version = version;
            String argumentsRelease = null;
            if(_releaseType != productionChannel)
              argumentsRelease = "--ReleaseChannel " + _releaseType;
            Process.Start("patch_update.exe", argumentsRelease, Game.Paths[0]);
            this.Close();
          }));
        } catch {
          // The retry bound below calls this method again with the same stream and with the
          // running-game check turned back on.
          zip?.Close();
          this.Dispatcher.BeginInvoke((Action)(() => {
            this.ShowGenericWindow();
            this.GenericTextHeader.Text = Texts.Global.UnknownErrorOccurred;
            this.GenericText1.Text = Texts.Global.TryAgainKeepErrorDownloadInstall;
            this.GenericText2.Text = Texts.Global.SorryForThisInconvenience;
            this.ZeroButton.Content = Texts.Global.ForumSupport;
            this.FirstButton.Content = Texts.Global.Download;
            this.SecondButton.Content = Texts.Global.TryAgain;
            this._zeroButtonClick = () => Diag.Process.Start(SupportUrl);
            this._firstButtonClick = () => Diag.Process.Start(DownloadUrl);
            this._secondButtonClick = () => this.InstallUpdate(stream, version);
          }));
        }
      });
    }

    /// <summary>
    /// Resolves both paths with GetFullPath, which collapses .. segments, then requires the path to
    /// start with the base plus a trailing separator, ignoring case. With base C:\Game,
    /// C:\Game\..\Other\a.dll resolves to C:\Other\a.dll and fails, and C:\GameData\a.dll fails
    /// because of the separator. An empty or null base means the current directory.
    /// </summary>
    private static bool IsInsideFolder(string baseFolder, string path) {
      var root = Path.GetFullPath(String.IsNullOrEmpty(baseFolder) ? "." : baseFolder);
      if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
        root += Path.DirectorySeparatorChar;
      return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Binds only the back action. The callers bind Install to DownloadUpdate through
    /// _secondButtonClick.
    /// </summary>
    private void ShowUpdateOfferWindow() {
      this.ShowGrid(this.UpdateWarningGrid);
      this.FirstButton.Content = Texts.Global.Back;
      this.SecondButton.Content = Texts.Global.Install;
      this.ZeroButton.Visibility = Visibility.Collapsed;
      this.FirstButton.Visibility = Visibility.Visible;
      this.SecondButton.Visibility = Visibility.Visible;
      this._firstButtonClick = this.ShowMainWindow;
    }

    /// <summary>
    /// Unlike ShowGrid, this hides all three shared buttons, since the main screen has its own
    /// launch controls.
    /// </summary>
    private void ShowMainWindow() {
      if(_gridCurrent != null)
        _gridCurrent.Visibility = Visibility.Collapsed;
      this.MainGrid.Visibility = Visibility.Visible;
      this.ZeroButton.Visibility   = Visibility.Collapsed;
      this.FirstButton.Visibility  = Visibility.Collapsed;
      this.SecondButton.Visibility = Visibility.Collapsed;
      _gridCurrent = this.MainGrid;
    }

    /// <summary>
    /// Resets all three buttons to enabled and visible so no state carries over from the previous
    /// screen. Callers then hide or relabel the buttons they need.
    /// </summary>
    private void ShowGrid(Grid grid) {
      if(_gridCurrent != null)
        _gridCurrent.Visibility = Visibility.Collapsed;
      grid.Visibility = Visibility.Visible;
      this.ZeroButton.IsEnabled = true;
      this.FirstButton.IsEnabled = true;
      this.SecondButton.IsEnabled = true;
      this.ZeroButton.Visibility   = Visibility.Visible;
      this.FirstButton.Visibility  = Visibility.Visible;
      this.SecondButton.Visibility = Visibility.Visible;
      _gridCurrent = grid;
    }

    /// <summary>
    /// Loads all four stores each time the screen opens, so the checkboxes reflect files changed
    /// outside the launcher.
    /// </summary>
    private void ShowOptionsWindow() {
      this.ShowGrid(this.OptionsGrid);
      this.Options(OptionsType.Patch, OptionsAction.Load);
      this.Options(OptionsType.Profile, OptionsAction.Load);
      this.Options(OptionsType.Cfg, OptionsAction.Load);
      this.Options(OptionsType.Con, OptionsAction.Load);
      this.SecondButton.Content = Texts.Global.Back;
      this.ZeroButton.Visibility = Visibility.Collapsed;
      this.FirstButton.Visibility = Visibility.Collapsed;
      this._secondButtonClick = this.ShowMainWindow;
    }

    private void ShowToolsWindow() {
      this.ShowGrid(this.ToolsGrid);
      this.SecondButton.Content = Texts.Global.Back;
      this.ZeroButton.Visibility = Visibility.Collapsed;
      this.FirstButton.Visibility = Visibility.Collapsed;
      this._secondButtonClick = this.ShowMainWindow;
    }

    /// <summary>
    /// recordedGameVersion is captured by both button actions. The Open action writes it after
    /// reading the chosen file, and Launch reads it, so Launch acts on the last file opened. Launch
    /// stays disabled until a read produces a recognised version.
    /// </summary>
    public void ShowRecordedGameWindow() {
      int? recordedGameVersion = null;

      this.ShowGrid(this.RecordedGameGrid);
      // Rows 2 and 3, which show the file name and version, stay at zero height until a file is
      // picked, then become 33 pixels.
      this.RecordedGameGrid.RowDefinitions[2].Height = new GridLength(0, GridUnitType.Pixel);
      this.RecordedGameGrid.RowDefinitions[3].Height = new GridLength(0, GridUnitType.Pixel);
      this.RecordedGameText.Text = Texts.RecordedGame.ToolUsage;
      this.ZeroButton.Content    = Texts.Global.Back;
      this.FirstButton.Content   = String.Format("{0}...", Texts.RecordedGame.Open);
      this.SecondButton.Content  = Texts.Global.Launch;
      this.SecondButton.IsEnabled = false;

      this._zeroButtonClick = this.ShowToolsWindow;
      this._firstButtonClick = () => {
        var fileDialog = new OpenFileDialog {
          Multiselect = false,
          DefaultExt = ".age3Yrec",
          Filter = "Recorded Game Files (*.age3Yrec)|*.age3Yrec",
          InitialDirectory = Path.Combine(Game.Paths[1], "Savegame")
        };

        // ShowDialog returns a nullable bool, and only an explicit false returns here.
        if(fileDialog.ShowDialog() == false)
          return;

        this.RecordedGameGrid.RowDefinitions[2].Height = new GridLength(33, GridUnitType.Pixel);
        this.RecordedGameGrid.RowDefinitions[3].Height = new GridLength(33, GridUnitType.Pixel);

        var fileName = fileDialog.SafeFileName;
        // Names longer than 38 characters are cut to 35 characters plus " ...". For example, a
        // 50-character name shows as 39 characters.
        this.RecordedGameFileName.Text = fileName.Length <= 38 ? fileName : fileName.Substring(0, 35) + " ...";
        this.RecordedGameVersion.Text = "Getting...";
        this.RecordedGameText.Text = "";

        ThreadPool.QueueUserWorkItem(s => {
          // The file is read on a pool thread. The version bucketing and all UI changes run back
          // on the dispatcher.
          recordedGameVersion = Replay.ReadVersion(fileDialog.FileName);
          this.Dispatcher.BeginInvoke((Action) (() => {
            // Rounds the raw number down to the nearest listed release: 4150 becomes 4100,
            // anything from 1 to 999 becomes 137, and 0, a negative value or null becomes 0 with
            // Unknown. Every comparison with a null int? is false. proper is set only for the 4200
            // bucket and the 137 one.
            Boolean proper = false;
            if(recordedGameVersion >= 4200) {
              proper = true;
              recordedGameVersion = 4200;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 4.2.0.0";
              this.RecordedGameText.Text = String.Format(Texts.RecordedGame.CurrentVersion, "BRAMEMEX Patch");
            } else if(recordedGameVersion >= 4100) {
              recordedGameVersion = 4100;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 4.1.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 4000) {
              recordedGameVersion = 4000;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 4.0.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 3100) {
              recordedGameVersion = 3100;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 3.1.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 3000) {
              recordedGameVersion = 3000;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 3.0.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 2004) {
              recordedGameVersion = 2004;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 2.0.0.4";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 2000) {
              recordedGameVersion = 2000;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 2.0.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 1200) {
              recordedGameVersion = 1200;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 1.2.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion >= 1000) {
              recordedGameVersion = 1000;
              this.RecordedGameVersion.Text = "BRAMEMEX Patch 1.0.0.0";
              this.RecordedGameText.Text = Texts.RecordedGame.OldVersion;
            } else if(recordedGameVersion > 0) {
              proper = true;
              recordedGameVersion = 137;
              this.RecordedGameVersion.Text = "Official Patch";
              this.RecordedGameText.Text = String.Format(Texts.RecordedGame.CurrentVersion, "Official Patch");
            } else {
              recordedGameVersion = 0;
              this.RecordedGameVersion.Text = "Unknown";
              this.RecordedGameText.Text = Texts.RecordedGame.VersionUnknown;
            }

            this.RecordedGameText.Text += "\n\n";
            // If the bucket matches the version of the first enabled Replay.Patchs entry, or is
            // 137, and the game is running, the screen says so, keeps Launch disabled and skips
            // the final hint.
            if((recordedGameVersion != null &&  Replay.Patchs.FirstOrDefault(patch => patch.Enabled)?.Version == recordedGameVersion) || recordedGameVersion == 137) {
              if(Game.Running) {
                this.RecordedGameText.Text += Texts.RecordedGame.RunningCompatible;
                this.SecondButton.IsEnabled = false;
                return;
              }
            }

            this.RecordedGameText.Text += proper ? Texts.RecordedGame.ClickLaunchProper : Texts.RecordedGame.ClickLaunchCompatible;
            // Launch is enabled for every bucket except Unknown.
            this.SecondButton.IsEnabled = this.RecordedGameVersion.Text != "Unknown";
          }));
        });
      };
      // For versions of 1000 and above, selects the Replay.Patchs entry with the bucketed version
      // and enables it before starting age3f. If no entry matches or enabling throws, a repair
      // screen offers a fresh download instead. Lower versions start age3y without touching the
      // patch entries.
      this._secondButtonClick = () => {
        if(Game.Running) {
          MessageBox.Show(Texts.RecordedGame.GameAlreadyRunning, Texts.Global.LauncherTitle,
            MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }

        this.SecondButton.IsEnabled = false;

        ThreadPool.QueueUserWorkItem((s) => {
          if(recordedGameVersion >= 1000) {
            var selectedPatch = Replay.Patchs.FirstOrDefault(patch => patch.Version == recordedGameVersion);
            var selectedFailed = selectedPatch == null;
            if(!selectedFailed) {
              try { selectedPatch.Enabled = true; } catch { selectedFailed = true; }
            }
            if(selectedFailed) {
              this.Dispatcher.BeginInvoke((Action)(() => {
                this.ShowGenericWindow();
                this.GenericTextHeader.Text = Texts.RecordedGame.UnknownProblem;
                this.GenericText1.Text = Texts.Global.InstallingLatestVersionShouldRepair;
                this.GenericText2.Text += Texts.Global.AutomaticInstallationOrBrowser;
                this.GenericText3.Text += Texts.Global.ContinueIssueContactTeam;
                this.ZeroButton.Content = Texts.Global.ForumSupport;
                this.FirstButton.Content = Texts.Global.InBrowser;
                this.SecondButton.Content = Texts.Global.Automatically;
                this._zeroButtonClick = () => { Diag.Process.Start(SupportUrl); };
                this._firstButtonClick = () => { Diag.Process.Start(DownloadUrl); };
                this._secondButtonClick = () => {
                  this.SecondButton.IsEnabled = false;
                  this.SecondButton.Content = String.Format("{0}..", Texts.Global.Connecting);
                  ThreadPool.QueueUserWorkItem(_ => {
                    var webService = new LatestPatchVersion();
                    webService.Request.ReleaseType = _releaseType;
                    webService.DoRequest();
                    this.Dispatcher.BeginInvoke((Action)(() => {
                      if(webService.Response?.Version == null) {
                        this.SecondButton.IsEnabled = true;
                        this.SecondButton.Content = Texts.Global.TryAgain;
                        MessageBox.Show(String.Format("{0}\n\n", Texts.Global.ServerCannotReached) +
                          Texts.Global.TryAgainKeepErrorDownloadInstall, Texts.Global.LauncherTitle,
                          MessageBoxButton.OK, MessageBoxImage.Asterisk);
                      } else {
                        this.DownloadUpdate(webService);
                      }
                    }));
                  });
                };
              }));
              return;
            }
          }

          // On a successful start, Process.Running receives a callback that re-enables Launch. On
          // failure, the button is re-enabled through the dispatcher because this code runs on a
          // pool thread.
          var executable = recordedGameVersion >= 1000 ? "age3f" : "age3y";
          if(Process.Start(String.Format("{0}.exe", executable), null, Game.Paths[0])) {
            Process.Running(executable, () => this.SecondButton.IsEnabled = true);
            return;
          }
          this.Dispatcher.BeginInvoke((Action)(() => this.SecondButton.IsEnabled = true));
          MessageBox.Show(Texts.RecordedGame.CannotStartGame, Texts.Global.LauncherTitle,
            MessageBoxButton.OK, MessageBoxImage.Asterisk);
        });
      };
    }

    /// <summary>
    /// Toggles a mode by swapping executables in Game.Paths[0], with the presence of age3re.exe as
    /// the flag. Turning it on moves age3y.exe to age3re.exe and age3f.exe to age3y.exe. Turning it
    /// off moves age3y.exe to age3f.exe and age3re.exe to age3y.exe. The flag is read once when the
    /// screen opens, and the Yes action acts on that reading.
    /// </summary>
    private void ShowGameRangerWindow() {
      var defaultPath    = Path.Combine(Game.Paths[0], "age3y.exe");
      var bramemexPath       = Path.Combine(Game.Paths[0], "age3f.exe");
      var rePath         = Path.Combine(Game.Paths[0], "age3re.exe");
      var gameRangerEnabled = File.Exists(rePath);
      this.ShowGrid(this.ToolGrid);
      this.ToolTitle.Text = Texts.Main.GameRanger_Support;
      this.ToolText.Text = string.Format(Texts.Main.GameRanger_Configure,
        gameRangerEnabled ? "Game Ranger" : "ESO",
        gameRangerEnabled ? "ESO" : "Game Ranger"
      );
      this.FirstButton.Content = Texts.Main.No;
      this.SecondButton.Content = Texts.Main.Yes;
      this.ZeroButton.Visibility = Visibility.Collapsed;
      this._firstButtonClick = this.ShowToolsWindow;
      this._secondButtonClick = () => {
        try {
          // If the second move fails, the first is undone before rethrowing, so age3y.exe is put
          // back. Any failure is shown with the exception message, and the screen stays as it is.
          File.Move(defaultPath, gameRangerEnabled ? bramemexPath : rePath);
          try {
            File.Move(gameRangerEnabled ? rePath : bramemexPath, defaultPath);
          } catch {
            File.Move(gameRangerEnabled ? bramemexPath : rePath, defaultPath);
            throw;
          }
        } catch(Exception e) {
          MessageBox.Show(String.Format("{0}\n\n{1}", Texts.Global.UnknownErrorOccurred, e.Message),
            Texts.Global.LauncherTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
          return;
        }
        this.ShowGrid(this.ToolGrid);
        this.ToolTitle.Text = Texts.Main.GameRanger_Support;
        this.ToolText.Text = string.Format(Texts.Main.GameRanger_Success,
          gameRangerEnabled ? "ESO" : "Game Ranger"
        );
        if(!gameRangerEnabled) {
          this.ToolText.Text += string.Format("\n\n{0}", Texts.Main.GameRanger_Actived_Details);
        }
        this.ZeroButton.Visibility = Visibility.Collapsed;
        this.FirstButton.Visibility = Visibility.Collapsed;
        this.SecondButton.Content = Texts.Global.OK;
        this._secondButtonClick = this.ShowToolsWindow;
      };
    }

    /// <summary>
    /// Clears the four text lines. Callers that append with += then start from empty text.
    /// </summary>
    private void ShowGenericWindow() {
      this.ShowGrid(this.GenericGrid);
      this.GenericTextHeader.Text = null;
      this.GenericText1.Text      = null;
      this.GenericText2.Text      = null;
      this.GenericText3.Text      = null;
    }

    /// <summary>
    /// Shows or hides the bar and resets it to its zero position: fill 45 pixels wide, glow offset
    /// 25.
    /// </summary>
    private void ProgressBar(Boolean visible) {
      this.ProgressBarGrid.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
      this.ProgressBarComplete.Width = 45;
      this.ProgressBarGlow.Margin = new Thickness(25, 0, 0, 0);
    }

    /// <summary>
    /// Each percent adds 3.4 pixels to both the fill width and the glow offset. 50 gives width 215
    /// and margin 195, and 100 gives width 385 and margin 365. The value is not clamped.
    /// </summary>
    private void ProgressBar(Double percent) {
      var size = percent * 3.4;
      this.ProgressBarComplete.Width = 45 + size;
      this.ProgressBarGlow.Margin = new Thickness(25 + size, 0, 0, 0);
    }

    /// <summary>
    /// Refuses to start while age3re.exe exists, because in that mode age3f.exe has been renamed to
    /// age3y.exe. Otherwise it enables the 4200 patch entry, ignoring any failure, starts age3f.exe
    /// and shuts down. The button stays disabled meanwhile so a second click cannot start a second
    /// copy.
    /// </summary>
    private void LaunchGame() {
      if(File.Exists(Path.Combine(Game.Paths[0], "age3re.exe"))) {
        MessageBox.Show(Texts.Main.GameRanger_Actived_Details, Texts.Global.LauncherTitle,
          MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return;
      }
      this.MainLaunch.IsEnabled = false;

      if(Game.Running) {
        this.MainLaunch.IsEnabled = true;
        MessageBox.Show(Texts.Main.GameAlreadyRunning, Texts.Global.LauncherTitle,
          MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return;
      }

      try { Replay.Patchs.First(patch => patch.Version == 4200).Enabled = true; } catch { }
      if(Process.Start("age3f.exe", null, Game.Paths[0])) {
        Application.Current.Shutdown();
        return;
      }

      this.MainLaunch.IsEnabled = true;
      MessageBox.Show(Texts.Main.CannotStartGame, Texts.Global.LauncherTitle,
        MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    /// <summary>
    /// Same start-and-exit flow as LaunchGame, for age3t.exe, without the mode check or patch
    /// selection.
    /// </summary>
    private void TreatyGame() {
      if(Game.Running) {
        MessageBox.Show(Texts.Main.GameAlreadyRunning, Texts.Global.LauncherTitle,
          MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return;
      }

      if(Process.Start("age3t.exe", null, Game.Paths[0])) {
        Application.Current.Shutdown();
        return;
      }

      MessageBox.Show(Texts.Main.CannotStartGame, Texts.Global.LauncherTitle,
        MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    /// <summary>
    /// Starts this launcher again by the file name taken from the assembly's CodeBase, with the
    /// Beta channel switch. It exits only if that start succeeds.
    /// </summary>
    private void LaunchBeta() {
      if(Process.Start(Path.GetFileName(Assembly.GetExecutingAssembly().CodeBase), "--ReleaseChannel Beta", Game.Paths[0])) {
        Application.Current.Shutdown();
      }
    }

    /// <summary>
    /// Same start-and-exit flow, for age3xpmod.exe.
    /// </summary>
    private void LaunchXPMOD() {
      if(Game.Running) {
        MessageBox.Show(Texts.Main.GameAlreadyRunning, Texts.Global.LauncherTitle,
          MessageBoxButton.OK, MessageBoxImage.Asterisk);
        return;
      }

      if(Process.Start("age3xpmod.exe", null, Game.Paths[0])) {
        Application.Current.Shutdown();
        return;
      }

      MessageBox.Show(Texts.Main.CannotStartGame, Texts.Global.LauncherTitle,
        MessageBoxButton.OK, MessageBoxImage.Asterisk);
    }

    /// <summary>
    /// Each store is read fresh on every call, and Save rewrites the file from what was just read
    /// plus the changed setting. If a store cannot be read, the call does nothing and the checkbox
    /// keeps its state.
    /// </summary>
    private void Options(OptionsType type, OptionsAction action) {
      // Reads/writes to profile file.
      switch(type) {
        case OptionsType.Profile: {
          // In this class, Game.Paths[1] locates the profile, replays, startup files and
          // EPCFG.bin, while Game.Paths[0] holds the executables.
          var profileFile = Path.Combine(Game.Paths[1], @"Users3\NewProfile3.xml");
          const string settingsName = "MultiplayerGameSettings";
          const string nodeName = "gamerecordgame";

          XDocument xml;
          try {
            xml = XDocument.Load(profileFile);
          } catch { break; }

          // Finds the GameSettings element named MultiplayerGameSettings and, inside it, the
          // Setting named gamerecordgame. The result is null when either is missing.
          var node = xml.Descendants("GameSettings").FirstOrDefault(element => (String) element.Attribute("Name") == settingsName)?.Descendants("Setting").FirstOrDefault(element => (String) element.Attribute("Name") == nodeName);

          switch(action) {
            case OptionsAction.Load: {
              // A missing setting reads as false. Boolean.Parse accepts True or False in any case
              // and throws on anything else.
              this.OptionsRecord.IsChecked = Boolean.Parse(node?.Value ?? "false");
              break;
            }

            case OptionsAction.Save: {
              // Save only changes an existing setting and never adds one. IsChecked.ToString gives
              // True or False, which Parse reads back.
              if(node == null)
                break;
              node.Value = this.OptionsRecord.IsChecked.ToString();
              xml.Save(profileFile);
              break;
            }
          }
          break;
        }

        // Reads/writes to user config file "user.cfg":
        //   noIntroCinematics
        //   showFPS
        case OptionsType.Cfg: {
          // Prefers user.cfg under Game.Paths[1]. If it is absent there, it falls back to
          // Game.Paths[0]\Startup and creates that folder. A file missing in both places starts as
          // an empty list.
          var configFile = Path.Combine(Game.Paths[1], @"Startup\user.cfg");
          List<String> configLines;

          try {
            if(!File.Exists(configFile)) {
              var startupPath = Path.Combine(Game.Paths[0], @"Startup\");
              configFile = Path.Combine(startupPath, "user.cfg");
              if(!Directory.Exists(startupPath))
                Directory.CreateDirectory(startupPath);
            }

            configLines = File.Exists(configFile)
              ? File.ReadAllLines(configFile).ToList()
              : new List<String>();
          } catch { break; }

          switch(action) {
            case OptionsAction.Load: {
              // Load matches whole lines exactly, while Save removes any line that contains the
              // flag name. A line such as "showFPS 1" therefore loads as unchecked but is still
              // removed when the box is saved unchecked.
              this.OptionsCinematic.IsChecked = configLines.Contains("noIntroCinematics");
              this.OptionsFps.IsChecked       = configLines.Contains("showFPS");
              break;
            }

            case OptionsAction.Save: {
              if(this.OptionsCinematic.IsChecked == true) {
                if(!configLines.Contains("noIntroCinematics"))
                  configLines.Add("noIntroCinematics");
              } else {
                configLines.RemoveAll(line => line.Contains("noIntroCinematics"));
              }
              if(this.OptionsFps.IsChecked == true) {
                if(!configLines.Contains("showFPS"))
                  configLines.Add("showFPS");
              } else {
                configLines.RemoveAll(line => line.Contains("showFPS"));
              }

              // Write failures are ignored, and the checkbox keeps its new state either way.
              try { File.WriteAllLines(configFile, configLines); } catch { }
              break;
            }
          }
          break;
        }

        case OptionsType.Con: {
          // Same location fallback as user.cfg, applied to user.con.
          var configFile = Path.Combine(Game.Paths[1], @"Startup\user.con");
          List<String> configLines;

          try {
            if(!File.Exists(configFile)) {
              var startupPath = Path.Combine(Game.Paths[0], @"Startup\");
              configFile = Path.Combine(startupPath, "user.con");
              if(!Directory.Exists(startupPath))
                Directory.CreateDirectory(startupPath);
            }

            configLines = File.Exists(configFile)
              ? File.ReadAllLines(configFile).ToList()
              : new List<String>();
          } catch { break; }

          switch(action) {
            case OptionsAction.Load: {
              // Here any line containing the command name counts, so a binding written in another
              // form is recognised and not added a second time.
              this.OptionsRotator.IsChecked = configLines.Any(line => line.Contains("uiWheelRotatePlacedUnit"));
              break;
            }

            case OptionsAction.Save: {
              if(this.OptionsRotator.IsChecked == true) {
                if(!configLines.Any(line => line.Contains("uiWheelRotatePlacedUnit")))
                  configLines.Add("map(\"mousez\", \"building\", \"uiWheelRotatePlacedUnit\")");
              } else {
                configLines.RemoveAll(line => line.Contains("uiWheelRotatePlacedUnit"));
              }

              try { File.WriteAllLines(configFile, configLines); } catch { }
              break;
            }
          }
          break;
        }

        // Reads/writes to patch specific file. The lowest bit of the first
        // byte holds:
        // - Hook                           = Set (1) or Not Set (0)
        case OptionsType.Patch: {
          // A missing file loads as checked, and so does an empty one, where ReadByte returns -1.
          var file = Path.Combine(Game.Paths[1], "EPCFG.bin");

          switch(action) {
            case OptionsAction.Load: {
              if(!File.Exists(file)) {
                this.OptionsHook.IsChecked = true;
                break;
              }
              try {
                using(var filestream = File.OpenRead(file)) {
                  var firstByte = filestream.ReadByte();
                  this.OptionsHook.IsChecked = firstByte < 0 || (firstByte & OPTION_HOOK) == OPTION_HOOK;
                }
              } catch { }
              break;
            }

            case OptionsAction.Save: {
              try {
                // OpenWrite does not truncate, so only the first byte is replaced and any later
                // bytes remain.
                using(var filestream = File.OpenWrite(file))
                  filestream.WriteByte((Boolean)this.OptionsHook.IsChecked ? OPTION_HOOK : OPTION_NONE);
              } catch { }
              break;
            }
          }
          break;
        }
      }
    }

    private void ShowSuspiciousBehavior(String[] arguments) {
      var errorData = new String[5];
      String[] logLines;
      try {
        logLines = File.ReadLines($"BRAMEMEX Patch Log/{arguments[2]}").ToArray();
      } catch {
        logLines = new String[]{"Unknown, Unknown", "Unknown", "Unknown"};
      }
      var flagParts = logLines[0].Split(new String[] {", "}, StringSplitOptions.None);
      var details = String.Join("\n", logLines.Skip(2));
      // errorData layout used by ContactTeam and the repair action: 0 category, 1 reason, 2 the
      // whole first line, 3 details joined by newlines, 4 file path.
      errorData[0] = flagParts[0];
      errorData[1] = flagParts[1];
      errorData[2] = logLines[0];
      errorData[3] = details;
      errorData[4] = logLines[1];
      int type = 0;
      string message1 = "";
      string message2 = "";

      switch(errorData[0]) {
        case "File": {
          switch(errorData[1]) {
            case "CannotRead": {
              type = 1;
              message1 = $"{Texts.SuspiciousBehavior.CouldNotReadFile}\n";
              message1 += Texts.SuspiciousBehavior.PrettySuspectHaveCheatNotKnow;
              message2 = $"{Texts.SuspiciousBehavior.FilePath}: {errorData[4]}";
              break;
            }
            case "BarHash": {
              type = 2;
              break;
            }
            case "Forbidden": {
              type = 3;
              message1 = $"{Texts.SuspiciousBehavior.FileContainsForbiddenCommands}\n";
              message1 += Texts.SuspiciousBehavior.RemoveCommandOrTryRepair;
              message2 = $"{Texts.SuspiciousBehavior.FilePath}: {errorData[4]}\n";
              message2 += errorData[3];
              // Limits the second text line to 60 pixels, since the details appended to it can be
              // long.
              GenericText2.MaxHeight = 60;
              break;
            }
            case "Corrupted": {
              type = 3;
              message1 = $"{Texts.SuspiciousBehavior.CouldNotReadFileCorrupted}\n";
              message1 += Texts.SuspiciousBehavior.PrettySuspectHaveCheatNotKnow;
              message2 = $"{Texts.SuspiciousBehavior.FilePath}: {errorData[4]}";
              break;
            }
          }
          break;
        }
        case "Process": {
          switch(errorData[1]) {
            case "CannotRead": {
              type = 1;
              message1 = $"{Texts.SuspiciousBehavior.CouldNotReadFile}\n";
              message1 += Texts.SuspiciousBehavior.PrettySuspectIsCheatNotKnow;
              message2 = $"{Texts.SuspiciousBehavior.FilePath}: {errorData[4]}";
              break;
            }
            case "Forbidden": {
              type = 1;
              message1 = $"{Texts.SuspiciousBehavior.KnowCheatProgram}\n";
              message1 += Texts.SuspiciousBehavior.DontRunWhilePlaying;
              message2 = $"{Texts.SuspiciousBehavior.FilePath}: {errorData[4]}";
              break;
            }
          }
          break;
        }
      }

      this.ShowGenericWindow();
      this.GenericTextHeader.Text = Texts.SuspiciousBehavior.DetectedSuspiciousBehaviorGameClosed;
      // Types 0 and 1 share the buttons for returning to the main screen and contacting the team.
      // Type 2 offers a fresh download, and type 3 offers renaming the file.
      switch(type){
        case 0:
        case 1: {
          if(type == 0) {
            this.GenericText1.Text = String.Format(Texts.Global.UnexpectedErrorOccurred,
              "BRAMEMEX Patch");
            this.GenericText2.Text = Texts.Global.ContinueIssueContactTeam;
            this.GenericText3.Text = Texts.Global.SorryForThisInconvenience;
          } else {
            this.GenericText1.Text = message1;
            this.GenericText2.Text = message2;
            this.GenericText3.Text = Texts.SuspiciousBehavior.FalsePositiveContactTeamSupport;
          }
          this.FirstButton.Content = Texts.Global.MainWindow;
          this.SecondButton.Content = Texts.SuspiciousBehavior.ContactTeam;
          this.ZeroButton.Visibility = Visibility.Collapsed;
          // Returning to the main screen runs InitializeWindow, which also restarts the update
          // check.
          this._firstButtonClick = this.InitializeWindow;
          this._secondButtonClick = () => {
            this.ContactTeam(errorData);
          };
          break;
        }
        case 2: {
          GenericText1.Text = Texts.Global.InstallingLatestVersionShouldRepair;
          GenericText2.Text += Texts.Global.AutomaticInstallationOrBrowser;
          GenericText3.Text += Texts.Global.ContinueIssueContactTeam;
          this.ZeroButton.Content = Texts.SuspiciousBehavior.ContactTeam;
          this.FirstButton.Content = Texts.Global.InBrowser;
          this.SecondButton.Content = Texts.Global.Automatically;
          this._zeroButtonClick = () => this.ContactTeam(errorData);
          this._firstButtonClick = () => Diag.Process.Start(DownloadUrl);
          this._secondButtonClick = () => {
            this.SecondButton.IsEnabled = false;
            this.SecondButton.Content = String.Format("{0}..", Texts.Global.Connecting);
            ThreadPool.QueueUserWorkItem(_ => {
              var webService = new LatestPatchVersion();
              webService.Request.ReleaseType = _releaseType;
              webService.DoRequest();
              this.Dispatcher.BeginInvoke((Action)(() => {
                if(webService.Response?.Version == null) {
                  this.SecondButton.IsEnabled = true;
                  this.SecondButton.Content = Texts.Global.TryAgain;
                  MessageBox.Show(String.Format("{0}\n\n", Texts.Global.ServerCannotReached) +
                    Texts.Global.TryAgainKeepErrorDownloadInstall, Texts.Global.LauncherTitle,
                    MessageBoxButton.OK, MessageBoxImage.Asterisk);
                } else {
                  this.DownloadUpdate(webService);
                }
              }));
            });
          };
          break;
        }
        case 3: {
          this.GenericText1.Text = message1;
          this.GenericText2.Text = message2;
          this.GenericText3.Text = $"{Texts.SuspiciousBehavior.TryRepairRenameFileScannedAntiCheat}\n\n";
          this.GenericText3.Text += Texts.Global.ContinueIssueContactTeam;
          this.FirstButton.Content = Texts.SuspiciousBehavior.ContactTeam;
          this.SecondButton.Content = Texts.SuspiciousBehavior.Repair;
          this.ZeroButton.Visibility = Visibility.Collapsed;
          this._firstButtonClick = () => {
            this.ContactTeam(errorData);
          };
          // Renames the flagged file to its name plus .backup, deleting an older backup first. On
          // failure it shows a screen with the action button disabled. On success it offers the
          // main window or LaunchGame.
          this._secondButtonClick = () => {
            var newFileName = $"{errorData[4]}.backup";
            try {
              if(File.Exists(newFileName)) {
                File.Delete(newFileName);
              }
              File.Move(errorData[4], newFileName);
            } catch {
              this.ShowGenericWindow();
              this.GenericTextHeader.Text = Texts.SuspiciousBehavior.CannotRenamedFileUnknownReason;
              this.GenericText1.Text = Texts.SuspiciousBehavior.ProcessLockingFileNeedRestartComputer;
              this.GenericText2.Text = Texts.Global.ContinueIssueContactTeam;
              this.SecondButton.IsEnabled = false;
              this.ZeroButton.Visibility = Visibility.Collapsed;
              return;
            }

            this.ShowGenericWindow();
            this.GenericTextHeader.Text = Texts.SuspiciousBehavior.OperationCompletedSuccessfully;
            this.GenericText1.Text = $"{Texts.SuspiciousBehavior.CanStartGameAndPlay}\n";
            this.GenericText1.Text += Texts.Global.ContinueIssueContactTeam;
            this.GenericText2.Text = $"{Texts.SuspiciousBehavior.FileRenamedTo}:";
            this.GenericText3.Text = newFileName;
            this.FirstButton.Content = Texts.Global.MainWindow;
            this.SecondButton.Content = Texts.Global.Launch;
            this.ZeroButton.Visibility = Visibility.Collapsed;
            this._firstButtonClick = this.InitializeWindow;
            this._secondButtonClick = this.LaunchGame;
          };
          break;
        }
      }
    }

    /// <summary>
    /// Shows the contact steps. The ErrorReport action builds a plain-text report from the OS, the
    /// bitness, the patch version and errorData entries 2 to 4, shows it in GenericBox, and rebinds
    /// the button to copy that text.
    /// </summary>
    private void ContactTeam(String[] errorData) {
      this.ShowGenericWindow();
      this.GenericTextHeader.Text = Texts.SuspiciousBehavior.FollowStepsBelowContactTeam;
      this.GenericText1.Text = Texts.SuspiciousBehavior.NeedCreateAccounForumNotHave;
      this.GenericText2.Text = Texts.SuspiciousBehavior.CopyReportNewTopicPasteError;
      this.GenericText3.Text = Texts.SuspiciousBehavior.NotObligatoryAdditionalInformationAboutError;
      this.ZeroButton.Content = Texts.SuspiciousBehavior.NewAccount;
      this.FirstButton.Content = Texts.Global.ForumSupport;
      this.SecondButton.Content = Texts.SuspiciousBehavior.ErrorReport;
      this._zeroButtonClick = () => Diag.Process.Start(RegisterUrl);
      this._firstButtonClick = () => Diag.Process.Start(SupportUrl);
      this._secondButtonClick = () => {
        var info = "Error: Suspicious Behavior\n";
        info += $"OS Version: {Environment.OSVersion}\n";
        info += $"OS Platform: {(Environment.Is64BitOperatingSystem ? "64 Bit" : "32 Bit")}\n";
        info += $"Patch Version: {Patch.Version}\n";
        info += $"Error: {errorData[2]}\n";
        info += $"Details: {errorData[3]}\n";
        info += $"File Path: {errorData[4]}\n";
        this.ShowGenericWindow();
        this.GenericTextHeader.Text = Texts.SuspiciousBehavior.ErrorReport;
        this.GenericBox.Text = info;
        this.GenericBox.Visibility = Visibility.Visible;
        this.ZeroButton.Content = Texts.SuspiciousBehavior.NewAccount;
        this.FirstButton.Content = Texts.Global.ForumSupport;
        this.SecondButton.Content = Texts.SuspiciousBehavior.CopyThis;
        this._zeroButtonClick = () => Diag.Process.Start(RegisterUrl);
        this._firstButtonClick = () => Diag.Process.Start(SupportUrl);
        // Focuses and selects the box so the copied text is highlighted.
        this._secondButtonClick = () => {
          Keyboard.Focus(this.GenericBox);
          this.GenericBox.SelectAll();
          Clipboard.SetText(this.GenericBox.Text);
        };
      };
    }

    /// <summary>
    /// Hidden helper for --SymbolicLink. It ensures RM3 exists under Game.Paths[1] and, when RMF is
    /// absent, creates RMF as a directory link to RM3, so files that InstallUpdate copies into RM3
    /// can also be reached through RMF. Errors are ignored, and CommandLine then shuts down.
    /// </summary>
    private void SymbolicLink() {
      this.ShowInTaskbar = false;
      this.Visibility = Visibility.Collapsed;
      try {
        var directory3 = Path.Combine(Game.Paths[1], "RM3\\");
        var directoryf = Path.Combine(Game.Paths[1], "RMF\\");
        if(!Directory.Exists(directory3))
          Directory.CreateDirectory(directory3);
        if(!Directory.Exists(directoryf))
          NativeMethods.CreateSymbolicLink(directoryf, directory3, SYMBOLIC_LINK_FLAG_DIRECTORY);
      } catch { }
    }

    private void ShowUnexpectedError(String[] arguments) {
      this.ShowGenericWindow();
      // An arguments[2] of Launcher names the launcher in the header; any other value names the
      // patch.
      var version = arguments[2] == "Launcher" ? "BRAMEMEX Launcher" : "BRAMEMEX Patch";
      this.GenericTextHeader.Text = string.Format(Texts.Global.UnexpectedErrorOccurred, version);
      this.GenericText1.Text = Texts.Others.ErrorReportSentToTeam;
      this.GenericText2.Text = Texts.Global.ContinueIssueContactTeam;
      this.GenericText3.Text = Texts.Global.SorryForThisInconvenience;
      this.FirstButton.Content = Texts.Global.ForumSupport;
      this.SecondButton.Content = Texts.Global.MainWindow;
      this.ZeroButton.Visibility = Visibility.Collapsed;
      this._firstButtonClick = () => Diag.Process.Start(SupportUrl);
      this._secondButtonClick = this.InitializeWindow;
    }

    private void ShowWarningDll() {
      this.ShowGenericWindow();
      this.GenericTextHeader.Text = Texts.Others.PatchEncounteredErrorStarting;
      this.GenericText1.Text = Texts.Global.InstallingLatestVersionShouldRepair;
      this.GenericText2.Text = Texts.Global.AutomaticInstallationOrBrowser;
      this.GenericText3.Text = Texts.Global.ContinueIssueContactTeam;
      this.ZeroButton.Content = Texts.Global.ForumSupport;
      this.FirstButton.Content = Texts.Global.InBrowser;
      this.SecondButton.Content = Texts.Global.Automatically;
      this._zeroButtonClick = () => Diag.Process.Start(SupportUrl);
      this._firstButtonClick = () => Diag.Process.Start(DownloadUrl);
      // Re-queries the latest version on the current channel and, on success, goes straight to
      // DownloadUpdate without the offer screen. No answer, or a null version, re-enables the
      // button as Try again.
      this._secondButtonClick = () => {
        this.SecondButton.IsEnabled = false;
        this.SecondButton.Content = String.Format("{0}..", Texts.Global.Connecting);
        ThreadPool.QueueUserWorkItem(_ => {
          var webService = new LatestPatchVersion();
          webService.Request.ReleaseType = _releaseType;
          webService.DoRequest();
          this.Dispatcher.BeginInvoke((Action)(() => {
            if(webService.Response?.Version == null) {
              this.SecondButton.IsEnabled = true;
              this.SecondButton.Content = Texts.Global.TryAgain;
              MessageBox.Show(String.Format("{0}\n\n", Texts.Global.ServerCannotReached) +
                Texts.Global.TryAgainKeepErrorDownloadInstall, Texts.Global.LauncherTitle,
                MessageBoxButton.OK, MessageBoxImage.Asterisk);
            } else {
              this.DownloadUpdate(webService);
            }
          }));
        });
      };
    }

    /// <summary>
    /// Both actions here only open browser pages.
    /// </summary>
    private void ShowVisualCWarning() {
      this.ShowGenericWindow();
      this.GenericTextHeader.Text = Texts.Others.PatchFailedToStart;
      this.GenericText1.Text = Texts.Others.VisualCNotProperlyInstalled;
      this.GenericText2.Text = Texts.Others.VisualCManuallyInstallOpenBrowser;
      this.GenericText3.Text = Texts.Global.ContinueIssueContactTeam;
      this.FirstButton.Content = Texts.Global.ForumSupport;
      this.SecondButton.Content = Texts.Global.Download;
      this.ZeroButton.Visibility = Visibility.Collapsed;
      this._firstButtonClick = () => Diag.Process.Start(SupportUrl);
      this._secondButtonClick = () => Diag.Process.Start(VisualCUrl);
    }

    /// <summary>
    /// Hidden helper for --SendReport. arguments[2] chooses the report, and any other value sends
    /// nothing before CommandLine shuts down. Both local functions read their log from the BRAMEMEX
    /// Patch Log folder relative to the current directory and return silently if it cannot be read.
    /// </summary>
    private void SendReport(String[] arguments) {
      this.ShowInTaskbar = false;
      this.Visibility = Visibility.Collapsed;

      // arguments[3] names the service and arguments[4] the log file. The whole text of that file
      // is sent along with the patch version.
      void PatchError() {
        var message = "";
        try {
          message = File.ReadAllText($"BRAMEMEX Patch Log/{arguments[4]}");
        } catch { return; }
        new ReportPatchError {
          Request = {
            Service = arguments[3],
            Message = message,
            PatchVersion = Patch.Version
          }
        }.DoRequest();
      }

      void SuspiciousBehavior() {
        String[] data;
        try {
          data = File.ReadLines($"BRAMEMEX Patch Log/{arguments[3]}").ToArray();
        } catch { return; }

        var playerInformation = Path.Combine(Game.Paths[1], @"Users3\NewProfile3.xml");
        XDocument xml = null;
        try {
          xml = XDocument.Load(playerInformation);
        } catch { }

        // The fixed defaults apply when the profile could not be loaded or has no such element.
        var esoName = xml?.Descendants("ESOName", StringComparison.OrdinalIgnoreCase).FirstOrDefault()?.Value ?? "Unknown";
        var guid = xml?.Descendants("GUID", StringComparison.OrdinalIgnoreCase).FirstOrDefault()?.Value ?? "{00000000-0000-0000-0000-000000000000}";
        // Only adapters that are up and of Ethernet or Wi-Fi type count. The first one in
        // enumeration order is used, formatted by PhysicalAddress.ToString as hex digits without
        // separators.
        var macAddress = NetworkInterface
          .GetAllNetworkInterfaces()
          .Where(networkInterface => networkInterface.OperationalStatus == OperationalStatus.Up)
          .Where(networkInterface => networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
          .FirstOrDefault()
          ?.GetPhysicalAddress().ToString() ?? "000000000000";
        string ipAddress = null;
        using(WebClient wc = new WebClient()) {
          try {
            // Asks an external echo service for the public address. A failure or an empty reply
            // leaves the default.
            ipAddress = wc.DownloadString("http://icanhazip.com/");
          } catch { }
        }
        if(string.IsNullOrEmpty(ipAddress))
          ipAddress = "0.0.0.0";

        // Strips both game folder prefixes. For example, Game.Paths[0] followed by \Data\x.bar
        // becomes \Data\x.bar, so the report carries a path relative to those folders.
        var filePath = data[1];
        filePath = filePath.Replace(Game.Paths[0], "");
        filePath = filePath.Replace(Game.Paths[1], "");

        var details = String.Join("\n", data.Skip(2));
        new ReportHackingIncident() {
          Request = {
            Details = details,
            EsoName = esoName,
            FilePath = filePath,
            Flag = data[0],
            Guid = guid,
            IpAddress = ipAddress,
            MacAddress = macAddress,
            PatchVersion = Patch.Version
          }
        }.DoRequest();
      }

      switch(arguments[2]) {
        case "PatchError": {
          PatchError();
          break;
        }

        case "SuspiciousBehavior": {
          SuspiciousBehavior();
          break;
        }
      }
    }
  }
}
