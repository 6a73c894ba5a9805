/*
 * Creates one tutorial object for the requested type and relays events and host input between it
 * and the caller. The constructor picks the tutorial, falling back to the general one for
 * unmatched types, and re-raises the tutorial's side, step, end and UI-settings events with the
 * controller as sender. StartTutorial must run before input is passed on, because it has the
 * tutorial build its overlays in the six panels and then begin. Each Handle method and
 * IsJoyRotationAllowed return the tutorial's answer unchanged.
 */
using System;
using System.Windows.Controls;
using Common;
using My3DBrowser.Core;

namespace TutorialLogic
{
    /// <summary>
    /// Runs the selected tutorial on the UI panels of the 3D cube control
    /// </summary>
    public class TutorialController
    {
        #region variables
        private readonly TutorialType _type;
        /// <summary>
        /// The six panels are kept so that the same instances reach both Initialize and Cleanup.
        /// </summary>
        private Panel _globalSide;
        private Panel _frontSide;
        private Panel _topSide;
        private Panel _leftSide;
        private Panel _rightSide;
        private Panel _bottomSide;
        /// <summary>
        /// Created once in the constructor, so running a different tutorial type needs a new
        /// controller.
        /// </summary>
        private TutorialBase _tutorial;
        #endregion //variables

        #region event handling
        #region SideRequested
        public event EventHandler<SideRequestedEventArgs> SideRequested;

        /// <summary>
        /// Each Raise method checks for subscribers first, so raising with no listeners attached
        /// does nothing.
        /// </summary>
        private void RaiseSideRequested(SideRequestedEventArgs args)
        {
            if (SideRequested != null)
                SideRequested(this, args);
        }
        #endregion //SideRequested

        #region TutorialStepChanged
        public event EventHandler<TutorialStepEventArgs> TutorialStepChanged;

        private void RaiseTutorialStepChanged(TutorialStepEventArgs args)
        {
            if (TutorialStepChanged != null)
                TutorialStepChanged(this, args);
        }
        #endregion //TutorialStepChanged

        #region TutorialEnded
        public event EventHandler<TutorialEndedEventArgs> TutorialEnded;

        private void RaiseTutorialEnded(TutorialEndedEventArgs args)
        {
            if (TutorialEnded != null)
                TutorialEnded(this, args);
        }
        #endregion //TutorialEnded

        #region UISettingsChangeRequested
        public event EventHandler<UISettingChangeRequestedEventArgs> UISettingsChangeRequested;

        private void RaiseUISettingsChangeRequested(UISettingChangeRequestedEventArgs args)
        {
            if (UISettingsChangeRequested != null)
                UISettingsChangeRequested(this, args);
        }
        #endregion //UISettingsChangeRequested
        #endregion //event handling

        public TutorialController(TutorialType type, Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            _type = type;

            _frontSide = frontSide;
            _topSide = topSide;
            _leftSide = leftSide;
            _rightSide = rightSide;
            _bottomSide = bottomSide;
            _globalSide = globalSide;

            switch (type)
            {
                case TutorialType.General:
                    _tutorial = new GeneralTutorial();
                    break;
                case TutorialType.EdgeGrab:
                    _tutorial = new EdgeGrabTutorial();
                    break;
                case TutorialType.DeviceFlick:
                    _tutorial = new DeviceFlickTutorial();
                    break;
                case TutorialType.Joystick:
                    _tutorial = new JoystickTutorial();
                    break;
                // Any type not matched above runs the general tutorial.
                default:
                    _tutorial = new GeneralTutorial();
                    break;
            }

            _tutorial.SideRequested += (sender, args) => RaiseSideRequested(args);
            _tutorial.TutorialStepChanged += (sender, args) => RaiseTutorialStepChanged(args);
            _tutorial.TutorialEnded += (sender, args) =>
            {
                // Listeners are told of the end while the overlays are still attached, and Cleanup
                // runs after they return.
                RaiseTutorialEnded(args);
                _tutorial.Cleanup(_frontSide, _topSide, _leftSide, _rightSide, _bottomSide, _globalSide);
            };
            // The settings object is passed on by reference. EdgeGrabTutorial keeps editing the
            // one it sends, so a listener that stores it will see those later changes.
            _tutorial.UISettingsChangeRequested += (sender, args) => RaiseUISettingsChangeRequested(args);
        }

        public void StartTutorial()
        {
            // Initialize must come before Begin, because Begin raises settings, side and step
            // events that affect the overlays built here.
            _tutorial.Initialize(_frontSide, _topSide, _leftSide, _rightSide, _bottomSide, _globalSide);
            _tutorial.Begin();
        }

        public bool HandleBackKeyPress()
        {
            // Passes on the tutorial's answer as is; for example, the edge-grab tutorial returns
            // false for the first back press in its Step2.
            return _tutorial.HandleBackKey();
        }

        public bool HandleJoystickTapForTutorial()
        {
            return _tutorial.HandleJoystickTap();
        }

        public bool HandleJoystickFlickForTutorial(FlickDirection direction)
        {
            return _tutorial.HandleJoystickFlick(direction);
        }

        public bool HandleDeviceFlick(FlickDirection direction)
        {
            return _tutorial.HandleDeviceFlick(direction);
        }

        public bool HandleActiveFaceChange(CubeSide newSide)
        {
            return _tutorial.HandleActiveFaceChange(newSide);
        }

        public bool IsJoyRotationAllowed(RotateAxis axis, double speed)
        {
            return _tutorial.IsJoyRotationAllowed(axis, speed);
        }

        public void EndTutorial()
        {
            // Ends without force, so the tutorial's current step decides whether the end counts as
            // an abort, and the resulting end event triggers Cleanup.
            _tutorial.End();
        }
    }
}
