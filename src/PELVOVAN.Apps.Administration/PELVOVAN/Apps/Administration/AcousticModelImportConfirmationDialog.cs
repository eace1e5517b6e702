/*
 * Compares two acoustic models and their owners side by side before an import, marking each
 * differing property in both detail panels. A difference in language, device type or owner gender
 * disables the confirm button. A difference in adaptation material, version or logon name is only
 * marked. Confirm sets DialogResult to true and closes, while cancel closes without setting it.
 */
namespace PELVOVAN.Apps.Administration {
    using System.Windows;
    using PELVOVAN.CentralRepository;

    public sealed partial class AcousticModelImportConfirmationDialog : Window {
        private User firstOwner;

        private User secondOwner;

        private AcousticModel firstModel;

        private AcousticModel secondModel;

        public AcousticModelImportConfirmationDialog(User modelOwner1, User modelOwner2, AcousticModel model1, AcousticModel model2) {
            this.firstOwner = modelOwner1;
            this.secondOwner = modelOwner2;
            this.firstModel = model1;
            this.secondModel = model2;
            // The fields are assigned before InitializeComponent, but the detail controls are
            // filled only after it, because those controls exist only once the XAML has loaded.
            this.InitializeComponent();
            this.FirstModelDetails.FillDetailsReadOnly(this.firstModel);
            this.SecondModelDetails.FillDetailsReadOnly(this.secondModel);
            this.FirstUserDetails.FillDetailsReadOnly(this.firstOwner);
            this.SecondUserDetails.FillDetailsReadOnly(this.secondOwner);

            if (this.firstModel.Language != this.secondModel.Language) {
                this.FirstModelDetails.BlameLanguage(true, true);
                this.SecondModelDetails.BlameLanguage(true, true);
                this.ConfirmButton.IsEnabled = false;
            }

            if (this.firstModel.DeviceType != this.secondModel.DeviceType) {
                this.FirstModelDetails.BlameDevice(true, true);
                this.SecondModelDetails.BlameDevice(true, true);
                this.ConfirmButton.IsEnabled = false;
            }

            // For adaptation material and for version, equal values mark nothing. The third
            // argument is false when the first model has the larger value and true when the second
            // has, and both panels receive the same arguments.
            if (this.firstModel.MaterialUsedForAdaptation > this.secondModel.MaterialUsedForAdaptation) {
                this.FirstModelDetails.BlameMaterialUsedForAdaptation(true, false, false);
                this.SecondModelDetails.BlameMaterialUsedForAdaptation(true, false, false);
            } else if (this.secondModel.MaterialUsedForAdaptation > this.firstModel.MaterialUsedForAdaptation) {
                this.FirstModelDetails.BlameMaterialUsedForAdaptation(true, false, true);
                this.SecondModelDetails.BlameMaterialUsedForAdaptation(true, false, true);
            }

            if (this.firstModel.Version > this.secondModel.Version) {
                this.FirstModelDetails.BlameVersion(true, false, false);
                this.SecondModelDetails.BlameVersion(true, false, false);
            } else if (this.secondModel.Version > this.firstModel.Version) {
                this.FirstModelDetails.BlameVersion(true, false, true);
                this.SecondModelDetails.BlameVersion(true, false, true);
            }

            // A logon name difference is marked with false as the second argument and leaves
            // confirm enabled, unlike a gender difference.
            if (this.firstOwner.LogonName != this.secondOwner.LogonName) {
                this.FirstUserDetails.BlameLogonName(true, false);
                this.SecondUserDetails.BlameLogonName(true, false);
            }

            if (this.firstOwner.Gender != this.secondOwner.Gender) {
                this.FirstUserDetails.BlameGender(true, true);
                this.SecondUserDetails.BlameGender(true, true);
                this.ConfirmButton.IsEnabled = false;
            }
        }

        private void OnConfirmClick(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
            this.Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
