using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Interaction logic for LoadTextBlock.xaml
    /// </summary>
    public partial class LoadTextBlock : Window
    {
        public LoadTextBlock()
        {
            InitializeComponent();
        }

        public string TextBlockName { get; protected set; }

        public string TextBlockFilePath { get; protected set; }

        public List<string> Commands { get; protected set; }

        private void ButtonOK_Click(object sender, RoutedEventArgs e)
        {
            // These properties stay null unless OK is clicked; Cancel leaves them unset.
            this.TextBlockName = this.textBoxName.Text;
            this.TextBlockFilePath = this.textBoxFile.Text;
            this.Commands = new List<string>();
            // Split keeps empty entries, so "a;;b" gives three items and an empty box gives one
            // empty string.
            this.Commands.AddRange(this.textBoxCommands.Text.Split(';'));
            DialogResult = true;
            Close();
        }

        private void ButtonFileOpen_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog fileDlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension
            fileDlg.Filter = "RTF Files (*.rtf)|*.rtf";
            // Restores the working directory after the dialog closes, so relative paths elsewhere
            // stay valid.
            fileDlg.RestoreDirectory = true;

            // Display OpenFileDialog by calling ShowDialog method 
            Nullable<bool> result = fileDlg.ShowDialog();

            // Get the selected file name and display in a TxtBox 
            if (result == true)
            {
                // Only written when a file was chosen; cancelling keeps any typed path.
                textBoxFile.Text = fileDlg.FileName;
            }
        }
    }
}
