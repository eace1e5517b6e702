/*
 * Wraps a labelled text field: DisplayName gets and sets the label, Set fills the value and note,
 * and Get returns the value's current text. Focusing or clicking into the field selects all of its
 * text.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    public partial class StringControl
    {
        public string DisplayName
        {
            get
            {
                return ValueName.Text;
            }
            set
            {
                ValueName.Text = value;
            }
        }

        public StringControl()
        {
            InitializeComponent();
        }

        public void Set(string value, string note = "")
        {
            Value.Text = value;
            // Because note defaults to an empty string, calling Set without a note clears any note
            // left by an earlier call.
            ValueNote.Text = note;
        }

        public string Get()
        {
            return Value.Text;
        }

        private void OnGotFocus(object sender, RoutedEventArgs e)
        {
            Value.SelectAll();
        }

        private void OnGotMouseCapture(object sender, MouseEventArgs e)
        {
            // Mouse capture also selects all, so a click highlights the whole value instead of
            // only placing the caret.
            Value.SelectAll();
        }
    }
}
