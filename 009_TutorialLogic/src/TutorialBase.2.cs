using Common;
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Windows.Controls;

namespace TutorialLogic
{
    /// <summary>
    /// Common base for all tutorials: each one attaches overlays, drives its step and reports
    /// through these events. ViewModelBase supplies RaisePropertyChanged for the overlays'
    /// bindings.
    /// </summary>
    public abstract class TutorialBase : ViewModelBase
    {
        #region SideRequested
        /// <summary>
        /// Events are raised synchronously on the caller's thread; with no handler, raising does
        /// nothing.
        /// </summary>
        public event EventHandler<SideRequestedEventArgs> SideRequested;

        protected void RaiseSideRequested(CubeSide side)
        {
            if (SideRequested != null)
                SideRequested(this, new SideRequestedEventArgs() { Side = side });
        }

        /// <summary>
        /// Forwarding overload that passes an existing args object, keeping fields such as
        /// ResetPosition.
        /// </summary>
        protected void RaiseSideRequested(SideRequestedEventArgs args)
        {
            if (SideRequested != null)
                SideRequested(this, args);
        }
        #endregion //SideRequested

        #region TutorialStepChanged
        /// <summary>
        /// GeneralTutorial never raises this; its step setter only raises PropertyChanged.
        /// </summary>
        public event EventHandler<TutorialStepEventArgs> TutorialStepChanged;

        /// <summary>
        /// Wraps the integer step; tutorials pass their enum cast to int.
        /// </summary>
        protected void RaiseTutorialStepChanged(int newStep)
        {
            if (TutorialStepChanged != null)
                TutorialStepChanged(this, new TutorialStepEventArgs() { TutorialStep = newStep });
        }

        protected void RaiseTutorialStepChanged(TutorialStepEventArgs args)
        {
            if (TutorialStepChanged != null)
                TutorialStepChanged(this, args);
        }
        #endregion //TutorialStepChanged

        #region TutorialEnded
        /// <summary>
        /// Raised from End; the controller runs Cleanup after forwarding it.
        /// </summary>
        public event EventHandler<TutorialEndedEventArgs> TutorialEnded;

        /// <summary>
        /// The defaults report a finished tutorial at step 0, so callers that care about the step
        /// must pass it.
        /// </summary>
        protected virtual void RaiseTutorialEnded(bool aborted = false, int step = 0)
        {
            if (TutorialEnded != null)
                TutorialEnded(this, new TutorialEndedEventArgs() { TutorialAborted = aborted, Step = step });
        }

        protected void RaiseTutorialEnded(TutorialEndedEventArgs args)
        {
            if (TutorialEnded != null)
                TutorialEnded(this, args);
        }
        #endregion //TutorialEnded

        #region UISettingsChangeRequested
        public event EventHandler<UISettingChangeRequestedEventArgs> UISettingsChangeRequested;

        /// <summary>
        /// Handlers get the caller's instance itself, so later changes to it are visible through
        /// any kept reference.
        /// </summary>
        protected void RaiseUISettingsChangeRequested(UISettingChangeRequestedEventArgs args)
        {
            if (UISettingsChangeRequested != null)
                UISettingsChangeRequested(this, args);
        }
        #endregion //UISettingsChangeRequested

        #region abstract members
        /// <summary>
        /// The type of this tutorial.
        /// </summary>
        internal abstract TutorialType Type { get; }
        #endregion //abstract members

        #region virtual Methods
        /// <summary>
        /// Initializes this tutorial.
        /// </summary>
        internal virtual void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide) { return; }

        /// <summary>
        /// Starts the tutorial.
        /// </summary>
        internal virtual void Begin(int initialStep = 0) { return; }

        /// <summary>
        /// Ends the tutorial.
        /// </summary>
        internal virtual void End(bool force = false) { return; }

        /// <summary>
        /// Called when the tutorial ended. Unsubscribes events from UI-controls and cleans up variables.
        /// </summary>
        internal virtual void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide) { return; }

        /// <summary>
        /// Called when the user turned the cube to another side.
        /// </summary>
        internal virtual bool HandleActiveFaceChange(CubeSide newSide) { return false; }

        /// <summary>
        /// Called when the user swipes the device
        /// </summary>
        internal virtual bool HandleDeviceFlick(FlickDirection direction) { return false; }

        /// <summary>
        /// Called when the joystick is flicked.
        /// </summary>
        internal virtual bool HandleJoystickFlick(FlickDirection direction) { return false; }

        /// <summary>
        /// Called when the joystick is tapped (not flicked).
        /// </summary>
        internal virtual bool HandleJoystickTap() { return false; }

        /// <summary>
        /// Called when the user presses the hardware Back-button.
        /// </summary>
        internal virtual bool HandleBackKey() { return false; }

        /// <summary>
        /// Determines whether joystick rotation is possible. Checked before rotating.
        /// </summary>
        internal virtual bool IsJoyRotationAllowed(RotateAxis axis, double speed) { return false; }
        #endregion //virtual Methods
    }
}
