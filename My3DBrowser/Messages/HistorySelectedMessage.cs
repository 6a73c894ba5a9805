/*
 * Empty message class with no properties; only its type matters.
 */
namespace My3DBrowser.Messages
{
    public class HistorySelectedMessage
    {
    }
}
