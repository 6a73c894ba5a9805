using Microsoft.Phone.Controls;

namespace My3DBrowser.Core
{
    public class OrientationLib
    {
        /// <summary>
        /// Returns true for PortraitUp, PortraitDown and the plain Portrait value; every other
        /// value gives false.
        /// </summary>
        public static bool GetIsInPortraitMode(PageOrientation orientation)
        {
                PageOrientation pageOrientation = orientation;
                if (pageOrientation == PageOrientation.PortraitUp ||
                    pageOrientation == PageOrientation.PortraitDown ||
                    pageOrientation == PageOrientation.Portrait)
                    return true;

                return false;
        }

        /// <summary>
        /// A value can fail both checks; FlickDetector treats any non-portrait value as landscape.
        /// </summary>
        public static bool GetIsInLandscapeMode(PageOrientation orientation)
        {
                PageOrientation pageOrientation = orientation;
                if (pageOrientation == PageOrientation.LandscapeLeft ||
                    pageOrientation == PageOrientation.LandscapeRight ||
                    pageOrientation == PageOrientation.Landscape)
                    return true;

                return false;
        }
    }
}
