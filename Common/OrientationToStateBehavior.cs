/*
 * Drives a UserControl's visual states from the phone frame's orientation. Attaching and every
 * Loaded event schedule InitWhenReady, which waits until the application's root visual is a
 * PhoneApplicationFrame, subscribes to its OrientationChanged event and applies the state for the
 * frame's current orientation. Unloaded and detaching remove that subscription. The four
 * state-name properties map each specific orientation to the name of a visual state on the
 * control.
 */
using System;
using Microsoft.Phone.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interactivity;

namespace Common
{
    public class OrientationToStateBehavior : Behavior<UserControl>
    {
        public OrientationToStateBehavior()
        {
            IsEnabled = true;
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            // The frame's handler is taken off while the control is out of the live tree (its
            // page navigated from) and put back when it is loaded again.
            AssociatedObject.Loaded += AssociatedObjectLoaded;
            AssociatedObject.Unloaded += AssociatedObjectUnloaded;
            InitWhenReady();
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            AssociatedObject.Loaded -= AssociatedObjectLoaded;
            AssociatedObject.Unloaded -= AssociatedObjectUnloaded;
            // Reuses the Unloaded handler, which ignores its arguments, so passing nulls is enough
            // to drop the frame subscription.
            AssociatedObjectUnloaded(null, null);
        }

        private void AssociatedObjectLoaded(object sender, RoutedEventArgs e)
        {
            InitWhenReady();
        }

        private void AssociatedObjectUnloaded(object sender, RoutedEventArgs e)
        {
            var main = System.Windows.Application.Current.RootVisual as PhoneApplicationFrame;
            if (null != main)
                main.OrientationChanged -= MainOnOrientationChanged;
        }

        private void InitWhenReady()
        {
            // Runs through the dispatcher. When the root visual is not yet a frame, it queues
            // itself again and keeps retrying until a frame exists.
            Dispatcher.BeginInvoke(() =>
            {
                var main = System.Windows.Application.Current.RootVisual as PhoneApplicationFrame;
                if (null != main)
                {
                    // Removing before adding keeps exactly one subscription, however many times
                    // Loaded fires.
                    main.OrientationChanged -= MainOnOrientationChanged;
                    main.OrientationChanged += MainOnOrientationChanged;
                    SetState(main.Orientation);
                }
                else
                {
                    InitWhenReady();
                }
            });
        }


        public bool IsEnabled { get; set; }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string PortraitUpStateName { get; set; }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string PortraitDownStateName { get; set; }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string LandscapeLeftStateName { get; set; }

        [CustomPropertyValueEditor(CustomPropertyValueEditor.StateName)]
        public string LandscapeRightStateName { get; set; }

        private void MainOnOrientationChanged(
            object sender, OrientationChangedEventArgs orientationChangedEventArgs)
        {
            SetState(orientationChangedEventArgs.Orientation);
        }

        /// <summary>
        /// Looks up the state name configured for the orientation. For example, LandscapeLeft with
        /// LandscapeLeftStateName set to "Wide" moves the control to "Wide" with transitions.
        /// </summary>
        private void SetState(PageOrientation orientation)
        {
            var stateName = "";
            switch (orientation)
            {
                case PageOrientation.PortraitUp:
                    stateName = PortraitUpStateName;
                    break;
                case PageOrientation.PortraitDown:
                    stateName = PortraitDownStateName;
                    break;
                case PageOrientation.LandscapeLeft:
                    stateName = LandscapeLeftStateName;
                    break;
                case PageOrientation.LandscapeRight:
                    stateName = LandscapeRightStateName;
                    break;
                // Any other PageOrientation value, such as the combined Portrait or Landscape,
                // throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
            VisualStateManager.GoToState(AssociatedObject, stateName, true);
        }
    }
}
