/*
 * Runs a four-step joystick tutorial on the cube. The step moves from Step1 to Step2 on the front
 * face, jumps to Step3 whenever the top face becomes active, and reaches Step4 on the right face.
 * Begin requests portrait-locked settings with the joystick shown in demo mode and device flicks
 * off. The handlers let through only the tap, flick or rotation the current step expects, and End
 * reports an abort unless Step4 was reached.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Common;
using My3DBrowser.Core;
using Microsoft.Phone.Controls;
using TutorialLogic.Joystick;

namespace TutorialLogic
{
    /// <summary>
    /// The different joystick tutorial steps.
    /// </summary>
    public enum JoystickTutorialSteps
    {
        /// <summary>
        /// None (0) is the value before Begin; the setter reports Step1 to Step4 as 1 to 4.
        /// </summary>
        None,
        Step1,
        Step2,
        Step3,
        Step4
    };

    public partial class JoystickTutorial : TutorialBase
    {
        private Front _frontOverlay;
        private Top _topOverlay;
        private Right _rightOverlay;
        private JoystickTutorialSteps _currentStep;
        /// <summary>
        /// Becomes true in End and is never reset in this class, so any later End also reports an
        /// abort.
        /// </summary>
        private Boolean _isAborted;

        [VisualStateGroupAttribute()]
        public JoystickTutorialSteps TutorialStep
        {
            get { return _currentStep; }
            set
            {
                // A repeated step returns here without raising either notification.
                if (_currentStep == value)
                    return;

                _currentStep = value;
                RaisePropertyChanged("TutorialStep");
                RaiseTutorialStepChanged((Int32) value);
            }
        }

        internal override TutorialType Type
        {
            get { return TutorialType.Joystick; }
        }

        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide,
                                          Panel bottomSide, Panel globalSide)
        {
            // The overlays get this tutorial as their DataContext, and Cleanup clears it again.
            _frontOverlay = new Front {DataContext = this};
            // The row span only has an effect when the front panel is a Grid with rows.
            Grid.SetRowSpan(_frontOverlay, 4);
            frontSide.Children.Add(_frontOverlay);

            _topOverlay = new Top {DataContext = this};
            topSide.Children.Add(_topOverlay);

            _rightOverlay = new Right {DataContext = this};
            rightSide.Children.Add(_rightOverlay);
        }

        internal override void Begin(int initialStep)
        {
            // Shows the joystick in demo mode and turns off edge manipulation and device flicks.
            var args = new UISettingChangeRequestedEventArgs();
            args.ForcedOrientation = SupportedPageOrientation.Portrait;
            args.OrientationLocked = true;

            args.JoystickVisible = true;
            args.JoystickDemoMode = true;

            args.LeftManipulationEnabled = false;
            args.RightManipulationEnabled = false;
            args.TopManipulationEnabled = false;
            args.BottomManipulationEnabled = false;
                
            args.AllowFlick = false;

            RaiseUISettingsChangeRequested(args);

            // initialStep is ignored. Moving from None to Step1 raises both notifications.
            TutorialStep = JoystickTutorialSteps.Step1;
        }

        public void HandleEnd()
        {
            // Reports a normal end that is not aborted, whatever the current step is.
            RaiseTutorialEnded(false, (Int32) TutorialStep);
        }

        internal override void End(bool force = false)
        {
            // For example, End() in Step3 reports aborted with step 3. End() in Step4 reports not
            // aborted, and End(true) in Step4 still reports aborted.
            if (TutorialStep != JoystickTutorialSteps.Step4 || force)
                _isAborted = true;

            RaiseTutorialEnded(_isAborted, (Int32) TutorialStep);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide,
                                       Panel bottomSide, Panel globalSide)
        {
            // Needs the overlays from Initialize; if they are null, the DataContext lines below
            // throw.
            frontSide.Children.Remove(_frontOverlay);
            topSide.Children.Remove(_topOverlay);
            rightSide.Children.Remove(_rightOverlay);

            _frontOverlay.DataContext = null;
            _topOverlay.DataContext = null;
            _rightOverlay.DataContext = null;

            _frontOverlay = null;
            _topOverlay = null;
            _rightOverlay = null;
        }

        internal override Boolean HandleActiveFaceChange(CubeSide newSide)
        {
            switch (newSide)
            {
                case CubeSide.Front:
                    if (TutorialStep == JoystickTutorialSteps.Step1)
                        TutorialStep = JoystickTutorialSteps.Step2;
                    break;

                // Right completes the tutorial only from Step3.
                case CubeSide.Right:
                    if (TutorialStep == JoystickTutorialSteps.Step3)
                        TutorialStep = JoystickTutorialSteps.Step4;
                    break;

                // Top sets Step3 from any step, so reaching the top face after Step4 moves the
                // tutorial back to Step3.
                case CubeSide.Top:
                    TutorialStep = JoystickTutorialSteps.Step3;
                    break;
            }
            return true;
        }

        internal override Boolean IsJoyRotationAllowed(RotateAxis axis, Double speed)
        {
            // Allowed only in Step2 or Step3, on the X axis, with positive speed. For example, X
            // at 1.5 in Step2 passes; X at -1.5 or at exactly 0 fails; any rotation in Step1 or
            // Step4 fails.
            if (
                (TutorialStep == JoystickTutorialSteps.Step2 ||
                 TutorialStep == JoystickTutorialSteps.Step3) &&
                (axis == RotateAxis.X && speed > 0)
                )
            {
                return true;
            }
            return false;
        }

        internal override Boolean HandleJoystickFlick(FlickDirection direction)
        {
            // Only a left flick in Step3 returns false; every other flick, in every step, returns
            // true.
            if(TutorialStep == JoystickTutorialSteps.Step3 && direction == FlickDirection.Left)
                return false;

            return true;
        }

        internal override Boolean HandleJoystickTap()
        {
            // Returns false only in Step1, so a tap gets through only there.
            if (TutorialStep == JoystickTutorialSteps.Step1)
                return false;
            return true;
        }

        internal override Boolean HandleBackKey()
        {
            // OK forces an abort through End(true); Cancel keeps the tutorial running. The method
            // returns true either way.
            if (MessageBox.Show("It only takes a minute!", "Do you really want to quit the tutorial?",
                                MessageBoxButton.OKCancel) == MessageBoxResult.OK)
            {
                End(true);
            }

            return true;
        }

        internal override bool HandleDeviceFlick(FlickDirection direction)
        {
            // Returns true for every device flick, in every step.
            return true;
        }
    }
}
