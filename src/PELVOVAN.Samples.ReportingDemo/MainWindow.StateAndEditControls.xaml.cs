using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Xml;
using Microsoft.Win32;
using ReportingControlDevices;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// The main window's state and the members the other pieces of this partial class share:
    /// the edit controls of the current layout, the devices and the working-instruction audio.
    /// </summary>
    public partial class MainWindow : Window, IDisposable
    {
        #region Fields

        /// <summary>Window height for layouts without an edit area (digital dictation, Word, Outlook).</summary>
        public const double SlimHeight = 200;

        /// <summary>NAudio is loaded by reflection from the program's folder, only when working instructions are used.</summary>
        private static readonly string NAudioAssemblyName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NAudio.dll");

        private IReporting _reporting;
        private string _user;
        private string _userPassword;
        private bool _omitCredentialsCheck;
        private bool _disposed;

        private Grid _title;
        private OptionsWindow _options;
        private NewDocument _newDocument;
        private ReportingTaskbarExtension _reportingTaskbarExtension;
        private ReportingToolbarExtension _reportingToolbarExtension;
        private ZentevikControlDevice _speechMike;
        private OlympusControlDevice _olympus;

        /// <summary>The edit controls of the current layout, in layout order.</summary>
        private readonly List<ControlDescription> _controlList = new List<ControlDescription>();
        /// <summary>Names of edit controls the user has deactivated; commands leave them deactivated.</summary>
        private readonly List<string> _deactivatedEditControls = new List<string>();
        private Control _focusedTextControl;
        private Control _previousFocusedTextControl;
        // Caret and selection of the focused RichTextBox, kept from a remote disconnect to the reconnect.
        private TextPointer caretPosition;
        private int offset;
        private TextPointer selectionStart;
        private TextPointer selectionEnd;
        private readonly int[] _fontSizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 72 };
        private string _currentDXViewType = "PrintLayout";
        private readonly ObservableCollection<GrammarData> _grammarList = new ObservableCollection<GrammarData>();
        private readonly string[] _pseudoRandomStrings = { "Alpha", "Bravo", "Charlie", "Delta", "Echo" };
        private readonly Random _pseudoRnd = new Random();

        // Working instructions: NAudio objects are created by reflection and used dynamically.
        private Assembly _naudioDll;
        private dynamic _waveFormatPcm;
        private dynamic _waveIn;
        private dynamic _waveOut;
        private dynamic _sourceWaveStream;
        private dynamic _conversionStream;
        private dynamic _workingInstructionPlaybackStream;
        private MemoryStream _waveInBufferStream;
        private MemoryStream _workingInstructionStream;
        private MemoryStream _workingInstructionRecordingStream;
        private bool _workingInstructionStreamEmpty = true;
        private WorkingInstructionsGuiState _workingInstructionState = WorkingInstructionsGuiState.WIGS_Idle;

        #endregion

        public MainWindow()
        {
            InitializeComponent();

            // In a remote session the session is stopped on disconnect and rebuilt on reconnect
            // (SystemEvents_SessionSwitch); Window_Closing removes the handler again.
            if (SystemParameters.IsRemoteSession)
            {
                SystemEvents.SessionSwitch += SystemEvents_SessionSwitch;
            }
        }

        /// <summary>
        /// Releases devices and audio resources in the order Dispose(bool) gives.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region Edit controls

        /// <summary>
        /// Reads the layout file: each ControlDescription element in it describes one edit
        /// control. The list of the current layout is replaced.
        /// </summary>
        private void ReadControlDescriptionXML(string layoutFile)
        {
            // The layouts named in the settings lie in the program's folder.
            if (!Path.IsPathRooted(layoutFile))
                layoutFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, layoutFile);

            var controls = new List<ControlDescription>();
            using (XmlReader reader = XmlReader.Create(layoutFile))
            {
                while (reader.ReadToFollowing("ControlDescription"))
                {
                    using (XmlReader subtree = reader.ReadSubtree())
                    {
                        ControlDescription cd = ControlDescription.Create(subtree);
                        cd.LabelIdentifier = cd.ControlIdentifier + "Label";
                        controls.Add(cd);
                    }
                }
            }

            _controlList.Clear();
            _controlList.AddRange(controls);
        }

        /// <summary>
        /// Creates the edit controls of the current layout in the client area and speech-enables
        /// them. A Word or Outlook document is chosen and bound as the Word / Outlook commands do;
        /// that lists the bound document as the "Word" control in place of the layout's one.
        /// </summary>
        private void SetupControls()
        {
            foreach (ControlDescription cd in _controlList.ToArray())
            {
                if (cd.ControlType == ControlDescription.Type.MicrosoftWord || cd.ControlType == ControlDescription.Type.MicrosoftOutlook)
                {
                    _controlList.Remove(cd);
                    if (cd.ControlType == ControlDescription.Type.MicrosoftWord)
                        BindSelectedWordDocument();
                    else
                        BindSelectedOutlookMailItem();
                    continue;
                }

                Control editControl = AddControlToGrid(cd);
                _reporting.BindSpeechEnabledUIElement(editControl, cd.EditMode, cd.Phrases);
                if (cd.ControlType == ControlDescription.Type.DX_RichEdit)
                    ActivateDXTestMenuItems(true);
            }
        }

        /// <summary>
        /// Fills each edit control whose layout names an initial RTF file with that file.
        /// </summary>
        private void SetupInitialTemplates()
        {
            foreach (ControlDescription cd in _controlList)
            {
                if (string.IsNullOrEmpty(cd.PathToInitialRTF) || !File.Exists(cd.PathToInitialRTF))
                    continue;

                LabelTextBoxCtrl ctrl = FindControl(cd.ControlIdentifier);
                if (ctrl == null)
                    continue;

                var richTextBox = ctrl.EditControl as RichTextBox;
                if (richTextBox != null)
                {
                    using (var stream = File.OpenRead(cd.PathToInitialRTF))
                    {
                        new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd).Load(stream, DataFormats.Rtf);
                    }
                }
                else
                {
                    // DX RichEdit picks the format from the file extension.
                    ((dynamic)ctrl.EditControl).LoadDocument(cd.PathToInitialRTF);
                }
            }
        }

        /// <summary>
        /// Called by the engine while it opens a speech document, for each text field it needs a
        /// UI element for. A RichTextBox or DX RichEdit is created in the client area (or the one
        /// of that name is reused); a Word document arrives already set in <paramref name="uiElement"/>.
        /// </summary>
        private void RequestEditControl(Type type, string name, ref object uiElement)
        {
            ControlDescription.Type controlType;
            if (type == typeof(RichTextBox))
                controlType = ControlDescription.Type.WPF_RichTextBox;
            else if (type != null && type.FullName == "DevExpress.Xpf.RichEdit.RichEditControl")
                controlType = ControlDescription.Type.DX_RichEdit;
            else
            {
                if (_controlList.Count == 0)
                    _controlList.Add(new ControlDescription { ControlIdentifier = "Word", ControlType = ControlDescription.Type.MicrosoftWord, Phrases = new string[0] });
                Height = SlimHeight;
                return;
            }

            if (string.IsNullOrEmpty(name))
                name = "Field" + (_controlList.Count + 1);

            LabelTextBoxCtrl existing = FindControl(name);
            if (existing != null)
            {
                uiElement = existing.EditControl;
                return;
            }

            var cd = new ControlDescription
            {
                ControlIdentifier = name,
                LabelIdentifier = name + "Label",
                ControlType = controlType,
                Caption = name,
                PositionY = _controlList.Count * 200,
                Height = 200,
                Phrases = new string[0]
            };
            _controlList.Add(cd);
            uiElement = AddControlToGrid(cd);
        }

        /// <summary>
        /// Empties the edit controls in the client area before a document is opened. They stay
        /// in place and bound (File > "Open speech document into existing controls" prepares them
        /// for this); the engine writes the document's fields into them and requests the missing
        /// ones through RequestEditControl.
        /// </summary>
        private void ClearControls()
        {
            foreach (LabelTextBoxCtrl ctrl in ClientGrid.Children.OfType<LabelTextBoxCtrl>())
            {
                var richTextBox = ctrl.EditControl as RichTextBox;
                if (richTextBox != null)
                    richTextBox.Document.Blocks.Clear();
            }
        }

        /// <summary>
        /// Releases the edit controls from the engine and removes them.
        /// </summary>
        private void RemoveControls()
        {
            foreach (ControlDescription cd in _controlList)
            {
                try
                {
                    _reporting.ReleaseSpeechEnabledUIElement(cd.ControlIdentifier);
                }
                catch (Exception)
                {
                    // not bound (any more)
                }
            }
            ClientGrid.Children.Clear();
            _controlList.Clear();
            _focusedTextControl = null;
            _previousFocusedTextControl = null;
        }

        /// <summary>
        /// Removes the control of the given name (the labelled control or its edit control) from
        /// the client area.
        /// </summary>
        private void RemoveControlFromGrid(string name)
        {
            if (string.IsNullOrEmpty(name))
                return;

            LabelTextBoxCtrl ctrl = FindControl(name);
            if (ctrl != null)
            {
                ClientGrid.Children.Remove(ctrl);
            }
        }

        private LabelTextBoxCtrl FindControl(string name)
        {
            return ClientGrid.Children.OfType<LabelTextBoxCtrl>()
                .FirstOrDefault(c => c.Name == name || ((FrameworkElement)c.EditControl).Name == name);
        }

        /// <summary>
        /// Places a labelled edit control for the description in the client area and returns the
        /// edit control.
        /// </summary>
        private Control AddControlToGrid(ControlDescription cd)
        {
            var ctrl = new LabelTextBoxCtrl(cd.ControlType)
            {
                Name = cd.LabelIdentifier,
                LabelText = cd.Caption,
                HorizontalAlignment = cd.Width > 0 ? HorizontalAlignment.Left : HorizontalAlignment.Stretch,
                VerticalAlignment = cd.Height > 0 ? VerticalAlignment.Top : VerticalAlignment.Stretch,
                Margin = new Thickness(cd.PositionX, cd.PositionY, 0, 0)
            };
            if (cd.Width > 0)
                ctrl.Width = cd.Width;
            if (cd.Height > 0)
                ctrl.Height = cd.Height;

            var editControl = (Control)ctrl.EditControl;
            editControl.Name = cd.ControlIdentifier;
            editControl.GotFocus += Control_GotFocus;
            editControl.LostFocus += Control_LostFocus;

            var richTextBox = editControl as RichTextBox;
            if (richTextBox != null)
            {
                richTextBox.SelectionChanged += RichTextBox_SelectionChanged;
            }
            else
            {
                EventInfo selectionChanged = editControl.GetType().GetEvent("SelectionChanged");
                if (selectionChanged != null)
                    selectionChanged.AddEventHandler(editControl, new EventHandler(DXRichText_SelectionChanged));
            }

            ClientGrid.Children.Add(ctrl);
            return editControl;
        }

        #endregion

        #region Deferred recognition and working instructions

        /// <summary>
        /// Called with the document fetched from the repository; true completes the job there.
        /// </summary>
        private bool RetrieveDelegate(SpeechDocument document)
        {
            return document != null;
        }

        /// <summary>
        /// Working instructions are kept as 16 kHz 16 bit mono PCM, the recording format.
        /// </summary>
        private dynamic GetWorkingInstructionWaveFormat()
        {
            return GetPCMWaveFormat();
        }

        #endregion
    }
}
