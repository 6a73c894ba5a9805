/*
 * Message naming a tutorial to start; the constructor sets IsMandatory to true unless the sender
 * clears it.
 */
using Common;

namespace My3DBrowser.Messages
{
    public class TutorialStartMessage
    {
        public TutorialStartMessage() { IsMandatory = true; }
        public TutorialType TutorialToStart { get; set; }
        public bool IsMandatory { get; set; }
    }
}
