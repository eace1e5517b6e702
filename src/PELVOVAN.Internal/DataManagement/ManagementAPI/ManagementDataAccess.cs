/*
 * Keeps one static connection to the management site and lazily builds administration components
 * bound to it. Initialize and InitializeNode open the connection through CreateSite, which
 * verifies it with GetHeader and refuses to run while a connection exists. Each component property
 * first checks that the connection is open, then creates its component with the current site once
 * and caches it. Close disposes the site, clears every cached component and the shared local
 * cache, and so allows a later Initialize to connect again. Callers must initialize before using
 * any property and must close before initializing again.
 */
using PELVOVAN.CentralRepository;
using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Core;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// This class manages access to all administration components of PELVOVAN.
    /// </summary>
    internal static class ManagementDataAccess
    {
        #region Private Fields

        /// <summary>
        /// Cached components, each built on first access from the ServerSite current at that moment
        /// and reset to null by Close.
        /// </summary>
        private static IUserAdministration m_oUserAdmin;
        private static IReportingGroupAdministration m_oReportingGroupAdmin;
        private static ISpeechRecognitionPackageAdministration m_oSpeechRecoPackageAdmin;
        private static ITopicPackageAdministration m_oTopicPackageAdmin;
        private static IBackendNodeAdministration m_NodeAdministration;
        private static ITextBlockAdministration m_oTextBlockAdmin;
        private static IUnknownWordAdministration m_oUnknownWordAdmin;
        private static IDataCollection m_oDataCollectionAdmin;
        /// <summary>
        /// The single shared connection; null means not initialized, which IsInitialized reports.
        /// </summary>
        private static PELVOVANDataSite m_ServerSite; 
        #endregion
        #region Construction

        /// <summary>
        /// Initializes the login for an administrator.
        /// </summary>
        /// <param name="a_sName"></param>
        /// <param name="a_sPassword"></param>
        /// <param name="a_oUser"></param>
        /// <returns></returns>
        public static AuthenticationResult Initialize(string a_sName, string a_sPassword, out User a_oUser)
        {
            // connect to the PELVOVAN Management Site
            CreateSite();
            AuthenticationResult res;
            // If reading the header or authenticating throws, Close runs before the rethrow, so a
            // later Initialize is not blocked by CreateSite's already-connected check.
            try
            {
                ServerSite.GetHeader();
                res = UserAdministration.AuthenticateUser(a_sName, a_sPassword, out a_oUser);
            }
            catch
            {
                Close();
                throw;
            }
            // Only an authenticated system or reporting group administrator keeps the connection
            // open; an authenticated user with neither role gets InsufficientRights, and every
            // other result is returned unchanged after Close.
            if (AuthenticationResult.Authenticated == res)
            {
                if (a_oUser.IsSystemAdministrator || a_oUser.IsReportingGroupAdministrator)
                {
                    // The connection stays open here and the caller is responsible for calling
                    // Close later.
                    return res;
                }
                res = AuthenticationResult.InsufficientRights;
            }
            Close();
            return res;
        }

        /// <summary>
        /// Initializes a specified node
        /// </summary>
        public static BackendNode InitializeNode(bool boAutoAdd, bool boRethrowExceptions)
        {
            // Stays null unless a node is found or added; the finally block uses this to decide
            // whether to close the connection.
            BackendNode oNode = null;
            try
            {
                /* Create connection */
                CreateSite();

                // A null result means this machine has no node entry; with boAutoAdd false the
                // method ends up returning null and closing the connection.
                oNode = NodeAdministration.GetCurrentNode();

                /* create node is not already there */
                if (oNode == null && boAutoAdd)
                {
                    PELVOVANContainer.CurrentLog.Info(string.Format("Adding node {0} to PELVOVAN system", System.Environment.MachineName));

                    // Added with no activities, so the single reporting group node check in
                    // AddNodeToPELVOVANSystem is skipped; that call throws if a node with the same
                    // computer name already exists and stores the new id as the current node.
                    oNode = NodeAdministration.AddNodeToPELVOVANSystem(BackendActivity.None);

                    if (oNode != null)
                    {
                        PELVOVANContainer.CurrentLog.Info(string.Format("Node {0} added to PELVOVAN system", oNode.ComputerName));
                    }
                    else
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format("Node {0} was not added to PELVOVAN system", System.Environment.MachineName));
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions from connecting or adding are logged; without boRethrowExceptions the
                // method returns null instead of throwing.
                PELVOVANContainer.CurrentLog.Error("Exception while adding the node to the PELVOVAN system", e);
                if (boRethrowExceptions)
                {
                    throw;
                }
                // otherwise don't throw
            }
            finally
            {
                // Runs on normal and exceptional exit alike, so any outcome without a node (not
                // found, not added or failed) leaves IsInitialized false.
                if (oNode == null)
                {
                    Close();
                    PELVOVANContainer.CurrentLog.Error(string.Format("PELVOVAN system initialization failed for node {0}", System.Environment.MachineName));
                }
            }

            return oNode;
        }

        /// <summary>
        /// Can also be called when not connected: disposal is skipped but all cached state is still
        /// cleared.
        /// </summary>
        public static void Close()
        {
            try
            {
                if(ServerSite != null)
                {
                    ServerSite.Dispose();
                    ServerSite = null;
                }
            }
            finally
            {
                // Clearing in finally means a failing Dispose still leaves no stale connection or
                // components behind.
                ServerSite = null;
                m_NodeAdministration = null;
                m_oUserAdmin = null;
                m_oReportingGroupAdmin = null;
                m_oSpeechRecoPackageAdmin = null;
                m_oTopicPackageAdmin = null;
                m_oTextBlockAdmin = null;
                m_oUnknownWordAdmin = null;
                m_oDataCollectionAdmin = null;
                // The local cache is shared through the Administration base class, so it is
                // disposed and reset together with the components that use it.
                Administration.LocalCacheHold?.Dispose();
                Administration.LocalCacheHold = null;
                PELVOVANContainer.CurrentLog.Debug("Closed ManagementApi");
            }
        } 
        #endregion
        #region Properties

        /// <summary>
        /// Gets the reporting group administration.
        /// </summary>
        public static IReportingGroupAdministration ReportingGroupAdministration
        {
            get
            {
                // Throws InvalidOperationException before anything is built when there is no
                // connection; the cached component keeps the site it was built with until Close
                // resets it.
                CheckSiteCreated();
                if (null == m_oReportingGroupAdmin)
                {
                    m_oReportingGroupAdmin = new ReportingGroupAdministration(ServerSite);
                }
                return m_oReportingGroupAdmin;
            }
        }

        /// <summary>
        /// Gets the speech recognition package administration component.
        /// </summary>
        public static ISpeechRecognitionPackageAdministration SpeechRecognitionPackageAdministration
        {
            get
            {
                // Same pattern as the other properties: check the connection, build once, return
                // the cached instance.
                CheckSiteCreated();
                if (null == m_oSpeechRecoPackageAdmin)
                {
                    m_oSpeechRecoPackageAdmin = new SpeechRecognitionPackageAdministration(ServerSite);
                }

                return m_oSpeechRecoPackageAdmin;
            }
        }

        /// <summary>
        /// Gets the topic package administration component.
        /// </summary>
        public static ITopicPackageAdministration TopicPackageAdministration
        {
            get
            {
                CheckSiteCreated();
                if (null == m_oTopicPackageAdmin)
                {
                    m_oTopicPackageAdmin = new TopicPackageAdministration(ServerSite);
                }

                return m_oTopicPackageAdmin;
            }
        }

        /// <summary>
        /// Gets the user administration component.
        /// </summary>
        public static IUserAdministration UserAdministration
        {
            get
            {
                // Initialize relies on this property to authenticate, after CreateSite has set
                // ServerSite.
                CheckSiteCreated();
                if (null == m_oUserAdmin)
                {
                    m_oUserAdmin = new UserAdministration(ServerSite);
                }
                return m_oUserAdmin;
            }
        }

        /// <summary>
        /// Gets the node administration component.
        /// </summary>
        public static IBackendNodeAdministration NodeAdministration
        {
            get
            {
                // InitializeNode uses this component both to look up and to add the current
                // machine.
                CheckSiteCreated();
                if (null == m_NodeAdministration)
                {
                    m_NodeAdministration = new BackendNodeAdministration(ServerSite);
                }
                return m_NodeAdministration;
            }
        }

        /// <summary>
        /// Gets the Textblock administration Component
        /// </summary>
        public static ITextBlockAdministration TextBlockAdministration
        {
            get
            {
                CheckSiteCreated();
                if (null == m_oTextBlockAdmin)
                {
                    m_oTextBlockAdmin = new TextBlockAdministration(ServerSite);
                }
                return m_oTextBlockAdmin;
            }
        }

        /// <summary>
        /// Gets the UnknownWorld administration component.
        /// </summary>
        public static IUnknownWordAdministration UnknownWordAdministration
        {
            get
            {
                CheckSiteCreated();
                if (null == m_oUnknownWordAdmin)
                {
                    m_oUnknownWordAdmin = new UnknownWordAdministration(ServerSite);
                }
                return m_oUnknownWordAdmin;
            }
        }

        /// <summary>
        /// Gets the data collection administration component.
        /// </summary>
        public static IDataCollection DataCollection
        {
            get
            {
                // Built with the same connection as the other components, so Close invalidates it
                // along with them.
                CheckSiteCreated();
                if (null == m_oDataCollectionAdmin)
                {
                    m_oDataCollectionAdmin = new DataCollection(ServerSite);
                }
                return m_oDataCollectionAdmin;
            }
        }

        /// <summary>
        /// True from a successful CreateSite until Close.
        /// </summary>
        public static bool IsInitialized
        {
            get
            {
                return (null != ServerSite);
            }
        }

        /// <summary>
        /// Gets the connection to the management site.
        /// </summary>
        internal static PELVOVANDataSite ServerSite
        {
            get { return m_ServerSite; }
            // Only this class can replace the connection, which keeps CreateSite and Close the
            // only places that open or drop it.
            private set { m_ServerSite = value; }
        }
        #endregion
        #region Private Methods

        private static void CreateSite()
        {
            // Prevents a second connection from replacing an open one; callers must call Close
            // first.
            if (IsInitialized)
            {
                throw new InvalidOperationException("Cannot create a new connection to the management site if already connected.");
            }
            // The connection factory comes from configuration, and the new site is only kept if
            // the header check below succeeds.
            ServerSite = DataManagementConfiguration.ServerConnection.CreateSite();

            //Check if the connection was successfully created
            try
            {
                // A cheap request that proves the connection works before any component is built
                // on it.
                ServerSite.GetHeader();
            }
            catch (Exception exc)
            {
                PELVOVANContainer.CurrentLog.Error("An error occured while connecting to the management store. Pleasure check whether the data storage service is up and pseudo deamons are installed and running.", exc);
                // On failure the site is closed and cleared before rethrowing, so IsInitialized is
                // false afterwards.
                ServerSite.Close();
                ServerSite = null;
                throw;
            }
        }

        private static void CheckSiteCreated()
        {
            // Every component property calls this first, so use before initialization fails with a
            // logged InvalidOperationException.
            if (!IsInitialized)
            {
                PELVOVANContainer.CurrentLog.Error("Attempted to use the management API before initialized connection to the management site");
                throw new InvalidOperationException("Must be initialized to use the management api.");
            }
        }

        /// <summary>
        /// Returns the same object as ServerSite through the IRSDKDataSite interface, or null when
        /// not initialized; no connection check is done.
        /// </summary>
        public static IRSDKDataSite GetServerSite()
        {
            return ServerSite;
        }

        #endregion
    }
}
