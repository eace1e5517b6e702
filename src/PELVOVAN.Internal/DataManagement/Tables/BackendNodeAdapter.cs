/*
 * Maps rows of the backend node table to BackendNode objects and writes them back, building on the
 * integer-keyed base adapter that supplies GetObject and DataTableName. GetCurrentNode looks up
 * the node whose id is configured for this machine and refuses a row whose SID or computer name
 * differs from the local ones. GetNode and RemoveNode select or delete by computer name.
 * UpdateNodeAssignmentsUnTouched rewrites hardware and timing fields only while the row's
 * assignments are unchanged. GetNode, RemoveNode and the update each hold a data-site connection
 * scope for the life of their command, and CreateWrapperObject turns each read row into an entity.
 */
namespace PELVOVAN.Internal.DataManagement.Tables
{
    #region Using Directives

    using System;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Security.Principal;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Configuration;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Common.Utils;
    using PELVOVAN.Internal.Core;
    using PELVOVAN.Internal.Core.Helpers;
    using PELVOVAN.Internal.DataManagement.Core;
    using PELVOVAN.Internal.DataManagement.SharedClasses;

    #endregion

    /// <summary>
    /// Job nodes table.
    /// </summary>
    internal class BackendNodeAdapter : DataTableAdapterWithInt<BackendNode>
    {
        #region Constructors & Destructor

        /// <summary>
        /// Hands the data site to the base adapter, which provides the table name and id lookup
        /// used below.
        /// </summary>
        public BackendNodeAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, false)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Method to get current backend node based on config properties
        /// </summary>
        /// <returns></returns>
        public BackendNode GetCurrentNode()
        {
            // An id of 0 is treated as "no node configured", so the method returns null before any
            // lookup.
            long nodeId = DataManagementConfiguration.CurrentNodeId;
            if (nodeId == 0)
                return null;
            // The local SID and machine name are captured up front; the stored row must match
            // both, or the method throws instead of returning a node recorded for another machine.
            SecurityIdentifier machineSid = SidHelper.MachineSid;
            string currentComputerName = Environment.MachineName;

            // A non-zero configured id with no matching row also yields null rather than an error.
            BackendNode currentNode = this.GetObject(nodeId);

            if (currentNode == null)
                return null;

            // SecurityIdentifier.Equals returns false for a null argument, so a row with no stored
            // SID also fails here. The SID is checked first, so a row that differs in both SID and
            // name reports the SID error.
            if (!machineSid.Equals(currentNode.ComputerSid))
            {
                // This indicates inconsistency in the database, i.e. there is already an entry for this computer but with a different SID or config file.
                throw new PELVOVANInternalErrorException("Computer SID does not match configured SID");
            }
            // String.Equals here is ordinal and case-sensitive: a row named "HOST01" on a machine
            // reporting "host01" throws.
            if (!currentComputerName.Equals(currentNode.ComputerName))
            {
                // This indicates inconsistency in the database, i.e. there is already an entry for the same config SID but for a different computer.
                throw new PELVOVANInternalErrorException("Computer name does not match configured name");
            }

            return currentNode;
        }

        /// <summary>
        /// Method to get current node by name
        /// </summary>
        /// <returns></returns>
        public BackendNode GetNode(string nodeName)
        {
            // This formatted string is only passed to CreateConnection; the select itself receives
            // the name as a command parameter.
            string queryStr = String.Format("ComputerName='{0}'", nodeName);
            // The object returned by CreateConnection is disposed when the block ends, including
            // on the early return from inside it.
            using (this.DataSite.CreateConnection(queryStr))
            {
                using (IDbCommand sqlCommand = this.DataSite.CreateSelectCommand(this.DataTableName, null, new PELVOVANDataSite.CommandParameter[] { new PELVOVANDataSite.CommandParameter("ComputerName", nodeName) }, null, 1))
                {
                    // With SingleRow only the first matching row is read, so if several rows share
                    // the name, just one of them is returned.
                    using (IDataReader reader = DatabaseHelper.ExecuteReader(sqlCommand, CommandBehavior.SingleRow))
                    {
                        if (reader.Read())
                        {
                            return this.CreateWrapperObject(reader);
                        }
                    }
                }
            }
            // Reached when no row has this computer name.
            return null;
        }

