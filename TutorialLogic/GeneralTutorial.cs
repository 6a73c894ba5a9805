/*
 * Implements the general tutorial type, whose lifecycle methods are empty except End, which
 * reports a normal completion.
 */
using System;
using System.Windows.Controls;
using My3DBrowser.Core;
using My3DBrowser.Messages;

namespace TutorialLogic
{
    /// <summary>
    /// Placeholder tutorial with no overlays and no step changes, so every input falls back to the
    /// base defaults.
    /// </summary>
    public partial class GeneralTutorial : TutorialBase
    {
        /// <summary>
        /// Starts at None. The setter is private and this class never assigns it, so the value
        /// stays None.
        /// </summary>
        private GeneralTutorialState _currentStep = GeneralTutorialState.None;
        [VisualStateGroup]
        public GeneralTutorialState TutorialStep
        {
            get { return _currentStep; }
            private set
            {
                if (_currentStep != value)
                {
                    _currentStep = value;
                    // Raises only a property change; unlike the other tutorials it does not raise
                    // TutorialStepChanged.
                    RaisePropertyChanged("TutorialStep");
                }
            }
        }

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
            // Always reports an end that is not aborted, with step 0, even when force is true.
            RaiseTutorialEnded(false, 0);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
        }
    }
}
