/*
 * Carries no data; sending it is the whole signal.
 */
namespace My3DBrowser.Messages
{
    public class FavouriteSelectedMessage
    {
    }
}
