using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using Microsoft.Win32;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
namespace PELVOVAN.Samples.ReportingDemo
{
    //---------------------------------------------------------------------------
    /// <summary>
    /// Interaction logic for TextBlockDialog.xaml
    /// </summary>
    //---------------------------------------------------------------------------
    public partial class TextBlockDialog : Window
    {
        // Fields
        private IReporting _reporting;
        private ReportingTextBlock _selectedTextBlock;
        public enum TBSource { FromCentralRepository, FromFile };

        // Constructor
        //-----------------------------------------------------------------------
        /// <summary>
        /// Dialog for selecting Reporting text blocks.
        /// </summary>
        //-----------------------------------------------------------------------
        public TextBlockDialog()
        {
            // Both insert buttons start disabled: the repository button waits for a selected block
            // and the file button for a loaded file.
            InitializeComponent(); 
            _buttonInsertbyFile.IsEnabled = false;
            _buttonInsertByCR.IsEnabled = false;            
        }

        // Properties
        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets/sets the selected text block.
        /// </summary>
        //-----------------------------------------------------------------------
        public ReportingTextBlock SelectedTextBlock
        {
            get
            {
                return _selectedTextBlock;
            }
            set
            {
                // Setting the same block again is a no-op, so the preview and property fields are
                // not reloaded.
                if (_selectedTextBlock != value)
                {
                    _selectedTextBlock = value;

                    if (_selectedTextBlock == null)
                    {
                        _textBoxName.Text = string.Empty;
                        _textBoxWords.Text = string.Empty;
                        _checkBoxActive.IsChecked = false;
                        // A fresh FlowDocument is assigned so no text from the previous block
                        // remains in the preview.
                        _richTextBoxPreview.Document = new FlowDocument();
                    }
                    else
                    {
                        _textBoxName.Text = _selectedTextBlock.Name;
                        // Words to say are shown as one comma-separated line, for example "normal
                        // chest, clear lungs".
                        _textBoxWords.Text = string.Join(", ", _selectedTextBlock.WordsToSay);
                        _checkBoxActive.IsChecked = _selectedTextBlock.Active;

                        byte[] byteArray = _selectedTextBlock.Content;
                        // The stored content is parsed as RTF; loading over the whole document
                        // range replaces the previous preview instead of appending.
                        using (MemoryStream contentStream = new MemoryStream(byteArray))
                        {
                            TextRange documentTextRange = new TextRange(_richTextBoxPreview.Document.ContentStart, _richTextBoxPreview.Document.ContentEnd);
                            documentTextRange.Load(contentStream, DataFormats.Rtf);
                        }
                    }

                    // The repository insert is enabled only while a block is selected, so the
                    // caller can rely on SelectedTextBlock being set after InsertFromCR.
                    _buttonInsertByCR.IsEnabled = _selectedTextBlock != null;
                }
            }
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Source of the text block and how to insert it.
        /// </summary>
        //-----------------------------------------------------------------------
        public TBSource TextBlockSource { get; set; }
        //-----------------------------------------------------------------------
        /// <summary>
        /// File path for the Text block file, if source is not from CR.
        /// </summary>
        //-----------------------------------------------------------------------
        public string TextBlockFilePath { get; set; }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Gets/sets the Reporting object to access the TextBlock collection.
        /// </summary>
        //-----------------------------------------------------------------------
        public IReporting Reporting
        {
            get
            {
                return _reporting;
            }
            set
            {
                // Assigning the same object again does not reload the list; a new object, or null,
                // rebuilds it.
                if (_reporting != value)
                {
                    _reporting = value;

                    RefreshList();
                }
            }
        }

        // Methods
        //-----------------------------------------------------------------------
        /// <summary>
        /// Refresh the contents of the list view with the Reporting text block collection.
        /// </summary>
        //-----------------------------------------------------------------------
        private void RefreshList()
        {
            IReportingTextBlockCollection col = _reporting != null ? _reporting.TextBlocks : null;

            _listViewTextblocks.Items.Clear();
            if (_reporting != null)
            {
                // Every block in the collection is listed, whether or not it is active.
                foreach (ReportingTextBlock command in col.Content)
                {
                    _listViewTextblocks.Items.Add(new TextBlockListItem(command));
                }
            }

            // Selecting index 0 triggers SelectionChanged, which sets SelectedTextBlock; an empty
            // list clears it directly since no selection event fires.
            if (_listViewTextblocks.Items.Count > 0)
            {
                _listViewTextblocks.SelectedIndex = 0;
            }
            else
            {
                SelectedTextBlock = null;
            }
        }

        // Event Handlers
        //-----------------------------------------------------------------------
        /// <summary>
        /// Window loaded event handler.  Refresh the list view on loading.
        /// </summary>
        /// <param name="sender">Event generator</param>
        /// <param name="e">Event parameters</param>
        //-----------------------------------------------------------------------
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Refreshing on load fills the list when Reporting was assigned before the window had
            // its content.
            RefreshList();
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event invoked when the selection in the list view is changed.
        /// We get the selected text block and update the selected text block.
        /// </summary>
        /// <param name="sender">Event generator</param>
        /// <param name="e">Event parameters</param>
        //-----------------------------------------------------------------------
        private void Textblocks_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TextBlockListItem selected = _listViewTextblocks.SelectedItem as TextBlockListItem;
            // A cleared selection maps to null, which blanks the preview and disables the
            // repository insert.
            SelectedTextBlock = selected == null ? null : selected.Item;
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event invoked when we press Insert button.
        /// </summary>
        /// <param name="sender">Event generator</param>
        /// <param name="e">Event parameters</param>
        //-----------------------------------------------------------------------
        private void InsertFromCR_Click(object sender, RoutedEventArgs e)
        {
            TextBlockSource = TBSource.FromCentralRepository;
            // Setting DialogResult closes the modal dialog; the caller reads TextBlockSource to
            // know which path was chosen.
            DialogResult = true;
        }
        //-----------------------------------------------------------------------
        /// <summary>
        /// Event invoked when we press Insertbyfile button.
        /// Inserts TextBlock from the selected file.
        /// </summary>
        /// <param name="sender">Event generator</param>
        /// <param name="e">Event parameters</param>
        //-----------------------------------------------------------------------
        private void InsertFromFile_Click(object sender, RoutedEventArgs e)
        {
            TextBlockSource = TBSource.FromFile;
            // TextBlockFilePath is already set here because this button is enabled only after a
            // successful load.
            DialogResult = true;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// Event Handler for Load Button Click
        /// Opens browser options to load rtf or txt files
        /// </summary>
        //-----------------------------------------------------------------------
        private void _buttonLoad_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileD = new OpenFileDialog();
            openFileD.FileName = "*.rtf;*.txt";
            openFileD.DefaultExt = ".rtf;.txt";
            openFileD.Filter = "Textblock (*.rtf, *.txt)|*.rtf;*.txt";

            bool? result = openFileD.ShowDialog();

            if ((result == true)) {
                
                string fileName = openFileD.FileName;

                // The file is checked again after the dialog; only an existing file updates the
                // path and enables the file insert.
                if (File.Exists(fileName))
                {
                    this.TextBlockFilePath = fileName;
                    this.textBlockFileName.Text = Path.GetFileName(fileName);
                    this._buttonInsertbyFile.IsEnabled = true;
                }
                else
                    MessageBox.Show("Can't find TextBlock file", "Insert TextBlock", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        //-------------------------------------------------------------------------
        /// <summary>
        /// Item displayed in the list view that holds the text block
        /// </summary>
        //-------------------------------------------------------------------------
        private class TextBlockListItem
        {
            //---------------------------------------------------------------------
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="command">Command to hold in this list item</param>
            //---------------------------------------------------------------------
            public TextBlockListItem(ReportingTextBlock command)
            {
                Item = command;
            }
            //---------------------------------------------------------------------
            /// <summary>
            /// Gets the item this list item holds
            /// </summary>
            //---------------------------------------------------------------------
            public ReportingTextBlock Item
            {
                get;
                private set;
            }
            //---------------------------------------------------------------------
            /// <summary>
            /// Returns the name of the command to display in the list view
            /// </summary>
            /// <returns></returns>
            //---------------------------------------------------------------------
            public override string ToString()
            {
                // The list view shows each item through ToString, so a block's name is its display
                // text.
                return Item.Name;
            }
        }
    }
}
