/*
 * Modal WPF dialog for choosing a position in milliseconds between 0 and WILength. The caller sets
 * WILength and WIPosition before showing it, Window_Loaded displays them, each text edit is
 * validated to enable or disable OK, and OK parses the text back into WIPosition.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class WorkingInstructionsDlg : Window
    {
        public WorkingInstructionsDlg()
        {
            InitializeComponent();
        }

        public long WILength
        {
            get; set;
        }

        public long WIPosition
        {
            get; set;
        }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            long wiPosition;
            // The parse result is ignored here; if parsing fails, wiPosition is left at 0.
            Int64.TryParse(textBoxPosition.Text, out wiPosition);
            WIPosition = wiPosition;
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
            labelCurrentLength.Content = WILength.ToString() + " ms";
            labelCurrentPosition.Content = WIPosition.ToString() + " ms";
            // Changing the text here raises TextChanged, which checks the starting value against
            // WILength.
            textBoxPosition.Text = WIPosition.ToString();
        }

        private void TextBoxPosition_TextChanged(object sender, TextChangedEventArgs e)
        {
            long wiPosition;
            bool valid = true;
            if (!Int64.TryParse(textBoxPosition.Text, out wiPosition))
            {
                valid = false;
            }
            // Zero and WILength are both allowed; with WILength 5000, "6000" turns the text red
            // and disables OK.
            if (wiPosition < 0 || wiPosition > WILength)
            {
                valid = false;
            }
            if (valid)
            {
                textBoxPosition.Foreground = new SolidColorBrush(Colors.Black);
                buttonOK.IsEnabled = true;
            }
            else
            {
                textBoxPosition.Foreground = new SolidColorBrush(Colors.Red);
                buttonOK.IsEnabled = false;
            }
        }
    }
}
