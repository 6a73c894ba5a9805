/*
 * Wraps one SuperBrowserControl as the view-model for a single browser tab. It passes the
 * control's page-load events on through the MVVM Light messenger, but only while the tab is
 * selected. Unless private mode is on, it keeps the tab's TabEntry and a HistoryEntry in step with
 * the page's address and title. To save memory the control can be disposed while the title and
 * address are kept in fields. Selecting a disposed tab builds a new control, and that control goes
 * back to the saved address once its Loaded event fires.
 */
using System;
using System.Windows;
using System.Windows.Navigation;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using My3DBrowser.Core;
using My3DBrowser.Messages;
using My3DBrowser.ViewModels;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using Common;

namespace My3DBrowser.Controls
{
    public class TabItem : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Shown when the control reports an empty title or HttpHelper.NoTitleDefaultValue.
        /// </summary>
        private const string _NOTITLETABDEFAULTNAME = "New Tab";

        #endregion Constants

        #region Data members

        private bool _isControlLoaded;
        /// <summary>
        /// Navigate sets this flag, and the completed, cancelled and stopped handlers clear it.
        /// While it is set and background-tab mode is on, the load-starting handler does nothing,
        /// so it sends no message and writes no history.
        /// </summary>
        private bool _isNavigationIssuedByUrlTextBox;
        private SuperBrowserControl _control;
        private readonly Guid _tabID;
        private bool _isPageLoadCompleted;
        private Uri _lastNavigatedUri;
        /// <summary>
        /// Cached address. It is refreshed from the control only after Loaded, and it survives
        /// DisposeControl so ControlLoaded can return to it.
        /// </summary>
        private Uri _currentUri;
        private bool _isSelectedTab;
        /// <summary>
        /// BrowserController.OptimizeMemoryUsageForTabs orders tabs by this value and disposes the
        /// oldest qualifying one first.
        /// </summary>
        private DateTime _timeStamp;
        private bool _isControlDisposed;
        /// <summary>
        /// Set for background tabs so their control is collapsed on its first Loaded event only.
        /// </summary>
        private bool _hideControlWhenLoaded;
        /// <summary>
        /// Created when a load starts, then renamed and stored again whenever the title changes.
        /// </summary>
        private HistoryEntry _currentHistoryEntry;
        private bool _initAddToHistory;
        /// <summary>
        /// Pending navigation for NavigateOnceLoaded. Null means nothing is pending.
        /// </summary>
        private string _initUrl;
        /// <summary>
        /// BrowserController adds this same object to LastOpenTabs, so changes to Target and Name
        /// reach the saved tab list.
        /// </summary>
        private TabEntry _relatedTabEntry = new TabEntry();
        private string _pageTitle = _NOTITLETABDEFAULTNAME;

        #endregion Data members

        #region Public members

        internal TabEntry RelatedTabEntry
        {
            get
            {
                return _relatedTabEntry;
            }
            set
            {
                _relatedTabEntry = value;
            }
        }

        public SuperBrowserControl Control
        {
            get
            {
                return _control;
            }
            set
            {
                _control = value;
                RaisePropertyChanged("Control");
            }
        }

        public Guid TabID
        {
            get { return _tabID; }
        }

        public bool IsContextMenuOpen
        {
            get
            {
                if (_control == null)
                {
                    return false;
                }
                return _control.IsContextMenuOpen;
            }
        }

        /// <summary>
        /// Gets a current page title.
        /// </summary>
        public string PageTitle
        {
            // Normalises and caches the control's title, so the last title is still returned after
            // the control is gone. For example, an empty control title gives "New Tab".
            get
            {
                if (_control != null)
                {
                    if (string.IsNullOrEmpty(_control.PageTitle) || _control.PageTitle == HttpHelper.NoTitleDefaultValue)
                    {
                        _pageTitle = _NOTITLETABDEFAULTNAME;
                    }
                    else
                    {
                        _pageTitle = _control.PageTitle;
                    }
                }
                return _pageTitle;
            }
            // Sends the new value through the title handler, which updates the tab entry and
            // history and raises PropertyChanged. While a control exists, its title replaces this
            // value on the next read.
            set
            {
                _pageTitle = value;
                CurrentBrowserHandleTitleChanged(null, null);
            }
        }

