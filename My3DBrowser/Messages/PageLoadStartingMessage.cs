/*
 * Wraps a NavigatingCancelEventArgs in Arguments, which stays null until set.
 */
using System.Windows.Navigation;

namespace My3DBrowser.Messages
{
    public class PageLoadStartingMessage
    {
        public NavigatingCancelEventArgs Arguments { get; set; }
    }
}
