/*
 * Changes, removes and lists backend nodes through IBackendNodeAdministration. ModifyNode first
 * runs the caller check and validates the instance counts, then inside the ManagementApiCheck
 * wrapper fetches the node, wraps it in a Node, rejects operating system versions below 6.1,
 * writes the activity flags and counts through the Node setters into the fetched BackendNode, and
 * sends that object back with UpdateNode. RemoveNode wraps any error from the API in
 * PELVOVANInternalErrorException. GetNodes wraps every BackendNode it gets in a Node.
 */
using System;
using log4net;
using PELVOVAN.Exceptions;
using System.Collections.Generic;
using System.ServiceModel;
using PELVOVAN.CentralRepository.Interfaces;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.ManagementAPI;

namespace PELVOVAN.CentralRepository
{
    internal class NodeAdministrationInternal : AdministrationInternal, INodeAdministration
    {
        private IBackendNodeAdministration api;

        internal NodeAdministrationInternal(IBackendNodeAdministration api, User myself)
            : base(myself)
        {
            this.api = api;
        }

        public void ModifyNode(string computerName, bool assignedDeferredRecognitionActivity, int deferredRecognitionInstances,
            bool assignedAcousticAdaptationActivity, int acousticAdaptationInstances, bool assignedReportingGroupAdaptationActivity,
            int reportingGroupAdaptationInstances, bool assignedFrontendRemote, int frontendRemoteConnections)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"ModifyNode {computerName}, {assignedDeferredRecognitionActivity}, {deferredRecognitionInstances}, {assignedAcousticAdaptationActivity}, {acousticAdaptationInstances}, {assignedReportingGroupAdaptationActivity}, {reportingGroupAdaptationInstances}, {assignedFrontendRemote}, {frontendRemoteConnections}");

            // The caller check runs before any argument is looked at, so its outcome comes first
            // for a caller who would also pass bad values.
            SystemAdministratorSecurityCheck("ModifyNode");

            // The counts are checked in this order, and the first one that fails throws
            // ArgumentOutOfRangeException naming that parameter, before the backend is contacted.
            if (acousticAdaptationInstances < 0)
            {
                PELVOVANContainer.CurrentLog.Error("Number of acoustic adaptation instances cannot be lower than 0.");
                throw new ArgumentOutOfRangeException("acousticAdaptationInstances", "Number of acoustic adaptation instances cannot be negative.");
            }

            if (deferredRecognitionInstances < 0)
            {
                PELVOVANContainer.CurrentLog.Error("Number of deferred recognition instances must not be lower than 0.");
                throw new ArgumentOutOfRangeException("deferredRecognitionInstances", "Number of deferred recognition instances cannot be negative.");
            }

            if (frontendRemoteConnections < 0)
            {
                PELVOVANContainer.CurrentLog.Error("Number of frontend remote connections must not be lower than 0.");
                throw new ArgumentOutOfRangeException("frontendRemoteConnections", "Number of frontend remote connections cannot be negative.");
            }

            // Only 0 or 1 is accepted here: for example 2 or -1 throws, while 0 and 1 pass.
            if (reportingGroupAdaptationInstances < 0 || reportingGroupAdaptationInstances > 1)
            {
                PELVOVANContainer.CurrentLog.Error("Number of reporting group adaptation instances must be between 0 and 1.");
                throw new ArgumentOutOfRangeException("reportingGroupAdaptationInstances", "Number of reporting group adaptation instances must be between 0 and 1.");
            }

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                try
                {
                    // The Node setters below write into this fetched BackendNode, so each change
                    // is local until UpdateNode.
                    var node = new Node(api.GetNode(computerName));

                    // verify that this OS is supported as backend
                    int version = node.OperatingSystemVersion.Major * 10 + node.OperatingSystemVersion.Minor;
                    // Major and minor are folded into one number: 6.1 gives 61 and passes, 6.0
                    // gives 60 and throws NotSupportedException, and 10.0 gives 100 and passes.
                    if (version < 61)
                    {
                        string osType = string.Format("computer '{0}' with OS '{1}'", node.ComputerName, node.OperatingSystemVersion);
                        PELVOVANContainer.CurrentLog.Error(String.Format("Unsupported OS type used: {0}", osType));
                        throw new NotSupportedException(osType);
                    }

                    // Each flag setter adds or removes one BackendActivity bit and leaves the
                    // others alone; each count is stored even when its flag is false.
                    node.IsAssignedAcousticAdaptationActivity = assignedAcousticAdaptationActivity;
                    node.NumberAcousticAdaptationActivities = acousticAdaptationInstances;

                    node.IsAssignedDeferredRecognitionActivity = assignedDeferredRecognitionActivity;
                    node.NumberDeferredRecognitionActivities = deferredRecognitionInstances;

                    node.IsAssignedReportingGroupAdaptationActivity = assignedReportingGroupAdaptationActivity;
                    node.NumberReportingGroupActivities = reportingGroupAdaptationInstances;

                    node.IsAssignedFrontendRemote = assignedFrontendRemote;
                    node.NumberFrontendRemoteConnections = frontendRemoteConnections;

                    // Nothing is saved before this call; if any earlier step throws, the backend
                    // node is left unchanged.
                    api.UpdateNode(node.InternalNode);
                }
                catch (ArgumentException)
                {
                    // Argument errors, including ArgumentOutOfRangeException, pass through
                    // unchanged instead of being wrapped.
                    throw;
                }
                catch (NotSupportedException)
                {
                    throw;
                }
                catch (Exception e)
                {
                    // Any other failure, including one from GetNode or UpdateNode, is wrapped with
                    // the original as inner exception.
                    throw new PELVOVANInternalErrorException("Exception in ModifyNode.", e);
                }
            }, "ModifyNode");
        }

        public void RemoveNode(string computerName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity($@"RemoveNode {computerName}");

            SystemAdministratorSecurityCheck("RemoveNode");
            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                try
                {
                    // Every exception from the API, whatever its type, leaves this lambda wrapped
                    // in PELVOVANInternalErrorException.
                    api.RemoveNode(computerName);
                }
                catch (Exception e)
                {
                    throw new PELVOVANInternalErrorException("Exception in RemoveNode.", e);
                }
            }, "RemoveNode");
        }

        public List<Node> GetNodes()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("GetNodes.");

            SystemAdministratorSecurityCheck("GetNodes");
            // Created before the wrapped call and filled from inside the lambda; if the API
            // returns no nodes, an empty list is returned.
            List<Node> resultNodes = new List<Node>();

            ManagementApiCheck.ThreadSafetyCheckAndPelvovanExceptionMapping(() =>
            {
                var nodes = api.GetNodes();

                foreach (var backendNode in nodes)
                {
                    resultNodes.Add(new Node(backendNode));
                }
            }, "GetNodes");
            return resultNodes;
        }
    }
}
