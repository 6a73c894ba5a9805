using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Phone.Controls;
using My3DBrowser.Controls;
using My3DBrowser.ViewModels;
using SuperBrowser.Data;
using SuperBrowser.Data.Entities;
using My3DBrowser.Messages;

namespace My3DBrowser.Core
{
    /// <summary>
    /// Singleton that owns the open tabs, which tab is active, and how memory is reclaimed from
    /// idle tabs. The only instance is created by the static field initializer, and it always
    /// starts with one foreground tab.
    /// </summary>
    public class BrowserController
    {
        private ObservableCollection<TabItem> tabs = new ObservableCollection<TabItem>();
        private TabItem activeTab;
        private bool openInBackgroundTabs;
        //Shared by tabitems
        internal static double TabsAreaWidth;

        internal static double TabsAreaHeight;

        public ObservableCollection<TabItem> Tabs
        {
            get { return tabs; }
            set { tabs = value; }
        }

        public TabItem ActiveTab
        {
            get
            {
                // Throws instead of returning null, so callers of Navigate, Stop and the other
                // members never see a null active tab.
                CheckTabRegistration();
                return activeTab;
            }
            set { SetActiveTab(value); }
        }

        

        public bool OpenInBackgroundTabs
        {
            get { return openInBackgroundTabs; }
            set
            {
                // Returns early on an unchanged value, so the Navigating handler is never attached
                // twice to the same control.
                if (openInBackgroundTabs == value)
                {
                    return;
                }

                openInBackgroundTabs = value;
                SetupTabsToRunInBackground();
            }
        }

        private void RedirectNavigationToBackgroundTab(object sender, NavigatingEventArgs e)
        {
            // Cancels the navigation in the current tab and replays the URI in a new background
            // tab, so the page the user is viewing stays where it is; the load the current tab
            // has begun to show ends there.
            e.Cancel = true;
            var newTab = Default.AddBackgroundTab();
            newTab.NavigateOnceLoaded(e.Uri.OriginalString,true);
            Default.ActiveTab.Stop();
        }

        /// <summary>
        /// True only while the constructor runs. SetActiveTab reads it so the first tab does not
        /// overwrite a saved LastActiveTab.
        /// </summary>
        private bool _isDuringCTOR = true;

        private BrowserController()
        {
            // The first call to SetActiveTab takes the branch for a null activeTab. That branch
            // only assigns the tab and sends the message, so Show/Hide and the handler wiring are
            // skipped.
            AddTab();
            Messenger.Default.Register<TabsAreaSizeChangedMessage>(this, (m) =>
            {
                TabsAreaHeight = m.NewHeight;
                TabsAreaWidth = m.NewWidth;
            });
            _isDuringCTOR = false;
        }

        public TabItem AddTab()
        {
            FlurryHelper.BehaviorEvent(BehavioralEventTypes.TabOpened);
            var newTab = new TabItem();
            newTab.Control.Width = TabsAreaWidth;
            newTab.Control.Height = TabsAreaHeight;
            tabs.Add(newTab);
            // The tab is added to the collection before it is activated, because SetActiveTab
            // shows and hides tabs by walking the collection.
            ActiveTab = newTab;
            SurfCubeSettings.Instance.LastOpenTabs.Add(newTab.RelatedTabEntry);
            // Runs after the new tab becomes active, so the active-tab check in
            // OptimizeMemoryUsageForTabs protects the new tab from being freed.
            OptimizeMemoryUsageForTabs();
            return newTab;
        }

        public TabItem AddBackgroundTab()
        {
            FlurryHelper.BehaviorEvent(BehavioralEventTypes.TabOpened);
            var newTab = new TabItem(openInBackgroundTab: true);
            tabs.Add(newTab);
            SurfCubeSettings.Instance.LastOpenTabs.Add(newTab.RelatedTabEntry);
            OptimizeMemoryUsageForTabs();
            return newTab;
        }

