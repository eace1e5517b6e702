namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    /// <summary>
    /// Interaction logic for IntegerControl.xaml
    /// </summary>
    public partial class IntegerControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the IntegerControl class.
        /// </summary>
        public IntegerControl()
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
        /// Method to set the text.
        /// </summary>
        /// <param name="value">text value</param>
        public void Set(string value)
        {
            // The string is not checked here, so Get can later fail on text set through this
            // overload.
            this.Value.Text = value;
        }

        /// <summary>
        /// Method to set the text.
        /// </summary>
        /// <param name="value">integer value</param>
        public void Set(int value)
        {
            this.Value.Text = Convert.ToString(value);
        }

        /// <summary>
        /// Method to get the value.
        /// </summary>
        /// <returns>the integer value</returns>
        public int Get()
        {
            // Throws FormatException on empty or non-numeric text and OverflowException past Int32
            // range, e.g. "3000000000"; typed and pasted input is limited to digits but not to a
            // length or range.
            int val = Convert.ToInt32(this.Value.Text);
            return val;
        }

        /// <summary>
        /// check if text is allowed in the numeric control
        /// </summary>
        /// <param name="text2">the string</param>
        /// <returns>true if it is all digits</returns>
        private bool TextAllowed(string text2)
        {
            // Control characters pass so keys such as backspace are not blocked; an empty string
            // returns true.
            return Array.TrueForAll(text2.ToCharArray(), c => char.IsDigit(c) || char.IsControl(c));
        }

        /// <summary>
        /// If user keyboards tab key into the field, check all the text automatically.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event</param>
        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            // Selecting everything lets a new number replace the old one without deleting first.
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

        private void Value_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Marking the input handled drops non-digit keystrokes before they reach the text box.
            e.Handled = !this.TextAllowed(e.Text);
        }

        /// <summary>
        /// Pasting is allowed if string we are pasting is digits only..
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">the event argument</param>
        private void Value_Pasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only string data can be checked, so any other paste format is refused.
            if (e.DataObject.GetDataPresent(typeof(string)))
            {
                string text = (string)e.DataObject.GetData(typeof(string));

                if (!this.TextAllowed(text))
                {
                    // A single non-digit character, including a sign or a space, rejects the whole
                    // paste.
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
    }
}
