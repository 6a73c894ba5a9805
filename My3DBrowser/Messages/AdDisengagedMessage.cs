/*
 * Empty message type; receivers can only react to its type.
 */
namespace My3DBrowser.Messages
{
    public class AdDisengagedMessage
    {
    }
}
