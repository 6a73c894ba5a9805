/*
 * Code-behind for the general tutorial's front overlay; its constructor only loads the XAML
 * layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;

namespace TutorialLogic.General
{
    public partial class Front : UserControl
    {
        public Front()
        {
            InitializeComponent();
        }
    }
}
