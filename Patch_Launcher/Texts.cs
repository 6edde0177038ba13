/*
 * Holds the launcher's user-facing English text as constants, grouped in nested classes by screen
 * or subject. Entries with {0} or {1} are composite format strings to be filled with
 * String.Format, so a literal brace in any entry would have to be doubled. Some names appear in
 * more than one group (GameAlreadyRunning, CannotStartGame), so callers must qualify them with the
 * group.
 */
namespace Patch_Launcher {
  public static class Texts {
    public static class Main {
      /// <summary>
      /// These four messages cover the outcomes of an update check: server unreachable, patch
      /// current, malformed answer, and newer patch available.
      /// </summary>
      public const string UpdatesUnavailable        = "Updates are unavailable: the update server can't be reached.";
      public const string NoNewUpdates              = "Your patch is up to date.";
      public const string InvalidUpdate             = "The update server gave an invalid answer.";
      public const string OutdatedVersion           = "A new update is available. Click here to install it.";
      public const string GameRanger_Support        = "Game Ranger Support";
      /// <summary>
      /// Needs two arguments, the current setup as {0} and the proposed one as {1}; String.Format
      /// given only one argument throws a FormatException.
      /// </summary>
      public const string GameRanger_Configure      = "The game is set up to play on {0}. Do you want to set it up to play on {1}?";
      /// <summary>
      /// Needs one argument, the setup now in effect.
      /// </summary>
      public const string GameRanger_Success        = "The game is now set up to play on {0}.";
      public const string GameRanger_Actived_Details = "Game Ranger is enabled: start the game from Game Ranger. To play on ESO again, switch back in Tools, Game Ranger.";
      public const string No                        = "No";
      public const string Yes                       = "Yes";
      public const string GameAlreadyRunning        = "The game is already running.";
      public const string CannotStartGame           = "The game could not be started.";
    }

    public static class Update {
      /// <summary>
      /// Needs one argument, the installed version.
      /// </summary>
      public const string YourCurrentVersion        = "Your current version: {0}";
      /// <summary>
      /// Needs one argument, the update being downloaded.
      /// </summary>
      public const string DownloadingUpdate         = "Downloading update {0}";
      /// <summary>
      /// The percent sign after {0} is plain text in a composite format, so formatting with 42
      /// gives "42% complete".
      /// </summary>
      public const string ProgressComplete          = "{0}% complete";
      public const string PatchNotes                = "Patch Notes";
      public const string UpdateNotes               = "Update Notes";
      public const string Discussion                = "Discussion";
      public const string GameRunning               = "The game is running";
      public const string NeedCloseFirstInstall     = "The game must be closed before the update can be installed.";
      /// <summary>
      /// IClosed and CloseIt are the two answers to the choice this sentence offers.
      /// </summary>
      public const string WeCloseOrYourself         = "We can close it for you, or you can close it yourself.";
      public const string IClosed                   = "I closed it";
      public const string CloseIt                   = "Close it";
      public const string UnknownCantCloseGameNecessary = "The game could not be closed for an unknown reason. Please close it yourself to install the update.";
      public const string InstallingUpdate          = "Installing update";
      public const string PleaseWaitWhileUpdateInstalled = "Please wait while the update is installed.";
      public const string InstallationCompleteRestartLauncher = "When the installation is complete, the launcher restarts.";
    }

    public static class Global {
      public const string LauncherTitle             = "BRAMEMEX Patch Launcher";
      /// <summary>
      /// Needs one argument, which goes after "in the".
      /// </summary>
      public const string UnexpectedErrorOccurred   = "An unexpected error occurred in the {0}.";
      public const string UnknownErrorOccurred      = "An unknown error occurred.";
      public const string TryAgainKeepErrorDownloadInstall = "Please try again. If the error persists, download and install the patch from the site.";
      public const string SorryForThisInconvenience = "We are sorry for this inconvenience.";
      public const string ContinueIssueContactTeam  = "If the issue continues, please contact the team.";
      public const string InstallingLatestVersionShouldRepair = "Installing the latest version should repair it.";
      public const string AutomaticInstallationOrBrowser = "Install it automatically, or download it in your browser.";
      public const string ServerCannotReached       = "The server can't be reached.";
      public const string Connecting                = "Connecting";
      public const string ForumSupport              = "Forum Support";
      public const string InBrowser                 = "In Browser";
      public const string Automatically             = "Automatically";
      public const string TryAgain                  = "Try Again";
      public const string Download                  = "Download";
      public const string Install                   = "Install";
      public const string Launch                    = "Launch";
      public const string MainWindow                = "Main Window";
      public const string Back                      = "Back";
      public const string OK                        = "OK";
    }

