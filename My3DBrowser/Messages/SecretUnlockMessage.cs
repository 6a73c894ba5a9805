/*
 * Messenger message carrying a single on or off flag in State.
 */
using GalaSoft.MvvmLight.Messaging;

namespace My3DBrowser.Messages
{
    public class SecretUnlockMessage
    {
        public bool State { get; set; }
    }
}
