using Common;
using My3DBrowser.Core;
using System;
using My3DBrowser.Messages;
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic
{
    public class GeneralTutorial : TutorialBase
    {
        private GeneralTutorialState _currentStep = GeneralTutorialState.None;
        [VisualStateGroup]
        public GeneralTutorialState TutorialStep
        {
            get { return _currentStep; }
            // Raises only PropertyChanged; no TutorialStepChanged is sent for this tutorial.
            private set
            {
                if (_currentStep != value)
                {
                    _currentStep = value;
                    RaisePropertyChanged("TutorialStep");
                }
            }
        }

        internal override TutorialType Type
        {
            get
            {
                return TutorialType.General;
            }
        }

        /// <summary>
        /// Adds no overlays, so Cleanup has nothing to remove.
        /// </summary>
        internal override void Initialize(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
        }

        internal override void Begin(int initialStep = 0)
        {
            return;
        }

        /// <summary>
        /// Always reports a finished tutorial at step 0, even when forced.
        /// </summary>
        internal override void End(bool force = false)
        {
            RaiseTutorialEnded(false);
        }

        internal override void Cleanup(Panel frontSide, Panel topSide, Panel leftSide, Panel rightSide, Panel bottomSide, Panel globalSide)
        {
            return;
        }
    }
}
