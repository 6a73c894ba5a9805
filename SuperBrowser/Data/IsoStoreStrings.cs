/*
 * Collects the names under which settings and state live in isolated storage, so every reader and
 * writer uses the same spelling. The keys cover reading mode, joystick, flick and edge-grab input,
 * tutorial progress, private mode and orientation lock. Others cover the loading animation, search
 * provider, Twitter account data, ad unlocking, the app bar and saved tab state. Each constant's
 * value, not its field name, is the stored key.
 */
namespace SuperBrowser.Data
{
    public class IsoStoreStrings
    {
        public const string mobilizerSettingsKey = "mobilizerModeSettings";
        public const string applicationInstanceIDKey = "applicationInstanceID";
        public const string joystickAllowedSettingsKey = "joystickAllowedSettings";
        public const string isJoystickTutorialFinishedKey = "isJoystickTutorialFinished";
        public const string joystickSettingsKey = "joystickSettings";
        public const string privateModeSettingsKey = "privateModeSettings";
        public const string quickTabBarShownSettingsKey = "quickTabBarShownSettings";
        public const string screenOrientationLockedSettingsKey = "screenOrientationLockSettings";
        public const string loadingAnimationEnabledSettingsKey = "loadingAnimationEnabledSettings";
        public const string flickDetectionEnabledSettingsKey = "flickDetectionEnabledSettings";
        public const string isFlickTutorialFinishedKey = "isFlickTutorialFinished";
        public const string desktopModeWebEnabledSettingKey = "desktopModeWebEnabledSettings";
        /// <summary>
        /// Three versioned tutorial keys are kept. The unversioned isIntutorialModeSettingsKey
        /// holds the same string as the V20 key, so both refer to one stored entry.
        /// </summary>
        public const string isIntutorialModeSettingsKeyV10 = "isInTutorialModeSettings";
        public const string isIntutorialModeSettingsKeyV11 = "isInTutorialModeSettings-1.1";
        public const string isIntutorialModeSettingsKeyV20 = "isInTutorialModeSettings-2.0";
        public const string isIntutorialModeSettingsKey = "isInTutorialModeSettings-2.0";
        public const string keepTryingSettingsKey = "trialWantsToKeepTrying";
        public const string isRunningUnderLockScreenAllowedKey = "isRunningUnderLockScreenAllowed";
        /// <summary>
        /// The suffix is part of the stored name, so any other spelling would read a separate
        /// counter.
        /// </summary>
        public const string applicationStartCounterKey = "applicationStartCounter-2.2";
        public const string searchProviderSettingsKey = "searchProviderSettings";
        /// <summary>
        /// The access token and its secret are kept as two separate entries.
        /// </summary>
        public const string twitterAccessTokenKey = "twitterAccessToken";
        public const string twitterAccessTokenSecretKey = "twitterAccessTokenSecret";
        public const string twitterScreenNameKey = "twitterScreenName";
        public const string specialAdUnlockKey = "applicationAdsUnlockedSettings";
        public const string autoFrontTurnSettingsKey = "autoFrontTurnSettings";
        public const string appBarEnabledSettingsKey = "appBarEnabledSettings";
        /// <summary>
        /// The stored strings here and for the edge-grab key end in Key themselves, unlike most
        /// values in this class.
        /// </summary>
        public const string applicationTabStateKey = "applicationTabStateKey";
        public const string isEdgeGrabEnabledKey = "isEdgeGrabEnabledKey";
        public const string isEdgeGrabTutorialFinishedKey = "isEdgeGrabTutorialFinished";
    }
}
