/*
 * A window that shows a warning: the constructor puts the label in the header and the text in the
 * message block.
 */
using System.Windows;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public partial class WarningBalloon : Window
    {
        public WarningBalloon(string label, string text)
        {
            InitializeComponent();
            txbMessage.Text = text;
            lblWarningHeader.Content = label;
        }
    }
}
