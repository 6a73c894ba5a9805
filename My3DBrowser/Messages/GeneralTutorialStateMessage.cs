/*
 * Carries a new general tutorial state and whether the user initiated it.
 */
using System;

namespace My3DBrowser.Messages
{
    public class GeneralTutorialStateMessage
    {
        public GeneralTutorialState NewState { get; set; }
        public Boolean UserInitiated { get; set; }
    }
}