        /// <summary>
        ///Gets or sets a value indicating whether the page load operation is complete.
        /// </summary>
        public bool IsPageLoadCompleted
        {
            get
            {
                return _isPageLoadCompleted;
            }
            set
            {
                // Raises no notification when the value is unchanged.
                if (_isPageLoadCompleted == value)
                {
                    return;
                }

                _isPageLoadCompleted = value;
                RaisePropertyChanged("IsPageLoadCompleted");
            }
        }

        /// <summary>
        /// Gets or sets the last navigated/navigating uri
        /// </summary>
        public Uri LastNavigatedUri
        {
            get
            {
                return _lastNavigatedUri;
            }
            set
            {
                _lastNavigatedUri = value;
            }
        }

        public Uri CurrentUri
        {
            get
            {
                // Before Loaded, or once the control is disposed, the cached address is returned.
                if (_control != null && _isControlLoaded)
                {
                    _currentUri = Control.CurrentUri;
                }
                return _currentUri;
            }
        }

        public bool IsSelectedTab
        {
            get
            {
                return _isSelectedTab;
            }
            // The timestamp changes on both select and deselect. Only selecting a disposed tab
            // builds a new control.
            set
            {
                _isSelectedTab = value;

                _timeStamp = DateTime.Now;

                if (_isControlDisposed)
                {
                    if (value)
                    {
                        ResurrectControl();
                    }
                }

                RaisePropertyChanged("IsSelectedTab");
            }

        }
        public DateTime TimeStamp
        {
            get { return _timeStamp; }
            set { _timeStamp = value; }
        }

        public bool IsControlDisposed
        {
            get { return _isControlDisposed; }
            private set
            {
                _isControlDisposed = value;
                RaisePropertyChanged("IsControlDisposed");
            }
        }

        public bool IsPageLoading
        {
            get
            {
                return Control.IsPageLoading;
            }
            set
            {
                _control.IsPageLoading = value;
            }
        }

        public bool IsDesktopModeWebEnabled
        {
            get
            {
                return Control.IsDesktopModeWebEnabled;
            }
            set
            {
                // With no control the value is dropped. ResurrectControl reads the setting again
                // when a control is rebuilt.
                if (Control != null)
                {
                    Control.IsDesktopModeWebEnabled = value;
                }
            }
        }

        #endregion Public members

        /// <summary>
        /// The message handler is registered before Initialize, so desktop-mode broadcasts reach
        /// this tab from the start. When the tab is hibernated but not in the background,
        /// Initialize marks the control disposed, and the last line then sets IsSelectedTab to
        /// true, which calls ResurrectControl at once. The desktop-mode value set in between has no
        /// effect, because no control exists yet.
        /// </summary>
        public TabItem(bool openInBackgroundTab = false, bool isHybernated = false)
        {
            Messenger.Default.Register<DesktopModeWebEnabledMessage>(this, (m) =>
            {
                IsDesktopModeWebEnabled = m.IsEnabled;
            });

            _tabID = Guid.NewGuid();
            Initialize(openInBackgroundTab, isHybernated);
            if (MainPageViewModel.Instance != null)
            {
                IsDesktopModeWebEnabled = MainPageViewModel.Instance.IsDesktopModeWebEnabled;
            } else
            {
                IsDesktopModeWebEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("desktopModeWebEnabledSettings", false);
            }
            IsSelectedTab = !openInBackgroundTab;
        }

        #region Browser related event handlers

        /// <summary>
        /// When the tab is hibernated, no control is made. The tab is only marked disposed, which
        /// leaves the title and address fields as they are.
        /// </summary>
        private void Initialize(bool openInBackgroundTab, bool isHybernated)
        {
            if (!isHybernated)
            {
                Control = new SuperBrowserControl
                {
                    AssignedTab = this,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };

                Control.PageLoadStarting += CurrentBrowserPageLoadStarting;
                Control.PageLoadCompleted += CurrentBrowserPageLoadCompleted;
                Control.PageLoadCancelled += CurrentBrowserPageLoadCancelled;
                Control.PageLoadStopped += CurrentBrowserPageLoadStopped;
                Control.PageTitleChanged += CurrentBrowserHandleTitleChanged;
                IsControlDisposed = false;
                _hideControlWhenLoaded = openInBackgroundTab;
                Control.Loaded += ControlLoaded;

                // The handler writes to the field, so it must be unregistered before the field is
                // cleared; DisposeControl does this first.
                Messenger.Default.Register<TabsAreaSizeChangedMessage>(this, (m) =>
                {
                    _control.Width = m.NewWidth;
                    _control.Height = m.NewHeight;
                });
            }
            else
            {
                IsControlDisposed = true;
            }
        }

