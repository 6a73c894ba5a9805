/*
 * Empty message type; it carries no data, only its type.
 */
namespace My3DBrowser.Messages
{
    public class JoystickDataChangedMessage
    {
    }
}
