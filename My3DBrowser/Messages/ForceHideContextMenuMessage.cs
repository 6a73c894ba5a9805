/*
 * Message without any data; only its type has meaning.
 */
namespace My3DBrowser.Messages
{
    public class ForceHideContextMenuMessage
    {
    }
}