        /// <summary>
        /// Navigations started from the URL box in background-tab mode are skipped here.
        /// </summary>
        void CurrentBrowserPageLoadStarting(object sender, NavigatingCancelEventArgs e)
        {
            if (BrowserController.Default.OpenInBackgroundTabs && _isNavigationIssuedByUrlTextBox)
            {
                return;
            }

            if (IsSelectedTab)
            {
                Messenger.Default.Send(new PageLoadStartingMessage { Arguments = e });
            }

            // In private mode the tab entry's target is blanked and the history entry is never
            // stored. Later title changes skip history in private mode too.
            if (MainPageViewModel.GetIsInPrivateMode())
            {
                RelatedTabEntry.Target = "";
                _currentHistoryEntry = new HistoryEntry();
            }
            else
            {
                RelatedTabEntry.Target = e.Uri.ToString();
                _currentHistoryEntry = new HistoryEntry { Name = e.Uri.ToString(), Target = e.Uri, Date = DateTime.Now };
                SurfCubeSettings.Instance.History_Add(_currentHistoryEntry);
            }
        }

        void CurrentBrowserPageLoadCompleted(object sender, NavigationEventArgs e)
        {
            if (IsSelectedTab)
            {
                Messenger.Default.Send(new PageLoadCompletedMessage { Arguments = e });
            }
            // The URL-box flag ends with its load, in a background tab too.
            _isNavigationIssuedByUrlTextBox = false;
        }

        /// <summary>
        /// The flag is cleared here as well, because a cancelled load never reaches the completed
        /// handler.
        /// </summary>
        void CurrentBrowserPageLoadCancelled(object sender, NavigationEventArgs e)
        {
            if (IsSelectedTab)
            {
                Messenger.Default.Send(new PageLoadCancelledMessage { Arguments = e });
            }
            _isNavigationIssuedByUrlTextBox = false;
        }

        void CurrentBrowserPageLoadStopped(object sender, NavigationEventArgs e)
        {
            if (IsSelectedTab)
            {
                Messenger.Default.Send(new PageLoadStoppedMessage { Arguments = e });
            }
            _isNavigationIssuedByUrlTextBox = false;
        }

        /// <summary>
        /// Does nothing without a control or URL. The lambda runs after ControlLoaded, which was
        /// attached earlier in Initialize. Clearing _initUrl makes later Loaded events do nothing.
        /// If this is called twice before load, the second URL overwrites the first: the first
        /// lambda navigates to it and clears it, and the second finds null.
        /// </summary>
        internal void NavigateOnceLoaded(string url, bool addToHistory)
        {
            if (Control == null || url == null) return;

            _initAddToHistory = addToHistory;
            _initUrl = url;
            Control.Loaded += (s, e) =>
            {
                if (_initUrl != null)
                {
                    Navigate(_initUrl, _initAddToHistory);
                    _initUrl = null;
                    _initAddToHistory = false;
                }
            };
        }

        #endregion Browser related event handlers

        #region Internal methods

        /// <summary>
        /// Performs navigation to the url specifed.
        /// </summary>
        /// <param name="url">Url to NavigateTo</param>
        /// <param name="addToHistory">
        /// <b>True</b> if the url should be added to the browsing history; otherwise, <b>false</b>.
        /// </param>
        internal void Navigate(string url, bool addToHistory)
        {
            // The flag must be set before Control.Navigate, because the load-starting handler
            // reads it.
            _isNavigationIssuedByUrlTextBox = true;
            Control.Navigate(url, addToHistory);
        }

        /// <summary>
        /// Navigate to targetUri. TargetUri is the path of file
        /// to load as the current page, relative to the root of
        /// the isolated storage file system.
        /// </summary>
        /// <param name="url">The path of local file to display.</param>
        internal void NavigateLocal(string url)
        {
            Control.NavigateLocal(url);
        }

        /// <summary>
        /// Stops the current navigation (if any).
        /// </summary>
        internal void Stop()
        {
            Control.Stop();
        }

