/*
 * Code-behind for the user details pane. UpdateDetailsviewControl fills the editable form from a
 * UserViewModel, FillDetailsReadOnly fills a disabled form from a User, and UpdateFromUI copies
 * the form back into the view model. Import and export delegates set through the properties are
 * passed to the acoustic model list only when UpdateDetailsviewControl runs, so set them before
 * that call. Role checkboxes decide whether the acoustic model and reporting group lists are
 * enabled; SubscribeForChanges attaches those role handlers and UnSubscribeForChanges detaches
 * them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using PELVOVAN.Apps.Administration.UIControls;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public partial class UserDetailsviewControl : UserControl
    {
        private SpeechLanguageDeviceCallback _exportEvnetHandler;
        private SpeechLanguageDeviceHandler _importEventHandler;
        /// <summary>
        /// Original field backgrounds, read right after InitializeComponent, so the Blame methods
        /// can restore them.
        /// </summary>
        private Brush _logonNameBackground;
        private Brush _genderBackground;
        private Brush _errorBackground = new SolidColorBrush(Color.FromRgb(255, 0, 0));
        private Brush _warningBackground = new SolidColorBrush(Color.FromRgb(255, 255, 0));

        public UserDetailsviewControl()
        {
            InitializeComponent();

            _logonNameBackground = UserName.Background;
            _genderBackground = Gender.Background;

            string headerRep = StringResourceHelper.GetString("HD_AssignedReportingGroups");
            string headerRepAss = StringResourceHelper.GetString("HD_AssignedReportingGroups");

            ReportingGroupAssignments.SetTitles(headerRep, headerRepAss);
        }

        public SpeechLanguageDeviceCallback ExportEventHandler
        {
            get { return _exportEvnetHandler; }
            set { _exportEvnetHandler = value; }
        }

        public SpeechLanguageDeviceHandler ImportEventHandler
        {
            get { return _importEventHandler; }
            set { _importEventHandler = value; }
        }

        public void FillDetailsReadOnly(User user)
        {
            UserName.Set(user.LogonName, string.Empty);
            UserName.IsEnabled = false;

            UserDescription.Set(user.Description, string.Empty);
            UserDescription.IsEnabled = false;

            FullName.Set(user.FullName, string.Empty);
            FullName.IsEnabled = false;

            // Gender gets a list holding only the current value, so the disabled combo shows just
            // that one entry.
            Gender.Set(user.Gender.ToString(), new List<string> { user.Gender.ToString() });
            Gender.IsEnabled = false;

            IntegrationDefinedGuid.Set(user.CustomGuid.ToString(), string.Empty);
            IntegrationDefinedGuid.IsEnabled = false;

            IntegrationDefinedStr.Set(user.CustomStringField, string.Empty);
            IntegrationDefinedStr.IsEnabled = false;

            // The numeric field is passed as its string form.
            IntegrationDefinedInt.Set(user.CustomNumericField.ToString());
            IntegrationDefinedInt.IsEnabled = false;
        }

        public void BlameLogonName(bool blame = true, bool error = false)
        {
            // blame=true with error=false gives the yellow warning brush, and error=true gives
            // red. blame=false restores the original background and ignores error.
            UserName.Background = blame ? (error ? _errorBackground : _warningBackground) : _logonNameBackground;
        }

        public void BlameGender(bool blame = true, bool error = false)
        {
            Gender.Background = blame ? (error ? _errorBackground : _warningBackground) : _genderBackground;
        }

        public void ShowAssignments(bool show)
        {
            // All three assignment stacks are shown or hidden together; Collapsed also frees their
            // layout space.
            if (show)
            {
                RolesStack.Visibility = Visibility.Visible;
                AcousticModelsStack.Visibility = Visibility.Visible;
                ReportingGroupsStack.Visibility = Visibility.Visible;
            }
            else
            {
                RolesStack.Visibility = Visibility.Collapsed;
                AcousticModelsStack.Visibility = Visibility.Collapsed;
                ReportingGroupsStack.Visibility = Visibility.Collapsed;
            }
        }

        public void SetTopHeader(string nameOfDetailsItem)
        {
            TopHeader.TopTextBlock.Text = nameOfDetailsItem;
        }

        public void UpdateDetailsviewControl(UserViewModel userWrapper, bool newUser)
        {
            // newUser changes only the log text, the password fields and the reporting group
            // lists; every other field is filled from the current user in both cases.
            User user = userWrapper.GetCurrentUser();

            if (newUser)
            {
                ApplicationLogger.LogMessage("Create a user without specified name", null);
            }
            else
            {
                ApplicationLogger.LogMessage(string.Format("Edit user with logon name: {0}", user.LogonName), null);
            }

            // A logon name "abc" and full name "A B" give the header "abc [A B]".
            SetTopHeader(String.Format("{0} [{1}]", user.LogonName, user.FullName));

            //----------
            // update general information.
            UserName.Set(user.LogonName, string.Empty);
            UserDescription.Set(user.Description, string.Empty);
            FullName.Set(user.FullName, string.Empty);
            // Unlike the read-only fill, the editable combo offers every gender name.
            Gender.Set(user.Gender.ToString(), UserViewModel.GetGenderNames());

            //update roles
            Roles.Author.IsChecked = user.IsAuthor;
            Roles.Editor.IsChecked = user.IsEditor;
            Roles.SystemAdministrator.IsChecked = user.IsSystemAdministrator;
            Roles.ReportingGroupAdministrator.IsChecked = user.IsReportingGroupAdministrator;

            //---------
            // security
            if (newUser)
            {
                // A new user starts with both password fields blank; an existing user gets the
                // values kept in the view model.
                Password.Set(string.Empty);
                PasswordConfirmation.Set(string.Empty);
            }
            else
            {
                Password.Set(userWrapper.GetPassword());
                PasswordConfirmation.Set(userWrapper.GetConfirmPassword());
            }

            //----------
            // Custom Fields
            IntegrationDefinedInt.Set(user.CustomNumericField.ToString());
            IntegrationDefinedStr.Set(user.CustomStringField, string.Empty);
            IntegrationDefinedGuid.Set(user.CustomGuid.ToString(), string.Empty);

            // set assignments
            AllAssignedAcousticModels.ExportEventHandler = _exportEvnetHandler;
            AllAssignedAcousticModels.ImportEventHandler = _importEventHandler;
            AllAssignedAcousticModels.Set(userWrapper.LoadAcousticModelSelections(), userWrapper.GetSavedAcousticModels());

            if (newUser)
            {
                List<string> emptyList = new List<string>();
                ApplicationLogger.LogMessage("-----Blame all list view stuff", null);
                // For a new user nothing is assigned, and every group name in the repository is
                // offered as unassigned.
                ReportingGroupAssignments.SetCollections(emptyList, ReportingGroupRepository.GetInstance().GetGroupNames());
            }
            else
            {
                ApplicationLogger.LogMessage("-----Set list view stuff for " + user.LogonName, null);
                ReportingGroupAssignments.SetCollections(userWrapper.GetReportingGroupNames(), userWrapper.GetUnassignedGroupNames());
            }
        }

        #region Roles update

        /// <summary>
        /// These four handlers only forward the new checkbox state to the matching UpdateUI method.
        /// </summary>
        public void AuthorRoleChecked(object sender, RoutedEventArgs e)
        {
            UpdateUIAuthorRoleDependent(true);
        }

        public void AuthorRoleUnChecked(object sender, RoutedEventArgs e)
        {
            UpdateUIAuthorRoleDependent(false);
        }

        public void ReportingGroupAdministratorRoleChecked(object sender, RoutedEventArgs e)
        {
            UpdateUIReportingGroupAdministratorRoleDependent(true);
        }
        
        public void ReportingGroupAdministratorRoleUnChecked(object sender, RoutedEventArgs e)
        {
            UpdateUIReportingGroupAdministratorRoleDependent(false);
        }

        public void SubscribeForChanges()
        {
            // The second argument true attaches a handler; UnSubscribeForChanges passes false for
            // the same four handlers to detach them.
            Roles.SubscribeRoleAuthorChecked(AuthorRoleChecked, true);
            Roles.SubscribeRoleAuthorUnChecked(AuthorRoleUnChecked, true);

            Roles.SubscribeRoleReportingGroupAdministratorChecked(ReportingGroupAdministratorRoleChecked, true);
            Roles.SubscribeRoleReportingGroupAdministratorUnChecked(ReportingGroupAdministratorRoleUnChecked, true);
        }

        public void UnSubscribeForChanges()
        {
            Roles.SubscribeRoleAuthorChecked(AuthorRoleChecked, false);
            Roles.SubscribeRoleAuthorUnChecked(AuthorRoleUnChecked, false);

            Roles.SubscribeRoleReportingGroupAdministratorChecked(ReportingGroupAdministratorRoleChecked, false);
            Roles.SubscribeRoleReportingGroupAdministratorUnChecked(ReportingGroupAdministratorRoleUnChecked, false);
        }

        #endregion

        public void SetFocusElement()
        {
            // Focus goes to the logon name's inner input element, not to the wrapper control.
            UserName.Value.Focus();
        }

        public void UpdateUIAuthorRoleDependent(bool isChecked)
        {
            ApplicationLogger.LogMessage("Author Role changed", null);

            if (!isChecked)
            {
                // The notice appears only when the Author role is cleared while reporting groups
                // or acoustic models are still assigned.
                if (ReportingGroupAssignments.SomethingAssigned() || AllAssignedAcousticModels.SomethingAssigned())
                {
                    string caption = StringResourceHelper.GetString("HD_AreYouSure");
                    string text = StringResourceHelper.GetString("MSG_SureReportingGroupLostByAuthorRoleUnselect");

                    // The dialog has only an OK button, so it informs rather than asks; on OK the
                    // Author checkbox is set to false, the value of isChecked.
                    if (MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        Roles.Author.IsChecked = isChecked;
                    }
                }
            }

            AllAssignedAcousticModels.IsEnabled = isChecked;

            // IsChecked is a nullable bool, so a null Reporting Group Administrator state counts
            // as unchecked; reporting groups stay enabled for either role.
            ReportingGroupAssignments.IsEnabled = isChecked || (Roles.ReportingGroupAdministrator.IsChecked.HasValue && Roles.ReportingGroupAdministrator.IsChecked.Value);
        }

        public void UpdateUIReportingGroupAdministratorRoleDependent(bool isChecked)
        {
            ApplicationLogger.LogMessage("Reporting Group Administrator Role changed", null);

            if (!isChecked)
            {
                // if the author role is checked we can skip any further checks
                if (Roles.Author.IsChecked.HasValue && Roles.Author.IsChecked.Value)
                {
                    return;
                }

                if (ReportingGroupAssignments.SomethingAssigned())
                {
                    string caption = StringResourceHelper.GetString("HD_AreYouSure");
                    string text = StringResourceHelper.GetString("MSG_SureReportingGroupLostByReportingGroupAdminRoleUnselect");

                    if (MessageBox.Show(text, caption, MessageBoxButton.OK, MessageBoxImage.Asterisk) == MessageBoxResult.OK)
                    {
                        Roles.ReportingGroupAdministrator.IsChecked = false;
                    }
                }
            }

            // Past the checks, the reporting group list simply follows the administrator box.
            ReportingGroupAssignments.IsEnabled = isChecked;
        }

        /// <summary>
        /// Unlike UpdateUIAuthorRoleDependent, this shows no dialog and sets both lists from the
        /// Author state alone, without checking the administrator role.
        /// </summary>
        public void EnableAssignmentsAuthorRoleDependent(bool isChecked)
        {
            ApplicationLogger.LogMessage(string.Format("EnableAssignmentsAuthorRoleDependent: {0}", isChecked), null);
            AllAssignedAcousticModels.IsEnabled = isChecked;
            ReportingGroupAssignments.IsEnabled = isChecked;
        }

        public void EnableAssignmentsReportingGroupAdministratorRoleDependent(bool isChecked)
        {
            ApplicationLogger.LogMessage(string.Format("EnableAssignmentsReportingGroupAdministratorRoleDependent: {0}", isChecked), null);

            if (!isChecked)
            {
                // An Author who is not a Reporting Group Administrator still gets the reporting
                // group list enabled. .Value needs a non-null IsChecked.
                if (Roles.Author.IsChecked.Value)
                {
                    isChecked = true;
                }
            }

            ReportingGroupAssignments.IsEnabled = isChecked;
        }

        public bool UpdateFromUI(ref UserViewModel extUser)
        {
            try
            {
                User newUserRow = null;

                // When LoadUser returns false, a new blank User is installed, so the fields below
                // always have a target object.
                if (!extUser.LoadUser())
                {
                    extUser.SetCurrentUser(new User());
                }

                // take the unchanged back if any
                newUserRow = extUser.GetCurrentUser();

                //----------
                // update general information.
                newUserRow.FullName = FullName.Value.Text;
                newUserRow.LogonName = UserName.Value.Text;
                newUserRow.Description = UserDescription.Value.Text;
                newUserRow.Gender = UserViewModel.ParseGender(Gender.ValueCombo.Text);

                //-----
                // update security (Password and PasswordConfirmation)
                extUser.SetPassword(Password.Value.Password);
                extUser.SetConfirmPassword(PasswordConfirmation.Value.Password);

                //-----
                // update Roles
                newUserRow.IsAuthor = Roles.Author.IsChecked.Value;
                newUserRow.IsEditor = Roles.Editor.IsChecked.Value;
                newUserRow.IsSystemAdministrator = Roles.SystemAdministrator.IsChecked.Value;
                newUserRow.IsReportingGroupAdministrator = Roles.ReportingGroupAdministrator.IsChecked.Value;

                // refresh assigned acoustic models
                extUser.SetAcousticModelSelections(AllAssignedAcousticModels.GetAcousticModelAssignments());

                // Refresh assigned Reporting Group

                extUser.SetReportingGroups(new List<ReportingGroup>());

                foreach (string groupName in ReportingGroupAssignments.AssignedData.Items)
                {
                    extUser.GetReportingGroups().Add(ReportingGroupRepository.GetInstance().FindByName(groupName));
                }

                // The Guid constructor throws on text that is not a valid GUID, and that lands in
                // the catch below.
                newUserRow.CustomGuid = new Guid(IntegrationDefinedGuid.Get());

                newUserRow.CustomNumericField = IntegrationDefinedInt.Get();

                newUserRow.CustomStringField = IntegrationDefinedStr.Get();

                return true;

            }
            catch (Exception ex)
            {
                // Every failure is shown in one error dialog with a fixed caption and reported to
                // the caller as false.
                string errorCaption = StringResourceHelper.GetString("MSG_UserDataUpdateFromUIError");
                ApplicationLogger.ShowErrorDialog(ex, errorCaption, MessageBoxImage.Exclamation, false);
                return false;
            }
        }
    }
}
