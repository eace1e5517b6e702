using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using PELVOVAN.CentralRepository.Interfaces;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// User administration for the central store. Almost every operation requires a system
    /// administrator. GetAssignedReportingGroups also admits reporting group administrators, but
    /// only for their own logon name.
    /// </summary>
    internal class UserAdministrationInternal : AdministrationInternal, PELVOVAN.CentralRepository.Interfaces.IUserAdministration
    {
        readonly PELVOVAN.Internal.DataManagement.ManagementAPI.IUserAdministration _managementUserAdministration;
        readonly PELVOVAN.Internal.DataManagement.ManagementAPI.IReportingGroupAdministration _managementReportingGroupAdministration;


        internal UserAdministrationInternal(PELVOVAN.Internal.DataManagement.ManagementAPI.IUserAdministration managementUserAdministration, PELVOVAN.Internal.DataManagement.ManagementAPI.IReportingGroupAdministration managementReportingGroupAdministration, User user)
            : base(user)
        {
            _managementUserAdministration = managementUserAdministration;
            _managementReportingGroupAdministration = managementReportingGroupAdministration;
        }

        /// <summary>
        /// Adds a user to the system with the specified password.
        /// </summary>
        /// <param name="it_User">The user object which holds the information of the user being added to the system.</param>
        /// <param name="password">The initial password of the user</param>
        /// <exception cref="PELVOVANAlreadyExistsException">Two users with the same LogonName cannot be added to the system</exception>
        /// <exception cref="PELVOVANNoLogonNameException">A LogonName must be specified.</exception>        
        /// <exception cref="PELVOVANInvalidArgumentException">it_User was null or no log on name was specified</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void CreateUser(User it_User, string password)
        {
            // A null it_User throws NullReferenceException right here, before the security check,
            // because LogonName is read for the trace.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("CreateUser() called. it_User.LogonName: {0}",
                    it_User.LogonName));

            SystemAdministratorSecurityCheck("CreateUser");

            // An empty logon name is rejected before the backend is called, and this throws the
            // framework's ArgumentNullException, not an PELVOVAN exception.
            if (string.IsNullOrEmpty(it_User.LogonName))
            {
                PELVOVANContainer.CurrentLog.Error("No logon name specified.");
                throw new ArgumentNullException("user", "No logon name specified.");
            }

            // Gender must be set explicitly at creation, because the default NotSet is rejected
            // here.
            if (it_User.Gender == UserGender.NotSet)
            {
                PELVOVANContainer.CurrentLog.Error("No gender specified.");
                throw new ArgumentException("You must specify a gender for the user.");
            }

            // The password is passed in clear text, and the backend is the one that turns it into
            // the shadow.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.CreateUser(it_User.InternalUser, password),
                "Failed to create user");
        }


        /// <summary>
        /// Adds a user to the system with the password defined in a shadow.
        /// </summary>
        /// <param name="it_User">The user object which holds the information of the user being added to the system.</param>
        /// <param name="passwordShadow">The shadow of the initial password of the user</param>
        /// <exception cref="PELVOVANAlreadyExistsException">Two users with the same LogonName cannot be added to the system</exception>
        /// <exception cref="PELVOVANNoLogonNameException">A LogonName must be specified.</exception>  
        /// <exception cref="PELVOVANInvalidArgumentException">it_User was null or no log on name was specified</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void CreateUser(User it_User, byte[] passwordShadow)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("CreateUser() called. it_User.LogonName: {0}",
                    it_User.LogonName));

            SystemAdministratorSecurityCheck("CreateUser");

            // The same validation as the plain-password overload. Keep both overloads in step.
            if (string.IsNullOrEmpty(it_User.LogonName))
            {
                PELVOVANContainer.CurrentLog.Error("No logon name specified.");
                throw new ArgumentNullException("user", "No logon name specified.");
            }

            if (it_User.Gender == UserGender.NotSet)
            {
                PELVOVANContainer.CurrentLog.Error("No gender specified.");
                throw new ArgumentException("You must specify a gender for the user.");
            }

            // The shadow is stored as given, so it must already be in the backend's hashed form.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.CreateUser(it_User.InternalUser, passwordShadow),
                "Failed to create user");
        }

        /// <exception cref="PELVOVANInvalidArgumentException">in_sLogonName is null or string.empty</exception>
        /// <exception cref="PELVOVANNoSuchValueException">There is no user with matching LogonName</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public User GetUser(string logonName)
        {
            // Here the security check comes before validation and there is no trace call. Unlike
            // CreateUser, a whitespace-only name is also rejected.
            SystemAdministratorSecurityCheck("GetUser");
            if (string.IsNullOrWhiteSpace(logonName))
            {
                throw new PELVOVANInvalidArgumentException("logonName", InvalidArgumentExceptionReasons.NullOrEmpty, null);
            }

            PELVOVAN.Internal.DataManagement.SharedClasses.User retUser=null;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => retUser = _managementUserAdministration.GetUser(logonName), "Failed to get user");

            // If the backend returns null without throwing, the User constructor throws
            // ArgumentNullException.
            return new User(retUser); ;
        }

        /// <exception cref="PELVOVANNullArgumentException">it_User is null</exception>
        /// <exception cref="PELVOVANMandatoryPropertyMissingException">LogonName of it_User is null or string.Empty</exception>
        /// <exception cref="PELVOVANNoSuchValueException">There is no user with a matching LogonName</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void UpdateUser(User it_User)
        {
            // The whole User object is formatted into the trace through ToString, not its
            // LogonName. A null it_User is only detected later, when InternalUser is read.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("UpdateUser() called. it_User.LogonName: {0}",
                    it_User));

            SystemAdministratorSecurityCheck("UpdateUser");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.UpdateUser(it_User.InternalUser), 
                "Failed to update user");
        }

        /// <exception cref="PELVOVANNoSuchValueException">There is no user with the specified logon name</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void ChangePassword(string logonName, string password)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("ChangePassword() called. m_sLogonName: {0}",
                    logonName));

            SystemAdministratorSecurityCheck("ChangePassword");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.ChangePassword(logonName, password), 
                "Failed to update password");
        }

        /// <exception cref="PELVOVANNoSuchValueException">There is no user with the specified LogonName.</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void RemoveUser(string logonName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("RemoveUser() called. it_User.LogonName: {0}",
                    logonName));

            SystemAdministratorSecurityCheck("RemoveUser");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.RemoveUser(logonName), "Failed to remove user");
        }

        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        List<User> PELVOVAN.CentralRepository.Interfaces.IUserAdministration.GetUsers()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("GetUsers() called.");

            SystemAdministratorSecurityCheck("GetUsers");

            List<User> returnValues = new List<User>();
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                List<PELVOVAN.Internal.DataManagement.SharedClasses.User> users = _managementUserAdministration.GetUsers();

                foreach (PELVOVAN.Internal.DataManagement.SharedClasses.User user in users)
                {
                    returnValues.Add(new User(user));
                }
            }, 
                "Failed to enumerate users");

            return returnValues;
        }

        /// <exception cref="PELVOVANNoSuchValueException">There is no user or reporting group with a matching LogonName</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void AssignReportingGroup(string logonName, string reportingGroupLogonName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("AssignReportingGroup() called. it_User.LogonName: {0}, reportingGroupLogonName: {1}",
                    logonName, reportingGroupLogonName));

            SystemAdministratorSecurityCheck("AssignReportingGroup");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                try
                {
                    _managementReportingGroupAdministration.AssignReportingGroup(logonName, reportingGroupLogonName);
                }
                catch (InvalidOperationException)
                {
                    // The backend reports a duplicate assignment as InvalidOperationException. It
                    // is converted here so the caller gets PELVOVANAlreadyExistsException, and any
                    // other exception type passes through to the wrapper's mapping.
                    throw new PELVOVAN.Exceptions.PELVOVANAlreadyExistsException("ReportingGroupAssignment", "Reporting Group already assigned to user.");
                }
            },
                "Failed to assign reporting group");
        }

        /// <exception cref="PELVOVANNoSuchValueException">There is no user or reporting group with a matching LogonName</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void UnassignReportingGroup(string logonName, string reportingGroupLogonName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("UnassignReportingGroup() called. it_User.LogonName: {0}, it_lstrReportingGroups: {1}",
                    logonName, reportingGroupLogonName));

            SystemAdministratorSecurityCheck("UnassignReportingGroup");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementReportingGroupAdministration.UnassignReportingGroup(logonName, reportingGroupLogonName),"Failed to unassign reporting group");
        }

        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public List<ReportingGroup> GetAssignedReportingGroups(string logonName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("GetAssignedReportingGroups() called. it_User.LogonName: {0}",
                    logonName));

            // Reporting group administrators pass this check, so the next check further limits
            // them to their own logon name.
            SystemAdministratorReportingGroupAdministratorSecurityCheck("GetAssignedReportingGroups");

            // The logon name comparison ignores case, so a reporting group administrator can ask
            // for "ADMIN" when logged in as "admin".
            if (!this.User.IsSystemAdministrator && !this.User.LogonName.Equals(logonName, StringComparison.InvariantCultureIgnoreCase))
            {
                throw new PELVOVANInvalidUserRoleException("You are not authorized to access the assigned ReportingGroups of this user, you need to be a System Administrator", User, UserRoles.ReportingGroupAdministrator);
            }            

            List<ReportingGroup> returnValues = new List<ReportingGroup>();
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                List<PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup> reportingGroups;

                reportingGroups = _managementReportingGroupAdministration.GetAssignedReportingGroups(logonName);

                foreach (PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup reportingGroup in reportingGroups)
                {
                    returnValues.Add(new ReportingGroup(reportingGroup));
                }

                // Sort the ReportingGroup objects in ascending order by using the CompareTo method.
                returnValues.Sort();
            }, 
            "Failed to get assigned reporting groups");
            return returnValues;
        }

        /// <exception cref="PELVOVANNoSuchValueException">There is no user with a matching LogonName</exception>        
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void AssignAcousticModel(string logonName, AcousticModel it_AcousticModel)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("AssignAcousticModel() called. it_User.LogonName: {0}, it_AcousticModel: {1}",
                logonName, it_AcousticModel));

            SystemAdministratorSecurityCheck("AssignAcousticModel");
                      
            // A null it_AcousticModel throws NullReferenceException inside the lambda, and the
            // wrapper then maps it.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.AssignAcousticModel(logonName, it_AcousticModel.InternalLanguage, it_AcousticModel.InternalDeviceType), "Failed to assign acoustic model");
        }

        /// <exception cref="PELVOVANNoSuchValueException">There is no user with a matching LogonName</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void UnassignAcousticModel(string logonName, AcousticModel it_AcousticModel)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("UnassignAcousticModel() called. it_User.LogonName: {0}, it_AcousticModel: {1}",
                 logonName, it_AcousticModel));

            // This passes the AssignAcousticModel operation name to the security check, not
            // UnassignAcousticModel.
            SystemAdministratorSecurityCheck("AssignAcousticModel");

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => _managementUserAdministration.UnassignAcousticModel(logonName, it_AcousticModel.InternalLanguage, it_AcousticModel.InternalDeviceType), "Failed to unassign acoustic model");
        }

        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not SystemAdministrator</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public List<AcousticModel> GetAssignedAcousticModels(string logonName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("GetAssignedAcousticModels() called. it_User.LogonName: {0}",
                    logonName));

            SystemAdministratorSecurityCheck("GetAssignedAcousticModels");

            List<AcousticModel> returnValues = new List<AcousticModel>();
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                AcousticProfileCollection acousticProfiles;
                acousticProfiles = _managementUserAdministration.GetAcousticModelAssignmentsForUser(logonName);

                foreach (PELVOVAN.Internal.DataManagement.SharedClasses.AcousticProfile acousticProfile in acousticProfiles)
                {
                    returnValues.Add(new AcousticModel(acousticProfile));
                }
            }, 
            "Failed to get assigned acoustic models");

            return returnValues;
        }

        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not Author</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">it_AcousticModel is null</exception>
        /// <exception cref="PELVOVANAcousticProfileNotAssignedException">The acoustic model is not assigned to the user</exception>
        /// <exception cref="PELVOVANTrialLicensingException">It is not supported to export during evaluation time</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public byte[] ExportAcousticModel(string logonName, AcousticModel it_AcousticModel)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("ExportAcousticModel() called. LogonName: {0}, it_AcousticModel: {1}",
                    logonName, it_AcousticModel));

            // The licence check runs first and goes through the mapping wrapper, so an evaluation
            // licence fails before any user lookup.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(CRThreadSafeActionAMExportActivation, "Acoustic model export is not allowed");


            // GetUser also enforces the system administrator role, so the caller must be a system
            // administrator and the target user must be an author.
            User queryUser = this.GetUser(logonName);

            if (!queryUser.IsAuthor)
            {
                throw new PELVOVANInvalidUserRoleException(logonName + " is not authorized to export a Acoustic Model", queryUser, UserRoles.Author);
            }

            if (it_AcousticModel == null)
            {
                throw new PELVOVANInvalidArgumentException("it_AcousticModel", InvalidArgumentExceptionReasons.NullOrEmpty, null);
            }

            // This query runs outside the thread safety wrapper, so its exceptions reach the
            // caller unmapped.
            AcousticProfileCollection assignedAcousticModels = _managementUserAdministration.GetAcousticModelAssignmentsForUser(logonName);
            if (!assignedAcousticModels.Contains(it_AcousticModel.InternalLanguage, it_AcousticModel.InternalDeviceType))
            {
                throw new PELVOVANAcousticProfileNotAssignedException(logonName, it_AcousticModel.Language, it_AcousticModel.DeviceType);
            }

            byte[] returnValue = null;
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    // Contains was checked just before this, so Find locates the matching profile
                    // by the same language and device type.
                    _managementUserAdministration.ExportAcousticModel(stream, queryUser.InternalUser, assignedAcousticModels.Find(ap => ap.Language == it_AcousticModel.InternalLanguage && ap.DeviceType == it_AcousticModel.InternalDeviceType));
                    // ToArray copies the buffer before the stream is disposed.
                    returnValue = stream.ToArray();
                }
            }, 
            "Failed to export acoustic model");

            return returnValue;
        }


        static void CRThreadSafeActionAMExportActivation()
        {
            PELVOVANContainer.Activation.ActivationInternalIsAllowedAMExport();
        }

        /// <exception cref="PELVOVANUnsupportedDataFormatException">Failed to deserialize the stream content. The data are not in expected format.</exception>
        /// <exception cref="PELVOVANInvalidUserRoleException">The user is not Author</exception>
        /// <exception cref="PELVOVANNoSuchValueException">There is no user with a matching LogonName</exception>
        /// <exception cref="PELVOVANAlreadyExistsException">User already assigned</exception>
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void ImportAcousticModel(string logonName, byte[] it_Data)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(
                String.Format("ImportAcousticModel() called. LogonName: {0}, it_Data length: {1}",
                    logonName, it_Data == null ? "null" : it_Data.Length.ToString()));

            // The licence check comes before the user lookup, so an unlicensed import fails even
            // when the logon name is unknown.
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(CRThreadSafeActionAMImportActivation, "Acoustic model import is not allowed");

            //The database will throw exception here if the logon name is not an existing user
            this.GetUser(logonName);

            // This is checked only after the user lookup, so an unknown user is reported before a
            // null payload is.
            if (it_Data == null)
            {
                throw new PELVOVANInvalidArgumentException("it_Data", InvalidArgumentExceptionReasons.NullOrEmpty, null);
            }

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(it_Data))
                    {
                        // Position is already 0 for a stream built over an array. Setting it keeps
                        // the read order explicit for the backend.
                        stream.Position = 0;
                        _managementUserAdministration.ImportAcousticModel(logonName, stream);
                    }
                }
                catch (SerializationException ex)
                {
                    throw new PELVOVANUnsupportedDataFormatException(ex);
                }
            },
            "Failed to import acoustic model");
        }

        /// <exception cref="PELVOVANUnsupportedDataFormatException">Failed to deserialize the stream content. The data are not in expected format.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">The parameter it_Data is null</exception>        
        /// <exception cref="PELVOVANThreadSafetyException">Concurrent requests to the PELVOVAN API are not allowed. In cases when concurrent requests are made this exception is rethrown to the original calling thread</exception>
        /// <exception cref="PELVOVANExceptionBase">This exception is thrown in case of other exception which has not been described</exception>
        public void QueryExportedAcousticModel(byte[] it_Data, out User out_User, out AcousticModel out_AcousticModel)
        {
            // This method has no role check, so any authenticated caller can inspect an exported
            // payload.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("QueryExportedAcousticModel() called.");

            if (it_Data == null)
            {
                throw new PELVOVANInvalidArgumentException("it_Data", InvalidArgumentExceptionReasons.NullOrEmpty, null);
            }

            PELVOVAN.Internal.DataManagement.SharedClasses.User retUser = null;
            PELVOVAN.Internal.DataManagement.SharedClasses.AcousticProfile retModel = null;

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                try
                {
                    using (MemoryStream stream = new MemoryStream(it_Data))
                    {
                        stream.Position = 0;
                        _managementUserAdministration.QueryExportedAcousticModel(stream, out retUser, out retModel);

                        // A payload that deserializes but lacks the user or the model is treated
                        // as an unsupported format, so both out values are never null on return.
                        if (retUser == null)
                            throw new PELVOVANUnsupportedDataFormatException((Exception)null);

                        if (retModel == null)
                            throw new PELVOVANUnsupportedDataFormatException((Exception)null);
                    }
                }
                catch (SerializationException ex)
                {
                    throw new PELVOVANUnsupportedDataFormatException(ex);
                }
            },
            "Failed to query exported acoustic model");

            out_User = new User(retUser);
            out_AcousticModel = new AcousticModel(retModel);
        }

        static void CRThreadSafeActionAMImportActivation()
        {
            PELVOVANContainer.Activation.ActivationInternalIsAllowedAMImport();
        }

        /// <summary>
        /// The result starts as UserNotFound and is replaced by the result of the backend call.
        /// </summary>
        internal AuthenticationResult AuthenticateUser(string logonName, string password, out User out_User)
        {
            SystemAdministratorSecurityCheck("AuthenticateUser");
            AuthenticationResult returnValue = AuthenticationResult.UserNotFound;

            PELVOVAN.Internal.DataManagement.SharedClasses.User ret_User = null;
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() => returnValue = _managementUserAdministration.AuthenticateUser(logonName, password, out ret_User), "Failed to authenticate user");

            // If the backend leaves ret_User null, the User constructor throws
            // ArgumentNullException here.
            out_User = new User(ret_User);

            return returnValue;
        }
    }
}
