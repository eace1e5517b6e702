/*
 * Shows an acoustic model's language, device type, adaptation material and version as disabled
 * fields, and tints a field's background to flag it. Red marks an error, yellow a warning and
 * green a better value; green applies only to material and version. The backgrounds captured at
 * construction let a flag be cleared back to the look defined in XAML.
 */
using PELVOVAN.CentralRepository;
using System.Windows.Controls;
using System.Windows.Media;

namespace PELVOVAN.Apps.Administration.UIControls
{
    /// <summary>
    /// Interaction logic for AcousticModelDetailsviewControl.xaml
    /// </summary>
    public partial class AcousticModelDetailsviewControl : UserControl
    {
        private Brush _languageBackground;
        private Brush _deviceBackground;
        private Brush _materialBackground;
        private Brush _versionBackground;

        private Brush _errorBackground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        private Brush _warningBackground = new SolidColorBrush(Color.FromRgb(255, 255, 0));
        private Brush _betterValueBackground = new SolidColorBrush(Color.FromRgb(0, 255, 0));

        public AcousticModelDetailsviewControl()
        {
            this.InitializeComponent();

            // Insert code required on object creation below this point.
            this._languageBackground = this.SpeechRecognitionLanguage.Background;
            this._deviceBackground = this.DeviceType.Background;
            this._materialBackground = this.MaterialUsedForAdaptation.Background;
            this._versionBackground = this.Version.Background;
        }

        public void SetTopHeader(string nameOfDetailsItem)
        {
            this.TopHeader.TopTextBlock.Text = nameOfDetailsItem;
        }

        public void FillDetailsReadOnly(AcousticModel am)
        {
            // Each field is filled and then disabled, so the control only displays the model and
            // takes no edits.
            this.SpeechRecognitionLanguage.Set(am.Language.ToString(), string.Empty);
            this.SpeechRecognitionLanguage.IsEnabled = false;
            this.DeviceType.Set(am.DeviceType.ToString(), string.Empty);
            this.DeviceType.IsEnabled = false;
            this.MaterialUsedForAdaptation.Set(am.MaterialUsedForAdaptation.ToString(), string.Empty);
            this.MaterialUsedForAdaptation.IsEnabled = false;
            this.Version.Set(am.Version.ToString(), string.Empty);
            this.Version.IsEnabled = false;
        }

        /// <summary>
        /// With blame false the saved background returns and error is ignored; otherwise error
        /// picks red and no error picks yellow.
        /// </summary>
        public void BlameLanguage(bool blame = true, bool error = false)
        {
            this.SpeechRecognitionLanguage.Background
                = blame ? (error ? _errorBackground : _warningBackground) : _languageBackground;
        }

        public void BlameDevice(bool blame = true, bool error = false)
        {
            this.DeviceType.Background
                = blame ? (error ? _errorBackground : _warningBackground) : _deviceBackground;
        }

        public void BlameMaterialUsedForAdaptation(bool blame = true, bool error = false, bool betterValue = false)
        {
            // Error takes precedence over betterValue: (true, true, true) gives red, (true, false,
            // true) gives green, and (true) alone gives yellow.
            this.MaterialUsedForAdaptation.Background
                = blame ? (error ? _errorBackground : (betterValue ? _betterValueBackground : _warningBackground)) : _materialBackground;
        }

        public void BlameVersion(bool blame = true, bool error = false, bool betterValue = false)
        {
            this.Version.Background
                = blame ? (error ? _errorBackground : (betterValue ? _betterValueBackground : _warningBackground)) : _versionBackground;
        }
    }
}
