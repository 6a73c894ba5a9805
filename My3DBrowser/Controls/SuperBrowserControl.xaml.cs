/*
 * Wraps the phone's WebBrowser control for a single tab. Each Navigating event passes through
 * mobilizer rewriting, duplicate detection, a per-page tab-management policy and a subscriber
 * veto, and the control raises its own load events and keeps the tab's back history and scroll
 * positions. After a completed load it reads the page title and injects JavaScript that reports
 * context-menu presses, new-tab links, YouTube embeds, HTML5 video plays and scroll positions
 * through ScriptNotify, where string prefixes choose the handler. The handlers share state through
 * _lastNavigationActionMode, _lastUri, _fromBack and IsNavigationInitiatedByTheUser, which callers
 * set before a navigation and the handlers reset afterwards. AssignedTab must be set before any
 * navigation event arrives, and DisposeControl removes the messenger, browser and timer
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using SuperBrowser.Data;
using My3DBrowser.ViewModels;
using Common;
using My3DBrowser.Messages;
using My3DBrowser.Core;
using System.Xml.Linq;
using Microsoft.Phone.Net.NetworkInformation;
using Microsoft.Xna.Framework.Media;
using GalaSoft.MvvmLight.Threading;
using System.Windows.Threading;
using SuperBrowser.Data.Entities;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.Shell;
using System.IO;

namespace My3DBrowser.Controls
{
    public partial class SuperBrowserControl : UserControl
    {
        /// <summary>
        /// Period of the title poll started by StartTitleTimer: 0.5 seconds, so document.title is
        /// read twice a second until a real title appears or the load completes.
        /// </summary>
        const double _TITLETIMERINTERVALSECONDS = 0.5;

        /// <summary>
        /// A complete header line, name included, passed as the additionalHeaders argument of every
        /// BrowserControl.Navigate call made while desktop mode is on.
        /// </summary>
        const string desktopUA = "User-Agent: Mozilla/5.0 (compatible; MSIE 9.0; Windows NT 6.1; Trident/5.0; XBLWP7; ZuneWP7)";
        /// <summary>
        /// Header argument used in place of desktopUA whenever desktop mode is off.
        /// </summary>
        const string mobileUA = "";

        /// <summary>
        /// Search templates whose {0} receives the URL-encoded text from PerformAutomaticSearch;
        /// the mobile one is chosen when desktop mode is off.
        /// </summary>
        const string bingSearchUrl = "http://www.bing.com/search?q={0}";
        const string bingMobileSearchUrl = "http://m.bing.com/search/search.aspx?q={0}&go=&d=&dl=&a=results&MID=1";

        /// <summary>
        /// Picked again on every search, so changing desktop mode affects the next search without
        /// any other step.
        /// </summary>
        private string GoogleSearchUrl
        {
            get
            {
                return IsDesktopModeWebEnabled ? 
                    "http://www.google.com/search?q={0}" :
                    "http://www.google.com/m?q={0}";
            }
        }

        /// <summary>
        /// Read from MainPageViewModel on every access, so a changed mode takes effect at the next
        /// navigation event without notifying this control.
        /// </summary>
        public MobilizerTypes MobilizerMode
        {
            get
            {
                return MainPageViewModel.GetMobilizerMode();
            }
        }

        /// <summary>
        /// Read from the stored "searchProviderSettings" value on every access, falling back to
        /// Google when nothing is stored.
        /// </summary>
        public SearchProviderTypes SelectedSearchProvider
        {
            get
            {
                return ApplicationSettingHelper.TryGetValueWithDefault<SearchProviderTypes>("searchProviderSettings", SearchProviderTypes.Google);
            }
        }

        /// <summary>
        /// Chooses only the header sent with each navigation and the search URL templates; setting
        /// it does not reload the current page.
        /// </summary>
        private bool _isDesktopModeWebEnabled;
        public bool IsDesktopModeWebEnabled
        {
            get
            {
                return _isDesktopModeWebEnabled;
            }
            set
            {
                _isDesktopModeWebEnabled = value;
            }
        }
        /// <summary>
        /// True from OnPageLoadStarting until a completed, cancelled or stopped load clears it.
        /// </summary>
        public static readonly DependencyProperty IsPageLoadingProperty =
            DependencyProperty.Register("IsPageLoading", typeof(bool), typeof(SuperBrowserControl), new PropertyMetadata(default(bool)));

        public bool IsPageLoading
        {
            get { return (bool)GetValue(IsPageLoadingProperty); }
            set { SetValue(IsPageLoadingProperty, value); }
        }

        /// <summary>
        /// Backing value for the menu visibility; the setter has no equality check, so assigning
        /// the same value runs the visual state change again.
        /// </summary>
        private bool _isContextMenuOpen;
        public bool IsContextMenuOpen
        {
            get
            {
                return _isContextMenuOpen;
            }
            set
            {
                this._isContextMenuOpen = value;
                // The visual state names come from the state objects declared in XAML, so renaming
                // a state there stays in step with this call.
                VisualStateManager.GoToState(this, value ? ContextMenuStates_Visible.Name : ContextMenuStates_Hidden.Name, true);
            }
        }

        /// <summary>
        /// Set in OnPageLoadStarted to the standard (non-mobilizer) address of the page actually
        /// shown; used by sharing, pinning, Refresh's fallback and to restore LastNavigatedUri when
        /// a navigation is diverted.
        /// </summary>
        public static readonly DependencyProperty CurrentUriProperty =
            DependencyProperty.Register("CurrentUri", typeof(Uri), typeof(SuperBrowserControl), new PropertyMetadata(default(Uri), null));

        public Uri CurrentUri
        {
            get { return (Uri)GetValue(CurrentUriProperty); }
            set { SetValue(CurrentUriProperty, value); }
        }

        /// <summary>
        /// The tab whose flags and history this control updates; the navigation handlers and
        /// HistoryBack use it without a null check, so it must be set before the first navigation,
        /// and DisposeControl clears it.
        /// </summary>
        public TabItem AssignedTab
        {
            get;
            set;
        }

        /// <summary>
        /// Starts as Forward; Refresh and Navigate with addToHistory false set Refresh, HistoryBack
        /// sets Back, and the Navigating and Navigated handlers reset it to Forward. While it is
        /// Refresh, the duplicate-URL cancel and the tab-management diversion are skipped.
        /// </summary>
        private NavigationMode _lastNavigationActionMode = NavigationMode.Forward;
        private string _pageTitle = "";

        /// <summary>
        /// Private backing delegates; the public events below forward add and remove to them, so
        /// the On methods can test for subscribers and invoke them directly.
        /// </summary>
        event EventHandler<NavigatingCancelEventArgs> PageLoadStartingEvent;
        event EventHandler<NavigationEventArgs> PageLoadStartedEvent;
        event EventHandler<NavigationEventArgs> PageLoadCompletedEvent;
        event EventHandler<NavigationEventArgs> PageLoadCancelledEvent;
        event EventHandler<NavigationEventArgs> PageLoadStoppedEvent;
        event EventHandler<EventArgs> PageTitleChangedEvent;

        public event EventHandler<NavigatingCancelEventArgs> PageLoadStarting { add { PageLoadStartingEvent += value; } remove { PageLoadStartingEvent -= value; } }
        public event EventHandler<NavigationEventArgs> PageLoadStarted { add { PageLoadStartedEvent += value; } remove { PageLoadStartedEvent -= value; } }
        public event EventHandler<NavigationEventArgs> PageLoadCompleted { add { PageLoadCompletedEvent += value; } remove { PageLoadCompletedEvent -= value; } }
        public event EventHandler<NavigationEventArgs> PageLoadCancelled { add { PageLoadCancelledEvent += value; } remove { PageLoadCancelledEvent -= value; } }
        public event EventHandler<NavigationEventArgs> PageLoadStopped { add { PageLoadStoppedEvent += value; } remove { PageLoadStoppedEvent -= value; } }
        public event EventHandler<EventArgs> PageTitleChanged { add { PageTitleChangedEvent += value; } remove { PageTitleChangedEvent -= value; } }

        /// <summary>
        /// The loading flag is cleared before the event fires, so subscribers already see
        /// IsPageLoading as false.
        /// </summary>
        private void OnPageLoadCompleted(object content, Uri uri)
        {
            IsPageLoading = false;
            if (PageLoadCompletedEvent != null) 
            { 
                PageLoadCompletedEvent(this, new NavigationEventArgs(content, uri)); 
            } 
        }

        /// <summary>
        /// Returns the Cancel flag left by subscribers; the reported mode is the current
        /// _lastNavigationActionMode, so subscribers can tell Back or Refresh apart from Forward.
        /// </summary>
        private bool OnPageLoadStarting(Uri uri)
        {
            IsPageLoading = true;
            var res = new NavigatingCancelEventArgs(uri, _lastNavigationActionMode);
            if (PageLoadStartingEvent != null)
            {
                PageLoadStartingEvent(this, res);
            }
            return res.Cancel;
        }

        /// <summary>
        /// Leaves IsPageLoading true; only LoadCompleted, a cancel or a stop clears it.
        /// </summary>
        private void OnPageLoadStarted(object content, Uri uri)
        {
            CurrentUri = uri;
            if (PageLoadStartedEvent != null)
            {
                PageLoadStartedEvent(this, new NavigationEventArgs(content, uri));
            }
        }

        /// <summary>
        /// Raised when a navigation is dropped as a duplicate or vetoed; the event carries no
        /// content.
        /// </summary>
        private void OnPageLoadCancelled(Uri uri)
        {
            IsPageLoading = false;
            if (PageLoadCancelledEvent != null)
            {
                PageLoadCancelledEvent(this, new NavigationEventArgs(null, uri));
            }
        }

        /// <summary>
        /// Raised for failed navigations, diverted links, mailto and javascript URIs and Stop; the
        /// event carries no content.
        /// </summary>
        private void OnPageLoadStopped(Uri uri)
        {
            IsPageLoading = false;
            if (PageLoadStoppedEvent != null)
            {
                PageLoadStoppedEvent(this, new NavigationEventArgs(null, uri));
            }
        }

        /// <summary>
        /// Called only from the PageTitle setter, after the stored value has actually changed.
        /// </summary>
        private void OnPageTitleChanged()
        {
            if (PageTitleChangedEvent != null)
            {
                PageTitleChangedEvent(this, new EventArgs());
            }
        }

        /// <summary>
        /// Standard form of the last URI accepted by the Navigating handler; it drives the
        /// duplicate check, the per-page tab-management lookup, saving the picker choice and Stop's
        /// event.
        /// </summary>
        private Uri _lastUri;
        private DispatcherTimer _titleTimer;
        private TabManagementOptions _tabManagementOption;

        /// <summary>
        /// Set by HistoryBack so the next LoadCompleted restores the saved scroll position, then
        /// cleared there.
        /// </summary>
        bool _fromBack = false;

        /// <summary>
        /// References to the three pivot items captured in Loaded, so they can be removed from
        /// ContextMenu.Items and added back for each press.
        /// </summary>
        private PivotItem PageMenu;
        private PivotItem LinkMenu;
        private PivotItem ImageMenu;

        /// <summary>
        /// The href reported by the page script for the last press; each menu button action clears
        /// it.
        /// </summary>
        private string _lastContextMenuLink;
        private string _lastContextImageUrl = "";

        /// <summary>
        /// Two-second timer that hides the background-tab notice, created lazily by
        /// StartTabNotification; the lock object guards creating, stopping and discarding it.
        /// </summary>
        private DispatcherTimer _tabNotificationTimer;
        private object _tabNotificationLockObject = new object();

        /// <summary>
        /// Both messages only close the context menu; registering with this control as recipient
        /// lets DisposeControl unregister them by recipient.
        /// </summary>
        public SuperBrowserControl()
        {
            InitializeComponent();

            BrowserControl.Navigated += BrowserControlNavigated;
            BrowserControl.Navigating += BrowserControlNavigating;
            BrowserControl.LoadCompleted += BrowserControlLoadCompleted;
            BrowserControl.NavigationFailed += BrowserControlNavigationFailed;
            Messenger.Default.Register<ForceHideContextMenuMessage>(this, (message) =>
            {
                HideContextMenu();
            }
            );

            Messenger.Default.Register<ActiveTabChangedMessage>(this, (message) =>
            {
                HideContextMenu();
            }
            );

            _lastContextMenuLink = "";

            // The pivot items and the picker list are read in Loaded, once the XAML elements are
            // in place.
            Loaded += SuperBrowserControl_Loaded;
        }

        /// <summary>
        /// The four picker entries are in the order of the TabManagementOptions values, because
        /// TabManagementOptionChanged casts the selected index to the enum and
        /// ShowCorrectTabManagementOption does the reverse.
        /// </summary>
        void SuperBrowserControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.PageMenu = this.Page;
            this.LinkMenu = this.Link;
            this.ImageMenu = this.Image;

            List<string> destinationMode = new List<string>();
            destinationMode.Add("控制页面");
            destinationMode.Add("总在标签页打开");
            destinationMode.Add("总在新标签页打开");
            destinationMode.Add("总是在后台标签页打开");
            TabManagementListPicker.ItemsSource = destinationMode;
        }

        /// <summary>
        /// Undoes the constructor's messenger and browser subscriptions and AttachScripts'
        /// ScriptNotify handler, stops the title timer and hides the tab notice; the Loaded handler
        /// stays attached.
        /// </summary>
        public void DisposeControl()
        {
            Messenger.Default.Unregister<ForceHideContextMenuMessage>(this);
            Messenger.Default.Unregister<ActiveTabChangedMessage>(this);

            AssignedTab = null;

            BrowserControl.Navigated -= BrowserControlNavigated;
            BrowserControl.Navigating -= BrowserControlNavigating;
            BrowserControl.LoadCompleted -= BrowserControlLoadCompleted;
            BrowserControl.NavigationFailed -= BrowserControlNavigationFailed;
            if (_titleTimer != null)
            {
                _titleTimer.Stop();
                _titleTimer.Tick -= TitleTimerTick;
            }

            // Removing with a newly created delegate works because delegate equality compares
            // target and method.
            BrowserControl.ScriptNotify -= new EventHandler<NotifyEventArgs>(HandleScriptNotifications);

            AbortTabNotification();
        }

        /// <summary>
        /// Order on completion: read the title (which also injects the scripts), stop the title
        /// poll, restore the scroll position for a back navigation, then mark the tab complete and
        /// raise PageLoadCompleted.
        /// </summary>
        private void BrowserControlLoadCompleted(object sender, NavigationEventArgs e)
        {
            var eventUri = e.Uri;
            // A mobilizer address is turned back into the page's own address, so subscribers see
            // the same form as CurrentUri.
            eventUri = HttpHelper.TransformMobilizerUrlToStandarUrl(eventUri, this.MobilizerMode);

            UpdatePageTitle(true);
            
            
            if (_titleTimer != null)
                _titleTimer.Stop();

            if (_fromBack)
            {
                _fromBack = false;
                // The check keeps the initial -1 from being applied; HistoryBack stores values
                // from history. Example: going back to an entry with ScrollPosition 840 runs
                // scrollTop=840 in the page, then the target resets to 0.
                if (_targetScrollTop >= 0)
                {
                    SetScrollPositionJS(_targetScrollTop);
                }
                _targetScrollTop = 0;
            }
            AssignedTab.IsPageLoadCompleted = true;
            OnPageLoadCompleted(e.Content, eventUri);
        }

        // A page that could not be loaded ends its load as stopped.
        private void BrowserControlNavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            OnPageLoadStopped(e.Uri);
        }

        /// <summary>
        /// The change event fires only when the text differs, so the half-second poll reading the
        /// same title raises nothing.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return _pageTitle;
            }
            set
            {
                if (_pageTitle != value)
                {
                    _pageTitle = value;
                    OnPageTitleChanged();
                }
            }
        }

        /// <summary>
        /// Set to true by the "TABACT" menu action on the active tab's control before it navigates,
        /// so the next Navigating skips the tab-management diversion; the Navigating handler and
        /// the new-tab link handler set it back to false.
        /// </summary>
        public bool IsNavigationInitiatedByTheUser { get; set; }

        /// <summary>
        /// Lets the very first Navigating of this control pass without sending
        /// TabActionTakenMessage.
        /// </summary>
        private bool _firstTimeNavigating = true;
        /// <summary>
        /// -1 means no scroll restore is pending.
        /// </summary>
        private double _targetScrollTop = -1;

        /// <summary>
        /// Steps in order: mark the tab as loading, report a tab action except on the first
        /// navigation, ignore relative URIs, bounce between mobilizer and standard forms, swallow
        /// mailto and javascript URIs, cancel repeats of the current page, apply the page's
        /// tab-management option, let subscribers veto, and finally record _lastUri and sync the
        /// picker.
        /// </summary>
        private void BrowserControlNavigating(object sender, Microsoft.Phone.Controls.NavigatingEventArgs e)
        {
            var uri = e.Uri;
            
            // Recorded before any check; the branches that divert or drop the navigation put the
            // tab back to complete on CurrentUri.
            AssignedTab.IsPageLoadCompleted = false;
            AssignedTab.LastNavigatedUri = uri;

            if (_firstTimeNavigating == true)
                _firstTimeNavigating = false;
            else
            {
                Messenger.Default.Send(new TabActionTakenMessage());
            }

            // Returns before the mode and the user flag are reset, so both carry over to the next
            // navigation.
            if (!uri.IsAbsoluteUri)
            {
                return;
            }

            // A mobilizer address while the mobilizer is off is rewritten to the standard form and
            // navigated again; passing false for addToHistory makes that follow-up a Refresh, so
            // the duplicate check does not cancel it.
            if (HttpHelper.IsMobilizerUri(uri))
            {
                if (MobilizerMode == MobilizerTypes.Off)
                {
                    uri = HttpHelper.TransformMobilizerUrlToStandarUrl(uri, this.MobilizerMode);
                    this.Navigate(uri.OriginalString, false, false);
                    return;
                }
            }
            else
            {
                // A standard address while a mobilizer is on is sent back through Navigate, which
                // wraps it with TransfromStandardUrlToMobilizerUrl; the wrapped URI then passes
                // the check above because the mode is not Off.
                if (MobilizerMode != MobilizerTypes.Off)
                {
                    this.Navigate(uri.OriginalString, false, false);
                    return;
                }
            }
            
            // mailto navigations end as stopped, and the tab goes back to the page it was showing.
            if (uri.Scheme.ToLower() == "mailto")
            {
                OnPageLoadStopped(uri);
                AssignedTab.IsPageLoadCompleted = true;
                AssignedTab.LastNavigatedUri = this.CurrentUri;
                this.IsNavigationInitiatedByTheUser = false;
                return;
            }

            // javascript URIs, such as the javascript:HandleOpenNewTab links the injected script
            // writes, end the same way; their effect arrives through ScriptNotify instead.
            if (uri.Scheme.ToLower() == "javascript")
            {
                OnPageLoadStopped(uri);
                AssignedTab.IsPageLoadCompleted = true;
                AssignedTab.LastNavigatedUri = this.CurrentUri;
                this.IsNavigationInitiatedByTheUser = false;
                return;
            }


            // From here on the standard form is used for the checks, the tab state and the events.
            uri = HttpHelper.TransformMobilizerUrlToStandarUrl(uri, this.MobilizerMode);

            AssignedTab.IsPageLoadCompleted = false;
            AssignedTab.LastNavigatedUri = uri;

            if (_lastUri != null)
            {
                if (uri.DnsSafeHost == _lastUri.DnsSafeHost && uri.AbsolutePath == _lastUri.AbsolutePath && uri.Query == _lastUri.Query && _lastNavigationActionMode != NavigationMode.Refresh)
                {
                    OnPageLoadCancelled(uri);
                    _lastNavigationActionMode = NavigationMode.Forward;
                    return;
                }

                // The option is looked up for the page being left (_lastUri), not for the target,
                // and applies only to navigations that were neither user-initiated from the menu
                // nor refreshes.
                if (this.IsNavigationInitiatedByTheUser == false && _lastNavigationActionMode != NavigationMode.Refresh)
                {
                    _tabManagementOption = SurfCubeSettings.Instance.TabManagementOptions_GetOptionForPage(_lastUri);
                    ShowCorrectContextMenuItems(_tabManagementOption);
                    switch (_tabManagementOption)
                    {
                        // The navigation is cancelled in this tab, the tab returns to its current
                        // page, the target opens in a new tab, and the load is reported as
                        // stopped.
                        case TabManagementOptions.AlwaysOpenInNewTab:
                            e.Cancel = true;
                            AssignedTab.IsPageLoadCompleted = true;
                            AssignedTab.LastNavigatedUri = this.CurrentUri;
                            BrowserController.Default.OpenInNewTab(uri.ToString(), true);
                            OnPageLoadStopped(uri);
                            return;
                        // Same as the new-tab case, plus the two-second notice that a background
                        // tab was opened.
                        case TabManagementOptions.AlwaysOpenInBackgroundTab:
                            e.Cancel = true;
                            AssignedTab.IsPageLoadCompleted = true;
                            AssignedTab.LastNavigatedUri = this.CurrentUri;
                            BrowserController.Default.OpenInBGTab(uri.ToString(), true);
                            StartTabNotification();
                            OnPageLoadStopped(uri);
                            return;
                        default:
                            break;
                    }
                    // Only reached when the option keeps the link in this tab.
                    this.IsNavigationInitiatedByTheUser = false;
                }
            }

            // Subscribers to PageLoadStarting can veto the load by setting Cancel, and a veto
            // cancels the browser's navigation and is reported as a cancelled load.
            if (OnPageLoadStarting(uri))
            {
                e.Cancel = true;
                OnPageLoadCancelled(uri);
                _lastNavigationActionMode = NavigationMode.Forward;
                IsNavigationInitiatedByTheUser = false;
                return;
            }

            // Commit: the mode returns to Forward, the target becomes _lastUri, and the picker
            // shows the option stored for the new page.
            _lastNavigationActionMode = NavigationMode.Forward;
            _lastUri = uri;
            var tabManagementOption = SurfCubeSettings.Instance.TabManagementOptions_GetOptionForPage(_lastUri);
            ShowCorrectTabManagementOption(tabManagementOption);

            this.IsNavigationInitiatedByTheUser = false;
        }

        /// <summary>
        /// Polls without injecting scripts; only the LoadCompleted path passes true.
        /// </summary>
        private void TitleTimerTick(object sender, EventArgs e)
        {
            UpdatePageTitle(false);
        }

        /// <summary>
        /// Reads document.title through eval; a null, empty or failing result gives
        /// NoTitleDefaultValue. The poll stops once a real title is seen, and with loadCompleted
        /// true the scripts are injected after the document has finished loading.
        /// </summary>
        private void UpdatePageTitle(bool loadCompleted)
        {
            try
            {
                var result = BrowserControl.InvokeScript("eval", "document.title");

                if (result == null || string.IsNullOrEmpty(result.ToString()))
                {
                    PageTitle = HttpHelper.NoTitleDefaultValue;
                }
                else
                {
                    PageTitle = result.ToString();
                }
            }
            catch (Exception)
            {
                PageTitle = HttpHelper.NoTitleDefaultValue;
            }

            if (PageTitle != HttpHelper.NoTitleDefaultValue && _titleTimer != null)
            {
                _titleTimer.Stop();
            }

            if (loadCompleted)
            {
                AttachScripts();
            }
        }

        /// <summary>
        /// Adds the page to the tab's back history unless its absolute URI equals the last entry,
        /// so a reload or a back navigation adds nothing. Example: HistoryBack leaves [A, B] and
        /// navigates to B, and B matches the last entry.
        /// </summary>
        private void BrowserControlNavigated(object sender, NavigationEventArgs e)
        {
            var uri = e.Uri;

            if (!uri.IsAbsoluteUri)
            {
                return;
            }

            if(uri != null)
            {
                // History entries hold the standard form, which Refresh later wraps again for the
                // mobilizer.
                uri = HttpHelper.TransformMobilizerUrlToStandarUrl(uri, this.MobilizerMode);

                if (AssignedTab.RelatedTabEntry.TabBackHistory.Count == 0)
                {
                    AssignedTab.RelatedTabEntry.TabBackHistory.Add(HistoryEntry.Create(uri));
                }
                else
                {
                    if(AssignedTab.RelatedTabEntry.TabBackHistory.Last().Target.AbsoluteUri != uri.AbsoluteUri)
                        AssignedTab.RelatedTabEntry.TabBackHistory.Add(HistoryEntry.Create(uri));
                }
            }
            
            OnPageLoadStarted(e.Content, uri);

            // Each navigated page restarts with the placeholder title and a fresh poll, which
            // LoadCompleted stops.
            PageTitle = HttpHelper.NoTitleDefaultValue;
            StartTitleTimer();

            FlurryHelper.BehaviorEvent(BehavioralEventTypes.PageNavigated, new string[0]);

            _lastNavigationActionMode = NavigationMode.Forward;
        }


        /// <summary>
        /// Replaces any running poll timer; its Tick is detached first, so the old timer cannot
        /// update the title again.
        /// </summary>
        private void StartTitleTimer()
        {
            if (_titleTimer != null)
            {
                _titleTimer.Stop();
                _titleTimer.Tick -= TitleTimerTick;
                _titleTimer = null;
            }
            _titleTimer = new DispatcherTimer();
            _titleTimer.Tick += TitleTimerTick;
            _titleTimer.Interval = TimeSpan.FromSeconds(_TITLETIMERINTERVALSECONDS);
            _titleTimer.Start();
        }


        /// <summary>
        /// With addToHistory false, the next Navigating event is treated as a refresh. Text that
        /// cannot be turned into an absolute URI becomes a search unless ignoreSearch is set, and
        /// search URLs set it so that a bad search URL cannot recurse. asUserInvoked is false for a
        /// tab's restore, which changes nothing here.
        /// </summary>
        public void Navigate(string uri, bool addToHistory, bool ignoreSearch = false, bool asUserInvoked = true)
        {
            // Applies to the Navigating event raised by this call, which then skips the duplicate
            // check and the tab diversion.
            if (!addToHistory)
            {
                _lastNavigationActionMode = NavigationMode.Refresh;
            }
            var originalUri = uri;

            try
            {
                // Only an address is wrapped for the mobilizer; other text goes to the search.
                uri = HttpHelper.TransfromStandardUrlToMobilizerUrl(new Uri(uri, UriKind.Absolute).OriginalString, MobilizerMode);
                // The header is chosen from the desktop flag at the time of the call.
                BrowserControl.Navigate(new Uri(uri, UriKind.Absolute), null, _isDesktopModeWebEnabled ? desktopUA : mobileUA);
            }
            catch (Exception)
            {
                // The catch covers both a failed parse and any exception from
                // BrowserControl.Navigate, so either one turns the text into a search. Example:
                // "cats" is not an absolute URI and becomes a search for "cats".
                if (!ignoreSearch)
                {
                    PerformAutomaticSearch(originalUri);
                }
            }
        }

        /// <summary>
        /// Navigates to a relative URI with no header and leaves the navigation mode unchanged.
        /// </summary>
        public void NavigateLocal(string uri)
        {
            try
            {
                BrowserControl.Navigate(new Uri(uri, UriKind.Relative));
            }
            catch (Exception)
            {
                // If the browser is not ready yet, the navigation is retried on the next Loaded,
                // once: the handler takes itself off.
                RoutedEventHandler navigateWhenLoaded = null;
                navigateWhenLoaded = delegate(object s, RoutedEventArgs e)
                {
                    BrowserControl.Loaded -= navigateWhenLoaded;
                    BrowserControl.Navigate(new Uri(uri, UriKind.Relative));
                };
                BrowserControl.Loaded += navigateWhenLoaded;
            }
        }

        private void PerformAutomaticSearch(string searchTarget)
        {
            searchTarget = HttpUtility.UrlEncode(searchTarget);
            switch (SelectedSearchProvider)
            {
                case SearchProviderTypes.Google:
                    // Every search navigation passes false and true, so it skips the duplicate-URL
                    // check and cannot start another search.
                    Navigate(String.Format(GoogleSearchUrl, searchTarget), false, true);
                    break;
                case SearchProviderTypes.Bing:

                    if(IsDesktopModeWebEnabled)
                        Navigate(String.Format(bingSearchUrl, searchTarget), false, true);
                    else
                        Navigate(String.Format(bingMobileSearchUrl, searchTarget), false, true);
                    break;
                default:
                    return;
            }
        }

        /// <summary>
        /// Needs at least two entries. Example: with history [A, B, C] it removes C, takes B's
        /// saved scroll position, goes back through the page script (or navigates to B directly
        /// when scripts are off or the call throws) and returns C; with one entry it does nothing
        /// and returns null.
        /// </summary>
        public Uri HistoryBack()
        {
            if (AssignedTab.RelatedTabEntry.TabBackHistory.Count > 1)
            {
                _lastNavigationActionMode = NavigationMode.Back;

                var leftEntry = AssignedTab.RelatedTabEntry.TabBackHistory.Last();
                AssignedTab.RelatedTabEntry.TabBackHistory.Remove(leftEntry);
                
                if (AssignedTab.RelatedTabEntry.TabBackHistory.Count >= 1)
                {
                    _targetScrollTop = AssignedTab.RelatedTabEntry.TabBackHistory.Last().ScrollPosition;
                }
                else
                {
                    _targetScrollTop = 0;
                }
                _fromBack = true;

                // The script path uses the browser's own history; the direct navigation to the new
                // last entry is the alternative.
                if (this.BrowserControl.IsScriptEnabled)
                {
                    try
                    {
                        this.BrowserControl.InvokeScript("execScript", "history.back()");
                       
                    }
                    catch (Exception e)
                    {
                        FlurryHelper.Error("Failed to invoke JS: history.back().", e);
                        this.BrowserControl.Navigate(AssignedTab.RelatedTabEntry.TabBackHistory.Last().Target, null, _isDesktopModeWebEnabled ? desktopUA : mobileUA);
                    }
                }
                else
                {
                    this.BrowserControl.Navigate(AssignedTab.RelatedTabEntry.TabBackHistory.Last().Target, null, _isDesktopModeWebEnabled ? desktopUA : mobileUA);
                }
                // Starts the title poll at once rather than waiting for the Navigated event, which
                // restarts it anyway.
                StartTitleTimer();
                return leftEntry.Target;
            }

            return null;
        }

        /// <summary>
        /// Refresh mode keeps the reload of the same URL from being cancelled as a duplicate. The
        /// last history entry is reloaded in mobilizer form; with no history the standard
        /// CurrentUri is reloaded as it is.
        /// </summary>
        public void Refresh()
        {
            _lastNavigationActionMode = NavigationMode.Refresh;

            if(AssignedTab.RelatedTabEntry.TabBackHistory != null && AssignedTab.RelatedTabEntry.TabBackHistory.Count > 0)
            {
                var refreshuri = HttpHelper.TransfromStandardUrlToMobilizerUrl(AssignedTab.RelatedTabEntry.TabBackHistory.Last().Target.OriginalString, this.MobilizerMode);

                BrowserControl.Navigate(new Uri(refreshuri, UriKind.Absolute), null, _isDesktopModeWebEnabled ? desktopUA : mobileUA);   
                return;
            }

            if (CurrentUri != null)
            {
                BrowserControl.Navigate(CurrentUri, null, _isDesktopModeWebEnabled ? desktopUA : mobileUA);
            }
        }

        /// <summary>
        /// The stopped event is raised even when the script call fails; it carries _lastUri, which
        /// is null before any navigation has been accepted.
        /// </summary>
        public void Stop()
        {
            try
            {
                BrowserControl.InvokeScript("execScript", "document.execCommand('Stop');");
            }
            catch (Exception e)
            {
                FlurryHelper.Error("Failed to invoke JS: document.execCommand('Stop').", e);
            }

            OnPageLoadStopped(_lastUri);
        }

        /// <summary>
        /// Runs after each completed load. ScriptNotify is detached and attached again so repeated
        /// calls keep one handler, and each script runs in its own try so one failure does not
        /// block the others; the context-menu functions must exist before the init line assigns
        /// oncontextmenu.
        /// </summary>
        public void AttachScripts()
        {
            if (this.BrowserControl == null)
                return;
            if (this.BrowserControl.IsScriptEnabled == false)
                return;
            
            BrowserControl.ScriptNotify -= new EventHandler<NotifyEventArgs>(HandleScriptNotifications);
            BrowserControl.ScriptNotify += new EventHandler<NotifyEventArgs>(HandleScriptNotifications);


            try
            {
                BrowserControl.InvokeScript("execScript", _CONTEXTMENU_SCRIPT);
            }
            catch (Exception)
            {
            }

            try
            {
                BrowserControl.InvokeScript("execScript", _CONTEXTMENU_INIT);
            }
            catch (Exception)
            {
            }

            try
            {
                BrowserControl.InvokeScript("execScript", _LINKTARGETFIXER_SCRIPT);
            }
            catch (Exception)
            {
            }

            try
            {
                BrowserControl.InvokeScript("execScript", _YOUTUBEMOBILE_SCRIPT);
            }
            catch (Exception)
            {
            }


        }


        /// <summary>
        /// Replaces play on every video element with a notification carrying the element's
        /// outerHTML, which HandleHtml5VideoCallback turns into a video or YouTube message in place
        /// of playing inside the page.
        /// </summary>
        private const string _YOUTUBEMOBILE_SCRIPT = @"
    HTMLVideoElement.prototype.play = function () {
//        if (this.id.indexOf('player_') == 0 && document..indexof('youtube.com') >=0)
        window.external.notify('#HTMLVID#' + this.outerHTML);
    };";


        /// <summary>
        /// On a press, finds the enclosing link and image and sends #CTX#LNK# with the href and/or
        /// #CTX#IMG# with the src, both concatenated for an image inside a link, or #CTX#ANY# when
        /// neither exists; input elements send nothing.
        /// </summary>
        private const string _CONTEXTMENU_SCRIPT = @"function FindParentLink(item) 
{
	if (!item.parentNode)
		return null;
	if (item.tagName.toLowerCase() == 'a') 
	{
		return item;
	} 
	else 
	{
		return FindParentLink(item.parentNode);
	}
}

function FindParentImage(item) 
{
	if (!item.parentNode)
		return null;
	if (item.tagName.toLowerCase() == 'img') 
	{
		return item;
	} 
	else 
	{
		return FindParentImage(item.parentNode);
	}
}

function HandleContextMenu() 
{
    if (event.srcElement.tagName.toLowerCase() == 'input')
        return;

	var linkItem = FindParentLink(event.srcElement);
    var imageItem = FindParentImage(event.srcElement);
    var notifyOutput = '';
    if (linkItem != null) if (linkItem.href != null) notifyOutput += '#CTX#LNK#' + linkItem.href;
    if (imageItem != null) if (imageItem.src != null) notifyOutput += '#CTX#IMG#' + imageItem.src;
    if (notifyOutput != '')
        window.external.notify(notifyOutput);
    else
		window.external.notify('#CTX#ANY#');
}";

        /// <summary>
        /// Run as a separate script after the functions above are defined.
        /// </summary>
        private const string _CONTEXTMENU_INIT = @"document.oncontextmenu = HandleContextMenu;";



        /// <summary>
        /// Defines the notify helpers and, when run, rewrites links and embeds. A vnd.youtube: link
        /// has its id between character 12 and the first '?' ('vnd.youtube:abc123?x' gives
        /// 'abc123'); any link with a target becomes javascript:HandleOpenNewTab with % and quotes
        /// escaped; YouTube iframes and embeds become thumbnail links, and the index steps back
        /// because replacing outerHTML removes the element from the live collection. Unload reports
        /// the scroll position.
        /// </summary>
        private const string _LINKTARGETFIXER_SCRIPT = @"function HandleError(value)
{
	window.external.notify('#JSERROR#' + value);
}

function HandleTrace(value)
{
	window.external.notify('#JSTRACE#' + value);
}

function AttachToLinks()
{
	var links = document.getElementsByTagName('a');
    for(var idx = 0; idx<links.length; idx++)
	{
        try
        {
            var href = links[idx].href;
            if (href != null)
            {
                if (href.length > 12 && href.substr(0, 12) == 'vnd.youtube:')
                {
                    var idEnd = href.indexOf('?');
                    if (idEnd >= 0)
                    {
                        var vidID = href.substring(12, idEnd);
                        links[idx].href = 'javascript:HandleYoutubeLink(""' + vidID + '"")';
                        links[idx].target='';
                    }
                }
            }

		    if (links[idx].target.length > 0)
		    {		
			    links[idx].href = 'javascript:HandleOpenNewTab(\'' + links[idx].href.replace(/%/g, '%25').replace(/'/g, ""\\'"") + '\')';
			    links[idx].target = '';
		    }
        }
        catch (err) { HandleError('Problem in the AttachToLinks logic. Failed to parse youtube link: ' + err.message); }
	}       
}

function ReplaceYoutubeEmbeds()
{
    var iframes = document.getElementsByTagName('iframe');
    HandleTrace('Process IFRAME tags: ' + iframes.length);    
    for (var ifidx = 0; ifidx < iframes.length; ifidx++) 
    {
        try
        {
            HandleTrace('> Process IFRAME');
            var src = iframes[ifidx].src;
            if (src != null)
            {
                if (src.indexOf('youtube.com/embed')>= 0)
                {
                    HandleTrace('- Processing YouTube IFRAME embed');
                    var idEndQ = src.indexOf('?');                    
                    var idEndA = src.indexOf('&');
                    var idEnd = idEndQ;
                    if ((idEndA < idEndQ && idEndA >= 0) || idEndQ < 0)
                        idEnd = idEndA;
                    if (idEndA < 0 && idEndQ < 0)
                        idEnd = src.length;
                    HandleTrace('- Fetching Video ID');
                    var vidID = src.substring(src.lastIndexOf('/') + 1, idEnd);
                    HandleTrace('- Replacing IFRAME: ' + vidID);
                    iframes[ifidx].outerHTML = '<a href=javascript:HandleYoutubeLink(""' + vidID + '"")><div align=center><img src=""http://img.youtube.com/vi/' + vidID + '/default.jpg"" width=80% ><br/><br/>Play Video<br/><br/></div></a>'
                    HandleTrace('- IFRAME replacement SUCCESSFUL');
                    ifidx--;
                }
            }
        }
        catch (err) { HandleError('Failed to process IFRAME tag: ' + err.message); } 
    }

    var embeds = document.getElementsByTagName('embed');
    HandleTrace('Process EMBED tags: ' + embeds.length);    
    for (var embidx = 0; embidx < embeds.length; embidx++) 
    {
        try
        {
            HandleTrace('> Process EMBED tag');            
            var src = embeds[embidx].src;
            if (src != null)
            {
                if (src.indexOf('youtube')>= 0)
                {
                    HandleTrace('- Processing YouTube EMBED embed');
                    var idEndQ = src.indexOf('?');
                    var idEndA = src.indexOf('&');
                    var idEnd = idEndQ;
                    if ((idEndA < idEndQ && idEndA >= 0) || idEndQ < 0)
                        idEnd = idEndA;
                    HandleTrace('- Fetching Video ID');
                    var vidID = src.substring(src.lastIndexOf('/') + 1, idEnd);
                    HandleTrace('- Replacing EMBED: ' + vidID);
                    embeds[embidx].outerHTML = '<a href=javascript:HandleYoutubeLink(""' + vidID + '"")><div align=center><img src=""http://img.youtube.com/vi/' + vidID + '/default.jpg"" width=80% ><br/><br/>Play Video<br/><br/></div></a>'
                    HandleTrace('- EMBED replacement SUCCESSFUL');
                    embidx--;
                }
            }
        }
        catch (err) { HandleError('Failed to process EMBED tag: ' + err.message); }
    }
}

function HandleOpenNewTab(value)
{
	window.external.notify('#OPN#TAB#' + value);
}
function HandleYoutubeLink(value)
{
    window.external.notify('#YOUTUBE#' + value);
}
function scscpoe()
{
    window.external.notify('#SCRLPOS#' + document.documentElement.scrollTop);    
}
function SurfCube_Test()
{
    window.external.notify('#SCRLPOS#' + document.documentElement.scrollTop);    
}
function SurfCube_SetScrollPosition(newPos)
{
    document.documentElement.scrollTop = newPos;
}
document.body.onunload= function() { window.external.notify('#SCRLPOS#' + document.documentElement.scrollTop); }
AttachToLinks();
ReplaceYoutubeEmbeds();
//ReplaceVideos();
";

        List<BrowserContextAction> GetContextActionList(string input)
        {
            string actionList = input;
            List<BrowserContextAction> output = new List<BrowserContextAction>();
            while (actionList.Length > 0)
            {
                int actionIndex = actionList.IndexOf("#CTX#");
                // #OPN# is searched only when no #CTX# code is present.
                if (actionIndex < 0)
                    actionIndex = actionList.IndexOf("#OPN#");
                if (actionIndex >= 0)
                {
                    string action = actionList.Substring(actionIndex, 9);
                    string actionParameter = "";
                    actionList = actionList.Substring(9);
                    int nextIndex = actionList.IndexOf("#CTX#");
                    if (nextIndex < 0)
                        nextIndex = actionList.IndexOf("#OPN#");
                    if (nextIndex >= 0)
                    {
                        actionParameter = actionList.Substring(0, nextIndex);
                        actionList = actionList.Substring(nextIndex);
                    }
                    else
                    {
                        actionParameter = actionList;
                        actionList = "";
                    }
                    output.Add(new BrowserContextAction() { ActionCode = action, ActionParameter = actionParameter });
                }
                else
                    return output;

            }
            return output;
        }

        /// <summary>
        /// Dispatches on the message prefix: trace and error messages are ignored, YouTube, HTML5
        /// video and scroll messages go to their handlers, and everything else is parsed as context
        /// or new-tab actions. The menu is reset to the page item before the actions add the link
        /// and image items.
        /// </summary>
        private void HandleScriptNotifications(object sender, NotifyEventArgs args)
        {

            if (args.Value.StartsWith("#JSTRACE#"))
            {
                return;
            }
            if (args.Value.StartsWith("#JSERROR#"))
            {
                return;
            }
            if (args.Value.StartsWith("#YOUTUBE#"))
            {
                HandleYoutubeCallback(args.Value);
                return;
            }
            if (args.Value.StartsWith("#HTMLVID#"))
            {
                HandleHtml5VideoCallback(args.Value);
                return;
            }
            if (args.Value.StartsWith("#SCRLPOS#"))
            {
                HandleScrollPosCallback(args.Value.Substring("#SCRLPOS#".Length));
                return;
            }
            List<BrowserContextAction> actions = GetContextActionList(args.Value);
            HideMenuItems();
            foreach (BrowserContextAction action in actions)
            {
                switch (action.ActionCode)
                {
                    case "#CTX#ANY#":
                        // The ANY action carries an empty parameter, so a press outside a link
                        // also clears the remembered link.
                        _lastContextMenuLink = action.ActionParameter;
                        IsContextMenuOpen = true;
                        AdjustMenuItemVisibility(action.ActionCode);
                        break;
                    case "#CTX#LNK#":
                        _lastContextMenuLink = action.ActionParameter;
                        IsContextMenuOpen = true;
                        AdjustMenuItemVisibility(action.ActionCode);
                        break;
                    case "#CTX#IMG#":
                        _lastContextImageUrl = action.ActionParameter;
                        IsContextMenuOpen = true;
                        AdjustMenuItemVisibility(action.ActionCode);
                        break;
                    case "#OPN#TAB#":
                        // A targeted link click follows the option of the current page; Default
                        // and AlwaysOpenInNewTab both open a new tab. The user flag is reset
                        // whether or not the branch ran.
                        if (this.IsNavigationInitiatedByTheUser == false)
                        {
                            switch (_tabManagementOption)
                            {
                                case TabManagementOptions.Default:
                                    BrowserController.Default.OpenInNewTab(action.ActionParameter, true);
                                    break;
                                case TabManagementOptions.AlwaysOpenInCurrentTab:
                                FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInCurrentTab, "Automatic", "Yes");
                                BrowserController.Default.Navigate(action.ActionParameter, true);
                                    break;
                                case TabManagementOptions.AlwaysOpenInNewTab:
                                FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInNewTab, "Automatic", "Yes");
                                BrowserController.Default.OpenInNewTab(action.ActionParameter, true);
                                    break;
                                case TabManagementOptions.AlwaysOpenInBackgroundTab:
                                FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInBGTab, "Automatic", "Yes");
                                BrowserController.Default.OpenInBGTab(action.ActionParameter, true);
                                    break;
                            }
                        }
                        this.IsNavigationInitiatedByTheUser = false;
                        break;
                }
            }
        }

        /// <summary>
        /// The id is the text after the prefix, and the current page is sent as the referrer.
        /// </summary>
        private void HandleYoutubeCallback(string value)
        {
            string vid = value.Substring("#YOUTUBE#".Length);
            Messenger.Default.Send(new YouTubePlayRequestedMessage() { VideoID = vid, Referrer = this.CurrentUri});
        }

        private void HandleHtml5VideoCallback(string value)
        {
            try
            {

                string vidHtml = value.Substring("#HTMLVID#".Length);
                // The outerHTML is read as XML once HTML's <source> tags, which have no end tag, are
                // closed; a parse failure is swallowed by the catch below. On a youtube.com host the
                // id is expected to start with "player_".
                XDocument embedDoc = XDocument.Parse(System.Text.RegularExpressions.Regex.Replace(vidHtml, "<source([^>]*?)/?>", "<source$1/>"));
                if (CurrentUri.Host.Contains("youtube.com"))
                {
                    var htmlVidID = embedDoc.Root.Attribute(XName.Get("id")).Value;
                    // Removes the seven characters of "player_"; example: id "player_abc" gives
                    // "abc".
                    htmlVidID = htmlVidID.Substring("player_".Length);
                    HandleYoutubeCallback("#YOUTUBE#" + htmlVidID);
                }
                else
                {
                    // Uses the video's src attribute, or else the src of the first source child
                    // whose type is video/mp4; the message carries that single value as its only
                    // stream.
                    string videoSource = (string)embedDoc.Root.Attribute(XName.Get("src"));
                    if (string.IsNullOrWhiteSpace(videoSource))
                    {
                        var videoFallback = embedDoc.Root.Descendants(XName.Get("source")).Select(sourceElement => new { sourceElement, xAttribute = sourceElement.Attribute(XName.Get("type")) })
                                                       .Where(d => d.xAttribute != null && d.xAttribute.Value == "video/mp4")
                                                       .Select(d => d.sourceElement)
                                                       .FirstOrDefault();
                        if (videoFallback != null)
                        {
                            videoSource = videoFallback.Attribute(XName.Get("src")).Value;
                        }
                    }

                    string[] streams = { videoSource };
                    Messenger.Default.Send(new VideoPlayRequestedMessage() { Streams = streams });
                }
            }
            catch (Exception)
            {
            }
            
        }

        /// <summary>
        /// Leaves only the page pivot item; AdjustMenuItemVisibility then adds items per action.
        /// Example: actions LNK then IMG give [Page, Link, Image] with Image selected, because the
        /// last action's selection wins.
        /// </summary>
        private void HideMenuItems()
        {
            ContextMenu.Items.Clear();
            ContextMenu.Items.Add(PageMenu);
        }

        private void AdjustMenuItemVisibility(string action)
        {
            switch (action)
            {
                case "#CTX#ANY#":
                    this.ContextMenu.SelectedItem = PageMenu;
                    break;
                case "#CTX#LNK#":
                    this.ContextMenu.Items.Add(LinkMenu);
                    this.ContextMenu.SelectedItem = LinkMenu;
                    break;
                case "#CTX#IMG#":
                    this.ContextMenu.Items.Add(ImageMenu);
                    this.ContextMenu.SelectedItem = ImageMenu;
                    break;
            }
        }

        /// <summary>
        /// The button's Tag string picks the action; link actions use the remembered link and the
        /// image action the remembered image URL. After any tag, known or not, the link is cleared
        /// and the menu closed.
        /// </summary>
        private void ContextMenuButtonClick(object sender, RoutedEventArgs e)
        {
            var b = sender as Button;
            if (b == null)
                return;

            string menuFunctionality = b.Tag.ToString();
            switch (menuFunctionality)
            {
                case "TABACT":
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInCurrentTab, "Automatic", "No");

                    // The flag goes on the active tab's control, so that control's next Navigating
                    // skips the tab-management diversion.
                    MainPageViewModel.Instance.ActiveTab.Control.IsNavigationInitiatedByTheUser = true;
                    BrowserController.Default.Navigate(_lastContextMenuLink, true);
                    break;
                case "TABBG":
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInBGTab, "Automatic", "No");
                    BrowserController.Default.OpenInBGTab(_lastContextMenuLink, true);
                    StartTabNotification();
                    break;
                case "TABNEW":
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInNewTab, "Automatic", "No");
                    BrowserController.Default.OpenInNewTab(_lastContextMenuLink, true);
                    break;
                case "IMGSAV":
                    SaveImage(_lastContextImageUrl);
                    break;
                case "LINKINIE":
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkOpenedInIE, new string[0]);
                    try
                    {
                        WebBrowserTask ie = new WebBrowserTask() { URL = _lastContextMenuLink };
                        ie.Show();
                    }
                    catch
                    {
                    }
                    break;
                case "TWEETLINK":
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkSharedOnSocialNetworks, new string[0]);
                    Messenger.Default.Send(new TwitterTweetUrlMessage() { TargetUri = new Uri(_lastContextMenuLink, UriKind.RelativeOrAbsolute), PageTitle = "" });
                    break;
                case "EMAILLINK":
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.LinkSharedViaEmail, new string[0]);
                    EmailPage(new Uri(_lastContextMenuLink, UriKind.RelativeOrAbsolute), "");
                    break;
                case "PAGEINIE":
                    OpenInIE();
                    break;
                case "TWEETPAGE":
                    ShareOnSocial();
                    break;
                case "EMAILPAGE":
                    EmailPage();
                    break;
                case "PINPAGE":
                    // The tile points back to the main page with the current address as
                    // NavigateTo; a tile is created only when no active tile has that same
                    // navigation URI.
                    var tileUri = new Uri("/MainPage.xaml" + "?NavigateTo=" + System.Net.HttpUtility.UrlEncode(CurrentUri.ToString()), UriKind.Relative);
                    var pinnedTile = ShellTile.ActiveTiles.Where(tile => tile.NavigationUri == tileUri).SingleOrDefault();
                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.PagePinnedToFrontPage, new string[0]);
                    if (pinnedTile == null)
                    {
                        StandardTileData NewTileData = new StandardTileData
                        {
                            Title = "Test",
                            BackContent = "Page Changed",
                            BackTitle = "Test"
                        };
                        ShellTile.Create(tileUri, NewTileData);
                    }
                    break;
            }
            _lastContextMenuLink = "";
            HideContextMenu();
        }

        /// <summary>
        /// Shares the current page with its title; the message receiver does the posting.
        /// </summary>
        public void ShareOnSocial()
        {
            FlurryHelper.BehaviorEvent(BehavioralEventTypes.PageSharedOnSocialNetworks, new string[0]);
            Messenger.Default.Send(new TwitterTweetUrlMessage() { TargetUri = this.CurrentUri, PageTitle = this.PageTitle });
        }

        /// <summary>
        /// Does nothing without a current page; exceptions from showing the task are ignored.
        /// </summary>
        public void OpenInIE()
        {
            if (CurrentUri == null)
                return;
            try
            {
                FlurryHelper.BehaviorEvent(BehavioralEventTypes.PageOpenedInIE, new string[0]);
                WebBrowserTask ie = new WebBrowserTask() { Uri = CurrentUri };
                ie.Show();
            }
            catch
            {
            }
        }


        public void EmailPage()
        {
            FlurryHelper.BehaviorEvent(BehavioralEventTypes.PageSharedViaEmail, new string[0]);
            EmailPage(this.CurrentUri, this.PageTitle);
        }

        /// <summary>
        /// The body holds the title, a blank line, the address and a closing line; the subject is
        /// the title. Exceptions from showing the task are ignored.
        /// </summary>
        private void EmailPage(Uri uri, string title)
        {
            try
            {
                EmailComposeTask email =
                    new EmailComposeTask()
                    {
                        Body = string.Format("{0}\r\n\r\n{1}\r\n\r\nSent via SurfCube for Windows Phone 7\r\n", title, uri),
                        Subject = title
                    };
                email.Show();
            }
            catch
            {
            }

        }

        /// <summary>
        /// Downloads the image with WebClient and, on success, saves the stream to the media
        /// library; any save exception shows a message chosen by the connection type, the stream is
        /// disposed in finally, and the result is reported as a behavior event.
        /// </summary>
        private void SaveImage(string imageUrl)
        {
            WebClient wc = new WebClient();
            // The completion handler is attached after OpenReadAsync. The image URL is also used
            // as the picture name.
            wc.OpenReadAsync(new Uri(imageUrl));
            wc.OpenReadCompleted += delegate(object sender, OpenReadCompletedEventArgs args)
            {
                if (!args.Cancelled && args.Error == null)
                {
                    var successful = false;
                    try
                    {
                        MediaLibrary library = new MediaLibrary();
                        library.SavePicture(imageUrl, args.Result);
                        // The success message is posted through the UI dispatcher.
                        DispatcherHelper.UIDispatcher.BeginInvoke(() => MessageBox.Show("Image Saved."));
                        successful = true;
                    }
                    catch (Exception)
                    {
                        switch(NetworkInterface.NetworkInterfaceType)
                        {
                            case NetworkInterfaceType.Ethernet:
                                MessageBox.Show("Please disconnect the phone from your computer to save images");
                                break;
                            default:
                                if (imageUrl.ToLower().EndsWith("png"))
                                {
                                    MessageBox.Show("Sorry, we can't save .png files (yet)");
                                }
                                else
                                {
                                    MessageBox.Show("Sorry, we can't save .png files (yet)");
                                }
                                break;
                        }
                    }
                    finally
                    {
                        args.Result.Dispose();
                    }

                    FlurryHelper.BehaviorEvent(BehavioralEventTypes.ImageSaved, "Successful", successful ? "Yes" : "No");
                }
            };
        }

        /// <summary>
        /// Any manipulation on the container closes the menu; contextMenuGrid marks its own
        /// manipulations handled, so presses inside the menu do not bubble up and close it.
        /// </summary>
        private void ContextMenuContainerGridManipulationStarted(object sender, ManipulationCompletedEventArgs e)
        {
            HideContextMenu();
        }

        private void contextMenuGrid_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            e.Handled = true;
        }

        private void HideContextMenu()
        {
            this.IsContextMenuOpen = false;
        }

        /// <summary>
        /// Stores the reported scroll position on the tab's last history entry, the one HistoryBack
        /// later reads. Example: "#SCRLPOS#1200" stores 1200; a value that does not parse stores 0,
        /// and an empty history stores nothing.
        /// </summary>
        private void HandleScrollPosCallback(string pos)
        {
            HistoryEntry entry = null;
            try
            {
                entry = AssignedTab.RelatedTabEntry.TabBackHistory.Last();
                double scrollPosition = double.Parse(pos);
                entry.ScrollPosition = scrollPosition;
            }
            catch
            {
                if (entry != null)
                {
                    entry.ScrollPosition = 0;
                }
            }
        }

        /// <summary>
        /// The position is truncated to an integer before it goes into the script; 840.7 becomes
        /// 840.
        /// </summary>
        private void SetScrollPositionJS(double value)
        {
            try
            {
                BrowserControl.InvokeScript("execScript", "document.documentElement.scrollTop=" + ((int)value).ToString() + ";");
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Calls the injected test function, which reports the scroll position back through
        /// HandleScrollPosCallback.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            BrowserControl.InvokeScript("execScript", "SurfCube_Test()");
        }

        /// <summary>
        /// Casts the picker index to the option and saves it for the current page (_lastUri);
        /// nothing is saved with no selection or before any page is accepted. The menu items are
        /// then updated to match.
        /// </summary>
        private void TabManagementOptionChanged(object sender, SelectionChangedEventArgs e)
        {
            var listPicker = sender as ListPicker;
            int selectedIndex = listPicker.SelectedIndex;
            if (selectedIndex != -1 && _lastUri != null)
            {
                var settings = SurfCubeSettings.Instance;
                var option = (TabManagementOptions)selectedIndex;
                switch (option)
                {
                    case TabManagementOptions.Default:
                        FlurryHelper.BehaviorEvent(BehavioralEventTypes.SetDefaultAsPerPage, new string[0]);
                        break;
                    case TabManagementOptions.AlwaysOpenInCurrentTab:
                        FlurryHelper.BehaviorEvent(BehavioralEventTypes.SetDefaultInCurrentTab, new string[0]);
                        break;
                    case TabManagementOptions.AlwaysOpenInBackgroundTab:
                        FlurryHelper.BehaviorEvent(BehavioralEventTypes.SetDefaultInBGTab, new string[0]);
                        break;
                    case TabManagementOptions.AlwaysOpenInNewTab:
                        FlurryHelper.BehaviorEvent(BehavioralEventTypes.SetDefaultInNewTab, new string[0]);
                        break;
                }
                settings.TabManagementOptions_SetTabManagementOptions(new SpecialSiteEntry() { Target = _lastUri, TabManagementOption = option });
                _tabManagementOption = option;
                ShowCorrectContextMenuItems(_tabManagementOption);
            }
        }

        /// <summary>
        /// Hides the link item that would repeat the page's automatic behavior: AlwaysOpenInNewTab
        /// hides "new tab", AlwaysOpenInBackgroundTab hides "background tab", and every other
        /// option hides "current tab".
        /// </summary>
        private void ShowCorrectContextMenuItems(TabManagementOptions tabManagementOption)
        {
            switch (tabManagementOption)
            {
                case TabManagementOptions.AlwaysOpenInNewTab:
                    CurrentTabContextMenuItem.Visibility = Visibility.Visible;
                    NewTabContextMenuItem.Visibility = Visibility.Collapsed;
                    BackgroundTabContextMenuItem.Visibility = Visibility.Visible;
                    break;
                case TabManagementOptions.AlwaysOpenInBackgroundTab:
                    CurrentTabContextMenuItem.Visibility = Visibility.Visible;
                    NewTabContextMenuItem.Visibility = Visibility.Visible;
                    BackgroundTabContextMenuItem.Visibility = Visibility.Collapsed;
                    break;
                default:
                    CurrentTabContextMenuItem.Visibility = Visibility.Collapsed;
                    NewTabContextMenuItem.Visibility = Visibility.Visible;
                    BackgroundTabContextMenuItem.Visibility = Visibility.Visible;
                    break;
            }
        }

        /// <summary>
        /// Relies on the picker entries being in enum order, as set up in Loaded.
        /// </summary>
        private void ShowCorrectTabManagementOption(TabManagementOptions tabManagementOption)
        {
            TabManagementListPicker.SelectedIndex = (int)tabManagementOption;
        }

        /// <summary>
        /// Shows the notice and restarts the two-second countdown, so opening another background
        /// tab while it is visible keeps it up for a full two seconds; the timer is created once
        /// and reused.
        /// </summary>
        private void StartTabNotification()
        {
            lock (_tabNotificationLockObject)
            {
                if (_tabNotificationTimer == null)
                {
                    _tabNotificationTimer = new DispatcherTimer();
                    _tabNotificationTimer.Interval = TimeSpan.FromSeconds(2);
                    _tabNotificationTimer.Tick += _tabNotificationTimer_Tick;
                }
                else
                {
                    _tabNotificationTimer.Stop();
                }
                VisualStateManager.GoToState(this, BGTabNotificationState_Visible.Name, true);
                _tabNotificationTimer.Start();
            }
        }

        /// <summary>
        /// Hides the notice at once and detaches and discards the timer, so the next
        /// StartTabNotification creates a new one.
        /// </summary>
        private void AbortTabNotification()
        {
            lock (_tabNotificationLockObject)
            {
                VisualStateManager.GoToState(this, BGTabNotificationState_Hidden.Name, true);
                if (_tabNotificationTimer != null)
                {
                    _tabNotificationTimer.Tick -= _tabNotificationTimer_Tick;
                    _tabNotificationTimer.Stop();
                    _tabNotificationTimer = null;
                }
            }
        }

        /// <summary>
        /// Hides the notice and stops the timer but keeps it for StartTabNotification to reuse.
        /// </summary>
        private void _tabNotificationTimer_Tick(object sender, EventArgs e)
        {
            lock (_tabNotificationLockObject)
            {
                VisualStateManager.GoToState(this, BGTabNotificationState_Hidden.Name, true);
                _tabNotificationTimer.Stop();
            }
        }
    }
}
