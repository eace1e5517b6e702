using System;
using System.Windows;
using Microsoft.Win32;
using PELVOVAN.Reporting.Interfaces;
using PELVOVAN.Samples.ReportingDemo.Properties;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Asks for the edit control, the layout and an optional initial template of a new document.
    /// Shown modally its choice ends with DialogResult; shown modeless (with the reporting
    /// instance) it reports the choice through LayoutSelected and the owner closes it.
    /// </summary>
    public partial class NewDocument : Window
    {
        /// <summary>
        /// SEC: single edit control, MEC: multiple edit controls, MFS: multiple fields, Custom: a
        /// layout file of the user's choice.
        /// </summary>
        public enum LayoutType
        {
            SEC,
            MEC,
            MFS,
            Custom
        }

        private readonly IReporting _reporting;

        public event LayoutSelectedEventHandler LayoutSelected;

        public NewDocument()
        {
            InitializeComponent();
            // The last choice made is offered again.
            ControlDescription.Type controlType;
            if (Enum.TryParse(Settings.Default.NewDocumentControl, out controlType))
                EditControlType = controlType;
            LayoutType layout;
            if (Enum.TryParse(Settings.Default.NewDocumentSetting, out layout))
                Layout = layout;
        }

        /// <summary>
        /// The layout chooser opened by the voice command "new report": the choice can also be
        /// made by voice (CommandAndControlRules).
        /// </summary>
        public NewDocument(IReporting reporting)
            : this()
        {
            _reporting = reporting;
            _reporting.CommandEvent += Reporting_CommandEvent;
            Closed += (sender, e) => _reporting.CommandEvent -= Reporting_CommandEvent;
        }

        private void Reporting_CommandEvent(object sender, PELVOVAN.Reporting.CommandEventArgs args)
        {
            switch ((CommandAndControlRules)args.RuleId)
            {
                case CommandAndControlRules.NewReportSingle:
                    radioSEC.IsChecked = true;
                    break;
                case CommandAndControlRules.NewReportMulti:
                    radioMEC.IsChecked = true;
                    break;
                case CommandAndControlRules.NewReportMedical:
                    radioMFS.IsChecked = true;
                    break;
                case CommandAndControlRules.NewReportCustom:
                    radioCustom.IsChecked = true;
                    break;
                case CommandAndControlRules.NewReportOk:
                    ButtonOk_Click(this, null);
                    break;
                case CommandAndControlRules.NewReportCancel:
                    Close();
                    break;
            }
        }

        public ControlDescription.Type EditControlType { get; set; }

        public LayoutType Layout { get; set; }

        public string LayoutFile { get; set; }

        public string InitialTemplateFile { get; set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            radioRichTextBox.IsChecked = EditControlType == ControlDescription.Type.WPF_RichTextBox;
            radioDXRichEdit.IsChecked = EditControlType == ControlDescription.Type.DX_RichEdit;
            radioWord.IsChecked = EditControlType == ControlDescription.Type.MicrosoftWord;
            radioOutlook.IsChecked = EditControlType == ControlDescription.Type.MicrosoftOutlook;

            radioSEC.IsChecked = Layout == LayoutType.SEC;
            radioMEC.IsChecked = Layout == LayoutType.MEC;
            radioMFS.IsChecked = Layout == LayoutType.MFS;
            radioCustom.IsChecked = Layout == LayoutType.Custom;

            textBoxLayoutFile.Text = LayoutFile ?? string.Empty;
            textBoxTemplateFile.Text = InitialTemplateFile ?? string.Empty;
        }

        private void BrowseLayoutFile_Click(object sender, RoutedEventArgs e)
        {
            var openFile = new OpenFileDialog { Filter = "Layout Files (*.xml)|*.xml|All Files (*.*)|*.*", RestoreDirectory = true };
            if (openFile.ShowDialog() == true)
            {
                textBoxLayoutFile.Text = openFile.FileName;
                radioCustom.IsChecked = true;
            }
        }

        private void BrowseTemplateFile_Click(object sender, RoutedEventArgs e)
        {
            var openFile = new OpenFileDialog { Filter = "Rich Text Files (*.rtf)|*.rtf|All Files (*.*)|*.*", RestoreDirectory = true };
            if (openFile.ShowDialog() == true)
            {
                textBoxTemplateFile.Text = openFile.FileName;
            }
        }

        private void ButtonCancel_Click(object sender, RoutedEventArgs e)
        {
            // Also closes the window when it is shown modeless.
            Close();
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            if (radioDXRichEdit.IsChecked == true)
                EditControlType = ControlDescription.Type.DX_RichEdit;
            else if (radioWord.IsChecked == true)
                EditControlType = ControlDescription.Type.MicrosoftWord;
            else if (radioOutlook.IsChecked == true)
                EditControlType = ControlDescription.Type.MicrosoftOutlook;
            else
                EditControlType = ControlDescription.Type.WPF_RichTextBox;

            if (radioMEC.IsChecked == true)
                Layout = LayoutType.MEC;
            else if (radioMFS.IsChecked == true)
                Layout = LayoutType.MFS;
            else if (radioCustom.IsChecked == true)
                Layout = LayoutType.Custom;
            else
                Layout = LayoutType.SEC;

            if (Layout == LayoutType.Custom && string.IsNullOrEmpty(textBoxLayoutFile.Text))
            {
                MessageBox.Show("Please choose a layout file.");
                return;
            }

            LayoutFile = textBoxLayoutFile.Text;
            InitialTemplateFile = textBoxTemplateFile.Text;

            if (LayoutSelected != null)
            {
                // Shown modeless: the owner takes the choice and closes the window.
                LayoutSelected(this, EventArgs.Empty);
            }
            else
            {
                DialogResult = true;
            }
        }
    }
}
