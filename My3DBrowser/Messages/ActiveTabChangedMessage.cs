using My3DBrowser.Controls;

namespace My3DBrowser.Messages
{
    /// <summary>
    /// Announces the tab that is now active.
    /// </summary>
    public class ActiveTabChangedMessage
    {
        public TabItem RelatedTab { get; set; }
    }
}
