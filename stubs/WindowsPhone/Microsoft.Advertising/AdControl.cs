// Stand-in for the ad SDK's control (Microsoft.Advertising.Mobile.UI): it serves no ad. Once it is
// live it prints one line and raises ErrorOccurred through the dispatcher, so the app's fallback runs.
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone;

namespace Microsoft.Advertising
{
    public class AdErrorEventArgs : EventArgs
    {
        internal AdErrorEventArgs(Exception error) { Error = error; }
        public Exception Error { get; }
    }
}

namespace Microsoft.Advertising.Mobile.UI
{
    public class AdControl : Control
    {
        public AdControl()
        {
            Loaded += (s, e) =>
            {
                PhoneOutput.Print($"AdControl: no ad served (application {ApplicationId}, unit {AdUnitId})");
                Dispatcher.BeginInvoke(() => ErrorOccurred?.Invoke(this, new AdErrorEventArgs(new InvalidOperationException("No ad available"))));
            };
        }

        public string ApplicationId { get; set; }
        public string AdUnitId { get; set; }
        public bool IsEngaged { get; private set; }

        public event EventHandler AdRefreshed;
        public event EventHandler<AdErrorEventArgs> ErrorOccurred;
        public event EventHandler IsEngagedChanged;
    }
}
