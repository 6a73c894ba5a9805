/*
 * Decides whether feedback prompts apply, using the trial license state and a stored ads-unlocked
 * setting. Both are read lazily by Ensure on the first property access and kept in static fields
 * afterward.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Microsoft.Phone.Marketplace;

namespace My3DBrowser
{
    public static class FeedbackHelper
    {
        private static bool isTrial;
        private static bool forceFeedback;
        private static bool adsUnlocked;
        private static bool isInitialized;

        public static bool IsFeedbackEnabled
        {
            get
            {
                if (!isInitialized)
                {
                    Ensure();
                }

                // Ensure always sets forceFeedback to false, so this equals trial and not
                // unlocked. For example, trial true with ads unlocked true gives false.
                return (forceFeedback || isTrial) && !adsUnlocked;
            }
        }

        public static bool IsAutoFeedbackEnabled
        {
            get
            {
                if (!isInitialized)
                {
                    Ensure();
                }

                // Depends only on the trial state and ignores the ads-unlocked setting.
                return isTrial;
            }
        }

        private static void Ensure()
        {
            isTrial = new LicenseInformation().IsTrial();
            forceFeedback = false;
            isInitialized = true;
            // Falls back to false when the setting has never been stored.
            adsUnlocked = SuperBrowser.Data.ApplicationSettingHelper.TryGetValueWithDefault("applicationAdsUnlockedSettings", false);
        }
    }
}
