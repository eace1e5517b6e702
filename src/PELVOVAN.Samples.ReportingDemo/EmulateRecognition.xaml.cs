/*
 * Collects a text string from the user in a dialog and hands it back through ActiveText when OK is
 * pressed. The combo box lists recently entered strings from the application settings, and
 * choosing one copies it into the text box. The grid shows a legend of spoken phrases next to the
 * text to type for them, and double-clicking a row inserts that text at the caret. On OK the
 * string is moved to the front of the saved recent list, the settings are saved and the dialog
 * closes with DialogResult true, while TextChanged keeps OK disabled until the text holds
 * something other than spaces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Specialized;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for EmulateRecognition.xaml
    /// </summary>
    public partial class EmulateRecognition : Window
    {
        /// <summary>
        /// Stays null until OK is clicked, so a caller reading ActiveText after a cancelled dialog
        /// gets null.
        /// </summary>
        private string _activeText;

        public EmulateRecognition()
        {
            InitializeComponent();

            // set source for recently used 
            comboBoxRecent.ItemsSource = Properties.Settings.Default.RecentEmulateRecognitionStrings;

            // set source for poor-man's legend
            List<LegendInfoPair> source = new List<LegendInfoPair>();
            source.Add(new LegendInfoPair("period/fullstop", ".\\full-stop"));
            source.Add(new LegendInfoPair("comma", ",\\comma"));
            source.Add(new LegendInfoPair("colon", ":\\colon"));
            source.Add(new LegendInfoPair("question mark", "?\\question-mark"));
            source.Add(new LegendInfoPair("exclamation mark", "!\\exclamation-mark"));
            source.Add(new LegendInfoPair("question mark", "?\\question-mark"));
            source.Add(new LegendInfoPair("line break", "new-line"));
            source.Add(new LegendInfoPair("new paragraph", "new-paragraph"));
            source.Add(new LegendInfoPair("command & control", "<pause>"));
            dataGrid1.ItemsSource = source;
           
        }

        public string ActiveText
        {
            get
            {
                return _activeText;
            }
            private set
            {
                _activeText = value;
            }
        }

        private void DataGrid_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // pair is null when no row is selected, and the double-click then changes nothing.
            LegendInfoPair pair = (sender as DataGrid).SelectedValue as LegendInfoPair; 
           
            if(pair != null)
            { 
                int currentIndex = tbxEmuRec.CaretIndex;
                // The leading space keeps the inserted token apart from the word before it; with
                // "hello" and the caret at 5, inserting " new-line" (9 characters) gives "hello
                // new-line" and the caret moves to 14, just after the insert.
                string textToInsert = " "+pair.Enter;
                tbxEmuRec.Text = tbxEmuRec.Text.Insert(currentIndex, textToInsert);
                // Focus goes back to the text box after the grid click so typing continues at the
                // new caret position.
                tbxEmuRec.Focus();
                tbxEmuRec.CaretIndex = currentIndex + textToInsert.Length;
            }
        }

        private void Button_OK_Click(object sender, RoutedEventArgs e)
        {
            ActiveText = tbxEmuRec.Text;

            // update application's settings with recently used 
            StringCollection recent = Properties.Settings.Default.RecentEmulateRecognitionStrings;
            // The setting is null while nothing has been saved yet; an existing copy of the text
            // is removed so it appears only once, then it goes to the front, e.g. ["b","a"] with
            // "a" confirmed becomes ["a","b"].
            if (recent == null)
            {
                recent = new StringCollection();
            }
            else if (recent.Contains(ActiveText))
            {
                recent.Remove(ActiveText);
            }
            recent.Insert(0, ActiveText);
            // Assigned back because a new collection may have been created above; Save writes it
            // to the user settings.
            Properties.Settings.Default.RecentEmulateRecognitionStrings = recent;
            Properties.Settings.Default.Save();

            // Setting DialogResult closes a window shown with ShowDialog.
            DialogResult = true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            comboBoxRecent.SelectedIndex = 0;  // activates also present text into text box via the "ComboBoxRecent_SelectionChanged" method
            tbxEmuRec.Text = comboBoxRecent.Text;
            tbxEmuRec.Focus();
            // Selecting all lets typing replace the recalled text.
            tbxEmuRec.SelectAll();
        }

        private void ComboBoxRecent_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // AddedItems is empty when the selection is cleared, and the text box then keeps its
            // text.
            if (e.AddedItems.Count > 0)
            {
                tbxEmuRec.Text = e.AddedItems[0].ToString();
                tbxEmuRec.Focus();
                tbxEmuRec.SelectAll();
            }
        }

        private void TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            // Only spaces are stripped, so "   " disables OK, while tabs or line breaks still
            // count as content.
            string emuText = tbxEmuRec.Text.Replace(" ", string.Empty);
            if (emuText != string.Empty) buttonOK.IsEnabled = true;
            else buttonOK.IsEnabled = false;
        }

        /// <summary>
        /// One legend row: ToEmulate is the description shown, Enter is the text inserted into the
        /// text box.
        /// </summary>
        public class LegendInfoPair
        {
            public LegendInfoPair(string toemulate, string enter)
            {
                this.ToEmulate = toemulate;
                this.Enter = enter;
            }
            public string ToEmulate { get; set; }
            public string Enter { get; set; }
        }
    }
}
