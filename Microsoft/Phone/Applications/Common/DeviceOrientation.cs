namespace Microsoft.Phone.Applications.Common
{
    /// <summary>
    /// How the device is held, as the accelerometer sees it.
    /// </summary>
    public enum DeviceOrientation
    {
        Unknown,
        ScreenSideUp,
        ScreenSideDown,
        PortraitRightSideUp,
        PortraitUpSideDown,
        LandscapeRight,
        LandscapeLeft
    }
}
