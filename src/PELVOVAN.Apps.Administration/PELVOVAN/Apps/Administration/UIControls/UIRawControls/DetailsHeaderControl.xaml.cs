namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for DetailsHeaderControl.xaml
    /// </summary>
    public partial class DetailsHeaderControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the DetailsHeaderControl class.
        /// </summary>
        public DetailsHeaderControl()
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
                // Returns the text shown in the section header; setting it replaces that text
                // directly.
                return this.TopTextBlock.Text;
            }

            set
            {
                this.TopTextBlock.Text = value;
            }
        }
    }
}
