/*
 * Message with one boolean, IsEnabled, which is false unless assigned.
 */
namespace My3DBrowser.Messages
{
    public class EdgeGrabEnabledMessage
    {
        public bool IsEnabled { get; set; }
    }
}
