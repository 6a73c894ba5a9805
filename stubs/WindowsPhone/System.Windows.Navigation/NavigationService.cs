// Stand-in for Silverlight's navigation context and handlers (System.Windows.Navigation), as the phone's pages see them.
using System.Collections.Generic;

namespace System.Windows.Navigation
{
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
    public delegate void NavigatingCancelEventHandler(object sender, NavigatingCancelEventArgs e);

    /// <summary>The query of the page's Uri, its values URL-decoded.</summary>
    public sealed class NavigationContext
    {
        internal NavigationContext(IDictionary<string, string> queryString) { QueryString = queryString; }
        public IDictionary<string, string> QueryString { get; }
    }
}
