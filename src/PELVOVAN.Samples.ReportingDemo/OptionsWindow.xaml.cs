using System;
using System.Linq;
using System.Windows;
using PELVOVAN.Reporting;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// Lets the user choose the recording and playback device, the playback options and the UI
    /// language. The choice is handed back through the properties when the dialog returns true;
    /// the playback options object given in is changed only on OK.
    /// </summary>
    public partial class OptionsWindow : Window
    {
        public OptionsWindow()
        {
            InitializeComponent();
            comboBoxUILanguage.ItemsSource = Enum.GetValues(typeof(UILanguages));
        }

        public RecordingDevice RecordingDevice { get; set; }

        public PlaybackDevice PlaybackDevice { get; set; }

        public PlaybackOptions PlaybackOptions { get; set; }

        public UILanguages UILanguage { get; set; }

        /// <summary>
        /// Lists the devices present now again (e.g. after a remote session switched the audio
        /// endpoints), keeping the selection where the device is still there.
        /// </summary>
        public void Refresh()
        {
            var recordingDevices = RecordingDevice.EnumerateCompliantDevices().ToList();
            var playbackDevices = PlaybackDevice.EnumerateCompliantDevices().ToList();
            var selectedRecording = comboBoxRecordingDevice.SelectedItem as RecordingDevice ?? RecordingDevice;
            var selectedPlayback = comboBoxPlaybackDevice.SelectedItem as PlaybackDevice ?? PlaybackDevice;

            comboBoxRecordingDevice.ItemsSource = recordingDevices;
            comboBoxPlaybackDevice.ItemsSource = playbackDevices;
            if (selectedRecording != null)
                comboBoxRecordingDevice.SelectedItem = recordingDevices.FirstOrDefault(d => d.Name == selectedRecording.Name && d.Description == selectedRecording.Description);
            if (selectedPlayback != null)
                comboBoxPlaybackDevice.SelectedItem = playbackDevices.FirstOrDefault(d => d.Name == selectedPlayback.Name && d.Description == selectedPlayback.Description);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Refresh();
            if (PlaybackOptions != null)
            {
                checkBoxSynchronizeWithTextCursor.IsChecked = PlaybackOptions.SynchronizeWithTextCursor;
                textBoxAudioBackspace.Text = PlaybackOptions.AudioBackspaceInterval.ToString();
            }
            comboBoxUILanguage.SelectedItem = UILanguage;
        }

        private void ButtonOk_Click(object sender, RoutedEventArgs e)
        {
            ulong audioBackspace = 0;
            if (PlaybackOptions != null && !ulong.TryParse(textBoxAudioBackspace.Text, out audioBackspace))
            {
                MessageBox.Show("Please enter the audio backspace interval in milliseconds.");
                return;
            }

            RecordingDevice = comboBoxRecordingDevice.SelectedItem as RecordingDevice;
            PlaybackDevice = comboBoxPlaybackDevice.SelectedItem as PlaybackDevice;
            if (PlaybackOptions != null)
            {
                PlaybackOptions.SynchronizeWithTextCursor = checkBoxSynchronizeWithTextCursor.IsChecked == true;
                PlaybackOptions.AudioBackspaceInterval = audioBackspace;
            }
            if (comboBoxUILanguage.SelectedItem != null)
                UILanguage = (UILanguages)comboBoxUILanguage.SelectedItem;

            DialogResult = true;
        }
    }
}