    public static class RecordedGame {
      public const string ToolUsage                 = "Open a recorded game to find the patch version it was played with. The launcher enables that version and starts the game, so that you can watch it.";
      public const string Open                      = "Open";
      /// <summary>
      /// Needs one argument, which goes after "of the".
      /// </summary>
      public const string CurrentVersion            = "This recorded game was played with the current version of the {0}.";
      /// <summary>
      /// CurrentVersion, OldVersion and VersionUnknown are the three possible results of reading a
      /// recorded game's version.
      /// </summary>
      public const string OldVersion                = "This recorded game was played with an older version of the BRAMEMEX Patch.";
      public const string VersionUnknown            = "The version of this recorded game is unknown: it can't be played.";
      public const string RunningCompatible         = "The game is running with a compatible version: you can watch this recorded game in it.";
      /// <summary>
      /// ClickLaunchProper fits when the current version plays the recording; ClickLaunchCompatible
      /// fits when another version must be enabled first.
      /// </summary>
      public const string ClickLaunchProper         = "Click Launch to start the game and watch it.";
      public const string ClickLaunchCompatible     = "Click Launch to start the game with a compatible version and watch it.";
      public const string GameAlreadyRunning        = "The game is already running. Close it before you launch a recorded game.";
      public const string UnknownProblem            = "An unknown problem kept the compatible version from being enabled.";
      public const string CannotStartGame           = "The game could not be started.";
    }

    public static class SuspiciousBehavior {
      public const string DetectedSuspiciousBehaviorGameClosed = "Suspicious behavior was detected and the game was closed.";
      public const string CouldNotReadFile          = "A file could not be read.";
      public const string CouldNotReadFileCorrupted = "A file could not be read: it is corrupted.";
      public const string PrettySuspectHaveCheatNotKnow = "We suspect that you have a cheat installed, maybe without knowing it.";
      public const string PrettySuspectIsCheatNotKnow = "We suspect that a cheat program is running, maybe without your knowing it.";
      public const string FileContainsForbiddenCommands = "A file contains forbidden commands.";
      public const string RemoveCommandOrTryRepair  = "Remove the commands, or try to repair it.";
      public const string KnowCheatProgram          = "A known cheat program is running.";
      public const string DontRunWhilePlaying       = "Don't run it while you play.";
      public const string FilePath                  = "File path";
      public const string FalsePositiveContactTeamSupport = "If you think this is a mistake, please contact the team's support.";
      public const string TryRepairRenameFileScannedAntiCheat = "Repair renames the file, so that the anti-cheat no longer scans it.";
      public const string ContactTeam               = "Contact Team";
      public const string Repair                    = "Repair";
      public const string CannotRenamedFileUnknownReason = "The file could not be renamed for an unknown reason.";
      public const string ProcessLockingFileNeedRestartComputer = "A process may be locking the file: restart your computer and try again.";
      public const string OperationCompletedSuccessfully = "The operation completed successfully.";
      public const string CanStartGameAndPlay       = "You can start the game and play.";
      /// <summary>
      /// Has no placeholder, so any new file name must be put next to this text rather than
      /// formatted into it.
      /// </summary>
      public const string FileRenamedTo             = "The file was renamed to";
      public const string FollowStepsBelowContactTeam = "Follow the steps below to contact the team.";
      /// <summary>
      /// The three steps carry their numbers in the text itself, so they must be shown in this
      /// order.
      /// </summary>
      public const string NeedCreateAccounForumNotHave = "1. Create an account on the forum if you don't have one.";
      public const string CopyReportNewTopicPasteError = "2. Copy the error report, open a new topic in Forum Support and paste it there.";
      public const string NotObligatoryAdditionalInformationAboutError = "3. Not required: add anything else you know about the error.";
      public const string NewAccount                = "New Account";
      public const string ErrorReport               = "Error Report";
      public const string CopyThis                  = "Copy This";
    }

    public static class Others {
      public const string ErrorReportSentToTeam     = "An error report was sent to the team.";
      public const string PatchEncounteredErrorStarting = "The patch encountered an error while starting.";
      public const string PatchFailedToStart        = "The patch failed to start.";
      public const string VisualCNotProperlyInstalled = "Microsoft Visual C++ is not properly installed.";
      public const string VisualCManuallyInstallOpenBrowser = "Download and install it yourself: Download opens it in your browser.";
    }

    public static class Soap {
      /// <summary>
      /// PatchServiceTests expects this text as the textHeader of the error that Soap.Download
      /// reports for a missing file.
      /// </summary>
      public const string ErrorWhileDownloadFile    = "An error occurred while downloading the file.";
      public const string DownloadCorrupted         = "The download is corrupted.";
      public const string DownloadCorruptedExplanation = "The downloaded file is not complete or not valid.";
      public const string DownloadCantWrite         = "The download could not be written.";
      public const string DownloadCantWriteExplanation = "The launcher has no permission to write the file, or the disk is full.";
      public const string Estimating                = "Estimating";
      public const string Finished                  = "Finished";
      /// <summary>
      /// Each unit comes as a singular and plural pair, so the caller must pick the form that
      /// matches the count.
      /// </summary>
      public const string Hour                      = "hour";
      public const string Hours                     = "hours";
      public const string Minute                    = "minute";
      public const string Minutes                   = "minutes";
      public const string Second                    = "second";
      public const string Seconds                   = "seconds";
    }
  }
}