        /// <summary>
        /// Refreshes the current page.
        /// </summary>
        internal void Refresh()
        {
            Control.Refresh();
        }

        internal Uri HistoryBack()
        {
            return Control.HistoryBack();
        }

        internal void Show()
        {
            if (Control == null)
            {
                return;
            }
            Control.Visibility = Visibility.Visible;
        }

        internal void Hide()
        {
            if (Control == null)
            {
                return;
            }
            Control.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The controller disposes the control without collecting, takes the tab out of its lists,
        /// picks a new active tab if needed and then collects, by default.
        /// </summary>
        public void CloseTab(bool gc = true)
        {
            BrowserController.Default.RemoveTab(this,gc);
        }

        #endregion Internal methods

        /// <summary>
        /// Saves the history entry again on every title change, so the stored name follows the page
        /// title.
        /// </summary>
        void CurrentBrowserHandleTitleChanged(object sender, EventArgs args)
        {
            if (!MainPageViewModel.GetIsInPrivateMode())
            {
                RelatedTabEntry.Name = PageTitle;
                if (_currentHistoryEntry != null)
                {
                    _currentHistoryEntry.Name = PageTitle;
                    SurfCubeSettings.Instance.History_Add(_currentHistoryEntry);
                }
            }
            RaisePropertyChanged("PageTitle");
        }

        /// <summary>
        /// The title and address are read before the control is disposed, so the tab can still show
        /// its name and go back to its page later. The title handler normalises the raw title
        /// through the PageTitle getter while Control is still set; for example, an empty title
        /// becomes "New Tab". The tab is marked disposed even when it had no control. Clearing
        /// _isControlLoaded makes CurrentUri return the cached address. RemoveTab passes false and
        /// runs its own collection afterwards.
        /// </summary>
        internal void DisposeControl(bool gc = true)
        {
            Messenger.Default.Unregister<TabsAreaSizeChangedMessage>(this);
            if (Control != null)
            {
                _pageTitle = Control.PageTitle;
                CurrentBrowserHandleTitleChanged(null, null);
                _currentUri = Control.CurrentUri;
                Control.Loaded -= ControlLoaded;
                Control.PageLoadStarting -= CurrentBrowserPageLoadStarting;
                Control.PageLoadCompleted -= CurrentBrowserPageLoadCompleted;
                Control.PageLoadCancelled -= CurrentBrowserPageLoadCancelled;
                Control.PageLoadStopped -= CurrentBrowserPageLoadStopped;
                Control.PageTitleChanged -= CurrentBrowserHandleTitleChanged;

                Control.DisposeControl();
                Control = null;
            }

            IsControlDisposed = true;
            if (gc) GC.Collect();
            _isControlLoaded = false;
        }

        private void ResurrectControl()
        {
            // Initialize attaches ControlLoaded and registers the resize handler. The desktop mode
            // messages that came while the tab had no control are made up for from the setting.
            Initialize(false, false);
            IsDesktopModeWebEnabled = ApplicationSettingHelper.TryGetValueWithDefault<bool>("desktopModeWebEnabledSettings", false);
            // The new control missed earlier resize messages, so it takes the size
            // BrowserController keeps from TabsAreaSizeChangedMessage.
            _control.Width = BrowserController.TabsAreaWidth;
            _control.Height = BrowserController.TabsAreaHeight;

            // May dispose another tab: when app memory use is at least 30% of total, the tab with
            // the oldest timestamp that is not active and not disposed loses its control.
            BrowserController.Default.OptimizeMemoryUsageForTabs();
        }

        /// <summary>
        /// A rebuilt tab goes back to its cached address. Otherwise it uses the tab entry's target,
        /// which is skipped when empty, as in private mode. Neither navigation is added to history.
        /// </summary>
        private void ControlLoaded(object sender, RoutedEventArgs e)
        {
            _isControlLoaded = true;

            if (_currentUri != null)
            {
                Control.Navigate(_currentUri.OriginalString, false, asUserInvoked: false);
            }
            else if ((RelatedTabEntry != null) && (RelatedTabEntry.Target != ""))
            {
                Control.Navigate(RelatedTabEntry.Target, false, asUserInvoked: false);
            }

            if (_hideControlWhenLoaded)
            {
                Hide();
                _hideControlWhenLoaded = false;
            }
        }
    }
}
