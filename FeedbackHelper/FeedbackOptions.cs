/*
 * Declares an empty options class with no members or behavior.
 */
namespace FeedbackHelper
{
    public class FeedbackOptions
    {
    }
}
