using System;
using System.Windows.Controls;
using My3DBrowser.Messages;

namespace TutorialLogic
{
    /// <summary>
    /// Placeholder tutorial with no overlays or steps, so every input falls back to the base
    /// defaults.
    /// </summary>
    public class GeneralTutorial : TutorialBase
    {
        internal override Common.TutorialType Type
        {
            get { return Common.TutorialType.General; }
        }

        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
        }

        internal override void Begin(int initialStep)
        {
        }

        internal override void End(bool force = false)
        {
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
        }
    }
}
