// The host's handle on the phone (no platform API): run the UI thread, raise input events, and do what the phone's system does to the app (lifetime, Back key, orientation, touch gestures, accelerometer).
using System;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace WindowsPhone
{
    /// <summary>
    /// The calling thread becomes the UI thread: what Dispatcher.BeginInvoke queued (in order),
    /// DispatcherTimer ticks, storyboards and Loaded run only while Run or RunUntil runs. The other
    /// members are called on that thread too.
    /// </summary>
    public static partial class Host
    {
        /// <summary>Runs the UI thread until <paramref name="span"/> of real time has passed.</summary>
        public static void Run(TimeSpan span) => Dispatcher.Main.Pump(span, null);

        /// <summary>Runs the UI thread until <paramref name="condition"/> holds (checked between
        /// rounds of work) or <paramref name="timeout"/> has passed; returns whether it holds.</summary>
        public static bool RunUntil(Func<bool> condition, TimeSpan timeout) => Dispatcher.Main.Pump(timeout, condition);

        /// <summary>
        /// Raises an event of the element by name, as the touch screen would ("Click", "Tap",
        /// "ManipulationStarted", "MouseEnter", ...), at once on the calling (UI) thread; arguments
        /// with a Handled flag bubble to the ancestors until one sets it.
        /// </summary>
        public static void Raise(UIElement element, string eventName, EventArgs args) => UIElement.RaiseEvent(element, eventName, args);

        /// <summary>The answer the user gives to the next MessageBox (without one it is OK).</summary>
        public static void AnswerNextMessageBox(MessageBoxResult answer) => MessageBox.Answers.Enqueue(answer);

        // ---- The app's lifetime, as the phone drives it (after the host created the Application) ----

        /// <summary>A start from the Start screen or a tile: Launching, then the app's frame is
        /// navigated to <paramref name="startPage"/> (queued; pump to see it).</summary>
        public static void Launch(string startPage = "/MainPage.xaml")
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                store.CreateDirectory("Shared/ShellContent"); // the folder every app's store has for its tiles' images
            PhoneApplicationService.Current?.RaiseLaunching();
            PhoneApplicationFrame.Created.Navigate(new Uri(startPage, UriKind.Relative));
        }

        /// <summary>The app goes to the background (Start key): the page is navigated from,
        /// Deactivated is raised and the application settings are saved.</summary>
        public static void Deactivate()
        {
            PhoneApplicationFrame.Created?.Deactivate();
            PhoneApplicationService.Current?.RaiseDeactivated();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>The app comes back: Activated (IsApplicationInstancePreserved as given; the
        /// process is the same either way), then the page is navigated to again.</summary>
        public static void Activate(bool preserved)
        {
            PhoneApplicationService.Current?.RaiseActivated(preserved);
            PhoneApplicationFrame.Created?.Activate();
        }

        /// <summary>The app comes back in a new process after the phone ended its process in the
        /// background (tombstoned): Activated (instance not preserved), then the frame is navigated
        /// to the page it showed (queued; pump to see it).</summary>
        public static void Reactivate(string page)
        {
            PhoneApplicationService.Current?.RaiseActivated(false);
            PhoneApplicationFrame.Created.Navigate(new Uri(page, UriKind.Relative));
        }

        /// <summary>The app ends: Closing is raised and the application settings are saved.</summary>
        public static void Close()
        {
            PhoneApplicationService.Current?.RaiseClosing();
            IsolatedStorageSettings.ApplicationSettings.Save();
        }

        /// <summary>The hardware Back key: an open context menu closes; else the page's BackKeyPress; unless cancelled, the frame
        /// goes back, or with no page to go back to the app closes. False when it closed.</summary>
        public static bool Back()
        {
            if (Microsoft.Phone.Controls.ContextMenu.Current is Microsoft.Phone.Controls.ContextMenu menu)
            {
                menu.IsOpen = false;
                return true;
            }
            var frame = PhoneApplicationFrame.Created;
            var args = new CancelEventArgs();
            (frame?.Content as PhoneApplicationPage)?.CallOnBackKeyPress(args);
            if (args.Cancel) return true;
            if (frame != null && frame.CanGoBack)
            {
                frame.GoBack();
                return true;
            }
            Close();
            return false;
        }

        /// <summary>The device is turned (PortraitUp, LandscapeLeft, ...): the page turns with it as
        /// far as its SupportedOrientations allow.</summary>
        public static void Orient(PageOrientation orientation)
        {
            PhoneApplicationFrame.DeviceOrientation = orientation;
            PhoneApplicationFrame.Created?.ApplyOrientation();
        }

        /// <summary>The phone is held so: the accelerometer's reading in g (x to the right, y up
        /// the screen, z out of it; lying face up is 0, 0, -1), reported at once and from then on.</summary>
        public static void Tilt(double x, double y, double z) => Microsoft.Devices.Sensors.Accelerometer.Tilt(x, y, z);

        /// <summary>The phone's network on or off (airplane mode): NetworkInterface.GetIsNetworkAvailable,
        /// the network type and web requests follow.</summary>
        public static void Network(bool on) => System.Net.NetworkInformation.NetworkInterface.Turn(on);
    }
}
