namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for HeaderControl.xaml
    /// </summary>
    public partial class HeaderControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the HeaderControl class.
        /// </summary>
        public HeaderControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets DisplayName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // TextBlock.Text is already a string, so the ToString call returns the same value.
                return this.TextBlock.Text.ToString();
            }

            set
            {
                this.TextBlock.Text = value;
            }
        }
    }
}
