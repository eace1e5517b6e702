using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.Apps.Administration.UIControls;
using PELVOVAN.Apps.Administration.UIControls.UIRawControls;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;

/// <summary>
/// Page of the unknown words of a reporting group (UnknownWordManager): lists the words still to
/// be decided, shows where the selected one occurred, and marks it to be added or ignored or saves
/// its edited spelling.
/// </summary>
public sealed class UnknownWordPage : DetailsPageBase
{
    private readonly ComboBox reportingGroupBox = new ComboBox { MinWidth = 150 };
    private readonly PersistentLayoutDataGrid occurrencesGrid = new PersistentLayoutDataGrid { IsReadOnly = true };

    public UnknownWordPage(AppContext context, Window parentWindow) : base(context, parentWindow)
    {
        Initialize();
    }

    public RelayCommand AddButtonCommand { get; private set; }
    public RelayCommand IgnoreButtonCommand { get; private set; }
    public RelayCommand SaveButtonCommand { get; private set; }

    internal override bool UsageAllowed()
    {
        return LoggedInUser.IsSystemAdministrator || LoggedInUser.IsReportingGroupAdministrator;
    }

    protected override void Initialize()
    {
        base.Initialize();
        AddButtonCommand = new RelayCommand(p => Decide(UnknownWordManager.MarkWordToAdd), CanExecuteDetailsCommand);
        IgnoreButtonCommand = new RelayCommand(p => Decide(UnknownWordManager.MarkWordToRemove), CanExecuteDetailsCommand);
        SaveButtonCommand = new RelayCommand(ExecuteSave, CanExecuteDetailsCommand);
        if (!UsageAllowed())
        {
            return;
        }
        occurrencesGrid.SetLayoutProvider(new NewWordLocationGridLayoutProvider());
        SetDetailsviewControl(new UserControl { Content = occurrencesGrid });
        SOGrid.SetSelectionChangedHandler(new SelectionChangedEventHandler(OnSelectionChanged));
        SOGrid.TopHeader.Fill(StringResourceHelper.GetString("DLGUW_HeaderTitle"), "Header_640");
        SOGrid.OverviewDataGrid.SetLayoutProvider(new UnknownWordGridLayoutProvider());
        SetGridSplitter(SOGrid, DetailsviewControl);

        reportingGroupBox.ItemsSource = ReportingGroupRepository.GetInstance().GetGroupNames();
        reportingGroupBox.SelectionChanged += delegate { SelectOverviewItemByKey(string.Empty); };
        AddToolbarControl(reportingGroupBox);
        AddButton(StringResourceHelper.GetString("DLGUW_Add_Button"), "TBAdd", AddButtonCommand, Key.Insert);
        AddButton(StringResourceHelper.GetString("DLGUW_Ignore_Button"), "TBIgnore", IgnoreButtonCommand, Key.Delete);
        AddButton(StringResourceHelper.GetString("DLGUW_Save_Button"), "TBSave", SaveButtonCommand, Key.S);

        ContextMenu menu = new ContextMenu();
        menu.Items.Add(CreateMenuItem(StringResourceHelper.GetString("DLGUW_Add_Button"), "TBAdd", this));
        menu.Items.Add(CreateMenuItem(StringResourceHelper.GetString("DLGUW_Ignore_Button"), "TBIgnore", this));
        SOGrid.OverviewDataGrid.SetContextMenu(menu);
        BuildSOGrid();
    }

    /// <summary>
    /// The words of the chosen reporting group; none before a group is chosen.
    /// </summary>
    protected override IList GetOverviewItems()
    {
        string name = reportingGroupBox.SelectedItem as string;
        if (name == null)
        {
            return null;
        }
        return UnknownWordManager.GetUnknownWordsForGroup(ReportingGroupRepository.GetInstance().FindByName(name));
    }

    protected override string GetIdentificationValue(object item)
    {
        return ((UnknownWordWithNotify)item).Id.ToString();
    }

    protected override ItemWrapper GetWrapperObject(object item)
    {
        return item as UnknownWordWithNotify;
    }

    protected override bool FindSame(IList list, object item)
    {
        if (item == null || list == null)
        {
            return false;
        }
        long id = ((UnknownWordWithNotify)item).Id;
        foreach (UnknownWordWithNotify word in list)
        {
            if (word.Id == id)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Shows where the word occurred; nothing when no word is selected.
    /// </summary>
    protected override void SetSelectedItem(ItemWrapper item, bool isNew)
    {
        UnknownWordWithNotify word = item as UnknownWordWithNotify;
        occurrencesGrid.ItemsSource = word == null ? null : UnknownWordManager.GetUnknownWordOccurrences2(word.Word);
        occurrencesGrid.ApplyLayout();
    }

    private void AddButton(string text, string name, RelayCommand command, Key key)
    {
        Button button = CreateToolbarItem(text, name, this);
        SetKeyBinding(button, CreateKeyBinding(command, ModifierKeys.Control, key));
        SetDescriptionText(button);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SetSelectedItem(GetWrapperObject(SOGrid.GetSelectedItem()), false);
        UpdateToolbar();
    }

    /// <summary>
    /// A decided word leaves the list of words still to be decided.
    /// </summary>
    private void Decide(System.Func<PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord, bool> mark)
    {
        UnknownWordWithNotify word = SOGrid.GetSelectedItem() as UnknownWordWithNotify;
        if (word != null && mark(word.Word))
        {
            SelectOverviewItemByKey(string.Empty);
        }
    }

    /// <summary>
    /// Writes the spelling edited in the overview grid.
    /// </summary>
    private void ExecuteSave(object parameter)
    {
        UnknownWordWithNotify word = SOGrid.GetSelectedItem() as UnknownWordWithNotify;
        if (word != null)
        {
            SOGrid.OverviewDataGrid.CommitEdit(DataGridEditingUnit.Row, true);
            UnknownWordManager.UpdateUnknownWord2(word.Word);
            SelectOverviewItemByKey(word.Id.ToString());
        }
    }
}
