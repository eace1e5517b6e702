/*
 * Lists reporting groups from the ReportingGroupRepository singleton in an overview grid with a
 * detail view, and lets system administrators create or delete groups. One wrapper, currentGroup,
 * carries the group shown in the detail view and is shared by selection handling, the detail
 * control and the new-group flow. Creating runs as an edit mode: StartNewElement adds confirm and
 * dismiss toolbar buttons and starts editing. ExecuteConfirmNew validates the UI, stores the group
 * and selects it by name, while ExecuteDismiss leaves edit mode without saving. Deletion asks for
 * confirmation and relies on the repository to report its own failures.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;

public sealed class ReportingGroupPage : DetailsPageBase {
    private RelayCommand newButtonCommand;

    private RelayCommand deleteButtonCommand;

    private RelayCommand confirmNewButtonCommand;

    private RelayCommand dismissButtonCommand;

    /// <summary>
    /// A single wrapper instance is reused. GetWrapperObject and OnSelectionChanged overwrite its
    /// ReportingGroup, so anything still holding the returned wrapper sees later selections too.
    /// </summary>
    private ReportingGroupWrapper currentGroup = new ReportingGroupWrapper();

    public ReportingGroupPage(AppContext context, Window owner) : base(context, owner) {
        Initialize();
    }

    public RelayCommand NewButtonCommand {
        get {
            return newButtonCommand;
        }

        private set {
            newButtonCommand = value;
        }
    }

    public RelayCommand DeleteButtonCommand {
        get {
            return deleteButtonCommand;
        }

        private set {
            deleteButtonCommand = value;
        }
    }

    public RelayCommand ConfirmNewButtonCommand {
        get {
            return confirmNewButtonCommand;
        }

        private set {
            confirmNewButtonCommand = value;
        }
    }

    public RelayCommand DismissButtonCommand {
        get {
            return dismissButtonCommand;
        }

        private set {
            dismissButtonCommand = value;
        }
    }

    public override void NewElement() {
        StartNewElement();
    }

    /// <summary>
    /// Only system administrators may use the page.
    /// </summary>
    internal override bool UsageAllowed() {
        return LoggedInUser.IsSystemAdministrator;
    }

    protected override void Initialize() {
        base.Initialize();
        // InitializeCommands has to run before the key bindings below, which read the command
        // properties; if it ran later, those bindings would receive null commands.
        InitializeCommands();
        // The details control is set first because SetGridSplitter and the casts below read
        // DetailsviewControl.
        SetDetailsviewControl(new PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl());
        SOGrid.SetSelectionChangedHandler(new SelectionChangedEventHandler(OnSelectionChanged));
        string text = StringResourceHelper.GetString(StringLookup.jk(1707405371));
        SOGrid.TopHeader.Fill(text, StringLookup.jk(1707405386));
        SOGrid.OverviewDataGrid.SetLayoutProvider(new PELVOVAN.Apps.Administration.UIControls.ReportingGroupGridLayoutProvider());
        SetGridSplitter(SOGrid, DetailsviewControl);
        KeyBinding newKeyBinding = CreateKeyBinding(NewButtonCommand, ModifierKeys.Control, Key.N);
        text = StringResourceHelper.GetString(StringLookup.jk(1707405379));
        Button newButton = CreateToolbarItem(text, StringLookup.jk(1707405394), this);
        SetKeyBinding(newButton, newKeyBinding);
        SetDescriptionText(newButton);
        KeyBinding deleteKeyBinding = CreateKeyBinding(DeleteButtonCommand, ModifierKeys.Control, Key.Delete);
        text = StringResourceHelper.GetString(StringLookup.jk(1707397690));
        Button deleteButton = CreateToolbarItem(text, StringLookup.jk(1707397709), this);
        SetKeyBinding(deleteButton, deleteKeyBinding);
        SetDescriptionText(deleteButton);
        // The grid's context menu holds one item, created with the same second argument as the
        // delete toolbar button.
        ContextMenu contextMenu = new ContextMenu();
        text = StringResourceHelper.GetString(StringLookup.jk(1707396218));
        contextMenu.Items.Add(CreateMenuItem(text, StringLookup.jk(1707397709), this));
        SOGrid.OverviewDataGrid.SetContextMenu(contextMenu);
        PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl detailsControl = (PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl)DetailsviewControl;
        // Changing the topic package in the detail view calls OnTopicPackageChanged, which
        // refreshes the language field.
        detailsControl.TopicPackageChanged(new EventHandler(OnTopicPackageChanged));
        BuildSOGrid();
        UpdateDetailviewControl();
    }

    /// <summary>
    /// Hands the grid the repository's cached list itself, which is null when loading the groups
    /// failed.
    /// </summary>
    protected override System.Collections.IList GetOverviewItems() {
        List<ReportingGroup> groups = ReportingGroupRepository.GetInstance().GetGroups();
        return groups;
    }

    protected override string GetIdentificationValue(object item) {
        ReportingGroup group = (ReportingGroup)item;
        return group.Name;
    }

    /// <summary>
    /// Because of the as cast, an item that is not a ReportingGroup yields a null group. The shared
    /// wrapper is returned, not a new one.
    /// </summary>
    protected override ItemWrapper GetWrapperObject(object item) {
        currentGroup.ReportingGroup = item as ReportingGroup;
        return currentGroup;
    }

    /// <summary>
    /// Two groups count as the same when their names are equal under ordinal, case-sensitive string
    /// comparison. The list must be a List&lt;ReportingGroup&gt;, or the cast throws
    /// InvalidCastException.
    /// </summary>
    protected override bool FindSame(System.Collections.IList list, object item) {
        if (item == null || list == null) {
            return false;
        }

        List<ReportingGroup> groups = (List<ReportingGroup>)list;
        ReportingGroup target = (ReportingGroup)item;

        foreach (ReportingGroup group in groups) {
            if (group.Name == target.Name) {
                return true;
            }
        }

        return false;
    }

    protected override void SetSelectedItem(ItemWrapper item, bool state) {
        // The passed wrapper becomes currentGroup, so later calls to GetWrapperObject and the
        // new-group flow work on that object.
        currentGroup = (ReportingGroupWrapper)item;
        PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl detailsControl = (PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl)DetailsviewControl;
        detailsControl.UpdateDetailsviewControl(currentGroup);
    }

    protected override void EditModeStarted() {
        base.EditModeStarted();
        // The overview is locked while editing, and focus then moves to the element the detail
        // control chooses.
        LockOverview();
        PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl detailsControl = (PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl)DetailsviewControl;
        detailsControl.SetFocusElement();
    }

    protected override void EditModeFinished() {
        base.EditModeFinished();
        // The grid is rebuilt after base.EditModeFinished, so a group added during editing appears
        // in the refreshed list.
        BuildSOGrid();
    }

    private void InitializeCommands() {
        // New can always run and Delete follows the base page's details rule. Confirm and Dismiss
        // run only while the detail view is enabled.
        Action<object> executeNew = new Action<object>(ExecuteNew);

        NewButtonCommand = new RelayCommand(executeNew, new Predicate<object>(CanExecuteNew));
        DeleteButtonCommand = new RelayCommand(new Action<object>(ExecuteDelete), new Predicate<object>(CanExecuteDetailsCommand));
        ConfirmNewButtonCommand = new RelayCommand(new Action<object>(ExecuteConfirmNew), new Predicate<object>(CanExecuteConfirmNew));
        DismissButtonCommand = new RelayCommand(new Action<object>(ExecuteDismiss), new Predicate<object>(CanExecuteDismiss));
    }

    private void OnTopicPackageChanged(object sender, EventArgs e) {
        try {
            // The wait cursor is cleared in finally, so it is reset on the early return and on
            // exceptions too.
            Mouse.OverrideCursor = Cursors.Wait;
            PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl detailsControl = (PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl)DetailsviewControl;

            // With no selection, the language field keeps its previous value.
            if (detailsControl.TopicPackage.ValueCombo.SelectedValue == null) {
                return;
            }

            string selectedValue = detailsControl.TopicPackage.ValueCombo.SelectedValue.ToString();

            // An empty value, or one equal to the ComboBoxItem type name, clears the language
            // field instead of being looked up.
            if (!string.IsNullOrEmpty(selectedValue) && selectedValue != typeof(ComboBoxItem).ToString()) {
                // Only the text after the first 38 characters is logged and passed to
                // TopicPackageRepository.GetTopicPackageFromDisplayName to read the package language.
                selectedValue = selectedValue.Substring(38);
                ApplicationLogger.LogMessage(StringLookup.jk(1707405437) + selectedValue, null);
                // The package's Language, converted to text, is shown as the group language, with
                // an empty second argument.
                detailsControl.RepGroupLanguage.Set(TopicPackageRepository.GetTopicPackageFromDisplayName(selectedValue).Language.ToString(), string.Empty);
            } else {
                detailsControl.RepGroupLanguage.Set(string.Empty, string.Empty);
            }
        } finally {
            Mouse.OverrideCursor = null;
        }
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
        // A selection is handled only when its first added item is a ReportingGroup. The group
        // itself is then read from the grid's current selection, not from the event arguments.
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is ReportingGroup) {
            ApplicationLogger.LogMessage(StringLookup.jk(1707406112), null);
            ReportingGroup selected = (ReportingGroup)SOGrid.GetSelectedItem();

            if (selected != null) {
                // The shared wrapper is updated in place and handed to SetSelectedItem, which
                // pushes it into the detail view. The toolbar is refreshed and the detail view
                // enabled only after that.
                currentGroup.ReportingGroup = selected;
                SetSelectedItem(currentGroup, false);
                UpdateToolbar();
                SetDetailsviewEnabled(true);
            }
        }
    }

    private void ExecuteNew(object parameter) {
        StartNewElement();
    }

    private void ExecuteConfirmNew(object parameter) {
        try {
            Mouse.OverrideCursor = Cursors.Wait;
            PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl detailsControl = (PELVOVAN.Apps.Administration.UIControls.ReportingGroupDetailsviewControl)DetailsviewControl;

            // Invalid input only shows a message, and edit mode stays open so the fields can be
            // corrected.
            if (!detailsControl.CheckIfValidInput()) {
                string message = StringResourceHelper.GetString(StringLookup.jk(1707405476));
                string caption = StringResourceHelper.GetString(StringLookup.jk(1707405514));
                MessageBox.Show(message, caption);
            } else {
                currentGroup.ReportingGroup = detailsControl.GetReportingGroupFromUI();

                // AddGroup returns false after showing its own error dialog, and the page then
                // also stays in edit mode.
                if (ReportingGroupRepository.GetInstance().AddGroup(currentGroup.ReportingGroup)) {
                    EditModeFinished();
                    // Edit mode is closed before SelectOverviewItemByKey is called with the new name.
                    UpdateOverviewState();
                    SelectOverviewItemByKey(currentGroup.ReportingGroup.Name);
                }
            }
        } finally {
            Mouse.OverrideCursor = null;
        }
    }

    private void ExecuteDismiss(object parameter) {
        string message = StringResourceHelper.GetString(StringLookup.jk(1707406173));
        string caption = StringResourceHelper.GetString(StringLookup.jk(1707405514));

        // Answering No leaves edit mode and the entered values untouched.
        if (MessageBox.Show(message, caption, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes) {
            try {
                Mouse.OverrideCursor = Cursors.Wait;
                // Unlike confirm, the overview state is updated before edit mode ends. An empty
                // key is then selected because no new group exists.
                UpdateOverviewState();
                EditModeFinished();
                SelectOverviewItemByKey(string.Empty);
            } finally {
                Mouse.OverrideCursor = null;
            }
        }
    }

    private void ExecuteDelete(object parameter) {
        MessageBoxResult result;
        // The wrapper is created even when nothing is selected; a null ReportingGroup is how that
        // case is detected.
        ReportingGroupWrapper selected = new ReportingGroupWrapper((ReportingGroup)SOGrid.GetSelectedItem());
        string message, caption;

        if (selected.ReportingGroup == null) {
            message = StringResourceHelper.GetString(StringLookup.jk(1707405551));
            caption = StringResourceHelper.GetString(StringLookup.jk(1707405514));
            MessageBox.Show(message, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk);
            return;
        }

        message = StringResourceHelper.GetString(StringLookup.jk(1707405557));
        caption = StringResourceHelper.GetString(StringLookup.jk(1707407131));
        // The confirmation text is a format string whose {0} receives the group name.
        result = MessageBox.Show(string.Format(message, selected.ReportingGroup.Name), caption, MessageBoxButton.YesNo, MessageBoxImage.Question);

        try {
            Mouse.OverrideCursor = Cursors.Wait;

            // SelectOverviewItemByKey with an empty string runs after either answer; only Yes removes
            // the group.
            if (result == MessageBoxResult.Yes) {
                // RemoveGroup reports its own failures and returns nothing, so the overview is
                // reselected whether or not the removal succeeded.
                ReportingGroupRepository.GetInstance().RemoveGroup(selected.ReportingGroup);
            }

            SelectOverviewItemByKey(string.Empty);
        } finally {
            Mouse.OverrideCursor = null;
        }
    }

    private void StartNewElement() {
        // Each call creates and adds a confirm button bound to Ctrl+F and a dismiss button bound
        // to Ctrl+S.
        KeyBinding confirmKeyBinding = CreateKeyBinding(ConfirmNewButtonCommand, ModifierKeys.Control, Key.F);
        string text = StringResourceHelper.GetString(StringLookup.jk(1707396276));
        Button confirmButton = CreateToolbarItem(text, StringLookup.jk(1707407164), this);
        SetKeyBinding(confirmButton, confirmKeyBinding);
        AddToolbarItem(confirmButton);
        KeyBinding dismissKeyBinding = CreateKeyBinding(DismissButtonCommand, ModifierKeys.Control, Key.S);
        text = StringResourceHelper.GetString(StringLookup.jk(1707396324));
        Button dismissButton = CreateToolbarItem(text, StringLookup.jk(1707396343), this);
        SetKeyBinding(dismissButton, dismissKeyBinding);
        AddToolbarItem(dismissButton);
        // A new wrapper replaces currentGroup and is shown in the detail view before
        // EditModeStarted locks the overview.
        currentGroup = new ReportingGroupWrapper();
        SetSelectedItem(currentGroup, false);
        EditModeStarted();
    }

    private static bool CanExecuteNew(object parameter) {
        return true;
    }

    /// <summary>
    /// Confirm and Dismiss follow DetailsviewControl.IsEnabled, which OnSelectionChanged also sets
    /// to true.
    /// </summary>
    private bool CanExecuteConfirmNew(object parameter) {
        return DetailsviewControl.IsEnabled;
    }

    private bool CanExecuteDismiss(object parameter) {
        return DetailsviewControl.IsEnabled;
    }
}
