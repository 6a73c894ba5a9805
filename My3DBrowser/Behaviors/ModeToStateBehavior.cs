/*
 * Puts the attached UserControl into one of two visual states once the application's root frame
 * exists. It uses AdwareModeStateName when FeedbackHelper.IsFeedbackEnabled is true, and
 * NormalModeStateName otherwise.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;
using Microsoft.Phone.Controls;

namespace My3DBrowser.Behaviors
{
    public class ModeToStateBehavior : Behavior<UserControl>
    {
        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string AdwareModeStateName { get; set; }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string NormalModeStateName { get; set; }

        protected override void OnAttached()
        {
            base.OnAttached();
            InitWhenReady();
        }

        void InitWhenReady()
        {
            Dispatcher.BeginInvoke(() =>
            {
                // Until the root visual is a PhoneApplicationFrame, the state change is held back.
                var rootFrame = Application.Current.RootVisual as PhoneApplicationFrame;
                if (rootFrame != null)
                {
                    VisualStateManager.GoToState(AssociatedObject,
                        FeedbackHelper.IsFeedbackEnabled ? AdwareModeStateName : NormalModeStateName, true);
                }
                else
                {
                    // This queues another attempt on the dispatcher instead of looping, so the UI
                    // thread can keep working between checks. There is no retry limit.
                    InitWhenReady();
                }
            });
        }
    }
}
