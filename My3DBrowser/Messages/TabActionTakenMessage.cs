namespace My3DBrowser.Messages
{
    /// <summary>
    /// Tells that the user did something in a tab, so Back no longer leaves the app at once.
    /// </summary>
    public class TabActionTakenMessage
    {
    }
}
