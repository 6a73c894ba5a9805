/*
 * Code-behind that only loads the control's XAML-defined content.
 */
using System.Windows;
using System.Windows.Controls;

namespace TutorialLogic.General
{
    public partial class Tutorial_Hand : UserControl
    {
        public Tutorial_Hand()
        {
            InitializeComponent();
        }
    }
}
