using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using GalaSoft.MvvmLight.Threading;
using Common;
using My3DBrowser.ViewModels;
using SuperBrowser.Data;

namespace My3DBrowser
{
    public partial class App : Application
    {
        /// <summary>
        /// Provides easy access to the root frame of the Phone Application.
        /// </summary>
        /// <returns>The root frame of the Phone Application.</returns>
        public PhoneApplicationFrame RootFrame { get; private set; }

        private bool phoneApplicationInitialized = false;


        /// <summary>
        /// Constructor for the Application object.
        /// </summary>
        public App()
        {
            // Adds a timing line to the startup log, measured from AppStart.
            AppDiag += "-------- App Starting: " + (DateTime.Now - AppStart).TotalMilliseconds.ToString() + "\n";
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {

            FlurryHelper.StartSession();
            FlurryHelper.AppStartBegin();

            // The data is loaded only once per process, whether it was launched or activated.
            if (_newInstance)
            {
                MainPageViewModel.SetTrialWantsToKeepTrying(false);
                AppDiag += "-------- Beginning LoadData: " + (DateTime.Now - AppStart).TotalMilliseconds.ToString() + "\n";
                SurfCubeSettings.Instance.LoadData(false);
                AppDiag += "-------- LoadData Done: " + (DateTime.Now - AppStart).TotalMilliseconds.ToString() + "\n";

                _newInstance = false;
            }

            ApplicationHelper.RaiseApplicationActivated(true);
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            // Runs on resume only; a fresh launch goes through Application_Launching.
            FlurryHelper.StartSession(SurfCubeSettings.Instance.FavoritesEntries.Count);

            IsApplicationInstancePreserved = e.IsApplicationInstancePreserved;

            // Tabs are reloaded before the settings are loaded again.
            My3DBrowser.Core.BrowserController.Default.ReloadIncompleteTabs();

            if (_newInstance)
            {
                // True means the data is loaded for a resumed instance, false for a fresh launch.
                SurfCubeSettings.Instance.LoadData(true);
                _newInstance = false;
            }

            ApplicationHelper.RaiseApplicationActivated(false);
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            // True marks a save for deactivation, false a save at closing; the private mode flag
            // goes along in both.
            SurfCubeSettings.Instance.SaveData(true, MainPageViewModel.Instance.IsInPrivateMode);
            FlurryHelper.EndSession(SurfCubeSettings.Instance.FavoritesEntries.Count);
            ApplicationHelper.RaiseApplicationDeactivated(false);
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            SurfCubeSettings.Instance.SaveData(false, MainPageViewModel.Instance.IsInPrivateMode);
            FlurryHelper.EndSession(SurfCubeSettings.Instance.FavoritesEntries.Count);
            ApplicationHelper.RaiseApplicationDeactivated(true);
        }

        // Code to execute if a navigation fails
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // This exception is passed on without being logged or handled.
            if (e.ExceptionObject is ApplicationTerminatedException)
                return;

            FlurryHelper.Error("Unhandled Exception", e.ExceptionObject);

            PhoneApplicationFrame rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
            // The exception is marked handled only when MainPage is showing; otherwise it goes on
            // as unhandled.
            if (rootFrame != null && rootFrame.Content != null && rootFrame.Content is MainPage)
            {
                e.Handled = true;
                ((MainPage)rootFrame.Content).HandleException(e.ExceptionObject);
            }
        }

        #region Phone application initialization

        // Avoid double-initialization
        private bool _newInstance = true;

        /// <summary>
        /// Set when the class is first used; the timing lines are measured from it.
        /// </summary>
        public static DateTime AppStart = DateTime.Now;

        public static string AppDiag = "";


        // Do not add any additional code to this method
        private void InitializePhoneApplication()
        {
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            // Has to be set up on the UI thread before anything dispatches through
            // DispatcherHelper.
            DispatcherHelper.Initialize();
            // Ensure we don't initialize again
            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        /// <summary>
        /// Set on each activation from the event arguments, and left unchanged on a fresh launch.
        /// </summary>
        public bool IsApplicationInstancePreserved { get; set; }

        #endregion
    }

    /// <summary>
    /// Thrown to end the app; the unhandled-exception handler lets it pass without logging it.
    /// </summary>
    public class ApplicationTerminatedException : Exception
    {
    }
}
