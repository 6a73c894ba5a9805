/*
 * Code-behind that only loads this joystick overlay's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using System.Windows.Media.Animation;

namespace TutorialLogic.Joystick
{
    public partial class Right : UserControl
    {
        public Right()
        {
            InitializeComponent();
        }
    }
}
