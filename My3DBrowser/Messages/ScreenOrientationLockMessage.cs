/*
 * Message with one boolean, IsOn, which is false unless assigned.
 */
namespace My3DBrowser.Messages
{
    public class ScreenOrientationLockMessage
    {
        public bool IsOn { get; set; }
    }
}
