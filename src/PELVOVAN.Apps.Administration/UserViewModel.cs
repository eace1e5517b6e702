/*
 * Holds the editing state for one user in the administration screens: the User object, the logon
 * name used for repository calls, the typed password and its repeat, and the assigned reporting
 * groups and acoustic model selections. The constructor that takes a User loads those assignments
 * from the central repository, and ResetUser clears them for a new entry. On save, ValidateUser
 * checks the passwords, logon name and gender. SaveNewUser or SaveUserChanges then writes the user
 * through UserService and reconciles acoustic models and reporting groups, with
 * ValidateGroupAssignments comparing the local group list against the repository one group at a
 * time. Most known PELVOVAN exceptions are shown without closing the window, while internal errors
 * and any other exception use the fatal dialog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PELVOVAN;
using PELVOVAN.CentralRepository;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common.Utils;

using System.Windows;


public sealed class UserViewModel : ItemWrapper
{
    #region Private fields
    
    /// <summary>
    /// Marks an unset logon name; ValidateUser compares against it with ==, so a null LogonName
    /// does not count as unset.
    /// </summary>
    private static readonly string NULLSTRING = String.Empty;
    private User user;
    /// <summary>
    /// Selections loaded for an existing user, or an empty list after ResetUser; exposed by
    /// GetSavedAcousticModels.
    /// </summary>
    private List<AcousticModelSelection> assignedAcousticProfiles;
    /// <summary>
    /// Filled only by SetAcousticModelSelections and iterated by SaveAcousticModelAssignments; both
    /// constructors and ResetUser leave it null, so it must be set before saving.
    /// </summary>
    private List<AcousticModelSelection> unAssignedAcousticProfiles;
    private string passwordControlPassword;
    private string passwordControlPasswordRepeat;
    /// <summary>
    /// Logon name sent with every repository call; it can differ from user.LogonName until a save
    /// copies the user's value back into it.
    /// </summary>
    private string logonname = String.Empty;
    /// <summary>
    /// The desired group membership; ValidateGroupAssignments makes the repository match this list.
    /// </summary>
    private List<ReportingGroup> assignedReportingGroups = new List<ReportingGroup>();
    private List<AcousticModel> assignedAcousticModels = new List<AcousticModel>();
    /// <summary>
    /// Static and shared by all instances; ResetPasswords fills both password fields with it, and
    /// SaveUserChanges skips the password change while the typed password still equals it.
    /// </summary>
    private static string replacementPassword = "";

    #endregion

    /// <summary>
    /// For when a new user is being created
    /// </summary>
    public UserViewModel()
    {
        // No repository data is loaded; user stays null until ResetUser, SetCurrentUser or
        // LoadUser sets it, and ValidateUser needs a non-null user.
        this.user = null;
    }

    /// <summary>
    /// For when an existing user is being edited
    /// the assigned reportinggroups and acousticmodels are loaded
    /// </summary>
    /// <param name="user"></param>
    public UserViewModel(User user)
    {
        this.user = user;
        ResetPasswords();
        // Must be set before the loads below: the first two query the repository by logonname, and
        // the third receives this instance.
        this.logonname = user.LogonName;

        this.assignedReportingGroups = this.GetAssignedReportingGroups();
        // Filled before the selections are built, so the assignment fields are already set when
        // this instance is passed to CreateSelections.
        this.assignedAcousticModels = this.LoadAssignedAcousticModels();
        this.assignedAcousticProfiles = this.LoadAcousticModelSelections();
        this.unAssignedAcousticProfiles = null;
    }

    /// <summary>
    /// Resets both password strings to the replacement password
    /// </summary>
    public void ResetPasswords()
    {
        SetPassword(replacementPassword);
        SetConfirmPassword(replacementPassword);
    }

    #region Public accessors
    
    /// <summary>
    /// Logonname
    /// </summary>
    public string GetUserName()
    {
        return logonname;
    }

    /// <summary>
    /// Changes only the logon name used for repository calls; user.LogonName is left as it is.
    /// </summary>
    public void SetUserName(string userName)
    {
        logonname = userName;
    }

    /// <summary>
    /// The acoustic model selections loaded for this user
    /// </summary>
    public List<AcousticModelSelection> GetSavedAcousticModels()
    {
        return assignedAcousticProfiles;
    }

    /// <summary>
    /// The user
    /// </summary>
    public User GetCurrentUser()
    {
        return this.user;
    }

    /// <summary>
    /// Replaces the User object without reloading groups, models or logonname.
    /// </summary>
    public void SetCurrentUser(User user)
    {
        this.user = user;
    }

    /// <summary>
    /// The reportinggroups assigned to this user
    /// </summary>
    public List<ReportingGroup> GetReportingGroups()
    {
        return assignedReportingGroups;
    }

    /// <summary>
    /// The list reference is stored, so later changes to it by the caller change what
    /// ValidateGroupAssignments will write.
    /// </summary>
    public void SetReportingGroups(List<ReportingGroup> reportingGroups)
    {
        assignedReportingGroups = reportingGroups;
    }

    /// <summary>
    /// The acoustic models assigned to this user
    /// </summary>
    public List<AcousticModel> GetAcousticModels()
    {
        return assignedAcousticModels;
    }

    public void SetAcousticModels(List<AcousticModel> acousticModels)
    {
        assignedAcousticModels = acousticModels;
    }

    /// <summary>
    /// The password
    /// </summary>
    public string GetPassword()
    {
        return passwordControlPassword;
    }

    public void SetPassword(string password)
    {
        passwordControlPassword = password;
    }

    /// <summary>
    /// The repeated password
    /// </summary>
    public string GetConfirmPassword()
    {
        return passwordControlPasswordRepeat;
    }

    public void SetConfirmPassword(string password)
    {
        passwordControlPasswordRepeat = password;
    }

    #endregion

    #region Public static methods

    /// <summary>
    /// The empty value used for an unset logonname
    /// </summary>
    /// <returns></returns>
    public static string GetEmptyValue()
    {
        return NULLSTRING;
    }

    /// <summary>
    /// Retrieve a list with the supported gender types as strings
    /// </summary>
    /// <returns></returns>
    public static List<string> GetGenderNames()
    {
        // Enum.GetValues yields every value, NotSet included, ordered by underlying value, and
        // each name can be mapped back by ParseGender.
        List<string> genders = new List<string>();
        foreach (UserGender gender in Enum.GetValues(typeof(UserGender)))
        {
            genders.Add(gender.ToString());
        }
        return genders;
    }

    /// <summary>
    /// Given a string value, identify the corresponding gender type...
    /// </summary>
    /// <returns></returns>
    public static UserGender ParseGender(string genderString)
    {
        foreach (UserGender gender in Enum.GetValues(typeof(UserGender)))
        {
            // Exact, case-sensitive match on the enum name.
            if (gender.ToString() == genderString)
                return gender;
        }
        // The message is a resource key, not display text.
        throw new ArgumentException("UI.User.Error.Message.GenderRepresentNotSupported");
    }

    #endregion

    #region Public instance methods

    /// <summary>
    /// Clears out the information so that a new user may be entered...
    /// </summary>
    public void ResetUser()
    {
        // gender NotSet and an empty logon name make ValidateUser reject the new user until both
        // are filled in.
        user = new User();
        user.LogonName = UserViewModel.NULLSTRING;
        user.Gender = UserGender.NotSet;
        logonname = String.Empty;
        ResetPasswords();

        // Null groups make GetReportingGroupNames, ContainsReportingGroup and
        // ValidateGroupAssignments throw until SetReportingGroups supplies a list.
        assignedReportingGroups = null;
        unAssignedAcousticProfiles = null;
        // Empty rather than null, so GetSavedAcousticModels returns an empty list for a new user.
        assignedAcousticProfiles = new List<AcousticModelSelection>();
    }

    /// <summary>
    /// Retrieves the user for the current logonname
    /// returns true/false depending on whether or not there is a valid current user.
    /// </summary>
    /// <returns></returns>
    public bool LoadUser()
    {
        ApplicationLogger.LogMessage("Get User", null);
        // Only the User object is reloaded; groups, models and selections keep their earlier
        // values.
        user = UserService.GetInstance().GetUser(logonname);
        // A null result gives false; an exception from GetUser reaches the caller, since nothing
        // here catches it.
        return (user != null);
    }

    /// <summary>
    /// Sets the acoustic model selections that are written when saving
    /// </summary>
    /// <param name="selections"></param>
    public void SetAcousticModelSelections(List<AcousticModelSelection> selections)
    {
        this.unAssignedAcousticProfiles = selections;
    }

    /// <summary>
    /// Retrieves the acoustic model selections for this user
    /// </summary>
    /// <returns></returns>
    public List<AcousticModelSelection> LoadAcousticModelSelections()
    {
        ApplicationLogger.LogMessage(StringLookup.Get(1707394896), null);
        // Passes this instance, so the selections are built from its current state.
        return AcousticModelSelection.CreateSelections(this);
    }

    /// <summary>
    /// Retrieves all of the reporting groups that are assigned for a given user
    /// </summary>
    /// <returns></returns>
    private List<ReportingGroup> GetAssignedReportingGroups()
    {
        try
        {
            ApplicationLogger.LogMessage("Retrieving reporting groups...", null);
            return CentralRepositoryFactory.UserAdministration.GetAssignedReportingGroups(logonname);
        }
        catch(PELVOVANUserNotFoundException pelvovanUserNotFoundException)
        {
            // A missing user is a non-fatal warning; it and any other failure both end in an empty
            // list, the other failure after the fatal dialog.
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvovanUserNotFoundException, title, MessageBoxImage.Warning, false);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }

        return new List<ReportingGroup>();
    }

    /// <summary>
    /// Retrieves all of the acoustic models for this user
    /// </summary>
    /// <returns></returns>
    public List<AcousticModel> LoadAssignedAcousticModels()
    {
        try
        {
            ApplicationLogger.LogMessage("Retrieving Acoustic Models...", null);
            return CentralRepositoryFactory.UserAdministration.GetAssignedAcousticModels(logonname);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        // Null rather than an empty list, unlike GetAssignedReportingGroups.
        return null;
    }

    /// <summary>
    /// Adds a reporting group to the user
    /// </summary>
    /// <param name="reportingGroup"></param>
    /// <returns></returns>
    public bool AssignToReportingGroup(ReportingGroup reportingGroup)
    {
        try
        {
            ApplicationLogger.LogMessage(String.Format("Adding ReportingGroup {0} to {1}", logonname, reportingGroup.Name), null);
            // Assignment is by logonname and group Name, not by object.
            CentralRepositoryFactory.UserAdministration.AssignReportingGroup(logonname, reportingGroup.Name);
            return true;
        }
        catch (PELVOVANUserNotFoundException pelvovanUserNotFoundException)
        {
            // A missing user is a warning and gives false; internal and other errors are fatal and
            // also give false.
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvovanUserNotFoundException, title, MessageBoxImage.Warning, false);
        }
        catch (PELVOVANInternalErrorException pelvovanInternalErrorException)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvovanInternalErrorException, title, MessageBoxImage.Error, true);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    /// <summary>
    /// Removes a reporting group from the user
    /// </summary>
    /// <param name="reportingGroup"></param>
    /// <returns></returns>
    public bool UnassignFromReportingGroup(ReportingGroup reportingGroup)
    {
        try
        {
            ApplicationLogger.LogMessage(String.Format("Removing ReportingGroup {0} from {1}", logonname, reportingGroup.Name), null);
            CentralRepositoryFactory.UserAdministration.UnassignReportingGroup(logonname, reportingGroup.Name);
            return true;
        }
        catch (PELVOVANUserNotFoundException pelvovanUserNotFoundException)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvovanUserNotFoundException, title, MessageBoxImage.Warning, false);
        }
        catch (PELVOVANInternalErrorException pelvoVanInternalErrorException)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvoVanInternalErrorException, title, MessageBoxImage.Error, true);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    /// <summary>
    /// Gets the names of the loaded reportinggroups
    /// </summary>
    /// <returns></returns>
    public List<string> GetReportingGroupNames()
    {
        ApplicationLogger.LogMessage("Retrieving names from assigned reporting groups...", null);
        List<string> names = new List<string>();
        foreach (ReportingGroup group in this.GetReportingGroups())
        {
            names.Add(group.Name);
        }
        return names;
    }

    /// <summary>
    /// Gets the aggregated unassigned reporting groups
    /// </summary>
    /// <returns></returns>
    public IList<ReportingGroup> GetUnassignedReportingGroups()
    {
        ApplicationLogger.LogMessage("Retrieving aggregated unassigned reportinggroups...", null);
        List<ReportingGroup> aggregatedReportingGroups = new List<ReportingGroup>();
        
        try
        {
            // Copies the repository's groups so that removing the assigned ones does not change
            // the source; Remove matches by ReportingGroup equality. After a failure the result is
            // either the empty list above or a copy with only some groups removed.
            aggregatedReportingGroups = new List<ReportingGroup>(ReportingGroupRepository.GetInstance().GetGroups());
            foreach (var rg in this.GetReportingGroups())
            {
                aggregatedReportingGroups.Remove(rg);
            }
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }

        return aggregatedReportingGroups;
    }

    /// <summary>
    /// Gets the names of the aggregated unassigned reporting groups
    /// </summary>
    /// <returns></returns>
    public List<string> GetUnassignedGroupNames()
    {
        ApplicationLogger.LogMessage("Retrieving names from aggregated unassigned reporting groups...", null);
        List<string> names = new List<string>();
        IList<ReportingGroup> rgs = this.GetUnassignedReportingGroups();
        foreach (ReportingGroup rg in rgs)
        {
            names.Add(rg.Name);
        }
        return names;
    }

    /// <summary>
    /// Makes sure the current user can be retrieved
    /// </summary>
    /// <returns></returns>
    public bool EnsureUserExists()
    {
        try
        {
            // Needs a non-null user.
            ApplicationLogger.LogMessage("Retrieve User for " + this.user.LogonName, null);
            // Returns true whenever GetUser does not throw; the value it returns is not inspected.
            UserService.GetInstance().GetUser(this.user.LogonName);
            return true;
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    /// <summary>
    /// Determines whether the current user is assigned to the given reportinggroup
    /// </summary>
    /// <param name="reportingGroup"></param>
    /// <returns></returns>
    public bool IsAssignedToGroup(ReportingGroup reportingGroup)
    {
        try
        {
            ApplicationLogger.LogMessage("Making sure user is assigned to Reporting Group", null);
            // Queries by the logonname field, whereas CheckGroupAssignment uses user.LogonName.
            return CentralRepositoryFactory.ReportingGroupAdministration.IsUserAssignedToReportingGroup(logonname, reportingGroup.Name);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Message.RetrieveUserFailure");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    /// <summary>
    /// Determines whether the current user exists and is assigned to the given reportinggroup
    /// </summary>
    /// <param name="reportingGroup"></param>
    /// <returns></returns>
    public bool CheckGroupAssignment(ReportingGroup reportingGroup)
    {
        ApplicationLogger.LogMessage(String.Format(StringLookup.Get(1707394494), this.user.LogonName, reportingGroup.Name), null);
        // The repository call after this check is outside any try, so its exceptions reach the
        // caller.
        if (EnsureUserExists())
        {
            ApplicationLogger.LogMessage("Making sure user is assigned to Reporting Group", null);
            return CentralRepositoryFactory.ReportingGroupAdministration.IsUserAssignedToReportingGroup(this.user.LogonName, reportingGroup.Name);
        }
        return false;
    }

    /// <summary>
    /// Determines whether the given ReportingGroup is among the ReportingGroups of this user.
    /// </summary>
    /// <param name="reportingGroup"></param>
    /// <returns></returns>
    public bool ContainsReportingGroup(ReportingGroup reportingGroup)
    {
        // == on ReportingGroup is reference equality unless the type overloads the operator.
        return this.GetReportingGroups().Any(rg => rg == reportingGroup);
    }

    /// <summary>
    /// Writes the modified acoustic model selections to the repository
    /// </summary>
    /// <returns></returns>
    public bool SaveAcousticModelAssignments()
    {
        try
        {
            // Only modified selections are written, and IsAssigned picks assign or unassign; a
            // failure stops the loop, and selections already written stay written.
            foreach(AcousticModelSelection unassignedAcousticProfile in unAssignedAcousticProfiles)
            {
                if(unassignedAcousticProfile.IsModified())
                {
                    if(unassignedAcousticProfile.IsAssigned())
                    {
                        ApplicationLogger.LogMessage("Assigning an AcousticModel", null);
                        CentralRepositoryFactory.UserAdministration.AssignAcousticModel(this.logonname, unassignedAcousticProfile.GetAcousticModel());
                    }
                    else
                    {
                        ApplicationLogger.LogMessage("Unassigning an AcousticModel", null);
                        CentralRepositoryFactory.UserAdministration.UnassignAcousticModel(this.logonname, unassignedAcousticProfile.GetAcousticModel());
                    }
                }
            }
            // Also true when no selection was modified.
            return true;
        }
        catch (PELVOVANAcousticProfileAlreadyAssignedException pelvoVanAcousticProfileAlreadyAssignedException)
        {
            // AlreadyAssigned, NotAssigned and UserNotFound are warnings; internal and other
            // errors are fatal; every catch ends in false.
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvoVanAcousticProfileAlreadyAssignedException, title, MessageBoxImage.Warning, false);
        }
        catch (PELVOVANAcousticProfileNotAssignedException pelvoVanAcousticProfileNotAssignedException)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvoVanAcousticProfileNotAssignedException, title, MessageBoxImage.Warning, false);
        }
        catch (PELVOVANUserNotFoundException pelvoVanUserNotFoundException)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvoVanUserNotFoundException, title, MessageBoxImage.Warning, false);
        }
        catch (PELVOVANInternalErrorException pelvoVanInternalErrorException)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(pelvoVanInternalErrorException, title, MessageBoxImage.Error, true);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    /// <summary>
    /// Updates the reportinggroups of the user
    /// </summary>
    /// <returns></returns>
    public bool ValidateGroupAssignments()
    {
        // Starts true, so with no groups in the repository the result is true.
        bool success = true;
        // The local list is the target state. If a group is local but not in the repository it is
        // assigned; if it is in the repository but not local it is unassigned. E.g. local {A} and
        // repository {B}: A is assigned, B unassigned. The first failure stops with false and
        // keeps earlier changes.
        foreach (ReportingGroup reportingGroup in ReportingGroupRepository.GetInstance().GetGroups())
        {
            bool assignedUser = this.ContainsReportingGroup(reportingGroup);
            // IsAssignedToGroup gives false after an error, so a failed check is handled like a
            // group that is not assigned.
            bool assignedRepo = IsAssignedToGroup(reportingGroup);

            if (assignedUser)
            {
                if (!assignedRepo)
                {
                    if (AssignToReportingGroup(reportingGroup))
                        continue;
                    else
                    {
                        success = false;
                        break;
                    }
                }
                // Membership already agrees here.
                continue;
            }

            if (assignedRepo)
            {
                if (!UnassignFromReportingGroup(reportingGroup))
                {
                    success = false;
                    break;
                }
            }
        }
        return success;
    }

    /// <summary>
    /// Verify that all necessary information has been provided...
    /// Returns true/false and notification of any fields missing in information passed by reference
    /// Checks validtiy of gender ... and that the passwords match
    /// </summary>
    /// <param name="notification"></param>
    /// <returns></returns>
    public bool ValidateUser(out string notification)
    {
        // Every check runs, so all problems are reported at once; each text is prepended, so with
        // all three failing the gender text comes first and the password text last.
        bool verified = true;
        notification = string.Empty;

        // Make sure that the passwords match
        if (this.passwordControlPassword != this.passwordControlPasswordRepeat)
        {
            string notifier = StringResourceHelper.GetString("Apps.Administration.Error.Message.PasswordEntry");
            notification = notifier + notification;
            verified = false;
        }

        // Checks user.LogonName, not the logonname field.
        if (this.user.LogonName == NULLSTRING)
        {
            string notifier = StringResourceHelper.GetString("Apps.Administration.Error.Message.LogonName");
            notification = notifier + notification;
            verified = false;
        }

        if (this.user.Gender == UserGender.NotSet)
        {
            string notifier = StringResourceHelper.GetString("Apps.Administration.Error.Message.Gender");
            notification = notifier + notification;
            verified = false;
        }

        return verified;
    }
    
    /// <summary>
    /// Verifies the information entered for this user and adds it as a new user...
    /// </summary>
    /// <returns></returns>
    public bool SaveNewUser()
    {
        String notification;
        if (ValidateUser(out notification))
        {
            try
            {
                // The typed password is passed alongside the User object.
                bool successfulCreation = UserService.GetInstance().AddUser(this.user, this.passwordControlPassword);
                if (!successfulCreation)
                    return false;

                // Copied before the steps below because they send this.logonname to the
                // repository.
                this.logonname = this.user.LogonName;

                // Models are saved before groups; if either step fails, the user is already
                // created and any earlier writes remain.
                if (!SaveAcousticModelAssignments())
                    return false;
                if (!ValidateGroupAssignments())
                    return false;

                return true;
            }
            catch (PELVOVANAlreadyExistsException pelvoVanAlreadyExistsException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(pelvoVanAlreadyExistsException, title, MessageBoxImage.Warning, false);
            }
            catch (PELVOVANInvalidPropertyValueException pelvoVanInvalidPropertyValueException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(pelvoVanInvalidPropertyValueException, title, MessageBoxImage.Warning, false);
            }
            catch (PELVOVANInternalErrorException pelvoVanInternalErrorException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(pelvoVanInternalErrorException, title, MessageBoxImage.Error, true);
            }
            catch (ArgumentException argumentException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(argumentException, title, MessageBoxImage.Error, true);
            }
            catch (Exception exception)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
            }

            return false;
        }
        // Validation problems are shown directly rather than through ApplicationLogger, so nothing
        // is logged for them.
        string dialog = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
        
        MessageBox.Show(notification, dialog, MessageBoxButton.OK, MessageBoxImage.Warning);
        return false;
    }

    /// <summary>
    /// Checks to see that all necessary information is present
    /// and saves the user being edited
    /// </summary>
    /// <returns></returns>
    public bool SaveUserChanges()
    {
        bool saved = false;
        string noticeMessage;
        if(ValidateUser(out noticeMessage))
        {
            try
            {
                bool updated = UserService.GetInstance().UpdateUser(this.user);
                if (!updated)
                    return false;

                // Refreshed before the group, model and password steps, which all use
                // this.logonname.
                this.logonname = this.user.LogonName;
                
                // make sure reportinggroups exist for the user.  We only update them below
                bool notRemoved=true;
                // Groups are reconciled only for authors and reporting group administrators; for
                // other users the repository groups are left alone.
                if (this.user.IsAuthor || this.user.IsReportingGroupAdministrator)
                {
                    notRemoved = ValidateGroupAssignments();
                }
                if (!notRemoved)
                    return false;
                
                // Acoustic models are written only for authors.
                if (this.user.IsAuthor)
                {
                    // make sure acousticmodels exist for the user
                    if (!SaveAcousticModelAssignments())
                        return false;
                }

                // A matching repeat was already required by ValidateUser.
                if (this.passwordControlPassword != replacementPassword)
                {
                    ApplicationLogger.LogMessage("Changing the users password", null);
                    CentralRepositoryFactory.UserAdministration.ChangePassword(logonname, this.passwordControlPassword);
                }
                // Set only when every step succeeded; early returns and catches leave it false.
                saved = true;
            }
            catch (PELVOVANUserNotFoundException pelvoVanUserNotFoundException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                // Here UserNotFound, invalid property values and a refused gender change are
                // non-fatal errors; internal and other errors are fatal.
                ApplicationLogger.ShowErrorDialog(pelvoVanUserNotFoundException, title, MessageBoxImage.Error, false);
            }
            catch (PELVOVANInternalErrorException pelvoVanInternalErrorException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(pelvoVanInternalErrorException, title, MessageBoxImage.Error, true);
            }
            catch (PELVOVANInvalidPropertyValueException pelvoVanInvalidPropertyValueException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(pelvoVanInvalidPropertyValueException, title, MessageBoxImage.Error, false);
            }
            catch (PELVOVANGenderChangeIsNotPossibleException pelvoVanGenderChangeIsNotPossibleException)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(pelvoVanGenderChangeIsNotPossibleException, title, MessageBoxImage.Error, false);
            }
            catch (Exception exception)
            {
                string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
                ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
            }
        }
        else
        {
            string title = StringResourceHelper.GetString("Apps.Administration.Common.Error.Title");
            MessageBox.Show(noticeMessage, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        return saved;
    }

    #endregion
}
