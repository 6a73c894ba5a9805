/*
 * Backs the browser's main page: it loads stored settings into bindable properties, rebuilds the
 * open tabs once stored data is ready, and reacts to messages from the browser, the tutorials, the
 * cube and the video player. Most setters write their value back through ApplicationSettingHelper
 * and broadcast a message on Messenger.Default. This means loading a setting also stores it again
 * and notifies listeners. The constructor registers the single Instance. Initialize must then run,
 * which loads settings, counts the start, restores tabs now or when SurfCubeSettings raises
 * DataLoaded, and subscribes to messages. Tab state lives in BrowserController.Default and stored
 * data in SurfCubeSettings.Instance. Both are shared with the rest of the app.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Microsoft.Phone;
using Microsoft.Phone.Shell;
using My3DBrowser.Controls;
using My3DBrowser.Core;
using My3DBrowser.CubeLogic;
using My3DBrowser.Messages;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Net.NetworkInformation;
using Coding4Fun.Phone.Controls;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Phone.Controls;
using System.Diagnostics;

namespace My3DBrowser.ViewModels {
    public class MainPageViewModel : ViewModelBase {
        private const string _TWITTERDEFAULTSCREENNAME = ".. no user set ..";

        private ObservableCollection<string> mobilizerModeList;
        private ObservableCollection<string> searchProviderList;

        private MobilizerTypes mobilizerMode;
        private bool isInPrivateMode;
        private bool isDesktopModeWebEnabled;
        private bool isFlickDetectionEnabled;
        private bool isFlickTutorialFinished;
        private bool isEdgeGrabEnabled;
        private bool isEdgeGrabTutorialFinished;
        private bool _isAppBarEnabled;
        private bool isJoystickAllowed;
        private bool isJoystickTutorialFinished;
        private bool isAutoFrontTurnEnabled;
        private bool isQuickTabBarShown;
        private bool isScreenOrientationLocked;
        private bool isRunningUnderLockScreenAllowed;
        private bool isLoadingAnimationEnabled;
        private string applicationInstanceID;
        private string currentUrl;
        private ObservableCollection<HistoryEntry> historyList;
        private HistoryEntry selectedHistory;
        private FavoritesEntry selectedFavourite;
        private ObservableCollection<FavoritesEntry> favouritesList;
        private JoystickSettings joystickSettings;
        private SearchProviderTypes selectedSearchProvider;
        private bool isLoading;
        private bool isInTutorialMode;
        /// <summary>
        /// Makes IsRunningUnderLockScreenAllowed apply the phone's idle detection mode only the
        /// first time its setter runs on this instance. In practice that is the call from
        /// LoadSettings.
        /// </summary>
        private bool appIdleDetectionModeHasBeenSet = false;
        /// <summary>
        /// Holds the stored start count. LoadSettings fills it directly, HandleFirstRun reads it,
        /// and Initialize then increments it through ApplicationStartCounter.
        /// </summary>
        private int applicationStartCounter = 0;
        private CubeFace _currentFace;

        /// <summary>
        /// True only while LoadSettings runs. It makes EnsureOneNavigationIsStillEnabled pass, so
        /// loading the navigation flags one by one, each possibly false, shows no message box and
        /// forces nothing back on.
        /// </summary>
        private Boolean _loadingSettings = false;
        private TrialState trialVSG;

        /// <summary>
        /// These static readers query storage without an instance. They use the same keys, and for
        /// private and mobilizer mode the same defaults, as LoadSettings and the instance setters.
        /// </summary>
        public static bool GetIsInPrivateMode() {
            return ApplicationSettingHelper.TryGetValueWithDefault("privateModeSettings", false);
        }

        public static MobilizerTypes GetMobilizerMode() {
            return ApplicationSettingHelper.TryGetValueWithDefault("mobilizerModeSettings", MobilizerTypes.Off);
        }

        /// <summary>
        /// Defaults to true when nothing is stored. LoadSettings always stores false under this key
        /// through IsInTutorialMode.
        /// </summary>
        public static bool GetIsInTutorialMode() {
            return ApplicationSettingHelper.TryGetValueWithDefault("isInTutorialModeSettings-2.0", true);
        }

        public static bool GetTrialWantsToKeepTrying() {
            return ApplicationSettingHelper.TryGetValueWithDefault("trialWantsToKeepTrying", true);
        }

        public static void SetTrialWantsToKeepTrying(bool value) {
            ApplicationSettingHelper.AddOrUpdateValue("trialWantsToKeepTrying", value);
        }

        public ObservableCollection<string> MobilizerModeList {
            get { return mobilizerModeList; }
            set { mobilizerModeList = value; }
        }

        public ObservableCollection<string> SearchProviderList {
            get { return searchProviderList; }
            set { searchProviderList = value; }
        }

        /// <summary>
        /// Sets defaults before any setting is loaded, including an unlocked orientation opacity of
        /// 0.4 that matches IsScreenOrientationLocked being false. Nothing in this class clears
        /// Instance, so constructing a second view model in the same process throws.
        /// </summary>
        public MainPageViewModel() {
            this.mobilizerModeList = new ObservableCollection<string>() {
                "Off",
                "On with Images",
                "On without Images"
            };

            this.searchProviderList = new ObservableCollection<string>() {
                "Google",
                "Bing"
            };

            this.isAutoFrontTurnEnabled = true;
            this.isLoadingAnimationEnabled = true;
            this.isInTutorialMode = true;
            this._supportedOrientation = SupportedPageOrientation.PortraitOrLandscape;
            this._clickRequestState = ClickRequestStates.Hidden;
            this._orientationLockAppbarOpacity = 0.4;

            if (MainPageViewModel.Instance != null)
                throw new InvalidOperationException("There can be only one MainPageViewModel!");

            MainPageViewModel.Instance = this;
        }

        private void InitializeWithDesignData() { }

        /// <summary>
        /// The order matters. LoadSettings must run before the increment because it reads the
        /// stored start count that ApplicationStartCounter++ then raises and stores. Tabs are
        /// restored at once if SurfCubeSettings already has its data, or otherwise on its
        /// DataLoaded event. Message subscriptions are added last.
        /// </summary>
        public void Initialize() {
            VideoPlayerVSG = VideoPlayerState.Hidden;
            // The trial state follows FeedbackHelper.IsAutoFeedbackEnabled: Trial when that is on,
            // Full otherwise.
            TrialVSG = FeedbackHelper.IsAutoFeedbackEnabled ? TrialState.Trial : TrialState.Full;

            LoadSettings();
            ApplicationStartCounter++;

            if (SurfCubeSettings.Instance.IsDataLoaded)
                HandleDataLoaded();
            else
                SurfCubeSettings.Instance.DataLoaded += InstanceDataLoaded;

            SubscribeMessages();
        }

        private void InstanceDataLoaded(object sender, EventArgs e) {
            // Unhooks before restoring, so this handler restores tabs at most once even if
            // DataLoaded is raised again.
            SurfCubeSettings.Instance.DataLoaded -= InstanceDataLoaded;
            HandleDataLoaded();
        }

        /// <summary>
        /// CreateTile builds tile links as MainPage.xaml?GroupID=&lt;guid&gt;. A non-null value
        /// here sends HandleDataLoaded down the pinned-tile branch instead of restoring the saved
        /// tabs.
        /// </summary>
        public String SecondaryTileNavigationGroupID { get; set; }

        /// <summary>
        /// Tabs are rebuilt from one of two sources. Saved open tabs are used on a normal start. On
        /// a start from a pinned tile, the tile group's URLs are used instead.
        /// </summary>
        public void HandleDataLoaded() {
            // While a tutorial runs, no tabs are rebuilt or activated.
            if (IsInTutorialMode)
                return;

            try {
                // An empty ID means no saved tab has been chosen yet. The last saved tab is used
                // instead further down.
                String tabIDToOpen = "";
                TabItem tabObjectToOpen = null;

                if (SurfCubeSettings.Instance.LastActiveTab != null) {
                    tabIDToOpen = SurfCubeSettings.Instance.LastActiveTab.TabID;
                }

                if (SecondaryTileNavigationGroupID == null) {
                    if (SurfCubeSettings.Instance.LastOpenTabs.Count > 0) {
                        // Drops the tab that is active at this point so that only the restored
                        // tabs remain.
                        BrowserController.Default.RemoveTab(BrowserController.Default.ActiveTab, true);

                        if (tabIDToOpen == "" && SurfCubeSettings.Instance.LastOpenTabs.Count > 0) {
                            tabIDToOpen = SurfCubeSettings.Instance.LastOpenTabs.Last().TabID;
                        }

                        foreach (TabEntry te in SurfCubeSettings.Instance.LastOpenTabs) {
                            // Both flags are true for every tab except the one to be opened, and
                            // false for all tabs when only one was saved. Example: with saved tabs
                            // A, B, C and B last active, A and C get (true, true) and B gets
                            // (false, false).
                            TabItem newTab = new TabItem(
                                                    tabIDToOpen != te.TabID
                                                        && SurfCubeSettings.Instance.LastOpenTabs.Count > 1,
                                                    tabIDToOpen != te.TabID 
                                                        && SurfCubeSettings.Instance.LastOpenTabs.Count > 1) {
                                RelatedTabEntry = te,
                                PageTitle = te.Name
                            };

                            // Remembers the TabItem built for the saved active ID so it can be
                            // activated once all tabs are in the list.
                            if (tabIDToOpen == te.TabID) {
                                tabObjectToOpen = newTab;
                            }

                            BrowserController.Default.Tabs.Add(newTab);
                        }

                        // Runs once after every restored tab has been added.
                        BrowserController.Default.OptimizeMemoryUsageForTabs();
                    }
                }
                else if (PhoneApplicationService.Current.StartupMode == StartupMode.Launch) {
                    BrowserController.Default.RemoveTab(BrowserController.Default.ActiveTab, true);

                    List<string> allUrls = SurfCubeSettings.Instance.TileGroup_GetGroupURLs(SecondaryTileNavigationGroupID);
                    // The group's tabs are the ones open now, and so the ones saved.
                    SurfCubeSettings.Instance.LastOpenTabs.Clear();

                    // Each group URL becomes a tab with an empty name, and the same entry is added
                    // to the saved tabs. The list of saved tabs then matches the list of open
                    // tabs.
                    foreach (string url in allUrls) {
                        TabItem newTab = new TabItem(false, false) {
                                                RelatedTabEntry = new TabEntry() {
                                                    Name = "",
                                                    Target = url
                                                }
                                            };

                        BrowserController.Default.Tabs.Add(newTab);
                        SurfCubeSettings.Instance.LastOpenTabs.Add(newTab.RelatedTabEntry);
                    }

                    BrowserController.Default.OptimizeMemoryUsageForTabs();
                }


                // Guarantees at least one tab, so the Tabs.Last() calls below have an element to
                // return.
                if(BrowserController.Default.Tabs.Count == 0) {
                    BrowserController.Default.AddTab();
                }

                // On the tile branch, or when no restored tab matched the saved ID, the last tab
                // in the list becomes the active one.
                if(tabObjectToOpen == null) {
                    tabObjectToOpen = BrowserController.Default.Tabs.Last();
                }

                if(tabObjectToOpen != null) {
                    BrowserController.Default.ActiveTab = tabObjectToOpen;
                    // Private mode replaces whatever the tab held with the local private-mode
                    // page. The page's files are written to isolated storage first so that the
                    // local navigation has something to open.
                    if(this.IsInPrivateMode) {
                        EnsurePrivateModeFiles();
                        BrowserController.Default.NavigateLocal("/LocalSites/PrivateMode.html");
                    }
                    else if(tabObjectToOpen.RelatedTabEntry.Target == "") {
                        Messenger.Default.Send(new LastPageWasEmptyMessage());
                    }
                }
                else {
                    BrowserController.Default.ActiveTab = BrowserController.Default.Tabs.Last();
                    if(this.IsInPrivateMode) {
                        EnsurePrivateModeFiles();
                        BrowserController.Default.NavigateLocal("/LocalSites/PrivateMode.html");
                    }
                    else {
                        Messenger.Default.Send(new LastPageWasEmptyMessage());
                    }
                }
            }
            catch (Exception) {
                // Any failure during restore still leaves at least one tab, with the last one
                // active.
                if (BrowserController.Default.Tabs.Count == 0) {
                    BrowserController.Default.AddTab();
                    BrowserController.Default.ActiveTab = BrowserController.Default.Tabs.Last();
                }
                else {
                    BrowserController.Default.ActiveTab = BrowserController.Default.Tabs.Last();
                }
            }
        }

        /// <summary>
        /// Runs each time the private-mode page is about to be shown. It creates the LocalSites
        /// folders and copies the page into isolated storage so NavigateLocal can find it under
        /// /LocalSites/PrivateMode.html.
        /// </summary>
        private void EnsurePrivateModeFiles() {
            using(var isoFile = IsolatedStorageFile.GetUserStoreForApplication()) {
                isoFile.CreateDirectory("LocalSites");
                isoFile.CreateDirectory("LocalSites/Images");

                IsoStoreHelper.CopyTextFile(isoFile, "LocalSites/PrivateMode.html", true);
            }
        }

        /// <summary>
        /// Every value goes through its property setter, so it is written back to storage and, for
        /// most settings, broadcast. Each tutorial-finished flag is loaded before its feature, and
        /// _loadingSettings stays true until the end so the navigation check cannot refuse a stored
        /// false.
        /// </summary>
        private void LoadSettings() {
            this._loadingSettings = true;

            ApplicationInstanceID = ApplicationSettingHelper.TryGetValueWithDefault("applicationInstanceID", "");

            // The first start has no stored ID. A new GUID without dashes, 32 hex characters, is
            // made, and the setter stores it so later starts reuse it.
            if (ApplicationInstanceID == "")
            {
                ApplicationInstanceID = Guid.NewGuid().ToString().Replace("-", "");
            }

            MobilizerMode =
                ApplicationSettingHelper.TryGetValueWithDefault("mobilizerModeSettings", MobilizerTypes.Off);

            // Each tutorial's finished flag is loaded before its feature, because the settings
            // face starts the tutorial when it sees the feature turned on while that flag is false.
            IsJoystickTutorialFinished =
                ApplicationSettingHelper.TryGetValueWithDefault("isJoystickTutorialFinished", false);

            IsJoystickAllowed = 
                ApplicationSettingHelper.TryGetValueWithDefault("joystickAllowedSettings", false);
            
            // A new JoystickSettings object is the fallback when none is stored. The setter stores
            // it and may announce it.
            JoystickSettings =
                ApplicationSettingHelper.TryGetValueWithDefault("joystickSettings", new JoystickSettings());

            SelectedSearchProvider = 
                ApplicationSettingHelper.TryGetValueWithDefault("searchProviderSettings", SearchProviderTypes.Bing);

            IsInPrivateMode =
                ApplicationSettingHelper.TryGetValueWithDefault("privateModeSettings", false);

            IsLoadingAnimationEnabled =
                ApplicationSettingHelper.TryGetValueWithDefault("loadingAnimationEnabledSettings", false);

            IsFlickTutorialFinished =
                ApplicationSettingHelper.TryGetValueWithDefault("isFlickTutorialFinished", false);

            IsFlickDetectionEnabled =
                ApplicationSettingHelper.TryGetValueWithDefault("flickDetectionEnabledSettings", false);

            // Sent explicitly because the setter announces only a change. A stored false equals
            // the field's initial false, so the setter would return early and listeners would hear
            // nothing.
            Messenger.Default.Send(new FlickDetectionEnabledMessage {IsEnabled = IsFlickDetectionEnabled});

            // Tutorial mode is always switched off and stored as off at load, so HandleDataLoaded
            // runs its restore.
            IsInTutorialMode = false;

            // Edge grab defaults to on only if the stored start count is above zero, meaning the
            // app has started before. On the very first start, with a count of 0, it defaults to
            // off unless a value is already stored.
            Boolean isEdgeGrabEnabledByDefault = ApplicationSettingHelper.TryGetValueWithDefault("applicationStartCounter-2.2", 0) > 0;

            IsEdgeGrabTutorialFinished =
                ApplicationSettingHelper.TryGetValueWithDefault("isEdgeGrabTutorialFinished", false);

            IsEdgeGrabEnabled =
                ApplicationSettingHelper.TryGetValueWithDefault("isEdgeGrabEnabledKey", isEdgeGrabEnabledByDefault);

            // That setter has no equality check, so this call always runs it, and it is also where
            // the idle detection mode gets applied.
            IsRunningUnderLockScreenAllowed =
                ApplicationSettingHelper.TryGetValueWithDefault("isRunningUnderLockScreenAllowed", false);

            IsDesktopModeWebEnabled = ApplicationSettingHelper.TryGetValueWithDefault("desktopModeWebEnabledSettings", false);

            // Assigned to the field, not the property, so the loaded count is not stored again.
            // HandleFirstRun needs this value, so the order of these two lines matters.
            this.applicationStartCounter =
                ApplicationSettingHelper.TryGetValueWithDefault("applicationStartCounter-2.2", 0);

            HandleFirstRun();
            
            IsQuickTabBarShown = 
                ApplicationSettingHelper.TryGetValueWithDefault("quickTabBarShownSettings", false);

            IsAutoFrontTurnEnabled = 
                ApplicationSettingHelper.TryGetValueWithDefault("autoFrontTurnSettings", true);

            // The app bar is the last navigation flag loaded. _loadingSettings is still true, so a
            // stored false here is accepted even if every other navigation method is off.
            IsAppBarEnabled = 
                ApplicationSettingHelper.TryGetValueWithDefault("appBarEnabledSettings", true);

            this._loadingSettings = false;
        }

        public void TrialVSGTransitionComplete() {}

        [VisualStateGroup]
        public TrialState TrialVSG {
            get { return trialVSG; }
            set {
                if (trialVSG == value) return;
                trialVSG = value;
                RaisePropertyChanged("TrialVSG");
            }
        }

        private void SubscribeMessages() {
            // A page load in the active browser marks loading and shows the URL that is being
            // requested.
            Messenger.Default.Register<PageLoadStartingMessage>(this, e => {
                IsLoading = true;
                CurrentUrl = e.Arguments.Uri.ToString();
            });

            Messenger.Default.Register<PageLoadCompletedMessage>(this, e => {
                IsLoading = false;
            });

            Messenger.Default.Register<PageLoadCancelledMessage>(this, e => {
                IsLoading = false;
            });

            Messenger.Default.Register<PageLoadStoppedMessage>(this, e => {
                IsLoading = false;
            });

            // Stops whatever the browser controller is loading.
            Messenger.Default.Register<AbortRequestedMessage>(this, message => {
                BrowserController.Default.Stop();
            });

            Messenger.Default.Register<ActiveTabChangedMessage>(this, message => {
                // Ignores tab changes that arrive before the browser controller exists.
                if (!BrowserController.IsInitialized)
                    return;

                // The tab lists select the active tab, whoever changed it.
                RaisePropertyChanged("ActiveTab");

                if (ActiveTab == null) {
                    CurrentUrl = "";
                    return;
                }

                CurrentUrl = (ActiveTab.CurrentUri == null) ? "" : ActiveTab.CurrentUri.OriginalString;
            });

            Messenger.Default.Register<TwitterTweetUrlMessage>(this, message => {
                HandleTweetUrlMessage(message);
            });

            Messenger.Default.Register<TutorialEndMessage>(this, message => {
                // An optional tutorial that was aborted changes nothing. In every other case the
                // finished flag and the feature are both set to !IsAborted. Example: an aborted
                // mandatory edge-grab tutorial sets both to false. Turning a feature off still
                // goes through EnsureOneNavigationIsStillEnabled, which can refuse it and put it
                // back on.
                if(message.IsAborted && !message.IsMandatory)
                    return;

                // The finished flag is set first: the settings face starts a tutorial again when it
                // sees its feature turned on while the flag is false.
                switch(message.Tutorial) {
                    case TutorialType.Joystick:
                        IsJoystickTutorialFinished = !message.IsAborted;
                        IsJoystickAllowed = !message.IsAborted;
                        break;
                    case TutorialType.EdgeGrab:
                        IsEdgeGrabTutorialFinished = !message.IsAborted;
                        IsEdgeGrabEnabled = !message.IsAborted;
                        break;
                    case TutorialType.DeviceFlick:
                        IsFlickTutorialFinished = !message.IsAborted;
                        IsFlickDetectionEnabled = !message.IsAborted;
                        break;
                }
                // The main page has put back the edges and flick detection as they were before the
                // tutorial, which the switch that started it turned on only afterwards.
                Messenger.Default.Send(new EdgeGrabEnabledMessage { IsEnabled = IsEdgeGrabEnabled });
                Messenger.Default.Send(new FlickDetectionEnabledMessage { IsEnabled = IsFlickDetectionEnabled });
            });

            // Video requests are handled further down in the VideoPlayer region.
            Messenger.Default.Register<YouTubePlayRequestedMessage>(this, message => {
                StartYoutubeVideoRequest(message.VideoID, message.Referrer);
            });

            Messenger.Default.Register<VideoPlayRequestedMessage>(this, message => {
                StartHTML5Video(message.Streams);
            });

            Messenger.Default.Register<VideoPlayerHideMessage>(this, message => {
                VideoPlayerVSG = VideoPlayerState.Hidden;
            });

            // If the player is waiting on the ad, the ad being disengaged also hides it and starts
            // the video.
            Messenger.Default.Register<AdDisengagedMessage>(this, message => {
                if (_isWaitingForAdClick)
                    HideAdEnforcerAndStartVideo();
            });

            // Only the ad's fallback action counts here. Any other engagement leaves the player
            // waiting.
            Messenger.Default.Register<AdEngagedMessage>(this, message => {
                // User clicked on the ad enforcer, that's fine: Start the video now
                if (_isWaitingForAdClick && message.IsFallbackAction)
                    HideAdEnforcerAndStartVideo();
            });

            Messenger.Default.Register<CubeFaceAnimationCompletedMessage>(this, message => {
                // The face is updated only once the rotation animation has finished, not when the
                // rotation is requested.
                CurrentFace = message.NewFace;
            });
        }

        /// <summary>
        /// Clears the waiting flag first, so a later ad message cannot start the video a second
        /// time.
        /// </summary>
        private void HideAdEnforcerAndStartVideo() {
            this._isWaitingForAdClick = false;
            ClickRequestState = ClickRequestStates.Hidden;
            Messenger.Default.Send(new VideoPlayerCommandMessage { Command = VideoPlayerCommands.Start });
        }

        /// <summary>
        /// Acts as a single stop/reload toggle: while a page is loading it stops the load, and
        /// otherwise it reloads the page.
        /// </summary>
        private void Refresh() {
            if (IsLoading) {
                BrowserController.Default.Stop();
                return;
            }
                
            BrowserController.Default.Refresh();
        }

        /// <summary>
        /// Loads history only once, on a BackgroundWorker. Because of that, the HistoryList setter
        /// it reaches may run off the UI thread, and the setter dispatches its change notice to the
        /// UI thread.
        /// </summary>
        public void EnsureHistory() {
            if(this.historyList == null) {
                var bw = new BackgroundWorker();
                bw.DoWork += (sender, args) => {
                    LoadHistory();
                };
                bw.RunWorkerAsync();
            }
        }

        private void LoadHistory() {
            HistoryList = SurfCubeSettings.Instance.HistoryEntries;
        }

        /// <summary>
        /// Navigates in the current tab without adding a history entry, then clears the selection
        /// so the same entry can be picked again.
        /// </summary>
        public void HistorySelected() {
            if (SelectedHistory == null)
                return;

            var url = SelectedHistory.SitePath;
            Messenger.Default.Send(new NavigationRequestedByUserMessage {
                Url = url,
                AddToHistory = false,
                NewTab = false,
                IsNewTabBG = false
            });

            Messenger.Default.Send<HistorySelectedMessage>(new HistorySelectedMessage());
            SelectedHistory = null;
        }

        public void ClearHistory() {
            // Deletes nothing unless the user confirms with OK. After a clear, each open tab's
            // saved target is also blanked, so the history does not survive in the saved tab list.
            var result = MessageBox.Show("Do you really want to delete the history?", "Warning", MessageBoxButton.OKCancel);
            if (result == MessageBoxResult.OK) {
                SurfCubeSettings.Instance.History_Clear();

                foreach(TabItem tab in BrowserController.Default.Tabs) {
                    tab.RelatedTabEntry.Target = "";
                }
            }
        }

        private void LoadFavourites() {
            FavouritesList = SurfCubeSettings.Instance.FavoritesEntries;
        }

        /// <summary>
        /// Returns false, and leaves the entry untouched, when validation fails. Otherwise the name
        /// and URL are changed on the passed object itself before SurfCubeSettings is asked to
        /// update it.
        /// </summary>
        public bool UpdateFavouriteEntry(FavoritesEntry entry, string name, string url) {
            var validationSucceeded = VerifyFavoriteData(name, url);
            if (!validationSucceeded)
                return false;

            entry.Name = name;
            entry.Target = url;
        
            SurfCubeSettings.Instance.Favorites_Update(entry);

            return true;
        }

        /// <summary>
        /// Validates first. If that fails, a message box has already been shown and nothing is
        /// added or logged.
        /// </summary>
        public bool AddToFavourites(string name, string url) {
            var validationSucceeded = VerifyFavoriteData(name, url);
            if (!validationSucceeded)
                return false;

            SurfCubeSettings.Instance.Favorites_Add(FavoritesEntry.Create(url, name));
            FlurryHelper.BehaviorEvent(BehavioralEventTypes.FavoriteCreated);
            return true;
        }

        /// <summary>
        /// The name is checked first, so when both values are empty only the name warning appears.
        /// </summary>
        private bool VerifyFavoriteData(string name, string url) {
            if (name.IsNullOrWhiteSpace()) {
                MessageBox.Show("Name value cannot be empty!", "Warning", MessageBoxButton.OK);
                return false;
            }

            if (url.IsNullOrWhiteSpace()) {
                MessageBox.Show("Address value cannot be empty!", "Warning", MessageBoxButton.OK);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Works like HistorySelected but goes through the favourite's Target. It also logs the
        /// open as not in a new tab and not from a context menu, then clears the selection.
        /// </summary>
        public void FavouriteSelected() {
            if (selectedFavourite == null)
                return;

            var url = SelectedFavourite.Target;
            Messenger.Default.Send(new NavigationRequestedByUserMessage {
                Url = url,
                AddToHistory = false,
                NewTab = false,
                IsNewTabBG = false
            });

            FlurryHelper.BehaviorEvent(BehavioralEventTypes.FavoriteOpened, new[] { "NewTab", "No", "From Context Menu", "No" });

            Messenger.Default.Send<FavouriteSelectedMessage>(new FavouriteSelectedMessage());
            SelectedFavourite = null;
            RaisePropertyChanged("SelectedFavourite");
        }

        /// <summary>
        /// dc is a bound data context. Anything that is not a FavoritesEntry is ignored. The
        /// favourite opens in a new foreground tab, and the analytics event records whether it came
        /// from a context menu.
        /// </summary>
        public void OpenFavInNewTab(object dc, bool fromContextMenu) {
            var entry = dc as FavoritesEntry;
            if (entry == null)
                return;

            FlurryHelper.BehaviorEvent(BehavioralEventTypes.FavoriteOpened, new[] { "NewTab", "Yes", "From Context Menu", (fromContextMenu) ? "Yes" : "No" });

            Messenger.Default.Send(new NavigationRequestedByUserMessage {
                Url = entry.Target,
                AddToHistory = false,
                NewTab = true,
                IsNewTabBG = false
            });
        }

        public void OpenFavoriteInNewTab(object dc) {
            OpenFavInNewTab(dc, false);
        }

        public void DeleteSelectedFavourite(FavoritesEntry itemToDelete) {
            SurfCubeSettings.Instance.Favorites_Remove(itemToDelete);
        }

        public void SwitchOnTutorialMode() {
            Messenger.Default.Send(new TutorialStartMessage { TutorialToStart = TutorialType.General });
        }

        /// <summary>
        /// Replaces the settings with a fresh default object. The setter stores it and may announce
        /// it, and a JoystickDataChangedMessage is then sent again regardless of that.
        /// </summary>
        public void ResetJoystick() {
            JoystickSettings = new JoystickSettings();
            Messenger.Default.Send(new JoystickDataChangedMessage());
        }

        /// <summary>
        /// Seeds four example favourites and saves them. This happens only when the app has never
        /// counted a start and the favourites list is empty, so an install that already has
        /// favourites is left alone.
        /// </summary>
        private void HandleFirstRun() {
            if (applicationStartCounter < 1 && SurfCubeSettings.Instance.FavoritesEntries.Count == 0) {
                SurfCubeSettings.Instance.Favorites_Add(new FavoritesEntry { Name = "Example Community", Target = "http://www.community.example/" });
                SurfCubeSettings.Instance.Favorites_Add(new FavoritesEntry { Name = "Sample Downloads", Target = "http://www.sample-downloads.example/" });
                SurfCubeSettings.Instance.Favorites_Add(new FavoritesEntry { Name = "Example Community Store", Target = "http://community.shop.example/" });
                SurfCubeSettings.Instance.Favorites_Add(new FavoritesEntry { Name = "百度", Target = "http://www.baidu.com/" });
                SurfCubeSettings.Instance.SaveData(true, true);
            }
        }

        /// <summary>
        /// Listeners get MobilizerModeChangedMessage only after the new value has been stored.
        /// </summary>
        public MobilizerTypes MobilizerMode {
            get { return mobilizerMode; }
            set {
                if (mobilizerMode == value)
                    return;

                mobilizerMode = value;
                
                RaisePropertyChanged("MobilizerMode");
                ApplicationSettingHelper.AddOrUpdateValue("mobilizerModeSettings", value);
                Messenger.Default.Send(new MobilizerModeChangedMessage());
            }
        }

        /// <summary>
        /// HandleDataLoaded reads this at startup to decide whether to open the private-mode page.
        /// </summary>
        public bool IsInPrivateMode {
            get { return isInPrivateMode; }
            set {
                if (isInPrivateMode == value)
                    return;

                isInPrivateMode = value;
                
                ApplicationSettingHelper.AddOrUpdateValue("privateModeSettings", value);
                RaisePropertyChanged("IsInPrivateMode");
            }
        }

        /// <summary>
        /// Besides being stored, the value is applied to the browser controller at once and then
        /// broadcast.
        /// </summary>
        public bool IsDesktopModeWebEnabled {
            get { return isDesktopModeWebEnabled; }
            set {
                if (isDesktopModeWebEnabled == value)
                    return;

                isDesktopModeWebEnabled = value;
                
                ApplicationSettingHelper.AddOrUpdateValue("desktopModeWebEnabledSettings", value);
                RaisePropertyChanged("IsDesktopModeWebEnabled");

                BrowserController.Default.SetDesktopMode(value);

                Messenger.Default.Send(new DesktopModeWebEnabledMessage{IsEnabled = value});
            }
        }

        /// <summary>
        /// Reads the fields, which the calling setter has already set to the new value. Example:
        /// flick, app bar and joystick are off and edge grab is being turned off, so all four
        /// fields are false, the message box shows, and false is returned.
        /// </summary>
        private bool EnsureOneNavigationIsStillEnabled() {
            if (_loadingSettings)
                return true;

            if (this.isFlickDetectionEnabled ||
                this.isEdgeGrabEnabled ||
                this._isAppBarEnabled ||
                this.isJoystickAllowed)
                return true;
            
            MessageBox.Show( "At least one navigation method should remain active. Please turn on another one first.",
                             "Sorry, you can't turn that off",
                             MessageBoxButton.OK
                      );

            return false;
        }

        /// <summary>
        /// The field changes before the check so that the check sees the new state. On refusal the
        /// setter calls itself with true. The field differs from true, so that call passes the
        /// check, stores true, raises a change so a bound toggle snaps back, and sends the message.
        /// </summary>
        public bool IsFlickDetectionEnabled {
            get { return isFlickDetectionEnabled; }
            set {
                if (isFlickDetectionEnabled == value)
                    return;

                isFlickDetectionEnabled = value;

                if (!EnsureOneNavigationIsStillEnabled()) {
                    IsFlickDetectionEnabled = true;
                    return;
                }

                ApplicationSettingHelper.AddOrUpdateValue("flickDetectionEnabledSettings", value);
                RaisePropertyChanged("IsFlickDetectionEnabled");
                Messenger.Default.Send(new FlickDetectionEnabledMessage {IsEnabled = value});
            }
        }

        /// <summary>
        /// Only stored and raised. LoadSettings and the TutorialEnd handler set it before the
        /// feature flag.
        /// </summary>
        public bool IsFlickTutorialFinished {
            get { return isFlickTutorialFinished; }
            set {
                if (isFlickTutorialFinished == value)
                    return;

                isFlickTutorialFinished = value;

                ApplicationSettingHelper.AddOrUpdateValue("isFlickTutorialFinished", value);
                RaisePropertyChanged("IsFlickTutorialFinished");
            }
        }

        /// <summary>
        /// Same refuse-and-restore pattern as IsFlickDetectionEnabled, using the edge-grab key and
        /// message.
        /// </summary>
        public bool IsEdgeGrabEnabled {
            get { return isEdgeGrabEnabled; }
            set {
                if (isEdgeGrabEnabled == value)
                    return;

                isEdgeGrabEnabled = value;

                if (!EnsureOneNavigationIsStillEnabled()) {
                    IsEdgeGrabEnabled = true;
                    return;
                }

                ApplicationSettingHelper.AddOrUpdateValue("isEdgeGrabEnabledKey", value);
                RaisePropertyChanged("IsEdgeGrabEnabled");
                Messenger.Default.Send(new EdgeGrabEnabledMessage {IsEnabled = value});
            }
        }

        public bool IsEdgeGrabTutorialFinished {
            get { return isEdgeGrabTutorialFinished; }
            set {
                if (isEdgeGrabTutorialFinished == value)
                    return;

                isEdgeGrabTutorialFinished = value;

                ApplicationSettingHelper.AddOrUpdateValue("isEdgeGrabTutorialFinished", value);
                RaisePropertyChanged("IsEdgeGrabTutorialFinished");
            }
        }

        /// <summary>
        /// Same refuse-and-restore pattern. The change is announced as an AppBarStateChangeMessage.
        /// </summary>
        public bool IsAppBarEnabled {
            get { return this._isAppBarEnabled; }
            set {
                if (this._isAppBarEnabled == value)
                    return;

                this._isAppBarEnabled = value;

                if (!EnsureOneNavigationIsStillEnabled()) {
                    IsAppBarEnabled = true;
                    return;
                }

                ApplicationSettingHelper.AddOrUpdateValue("appBarEnabledSettings", value);
                RaisePropertyChanged("IsAppBarEnabled");
                Messenger.Default.Send(new AppBarStateChangeMessage { AppBarState = value });
            }
        }

        /// <summary>
        /// There is no equality guard, so every assignment runs the navigation check. The change
        /// notice and the JoystickDataChangedMessage go out only when AddOrUpdateValue returns
        /// true.
        /// </summary>
        public bool IsJoystickAllowed {
            get { return isJoystickAllowed; }
            set {
                this.isJoystickAllowed = value;

                if (!EnsureOneNavigationIsStillEnabled()) {
                    IsJoystickAllowed = true;
                    return;
                }

                if (ApplicationSettingHelper.AddOrUpdateValue("joystickAllowedSettings", value)) {
                    Messenger.Default.Send(new JoystickDataChangedMessage());
                    RaisePropertyChanged("IsJoystickAllowed");    
                }
            }
        }

        public bool IsJoystickTutorialFinished {
            get { return isJoystickTutorialFinished; }
            set {
                if (isJoystickTutorialFinished == value)
                    return;

                isJoystickTutorialFinished = value;

                ApplicationSettingHelper.AddOrUpdateValue("isJoystickTutorialFinished", value);
                RaisePropertyChanged("IsJoystickTutorialFinished");
            }
        }

        public bool IsAutoFrontTurnEnabled {
            get { return isAutoFrontTurnEnabled; }
            set {
                if (isAutoFrontTurnEnabled == value)
                    return;

                isAutoFrontTurnEnabled = value;

                ApplicationSettingHelper.AddOrUpdateValue("autoFrontTurnSettings", value);
                RaisePropertyChanged("IsAutoFrontTurnEnabled");
            }
        }

        public bool IsQuickTabBarShown {
            get { return isQuickTabBarShown; }
            set {
                if (isQuickTabBarShown == value)
                    return;

                isQuickTabBarShown = value;

                ApplicationSettingHelper.AddOrUpdateValue("quickTabBarShownSettings", value);
                RaisePropertyChanged("IsQuickTabBarShown");

                QuickTabBar_OrientationChanged();
            }
        }

        /// <summary>
        /// This flag is not read in LoadSettings, so it starts false on each launch even though it
        /// is stored. The app-bar opacity follows it: 1.0 when locked and 0.4 when unlocked.
        /// </summary>
        public bool IsScreenOrientationLocked {
            get { return isScreenOrientationLocked; }
            set {
                if (isScreenOrientationLocked == value)
                    return;

                isScreenOrientationLocked = value;
                RaisePropertyChanged("IsScreenOrientationLocked");
                ApplicationSettingHelper.AddOrUpdateValue("screenOrientationLockSettings", value);
                Messenger.Default.Send(new ScreenOrientationLockMessage {IsOn = value});

                OrientationLockAppbarOpacity = value ? 1.0 : 0.4;
            }
        }

        /// <summary>
        /// The value is stored and raised on every assignment. The phone's idle detection mode is
        /// set only on the first assignment, to disabled when true and enabled when false, so later
        /// changes take effect for idle detection only on a later launch.
        /// </summary>
        public bool IsRunningUnderLockScreenAllowed {
            get { return isRunningUnderLockScreenAllowed; }
            set {
                isRunningUnderLockScreenAllowed = value;
                ApplicationSettingHelper.AddOrUpdateValue("isRunningUnderLockScreenAllowed",
                                                          value);
                RaisePropertyChanged("IsRunningUnderLockScreenAllowed");

                if (!appIdleDetectionModeHasBeenSet) {
                    PhoneApplicationService.Current.ApplicationIdleDetectionMode
                        = value ? IdleDetectionMode.Disabled : IdleDetectionMode.Enabled;
                    appIdleDetectionModeHasBeenSet = true;
                }
            }
        }

        /// <summary>
        /// Stored, raised, and then broadcast with the new value.
        /// </summary>
        public bool IsLoadingAnimationEnabled {
            get { return isLoadingAnimationEnabled; }
            set {
                if (isLoadingAnimationEnabled == value)
                    return;

                isLoadingAnimationEnabled = value;
                
                ApplicationSettingHelper.AddOrUpdateValue("loadingAnimationEnabledSettings", value);

                RaisePropertyChanged("IsLoadingAnimationEnabled");
                Messenger.Default.Send(new LoadingAnimationEnabledChangedMessage() {IsEnabled = value });
            }
        }

        /// <summary>
        /// Stored on each change. LoadSettings creates the value once and reuses it afterwards.
        /// </summary>
        public string ApplicationInstanceID {
            get { return applicationInstanceID; }
            set {
                if (applicationInstanceID == value)
                    return;

                applicationInstanceID = value;
                ApplicationSettingHelper.AddOrUpdateValue("applicationInstanceID", value);
            }
        }

        public string CurrentUrl {
            get { return currentUrl; }
            set {
                if (currentUrl == value)
                    return;

                currentUrl = value;
                RaisePropertyChanged("CurrentUrl");
            }
        }

        /// <summary>
        /// EnsureHistory can set this from a worker thread, so the change notice is sent through
        /// DispatcherHelper to run on the UI thread.
        /// </summary>
        public ObservableCollection<HistoryEntry> HistoryList {
            get { return historyList; }
            set {
                historyList = value;

                DispatcherHelper.CheckBeginInvokeOnUI(() => {
                    RaisePropertyChanged("HistoryList");
                });
            }
        }

        public HistoryEntry SelectedHistory {
            get { return selectedHistory; }
            set {
                selectedHistory = value;
                RaisePropertyChanged("SelectedHistory");
            }
        }

        public FavoritesEntry SelectedFavourite {
            get { return selectedFavourite; }
            set {
                selectedFavourite = value;
                RaisePropertyChanged("SelectedFavourite");
            }
        }

        /// <summary>
        /// Loaded lazily on the first get. LoadFavourites assigns through the setter, so that first
        /// read also raises FavouritesList.
        /// </summary>
        public ObservableCollection<FavoritesEntry> FavouritesList {
            get {
                if (favouritesList == null) // First time loading
                    LoadFavourites();

                return favouritesList;
            }
            set {
                favouritesList = value;
                RaisePropertyChanged("FavouritesList");
            }
        }
    
        /// <summary>
        /// Always raises a change. The JoystickDataChangedMessage goes out only when
        /// AddOrUpdateValue returns true.
        /// </summary>
        public JoystickSettings JoystickSettings {
            get { return joystickSettings; }
            set {
                joystickSettings = value;
                RaisePropertyChanged("JoystickSettings");
                if (ApplicationSettingHelper.AddOrUpdateValue("joystickSettings", value)) {
                    Messenger.Default.Send(new JoystickDataChangedMessage());
                }
            }
        }

        public SearchProviderTypes SelectedSearchProvider {
            get { return selectedSearchProvider; }
            set {
                if (selectedSearchProvider == value)
                    return;

                selectedSearchProvider = value;
                RaisePropertyChanged("SelectedSearchProvider");

                ApplicationSettingHelper.AddOrUpdateValue("searchProviderSettings", value);

                Messenger.Default.Send(new SearchProviderChangedMessage{NewProvider = value});
            }
        }

        /// <summary>
        /// Raises a change on every assignment, even an unchanged one.
        /// </summary>
        public bool IsLoading {
            get { return isLoading; }
            set {
                isLoading = value;
                RaisePropertyChanged("IsLoading");
            }
        }

        /// <summary>
        /// The landscape bar shows only in LandscapeLeft. PortraitQuickTabBarVisibility covers both
        /// portrait orientations and LandscapeRight, so at most one bar is visible and both are
        /// hidden when the bar is switched off.
        /// </summary>
        public Visibility LandscapeQuickTabBarVisibility {
            get {
                if (isQuickTabBarShown &&
                    this.FrameOrientation == PageOrientation.LandscapeLeft) {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Falls back to PortraitUp when the root visual is not a PhoneApplicationFrame.
        /// </summary>
        private PageOrientation FrameOrientation {
            get {
                var phoneApplicationFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                return phoneApplicationFrame != null ? phoneApplicationFrame.Orientation : PageOrientation.PortraitUp;
            }
        }

        /// <summary>
        /// Neither visibility property has a setter, so this tells the view to read both again
        /// after the orientation or the quick-tab-bar flag changes.
        /// </summary>
        public void QuickTabBar_OrientationChanged() {
            RaisePropertyChanged("PortraitQuickTabBarVisibility");
            RaisePropertyChanged("LandscapeQuickTabBarVisibility");
        }

        public Visibility PortraitQuickTabBarVisibility {
            get {
                if (isQuickTabBarShown &&
                    (this.FrameOrientation == PageOrientation.PortraitDown ||
                     this.FrameOrientation == PageOrientation.PortraitUp ||
                     this.FrameOrientation == PageOrientation.LandscapeRight)) {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Set by the constructor and never cleared in this class.
        /// </summary>
        public static MainPageViewModel Instance;

        /// <summary>
        /// There is no equality guard, so every assignment is stored and raised.
        /// </summary>
        public bool IsInTutorialMode {
            get { return isInTutorialMode; }
            set {
                isInTutorialMode = value;
                
                ApplicationSettingHelper.AddOrUpdateValue("isInTutorialModeSettings-2.0", value);
                RaisePropertyChanged("IsInTutorialMode");
            }
        }

        /// <summary>
        /// Stored only when the value changes. Example: a stored 3 is loaded, Initialize increments
        /// it, and 4 is stored under the same key.
        /// </summary>
        public int ApplicationStartCounter {
            get { return applicationStartCounter; }
            set {
                var raiseEvent =(applicationStartCounter != value);
                applicationStartCounter = value;

                if (raiseEvent) {
                    RaisePropertyChanged("ApplicationStartCounter");
                    ApplicationSettingHelper.AddOrUpdateValue("applicationStartCounter-2.2", value);
                }
            }
        }

        /// <summary>
        /// A pass-through to the browser controller's tab collection. This view model keeps no tab
        /// list of its own.
        /// </summary>
        public ObservableCollection<My3DBrowser.Controls.TabItem> Tabs {
            get {
                return My3DBrowser.Core.BrowserController.Default.Tabs;
            }

            set {
                My3DBrowser.Core.BrowserController.Default.Tabs = value;
                RaisePropertyChanged("Tabs");
            }
        }

        /// <summary>
        /// The getter tolerates a missing browser controller and returns null, but the setter does
        /// not check for one.
        /// </summary>
        public TabItem ActiveTab {
            get {
                if(Core.BrowserController.Default == null)
                    return null;

                return Core.BrowserController.Default.ActiveTab;
            }

            set {
                Core.BrowserController.Default.ActiveTab = value;
            }
        }

        public bool OpenInBackgroundTabs {
            get { return BrowserController.Default.OpenInBackgroundTabs; }
            set {
                BrowserController.Default.OpenInBackgroundTabs = value;
                RaisePropertyChanged("OpenInBackgroundTabs");
            }
        }

        [VisualStateGroup]
        public CubeFace CurrentFace {
            get { return _currentFace; }
            set {
                _currentFace = value;

                if (value == CubeFace.Left)
                    InvalidateActiveTabSelection();

                RaisePropertyChanged("CurrentFace");
            }
        }

        /// <summary>
        /// Assigns the current active tab back through the controller's setter.
        /// </summary>
        public void InvalidateActiveTabSelection() {
            ActiveTab = ActiveTab;
        }


        /// <summary>
        /// After adding a tab, the view is told to read ActiveTab again and the cube turns to its
        /// top face.
        /// </summary>
        public void AddNewTab() {
            BrowserController.Default.AddTab();
            RaisePropertyChanged("ActiveTab");
            Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Top });
        }

        /// <summary>
        /// Needs a non-null active tab. If closing it leaves no tabs, a new one is added, which
        /// also turns the cube to the top face.
        /// </summary>
        public void CloseTab() {
            ActiveTab.CloseTab(true);

            if (Tabs.Count == 0) {
                AddNewTab();
            }

            RaisePropertyChanged("ActiveTab");
        }

        public void CloseAllTabs() {
            Core.BrowserController.Default.RemoveAllTabs();

            if (Tabs.Count == 0) {
                AddNewTab();
            }

            RaisePropertyChanged("ActiveTab");
        }

        public void CloseBGTabs() {
            // Where is lazy, so ToList takes a snapshot before closing starts changing Tabs. A
            // forced garbage collection follows once the background tabs are closed.
            var tabsToBeClosed = Tabs.Where(t => t != ActiveTab);
            
            foreach (TabItem tab in tabsToBeClosed.ToList()) {
                tab.CloseTab(false);
            }

            System.GC.Collect();
        }

        /// <summary>
        /// Turns the cube to the front face after a tab is picked, but only if auto front turn is
        /// enabled.
        /// </summary>
        public void TabClick() {
            if (this.IsAutoFrontTurnEnabled) {
                Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Front });
            }
        }

        /// <summary>
        /// Collects the URL and title of each tab that has a RelatedTabEntry, so the two lists stay
        /// index-aligned. The tile is created only when SurfCubeSettings accepts the new group
        /// under a fresh GUID.
        /// </summary>
        public void PinTabs() {
            string guidstring;
            List<string> urls, titles;
            Guid g = Guid.NewGuid();
            guidstring = g.ToString();

            urls = new List<string>();
            titles = new List<string>();

            foreach (TabItem tab in BrowserController.Default.Tabs)
            {
                if (tab.RelatedTabEntry != null)
                {
                    urls.Add(tab.RelatedTabEntry.Target);
                    titles.Add(tab.PageTitle);
                }
            }

            FlurryHelper.BehaviorEvent(BehavioralEventTypes.TabsPinnedToFrontPage, 
                                          new string[2] { "Count", urls.Count().ToString() }
            );

            if (SurfCubeSettings.Instance.TileGroup_Add(guidstring, urls))
                CreateTile(guidstring, titles);
        }

        private void CreateTile(string groupID, List<string> titles) {
            // The tile image is written as a JPEG at quality 100 under /Shared/ShellContent, the
            // isolated-storage folder that tiles read isostore images from. The tile opens
            // MainPage with the group ID as the GroupID query value.
            var bmp = CreateTileImage(titles);

            using (var storage = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = new IsolatedStorageFileStream("/Shared/ShellContent/" + groupID + ".jpg", System.IO.FileMode.OpenOrCreate, storage)) {
                bmp.SaveJpeg(stream, bmp.PixelWidth, bmp.PixelHeight, 0, 100);
            }

            ShellTile.Create(
                // Navigation URI
                new Uri("/MainPage.xaml?GroupID=" + groupID, UriKind.Relative),
                // TileData
                new StandardTileData {
                    BackgroundImage = new Uri("isostore:/Shared/ShellContent/" + groupID + ".jpg",
                                                        UriKind.Absolute),
                }
                );
        }

        private WriteableBitmap CreateTileImage(List<string> titles) {
            // Draws the tile face on a 173 by 173 WrapPanel over a half-transparent background
            // image. Each title is cut to at most four characters and scaled into a square cell by
            // a Viewbox.
            var panel = new WrapPanel() { Width = 173, Height = 173 };
            var back = new ImageBrush();
            back.Opacity = .5;
            back.ImageSource = new BitmapImage() { UriSource = new Uri("/173b.png", UriKind.Relative), CreateOptions = BitmapCreateOptions.None };
            back.Stretch = Stretch.Fill;
            panel.Background = back;

            // Calculate required rows and columns of a tile title grid
            double rc = Math.Sqrt(titles.Count);
            // Rounds the square root up to get the cells per row. Example: 5 titles give sqrt
            // 2.236, so 3 per row and cells of 173 / 3 = 57 pixels, which fit three across in 171
            // pixels. 4 titles give exactly 2 per row and 86-pixel cells.
            if (rc - (int)rc != 0)
                rc = (int)rc + 1;

            int length = 173 / (int)rc;

            for (int i = 0; i < titles.Count; i++) {
                var title = titles[i];
                var vb = new Viewbox() { Width = length, Height = length };
                var text = new TextBlock() {
                    Foreground = new SolidColorBrush(Colors.White),
                    Margin = new Thickness(5),
                    Text = (title.Length < 4) ? title : title.Substring(0, 4)
                };
                vb.Child = text;
                panel.Children.Add(vb);
            }

            // The panel is never added to the visual tree, so it is measured and arranged by hand
            // before WriteableBitmap renders it.
            panel.Measure(new System.Windows.Size(173, 173));
            panel.Arrange(new Rect(0, 0, 173, 173));

            return new WriteableBitmap(panel, null);
        }

        public void HandleTwitterChangeUser() { }
        public void HandleTwitterClearUser() { }
        public void HandleTwitterDoLogin() { }
        public void HandleTwitterAbortLogin() { }
        public void HandleTwitterSendMessage() { }
        public void HandleTwitterAbortMessage() { }
        private void HandleTwitterMessageChange(string newMessage, Boolean isTextChangedEventCall) { }

        /// <summary>
        /// A null link is ignored. Any exception thrown while the share task opens is swallowed, so
        /// sharing simply does not happen.
        /// </summary>
        private void HandleTweetUrlMessage(TwitterTweetUrlMessage message) {
            if (message.TargetUri == null)
                return;

            try {
                var task = new ShareLinkTask {
                    LinkUri = message.TargetUri,
                    Title = message.PageTitle,
                    Message = message.PageTitle + " - shared with SurfCube"
                };
                task.Show();
            }
            catch { }

        }

        private SupportedPageOrientation _supportedOrientation;
        /// <summary>
        /// Raises a change only when the value changes. ReEnableBackground restores it from
        /// _tempOrientation.
        /// </summary>
        public SupportedPageOrientation SupportedOrientation {
            get { return _supportedOrientation; }

            set {
                if (_supportedOrientation == value) return;
                _supportedOrientation = value;

                RaisePropertyChanged("SupportedOrientation");
            }
        }


        /*
         * Video Player
         */
        #region VideoPlayer


        private bool _isWaitingForAdClick = false;
        private VideoPlayerState _videoPlayertVSG;
        [VisualStateGroup]
        public VideoPlayerState VideoPlayerVSG {
            get {
                return _videoPlayertVSG;
            }
            set {
                if (_videoPlayertVSG == value) return;

                if (_videoPlayertVSG == VideoPlayerState.Working && value == VideoPlayerState.Playing)
                    DisableBackground();

                if (_videoPlayertVSG != VideoPlayerState.Hidden && _videoPlayertVSG != VideoPlayerState.Working &&
                    value == VideoPlayerState.Hidden)
                    ReEnableBackground();

                _videoPlayertVSG = value;
                Messenger.Default.Send(new VideoPlayerStateChangeMessage { NewState = value });

                RaisePropertyChanged("VideoPlayerVSG");
            }
        }

        private VideoPlayerSeekingState _videoPlayerSeekingVSG;
        [VisualStateGroup]
        public VideoPlayerSeekingState VideoPlayerSeekingVSG {
            get {
                return _videoPlayerSeekingVSG;
            }
            set {
                if (_videoPlayerSeekingVSG == value) return;
                _videoPlayerSeekingVSG = value;

                RaisePropertyChanged("VideoPlayerSeekingVSG");
            }
        }

        private TimeSpan _playerPosition;
        /// <summary>
        /// The player reports its position here. While the user drags the timeline, the timeline
        /// keeps the dragged value instead of the playback position. This setter raises no change
        /// itself.
        /// </summary>
        public TimeSpan PlayerPosition {
            get {
                return _playerPosition;
            }
            set {
                if (_playerPosition != value) {
                    _playerPosition = value;
                    if (!IsTimeLinePositionChanging)
                        TimeLinePosition = value;
                }
            }
        }

        private TimeSpan _timeLinePosition;
        public TimeSpan TimeLinePosition {
            get {
                return _timeLinePosition;
            }
            set {
                if (_timeLinePosition != value) {
                    _timeLinePosition = value;

                    RaisePropertyChanged("TimeLinePosition");
                }
            }
        }

        private Boolean _isTimeLinePositionChanging;
        /// <summary>
        /// Starting a drag switches to the seeking state. Releasing it copies the dragged timeline
        /// value into PlayerPosition and raises that change so the bound player seeks to it.
        /// </summary>
        public Boolean IsTimeLinePositionChanging {
            get {
                return _isTimeLinePositionChanging;
            }
            set {
                if (_isTimeLinePositionChanging == value) return;

                _isTimeLinePositionChanging = value;
                if (value) {
                    VideoPlayerSeekingVSG = VideoPlayerSeekingState.Seeking;
                }
                else if (!value) {
                    VideoPlayerSeekingVSG = VideoPlayerSeekingState.Default;
                    PlayerPosition = TimeLinePosition;
                    RaisePropertyChanged("PlayerPosition");
                }
            }
        }

        private ClickRequestStates _clickRequestState;
        [VisualStateGroup]
        public ClickRequestStates ClickRequestState {
            get {
                return _clickRequestState;
            }
            set {
                if (_clickRequestState == value) return;
                _clickRequestState = value;

                RaisePropertyChanged("ClickRequestState");
            }
        }

        private VideoPlayerOrientationStates _videoPlayerOrientationState;
        [VisualStateGroup]
        public VideoPlayerOrientationStates PlayerOrientation {
            get {
                return _videoPlayerOrientationState;
            }
            set {
                if (_videoPlayerOrientationState == value) return;

                _videoPlayerOrientationState = value;

                RaisePropertyChanged("PlayerOrientation");
            }
        }

        private VideoPlayerControlStates _videoPlayerControlsState;
        [VisualStateGroup]
        public VideoPlayerControlStates ControlsState {
            get {
                return _videoPlayerControlsState;
            }
            set {
                if (_videoPlayerControlsState == value) return;
                _videoPlayerControlsState = value;

                RaisePropertyChanged("ControlsState");
            }
        }

        /// <summary>
        /// Saved by DisableBackground and read back by ReEnableBackground once the video player
        /// closes.
        /// </summary>
        private SupportedPageOrientation _tempOrientation;
        private Boolean _tempIsQuickTabBarShown;

        /// <summary>
        /// Flick detection and the orientation lock are turned off by message only, so the stored
        /// settings stay untouched. The quick tab bar is hidden through its field, which skips
        /// storing the change.
        /// </summary>
        private void DisableBackground() {
            _tempOrientation = _supportedOrientation;

            Messenger.Default.Send(new FlickDetectionEnabledMessage { IsEnabled = false });
            Messenger.Default.Send(new ScreenOrientationLockMessage { IsOn = false });
            Messenger.Default.Send(new CubeRotationMessage { RotateTo = CubeFace.Front });
            _tempIsQuickTabBarShown = this.isQuickTabBarShown;
            this.isQuickTabBarShown = false;
            QuickTabBar_OrientationChanged();
        }

        /// <summary>
        /// Broadcasts the stored flick and orientation-lock settings again and restores the quick
        /// tab bar. The saved orientation is put back only when the lock is on. Clearing VideoURI
        /// lets the player drop the stream.
        /// </summary>
        private void ReEnableBackground() {
            Boolean flickDetectionIsOn = IsFlickDetectionEnabled;
            Boolean screenOrientationLockIsOn = IsScreenOrientationLocked;
            Messenger.Default.Send(new FlickDetectionEnabledMessage { IsEnabled = flickDetectionIsOn });
            Messenger.Default.Send(new ScreenOrientationLockMessage { IsOn = screenOrientationLockIsOn });
            this.isQuickTabBarShown = _tempIsQuickTabBarShown;
            QuickTabBar_OrientationChanged();

            if(screenOrientationLockIsOn) {
                SupportedOrientation = _tempOrientation;
            }

            VideoURI = null;
        }

        private Uri _videoUri;
        public Uri VideoURI {
            get { return _videoUri; }
            set {
                if (_videoUri == value) return;
                _videoUri = value;
                RaisePropertyChanged("VideoURI");
            }
        }

        private string _videoTitle;
        public string VideoTitle {
            get { return _videoTitle; }
            set {
                if (_videoTitle == value) return;
                _videoTitle = value;
                RaisePropertyChanged("VideoTitle");
            }
        }

        private string _videoStatus;
        public string VideoStatus {
            get { return _videoStatus; }
            set {
                if (_videoStatus == value) return;
                _videoStatus = value;
                RaisePropertyChanged("VideoStatus");
            }
        }

        private bool _isHDAvailable;
        public bool IsHDAvailable {
            get { return _isHDAvailable; }
            set {
                if (_isHDAvailable == value) return;
                _isHDAvailable = value;
                RaisePropertyChanged("IsHDAvailable");
            }
        }

        private bool _isHD;
        /// <summary>
        /// There is no equality guard, so each assignment picks the stream again and logs the
        /// choice. HD is used only when it is available. A request for HD without it, or a request
        /// for SD, gets the SD URI.
        /// </summary>
        public bool IsHD {
            get { return _isHD; }
            set {
                if (IsHDAvailable && value == true)
                    VideoURI = _videoHDURI;
                else
                    VideoURI = _videoSDURI;

                _isHD = value;
                FlurryHelper.VideoEvent(VideoEventTypes.VideoTypeSelected, 
                                        "Type", (_isHD) ? "HD" : "SD"
                );

                RaisePropertyChanged("IsHD");
            }
        }

        private Uri _videoSDURI;
        private Uri _videoHDURI;

        private double _videoBufferingPercentage;
        /// <summary>
        /// The value is treated as a fraction where 1.00 means fully buffered. Example: 0.5
        /// switches to Buffering and 1.00 switches to Playing.
        /// </summary>
        public double VideoBufferingPercentage {
            get { return _videoBufferingPercentage; }
            set {
                if (_videoBufferingPercentage != value) {
                    if (value != 1.00)
                        VideoPlayerVSG = VideoPlayerState.Buffering;
                    else
                        VideoPlayerVSG = VideoPlayerState.Playing;

                    _videoBufferingPercentage = value;

                    RaisePropertyChanged("VideoBufferingPercentage");
                }
            }
        }

        /// <summary>
        /// Refuses to play over an Ethernet connection unless a debugger is attached. Otherwise it
        /// asks for the video's streams asynchronously and shows the player in its Working state.
        /// The result arrives in YoutubeGetResolutionsForVideoCompleted.
        /// </summary>
        public void StartYoutubeVideoRequest(string videoID, Uri referrer) {
            var currentInterface = NetworkInterface.NetworkInterfaceType;

            if (currentInterface == NetworkInterfaceType.Ethernet && !System.Diagnostics.Debugger.IsAttached) {
                MessageBox.Show("Please disconnect the phone from your computer to watch the video");
                return;
            }

            FlurryHelper.VideoEvent(VideoEventTypes.VideoRequested);

            var tube = new My3DBrowser.Core.YouTube();
            tube.GetResolutionsForVideoCompleted += YoutubeGetResolutionsForVideoCompleted;
            tube.GetVideoDataAsync(videoID, referrer);

            this.VideoStatus = "Opening video...";
            this.VideoPlayerVSG = VideoPlayerState.Working;
        }

        /// <summary>
        /// Plays the first stream as the only, SD, source, so HD is never offered. There is no
        /// lookup step, so the request is logged as successful at once.
        /// </summary>
        public void StartHTML5Video(string[] streams) {
            var currentInterface = NetworkInterface.NetworkInterfaceType;

            if (currentInterface == NetworkInterfaceType.Ethernet && !System.Diagnostics.Debugger.IsAttached)
            {
                MessageBox.Show("Please disconnect the phone from your computer to watch the video");
                return;
            }

            FlurryHelper.VideoEvent(VideoEventTypes.VideoRequested);

            this.VideoStatus = "Opening video...";
            this.VideoPlayerVSG = VideoPlayerState.Working;

            FlurryHelper.VideoEventEnd(VideoEventTypes.VideoRequested,
                                          "Successful",
                                          "Yes",
                                          "Source", "HTML5"
                                    );

            this.VideoTitle = "HTML5 Video";
            this._videoSDURI = new Uri(streams[0]);
            this._videoHDURI = null;
            
            if (this._videoHDURI == null)
                IsHDAvailable = false;
            else
                IsHDAvailable = true;

            IsHD = false;

            FlurryHelper.VideoEvent(VideoEventTypes.VideoStarted,
                                          "Has HD", (IsHDAvailable) ? "Yes" : "No",
                                          "Source", "HTML5"
                                    );

            // While feedback is enabled, the player first waits for the ad. The ad messages
            // registered in SubscribeMessages start the video later.
            if (FeedbackHelper.IsFeedbackEnabled) {
                Messenger.Default.Send(new VideoPlayerCommandMessage { Command = VideoPlayerCommands.WaitForAd });
                ClickRequestState = ClickRequestStates.Visible;
                _isWaitingForAdClick = true;
            }

            // Moving from Working to Playing here calls DisableBackground.
            VideoPlayerVSG = VideoPlayerState.Playing;
        }

        private void YoutubeGetResolutionsForVideoCompleted(object sender, My3DBrowser.Core.VideoEventArgs e) {
            // HD is the stream named 720p and SD the one named 360p. Either is null when no stream
            // has that name.
            if (e.Error == null) {
                this.VideoTitle = e.Title;

                this._videoHDURI = (from uri in e.Resolutions
                                   where uri.FriendlyName == "720p"
                                   select uri.URI).SingleOrDefault();

                this._videoSDURI = (from uri in e.Resolutions
                                   where uri.FriendlyName == "360p"
                                   select uri.URI).SingleOrDefault();

                if (this._videoHDURI == null)
                    IsHDAvailable = false;
                else
                    IsHDAvailable = true;

                IsHD = false;

                FlurryHelper.VideoEventEnd(VideoEventTypes.VideoRequested,
                                              "Successful",
                                              "Yes",
                                              "Source", "YouTube"
                                        );

                FlurryHelper.VideoEvent(VideoEventTypes.VideoStarted,
                                              "Has HD", (IsHDAvailable) ? "Yes" : "No",
                                              "Source", "YouTube"
                                        );

                // The same ad wait as in StartHTML5Video.
                if (FeedbackHelper.IsFeedbackEnabled) {
                    Messenger.Default.Send(new VideoPlayerCommandMessage { Command = VideoPlayerCommands.WaitForAd });
                    ClickRequestState = ClickRequestStates.Visible;
                    _isWaitingForAdClick = true;
                }

                VideoPlayerVSG = VideoPlayerState.Playing;
            }
            else {
                FlurryHelper.VideoEventEnd(VideoEventTypes.VideoRequested,
                                              "Successful", 
                                              "No", 
                                              "Source", "YouTube"
                                        );

                // On failure the error text stays on screen in the Working state. A separate
                // thread waits two seconds, then hides the player on the UI thread. Going from
                // Working to Hidden does not re-enable the background, which was never disabled.
                VideoStatus = e.Error.Message;
                VideoPlayerVSG = VideoPlayerState.Working;

                ThreadStart starter = () => {
                    System.Threading.Thread.Sleep(2000);
                    Deployment.Current.Dispatcher.BeginInvoke(() => VideoPlayerVSG = VideoPlayerState.Hidden);
                };
                new Thread(starter).Start();
            }
        }

        #endregion
        #region TutorialCommands

        /// <summary>
        /// Optional tutorial starts. Aborting one leaves the stored flags as they were, because the
        /// TutorialEnd handler ignores optional aborts.
        /// </summary>
        public void Tutorial_EdgeGrabStart() {
            Messenger.Default.Send(new TutorialStartMessage {
                    TutorialToStart = TutorialType.EdgeGrab,
                    IsMandatory = false
            });
        }

        public void Tutorial_DeviceFlickStart() {
            Messenger.Default.Send(new TutorialStartMessage {
                    TutorialToStart = TutorialType.DeviceFlick,
                    IsMandatory = false
            });
        }

        public void Tutorial_JoystickStart() {
            Messenger.Default.Send(new TutorialStartMessage {
                    TutorialToStart = TutorialType.Joystick,
                    IsMandatory = false
            });
        }


        #endregion

        #region About Me
        
        /// <summary>
        /// Read-only version and name strings taken from FlurryHelper for the about section.
        /// </summary>
        public string VersionWithBuildTypeString { get { return FlurryHelper.VersionString; } }
        public string BuildTypeString { get { return FlurryHelper.BuildTypeString; } }
        public string VersionString { get { return FlurryHelper.ShortVersionString; } }
        public string ApplicationNameString { get { return FlurryHelper.ApplicationName; } }

        #endregion

        private double _orientationLockAppbarOpacity;
        /// <summary>
        /// Raises a change only when the value changes. It is set to 1.0 or 0.4 by
        /// IsScreenOrientationLocked.
        /// </summary>
        public double OrientationLockAppbarOpacity {
            get { return _orientationLockAppbarOpacity; }
            set {
                if(_orientationLockAppbarOpacity == value) return;
                _orientationLockAppbarOpacity = value;
                RaisePropertyChanged("OrientationLockAppbarOpacity");
            }
        }
    }
}
