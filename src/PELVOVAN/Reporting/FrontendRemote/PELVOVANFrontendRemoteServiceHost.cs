/*
 * Hosts the IRemoteRecognizer contract over net.tcp on localhost at a given port. The constructor
 * opens a data access scope and reads the allowed connection count, both kept in static fields. It
 * then adds the endpoint, a service behavior built with a per-instance identifier and a throttling
 * behavior, and tunes the ServicePoint for the address. Open and Close return descriptive strings.
 * Only the parameterless Close disposes the shared scope.
 */
using System;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using PELVOVAN.FrontendRemote.Extensibility.Behaviors;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Reporting.FrontendRemote.Interfaces;

namespace PELVOVAN.Reporting.FrontendRemote
{
    /// <summary>
    /// This service class inherits ServiceHost which hosts a RemoteRecognizer service.
    /// </summary>
    internal sealed class PELVOVANFrontendRemoteServiceHost : ServiceHost
    {
        /// <summary>
        /// Static, so the value read by the most recently built host is what MaxNumberOfClients
        /// reports for every instance.
        /// </summary>
        private static                  int                             NumberOfConnections;

        /// <summary>
        /// Shared by all instances; each constructor replaces it.
        /// </summary>
        private static                  AppDataAccessScope              DataAccessScope;


        /// <summary>
        /// A new Guid per host, so each host passes a distinct identifier to its
        /// PelvovanServiceBehavior.
        /// </summary>
        private readonly                string                          mContractIdentifier = PELVOVANConstantValues.PelvovanFrontendRemoteServicePrefix + Guid.NewGuid();

        private                          string                         baseAddress;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="type">The type of the service which is to be hosted.</param>
        /// <param name="portNumber">A port number digit.</param>
        public PELVOVANFrontendRemoteServiceHost(Type type, int portNumber) : base(type)
        {
            DataAccessScope = AppDataAccess.Initialize();
            NumberOfConnections = AppDataAccess.LocalDataCache.GetNumberOfFrontendRemoteConnections();

            var sdb = Description.Behaviors.Find<ServiceDebugBehavior>() ?? new ServiceDebugBehavior();
            sdb.IncludeExceptionDetailInFaults = true;
            sdb.HttpHelpPageEnabled = false;
            sdb.HttpsHelpPageEnabled = false;


            baseAddress = String.Format("net.tcp://localhost:{0}/RemoteRecognizer/", portNumber);

            var binding = PelvovanCustomBinding.CustomBinding;
            AddServiceEndpoint(typeof(IRemoteRecognizer), binding, baseAddress);

            var serverServiceBehavior = new PelvovanServiceBehavior(mContractIdentifier);
            Description.Behaviors.Add(serverServiceBehavior);
            Description.Behaviors.Add(PELVOVANServiceThrottlingBehavior.ServiceThrottlingBehavior);

            var baseUri = new Uri(baseAddress);
            var sp = ServicePointManager.FindServicePoint(baseUri);
            // ConnectionLeaseTimeout is in milliseconds.
            sp.ConnectionLeaseTimeout = 256192;
            sp.ConnectionLimit = 30;
            sp.ReceiveBufferSize = 256192; 
        }

        /// <summary>
        /// The finalizer aborts the host when it is collected without an explicit Close, leaving the
        /// shared data access scope open.
        /// </summary>
        ~PELVOVANFrontendRemoteServiceHost()
        {
            Abort();
        }

        public int MaxNumberOfClients
        {
            get { return NumberOfConnections; }
        }

        public String Open(TimeSpan timeout)
        {
            base.Open(timeout);
            return String.Format("Remote Recognizer service endpoint: [{0}] and max number of concurrent connections: {1}",
                baseAddress, MaxNumberOfClients);
        }

        /// <summary>
        /// Unlike the parameterless Close, this overload leaves the static data access scope open.
        /// </summary>
        public String Close(TimeSpan timeout)
        {
            base.Close(timeout);
            GC.SuppressFinalize(this);
            return "RemoteRecognizer_" + baseAddress;
        }

        /// <summary>
        /// Because "new" hides ServiceHost.Close, this runs only when called through this class's
        /// type, not through a ServiceHost or ICommunicationObject reference.
        /// </summary>
        public new void Close()
        {
            // Nulling the field makes repeated calls dispose the scope only once.
            if (DataAccessScope != null)
            {
                // The scope is static, so closing one host disposes it for every instance.
                DataAccessScope.Dispose();
                DataAccessScope = null;
            }
            
            base.Close();
            // Once closed, the finalizer's Abort is no longer needed.
            GC.SuppressFinalize(this);
        }

    }
}
