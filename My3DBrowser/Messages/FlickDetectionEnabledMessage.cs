/*
 * Carries one bool, IsEnabled, for flick detection.
 */
namespace My3DBrowser.Messages
{
    public class FlickDetectionEnabledMessage
    {
        public bool IsEnabled { get; set; }
    }
}
