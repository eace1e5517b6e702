/*
 * Implements the user administration page: a grid lists every user from UserService, and a details
 * view shows, creates, edits and deletes the selected one. The page holds one UserViewModel in
 * _oUserSO. Grid selection replaces it, GetWrapperObject repoints it, and every command reads the
 * user from it. Each edit follows one order: SetEditMode (CREATE, MODIFY or DELETE), then the
 * toolbar gets Confirm and Dismiss buttons, then EditModeStarted. Confirm or dismiss runs
 * EditModeFinished, reselects the user by logon name and returns to IDLE. The details view also
 * exports and imports a user's acoustic models through
 * CentralRepositoryFactory.UserAdministration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal;
using System.Windows.Input;
using InputDevice = PELVOVAN.CentralRepository.InputDevice;
using System.Windows;
using PELVOVAN.Apps.Administration.UIControls;
using System.Windows.Controls;
using System.IO;
using PELVOVAN.Apps.Administration;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using Microsoft.Win32;

public sealed class UserManagementPage : DetailsPageBase
{
    /// <summary>
    /// Shared view model for the user shown in the details view. SelectedUsageChanged replaces it
    /// with a new instance, and GetWrapperObject, NewItem and DeleteCurrentItem change its current
    /// user in place.
    /// </summary>
    UserViewModel _oUserSO = new UserViewModel();

    #region constructor
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="context">Application context</param>
    /// <param name="parentWindow">Main window</param>
    public UserManagementPage(AppContext context, Window parentWindow) : base(context, parentWindow)
    {
        // Runs this class's Initialize override, which builds the details view, toolbar and grid.
        Initialize();
    }
    #endregion constructor

    #region Public methods
    #region change usage commands
    /// <summary>
    /// Each command is created in InitializeCommands and pairs an Execute method with a CanExecute
    /// predicate. The predicate for Delete and Modify is inherited.
    /// </summary>
    public RelayCommand NewButtonCommand { get; private set; }
    public RelayCommand DeleteButtonCommand { get; private set; }
    public RelayCommand ModifyButtonCommand { get; private set; }
    public RelayCommand ConfirmModifyButtonCommand { get; private set; }
    public RelayCommand ConfirmNewButtonCommand { get; private set; }
    public RelayCommand DismissButtonCommand { get; private set; }
    #endregion change Usage commands
    #region NewElement event handler
    /// <summary>
    /// Same entry as the New toolbar button and Ctrl+N, but without the log entry.
    /// </summary>
    public override void NewElement()
    {
        NewItem();
    }
    #endregion NewElement event handler
    #endregion Public methods



    #region Protected methods
    /// <summary>
    /// Indicates that the usage editor ist allowed
    /// </summary>
    internal override Boolean UsageAllowed()
    {
        // Only system administrators may use this page. Initialize checks this and stops before
        // building any UI for anyone else.
        return LoggedInUser.IsSystemAdministrator;
    }
    /// <summary>
    /// Initializes the control
    /// </summary>
    protected override void Initialize()
    {
        base.Initialize();

        // Commands are created before the permission check, so the command properties are set even
        // when the rest of the setup is skipped.
        InitializeCommands();
        if (!UsageAllowed())
        {
            return;
        }
        // From here on DetailsviewControl is a UserDetailsviewControl, which the casts in the rest
        // of the class depend on. Its export and import callbacks are ExportFromGSD and
        // ImportButtonCommand.
        SetDetailsviewControl(
            new UserDetailsviewControl());
        ((UserDetailsviewControl)DetailsviewControl).ShowAssignments(true);
        ((UserDetailsviewControl)DetailsviewControl).ExportEventHandler = new SpeechLanguageDeviceCallback(ExportFromGSD);
        ((UserDetailsviewControl)DetailsviewControl).ImportEventHandler = new SpeechLanguageDeviceHandler(ImportButtonCommand);

        // Grid selection drives the details view through SelectedUsageChanged.
        SOGrid.SetSelectionChangedHandler(new SelectionChangedEventHandler(SelectedUsageChanged));
        // set header
        string headerString = StringResourceHelper.GetString("DLGUS_HeaderTitle");
        SOGrid.TopHeader.Fill(headerString, "Header_640");
        SOGrid.OverviewDataGrid.SetLayoutProvider(new UserGridLayoutProvider());

        SetGridSplitter(SOGrid, DetailsviewControl);

        // Toolbar shortcuts are Ctrl+N for new, Ctrl+Delete for delete and Ctrl+M for modify.
        // Confirm and Dismiss are added only while an edit runs.
        KeyBinding newKeyBinding = CreateKeyBinding(
            NewButtonCommand, ModifierKeys.Control, Key.N);
        string name = StringResourceHelper.GetString("DLGUS_New_Button");
        Button newButton = CreateToolbarItem(
            name, "TBNew", this);
        SetKeyBinding(newButton,
            newKeyBinding);
        SetDescriptionText(newButton);

        KeyBinding deleteKeyBinding = CreateKeyBinding(
            DeleteButtonCommand, ModifierKeys.Control, Key.Delete);
        name = StringResourceHelper.GetString("DLGUS_Delete_Button");
        Button deleteButton = CreateToolbarItem(
            name, "TBDelete", this);
        SetKeyBinding(deleteButton,
            deleteKeyBinding);
        SetDescriptionText(deleteButton);

        KeyBinding modifyKeyBinding = CreateKeyBinding(
            ModifyButtonCommand, ModifierKeys.Control, Key.M);
        name = StringResourceHelper.GetString("DLGUS_Modify_Button");
        Button modifyButton = CreateToolbarItem(
            name, "TBModify", this);
        SetKeyBinding(modifyButton,
            modifyKeyBinding);
        SetDescriptionText(modifyButton);

        // The grid's context menu reuses the TBModify and TBDelete tags, so it offers the same two
        // actions as the toolbar.
        ContextMenu menu = new ContextMenu();
        name = StringResourceHelper.GetString("DLGUS_Modify_Button");
        menu.Items.Add(CreateMenuItem(name, "TBModify", this));
        name = StringResourceHelper.GetString("DLGUS_Delete_Button");
        menu.Items.Add(CreateMenuItem(name, "TBDelete", this));
        SOGrid.OverviewDataGrid.SetContextMenu(menu);

        // The grid is filled first and the details view is updated after it.
        BuildSOGrid();
        UpdateDetailviewControl();
    }
    /// <summary>
    /// Returns the overview list with user objects.
    /// </summary>
    protected override System.Collections.IList GetOverviewItems()
    {
        // Every user is listed, unfiltered. FindSame expects this list to be a List<User>.
        return UserService.Instance.GetAllUsers();
    }
    protected override string GetIdentificationValue(object o)
    {
        User u = (User)o;
        // The logon name is the key that SelectOverviewItemByKey uses to find a row again.
        return u.LogonName;
    }
    /// <summary>
    /// Returns the wrapper for the given user and keeps the reference to the
    /// currently active one.
    /// </summary>
    protected override ItemWrapper GetWrapperObject(object o)
    {
        // No new wrapper is made: every call repoints the same _oUserSO, so a wrapper handed out
        // earlier now refers to this user.
        _oUserSO.SetCurrentUser(o as User);
        return _oUserSO;
    }
    /// <summary>
    /// Checks if the given object is contained in the given list.
    /// </summary>
    protected override bool FindSame(System.Collections.IList list, object o)
    {
        // A null object is never found. Otherwise the list must be a List<User>, or the cast
        // throws.
        if (o == null)
        {
            return false;
        }

        List<User> inList = (List<User>)list;
        User user = (User)o;
        foreach (User u in inList)
        {
            // Users match by logon name using ordinal, case-sensitive string equality. For
            // example, "Admin" and "admin" count as different users.
            if (u.LogonName == user.LogonName)
            {
                return true;
            }
        }
        return false;
    }
    protected override void SetSelectedItem(ItemWrapper bo, bool isnew)
    {
        UserViewModel oBO = bo as UserViewModel;
        // Copies the current user's logon name into the view model's user name. This needs a
        // current user, so NewItem calls ResetUser first. ExecuteConfirmModifyButtonCommand reads
        // this value back as the name held before the edit.
        oBO.SetUserName(oBO.GetCurrentUser().LogonName);
        UserDetailsviewControl control = (UserDetailsviewControl)this.DetailsviewControl;
        if (control != null)
        {
            control.UpdateDetailsviewControl(oBO, isnew);
        }
    }

    protected override void EditModeStarted()
    {
        base.EditModeStarted();
        UserDetailsviewControl control = (UserDetailsviewControl)this.DetailsviewControl;
        // Shows the security section only during editing. EditModeFinished collapses it again.
        control.SecurityStack.Visibility = Visibility.Visible;
        control.SetFocusElement();
        // Assignment controls follow the role checkboxes. IsChecked.Value throws if a checkbox is
        // in its indeterminate (null) state.
        control.EnableAssignmentsAuthorRoleDependent(
            control.Roles.Author.IsChecked.Value);
        control.EnableAssignmentsReportingGroupAdministratorRoleDependent(
            control.Roles.ReportingGroupAdministrator.IsChecked.Value);
        // Pairs with UnSubscribeForChanges in EditModeFinished. Every path that starts an edit
        // must end in EditModeFinished, or the subscription stays active.
        control.SubscribeForChanges();
    }
    protected override void EditModeFinished()
    {
        base.EditModeFinished();
        UserDetailsviewControl control = (UserDetailsviewControl)this.DetailsviewControl;
        control.UnSubscribeForChanges();
        control.SecurityStack.Visibility = Visibility.Collapsed;
        // Gender can be edited only while creating a user. NewItem enables it and it is disabled
        // here for all edit modes.
        control.Gender.IsEnabled = false;
        // Rebuilds the grid so saved changes show. The confirm handlers then reselect the user by
        // logon name.
        BuildSOGrid();
    }
    #endregion Protected methods
    #region Command functions

    private void InitializeCommands()
    {
        // New is always executable. Confirm and Dismiss depend on the details view being enabled.
        NewButtonCommand = new RelayCommand(ExecuteNewButtonCommand, CanExecuteNewButtonCommand);
        DeleteButtonCommand = new RelayCommand(ExecuteDeleteButtonCommand, CanExecuteDetailsCommand);
        ModifyButtonCommand = new RelayCommand(ExecuteModifyButtonCommand, CanExecuteDetailsCommand);
        ConfirmModifyButtonCommand = new RelayCommand(ExecuteConfirmModifyButtonCommand, CanExecuteConfirmModifyButtonCommand);
        ConfirmNewButtonCommand = new RelayCommand(ExecuteConfirmNewButtonCommand, CanExecuteConfirmNewButtonCommand);
        DismissButtonCommand = new RelayCommand(ExecuteDismissButtonCommand, CanExecuteDismissButtonCommand);
    }

    #region NewButtonCommand support Functions
    private void ExecuteNewButtonCommand(object parameter)
    {
        ApplicationLogger.LogMessage("Usagetab: New button pressed.", null);
        NewItem();
    }
    /// <summary>
    /// Starts the creation of a new user.
    /// </summary>
    private void NewItem()
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // Enters CREATE mode before the Confirm (Ctrl+F) and Dismiss (Ctrl+S) buttons are
            // added. The same shortcuts are used for modify.
            SetEditMode(EditState.CREATE);
            KeyBinding confirmKeyBinding = CreateKeyBinding(
                ConfirmNewButtonCommand, ModifierKeys.Control, Key.F);
            String strConfirm = StringResourceHelper.GetString("DLGFinish_Button");
            Button ConfirmButton = CreateToolbarItem(
                strConfirm, "TBConfirm", this);
            SetKeyBinding(ConfirmButton,
                confirmKeyBinding);
            AddToolbarItem(ConfirmButton);
            KeyBinding dismissKeyBinding = CreateKeyBinding(
                DismissButtonCommand, ModifierKeys.Control, Key.S);
            String strDismiss = StringResourceHelper.GetString("DLGDismiss_Button");
            Button DismissButton = CreateToolbarItem(
                strDismiss, "TBDismiss", this);
            SetKeyBinding(DismissButton,
                dismissKeyBinding);
            AddToolbarItem(DismissButton);
            // The shared view model is reset before acoustic model selections are built from it,
            // so the selections belong to the new, empty user.
            _oUserSO.ResetUser();
            _oUserSO.SetAcousticModelSelections(AcousticModelSelection.CreateSelections(_oUserSO));
            // The true flag tells the details view to show a new user. EditModeStarted then
            // subscribes to changes and sets focus.
            SetSelectedItem(_oUserSO, true);
            EditModeStarted();
            UserDetailsviewControl control = (UserDetailsviewControl)this.DetailsviewControl;
            control.Gender.IsEnabled = true;
        }
        finally
        {
            // The wait cursor is cleared in finally, so a failure while building the UI does not
            // leave it stuck.
            Mouse.OverrideCursor = null;
        }
    }
    #endregion NewButtonCommand support Functions
    #region DeleteButtonCommand support Functions
    private void ExecuteDeleteButtonCommand(object parameter)
    {
        #region descriptor
        ApplicationLogger.LogMessage("Usage tab, change Mode: delete Usage started from menu.", null);
        #endregion descriptor
        // With nothing selected, an information box is shown and the edit state is left unchanged.
        if (_oUserSO.GetCurrentUser() == null)
        {
            String nothingtodelete = StringResourceHelper.GetString("DLGUS_NothingToDelete");
            String title = StringResourceHelper.GetString("DLG_ApplicationCaption");
            MessageBox.Show(nothingtodelete, title,
                MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        // DELETE mode is set before the questions and always returns to IDLE at the end, whether
        // or not the user is deleted.
        SetEditMode(EditState.DELETE);
        Boolean delete = false;
        // show question button
        String question = StringResourceHelper.GetString("DLGUS_DeleteQuestion");
        String caption = StringResourceHelper.GetString("DLGDelete_QuestionCaption");
        MessageBoxResult result = MessageBox.Show(
            String.Format(question, _oUserSO.GetCurrentUser().LogonName), caption,
            MessageBoxButton.YesNo, MessageBoxImage.Question);
        if (result == MessageBoxResult.Yes)
        {
            // Deleting a system administrator needs a second Yes/No confirmation. Answering No to
            // either question cancels the delete.
            if (_oUserSO.GetCurrentUser().IsSystemAdministrator)
            {
                question = StringResourceHelper.GetString("DLGUS_AdminDeleteQuestion");
                caption = StringResourceHelper.GetString("DLGDelete_Caption");
                result = MessageBox.Show(question, caption,
                    MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    delete = true;
                }
            }
            else
            {
                delete = true;
            }
        }
        if (delete)
        {
            DeleteCurrentItem();
        }
        else
        {
            // When the delete is cancelled, the grid is only rebuilt.
            BuildSOGrid();
        }
        SetEditMode(EditState.IDLE);
    }
    /// <summary>
    /// Function removes the current user from the repository and clears
    /// the selection.
    /// </summary>
    private void DeleteCurrentItem()
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            // The user is deleted in the repository first. Then the view model's current user is
            // cleared and the grid selection is set to an empty key.
            UserService.Instance.DeleteUser(_oUserSO.GetCurrentUser());
            _oUserSO.SetCurrentUser(null);
            SelectOverviewItemByKey(String.Empty);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }
    #endregion DeleteButtonCommand support Functions
    #region ModifyButtonCommand support Functions
    /// <summary>
    /// ModifyButtonCommand support functions: Call ModifyHandler ...
    /// </summary>
    private void ExecuteModifyButtonCommand(object parameter)
    {
        #region descriptor
        ApplicationLogger.LogMessage("Usagetab: Modify button pressed.", null);
        #endregion descriptor
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            #region descriptor
            ApplicationLogger.LogMessage("Usage tab, change Mode: modify Usage started from menu.", null);
            #endregion descriptor
            // This check runs inside try, so returning early still clears the wait cursor.
            if (_oUserSO.GetCurrentUser() == null)
            {
                String nothingtomodify = StringResourceHelper.GetString("DLGUS_NothingToModify");
                String title = StringResourceHelper.GetString("DLG_ApplicationCaption");
                MessageBox.Show(nothingtomodify, title,
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            // MODIFY mode is set before UpdateOverviewState, which the log entry describes as
            // disabling the overview.
            SetEditMode(EditState.MODIFY);
            #region descriptor
            ApplicationLogger.LogMessage("Usagetab: Disable Overview.", null);
            #endregion descriptor
            UpdateOverviewState();
            // Confirm and Dismiss use the same Ctrl+F and Ctrl+S shortcuts as in NewItem, but
            // Confirm is bound to the modify command.
            KeyBinding confirmKeyBinding = CreateKeyBinding(
            ConfirmModifyButtonCommand, ModifierKeys.Control, Key.F);
            String strConfirm = StringResourceHelper.GetString("DLGFinish_Button");
            Button ConfirmButton = CreateToolbarItem(
                strConfirm, "TBConfirm", this);
            SetKeyBinding(ConfirmButton,
                confirmKeyBinding);
            AddToolbarItem(ConfirmButton);
            KeyBinding dismissKeyBinding = CreateKeyBinding(
                DismissButtonCommand, ModifierKeys.Control, Key.S);
            String strDismiss = StringResourceHelper.GetString("DLGDismiss_Button");
            Button DismissButton = CreateToolbarItem(
                strDismiss, "TBDismiss", this);
            SetKeyBinding(DismissButton,
                dismissKeyBinding);
            AddToolbarItem(DismissButton);
            #region descriptor
            ApplicationLogger.LogMessage("Usagetab: Confirm and dismiss buttons added.", null);
            #endregion descriptor
            EditModeStarted();
            #region descriptor
            ApplicationLogger.LogMessage("Usagetab: Edit mode started.", null);
            ApplicationLogger.LogMessage("Usage tab, change Mode: modify Usage ready.", null);
            #endregion descriptor
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }
    #endregion ModifyButtonCommand support Functions
    #region ConfirmModifyButtonCommand support Functions
    /// <summary>
    /// ConfirmModifyButtonCommand support Functions: Call ConfirmModifyHandler ...
    /// </summary>
    private void ExecuteConfirmModifyButtonCommand(object parameter)
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UserDetailsviewControl control = (UserDetailsviewControl)this.DetailsviewControl;
            // The logon name is captured before UpdateFromUI can change the view model, so it
            // still holds the name from before the edit.
            String logonName = _oUserSO.GetUserName();
            // Saving runs only if UpdateFromUI succeeds, because && stops at the first false. If
            // either step fails, edit mode and the Confirm and Dismiss buttons stay in place so
            // the user can correct the input.
            if (control.UpdateFromUI(ref _oUserSO) &&
                _oUserSO.SaveUserChanges())
            {
                String violating = String.Empty;
                // The reporting-group check runs after saving and cannot undo the save. Its
                // warning is shown only if the user is an author.
                if (ListViolatingReportingGroups(out violating))
                {
                    String msg = StringResourceHelper.GetString("AMC_RGmissingException");
                    violating = msg + violating;
                    if (_oUserSO.GetCurrentUser().IsAuthor)
                    {
                        String caption = StringResourceHelper.GetString("AMC_Warning");
                        ApplicationLogger.ShowMessageDialog(violating, caption, MessageBoxImage.Asterisk,
                            false);
                    }
                }
                // The edit is closed first: change subscriptions end and the grid is rebuilt. Then
                // the overview is updated and the edited user is selected by its current logon
                // name.
                EditModeFinished();
                UpdateOverviewState();
                this.SelectOverviewItemByKey(_oUserSO.GetCurrentUser().LogonName);
                // If administrators edit their own account, LoggedInUser is reloaded from the
                // repository under the name held after the edit. UsageAllowed then reads the saved
                // roles.
                if (logonName == LoggedInUser.LogonName)
                    LoggedInUser = UserService.Instance.GetUser(_oUserSO.GetUserName());
                SetEditMode(EditState.IDLE);
            }
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }
    #endregion ConfirmModifyButtonCommand support Functions
    #region DismissButtonCommand support Functions
    /// <summary>
    /// DismissButtonCommand support Functions
    /// </summary>
    private void ExecuteDismissButtonCommand(object parameter)
    {
        String question = StringResourceHelper.GetString("DLGDismiss_Question");
        String caption = StringResourceHelper.GetString("DLG_ApplicationCaption");
        // Any answer other than Yes keeps the edit open with all changes in place.
        if (MessageBox.Show(question, caption, MessageBoxButton.YesNo,
            MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                // Discards the edit without saving. The grid is rebuilt from the repository, and
                // when creating, the new user is never saved.
                UpdateOverviewState();
                EditModeFinished();
                // When there is no current user, nothing is reselected.
                if (_oUserSO.GetCurrentUser() != null)
                {
                    this.SelectOverviewItemByKey(_oUserSO.GetCurrentUser().LogonName);
                }
                SetEditMode(EditState.IDLE);
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }

        }
    }
    #endregion DismissButtonCommand support Functions
    #region ConfirmNewButtonCommand support Functions
    /// <summary>
    /// ConfirmNewButtonCommand support Functions: Call ConfirmNewHandler ...
    /// </summary>
    private void ExecuteConfirmNewButtonCommand(object parameter)
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            UserDetailsviewControl control = (UserDetailsviewControl)this.DetailsviewControl;
            // Same flow as confirming a modify, but SaveNewUser stores a new user. LoggedInUser is
            // not refreshed because a new user cannot be the one logged in.
            if (control.UpdateFromUI(ref _oUserSO) &&
                _oUserSO.SaveNewUser())
            {
                String violating = String.Empty;
                if (ListViolatingReportingGroups(out violating))
                {
                    String msg = StringResourceHelper.GetString("AMC_RGmissingException");
                    violating = msg + violating;
                    if (_oUserSO.GetCurrentUser().IsAuthor)
                    {
                        String caption = StringResourceHelper.GetString("AMC_Warning");
                        ApplicationLogger.ShowMessageDialog(violating, caption, MessageBoxImage.Asterisk,
                            false);
                    }
                }
                EditModeFinished();
                UpdateOverviewState();
                this.SelectOverviewItemByKey(_oUserSO.GetCurrentUser().LogonName);
                SetEditMode(EditState.IDLE);
            }
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }
    #endregion ConfirmNewButtonCommand support Functions
    #region SelectionChanged event handler
    private void SelectedUsageChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only the first added item is checked. Events that only remove items, or whose new item
        // is not a User, are ignored.
        if (e.AddedItems.Count > 0)
        {
            if (e.AddedItems[0] is User)
            {

                #region descriptor
                ApplicationLogger.LogMessage("Usage editor. Changed usage selection event captured. This item has been selected: ", null);
                #endregion descriptor
                // The user is read from the grid's current selection, not from the event
                // arguments.
                User user = (User)SOGrid.GetSelectedItem();
                if (user != null)
                {
                    string key = user.LogonName;
                    #region descriptor
                    ApplicationLogger.LogMessage(string.Format(
                                "   Key={0}", key), null);
                    #endregion descriptor

                    // A new UserViewModel replaces _oUserSO, so wrappers handed out earlier keep
                    // pointing at the previous user.
                    _oUserSO = new UserViewModel(user);
                    SetSelectedItem(_oUserSO, false);
                    SetDetailsviewEnabled(true);
                    UpdateToolbar();
                }
            }
        }
    }
    #endregion SelectionChanged event handler
    #region helpers
    /// <summary>
    /// Returns true, if one or more reporting groups are not assigned to
    /// at least one acoustic model.
    /// </summary>
    /// <param name="violating">List of assignment violating reporting groups</param>
    /// <returns>True, if assigment violation found</returns>
    private Boolean ListViolatingReportingGroups(out String violating)
    {
        violating = String.Empty;
        Boolean ret = false;
        List<String> violatingList = new List<String>();
        // A null list of reporting groups counts as no violation and gives an empty string.
        if (_oUserSO.GetReportingGroups() == null)
        {
            return ret;
        }
        foreach (ReportingGroup rg in _oUserSO.GetReportingGroups())
        {
            // A reporting group violates the rule when no assigned acoustic model has the same
            // language. Assigned models are loaded again for each group. For example, groups
            // Cardio (en) and Neuro (de) with only an en model give the string "Neuro, de" and
            // return true.
            if (_oUserSO.LoadAssignedAcousticModels().FindAll(
                m => m.Language == rg.Language).Count == 0)
            {
                String s = String.Format("{0}, {1}", rg.Name, rg.Language);
                violatingList.Add(s);
                ret = true;
            }
        }
        // Violations are joined one per line. The callers put a resource message in front of this
        // text.
        violating = String.Join(Environment.NewLine, violatingList.ToArray());
        return ret;
    }

    /// <summary>
    /// Exports an acoustic model associated with a certain SpeechRecognition 
    /// language and a certain InputDevice from the GSD to the local fs. 
    /// Allows to analyze a model enterprise internally.
    /// </summary>
    private void ExportFromGSD(SpeechRecognitionLanguage sr, InputDevice id)
    {
        SaveFileDialog saveFileDialog = new SaveFileDialog();
        saveFileDialog.Title = StringResourceHelper.GetString("DLGUS_SaveAcousticModelCaption");
        saveFileDialog.Filter = StringResourceHelper.GetString("DLGUS_SaveAcousticModelFilter");
        Boolean? dialogResult = saveFileDialog.ShowDialog();
        // The export runs only when the save dialog returns true, so cancelling writes nothing.
        if ((dialogResult == true) && (dialogResult != null))
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                String login = _oUserSO.GetUserName();
                try
                {
                    List<AcousticModel> assignedModels =
                        CentralRepositoryFactory.UserAdministration.GetAssignedAcousticModels(login);
                    // The model is matched by speech recognition language and input device. If
                    // none is assigned, the exception goes to the catch below and is shown as a
                    // warning dialog.
                    AcousticModel assignedModel = assignedModels.Find(
                        am => am.Language == sr &&
                            am.DeviceType == id);
                    if (assignedModel == null)
                    {
                        throw new PELVOVANAcousticProfileNotAssignedException(
                            login, sr, id);
                    }
                    byte[] model = CentralRepositoryFactory.UserAdministration.ExportAcousticModel(
                        login, assignedModel);
                    // File.Create overwrites an existing file at the chosen path with the exported
                    // bytes.
                    using (FileStream fs = File.Create(saveFileDialog.FileName))
                    {
                        fs.Write(model, 0, model.Length);
                    }
                }
                catch (Exception e)
                {
                    String caption = StringResourceHelper.GetString("AMC_WarningCaption");
                    ApplicationLogger.ShowErrorDialog(e, caption, MessageBoxImage.Exclamation, false);
                }
            }
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
    }
    /// <summary>
    /// Imports an acoustic model and assigns it to the current user. If an
    /// acoustic model for sr+id is currently assigned the user decides
    /// if it has to be overwritten.
    /// Model is read from file system.
    /// </summary>
    private void ImportButtonCommand(SpeechRecognitionLanguage sr, InputDevice id)
    {
        OpenFileDialog openFileDialog = new OpenFileDialog();
        openFileDialog.Title = StringResourceHelper.GetString("DLGUS_OpenAcousticModelCaption");
        openFileDialog.Filter = StringResourceHelper.GetString("DLGUS_OpenAcousticModelFilter");
        openFileDialog.CheckFileExists = true;

        String warning = StringResourceHelper.GetString("DLGUS_AssignWarning");
        String confirm = StringResourceHelper.GetString("DLGUS_AssignWarningCaption");
        // The warning comes before the file dialog. Cancel stops here before any file is chosen.
        if (MessageBox.Show(warning, confirm,
            MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
        {
            return;
        }

        Boolean? dialogResult = openFileDialog.ShowDialog();
        if ((dialogResult == true) && (dialogResult != null))
        {
            // Checks again that the file exists, although the dialog already sets CheckFileExists.
            // A missing file is reported with its name filled into the message.
            if (File.Exists(openFileDialog.FileName))
            {
                String login = _oUserSO.GetUserName();
                try
                {
                    // The result is not used. An exception from this call, the lookup below or the
                    // missing-assignment throw goes to the outer catch.
                    CentralRepositoryFactory.UserAdministration.GetUser(login);
                    List<AcousticModel> assignedModels =
                        CentralRepositoryFactory.UserAdministration.GetAssignedAcousticModels(login);
                    AcousticModel assignedModel = assignedModels.Find(
                        am => am.Language == sr &&
                            am.DeviceType == id);
                    // A model can only be imported where one is already assigned for the same
                    // language and device. The assigned model is shown in the confirmation dialog
                    // as the one being replaced.
                    if (assignedModel == null)
                    {
                        throw new PELVOVANAcousticProfileNotAssignedException(
                            login, sr, id);
                    }
                    Byte[] model = File.ReadAllBytes(openFileDialog.FileName);
                    User modelUsedBy;
                    AcousticModel modelToImport;
                    // Reads from the file's bytes the model it holds and the user it belongs to,
                    // without importing anything. The confirmation dialog compares these with the
                    // current user and assigned model.
                    CentralRepositoryFactory.UserAdministration.QueryExportedAcousticModel(
                        model, out modelUsedBy, out modelToImport);
                    AcousticModelImportConfirmationDialog dlg =
                        new AcousticModelImportConfirmationDialog(
                            _oUserSO.GetCurrentUser(),
                            modelUsedBy,
                            assignedModel,
                            modelToImport);
                    Boolean? result = dlg.ShowDialog();
                    // Only a true dialog result imports. Import failures get their own error
                    // dialog, and the wait cursor is cleared in finally.
                    if ((result == true) && (result != null))
                    {
                        try
                        {
                            Mouse.OverrideCursor = Cursors.Wait;
                            CentralRepositoryFactory.UserAdministration.ImportAcousticModel(login, model);
                            String important = StringResourceHelper.GetString("AMC_ImportSuccess");
                            String caption = StringResourceHelper.GetString("AMC_Success");
                            ApplicationLogger.ShowMessageDialog(important, caption, MessageBoxImage.Asterisk,
                                false);
                        }
                        catch (Exception e)
                        {
                            String caption = StringResourceHelper.GetString("AMC_AssignErrorCaption");
                            ApplicationLogger.ShowErrorDialog(e, caption, MessageBoxImage.Hand,
                                false);
                        }
                        finally
                        {
                            Mouse.OverrideCursor = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    String caption = StringResourceHelper.GetString("AMC_AssignErrorCaption");
                    ApplicationLogger.ShowErrorDialog(e, caption, MessageBoxImage.Hand,
                        false);
                }
            }
            else
            {
                String important = StringResourceHelper.GetString("AMC_FileNotFound");
                String caption = StringResourceHelper.GetString("AMC_FileNotFoundCaption");
                ApplicationLogger.ShowMessageDialog(string.Format(important, openFileDialog.FileName), caption, MessageBoxImage.Asterisk,
                    false);
            }
        }
    }
    #endregion helpers
    #region CanExecute functions
    static Boolean CanExecuteNewButtonCommand(object parameter)
    {
        return true;
    }
    Boolean CanExecuteConfirmModifyButtonCommand(object parameter)
    {
        // Confirm and Dismiss for both new and modify are executable only while the details view
        // is enabled.
        return DetailsviewControl.IsEnabled;
    }
    Boolean CanExecuteConfirmNewButtonCommand(object parameter)
    {

        return DetailsviewControl.IsEnabled;
    }
    Boolean CanExecuteDismissButtonCommand(object parameter)
    {
        return DetailsviewControl.IsEnabled;
    }
    #endregion CanExecute functions
    #endregion command functions
}
