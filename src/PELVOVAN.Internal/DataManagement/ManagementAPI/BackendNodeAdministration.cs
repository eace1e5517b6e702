using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Internal.DataManagement.Exceptions;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Implements administrative tasks that are required for managing the backend nodes/packages of an PELVOVAN system.
    /// </summary>
    internal class BackendNodeAdministration : Administration, IBackendNodeAdministration
    {
        #region Construction

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="a_oSite"></param>
        public BackendNodeAdministration(PELVOVANDataSite a_oSite)
            : base(a_oSite)
        {
        }

        #endregion
        #region IBackendNodeAdministration Members

        /// <summary>
        /// Adds a node to the PELVOVAN system's node list.
        /// </summary>
        /// <param name="a_eActivityFlags">The activities that the node will perform as backend.</param>
        /// <remarks>Adds this machine to the PELVOVAN system's node list in the assumption that it is not already in.</remarks>
        /// <returns></returns>
        public BackendNode AddNodeToPELVOVANSystem(BackendActivity a_eActivityFlags)
        {
            // LoadMachineInfo fills in the computer name, which the duplicate check and the
            // adaptation check below rely on.
            BackendNode oBackendNode = new BackendNode(a_eActivityFlags);
            oBackendNode.LoadMachineInfo();

            UniqueObjectCollection<BackendNode, long> oNodes = ServerSite.BackendNodeAdapter.GetObjects();
            // The match is by computer name only, using case-sensitive string equality, so the
            // same machine under a differently cased name is not caught here.
            if (oNodes.Find(w => oBackendNode.ComputerName.Equals(w.ComputerName)) != null)
            {
                /* the backend node that should be added is already on the management site */
                throw new PELVOVANAlreadyExistsException(oBackendNode);
            }

            // All the flag bits of ReportingGroupAdaptation must be set, not just any of them.
            if ((a_eActivityFlags & BackendActivity.ReportingGroupAdaptation) == BackendActivity.ReportingGroupAdaptation)
            {   // make sure that only one node participates in RG modification.
                BackendNode oPreviousModifiedNode = FindRGModifyingNode();
                // A second call from the same machine is let through, because the existing
                // adapting node is this node.
                if ((oPreviousModifiedNode != null) && (!oBackendNode.ComputerName.Equals(oPreviousModifiedNode.ComputerName)))
                {
                    PELVOVANContainer.CurrentLog.Error("An attempt to add a second node with reporting group modification enabled was made.");
                    // The second argument is the parameter name slot of ArgumentException; it
                    // carries the name of the computer that already holds the activity.
                    throw new ArgumentException("Only on node may have reporting group modification activated.", oPreviousModifiedNode.ComputerName);
                }
            }

            /* node is not in the nodes table */
            ServerSite.BackendNodeAdapter.InsertObject(oBackendNode, false);

            /* set id of current node */
            DataManagementConfiguration.SetCurrentNodeId(oBackendNode.Id);
            return oBackendNode;
        }

        /// <summary>
        /// Updates the node with all its assignments.
        /// </summary>
        /// <param name="a_oBackendNode"></param>
        public void UpdateNode(BackendNode a_oBackendNode)
        {
            /* ensure single reporting group adaptation node */
            if ((a_oBackendNode.AssignedActivities & BackendActivity.ReportingGroupAdaptation) ==
                BackendActivity.ReportingGroupAdaptation)
            {   // Make sure that only one node participates in RG modification
                // The lookup reads every node from the site, so the result reflects the stored
                // state and not the object passed in.
                BackendNode oPreviousModifiedNode = FindRGModifyingNode();
                if ((oPreviousModifiedNode != null) && 
                    (!a_oBackendNode.ComputerName.Equals(oPreviousModifiedNode.ComputerName)))
                {
                    PELVOVANContainer.CurrentLog.Error("An attempt to update assignments for a second node was made.");
                    throw new ArgumentException("Only on node may have reporting group modification activated.", oPreviousModifiedNode.ComputerName);
                }
            }

            // The modification time is set in UTC, matching how GetNodes interprets the stored
            // dates.
            a_oBackendNode.LastModificationDate = DateTime.UtcNow;
            ServerSite.BackendNodeAdapter.UpdateObject(a_oBackendNode);
        }

        /// <summary>
        /// Updates the node with all its assignments but none of the properties that the NodeCommander can change.
        /// </summary>
        /// <remarks>Use only once at installation since the modification date is not adapted.</remarks>
        /// <param name="a_oBackendNode"></param>
        public bool UpdateNodeAssignmentsUnTouched(BackendNode a_oBackendNode)
        {
            bool bRet = false;
            int iResult = -1;

            // The result is taken as the number of records that matched the computer name; only
            // exactly one counts as success.
            iResult = ServerSite.BackendNodeAdapter.UpdateNodeAssignmentsUnTouched(a_oBackendNode);

            if (iResult == 1)
            {
                bRet = true;
            }
            else if (iResult > 1)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Error while updating node assignments for node '{0}' as unTouched. A node with the same computer name was found but {1} record(s) updated.", a_oBackendNode.ComputerName, iResult));
            }
            else if (iResult == 0)
            {
                // Zero matches is logged as a warning, while more than one, or a negative result,
                // is logged as an error; all of these return false.
                PELVOVANContainer.CurrentLog.Warn(string.Format("Error while updating node assignments for node '{0}' as unTouched. No record with the same computer name was found.", a_oBackendNode.ComputerName, iResult));
            }
            else
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Error while updating node assignments for node '{0}' as unTouched. No record with the same computer name was found.", a_oBackendNode.ComputerName, iResult));
            }

            return bRet;
        }

        /// <summary>
        /// Gets the node with the specified id.
        /// </summary>
        /// <param name="a_iId">Id of node.</param>
        /// <remarks>The node specified may not exist.</remarks>
        /// <returns>The node with the specified Id or null if not node was found.</returns>
        public BackendNode GetNode(long a_iId)
        {
            return ServerSite.BackendNodeAdapter.GetObject(a_iId);
        }

        /// <summary>
        /// Gets the node with the specified computer name.
        /// </summary>
        /// <param name="a_sComputerName"></param>
        /// <remarks>The node specified may not exist.</remarks>
        /// <returns></returns>
        public BackendNode GetNode(string a_sComputerName)
        {
            return ServerSite.BackendNodeAdapter.GetNode(a_sComputerName);
        }

        /// <summary>
        /// Gets the current node.
        /// </summary>
        /// <returns></returns>
        public BackendNode GetCurrentNode()
        {
            return ServerSite.BackendNodeAdapter.GetCurrentNode();
        }

        /// <summary>
        /// Gets all nodes.
        /// </summary>
        /// <returns></returns>
        public BackendNodeCollection GetNodes()
        {
            BackendNodeCollection nodes = new BackendNodeCollection(ServerSite.BackendNodeAdapter.GetObjects());

            // The stored dates come back without a kind, so they are marked as UTC without
            // shifting their values.
            foreach (var oNode in nodes)
            {
                // make MS SQL backed dates/times reliable as utc
                oNode.LastHeartBeat = DateTime.SpecifyKind(oNode.LastHeartBeat, DateTimeKind.Utc);
                oNode.LastModificationDate = DateTime.SpecifyKind(oNode.LastModificationDate, DateTimeKind.Utc);
                oNode.InstallationDate = DateTime.SpecifyKind(oNode.InstallationDate, DateTimeKind.Utc);
            }

            return nodes;
        }

        /// <summary>
        /// Removes the specified node from the PELVOVAN node list.
        /// </summary>
        /// <param name="a_oNode"></param>
        public void RemoveNode(BackendNode a_oNode)
        {
            ServerSite.BackendNodeAdapter.RemoveObject(a_oNode);
        }

        /// <summary>
        /// Removes the node with the specified computer name from the PELVOVAN node list.
        /// </summary>
        /// <param name="a_sComputerName">The name of the machine installed.</param>
        public void RemoveNode(string a_sComputerName)
        {
            ServerSite.BackendNodeAdapter.RemoveNode(a_sComputerName);
        }

        /// <summary>
        /// Determines, if one backend node is specified to adapt reporting groups.
        /// </summary>
        /// <returns></returns>
        private BackendNode FindRGModifyingNode()
        {
            // Returns the first adapting node found; with the checks on add and update, there
            // should be at most one.
            foreach(BackendNode backendNode in GetNodes())
            {
                if ((backendNode.AssignedActivities & BackendActivity.ReportingGroupAdaptation) == BackendActivity.ReportingGroupAdaptation)
                {
                    return backendNode;
                }
            }
            return null;
        }
        #endregion
    }
}
