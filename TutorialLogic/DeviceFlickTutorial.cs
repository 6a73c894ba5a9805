/*
 * Runs a three-step tutorial that moves forward as the cube's active face changes, first to the
 * front face and then to the bottom face. Begin requests portrait-locked settings with the
 * joystick hidden and device flicks allowed, then enters Step1. Each step change raises a property
 * change and a step-changed event. Initialize must run before Cleanup, and End reports an abort
 * unless Step3 was reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using My3DBrowser.Core;
using Microsoft.Phone.Controls;
using TutorialLogic.DeviceFlick;

namespace TutorialLogic
{
    /// <summary>
    /// Steps are cast to Int32 for events, so None is 0 and Step1 to Step3 are 1 to 3.
    /// </summary>
    public enum DeviceFlickTutorialSteps
    {
        None,
        Step1,
        Step2,
        Step3,
    };

    public partial class DeviceFlickTutorial : TutorialBase
    {
        private Front _frontOverlay;
        private Right _rightOverlay;
        private Bottom _bottomOverlay;
        private DeviceFlickTutorialSteps _currentStep;
        /// <summary>
        /// Set to true by End and never cleared in this class, so once it is set every later End
        /// also reports an abort.
        /// </summary>
        private Boolean _isAborted;

        [VisualStateGroupAttribute()]
        public DeviceFlickTutorialSteps TutorialStep
        {
            get { return _currentStep; }
            set
            {
                // Assigning the current step returns here, so a repeated step raises no
                // notifications.
                if (_currentStep == value)
                    return;

                _currentStep = value;
                RaisePropertyChanged("TutorialStep");
                // Sends the numeric step: Step2 is reported as 2.
                RaiseTutorialStepChanged((Int32)value);
            }
        }

        internal override TutorialType Type
        {
            get { return TutorialType.DeviceFlick; }
        }

        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide,
                                          Panel bottomSide, Panel globalSide)
        {
            // Each overlay gets this tutorial as its DataContext, and Cleanup clears it again.
            _frontOverlay = new Front { DataContext = this };
            // The row span only has an effect when the front panel is a Grid with rows.
            Grid.SetRowSpan(_frontOverlay, 4);
            frontSide.Children.Add(_frontOverlay);

            _bottomOverlay = new Bottom { DataContext = this };
            bottomSide.Children.Add(_bottomOverlay);

            _rightOverlay = new Right { DataContext = this };
            rightSide.Children.Add(_rightOverlay);
        }

        internal override void Begin(int initialStep)
        {
            // Edge manipulation and the joystick are turned off, and AllowFlick stays on.
            var args = new UISettingChangeRequestedEventArgs();
            args.ForcedOrientation = SupportedPageOrientation.Portrait;
            args.OrientationLocked = true;

            args.JoystickVisible = false;
            args.JoystickDemoMode = false;

            args.LeftManipulationEnabled = false;
            args.RightManipulationEnabled = false;
            args.TopManipulationEnabled = false;
            args.BottomManipulationEnabled = false;

            args.AllowFlick = true;

            RaiseUISettingsChangeRequested(args);

            // initialStep is ignored and the tutorial always starts at Step1. The field starts at
            // None, so this assignment raises both notifications.
            TutorialStep = DeviceFlickTutorialSteps.Step1;
        }

        public void HandleEnd()
        {
            // Reports a normal end that is not aborted, with whatever the current step is.
            RaiseTutorialEnded(false, (Int32)TutorialStep);
        }

        internal override void End(bool force = false)
        {
            // Ending before Step3, or ending with force, counts as an abort. For example, End() in
            // Step2 reports aborted with last step 2.
            if (TutorialStep != DeviceFlickTutorialSteps.Step3 || force)
                _isAborted = true;

            RaiseTutorialEnded(_isAborted, (Int32)TutorialStep);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide,
                                       Panel bottomSide, Panel globalSide)
        {
            // Relies on the overlays created in Initialize; if they are null, the DataContext
            // lines below throw.
            frontSide.Children.Remove(_frontOverlay);
            bottomSide.Children.Remove(_bottomOverlay);
            rightSide.Children.Remove(_rightOverlay);

            _frontOverlay.DataContext = null;
            _bottomOverlay.DataContext = null;
            _rightOverlay.DataContext = null;

            _frontOverlay = null;
            _bottomOverlay = null;
            _rightOverlay = null;
        }

        internal override Boolean HandleActiveFaceChange(CubeSide newSide)
        {
            // Only forward moves count: Front advances Step1 to Step2, and Bottom advances Step2
            // to Step3. Any other side, or a side reached out of order, leaves the step unchanged.
            switch (newSide)
            {
                case CubeSide.Front:
                    if (TutorialStep == DeviceFlickTutorialSteps.Step1)
                        TutorialStep = DeviceFlickTutorialSteps.Step2;
                    break;

                case CubeSide.Bottom:
                    if (TutorialStep == DeviceFlickTutorialSteps.Step2)
                        TutorialStep = DeviceFlickTutorialSteps.Step3;
                    break;
            }
            // Returns true for every side.
            return true;
        }

        internal override bool IsJoyRotationAllowed(RotateAxis axis, double speed)
        {
            // Refuses joystick rotation on every axis and at every speed, overriding the base
            // default of true.
            return false;
        }

        internal override bool HandleJoystickFlick(FlickDirection direction)
        {
            // Returns true for every joystick flick, where the base returns false.
            return true;
        }

        internal override Boolean HandleJoystickTap()
        {
            // Returns true for every tap, where the base returns false.
            return true;
        }

        internal override Boolean HandleBackKey()
        {
            // Only OK ends the tutorial, as a forced abort; Cancel leaves it running. The method
            // returns true either way.
            if (MessageBox.Show("It only takes a minute!", "Do you really want to quit the tutorial?",
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                End(true);
            }

            return true;
        }

        /// <summary>
        /// Step1 lets every device flick through, and Step2 lets only a downward flick (which turns
        /// the cube to the bottom face that Step3 waits for) through; all others are consumed.
        /// </summary>
        internal override bool HandleDeviceFlick(FlickDirection direction)
        {
            if (TutorialStep == DeviceFlickTutorialSteps.Step1)
                return false;

            if (direction == FlickDirection.Down && TutorialStep == DeviceFlickTutorialSteps.Step2)
                return false;

            return true;
        }
    }
}
