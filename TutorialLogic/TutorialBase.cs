/*
 * Defines the shared contract for cube tutorials on an MVVM Light view model. Derived classes add
 * their overlays in Initialize, run through Begin and End, and remove the overlays in Cleanup.
 * Four events carry side requests, step changes, tutorial endings and UI setting requests to
 * subscribers. Each event is raised through a helper that does nothing when there are no
 * subscribers. The input handlers default to false, while joystick rotation defaults to allowed.
 */
using System;
using System.Windows.Controls;
using Common;
using GalaSoft.MvvmLight;
using Microsoft.Phone.Controls;
using TutorialLogic.EdgeGrab;

namespace TutorialLogic
{
    public abstract partial class TutorialBase : ViewModelBase
    {
        /// <summary>
        /// The int-based raise helpers stamp this into the event args they build, so subscribers
        /// can tell which tutorial sent the event.
        /// </summary>
        internal abstract TutorialType Type { get; }

        internal abstract void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide,
                                          Panel bottomSide, Panel globalSide);

        /// <summary>
        /// The default of 0 applies only to calls made through a TutorialBase reference, because
        /// the overrides declare no default of their own.
        /// </summary>
        internal abstract void Begin(int initialStep = 0);
        internal abstract void End(bool force = false);

        internal abstract void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide,
                                       Panel bottomSide, Panel globalSide);

        internal event EventHandler<SideRequestedEventArgs> SideRequested;

        /// <summary>
        /// With no subscribers, no args object is created.
        /// </summary>
        protected void RaiseSideRequested(CubeSide side)
        {
            if (SideRequested == null)
                return;

            SideRequested(this, new SideRequestedEventArgs(Type, side));
        }

        /// <summary>
        /// Forwarding overload that passes an existing args object.
        /// </summary>
        protected void RaiseSideRequested(SideRequestedEventArgs args)
        {
            if (SideRequested != null)
                SideRequested(this, args);
        }

        internal event EventHandler<TutorialStepEventArgs> TutorialStepChanged;

        /// <summary>
        /// Derived TutorialStep setters call this with their enum value cast to int.
        /// </summary>
        protected void RaiseTutorialStepChanged(int step)
        {
            if (TutorialStepChanged == null)
                return;

            TutorialStepChanged(this, new TutorialStepEventArgs(Type, step));
        }

        protected void RaiseTutorialStepChanged(TutorialStepEventArgs args)
        {
            if (TutorialStepChanged != null)
                TutorialStepChanged(this, args);
        }

        internal event EventHandler<TutorialEndedEventArgs> TutorialEnded;

        /// <summary>
        /// For example, JoystickTutorial.End in Step2 sends Type Joystick, aborted true and last
        /// step 2.
        /// </summary>
        protected void RaiseTutorialEnded(bool isAborted, int lastStep)
        {
            if (TutorialEnded == null)
                return;

            TutorialEnded(this, new TutorialEndedEventArgs(Type, isAborted, lastStep));
        }

        protected void RaiseTutorialEnded(TutorialEndedEventArgs args)
        {
            if (TutorialEnded != null)
                TutorialEnded(this, args);
        }

        internal event EventHandler<UISettingChangeRequestedEventArgs> UISettingsChangeRequested;

        protected void RaiseUISettingsChangeRequested(UISettingChangeRequestedEventArgs args)
        {
            // Without subscribers the requested settings are dropped.
            if (UISettingsChangeRequested == null)
                return;

            UISettingsChangeRequested(this, args);
        }

        /// <summary>
        /// Each input handler returns false unless a derived tutorial overrides it.
        /// </summary>
        internal virtual Boolean HandleBackKey()
        {
            return false;
        }

        internal virtual Boolean HandleJoystickTap()
        {
            return false;
        }

        internal virtual Boolean HandleJoystickFlick(FlickDirection direction)
        {
            return false;
        }

        internal virtual Boolean HandleDeviceFlick(FlickDirection direction)
        {
            return false;
        }

        internal virtual Boolean HandleActiveFaceChange(CubeSide newSide)
        {
            return false;
        }

        /// <summary>
        /// Rotation defaults to allowed, unlike the input handlers above, which default to false.
        /// </summary>
        internal virtual Boolean IsJoyRotationAllowed(RotateAxis axis, Double speed)
        {
            return true;
        }
    }
}
