/*
 * Loads the game list from a remote JSON manifest, downloads and caches each game's artwork, and
 * creates one updater per game keyed by game name. It also exposes install, launch and
 * context-menu commands to the UI. Updater status drives two things: the main button's text and
 * command, and each game's progress fields. Status and progress events from the updaters come back
 * through handlers that find the matching game by AppName. The constructor creates the commands,
 * then loads the manifest, then applies saved settings, and only then hooks saving on process
 * exit. Almost every command looks up Updaters by SelectedGame.Name, so it needs a selected game
 * whose updater is registered.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Xml;
using launcher.Commands;
using launcher.Core;
using launcher.Messages;
using launcher.Models;
using Newtonsoft.Json;

namespace launcher.ViewModels
{
    public class LauncherViewModel : INotifyPropertyChanged
    {
        #region File Paths
        /// <summary>
        /// Relative folder for cached images, resolved against the process working directory rather
        /// than the executable's folder.
        /// </summary>
        private const string AssetDirectory = "Assets";
        #endregion
        
        #region Configuration Properties
        private GameModel selectedGame;
        #endregion
        
        #region Bindable Command Properties
        public string ButtonText { get; set; }
        public RelayCommand ButtonCommand { get; set; }
        public GameModel SelectedGame
        {
            get => selectedGame;
            set
            {
                // Re-assigning the same game does nothing; a new game refreshes the main button
                // from that game's updater status.
                if (Equals(selectedGame, value))
                    return;

                selectedGame = value;
                UpdateLauncherButton();
            } 
        }
        /// <summary>
        /// Keyed by GameModel.Name and filled by LoadGameManifest; a lookup for a name with no
        /// entry throws KeyNotFoundException.
        /// </summary>
        private Dictionary<string, GameUpdater> Updaters { get; set; }
        public ObservableCollection<GameModel> Games { get; set; }
        public ObservableCollection<ContextMenuModel> GameOptions { get; set; }
        
        #endregion
        
        #region Command Implementations
        /// <summary>
        /// Serves install, update and the disabled in-progress states; UpdateLauncherButton decides
        /// when it is bound to the main button.
        /// </summary>
        private RelayCommand InstallCommand { get; set; }
        private RelayCommand LaunchCommand { get; set; }
        #endregion
        
        public RelayCommand NavigateCommand { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;
        
        public LauncherViewModel()
        {
            // Instantiate lists.
            Games = new ObservableCollection<GameModel>();
            GameOptions = new ObservableCollection<ContextMenuModel>();
            Updaters = new Dictionary<string, GameUpdater>();
            
            // Register context menu options
            GameOptions.Add(new ContextMenuModel
            {
                Name = "Game Settings",
                Action = new RelayCommand(o =>
                {
                    // The config view model receives the game that is selected at click time.
                    Messenger.Default.Send(new ModalViewMessage(new GameConfigViewModel(SelectedGame)));
                })
            });
            GameOptions.Add(new ContextMenuModel
            {
                Name = "Check for Updates",
                Action = new RelayCommand(async o =>
                    {
                        var updater = Updaters[SelectedGame.Name];
                        // The status is captured so a failed check can restore it instead of
                        // leaving the game stuck.
                        var preCheckStatus = updater.Status;
                        // Set before the await, so once requery runs, the busy-state predicates of
                        // this option, Verify Installation and Install all return false while the
                        // manifest downloads.
                        updater.Status = UpdaterStatus.CheckingForUpdate;

                        try
                        {
                            using (var client = new WebClient())
                            {
                                // The updater's manifest is replaced with a fresh download before
                                // comparing. A false result from CheckForUpdate means nothing
                                // newer was found, so only then is the "Up to date" message shown.
                                updater.Manifest =
                                    new UpdaterManifest(await client.DownloadStringTaskAsync(SelectedGame.Manifest));
                            }

                            if (!updater.CheckForUpdate())
                                Messenger.Default.Send(new ModalMessage(MessageType.Message, "Up to date",
                                    "Your game client is currently up to date."));
                        }
                        catch (Exception e)
                        {
                            Messenger.Default.Send(new ModalMessage(MessageType.Error, "Error", e.Message));
                            updater.Status = preCheckStatus;
                        }

                        // Runs on success and failure alike. InvalidateRequerySuggested makes WPF
                        // re-evaluate CanExecute, because the status changed outside a normal UI
                        // event.
                        UpdatePresentation(SelectedGame, updater);
                        CommandManager.InvalidateRequerySuggested();
                    },
                    o =>
                    {
                        // Disabled while the selected game's updater is checking, updating or
                        // verifying; every other status enables it.
                        switch (Updaters[SelectedGame.Name].Status)
                        {
                            case UpdaterStatus.CheckingForUpdate:
                            case UpdaterStatus.Updating:
                            case UpdaterStatus.VerifyingInstallation:
                                return false;
                            default: return true;
                        }
                    }
                )
            });
            GameOptions.Add(new ContextMenuModel
            {
                Name = "Verify Installation",
                Action = new RelayCommand(async o =>
                {
                    try
                    {
                        await Updaters[SelectedGame.Name].VerifyInstallation();
                    }
                    catch (Exception e)
                    {
                        Messenger.Default.Send(new ModalMessage(MessageType.Error, "Error", e.Message));
                        // A failed verification resets the status to Ready instead of to the
                        // status it had before.
                        Updaters[SelectedGame.Name].Status = UpdaterStatus.Ready;
                    }

                    UpdateLauncherButton();
                    CommandManager.InvalidateRequerySuggested();
                }, o => {
                    switch (Updaters[SelectedGame.Name].Status)
                    {
                        case UpdaterStatus.CheckingForUpdate:
                        case UpdaterStatus.Updating:
                        case UpdaterStatus.VerifyingInstallation:
                            return false;
                        default: return true;
                    }
                })
            });
            GameOptions.Add(new ContextMenuModel
            {
                Name = "Open in Explorer",
                Action = new RelayCommand(o => Process.Start("explorer.exe", "/open, " + Updaters[SelectedGame.Name].GetOutputDirectory()), o
                    => Directory.Exists(Updaters[SelectedGame.Name].GetOutputDirectory()))
            });
            
            // Register Commands
            InstallCommand = new RelayCommand(async o =>
            {
                // Shows an indeterminate bar at once, because the file list has to be fetched
                // before any size is known.
                SelectedGame.IsStepIndeterminate = true;
                SelectedGame.ProgressMessage = "Preparing to install...";

                var updater = Updaters[SelectedGame.Name];
                var preUpdateStatus = updater.Status;

                try
                {
                    var fileList = await updater.GetUpdateList();
                    // The install size is the summed Bytes of every listed file; for example,
                    // files of 300 MB and 200 MB give 500 MB to compare against free space.
                    var installationSize = fileList.Sum(x => x.Bytes);
                    // Free space is measured on the drive holding the launcher's entry assembly.
                    // If no drive matches, First throws and the outer catch reports it.
                    var drive =
                        DriveInfo.GetDrives().First(d =>
                            d.RootDirectory.FullName == Path.GetPathRoot(Assembly.GetEntryAssembly().Location));
                    var sz = ByteSuffix.ToSize(installationSize, ByteSuffix.SizeUnits.MB);

                    if (drive.TotalFreeSpace < installationSize)
                    {
                        Messenger.Default.Send(new ModalMessage(MessageType.Error, "Error",
                            $"This install requires {sz} MBs of space.\n\nPlease clear up disk space and try again."));
                        UpdatePresentation(SelectedGame, updater);
                        return;
                    }

                    // The install only proceeds inside the Yes callback. The outer try has
                    // finished by the time that runs, so failures during the install are handled
                    // by the inner catch.
                    Messenger.Default.Send(new ModalMessage(MessageType.Confirmation, "Info",
                        $"This installation will require {sz} MBs of space.\n\nDo you wish to continue?",
                        // What to do when YES is pressed.
                        async () =>
                        {
                            try
                            {
                                // Kills every running process with that name and waits for each to
                                // exit before the update starts; an empty name skips this step.
                                if (SelectedGame.PreInstallTask.Length > 0)
                                {
                                    foreach (var closingProc in Process.GetProcessesByName(SelectedGame.PreInstallTask))
                                    {
                                        closingProc.Kill();
                                        closingProc.WaitForExit();
                                        closingProc.Dispose();
                                    }
                                }

                                // Reuses the file list computed before the prompt rather than
                                // fetching it again.
                                await Updaters[SelectedGame.Name].StartUpdate(false, fileList);
                            }
                            catch (Exception e)
                            {
                                Messenger.Default.Send(new ModalMessage(MessageType.Error, "Error", e.Message));
                                updater.Status = preUpdateStatus;
                                UpdatePresentation(SelectedGame, updater);
                            }
                        }, 
                        // Callback when NO is pressed.
                        () => UpdatePresentation(SelectedGame, updater)));
                }
                catch (Exception e)
                {
                    Messenger.Default.Send(new ModalMessage(MessageType.Error, "Error", e.Message));
                    updater.Status = preUpdateStatus;
                    UpdatePresentation(SelectedGame, updater);
                }
            }, o =>
            {
                // Disabled when Ready, because there is nothing to install, and during busy
                // states. NeedsInstall, NeedsUpdate and None enable it.
                switch (Updaters[SelectedGame.Name].Status)
                {
                    case UpdaterStatus.CheckingForUpdate:
                    case UpdaterStatus.Ready:
                    case UpdaterStatus.Updating:
                    case UpdaterStatus.VerifyingInstallation:
                        return false;
                    default:
                        return true;
                }
            });
                
            LaunchCommand = new RelayCommand(o =>
                {
                    try
                    {
                        // Run the application.
                        using (var process = new Process())
                        {
                            // Set working directory.
                            process.StartInfo.UseShellExecute = true;
                            // The working directory is the app directory joined with AppName. The
                            // executable path is that folder joined with Launch, made absolute.
                            process.StartInfo.WorkingDirectory =
                                Path.Combine(Updaters[SelectedGame.Name].GetAppDirectory(), SelectedGame.AppName);
                            process.StartInfo.FileName =
                                Path.GetFullPath(Path.Combine(Updaters[SelectedGame.Name].GetAppDirectory(),
                                    SelectedGame.AppName, SelectedGame.Launch));

                            // Two checks run: the working directory must sit under the app
                            // directory, and the executable must sit under the working directory.
                            // For example, a Launch of "..\\other.exe" resolves outside the
                            // working directory, so the launch throws and the catch shows an
                            // error.
                            if (!IsWithinDirectory(process.StartInfo.WorkingDirectory,
                                    Updaters[SelectedGame.Name].GetAppDirectory()) ||
                                !IsWithinDirectory(process.StartInfo.FileName, process.StartInfo.WorkingDirectory))
                                throw new InvalidOperationException(
                                    "The game executable is not located inside the game's installation directory.");

                            // Enabled arguments.
                            // Not the cleanest solution in the world.
                            process.StartInfo.Arguments =
                                string.Join
                                (
                                    " ",
                                    SelectedGame.Configuration.Select(i => i.Enabled ? i.Code : i.DisabledCode)
                                        .Where(x => !string.IsNullOrWhiteSpace(x)).ToArray()
                                );

                            // Disposing the Process object after Start releases only the handle;
                            // the started game keeps running.
                            process.Start();
                        }

                        // The launcher shuts itself down only after a successful start, when the
                        // CloseOnLaunch setting is on.
                        if (Properties.Settings.Default.CloseOnLaunch)
                            System.Windows.Application.Current.Shutdown();
                    }
                    catch (Exception e)
                    {
                        Messenger.Default.Send(new ModalMessage(MessageType.Error, "Error", e.Message));
                    }
                    
                }, o =>
                {
                    // Launch is disabled in three cases: any game is downloading, the game has no
                    // Launch entry, or the selected game's updater is not Ready.
                    if (AnyUpdatesInProgress())
                        return false;
                    if (SelectedGame.Launch.Length <= 0)
                        return false;
                    switch (Updaters[SelectedGame.Name].Status)
                    {
                        case UpdaterStatus.Ready:
                            return true;
                        default:
                            return false;
                    }
                });
            
            NavigateCommand = new RelayCommand(o =>
            {
                // The parameter is expected to be an XmlNode from the feed; any other type becomes
                // null through the as cast.
                Messenger.Default.Send(new ModalViewMessage(new PatchNotesViewModel(o as XmlNode)));
            });
            
            // Attempt to load the game library manifest.
            // If there is a problem here, throw a fatal error.
            // If there is a problem with the settings loading, let the user know.
            try
            {
                LoadGameManifest();
            }
            catch (Exception e)
            {
                // Returning here also skips loading saved settings.
                Messenger.Default.Send(new ModalMessage(MessageType.Fatal, "Fatal Error",
                    $"A fatal error occured while loading the game manifest:\n\n{e.Message}"));
                // The launcher closes, and a game list that did not load, empty or partial, must
                // not be saved over the settings file.
                return;
            }

            try
            {
                // Saved settings are applied after the manifest defaults, so they override
                // OnByDefault for the loaded games.
                GameSettings.DeserializeSettings(Games);
            } catch (Exception e)
            {
                Messenger.Default.Send(new ModalMessage(MessageType.Warning, "Warning",
                    $"There was an issue loading your application settings file. No settings have been loaded.\n\n{e.Message}"));
            }

            // Games is serialized on every process exit, but this handler is only attached when
            // the manifest loaded.
            AppDomain.CurrentDomain.ProcessExit += (o, e) => GameSettings.SerializeSettings(Games);
        }
        
        /// <summary>
        /// The directory is made absolute and given exactly one trailing separator, and the prefix
        /// check ignores case. An empty directory means the current directory. For example, with
        /// directory C:\\Games\\App, a path under C:\\Games\\AppOther fails, and so does
        /// C:\\Games\\App itself, because it lacks the trailing separator.
        /// </summary>
        private static bool IsWithinDirectory(string path, string directory)
        {
            var fullDirectory = Path.GetFullPath(string.IsNullOrEmpty(directory) ? "." : directory)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullDirectory, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Only Updating counts as in progress; checking and verifying states do not.
        /// </summary>
        private bool AnyUpdatesInProgress()
        {
            foreach (var updater in Updaters.Values)
            {
                if (updater.Status == UpdaterStatus.Updating)
                    return true;
            }
            return false;
        }
        
        /// <summary>
        /// Rebuilds everything synchronously on the calling thread and returns without change while
        /// any game is downloading. It clears Updaters and Games before the downloads, so a failure
        /// part-way leaves them partly filled.
        /// </summary>
        private void LoadGameManifest()
        {
            if (AnyUpdatesInProgress())
                return;

            Updaters.Clear();
            Games.Clear();

            using (var http = new WebClient())
            {
                var raw = http.DownloadString(Properties.Settings.Default.GameManifest);
                var localGames = BuildGameModels(raw);

                // new entries.
                foreach (var i in localGames)
                {
                    // Process defaults.
                    foreach (var configuration in i.Configuration)
                        configuration.Enabled = configuration.OnByDefault;
                    
                    Games.Add(i);
                }

                foreach (var curGame in Games)
                {
                    // The XPath selects RSS items, which feed the patch-notes list that
                    // NavigateCommand opens.
                    curGame.FeedDataProvider = new XmlDataProvider()
                    {
                        Source = curGame.Feed,
                        XPath = "/rss/channel/item"
                    };

                    // Each game's manifest is fetched with the same blocking client. Handlers are
                    // subscribed before CheckForUpdate is called, so any status events it raises
                    // are handled.
                    var updater = new GameUpdater(new UpdaterManifest(http.DownloadString(curGame.Manifest)),
                        curGame.AppName);

                    updater.OnUpdaterStatusChanged += OnUpdaterStatusChanged;
                    updater.OnUpdaterProgressChanged += OnUpdaterProgressChanged;

                    // Indexer assignment means a duplicate Name replaces the earlier updater
                    // instead of throwing, while both games stay in Games.
                    Updaters[curGame.Name] = updater;
                    updater.CheckForUpdate();
                }
            }

            // Setting through the property also refreshes the main button for the first game.
            if (Games.Count > 0)
                SelectedGame = Games.First();
        }

        /// <summary>
        /// Caches by file name alone, and an existing file is never downloaded again. For example,
        /// .../a/icon.png and .../b/icon.png both map to Assets/icon.png, so the second returns the
        /// first image.
        /// </summary>
        private BitmapImage GetResource(Uri resource)
        {
            var fileName = Path.GetFileName(resource.LocalPath);
            var saveLocation = Path.Combine(AssetDirectory, fileName);
            // GetFullPath is needed because a Uri built from a plain relative path without a
            // UriKind throws.
            var absUri = new Uri(Path.GetFullPath(saveLocation));

            if (File.Exists(saveLocation))
                return new BitmapImage(absUri);
            
            if (!Directory.Exists(AssetDirectory))
                Directory.CreateDirectory(AssetDirectory);

            using (var client = new WebClient())
                client.DownloadFile(resource, saveLocation);

            return new BitmapImage(absUri);
        }
        
        private GameModel[] BuildGameModels(string data)
        {
            var models = JsonConvert.DeserializeObject<GameModel[]>(data);

            foreach (var model in models)
            {
                // Each path must be an absolute URI or the Uri constructor throws; that error
                // reaches the constructor's fatal-error handler.
                model.Icon = GetResource(new Uri(model.IconPath, UriKind.Absolute));
                model.Background = GetResource(new Uri(model.BackgroundPath, UriKind.Absolute));
                model.Logo = GetResource(new Uri(model.LogoPath, UriKind.Absolute));
            }

            return models;
        }

        public void UpdateLauncherButton()
        {
            if (SelectedGame == null)
                return;

            // VerifyingInstallation has no case, so the button keeps its previous text and
            // command. CheckingForUpdate shows "Play" but binds InstallCommand, whose predicate is
            // false in that state, so the button stays disabled.
            switch (Updaters[SelectedGame.Name].Status)
            {
                case UpdaterStatus.NeedsInstall:
                    ButtonText = "Install";
                    ButtonCommand = InstallCommand;
                    break;
                case UpdaterStatus.CheckingForUpdate:
                    ButtonText = "Play";
                    ButtonCommand = InstallCommand;
                    break;
                case UpdaterStatus.NeedsUpdate:
                    ButtonText = "Update";
                    ButtonCommand = InstallCommand;
                    break;
                case UpdaterStatus.Updating:
                    ButtonText = "Updating";
                    ButtonCommand = InstallCommand;
                    break;
                case UpdaterStatus.None:
                case UpdaterStatus.Ready:
                    ButtonText = "Play";
                    ButtonCommand = LaunchCommand;
                    break;
            }
        }

        /// <summary>
        /// Called on every bit that gets downloaded.
        /// Used to update launcher and the in-memory indicator on what is currently going on in the UI.
        /// </summary>
        /// <param name="s">The updater object in question.</param>
        /// <param name="e">The event arguments.</param>
        private void OnUpdaterProgressChanged(Updater s, EventArgs e)
        {
            // The game is matched by AppName, not by the Name used as the Updaters key; a progress
            // event for an unknown AppName is ignored.
            var updater = s as GameUpdater;
            var model = Games.FirstOrDefault(g => g.AppName == updater.AppName);
            
            if (null == model)
                return;

            model.IsStepIndeterminate = false;
            model.ProgressMax = updater.BytesTotal;

            var remaining = updater.BytesTotal - updater.BytesReceived;
            // Speed is the average since the timer started. For example, 50 MB received of 200 MB
            // after 10 s gives 150 MB remaining at 5 MB/s. With zero elapsed time the division is
            // floating-point, so it yields infinity or NaN rather than throwing.
            var speed = updater.BytesReceived / updater.Timer.Elapsed.TotalSeconds;
            model.ProgressMessage = $"Downloading: {ByteSuffix.ToSize(remaining, ByteSuffix.SizeUnits.MB)} MB Remaining @ {ByteSuffix.ToSize(speed, ByteSuffix.SizeUnits.MB)} MB/s";
            model.Progress = updater.BytesReceived;
        }

        private void UpdatePresentation(GameModel Game, Updater Updater)
        {
            // Every branch resets Progress to 0. Busy states show the mini progress indicator; the
            // others collapse it. The strings "Visible" and "Collapsed" are WPF Visibility names,
            // and None has no case, so its fields are left as they were.
            switch (Updater.Status)
            {
                case UpdaterStatus.CheckingForUpdate:
                    Game.ProgressMessage = "Checking for updates...";
                    Game.Progress = 0;
                    Game.IsStepIndeterminate = true;
                    Game.MiniProgressVisibility = "Visible";
                    break;
                case UpdaterStatus.VerifyingInstallation:
                    Game.ProgressMessage = "Verifying Installation...";
                    Game.Progress = 0;
                    Game.IsStepIndeterminate = true;
                    Game.MiniProgressVisibility = "Visible";
                    break;
                case UpdaterStatus.NeedsInstall:
                    Game.ProgressMessage = "Game is not installed.";
                    Game.Progress = 0;
                    Game.IsStepIndeterminate = false;
                    Game.MiniProgressVisibility = "Collapsed";
                    break;
                case UpdaterStatus.NeedsUpdate:
                    Game.ProgressMessage = "An update is available.";
                    Game.Progress = 0;
                    Game.IsStepIndeterminate = false;
                    Game.MiniProgressVisibility = "Collapsed";
                    break;
                case UpdaterStatus.Ready:
                    Game.Progress = 0;
                    Game.ProgressMessage = "Ready to play!";
                    Game.IsStepIndeterminate = false;
                    Game.MiniProgressVisibility = "Collapsed";
                    break;
                case UpdaterStatus.Updating:
                    Game.ProgressMessage = "Preparing to install...";
                    Game.Progress = 0;
                    Game.IsStepIndeterminate = true;
                    Game.MiniProgressVisibility = "Visible";
                    break;
            }
            
            // Refreshes the button for SelectedGame, which may differ from the game passed in.
            UpdateLauncherButton();
        }

        private void OnUpdaterStatusChanged(Updater s, UpdaterStatusEventArgs e)
        {
            var updater = s as GameUpdater;
            // Matched by AppName, as in the progress handler; events from an updater with no
            // matching game are ignored.
            var model = Games.FirstOrDefault(g => g.AppName == updater.AppName);

            if (null == model)
                return;
            
            UpdatePresentation(model, updater);
            UpdateLauncherButton();
        }
    }
}
