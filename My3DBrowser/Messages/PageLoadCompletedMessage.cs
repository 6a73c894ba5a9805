/*
 * Wraps a page load's NavigationEventArgs in Arguments, null until set.
 */
using System.Windows.Navigation;

namespace My3DBrowser.Messages
{
    public class PageLoadCompletedMessage
    {
        public NavigationEventArgs Arguments { get; set; }
    }
}
