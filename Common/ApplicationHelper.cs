using System;

namespace Common
{
    /// <summary>
    /// Static events let app lifecycle code notify any subscriber without holding a reference to
    /// it.
    /// </summary>
    public class ApplicationHelper
    {

        /// <summary>
        /// Called when the application is activated (moved to foreground)
        /// </summary>
        public static event EventHandler<ApplicationActivatedEventArgs> ApplicationActivated;

        /// <summary>
        /// Sender is always null because the events are static; handlers must rely on the event
        /// args alone.
        /// </summary>
        public static void RaiseApplicationActivated(bool isLaunching)
        {
            // With no subscribers the event field is null, and invoking it would throw.
            if (null != ApplicationActivated)
            {
                ApplicationActivated.Invoke(null, new ApplicationActivatedEventArgs { IsLaunching = isLaunching });
            }
        }

        /// <summary>
        /// Called when the application is deactivated (sent to background)
        /// </summary>
        public static event EventHandler<ApplicationDeactivatedEventArgs> ApplicationDeactivated;
        /// <summary>
        /// isClosing is true when the app is exiting, false when it is only sent to the background.
        /// </summary>
        public static void RaiseApplicationDeactivated(bool isClosing)
        {
            if (null != ApplicationDeactivated)
            {
                ApplicationDeactivated.Invoke(null, new ApplicationDeactivatedEventArgs { IsClosing = isClosing });
            }
        }
    }

    public class ApplicationActivatedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether the current activation is the first activation (was freshly launched)
        /// </summary>
        public bool IsLaunching { get; set; }
    }

    public class ApplicationDeactivatedEventArgs : EventArgs
    {
        /// <summary>
        /// Indicates whether the current deactivation is the application closing
        /// </summary>
        public bool IsClosing { get; set; }
    }
}
