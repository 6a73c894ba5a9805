// Stand-in for Windows Phone's application frame (Microsoft.Phone.Controls): page navigation with a back stack, and the page orientation the device and the page allow.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using WindowsPhone.Xaml;

namespace Microsoft.Phone.Controls
{
    public enum PageOrientation
    {
        None = 0, Portrait = 1, Landscape = 2, PortraitUp = 5, PortraitDown = 9, LandscapeLeft = 18, LandscapeRight = 34,
    }

    public enum SupportedPageOrientation { Portrait = 1, Landscape = 2, PortraitOrLandscape = 3 }

    public class OrientationChangedEventArgs : EventArgs
    {
        public OrientationChangedEventArgs(PageOrientation orientation) { Orientation = orientation; }
        public PageOrientation Orientation { get; }
    }

    /// <summary>
    /// Navigate("/Page.xaml?query") is queued, as on the phone: the page class is the x:Class of
    /// the app's XAML at that path; then OnNavigatingFrom (cancellable) and Navigating,
    /// OnNavigatedFrom of the page left (it stays on the back stack), the new page as Content,
    /// Navigated, and its OnNavigatedTo. A page that can't be made raises NavigationFailed (thrown
    /// on unless Handled). GoBack shows the previous page again, the same instance.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        readonly List<(Uri Uri, PhoneApplicationPage Page)> backStack = new List<(Uri, PhoneApplicationPage)>();
        PageOrientation orientation = PageOrientation.PortraitUp;

        public PhoneApplicationFrame() { Created = this; }

        /// <summary>The newest frame: the one the phone navigates to the start page.</summary>
        internal static PhoneApplicationFrame Created { get; private set; }

        /// <summary>How the device is held (the host's orient command).</summary>
        internal static PageOrientation DeviceOrientation { get; set; } = PageOrientation.PortraitUp;

        /// <summary>The device's orientation where the page supports it, else the page's own.</summary>
        public PageOrientation Orientation => orientation;

        public Uri Source { get; private set; }
        public Uri CurrentSource { get; private set; }
        public bool CanGoBack => backStack.Count > 0;

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event NavigatedEventHandler Navigated;
        public event NavigatingCancelEventHandler Navigating;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Source = source;
            Dispatcher.BeginInvoke(() => Go(source, NavigationMode.New, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("There is no page to go back to.");
            var entry = backStack[backStack.Count - 1];
            Source = entry.Uri;
            Dispatcher.BeginInvoke(() => Go(entry.Uri, NavigationMode.Back, entry.Page));
        }

        void Go(Uri uri, NavigationMode mode, PhoneApplicationPage page)
        {
            var old = Content as PhoneApplicationPage;
            var leaving = new NavigatingCancelEventArgs(uri, mode);
            old?.CallOnNavigatingFrom(leaving);
            if (!leaving.Cancel) Navigating?.Invoke(this, leaving);
            if (leaving.Cancel) return;
            if (page == null)
            {
                try
                {
                    var type = XamlLoader.ComponentClass(uri, (Application.Current ?? (object)this).GetType().Assembly);
                    page = (PhoneApplicationPage)Activator.CreateInstance(type);
                }
                catch (Exception e)
                {
                    e = (e as TargetInvocationException)?.InnerException ?? e;
                    var failed = new NavigationFailedEventArgs(uri, e);
                    NavigationFailed?.Invoke(this, failed);
                    if (!failed.Handled) ExceptionDispatchInfo.Capture(e).Throw();
                    return;
                }
            }
            if (mode == NavigationMode.Back) backStack.RemoveAt(backStack.Count - 1);
            else if (old != null) backStack.Add((CurrentSource, old));
            var args = new NavigationEventArgs(page, uri);
            old?.CallOnNavigatedFrom(args);
            page.Attach(this, uri);
            Content = page;
            CurrentSource = uri;
            if (page.ReadLocalValue(Shell.SystemTray.IsVisibleProperty) is bool trayVisible) Shell.SystemTray.IsVisible = trayVisible;
            ApplyOrientation();
            Navigated?.Invoke(this, args);
            page.CallOnNavigatedTo(args);
        }

        /// <summary>The app goes to the background: the page is left for "app://external/".</summary>
        internal void Deactivate()
        {
            if (!(Content is PhoneApplicationPage page)) return;
            var external = new Uri("app://external/");
            page.CallOnNavigatingFrom(new NavigatingCancelEventArgs(external, NavigationMode.New));
            page.CallOnNavigatedFrom(new NavigationEventArgs(null, external));
        }

        /// <summary>The app comes back: the page is navigated to again.</summary>
        internal void Activate()
        {
            if (Content is PhoneApplicationPage page) page.CallOnNavigatedTo(new NavigationEventArgs(page, CurrentSource));
        }

        /// <summary>Sets the orientation from the device's, as far as the page supports it;
        /// raises OrientationChanged on the frame and on the page when it changes.</summary>
        internal void ApplyOrientation()
        {
            var page = Content as PhoneApplicationPage;
            var supported = (int)(page?.SupportedOrientations ?? SupportedPageOrientation.PortraitOrLandscape);
            var target = DeviceOrientation;
            if ((supported & (int)target & 3) == 0)
                target = (supported & 1) != 0 ? PageOrientation.PortraitUp : PageOrientation.LandscapeLeft;
            if (orientation != target)
            {
                orientation = target;
                OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(target));
            }
            page?.SetOrientation(target);
        }
    }
}