        internal void OptimizeMemoryUsageForTabs()
        {
            var totalMemory = MemoryDiagnosticsHelper.GetTotalMemory();
            var appMemoryUsage = MemoryDiagnosticsHelper.GetMemoryUsageByApplication();

            // When the application uses 30% or more of total memory, the control of one tab is
            // freed per call. For example, with 400 MB total the threshold is 120 MB.
            if (appMemoryUsage >= totalMemory*0.30)
            {
                // Oldest TimeStamp first. IsSelectedTab sets the stamp, so this order approximates
                // least recently selected.
                var orderedtabs = tabs.OrderBy(tab => tab.TimeStamp);

                foreach (var tab in orderedtabs)
                {
                    if (!tab.IsControlDisposed)
                    {
                        if (ActiveTab != tab)
                        {
                            tab.DisposeControl();
                            // Frees at most one control per call. Tabs that are already disposed
                            // and the active tab are skipped.
                            break;
                        }
                    }
                }
            }
        }

        private void SetActiveTab(TabItem newValue)
        {
            if (newValue == null)
            {
                return;
            }

            // The first assignment skips Show/Hide, IsSelectedTab and the settings update.
            if (activeTab == null)
            {
                activeTab = newValue;
                Messenger.Default.Send(new ActiveTabChangedMessage { RelatedTab = activeTab });
                return;
            }

            foreach (var tab in tabs)
            {
                if (newValue.TabID == tab.TabID)
                {
                    tab.Show();
                }
                else
                {
                    tab.Hide();
                }
            }

            activeTab = newValue;
            // Setting IsSelectedTab restores a disposed control, so Control is non-null on the
            // following lines. The previous tab's IsSelectedTab is not cleared here.
            activeTab.IsSelectedTab = true;

            // While the constructor runs, a LastActiveTab that was already saved is kept.
            if (!_isDuringCTOR || SurfCubeSettings.Instance.LastActiveTab == null)
            {
                SurfCubeSettings.Instance.LastActiveTab = newValue.RelatedTabEntry;
            }

            activeTab.Control.Width = TabsAreaWidth;
            activeTab.Control.Height = TabsAreaHeight;
            // Called on every tab switch so the Navigating redirect is attached to the new active
            // control. A control that was active earlier keeps any handler already attached to it.
            SetupTabsToRunInBackground();
            Messenger.Default.Send(new ActiveTabChangedMessage { RelatedTab = activeTab });
        }

        private void SetupTabsToRunInBackground()
        {
            if (openInBackgroundTabs)
            {
                // Goes through Default rather than this. The constructor runs while Default is
                // still being assigned, but the constructor never reaches this line, because its
                // first SetActiveTab call returns early.
                BrowserController.Default.ActiveTab.Control.BrowserControl.Navigating -= RedirectNavigationToBackgroundTab;
                BrowserController.Default.ActiveTab.Control.BrowserControl.Navigating += RedirectNavigationToBackgroundTab;
            }
            else
            {
                BrowserController.Default.ActiveTab.Control.BrowserControl.Navigating -= RedirectNavigationToBackgroundTab;
            }
        }

        private static BrowserController _default = new BrowserController();

        /// <summary>
        /// Gets a default instance of the BrowserController.
        /// </summary>
        public static BrowserController Default
        {
            get
            {
                return _default;
            }
        }

