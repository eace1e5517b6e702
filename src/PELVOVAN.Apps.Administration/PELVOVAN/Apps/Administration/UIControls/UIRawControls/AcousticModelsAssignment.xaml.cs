using System.Collections.Generic;

namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    /// <summary>
    /// The acoustic model slots of a user, one SingleAcousticModelAssignment each.
    /// </summary>
    public partial class AcousticModelsAssignment
    {
        public AcousticModelsAssignment()
        {
            InitializeComponent();
        }

        public SpeechLanguageDeviceCallback ExportEventHandler { get; set; }

        public SpeechLanguageDeviceHandler ImportEventHandler { get; set; }

        /// <summary>
        /// Shows the selections; the saved selection of the same language and device decides
        /// whether export and import are offered.
        /// </summary>
        public void Set(List<AcousticModelSelection> selections, List<AcousticModelSelection> savedSelections)
        {
            Assignments.Children.Clear();
            if (selections == null)
            {
                return;
            }
            foreach (AcousticModelSelection selection in selections)
            {
                AcousticModelSelection saved = savedSelections == null
                    ? null
                    : savedSelections.Find(s => s.GetLanguage() == selection.GetLanguage() && s.GetDevice() == selection.GetDevice());
                Assignments.Children.Add(new SingleAcousticModelAssignment(selection, ExportEventHandler, ImportEventHandler, saved));
            }
        }

        public List<AcousticModelSelection> GetAcousticModelAssignments()
        {
            List<AcousticModelSelection> selections = new List<AcousticModelSelection>();
            foreach (SingleAcousticModelAssignment assignment in Assignments.Children)
            {
                selections.Add(assignment.GetAcousticModelAssignment());
            }
            return selections;
        }

        public bool SomethingAssigned()
        {
            return GetAcousticModelAssignments().Exists(s => s.IsAssigned());
        }
    }
}
