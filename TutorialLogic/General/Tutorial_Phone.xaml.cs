/*
 * Code-behind for the general tutorial's phone control. Its constructor only loads the XAML
 * layout, and no event handlers are defined in this code.
 */
using System.Windows;
using System.Windows.Controls;
using Common;
using GestureEventArgs = System.Windows.Input.GestureEventArgs;
using ManipulationStartedEventArgs = System.Windows.Input.ManipulationStartedEventArgs;
using Point = System.Windows.Point;

namespace TutorialLogic.General
{
    public partial class Tutorial_Phone : UserControl
    {
        public Tutorial_Phone()
        {
            InitializeComponent();
        }
    }
}
