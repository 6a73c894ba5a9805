/*
 * Empty message type with no fields; only its type matters.
 */
namespace My3DBrowser.Messages
{
    public class MobilizerModeChangedMessage
    {
    }
}
