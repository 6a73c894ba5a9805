/*
 * Code-behind for a user control whose constructor only loads its XAML layout.
 */
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic.DeviceFlick
{
    public partial class Bottom : UserControl
    {
        public Bottom()
        {
            InitializeComponent();
        }
    }
}
