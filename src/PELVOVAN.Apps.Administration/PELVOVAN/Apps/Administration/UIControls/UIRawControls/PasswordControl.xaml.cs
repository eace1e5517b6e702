namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for PasswordControl.xaml
    /// </summary>
    public partial class PasswordControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the PasswordControl class.
        /// </summary>
        public PasswordControl()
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
                return this.ValueName.Text;
            }

            set
            {
                this.ValueName.Text = value;
            }
        }

        /// <summary>
        /// Method to set the password (init)
        /// </summary>
        /// <param name="initalValue">inital password value</param>
        public void Set(string initalValue)
        {
            // Setting the box directly replaces any password already typed.
            this.Value.Password = initalValue;
        }

        /// <summary>
        /// If user keyboards tab key into the field, check all the text automatically.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event</param>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything lets a new password replace the old one without deleting first.
            this.Value.SelectAll();
        }

        /// <summary>
        /// If user clicks on the text box field with the mouse, select all the text automatically.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event</param>
        private void OnGotMouseCapture(object sender, MouseEventArgs e)
        {
            this.Value.SelectAll();
        }
    }
}
