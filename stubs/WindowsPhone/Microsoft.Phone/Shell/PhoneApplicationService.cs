// Stand-in for Microsoft.Phone.Shell's PhoneApplicationService: the app's lifetime events (raised by the phone through WindowsPhone.Host), start-up mode and idle detection.
using System;
using System.Windows;

namespace Microsoft.Phone.Shell
{
    public enum StartupMode { Launch, Activate }

    public enum IdleDetectionMode { Enabled, Disabled }

    public sealed class LaunchingEventArgs : EventArgs { }

    public sealed class ActivatedEventArgs : EventArgs
    {
        internal ActivatedEventArgs(bool isApplicationInstancePreserved) { IsApplicationInstancePreserved = isApplicationInstancePreserved; }
        public bool IsApplicationInstancePreserved { get; }
    }

    public sealed class DeactivatedEventArgs : EventArgs { }

    public sealed class ClosingEventArgs : EventArgs { }

    /// <summary>Declared in App.xaml's ApplicationLifetimeObjects; the newest one is Current.</summary>
    public class PhoneApplicationService : IApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; private set; }

        public StartupMode StartupMode { get; internal set; }
        IdleDetectionMode idleDetectionMode;

        /// <summary>Disabled keeps the app running under the lock screen; a change prints one line.</summary>
        public IdleDetectionMode ApplicationIdleDetectionMode
        {
            get => idleDetectionMode;
            set
            {
                if (idleDetectionMode == value) return;
                idleDetectionMode = value;
                PhoneOutput.Print("PhoneApplicationService: idle detection " + value.ToString().ToLowerInvariant());
            }
        }

        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        void IApplicationService.StartService(ApplicationServiceContext context) { }
        void IApplicationService.StopService() { }

        internal void RaiseLaunching()
        {
            StartupMode = StartupMode.Launch;
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        internal void RaiseActivated(bool preserved)
        {
            StartupMode = StartupMode.Activate;
            Activated?.Invoke(this, new ActivatedEventArgs(preserved));
        }

        internal void RaiseDeactivated() => Deactivated?.Invoke(this, new DeactivatedEventArgs());
        internal void RaiseClosing() => Closing?.Invoke(this, new ClosingEventArgs());
    }

    /// <summary>The phone's status bar at the top of the screen; a change prints one line.</summary>
    public static class SystemTray
    {
        public static readonly DependencyProperty IsVisibleProperty = DependencyProperty.RegisterAttached("IsVisible", typeof(bool), typeof(SystemTray), new PropertyMetadata(true));

        static bool isVisible = true;

        public static bool IsVisible
        {
            get => isVisible;
            set
            {
                if (isVisible == value) return;
                isVisible = value;
                PhoneOutput.Print("SystemTray: " + (value ? "shown" : "hidden"));
            }
        }

        /// <summary>On a page (XAML shell:SystemTray.IsVisible): the tray while that page shows.</summary>
        public static bool GetIsVisible(DependencyObject element) => (bool)element.GetValue(IsVisibleProperty);
        public static void SetIsVisible(DependencyObject element, bool isVisible) => element.SetValue(IsVisibleProperty, isVisible);
    }
}
