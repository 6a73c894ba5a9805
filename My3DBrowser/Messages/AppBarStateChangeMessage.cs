/*
 * Carries one bool describing the app bar's state.
 */
namespace My3DBrowser.Messages
{
    public class AppBarStateChangeMessage
    {
        public bool AppBarState { get; set; }
    }
}
