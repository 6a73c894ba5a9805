/*
 * Carries one requested set of UI settings: orientation lock and forced orientation, joystick
 * visibility and demo mode, per-edge manipulation switches, and whether flicking is allowed.
 */
using System;
using Microsoft.Phone.Controls;

namespace Common
{
    /// <summary>
    /// Event Args carrying messages about UI settings like joystick visibility or manipulation enabled/disabled change
    /// </summary>
    public class UISettingChangeRequestedEventArgs : EventArgs
    {
        #region Ctor
        /// <summary>
        /// The defaults describe an unrestricted UI: orientation unlocked with portrait or
        /// landscape allowed, the joystick shown and not in demo mode, and all four edges
        /// manipulable.
        /// </summary>
        public UISettingChangeRequestedEventArgs()
	    {
            OrientationLocked = false;
            ForcedOrientation = SupportedPageOrientation.PortraitOrLandscape;
            JoystickVisible = true;
            JoystickDemoMode = false;
            TopManipulationEnabled = true;
            BottomManipulationEnabled = true;
            LeftManipulationEnabled = true;
            RightManipulationEnabled = true;
	    }
        #endregion

        #region Properties
        public bool OrientationLocked { get; set; }
        public SupportedPageOrientation ForcedOrientation { get; set; }
        public bool JoystickVisible { get; set; }
        public bool JoystickDemoMode { get; set; }
        public bool TopManipulationEnabled { get; set; }
        public bool BottomManipulationEnabled { get; set; }
        public bool LeftManipulationEnabled { get; set; }
        public bool RightManipulationEnabled { get; set; }
        /// <summary>
        /// Not set in the constructor, so it stays false unless the sender sets it.
        /// </summary>
        public bool AllowFlick { get; set; }
        #endregion
    }
}
