using System.Windows.Controls;

namespace SuperBrowser.UI.TipsPage
{
    /// <summary>
    /// The tips face; the main page adds it to the bottom of the cube the first time that face is
    /// reached.
    /// </summary>
    public partial class TipsPageControl : UserControl
    {
        public TipsPageControl()
        {
            InitializeComponent();
        }
    }
}
