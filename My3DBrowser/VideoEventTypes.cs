/*
 * Video playback events; only VideoRequested is timed, and VideoEventEnd closes it.
 */
namespace My3DBrowser
{
    public enum VideoEventTypes
    {
        VideoRequested,
        VideoStarted,
        VideoFinished,
        VideoTypeSelected,
        VideoAborted,
        VideoSuspended
    }
}
