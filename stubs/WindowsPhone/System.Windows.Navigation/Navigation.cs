// Stand-in for Silverlight for Windows Phone: navigation event arguments (System.Windows.Navigation).
namespace System.Windows.Navigation
{
    public enum NavigationMode { New, Back, Forward, Refresh }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri) { Content = content; Uri = uri; }
        public object Content { get; }
        public Uri Uri { get; }
    }

    /// <summary>
    /// Derives from EventArgs here, while Silverlight's derives from CancelEventArgs.
    /// </summary>
    public class NavigatingCancelEventArgs : EventArgs
    {
        public NavigatingCancelEventArgs(Uri uri, NavigationMode mode) { Uri = uri; NavigationMode = mode; }
        public Uri Uri { get; }
        public NavigationMode NavigationMode { get; }
        public bool Cancel { get; set; }
    }
}