        public int RemoveNode(string nodeName)
        {
            int affectedRows = 0;
            string queryStr = String.Format("ComputerName='{0}'", nodeName);
            using (this.DataSite.CreateConnection(queryStr))
            {
                // Deletes every row whose ComputerName equals nodeName; the returned count lets
                // callers tell 0 (no such node) from an actual removal.
                using (IDbCommand sqlCommand = this.DataSite.CreateDeleteCommand(this.DataTableName, new PELVOVANDataSite.CommandParameter("ComputerName", nodeName)))
                {
                    affectedRows = DatabaseHelper.ExecuteNonQuery(sqlCommand);
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Returns the number of rows updated, which is 0 when the row no longer carries the
        /// assignment values held in nodeInfo.
        /// </summary>
        public int UpdateNodeAssignmentsUnTouched(BackendNode nodeInfo)
        {
            int affectedRows = 0;
            string queryStr = String.Format("ComputerName='{0}' and LastModificationDate<='{1}'", nodeInfo.ComputerName, nodeInfo.LastModificationDate);
            using (this.DataSite.CreateConnection(queryStr))
            {
                // The SET list holds eleven columns of hardware, identity and timing data.
                // AssignedActivities and the four instance counters are absent, so the update
                // leaves them as they are. LastModificationDate is written with the caller's
                // value, not a new timestamp.
                PELVOVANDataSite.CommandParameter[] commandParameters = new PELVOVANDataSite.CommandParameter[11]
                {
                    new PELVOVANDataSite.CommandParameter("InstallationDate", nodeInfo.InstallationDate),
                    new PELVOVANDataSite.CommandParameter("ComputerName", nodeInfo.ComputerName),
                    new PELVOVANDataSite.CommandParameter("OperatingSystem", nodeInfo.OperatingSystem),
                    new PELVOVANDataSite.CommandParameter("OsVersion", nodeInfo.OsVersion),
                    new PELVOVANDataSite.CommandParameter("CpuCoreCount", nodeInfo.CpuCoreCount),
                    new PELVOVANDataSite.CommandParameter("PhysicalMemory", nodeInfo.PhysicalMemory),
                    new PELVOVANDataSite.CommandParameter("OverallPerformance", nodeInfo.OverallPerformance),
                    new PELVOVANDataSite.CommandParameter("FreeDiskSpace", nodeInfo.FreeDiskSpace),
                    new PELVOVANDataSite.CommandParameter("ComputerSid", nodeInfo.ComputerSid),
                    new PELVOVANDataSite.CommandParameter("LastModificationDate", nodeInfo.LastModificationDate),
                    new PELVOVANDataSite.CommandParameter("LastHeartBeat", nodeInfo.LastHeartBeat)
                };
                // The WHERE list: besides Id, name and SID, the row must still hold the assignment
                // and instance values carried in nodeInfo. If another writer changed any of them
                // after nodeInfo was read, no row matches, and the caller sees 0 instead of having
                // overwritten newer data.
                PELVOVANDataSite.CommandParameter[] keyParameters = new PELVOVANDataSite.CommandParameter[8]
                {
                    new PELVOVANDataSite.CommandParameter("Id", nodeInfo.Id),
                    new PELVOVANDataSite.CommandParameter("ComputerName", nodeInfo.ComputerName),
                    new PELVOVANDataSite.CommandParameter("ComputerSid", nodeInfo.ComputerSid),
                    new PELVOVANDataSite.CommandParameter("AssignedActivities", nodeInfo.AssignedActivities),
                    new PELVOVANDataSite.CommandParameter("AcousticAdaptationInstances", nodeInfo.AcousticAdaptationInstances),
                    new PELVOVANDataSite.CommandParameter("DeferredRecognitionInstances", nodeInfo.DeferredRecognitionInstances),
                    new PELVOVANDataSite.CommandParameter("ReportingGroupAdaptationInstances", nodeInfo.ReportingGroupAdaptationInstances),
                    new PELVOVANDataSite.CommandParameter("FrontendRemoteConnections", nodeInfo.FrontendRemoteConnections)
                };
                using (IDbCommand command = this.DataSite.CreateUpdateCommand(this.DataTableName, commandParameters, keyParameters))
                {
                    // Counts the rows that matched all eight key values at once.
                    affectedRows = DatabaseHelper.ExecuteNonQuery(command);
                }
            }
            return affectedRows;
        }

        /// <summary>
        /// Method to get the value of a specific record from a data reader.
        /// </summary>
        /// <param name="dataReader">
        /// Data reader containing the row to be read.
        /// </param>
        /// <returns>
        /// Entity of the specified type.
        /// </returns>
        protected override BackendNode CreateWrapperObject(IDataRecord dataReader)
        {
            // The BackendActivity.None passed to the constructor is replaced below by the stored
            // AssignedActivities value.
            BackendNode result = new BackendNode(BackendActivity.None);
            result.Id = DataSite.DatabaseToManaged<Int64>(dataReader["Id"]);
            result.Valid = DataSite.DatabaseToManaged<string>(dataReader["Valid"]);
            result.ComputerName = DataSite.DatabaseToManaged<string>(dataReader["ComputerName"]);
            result.OperatingSystem = DataSite.DatabaseToManaged<string>(dataReader["OperatingSystem"]);
            // Several column names read here differ from the property and parameter names
            // (operatingSystemVersion, securityIdentifier, rgAdaptationInstances, installDate).
            // Each string must equal the column name the reader actually returns, or the lookup
            // fails.
            result.OsVersion = DataSite.DatabaseToManaged<Version>(dataReader["operatingSystemVersion"]);
            result.CpuCoreCount = DataSite.DatabaseToManaged<int>(dataReader["CpuCoreCount"]);
            result.PhysicalMemory = DataSite.DatabaseToManaged<int>(dataReader["PhysicalMemory"]);
            result.OverallPerformance = DataSite.DatabaseToManaged<int>(dataReader["OverallPerformance"]);
            result.FreeDiskSpace = DataSite.DatabaseToManaged<int>(dataReader["FreeDiskSpace"]);
            result.ComputerSid = DataSite.DatabaseToManaged<SecurityIdentifier>(dataReader["securityIdentifier"]);
            result.LastHeartBeat = DataSite.DatabaseToManaged<DateTime>(dataReader["LastHeartBeat"]);
            result.AssignedActivities = DataSite.DatabaseToManaged<BackendActivity>(dataReader["AssignedActivities"]);
            result.AcousticAdaptationInstances = DataSite.DatabaseToManaged<int>(dataReader["AcousticAdaptationInstances"]);
            result.DeferredRecognitionInstances = DataSite.DatabaseToManaged<int>(dataReader["DeferredRecognitionInstances"]);
            result.ReportingGroupAdaptationInstances = DataSite.DatabaseToManaged<int>(dataReader["rgAdaptationInstances"]);
            result.FrontendRemoteConnections = DataSite.DatabaseToManaged<int>(dataReader["FrontendRemoteConnections"]);
            result.LastModificationDate = DataSite.DatabaseToManaged<DateTime>(dataReader["LastModificationDate"]);
            result.InstallationDate = DataSite.DatabaseToManaged<DateTime>(dataReader["installDate"]);
            return result;
        }

        #endregion
    }
}
