/*
 * Empty messenger message; FavouritesPage sends it from the reload image.
 */
using GalaSoft.MvvmLight.Messaging;

namespace My3DBrowser.Messages
{
    public class RefreshRequestedMessage
    {
    }
}