        /// <summary>
        /// Gets a whether the singleton was initialized.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                return _default != null;
            }
        }

        /// <summary>
        /// Simulates typing an url in the browser and navigating on ok click.
        /// The operation is preformed on the currently selected tab.
        /// </summary>
        /// <param name="url">Url to NavigateTo</param>
        /// <param name="addToHistory">
        /// <b>True</b> if the url should be added to the browsing history; otherwise, <b>false</b>.
        /// </param>
        public void Navigate(string url, bool addToHistory)
        {
            ActiveTab.Navigate(url, addToHistory);
        }

        /// <summary>
        /// Navigate to targetUri. TargetUri is the path of file
        /// to load as the current page, relative to the root of
        /// the isolated storage file system.
        /// </summary>
        /// <param name="url">The path of local file to display.</param>
        public void NavigateLocal(string url)
        {
            ActiveTab.NavigateLocal(url);
        }

        /// <summary>
        /// Gets the current page title.
        /// The operation is preformed on the currently selected tab.
        /// </summary>
        public string PageTitle
        {
            get
            {
                return ActiveTab.PageTitle;
            }
        }

        /// <summary>
        /// Stops the current navigation (if any).
        /// The operation is preformed on the currently selected tab.
        /// </summary>
        public void Stop()
        {
            ActiveTab.Stop();
        }

        /// <summary>
        /// Refreshes the current page.
        /// The operation is preformed on the currently selected tab.
        /// </summary>
        public void Refresh()
        {
            ActiveTab.Refresh();
        }

        /// <summary>
        /// Gets a System.Uri object that represents the current address.
        /// The operation is preformed on the currently selected tab.
        /// </summary>
        public Uri CurrentUri
        {
            get
            {
                return ActiveTab.CurrentUri;
            }
        }

        public void SetDesktopMode(bool isDesktopModeWebEnabled)
        {
            foreach (var tab in Tabs)
            {
                tab.IsDesktopModeWebEnabled = isDesktopModeWebEnabled;
            }
        }

        public void OpenInNewTab(string uri,bool addToHistory)
        {
            var tab = Default.AddTab();
            tab.NavigateOnceLoaded(uri,addToHistory);
            Messenger.Default.Send(new TabActionTakenMessage());
        }

        public void OpenInBGTab(string uri, bool addToHistory)
        {
            var tab = Default.AddBackgroundTab();
            tab.NavigateOnceLoaded(uri, addToHistory);
            Messenger.Default.Send(new TabActionTakenMessage());
        }

        private void CheckTabRegistration()
        {
            if (activeTab == null)
            {
                throw new InvalidOperationException("You have to register a SuperBrowserClient type first. User RegisterBrowser method");
            }
        }

        public void RemoveTab(TabItem tabItem, bool gc = true)
        {
            var tabIndex = -1;
            var removeSuccess = false;

            // A tab that is not in the collection is still removed from LastOpenTabs. It never
            // causes a new tab to be selected.
            if (tabs.Contains(tabItem))
            {
                tabIndex = tabs.IndexOf(tabItem);
                // Passes false so that GC.Collect runs at most once, at the end of this method.
                tabItem.DisposeControl(false);
                tabs.Remove(tabItem);
                removeSuccess = true;
            }

            if (SurfCubeSettings.Instance.LastOpenTabs.Contains(tabItem.RelatedTabEntry))
            {
                SurfCubeSettings.Instance.LastOpenTabs.Remove(tabItem.RelatedTabEntry);
            }

            if (tabItem.IsSelectedTab && tabs.Count > 0)
            {
                // select tab index lower by one but no lower than 0
                if(removeSuccess)SetActiveTab(tabs[Math.Max(0, tabIndex - 1)]);
            }

            if (gc)GC.Collect();
        }

        public void RemoveAllTabs()
        {
            // Tabs whose controls were already freed are removed first, without calling
            // DisposeControl a second time.
            var closedTabs = new List<TabItem>();
            foreach (var tabItem in Tabs)
            {
                if (tabItem.IsControlDisposed)
                {
                    closedTabs.Add(tabItem);
                }
            }
            
            foreach (var closedTab in closedTabs)
            {
                if (SurfCubeSettings.Instance.LastOpenTabs.Contains(closedTab.RelatedTabEntry))
                {
                    SurfCubeSettings.Instance.LastOpenTabs.Remove(closedTab.RelatedTabEntry);
                }
                Tabs.Remove(closedTab);
            }

            while (Tabs.Count > 0)
            {
                // Saves the title and URI and detaches handlers before the tab leaves the
                // collection. Passing false defers GC to a single collection after the loop.
                Tabs[0].DisposeControl(false);

                if (SurfCubeSettings.Instance.LastOpenTabs.Contains(Tabs[0].RelatedTabEntry))
                {
                    SurfCubeSettings.Instance.LastOpenTabs.Remove(Tabs[0].RelatedTabEntry);
                }

                Tabs.Remove(Tabs[0]);
            }
            
            GC.Collect();
        }

        public void ReloadIncompleteTabs()
        {
            foreach (var tabItem in Tabs)
            {
                // Skips tabs that were freed to save memory, because they reload when they are
                // selected again.
                if(!tabItem.IsPageLoadCompleted && !tabItem.IsControlDisposed && tabItem.LastNavigatedUri!=null)
                {
                    tabItem.Navigate(tabItem.LastNavigatedUri.OriginalString, false);
                }
            }
        }
    }
}
