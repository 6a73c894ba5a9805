/*
 * Code-behind for the edge-grab top overlay. Its constructor only loads the XAML layout, and no
 * other logic is defined here.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TutorialLogic.EdgeGrab
{
    public partial class Top : UserControl
    {
        public Top()
        {
            // Required to initialize variables
            InitializeComponent();
        }
    }
}
