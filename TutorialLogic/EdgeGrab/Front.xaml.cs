/*
 * Code-behind for an overlay that, while its TutorialStep visual state group is in Step1, shows
 * InvalidState during a touch manipulation and returns to ValidState when the manipulation
 * completes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Phone.Controls;

namespace TutorialLogic.EdgeGrab
{
    public partial class Front : UserControl
    {
        public Front()
        {
            InitializeComponent();
        }

        private void LayoutRoot_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            if (TutorialStep.CurrentState == TutorialStep_Step1)
            {
                // Snapping to ValidState without a transition first makes the animated move to
                // InvalidState always start from ValidState.
                VisualStateManager.GoToState(this, ValidState.Name, false);
                VisualStateManager.GoToState(this, InvalidState.Name, true);
            }
        }

        private void LayoutRoot_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            if (TutorialStep.CurrentState == TutorialStep_Step1)
            {
                VisualStateManager.GoToState(this, ValidState.Name, true);
            }
        }
    }
}
