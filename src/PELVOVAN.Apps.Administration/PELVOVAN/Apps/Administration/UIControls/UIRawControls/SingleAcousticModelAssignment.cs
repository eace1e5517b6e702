/*
 * Shows one acoustic model selection as a row: the constructor copies its language text, device,
 * materials, version and assigned flag into the child controls and keeps the selection object. The
 * checkbox handlers write the assigned flag back into that same object, which
 * GetAcousticModelAssignment later returns. Import and export buttons call the supplied delegates
 * with the language and device captured at construction.
 */
using System.Windows.Controls;
using PELVOVAN.CentralRepository;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    public partial class SingleAcousticModelAssignment : UserControl
    {
        private AcousticModelSelection _acousticModelAssignment;
        private SpeechLanguageDeviceCallback _exportEventhandler;
        private SpeechLanguageDeviceHandler _importEventhandler;
        private SpeechRecognitionLanguage _language;
        private InputDevice _device;

        public SingleAcousticModelAssignment(AcousticModelSelection ama, SpeechLanguageDeviceCallback exportEventHandler, SpeechLanguageDeviceHandler importEventHandler, AcousticModelSelection originalAma)
        {
            _exportEventhandler = exportEventHandler;
            _importEventhandler = importEventHandler;
            InitializeComponent();
            _acousticModelAssignment = ama;

            // Language and device are stored in fields so that later clicks pass the values from
            // construction, without reading the selection again.
            AMLanguage.Text = ama.GetLanguageText().ToString();
            _language = ama.GetLanguage();
            _device = ama.GetDevice();
            AMDevice.Text = ama.GetDevice().ToString();
            AMMaterialUsed.Text = ama.GetMaterialsUsed().ToString();
            AMVersion.Text = ama.GetModelVersion().ToString();
            AMSelected.IsChecked = ama.IsAssigned();

            // Both buttons use the same condition, and it short-circuits: a null originalAma
            // disables both without calling IsAssigned, and an unassigned one also disables both.
            AMExport.IsEnabled = (originalAma != null && originalAma.IsAssigned());
            AMImport.IsEnabled = (originalAma != null) && originalAma.IsAssigned();
        }

        public AcousticModelSelection GetAcousticModelAssignment()
        {
            return _acousticModelAssignment;
        }

        private void AMSelected_Checked(object sender, System.Windows.RoutedEventArgs e)
        {
            // The flag changes only when the event source is a CheckBox, so a routed event from
            // another source leaves the selection untouched.
            CheckBox cbx = e.Source as CheckBox;

            if (cbx != null)
            {
                _acousticModelAssignment.SetAssigned(true);
            }
        }

        private void AMSelected_Unchecked(object sender, System.Windows.RoutedEventArgs e)
        {
            CheckBox cbx = e.Source as CheckBox;

            if (cbx != null)
            {
                _acousticModelAssignment.SetAssigned(false);
            }
        }

        private void AMImport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no import delegate supplied, the click does nothing.
            if (_importEventhandler != null)
            {
                _importEventhandler(_language, _device);
            }
        }

        private void AMExport_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // With no export delegate supplied, the click does nothing.
            if (_exportEventhandler != null)
            {
                _exportEventhandler(_language, _device);
            }
        }
    }
}
