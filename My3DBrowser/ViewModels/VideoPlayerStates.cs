/*
 * The player view's states, one enum per separate aspect: playback, seeking, orientation, how much
 * of the controls show, the click request, and trial versus full version. Renaming a value needs
 * its visual state renamed too.
 */
namespace My3DBrowser.ViewModels
{
    // The names are the visual states of VideoPlayer.xaml: <group>_<value>.

    public enum VideoPlayerState
    {
        Working,
        Hidden,
        Playing,
        Buffering
    }

    public enum VideoPlayerSeekingState
    {
        Default,
        Seeking
    }

    public enum VideoPlayerOrientationStates
    {
        Portrait,
        Landscape
    }

    public enum VideoPlayerControlStates
    {
        Hidden,
        TitleOnly,
        Visible
    }

    public enum ClickRequestStates
    {
        Visible,
        Hidden
    }

    public enum TrialState
    {
        Trial,
        Full
    }
}
