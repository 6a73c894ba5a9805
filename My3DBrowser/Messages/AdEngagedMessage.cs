/*
 * Message whose single flag, IsFallbackAction, stays false until a sender sets it.
 */
namespace My3DBrowser.Messages
{
    public class AdEngagedMessage
    {
        public bool IsFallbackAction { get; set; }
    }
}
