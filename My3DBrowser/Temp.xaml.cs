/*
 * Code-behind for a user control that only loads its XAML.
 */
using System.Windows.Controls;

namespace My3DBrowser
{
    public partial class Temp : UserControl
    {
        public Temp()
        {
            InitializeComponent();
        }
    }
}
