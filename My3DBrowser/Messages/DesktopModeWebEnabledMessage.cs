namespace My3DBrowser.Messages
{
    /// <summary>
    /// Carries the new state of the desktop mode setting to the tabs.
    /// </summary>
    public class DesktopModeWebEnabledMessage
    {
        public bool IsEnabled { get; set; }
    }
}
