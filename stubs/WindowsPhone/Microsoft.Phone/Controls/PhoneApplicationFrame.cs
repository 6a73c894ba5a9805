// Stand-in for Windows Phone's application frame (Microsoft.Phone.Controls): its orientation, for the
// behaviours that follow it; navigation belongs to the app model's part of the stand-in.
using System;
using System.Windows.Controls;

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

    public class PhoneApplicationFrame : ContentControl
    {
        PageOrientation orientation = PageOrientation.PortraitUp;

        /// <summary>Set by the host (the phone's orientation); a change raises OrientationChanged.</summary>
        public PageOrientation Orientation
        {
            get => orientation;
            set
            {
                if (orientation == value) return;
                orientation = value;
                OrientationChanged?.Invoke(this, new OrientationChangedEventArgs(value));
            }
        }

        public event EventHandler<OrientationChangedEventArgs> OrientationChanged;
    }
}
