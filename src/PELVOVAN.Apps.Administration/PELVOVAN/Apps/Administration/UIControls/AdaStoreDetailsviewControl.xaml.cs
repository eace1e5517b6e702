/*
 * WPF user control that shows one adaptation store object as a header plus a set of rows. Each row
 * gets its text through Set with an empty second argument. A null object blanks the header and
 * every row. SetFocusElement puts keyboard focus on the reporting group row.
 */
using PELVOVAN.Apps.Administration.UIControls.UIRawControls;
using System.Windows.Controls;
using System;

namespace PELVOVAN.Apps.Administration.UIControls
{
    /// <summary>
    /// Interaction logic for AdaStoreDetailsviewControl.xaml
    /// </summary>
    public partial class AdaStoreDetailsviewControl : UserControl
    {
        public AdaStoreDetailsviewControl()
        {
            // Loads the XAML and assigns the named elements used below, so it must run before any
            // other method touches them.
            InitializeComponent();
        }

        public void SetItemName(string nameOfDetailsItem)
        {
            this.TopHeader.DisplayName = nameOfDetailsItem;
        }

        public void UpdateDetailsviewControl(AdaptationManager.AdaptationStoreObject adaStoreWrapper)
        {
            if (adaStoreWrapper != null)
            {
                // The header shows the object's Id as text.
                this.SetItemName(adaStoreWrapper.Id.ToString());

                this.SpeechDocID.Set(adaStoreWrapper.SpeechDocumentId.ToString(), String.Empty);
                this.JobLanguage.Set(adaStoreWrapper.Language.ToString(), String.Empty);
                // Both timestamps are converted to UTC before formatting, so they display in the
                // same time base whatever zone they were stored in.
                this.SubmitDate.Set(adaStoreWrapper.SubmitDate.ToUniversalTime().ToString(), String.Empty);
                this.LastChange.Set(adaStoreWrapper.LastStatusChange.ToUniversalTime().ToString(), String.Empty);
                this.State.Set(adaStoreWrapper.Status.ToString(), String.Empty);
                this.User.Set(adaStoreWrapper.User, String.Empty);
                this.ReportingGroup.Set(adaStoreWrapper.ReportingGroup, String.Empty);
                this.DeviceTyp.Set(adaStoreWrapper.DeviceTyp.ToString(), String.Empty);
                this.DataColl.Set(adaStoreWrapper.DataCollection.ToString(), String.Empty);
                this.Type.Set(adaStoreWrapper.Type.ToString(), String.Empty);
            }
            else
            {
                // Clearing every row and the header keeps the previous object's values from
                // remaining visible.
                this.SetItemName(String.Empty);
                this.SpeechDocID.Set(String.Empty, String.Empty);
                this.JobLanguage.Set(String.Empty, String.Empty);
                this.SubmitDate.Set(String.Empty, String.Empty);
                this.LastChange.Set(String.Empty, String.Empty);
                this.State.Set(String.Empty, String.Empty);
                this.User.Set(String.Empty, String.Empty);
                this.ReportingGroup.Set(String.Empty, String.Empty);
                this.DeviceTyp.Set(String.Empty, String.Empty);
                this.DataColl.Set(String.Empty, String.Empty);
                this.Type.Set(String.Empty, String.Empty);
            }
        }

        public void SetFocusElement()
        {
            this.ReportingGroup.Focus();
        }

        public bool CheckIfValidInput()
        {
            // Returns true unconditionally, so callers always treat this control's input as valid.
            return true;
        }
    }
}
