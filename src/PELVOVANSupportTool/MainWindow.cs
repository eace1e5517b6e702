using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// The tool's window: the sources to collect (checked ones are collected), the details of the
/// report, the package file and its password. Collect runs the sources on a worker thread and
/// writes the package through the <see cref="MainViewModel"/>.
/// </summary>
internal sealed class MainWindow : Form
{
    private MainViewModel viewModel;
    private ListView sourceList;
    private TextBox descriptionBox;
    private TextBox emailBox;
    private PathTextBox packageBox;
    private TextBox passwordBox;
    private Button collectButton;
    private ProgressBar progressBar;
    private Label statusLabel;

    public MainWindow(MainViewModel viewModel)
    {
        this.viewModel = viewModel;
        InitializeComponent();
        this.viewModel.AddProgressHandler(new ProgressHandler(OnProgress));

        // The list shows the sources there are now; Collect creates them anew.
        Dictionary<string, DataSourceBase> sources = this.viewModel.CreateSources();
        foreach (KeyValuePair<string, DataSourceBase> source in sources)
        {
            ListViewItem item = new ListViewItem(source.Key);
            item.Name = source.Key;
            item.SubItems.Add(source.Value.GetSourceName());
            item.Checked = true;
            this.sourceList.Items.Add(item);
            source.Value.Dispose();
        }

        string folder = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
        if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
            folder = Path.GetTempPath();
        this.packageBox.Text = Path.Combine(folder, "SupportPackage_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".zip");
        this.passwordBox.Text = MainViewModel.CreatePassword();
    }

    private void InitializeComponent()
    {
        this.sourceList = new ListView();
        this.descriptionBox = new TextBox();
        this.emailBox = new TextBox();
        this.packageBox = new PathTextBox();
        this.passwordBox = new TextBox();
        this.collectButton = new Button();
        this.progressBar = new ProgressBar();
        this.statusLabel = new Label();

        this.SuspendLayout();
        this.Text = "PELVOVAN Support Tool";
        this.ClientSize = new Size(640, 520);
        this.MinimumSize = new Size(480, 420);
        this.StartPosition = FormStartPosition.CenterScreen;

        Label sourcesLabel = NewLabel("Data sources:", 12, 12);
        this.sourceList.Location = new Point(12, 32);
        this.sourceList.Size = new Size(616, 200);
        this.sourceList.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.sourceList.View = View.Details;
        this.sourceList.CheckBoxes = true;
        this.sourceList.FullRowSelect = true;
        this.sourceList.Columns.Add("Name", 180);
        this.sourceList.Columns.Add("Source", 420);

        Label descriptionLabel = NewLabel("Description of the problem:", 12, 242);
        this.descriptionBox.Location = new Point(12, 262);
        this.descriptionBox.Size = new Size(616, 60);
        this.descriptionBox.Multiline = true;
        this.descriptionBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

        Label emailLabel = NewLabel("E-mail:", 12, 334);
        this.emailBox.Location = new Point(120, 331);
        this.emailBox.Size = new Size(508, 20);
        this.emailBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

        Label packageLabel = NewLabel("Package:", 12, 364);
        this.packageBox.Location = new Point(120, 361);
        this.packageBox.Size = new Size(508, 20);
        this.packageBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        this.packageBox.SetMode(PathTextBox.PathDialogMode.FileSave);
        this.packageBox.SetFilter("Zip files (*.zip)|*.zip");

        Label passwordLabel = NewLabel("Password:", 12, 394);
        this.passwordBox.Location = new Point(120, 391);
        this.passwordBox.Size = new Size(200, 20);

        this.collectButton.Text = "Collect";
        this.collectButton.Location = new Point(528, 420);
        this.collectButton.Size = new Size(100, 28);
        this.collectButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
        this.collectButton.Click += new EventHandler(OnCollectClick);

        this.progressBar.Location = new Point(12, 460);
        this.progressBar.Size = new Size(616, 20);
        this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

        this.statusLabel.Location = new Point(12, 488);
        this.statusLabel.Size = new Size(616, 20);
        this.statusLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

        this.Controls.AddRange(new Control[] { sourcesLabel, this.sourceList, descriptionLabel, this.descriptionBox, emailLabel, this.emailBox, packageLabel, this.packageBox, passwordLabel, this.passwordBox, this.collectButton, this.progressBar, this.statusLabel });
        this.ResumeLayout(false);
    }

    private static Label NewLabel(string text, int x, int y)
    {
        Label label = new Label();
        label.Text = text;
        label.Location = new Point(x, y);
        label.AutoSize = true;
        return label;
    }

    private void OnCollectClick(object sender, EventArgs e)
    {
        string packagePath = this.packageBox.Text;
        string password = this.passwordBox.Text;
        if (string.IsNullOrWhiteSpace(packagePath) || string.IsNullOrEmpty(password))
        {
            MessageBox.Show(this, "Choose the package file and a password.", ResourceStrings.ErrorDialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            return;
        }

        TraceRecord report = this.viewModel.GetReport();
        report.Source = this.descriptionBox.Text;
        report.Category = this.emailBox.Text;
        this.collectButton.Enabled = false;
        this.progressBar.Value = 0;

        Thread worker = new Thread(delegate() { Collect(packagePath, password); });
        worker.IsBackground = true;
        worker.Start();
    }

    /// <summary>
    /// Runs on the worker thread: the checked sources are collected, the others are dropped.
    /// </summary>
    private void Collect(string packagePath, string password)
    {
        try
        {
            SourceGroup group = new SourceGroup();
            try
            {
                foreach (KeyValuePair<string, DataSourceBase> source in this.viewModel.CreateSources())
                {
                    ListViewItem item = GetItem(source.Key);
                    if (item != null && item.IsItemChecked())
                        group.AddSource(source.Key, source.Value);
                    else
                        source.Value.Dispose();
                }
                this.viewModel.WritePackage(group, packagePath, password);
            }
            finally
            {
                group.Dispose();
            }
            Program.GetLogger().Info("Package written: {0}", new object[] { packagePath });
            this.statusLabel.SetControlText("Package written: " + packagePath);
        }
        catch (Exception ex)
        {
            Program.GetLogger().Error(ex.Message, ex);
            this.statusLabel.SetControlText(ex.Message);
            this.InvokeOnUiThread(delegate { MessageBox.Show(this, ex.Message, ResourceStrings.ErrorDialogCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand); });
        }
        finally
        {
            this.InvokeOnUiThread(delegate
            {
                this.progressBar.Value = this.progressBar.Maximum;
                this.collectButton.Enabled = true;
            });
        }
    }

    private ListViewItem GetItem(string name)
    {
        ListViewItem result = null;
        this.sourceList.InvokeOnUiThread(delegate { result = this.sourceList.Items[name]; });
        return result;
    }

    private void OnProgress(object sender, ProgressEventArgs e)
    {
        if (this.IsDisposed || !this.IsHandleCreated)
            return;
        this.InvokeOnUiThread(delegate
        {
            if (e.GetCount() > 0)
                this.progressBar.Value = e.GetPercentage();
            this.statusLabel.Text = e.GetMessage();
        });
    }

    protected override void OnFormClosed(FormClosedEventArgs e)
    {
        this.viewModel.RemoveProgressHandler(new ProgressHandler(OnProgress));
        base.OnFormClosed(e);
    }
}
