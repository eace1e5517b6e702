/*
 * Edits a cut range for the caller, in milliseconds. The caller sets CutStart, CutEnd, WILength
 * and WIPosition before showing the window, and Window_Loaded copies them into the text boxes and
 * labels. Each text box's TextChanged handler checks its own value against 0..WILength and records
 * the result in a flag, and UpdateOKButtonState enables OK only when both flags hold. OK parses
 * both boxes again, rejects a range whose end is not greater than its start, and otherwise stores
 * the values and closes with DialogResult true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for WorkingInstructionsCutDlg.xaml
    /// </summary>
    public partial class WorkingInstructionsCutDlg : Window
    {
        // flags to control enabled state of OK button
        private bool _fromOK = false;
        private bool _toOK = false;

        public WorkingInstructionsCutDlg()
        {
            InitializeComponent();
        }

        public long CutStart
        {
            get;
            set;    
        }

        public long CutEnd
        {
            get;
            set;
        }

        /// <summary>
        /// Upper bound for both text boxes; a value equal to it is still accepted.
        /// </summary>
        public long WILength
        {
            get;
            set;
        }

        /// <summary>
        /// Only displayed on load; it takes no part in validation.
        /// </summary>
        public long WIPosition
        {
            get;
            set;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            long val;
            // If parsing fails, val is left at 0, so an unparsable box counts as a start of 0.
            long.TryParse(textBoxFrom.Text, out val);

            long val2;
            long.TryParse(textBoxTo.Text, out val2);

            // Equal values are refused too: from 300 and to 300 fail here, as do 500 and 200, and
            // the dialog closes with DialogResult false.
            if (val >= val2)
            {
                MessageBox.Show("The values for start and end must be different and end must be greater than start.", "Error");
                this.DialogResult = false;
                this.Close();
                return;
            }

            // The properties change only on success, so the caller reads them after a true result.
            this.CutStart = val;
            this.CutEnd = val2;

            this.DialogResult = true;
            this.Close();
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            textBoxFrom.Text = CutStart.ToString();
            textBoxTo.Text = CutEnd.ToString();

            labelCurrentLength.Content = WILength.ToString()+" ms";
            labelCurrentPosition.Content = WIPosition.ToString() +" ms";

            // Set after the texts are assigned, so the dialog opens with OK enabled whatever the
            // TextChanged handlers found for the initial values.
            _fromOK = true;
            _toOK = true;

            UpdateOKButtonState();
        }

        private void TextBoxFrom_TextChanged(object sender, TextChangedEventArgs e)
        {
            long from;

            // Despite its name, this stays true only while the text is valid; each failed check
            // sets it false.
            bool inputError = true;

            // TryParse() will ensure the text entered is a number
            if (!long.TryParse(textBoxFrom.Text, out from))
            {
                inputError = false;
            }

            // now check if in range
            

            if (from < 0 || from > WILength)
            {
                // For a WILength of 1000, 1000 passes but -1 and 1001 turn the text red.
                inputError = false;
            }

            if (inputError == false)
            {
                textBoxFrom.Foreground = new SolidColorBrush(Colors.Red);
                _fromOK = false;
            }
            else
            {
                textBoxFrom.Foreground = new SolidColorBrush(Colors.Black);
                _fromOK = true;
            }

            UpdateOKButtonState();
        }

        private void TextBoxTo_TextChanged(object sender, TextChangedEventArgs e)
        {
            long to;

            bool inputError = true;

            // TryParse() will ensure the text entered is a number
            if (!long.TryParse(textBoxTo.Text, out to))
            {
                inputError = false;
            }

            // now check if in range

            if (to < 0 || to > WILength)
            {
                inputError = false;
            }

            if (inputError == false)
            {
                textBoxTo.Foreground = new SolidColorBrush(Colors.Red);
                _toOK = false;
            }
            else
            {
                textBoxTo.Foreground = new SolidColorBrush(Colors.Black);
                _toOK = true;
            }

            UpdateOKButtonState();
        }


        /// <summary>
        /// Both flags must hold, so one bad box disables OK.
        /// </summary>
        private void UpdateOKButtonState()
        {
            if (_fromOK && _toOK)
            {
                buttonOK.IsEnabled = true;
            }
            else
            {
                buttonOK.IsEnabled = false;
            }
        }
    }
}
