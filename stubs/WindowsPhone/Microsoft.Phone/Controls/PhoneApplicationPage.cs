// Stand-in for Windows Phone's page (Microsoft.Phone.Controls.PhoneApplicationPage): navigation callbacks, orientation, the hardware Back key.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;

namespace Microsoft.Phone.Controls
{
    /// <summary>
    /// This page derives from UserControl, while the phone's derives from Page, so it has no
    /// NavigationService, ApplicationBar or State.
    /// </summary>
    public class PhoneApplicationPage : UserControl
    {
        /// <summary>What the page allows; the frame turns the page to fit (also when this changes).</summary>
        public static readonly DependencyProperty SupportedOrientationsProperty = DependencyProperty.Register("SupportedOrientations", typeof(SupportedPageOrientation), typeof(PhoneApplicationPage),
            new PropertyMetadata(SupportedPageOrientation.Portrait, (d, e) =>
            {
                var page = (PhoneApplicationPage)d;
                if (page.frame?.Content == page) page.frame.ApplyOrientation();
            }));
        public static readonly DependencyProperty OrientationProperty = DependencyProperty.Register("Orientation", typeof(PageOrientation), typeof(PhoneApplicationPage), new PropertyMetadata(PageOrientation.PortraitUp));

        PhoneApplicationFrame frame;

        public SupportedPageOrientation SupportedOrientations { get => (SupportedPageOrientation)GetValue(SupportedOrientationsProperty); set => SetValue(SupportedOrientationsProperty, value); }
        public PageOrientation Orientation { get => (PageOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public NavigationContext NavigationContext { get; private set; }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
        public event EventHandler<CancelEventArgs> BackKeyPress;

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }
        protected virtual void OnBackKeyPress(CancelEventArgs e) => BackKeyPress?.Invoke(this, e);
        protected virtual void OnOrientationChanged(OrientationChangedEventArgs e) => OrientationChanged?.Invoke(this, e);

        internal void CallOnNavigatedTo(NavigationEventArgs e) => OnNavigatedTo(e);
        internal void CallOnNavigatedFrom(NavigationEventArgs e) => OnNavigatedFrom(e);
        internal void CallOnNavigatingFrom(NavigatingCancelEventArgs e) => OnNavigatingFrom(e);
        internal void CallOnBackKeyPress(CancelEventArgs e) => OnBackKeyPress(e);

        /// <summary>Shown by <paramref name="by"/> for <paramref name="uri"/>: its query, URL-decoded, is the context.</summary>
        internal void Attach(PhoneApplicationFrame by, Uri uri)
        {
            frame = by;
            var query = new Dictionary<string, string>();
            var text = uri.OriginalString;
            var at = text.IndexOf('?');
            if (at >= 0)
                foreach (var pair in text.Substring(at + 1).Split('&', StringSplitOptions.RemoveEmptyEntries))
                {
                    var eq = pair.IndexOf('=');
                    query[WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq))] = eq < 0 ? "" : WebUtility.UrlDecode(pair.Substring(eq + 1));
                }
            NavigationContext = new NavigationContext(query);
        }

        internal void SetOrientation(PageOrientation orientation)
        {
            if (Orientation == orientation) return;
            Orientation = orientation;
            OnOrientationChanged(new OrientationChangedEventArgs(orientation));
        }
    }
}
