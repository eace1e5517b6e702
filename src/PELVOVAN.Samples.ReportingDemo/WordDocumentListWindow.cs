/*
 * Lets the user pick one item from a caller-supplied list of Word documents or Outlook inspectors
 * and hands the chosen object back. Setting Documents picks the mode from the first element's type
 * and binds only display names (document Name or inspector Caption) to the list box.
 * SelectedWordDocument maps the selected name back to an object of that same type. The OK and
 * Cancel handlers record the outcome in DialogResult. Documents must be set before the selection
 * is read.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using MsOutlook = Microsoft.Office.Interop.Outlook;
using MsWord = Microsoft.Office.Interop.Word;
namespace PELVOVAN.Samples.ReportingDemo
{
    public partial class WordDocumentListWindow : Window
    {
        #region Private Fields

        private List<object> _documents;
        /// <summary>
        /// Holds the mode chosen by the Documents setter; an empty list sets it false, so that list
        /// is treated as Outlook inspectors.
        /// </summary>
        private bool _isWordDocument = true;

        #endregion

        #region Constructors

        public WordDocumentListWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Public Properties

        public List<object> Documents
        {
            get
            {
                return _documents;
            }
            set
            {
                _documents = value;
                // The value must not be null, since Count is read here. Only the first element
                // decides the mode, and OfType then drops elements of the other type, so a mixed
                // list shows only items of the first element's type.
                _isWordDocument = ((_documents.Count > 0) && (_documents[0] is MsWord.Document));

                if (_isWordDocument)
                {
                    this.lbWordDocuments.ItemsSource =
                            from document in _documents.OfType<MsWord.Document>()
                            select document.Name;
                }
                else
                {
                    this.lbWordDocuments.ItemsSource =
                            from document in _documents.OfType<MsOutlook.Inspector>()
                            select document.Caption;
                }
            }
        }

        public object SelectedWordDocument
        {
            get
            {
                if (this.lbWordDocuments.SelectedItem == null)
                {
                    return null;
                }

                if (_isWordDocument)
                {
                    // Documents are matched by displayed name, so with duplicate names the first
                    // match is returned; with no selection null is returned above.
                    MsWord.Document selectedDoc =
                            (from document in _documents.OfType<MsWord.Document>()
                             where document.Name == this.lbWordDocuments.SelectedItem.ToString()
                             select document).FirstOrDefault<MsWord.Document>();

                    return selectedDoc;
                }
                else
                {
                    // Inspectors are matched by Caption, the same text the list box displays.
                    MsOutlook.Inspector selectedDoc =
                            (from document in _documents.OfType<MsOutlook.Inspector>()
                             where document.Caption == this.lbWordDocuments.SelectedItem.ToString()
                             select document).FirstOrDefault<MsOutlook.Inspector>();

                    return selectedDoc;
                }
            }
        }

        #endregion

        #region Private Methods

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult is only allowed on a window opened with ShowDialog; otherwise
            // WPF throws InvalidOperationException.
            this.DialogResult = false;
            this.Close();
        }

        private void Ok_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        #endregion
    }
}
