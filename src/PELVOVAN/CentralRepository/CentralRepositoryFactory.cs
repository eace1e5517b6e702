/*
 * Keeps one lazily built administration wrapper per area in static fields and hands these out,
 * each tied to the matching ManagementDataAccess API and to the user who logged in.
 * OpenDataSession must run first: it logs in through ManagementDataAccess.Initialize and stores
 * that user in _myself, and every accessor except ActivationAdministration checks for an active
 * data session before building or returning its wrapper. CloseDataSession ends the data layer
 * session and clears the cached wrappers and _myself, so the next login builds fresh wrappers
 * bound to the new user. CentralRepositoryFactoryDataSessionScope wraps this open and close pair
 * in an IDisposable.
 */
using log4net;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Linq;
using System.Security.Principal;
using PELVOVAN.Internal.Common.Configuration;
using System.ServiceModel;
using PELVOVAN.Internal.DataManagement.Core;

#pragma warning disable 1591
namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Provides access to the PELVOVAN Central Repository administration capabilities.
    /// </summary>
    public static class CentralRepositoryFactory
    {
        /// <summary>
        /// Each cached wrapper stays null until its accessor first runs during a session;
        /// CloseDataSession sets all of them except the activation one back to null.
        /// </summary>
        private static ReportingGroupAdministrationInternal _internalReportingGroupAdministration = null;
        private static SpeechRecognitionPackageAdministrationInternal _internalSpeechRecognitionPackageAdministration = null;
        private static TopicPackageAdministrationInternal _internalTopicPackageAdministration = null;
        private static UserAdministrationInternal _internalUserAdmin = null;
        /// <summary>
        /// Set on first use of ActivationAdministration and never reset, so one instance lives
        /// across sessions.
        /// </summary>
        private static ActivationAdministrationInternal _internalActivationAdministration = null;
        private static NodeAdministrationInternal _internalNodeAdministration = null;
        private static TextBlockAdministrationInternal _internalTextBlockAdministration = null;
        private static DataCollectionAdministrationInternal _internalDataCollection = null;
        /// <summary>
        /// User from the most recent login that returned user data; passed into each wrapper when
        /// it is built, so a wrapper keeps the user it was created with until CloseDataSession
        /// drops it.
        /// </summary>
        private static User _myself;

        /// <summary>
        /// Provides reporting group administration
        /// </summary>
        public static Interfaces.IReportingGroupAdministration ReportingGroupAdministration
        {
            get
            {
                try
                {
                    // The session check comes before the cache lookup, so even an already built
                    // wrapper is not returned once the data layer reports no login; the
                    // InvalidOperationException is logged by the catch below and rethrown.
                    EnsureDataSessionExists();
                    if (_internalReportingGroupAdministration == null)
                    {
                        _internalReportingGroupAdministration = new ReportingGroupAdministrationInternal(ManagementDataAccess.ReportingGroupAdministration, _myself);
                    }

                    return _internalReportingGroupAdministration;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of reporting group administration.", ex);
                    // A bare throw keeps the original exception type and stack trace for the
                    // caller, after the failure has been logged.
                    throw;
                }
            }
        }

        /// <summary>
        /// Provides activation administration
        /// </summary>
        public static Interfaces.IActivationAdministration ActivationAdministration
        {
            get
            {
                // Unlike the other accessors this needs no open session and passes no user.
                if (_internalActivationAdministration == null)
                {
                    _internalActivationAdministration = new ActivationAdministrationInternal();
                }

                return _internalActivationAdministration;
            }
        }

        /// <summary>
        /// Provides SRP administration
        /// </summary>
        public static Interfaces.ISpeechRecognitionPackageAdministration SpeechRecognitionPackageAdministration
        {
            get
            {
                try
                {
                    EnsureDataSessionExists();
                    if (_internalSpeechRecognitionPackageAdministration == null)
                    {
                        _internalSpeechRecognitionPackageAdministration = new SpeechRecognitionPackageAdministrationInternal(
                            ManagementDataAccess.SpeechRecognitionPackageAdministration, _myself);
                    }

                    return _internalSpeechRecognitionPackageAdministration;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of speech recognition package administration.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Provides access to topic package administration.
        /// </summary>
        public static Interfaces.ITopicPackageAdministration TopicPackageAdministration
        {
            get
            {
                try
                {
                    EnsureDataSessionExists();
                    if (_internalTopicPackageAdministration == null)
                    {
                        _internalTopicPackageAdministration = new TopicPackageAdministrationInternal(ManagementDataAccess.TopicPackageAdministration, _myself);
                    }

                    return _internalTopicPackageAdministration;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of topic package administration.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Provides user administration.
        /// </summary>
        public static Interfaces.IUserAdministration UserAdministration
        {
            get
            {
                try
                {
                    EnsureDataSessionExists();
                    if (_internalUserAdmin == null)
                    {
                        // User administration is the only wrapper built from two data APIs: the
                        // user API and the reporting group API.
                        _internalUserAdmin = new UserAdministrationInternal(ManagementDataAccess.UserAdministration, ManagementDataAccess.ReportingGroupAdministration, _myself);
                    }

                    return _internalUserAdmin;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of user administration.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Provides node administration
        /// </summary>
        public static Interfaces.INodeAdministration NodeAdministration
        {
            get
            {
                try
                {
                    EnsureDataSessionExists();
                    if (_internalNodeAdministration == null)
                    {
                        _internalNodeAdministration = new NodeAdministrationInternal(ManagementDataAccess.NodeAdministration, _myself);
                    }

                    return _internalNodeAdministration;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of node administration.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Provides text block administration
        /// </summary>
        public static Interfaces.ITextBlockAdministration TextBlockAdministration
        {
            get
            {
                try
                {
                    EnsureDataSessionExists();
                    if (_internalTextBlockAdministration == null)
                    {
                        _internalTextBlockAdministration = new TextBlockAdministrationInternal(ManagementDataAccess.TextBlockAdministration, _myself);
                    }

                    return _internalTextBlockAdministration;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of text block administration.", ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// Provides data collection administration
        /// </summary>
        public static Interfaces.IDataCollection DataCollectionAdministration
        {
            get
            {
                try
                {
                    EnsureDataSessionExists();
                    if (_internalDataCollection == null)
                    {
                        _internalDataCollection = new DataCollectionAdministrationInternal(ManagementDataAccess.DataCollection, _myself);
                    }

                    return _internalDataCollection;
                }
                catch (Exception ex)
                {
                    PELVOVANContainer.CurrentLog.Error("Unable to create instance of mCache administration.", ex);
                    throw;
                }
            }
        }


        /// <summary>
        /// Returns true if the app is already logged in
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Return data access initialized check.");
                // Forwards the data layer's own state, so this can read true while no wrapper has
                // been built yet.
                return ManagementDataAccess.IsInitialized;
            }
        }

        /// <summary>
        /// Authenticates the credentials, that means the username and the password. If successful a session scope to the central repository will be created.
        /// After that the usage of the different administrational function is possible. The caller must ensure that <see cref="CloseDataSession()"/> is called.
        /// </summary>
        /// <param name="logonName">
        /// The name of the user that should log onto the central repository.
        /// </param>
        /// <param name="password">
        /// The password for the user.
        /// </param>
        /// <returns>
        /// The result of the authentication.
        /// </returns>
        public static AuthenticationResult OpenDataSession(string logonName, string password, out User user)
        {
            // Cleared first so the caller gets null whenever the login returns no user data.
            user = null;
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"Try to login with user {logonName} into the central repository.");

            try
            {
                // Wrappers cached from an earlier session are not cleared here, only in
                // CloseDataSession, so a new login should follow a close for the accessors to use
                // the new user.
                var result = ManagementDataAccess.Initialize(logonName, password, out var userData);
                if (userData != null)
                {
                    // Two separate User objects are built from the same data: one for the caller
                    // and one kept for the wrappers.
                    user = new User(userData);
                    _myself = new User(userData);
                }

                // The data layer returns this same enum (it is compiled into PELVOVAN.Internal), so
                // every value is handed on as it is.
                switch (result)
                {
                    case AuthenticationResult.Authenticated:
                        return AuthenticationResult.Authenticated;
                    case AuthenticationResult.InsufficientRights:
                        return AuthenticationResult.InsufficientRights;
                    case AuthenticationResult.InvalidPassword:
                        return AuthenticationResult.InvalidPassword;
                    case AuthenticationResult.UserNotFound:
                        return AuthenticationResult.UserNotFound;
                    default:
                        return (AuthenticationResult)result;
                }
            }
            catch (Exception ex)
            {
                // Failures from the data layer are logged and rethrown; the out parameter has
                // already been set to null at that point unless user data was read.
                PELVOVANContainer.CurrentLog.Error("Unable to log on into the central repository.", ex);
                throw;
            }
        }

        /// <summary>
        /// Ends the current session scope to the central repository.
        /// </summary>
        public static void CloseDataSession()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Logout from central repository.");
            // The finally block clears the cached state even when ManagementDataAccess.Close
            // throws, and the exception still reaches the caller.
            try
            {
                ManagementDataAccess.Close();
            }
            finally
            {
                // Clearing these makes the next accessor call after a new login build wrappers
                // with the new _myself; _internalActivationAdministration is not in this list.
                _internalUserAdmin = null;
                _internalReportingGroupAdministration = null;
                _internalSpeechRecognitionPackageAdministration = null;
                _internalTopicPackageAdministration = null;
                _internalTextBlockAdministration = null;
                _internalNodeAdministration = null;
                _myself = null;
                _internalDataCollection = null;
            }
        }
        /// <summary>
        /// Guard used by every accessor that needs a login: logs, then throws
        /// InvalidOperationException when ManagementDataAccess is not initialized.
        /// </summary>
        private static void EnsureDataSessionExists()
        {
            if (!ManagementDataAccess.IsInitialized)
            {
                PELVOVANContainer.CurrentLog.Error("The operaton cannot be performed with out a data session (no active login to the backend.");
                throw new InvalidOperationException("The operaton cannot be performed with out a data session (no active login to the backend");
            }
        }
    }

    /// <summary>
    /// Represents an open session on the central repository.
    /// </summary>
    internal sealed class CentralRepositoryFactoryDataSessionScope : IDisposable
    {
        /// <summary>
        /// Filled through the out parameter of OpenDataSession; stays null when the login returns
        /// no user data.
        /// </summary>
        private User user;
        /// <summary>
        /// Makes Dispose idempotent: CloseDataSession runs at most once per scope. Because the
        /// session state is static, disposing any scope closes the one shared session.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Private constructor initializes the session and obtains a logon ticket to the central repository.
        /// </summary>
        private CentralRepositoryFactoryDataSessionScope(string logonName, string password)
        {
            // Logs in at construction with the caller's account. The authentication result is ignored,
            // so a failed login still yields a scope object, and later accessors then throw.
            CentralRepositoryFactory.OpenDataSession(logonName, password, out user);
        }

        /// <summary>
        /// Terminates the session and releases the logon ticket.
        /// </summary>
        public void Dispose()
        {
            if (!disposed)
            {
                // The flag is set only after CloseDataSession returns, so if that call throws, a
                // later Dispose tries the close again.
                CentralRepositoryFactory.CloseDataSession();
                disposed = true;
            }
        }

        /// <summary>
        /// The only way to create a scope, since the constructor is private; logging in happens
        /// here, at creation.
        /// </summary>
        internal static CentralRepositoryFactoryDataSessionScope Initialize(string logonName, string password)
        {
            return new CentralRepositoryFactoryDataSessionScope(logonName, password);
        }
    }
}
