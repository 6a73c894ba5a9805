using Common;
using My3DBrowser.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic
{
    /// <summary>
    /// Names must match the converter keys (None, Step1…Step3) in the DeviceFlick overlays' XAML.
    /// </summary>
    public enum DeviceFlickTutorialSteps
    {
        None,
        Step1,
        Step2,
        Step3,
    };

    public class DeviceFlickTutorial : TutorialBase
    {
        private DeviceFlick.Front _frontOverlay = null;
        private DeviceFlick.Right _rightOverlay = null;
        private DeviceFlick.Bottom _bottomOverlay = null;
        private DeviceFlickTutorialSteps _currentStep = DeviceFlickTutorialSteps.None;
        /// <summary>
        /// Private setter: steps change only inside this class, and setting an equal value raises
        /// nothing.
        /// </summary>
        [VisualStateGroup]
        public DeviceFlickTutorialSteps TutorialStep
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
            get { return TutorialType.DeviceFlick; }
        }

        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            _frontOverlay = new DeviceFlick.Front();
            _frontOverlay.DataContext = this;
            // The front overlay spans four grid rows, as in the other tutorials.
            Grid.SetRowSpan(_frontOverlay, 4);
            frontSide.Children.Add(_frontOverlay);

            _rightOverlay = new DeviceFlick.Right();
            _rightOverlay.DataContext = this;
            rightSide.Children.Add(_rightOverlay);

            _bottomOverlay = new DeviceFlick.Bottom();
            _bottomOverlay.DataContext = this;
            bottomSide.Children.Add(_bottomOverlay);
        }

        internal override void Begin(int initialStep = 0)
        {
            // Step1 is set before the settings and side requests, so the overlays already show it
            // when the cube turns right.
            TutorialStep = DeviceFlickTutorialSteps.Step1;

            // Locks landscape, hides the joystick and leaves only right-edge manipulation and
            // device flicks enabled.
            RaiseUISettingsChangeRequested(new UISettingChangeRequestedEventArgs()
            {
                ForcedOrientation = Microsoft.Phone.Controls.SupportedPageOrientation.Landscape,
                OrientationLocked = true,
                JoystickVisible = false,
                JoystickDemoMode = false,
                LeftManipulationEnabled = false,
                RightManipulationEnabled = true,
                TopManipulationEnabled = false,
                BottomManipulationEnabled = false,
                AllowFlick = true
            });

            RaiseSideRequested(new SideRequestedEventArgs() { Side = CubeSide.RIGHT, ResetPosition = true });
        }

        internal override void End(bool force = false)
        {
            // after the tutorial was finished the tutorial will be ended normally
            // else it will be aborted
            if (force || ((int)TutorialStep != 0 && TutorialStep != DeviceFlickTutorialSteps.Step3))
            {
                // Forced, or stopped at Step1 or Step2: always aborted. No step is passed, so the
                // reported step is 0.
                RaiseTutorialEnded(true);
                return;
            }

            // At None or Step3, the result depends on _isSuccessfullyFlicked; the step is again
            // reported as 0.
            if (!_isSuccessfullyFlicked)
                RaiseTutorialEnded(true);
            else
                RaiseTutorialEnded(false);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            frontSide.Children.Remove(_frontOverlay);
            rightSide.Children.Remove(_rightOverlay);
            bottomSide.Children.Remove(_bottomOverlay);
            // Children are detached first, then DataContext is dropped so the overlays no longer
            // hold this tutorial. Requires Initialize to have run.
            _frontOverlay.DataContext = null;
            _rightOverlay.DataContext = null;
            _bottomOverlay.DataContext = null;
            _frontOverlay = null;
            _rightOverlay = null;
            _bottomOverlay = null;
        }

        internal override bool HandleActiveFaceChange(CubeSide newSide)
        {
            switch (newSide)
            {
                case CubeSide.RIGHT:
                    // Facing right before any step has started moves to Step1; other faces change
                    // nothing.
                    if ((int)TutorialStep == 0)
                    {
                        TutorialStep = DeviceFlickTutorialSteps.Step1;
                    }
                    break;
            }

            return true;
        }

        internal override bool IsJoyRotationAllowed(RotateAxis axis, double speed)
        {
            // In Step2, only positive pitch rotation is let through.
            if (axis == RotateAxis.Pitch && speed > 0.0 && TutorialStep == DeviceFlickTutorialSteps.Step2)
                return true;

            // Any rotation in Step3 requires a successful flick; otherwise it is blocked.
            return (TutorialStep == DeviceFlickTutorialSteps.Step3) && _isSuccessfullyFlicked;
        }

        internal override bool HandleJoystickFlick(FlickDirection direction)
        {
            return true;
        }

        internal override bool HandleJoystickTap()
        {
            return _isSuccessfullyFlicked;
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

        private bool _isSuccessfullyFlicked = false;

        internal override bool HandleDeviceFlick(FlickDirection direction)
        {
            return true;
        }
    }
}
