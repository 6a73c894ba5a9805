/*
 * Empty messenger message; its type alone is the signal.
 */
using GalaSoft.MvvmLight.Messaging;

namespace My3DBrowser.Messages
{
    public class ActivateSPPMessage
    {
    }
}
