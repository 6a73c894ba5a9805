/*
 * Message describing an ended tutorial: which one, whether aborted or mandatory, and its last
 * step.
 */
using Common;

namespace My3DBrowser.Messages
{
    public class TutorialEndMessage
    {
        public TutorialType Tutorial { get; set; }
        public bool IsAborted { get; set; }
        public bool IsMandatory { get; set; }
        public int LastStep { get; set; }
    }
}
