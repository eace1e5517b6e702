/*
 * Fill puts the same header text into both TopTextBlock and TopTextBlockShadow so the two always
 * match, and passes the sign to AppIcon.
 */
using System.Windows;
using System.Windows.Controls;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    public partial class TopHeaderControl
    {
        public TopHeaderControl()
        {
            InitializeComponent();
        }

        public void Fill(string header, string sign)
        {
            TopTextBlock.Text = header;
            TopTextBlockShadow.Content = header;
            AppIcon.SetText(sign);
        }
    }
}
