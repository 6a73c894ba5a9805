// Stand-in for Silverlight's System.Windows.Navigation failure data and the WebBrowser's handlers: NavigationFailedEventArgs, LoadCompletedEventHandler, NavigationFailedEventHandler.
namespace System.Windows.Navigation
{
    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; private set; }
        public Exception Exception { get; private set; }
        public bool Handled { get; set; }
    }

    public delegate void LoadCompletedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);
}
