/*
 * Extends a text box with a browse button drawn at its right edge that appears only while the
 * pointer hovers that area, driven by a small state machine in the mouse handlers. Clicking the
 * shown button or pressing the hot key opens a folder, open-file or save-file dialog chosen by the
 * mode and seeded with the current text; an accepted choice is expanded to a full path and written
 * back to Text. Reads and writes of Text from other threads are marshalled onto the control's
 * thread.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.IO;

public sealed class PathTextBox : TextBox
{
    /// <summary>
    /// Pointer states for the button; only Hover makes it visible. Inactive is set on visibility
    /// changes and is left only once the pointer moves off the button area.
    /// </summary>
    private enum PathButtonState
    {
        Inactive,
        Outside,
        Left,
        Hover,
        Pressed
    }
    public enum PathDialogMode
    {
        Directory,
        FileLoad,
        FileSave
    }
    private PathButtonState m_buttonState;
    private bool m_showButton;
    private EventHandler m_highlightColorChanged;
    private EventHandler m_activated;
    /// <summary>
    /// Filter string handed to the open and save dialogs; the folder dialog does not use it.
    /// </summary>
    private string m_filter;
    private int m_count;
    private string m_description;
    private PathDialogMode m_mode;
    /// <summary>
    /// Exact key combination, modifiers included, that opens the dialog from the keyboard; defaults
    /// to Ctrl+B.
    /// </summary>
    private Keys m_buttonKey;
    private Cursor m_mouseCursor;
    /// <summary>
    /// Fill colour of the button, exposed as the highlight colour; starts as the default control
    /// background.
    /// </summary>
    private Color m_mouseCursorColor;

    public PathTextBox()
    {
        this.m_buttonState = PathButtonState.Inactive;
        this.m_showButton = false;
        this.m_mouseCursor = Cursors.Default;
        this.m_mouseCursorColor = System.Windows.Forms.Control.DefaultBackColor;
        this.m_buttonKey = Keys.Control | Keys.B;
    }
    #region Event Methods
    public void AddHighlightColorChanged(EventHandler handler)
    {
        this.m_highlightColorChanged += handler;
    }
    public void RemoveHighlightColorChanged(EventHandler handler)
    {
        this.m_highlightColorChanged -= handler;
    }
    public void AddActivated(EventHandler handler)
    {
        this.m_activated += handler;
    }
    public void RemoveActivated(EventHandler handler)
    {
        this.m_activated -= handler;
    }
    #endregion
    #region IO Properties
    public override string Text
    {
        // wrapping function
        get
        {
            // Off the UI thread the read runs synchronously through Invoke; GetText reads
            // base.Text directly so it does not re-enter this override.
            if (this.InvokeRequired)
            {
                string val = null;
                Invoke(new MethodInvoker(delegate { val = GetText(); }));
                return val;
            }
            else
            {
                return base.Text;
            }
        }
        set
        {
            MethodInvoker del = null;
            // Setting follows the same rule: a caller on another thread blocks until SetText has
            // run on the control's thread.
            if (this.InvokeRequired)
            {
                if (del == null)
                    del = delegate { SetText(value); };
                Invoke(del);
                return;
            }
            else
            {
                base.Text = value;
            }
        }
    }
    private string GetText()
    {
        return base.Text;
    }
    private void SetText(string txt)
    {
        base.Text = txt;
    }
    public string GetFilter()
    {
        return this.m_filter;
    }
    public void SetFilter(string value)
    {
        this.m_filter = value;
    }
    public int GetCount()
    {
        return this.m_count;
    }
    public void SetCount(int value)
    {
        this.m_count = value;
    }
    public string GetDescription()
    {
        return this.m_description;
    }
    public void SetDescription(string value)
    {
        this.m_description = value;
    }
    public PathDialogMode GetMode()
    {
        return this.m_mode;
    }
    public void SetMode(PathDialogMode value)
    {
        this.m_mode = value;
    }
    #endregion
    #region Button Properties
    public Color GetHighlightColor()
    {
        return this.m_mouseCursorColor;
    }
    public void SetHighlightColor(Color value)
    {
        // Raises the change event only when the colour actually differs.
        if (this.m_mouseCursorColor == value)
        {
            return;
        }
        this.m_mouseCursorColor = value;
        this.OnHighlightColorChanged(EventArgs.Empty);
    }
    public Keys GetHotKey()
    {
        return this.m_buttonKey;
    }
    public void SetHotKey(Keys value)
    {
        this.m_buttonKey = value;
    }
    public override Cursor Cursor
    {
        get
        {
            // While the button is visible the pressed cursor is reported; the setter only stores
            // into the base property.
            return this.m_showButton ? this.m_mouseCursor : base.Cursor;
        }
        set
        {
            base.Cursor = value;
        }
    }
    public Cursor GetPressedCursor()
    {
        return this.m_mouseCursor;
    }
    public void SetPressedCursor(Cursor value)
    {
        if (this.m_mouseCursor == value)
        {
            return;
        }
        this.m_mouseCursor = value;
    }
    #endregion
    #region Protected Event Methods
    protected void OnHighlightColorChanged(EventArgs e)
    {
        if (this.m_highlightColorChanged != null)
            this.m_highlightColorChanged(this, e);
    }
    protected void OnActivated(EventArgs e)
    {
        if (this.m_activated != null)
            this.m_activated(this, e);
    }
    #endregion
    #region Overridden Events
    protected override void OnKeyDown(KeyEventArgs e)
    {
        // KeyData must equal the hot key exactly. The key is marked handled only when a path was
        // accepted, so after a cancelled dialog the key goes on to normal handling.
        if (e.KeyData == this.GetHotKey() && this.ButtonClickExec())
        {
            e.Handled = true;
        }
        base.OnKeyDown(e);
    }
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        // Overrides background paint so it won't erase/draw the background
    }
    protected override void OnPaint(PaintEventArgs e)
    {
        // The button is drawn only while shown, which is also the only time SetButtonState has
        // user painting enabled.
        if (this.ShowButton)
        {
            Brush bgColor = new SolidBrush(this.m_mouseCursorColor);
            try
            {
                e.Graphics.FillRectangle(bgColor, this.ButtonRectangle);
                Pen btnBorder = new Pen(this.ForeColor);
                try
                {
                    e.Graphics.DrawRectangle(btnBorder, this.ButtonRectangle);
                }
                finally { btnBorder.Dispose(); }
                Brush fgColor = new SolidBrush(this.ForeColor);
                try
                {
                    StringFormat strFormat = new StringFormat();
                    try
                    {
                        strFormat.Alignment = StringAlignment.Center;
                        strFormat.LineAlignment = StringAlignment.Center;
                        strFormat.FormatFlags = StringFormatFlags.NoWrap;
                        e.Graphics.DrawString(AppResourceManager.Default.HelpButton, this.Font, fgColor, this.ButtonRectangle, strFormat);
                    }
                    finally { strFormat.Dispose(); }
                }
                finally { fgColor.Dispose(); }
            }
            finally { bgColor.Dispose(); }
        }
        base.OnPaint(e);
    }
    protected override void OnMouseMove(MouseEventArgs e)
    {
        base.OnMouseMove(e);
        bool hovering = ButtonRectangle.Contains(e.Location);
        bool cursorPressed = e.Button != MouseButtons.None;
        // Leaving the button area always returns to Outside, even from Inactive, which is how the
        // control leaves Inactive.
        if (!hovering) // No cursor on button
        {
            SetButtonState(PathButtonState.Outside);
        }
        else if (cursorPressed) // Cursor pressed on button
        {
            // With a mouse button held, Outside, Left and Pressed become Pressed, hiding the
            // button; Hover and Inactive are left unchanged, so pressing while the button is shown
            // keeps it shown.
            switch (GetButtonState())
            {
                case PathButtonState.Outside:
                case PathButtonState.Left:
                case PathButtonState.Pressed:
                    SetButtonState(PathButtonState.Pressed);
                    break;
            }
        }
        else // Cursor hovering on button
        {
            // Without a button held, Outside, Left and Hover become Hover and show the button;
            // Pressed and Inactive stay until the pointer leaves the area.
            switch (GetButtonState())
            {
                case PathButtonState.Outside:
                case PathButtonState.Left:
                case PathButtonState.Hover:
                    SetButtonState(PathButtonState.Hover);
                    break;
            }
        }
    }
    protected override void OnMouseClick(MouseEventArgs e)
    {
        // The button is shown only while the pointer hovers its rectangle, so a click while it is
        // shown lands on it; other clicks do nothing here.
        if (this.ShowButton)
        {
            this.ButtonClickExec();
        }
    }
    protected override void OnMouseEnter(EventArgs e)
    {
        // Entering the control does not wake an Inactive button; other states restart at Outside.
        if (this.GetButtonState() != PathButtonState.Inactive)
        {
            this.SetButtonState(PathButtonState.Outside);
        }
        base.OnMouseEnter(e);
    }
    protected override void OnMouseLeave(EventArgs e)
    {
        this.SetButtonState(PathButtonState.Left);
        base.OnMouseLeave(e);
    }
    protected override void OnVisibleChanged(EventArgs e)
    {
        // Inactive hides the button after the control is shown or hidden, until the pointer has
        // left the button area once.
        this.SetButtonState(PathButtonState.Inactive);
        base.OnVisibleChanged(e);
    }
    #endregion
    #region Private Methods
    private bool ButtonClickExec()
    {
        // Stays null when the dialog is cancelled or the mode matches no case, so nothing changes
        // and false is returned.
        string questAuf = null;
        switch (this.GetMode())
        {
            case PathDialogMode.Directory:
                questAuf = this.QuestAufDirectory();
                break;
            case PathDialogMode.FileLoad:
                questAuf = this.QuestAufFileLoad();
                break;
            case PathDialogMode.FileSave:
                questAuf = this.QuestAufFileSave();
                break;
        }
        if (questAuf != null)
        {
            try
            {
                // GetFullPath throws on malformed or over-long paths; the error is logged with the
                // chosen path and false is returned, leaving Text unchanged.
                questAuf = Path.GetFullPath(questAuf);
                this.Text = questAuf;
                return true;
            }
            catch (Exception exception)
            {
                Program.GetLogger().Error(string.Format(AppResourceManager.Default.TemplateErrorNoAccess, questAuf), exception);
            }
        }
        return false;
    }
    private string QuestAufFileSave()
    {
        using (SaveFileDialog saveFileDlg = new SaveFileDialog())
        {
            // Seeds the dialog with the current text; RestoreDirectory makes the dialog put back
            // the process's working directory afterwards.
            saveFileDlg.FileName = this.Text;
            saveFileDlg.Filter = this.GetFilter();
            saveFileDlg.RestoreDirectory = true;
            DialogResult dr = saveFileDlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                return saveFileDlg.FileName;
            }
        }
        return null;
    }
    private string QuestAufFileLoad()
    {
        using (OpenFileDialog openFileDlg = new OpenFileDialog())
        {
            openFileDlg.FileName = this.Text;
            openFileDlg.Filter = this.GetFilter();
            openFileDlg.RestoreDirectory = true;
            openFileDlg.Multiselect = false;
            openFileDlg.CheckFileExists = true;
            openFileDlg.CheckPathExists = true;
            DialogResult dr = openFileDlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                return openFileDlg.FileName;
            }
        }
        return null;
    }
    private string QuestAufDirectory()
    {
        using (FolderBrowserDialog folderBrouseDlg = new FolderBrowserDialog())
        {
            folderBrouseDlg.SelectedPath = this.Text;
            folderBrouseDlg.Description = this.GetDescription();
            DialogResult dr = folderBrouseDlg.ShowDialog();
            if (dr == DialogResult.OK)
            {
                return folderBrouseDlg.SelectedPath;
            }
        }
        return null;
    }
    private bool ShowButton
    {
        get { return this.m_showButton; }
    }
    private Rectangle ButtonRectangle
    {
        // A 25-pixel-wide box 5 pixels in from the right edge and 5 pixels short of the bottom:
        // for a 200 by 25 control it spans x 170 to 195 and y 0 to 20.
        get { return new Rectangle(this.Width - 30, 0, 25, this.Height - 5); }
    }
    private PathButtonState GetButtonState()
    {
        return this.m_buttonState;
    }
    private void SetButtonState(PathButtonState value)
    {
        if (this.m_buttonState == value)
            return;
        this.m_buttonState = value;
        bool show = m_buttonState == PathButtonState.Hover;
        if (this.m_showButton != show)
        {
            this.m_showButton = show;
            // User painting is on only while the button is shown, so OnPaint can draw it;
            // Invalidate repaints with the new style.
            this.SetStyle(ControlStyles.UserPaint, this.m_showButton);
            this.Invalidate();
        }
    }
    #endregion
}
