/*
 * Enumerations shared across the program: cube rotation axes and sides, flick directions, tutorial
 * kinds, search providers, mobilizer modes and kinds of legacy stored data.
 */
namespace Common
{
    public enum RotateAxis
    {
        X,
        Y,
        Z
    }

    public enum CubeSide
    {
        Front,
        Top,
        Left,
        Right,
        Bottom
    }

    public enum FlickDirection
    {
        Up,
        Left,
        Down,
        Right
    }

    public enum TutorialType
    {
        General,
        EdgeGrab,
        Joystick,
        DeviceFlick
    }

    public enum SearchProviderTypes
    {
        None,
        Google,
        Bing
    }

    /// <summary>
    /// HttpHelper leaves URLs unchanged for Off, wraps them in the mobilizer prefix for
    /// OnWithImages, and also adds noimg=1 for OnWithoutImages.
    /// </summary>
    public enum MobilizerTypes
    {
        Off,
        OnWithImages,
        OnWithoutImages,
    }

    public enum LegacyDataType
    {
        Favorite,
        History,
        Tab
    }

}
