/*
 * Message bundling a target Url string with three flags, AddToHistory, NewTab and IsNewTabBG, all
 * false by default.
 */
namespace My3DBrowser.Messages
{
    public class NavigationRequestedByUserMessage
    {
        public string Url { get; set; }

        public bool AddToHistory { get; set; }

        public bool NewTab { get; set; }

        public bool IsNewTabBG { get; set; }
    }
}
