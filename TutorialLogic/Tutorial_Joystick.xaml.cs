/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic
{
    public partial class Tutorial_Joystick : UserControl
    {
        public Tutorial_Joystick()
        {
            InitializeComponent();
        }
    }
}
