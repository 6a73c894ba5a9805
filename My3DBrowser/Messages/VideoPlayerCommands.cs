namespace My3DBrowser.Messages
{
    /// <summary>
    /// WaitForAd pauses the player until an ad was engaged.
    /// </summary>
    public enum VideoPlayerCommands
    {
        Start,
        Pause,
        Stop,
        WaitForAd
    }
}
