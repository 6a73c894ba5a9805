/*
 * Message without properties; sending it carries only its type.
 */
namespace My3DBrowser.Messages
{
    public class LastPageWasEmptyMessage
    {
    }
}
