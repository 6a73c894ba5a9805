/*
 * Drives the edge-grab tutorial as a three-step sequence keyed to which cube face becomes active.
 * Initialize builds front and top overlays bound to this object and prepares a settings request
 * that locks portrait orientation and turns off the joystick and flicks. Begin sends those
 * settings and asks for the front side. Face changes then advance the step: front moves None to
 * Step1, top moves Step1 to Step2, and front again moves Step2 to Step3. End reports an abort
 * unless Step3 was reached, and Cleanup detaches the overlays.
 */
using Common;
using My3DBrowser.Core;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic
{
    public enum EdgeGrabTutorialSteps
    {
        None,
        Step1,
        Step2,
        Step3
    }

    public class EdgeGrabTutorial : TutorialBase
    {
        private EdgeGrab.Front _frontOverlay = null;
        private EdgeGrab.Top _topOverlay = null;
        private EdgeGrabTutorialSteps _currentStep = EdgeGrabTutorialSteps.None;
        /// <summary>
        /// Setting a new value raises a property-change notification for the bound overlays and a
        /// step-changed event carrying the step as an integer, e.g. Step2 as 2; assigning the
        /// current value raises neither.
        /// </summary>
        [VisualStateGroup]
        public EdgeGrabTutorialSteps TutorialStep
        {
            get { return _currentStep; }
            set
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
            get
            {
                return TutorialType.EdgeGrab;
            }
        }

        /// <summary>
        /// A single settings object is reused: HandleActiveFaceChange edits it and sends it again
        /// as the steps advance, so its flags carry over between calls.
        /// </summary>
        private UISettingChangeRequestedEventArgs uiSettings;

        /// <summary>
        /// Only ever set to true, so once End marks an abort it stays marked.
        /// </summary>
        private bool _isAborted = false;
        /// <summary>
        /// Records whether the single back-key press allowed in Step2 has been used; it is cleared
        /// again on reaching Step3.
        /// </summary>
        private bool backKeyLetThrough = false;

        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            uiSettings = new UISettingChangeRequestedEventArgs()
            {
                ForcedOrientation = Microsoft.Phone.Controls.SupportedPageOrientation.Portrait,
                OrientationLocked = true,
                JoystickVisible = false,
                JoystickDemoMode = false,
                LeftManipulationEnabled = false,
                RightManipulationEnabled = false,
                TopManipulationEnabled = true,
                BottomManipulationEnabled = false,
                AllowFlick = false
            };

            _frontOverlay = new EdgeGrab.Front();
            _frontOverlay.DataContext = this;
            // Lets the overlay span four rows when the front panel is a grid.
            Grid.SetRowSpan(_frontOverlay, 4);
            frontSide.Children.Add(_frontOverlay);

            _topOverlay = new EdgeGrab.Top();
            _topOverlay.DataContext = this;
            topSide.Children.Add(_topOverlay);
        }

        internal override void Begin(int initialStep = 0)
        {
            RaiseUISettingsChangeRequested(uiSettings);

            // Starts at None so that the front-face change requested next moves the tutorial to
            // Step1.
            TutorialStep = EdgeGrabTutorialSteps.None;
            RaiseSideRequested(CubeSide.Front);
        }

        public void HandleEnd()
        {
            // Reports a normal, non-aborted end with whatever step is current.
            RaiseTutorialEnded(false, (int)TutorialStep);
        }

        internal override void End(bool force = false)
        {
            // after the tutorial was finished the tutorial will be ended normally
            // else it will be aborted
            if (TutorialStep != EdgeGrabTutorialSteps.Step3 || force)
            {
                _isAborted = true;
            }

            RaiseTutorialEnded(_isAborted, (int)TutorialStep);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            frontSide.Children.Remove(_frontOverlay);
            topSide.Children.Remove(_topOverlay);
            
            // Must follow Initialize, because the overlay fields are dereferenced here; clearing
            // DataContext unbinds the overlays before the references are dropped.
            _frontOverlay.DataContext = null;
            _topOverlay.DataContext = null;
            _frontOverlay = null;
            _topOverlay = null;
        }

        internal override bool HandleActiveFaceChange(CubeSide newSide)
        {
            switch (newSide)
            {
                case CubeSide.Front:
                    if (TutorialStep == EdgeGrabTutorialSteps.None)
                    {
                        TutorialStep = EdgeGrabTutorialSteps.Step1;
                        // Sends the settings with top manipulation on, then turns the flag off in
                        // the stored object, so the request sent on reaching the top face disables
                        // top-edge manipulation.
                        uiSettings.TopManipulationEnabled = true;
                        RaiseUISettingsChangeRequested(uiSettings);
                        uiSettings.TopManipulationEnabled = false;
                    }
                    else if (TutorialStep == EdgeGrabTutorialSteps.Step2)
                    {
                        TutorialStep = EdgeGrabTutorialSteps.Step3;
                        backKeyLetThrough = false;
                    }
                    break;
                case CubeSide.Top:
                    if (TutorialStep == EdgeGrabTutorialSteps.Step1)
                    {
                        TutorialStep = EdgeGrabTutorialSteps.Step2;
                        RaiseUISettingsChangeRequested(uiSettings);
                    }
                    break;
            }

            // Returns true for every side, including sides that change no step.
            return true;
        }

        /// <summary>
        /// Joystick rotation is never allowed here, while joystick flicks, taps and device flicks
        /// are all answered with true.
        /// </summary>
        internal override bool IsJoyRotationAllowed(RotateAxis axis, double speed)
        {
            return false;
        }

        internal override bool HandleJoystickFlick(FlickDirection direction)
        {
            return true;
        }

        internal override bool HandleJoystickTap()
        {
            return true;
        }

        internal override bool HandleBackKey()
        {
            // In Step2 the first back-key press returns false without a prompt. Later presses, and
            // presses in other steps, ask the user whether to quit.
            if (TutorialStep == EdgeGrabTutorialSteps.Step2 && !backKeyLetThrough)
            {
                backKeyLetThrough = true;
                return false;
            }

            if (MessageBox.Show(
                    "It only takes a minute!",
                    "Do you really want to quit the tutorial?",
                    MessageBoxButton.OKCancel)
                == MessageBoxResult.OK)
            {
                // Confirming forces an aborted end. The method returns true whether or not the
                // user confirms.
                End(true);
            }

            return true;
        }

        internal override bool HandleDeviceFlick(FlickDirection direction)
        {
            return true;
        }
    }
}
