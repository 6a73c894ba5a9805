using Common;
using My3DBrowser.Core;
using System;
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic
{
    /// <summary>
    /// The different joystick tutorial steps.
    /// </summary>
    public enum JoystickTutorialSteps
    {
        /// <summary>
        /// Names must match the converter keys in the Joystick overlays; the numeric value is sent
        /// as the step.
        /// </summary>
        None,
        Step1,
        Step2,
        Step3,
        Step4
    };

    /// <summary>
    /// Represents the joystick tutorial.
    /// </summary>
    public class JoystickTutorial : TutorialBase
    {
        private Joystick.Front _frontOverlay = null;
        private Joystick.Top _topOverlay = null;
        private Joystick.Left _leftOverlay = null;
        private Joystick.Right _rightOverlay = null;
        private JoystickTutorialSteps _currentStep = JoystickTutorialSteps.None;
        [VisualStateGroup]
        public JoystickTutorialSteps TutorialStep 
        {
            get { return _currentStep; }
            private set 
            {
                if (_currentStep != value)
                {
                    _currentStep = value;
                    RaisePropertyChanged("TutorialStep");
                    RaiseTutorialStepChanged((int)value);
                }
            }
        }

        internal override TutorialType Type
        {
            get { return TutorialType.Joystick;  }
        }

        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            _frontOverlay = new Joystick.Front();
            _frontOverlay.DataContext = this;
            Grid.SetRowSpan(_frontOverlay, 4);
            frontSide.Children.Add(_frontOverlay);

            _topOverlay = new global::TutorialLogic.Joystick.Top();
            _topOverlay.DataContext = this;
            topSide.Children.Add(_topOverlay);

            _leftOverlay = new global::TutorialLogic.Joystick.Left();
            _leftOverlay.DataContext = this;
            leftSide.Children.Add(_leftOverlay);

            _rightOverlay = new global::TutorialLogic.Joystick.Right();
            _rightOverlay.DataContext = this;
            rightSide.Children.Add(_rightOverlay);
        }

        internal override void Begin(int initialStep = 0)
        {
            // Begin moves straight to Step1; the front face check in HandleActiveFaceChange only
            // matters while still at None.
            TutorialStep = JoystickTutorialSteps.Step1;

            // The joystick is shown but blocked; the block is lifted only on reaching the back
            // face in Step3.
            RaiseUISettingsChangeRequested(new UISettingChangeRequestedEventArgs()
            {
                ForcedOrientation = Microsoft.Phone.Controls.SupportedPageOrientation.Landscape,
                OrientationLocked = true,
                JoystickVisible = true,
                JoystickDemoMode = false,
                JoystickBlocked = true
            });

            RaiseSideRequested(CubeSide.FRONT);
        }

        internal override void End(bool force = false)
        {
            // after the tutorial was finished the tutorial will be ended normally
            // else it will be aborted
            if (TutorialStep != JoystickTutorialSteps.Step4 || force)
            {
                // Anything short of Step4, or a forced end, is reported as aborted with the
                // current step.
                RaiseTutorialEnded(true, (int)TutorialStep);
                return;
            }

            // At Step4, success also requires that the joystick was flicked.
            if (!_isSuccessfullyFlicked)
                RaiseTutorialEnded(true, (int)TutorialStep);
            else
                RaiseTutorialEnded(false, (int)TutorialStep);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            frontSide.Children.Remove(_frontOverlay);
            topSide.Children.Remove(_topOverlay);
            leftSide.Children.Remove(_leftOverlay);
            rightSide.Children.Remove(_rightOverlay);
            // Same teardown order as the other tutorials; needs Initialize to have created all
            // four overlays.
            _frontOverlay.DataContext = null;
            _topOverlay.DataContext = null;
            _leftOverlay.DataContext = null;
            _rightOverlay.DataContext = null;
            _frontOverlay = null;
            _topOverlay = null;
            _leftOverlay = null;
            _rightOverlay = null;
        }

        internal override bool HandleActiveFaceChange(CubeSide newSide)
        {
            if (newSide == CubeSide.FRONT && (int)TutorialStep == 0)
            {
                TutorialStep = JoystickTutorialSteps.Step1;
            }

            // The unblock request goes out before the step change, so Step4 listeners see a usable
            // joystick.
            if (newSide == CubeSide.BACK && TutorialStep == JoystickTutorialSteps.Step3)
            {
                RaiseUISettingsChangeRequested(new UISettingChangeRequestedEventArgs() { JoystickBlocked = false });
                TutorialStep = JoystickTutorialSteps.Step4;
            }

            return true;
        }

        private bool _isSuccessfullyFlicked = false;

        internal override bool HandleJoystickFlick(FlickDirection direction)
        {
            // Any flick counts, in any step and direction, and the flag is never cleared.
            _isSuccessfullyFlicked = true;

            // Only Step1 advances and reports the flick as handled; every other step returns
            // false.
            if (TutorialStep == JoystickTutorialSteps.Step1)
            {
                TutorialStep = JoystickTutorialSteps.Step2;
                return true;
            }

            return false;
        }

        internal override bool HandleJoystickTap()
        {
            if (TutorialStep == JoystickTutorialSteps.Step2)
            {
                // Demo mode is requested before Step3 is announced.
                RaiseUISettingsChangeRequested(new UISettingChangeRequestedEventArgs() { JoystickDemoMode = true });
                TutorialStep = JoystickTutorialSteps.Step3;
            }

            // Always false, even when the tap advanced the step.
            return false;
        }

        internal override bool HandleBackKey()
        {
            if (MessageBox.Show(
                    "It only takes a minute!",
                    "Do you really want to quit the tutorial?",
                    MessageBoxButton.OKCancel)
                == MessageBoxResult.OK)
            {
                End(true);
            }

            return true;
        }

        internal override bool IsJoyRotationAllowed(RotateAxis axis, double speed)
        {
            // Blocked only for non-negative pitch rotation in Step4 before any flick; everything
            // else is allowed. E.g. Step4, Pitch, speed 0.5, no flick → false; speed -0.5 → true.
            return ((TutorialStep != JoystickTutorialSteps.Step4
                     || speed < 0.0f || axis != RotateAxis.Pitch)
                || (
                    // if true, the user flicked the joystick successfully and it's allowed to go to the lifeticker and
                    // turn downwards again.
                    _isSuccessfullyFlicked
                ));
        }
    }
}
