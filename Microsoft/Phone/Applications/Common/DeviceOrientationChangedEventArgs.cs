using System;

namespace Microsoft.Phone.Applications.Common
{
    /// <summary>
    /// Holds the orientation before and after a change, so handlers can compare the two.
    /// </summary>
    public class DeviceOrientationChangedEventArgs : EventArgs
    {
        /// <summary>
        ///   Gets or sets the previous device orientation
        /// </summary>
        /// <value>The device orientation.</value>
        public DeviceOrientation PreviousOrientation { get; set; }

        /// <summary>
        ///   Gets or sets the current device orientation
        /// </summary>
        /// <value>The device orientation.</value>
        public DeviceOrientation CurrentOrientation { get; set; }
    }
}
