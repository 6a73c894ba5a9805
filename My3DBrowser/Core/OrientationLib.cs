/*
 * Classifies a PageOrientation as portrait or landscape by matching the general value and its two
 * specific variants; any other value returns false from both methods, so neither check is simply
 * the negation of the other.
 */
using Microsoft.Phone.Controls;

namespace My3DBrowser.Core
{
    public class OrientationLib
    {
        public static bool GetIsInPortraitMode(PageOrientation orientation)
        {
                if (orientation == PageOrientation.PortraitUp ||
                    orientation == PageOrientation.PortraitDown ||
                    orientation == PageOrientation.Portrait)
                    return true;

                return false;
        }

        public static bool GetIsInLandscapeMode(PageOrientation orientation)
        {
                if (orientation == PageOrientation.LandscapeLeft ||
                    orientation == PageOrientation.LandscapeRight ||
                    orientation == PageOrientation.Landscape)
                    return true;

                return false;
        }
    }
}
