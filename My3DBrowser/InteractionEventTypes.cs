/*
 * Input gestures and controls that InteractionEvent reports, each as one untimed event.
 */
namespace My3DBrowser
{
    public enum InteractionEventTypes
    {
        JoystickTap,
        JoystickFlick,
        JoystickRotation,
        EdgeRotation,
        AppBarOption,
        DeviceFlick
    }

}
