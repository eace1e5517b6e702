/*
 * Tracks open connections in a table of connection entries, where each row records a client, a
 * description, an open time, a valid flag and whether the connection is exclusive. Callers count
 * or fetch entries by the exclusive flag, add a non-exclusive entry only when no blocking row
 * exists, delete all entries of one client, and find entries opened more than sixty seconds ago.
 * Commands are built through DataSite, and each result row becomes an OpenConnectionInfo through
 * CreateWrapperObject. The insert takes one of two paths: a SQL Server Compact transaction begun
 * directly on the real connection, or the data site's own transaction object.
 */
namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Diagnostics;
    using Core;
    using DataManagement.SharedClasses;
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Core.Helpers;

    internal class OpenConnectionAdapter : DataTableAdapterWithInt<OpenConnectionInfo>
    {
        public OpenConnectionAdapter(PELVOVANDataSite dataSite)
            : base(dataSite, false)
        {
        }

        /// <summary>
        /// Counts the entries whose exclusive column equals the given flag. It returns 0 when the
        /// reader yields no row, and otherwise the scalar converted by DataSite.DatabaseToInt.
        /// </summary>
        public int GetCount(bool exclusive)
        {
            object count = null;
            var conditions = new PELVOVANDataSite.CommandParameter[]
                                        {
                                            new PELVOVANDataSite.CommandParameter(
                                                OpenConnectionTableDescriptor.ExclusiveFieldName,
                                                exclusive,
                                                PELVOVANDataSite.CommandParameterCondition.Equal)
                                        };
            // The doubled braces make string.Format emit a literal {0} in the SQL, which is passed
            // to CreateCommand together with the single exclusive condition.
            using (var command = DataSite.CreateCommand(
                string.Format("SELECT COUNT(*) FROM {0} WHERE {1} = {{0}}", DataTableName, OpenConnectionTableDescriptor.ExclusiveFieldName), conditions))
            using (var reader = DatabaseHelper.ExecuteReader(
                command, CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {
                    count = reader.GetValue(0);
                }
            }

            return count != null ? DataSite.DatabaseToInt(count) : 0;
        }

        /// <summary>
        /// Returns the first entry with the given exclusive flag, or null when none matches. The
        /// select is ordered by the open-time column and limited to one row.
        /// </summary>
        public OpenConnectionInfo GetFirstConnection(bool exclusive)
        {
            IDbCommand command = DataSite.CreateSelectCommand(
                DataTableName,
                null,
                new PELVOVANDataSite.CommandParameter[]
                    {
                        new PELVOVANDataSite.CommandParameter(
                            OpenConnectionTableDescriptor.ExclusiveFieldName,
                            exclusive,
                            PELVOVANDataSite.CommandParameterCondition.Equal)
                    },
                new[] { OpenConnectionTableDescriptor.OpenTimeFieldName },
                1);

            using (command)
            using (var reader = DatabaseHelper.ExecuteReader(
                command, CommandBehavior.SingleRow))
            {
                if (reader.Read())
                {
                    return this.CreateWrapperObject(reader);
                }
            }

            return null;
        }

        /// <summary>
        /// Adds conn as a non-exclusive entry and returns true, unless a blocking row already
        /// exists; in that case nothing is inserted and false is returned. The count and the insert
        /// share one transaction. On the SQL Server Compact path, conn also receives the current
        /// UTC open time and the new identity as its Id.
        /// </summary>
        public bool InsertNonExclusiveConnectionIfPossible(
            OpenConnectionInfo conn)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            try
            {
                var count = 0;
                // On the SQL Server Compact site, the transaction is begun on its underlying
                // SqlCeConnection at read-committed isolation instead of through
                // CreateTransaction.
                if (DataSite is PELVOVANDataCeSite)
                {
                    using (DataSite.CreateConnection(
                            "OpenConnectionAdapter.InsertNonExclusiveConnectionIfPossible()"))
                    using (var transaction = ((PELVOVANDataCeSite)DataSite).SqlCeConnection.RealConnection.BeginTransaction(IsolationLevel.ReadCommitted))
                    {
                        try
                        {
                            // Here a row blocks the insert if it is exclusive or marked invalid.
                            // For example, one exclusive row and two valid non-exclusive rows give
                            // count 1, so false is returned.
                            using (var command = DataSite.CreateCommand(
                                string.Format(
                                    "SELECT COUNT(*) FROM {0} WHERE Exclusive = 1 OR Valid = 0",
                                    DataTableName)))
                            {
                                // Each command must run inside the transaction begun above, so the
                                // transaction is assigned whenever CreateCommand did not already
                                // attach one.
                                if (command.Transaction == null)
                                {
                                    command.Transaction = transaction;
                                }

                                // The direct (int) cast unboxes the scalar, so the COUNT result
                                // must come back boxed as an int.
                                count = (int)DatabaseHelper.ExecuteScalar(command);
                            }

                            if (count != 0)
                            {
                                return false;
                            }

                            // The open time is stamped in UTC just before the insert and is
                            // written both to conn and to the inserted row.
                            conn.OpenTime = DateTime.UtcNow;
                            // Valid is written as 1 and Exclusive as 0, so the new row never
                            // counts as blocking under the check above.
                            var values = new PELVOVANDataSite.CommandParameter[]
                                             {
                                                  new PELVOVANDataSite.CommandParameter(
                                                     OpenConnectionTableDescriptor.ValidFieldName,
                                                     1),
                                                 new PELVOVANDataSite.CommandParameter(
                                                     OpenConnectionTableDescriptor.OpenTimeFieldName,
                                                     conn.OpenTime),
                                                 new PELVOVANDataSite.CommandParameter(
                                                     OpenConnectionTableDescriptor.DescriptionFieldName,
                                                     conn.Description),
                                                 new PELVOVANDataSite.CommandParameter(
                                                     OpenConnectionTableDescriptor.ClientFieldName,
                                                     conn.Client),
                                                 new PELVOVANDataSite.CommandParameter(
                                                     OpenConnectionTableDescriptor.ExclusiveFieldName,
                                                     0)
                                             };
                            using (var command = DataSite.CreateInsertCommand(DataTableName, values, false))
                            {
                                if (command.Transaction == null)
                                {
                                    command.Transaction = transaction;
                                }

                                DatabaseHelper.ExecuteNonQuery(command);
                            }

                            // @@IDENTITY runs in the same transaction right after the insert and
                            // yields the identity value generated for the new row.
                            using (var command = DataSite.CreateCommand("SELECT @@IDENTITY"))
                            {
                                if (command.Transaction == null)
                                {
                                    command.Transaction = transaction;
                                }

                                // The scalar comes back boxed as a decimal. It must be unboxed as
                                // decimal first, because unboxing straight to long would throw
                                // InvalidCastException; only then is it converted to long.
                                conn.Id =
                                    (long)
                                    (decimal)DatabaseHelper.ExecuteScalar(command);
                            }
                        }
                        finally
                        {
                            // The commit sits in finally, so it runs on every exit from the try
                            // block, including the return of false when a blocking row was found.
                            transaction.Commit(CommitMode.Immediate);
                        }
                    }

                    return true;
                }

                // On this path the data site's transaction is marked with Succeed only after the
                // insert; the return of false leaves the block without that call.
                using (PELVOVANDataSite.IDatabaseTransaction transaction = this.DataSite.CreateTransaction(
                    "OpenConnectionAdapter.InsertNonExclusiveConnectionIfPossible()", false))
                {
                    // This count covers only rows with the exclusive flag set. Unlike the Compact
                    // query, invalid rows do not block here.
                    using (var command = DataSite.CreateCountCommand(
                        DataTableName,
                        OpenConnectionTableDescriptor.IdFieldName,
                        new PELVOVANDataSite.CommandParameter[]
                            {
                                new PELVOVANDataSite.CommandParameter(
                                    OpenConnectionTableDescriptor.
                                        ExclusiveFieldName, true)
                            }))
                    {
                        count = (int)DatabaseHelper.ExecuteScalar(command);
                    }

                    if (count != 0)
                    {
                        return false;
                    }
                    
                    // conn is written by the base adapter's InsertObject before the transaction is
                    // marked successful.
                    this.InsertObject(conn, false);
                    transaction.Succeed();
                }

                return true;
            }
            finally
            {
                stopwatch.Stop();
            }
        }

        /// <summary>
        /// Deletes every entry whose client column equals processId and logs the outcome. It writes
        /// an info line with the count when rows were removed, an info line when none matched, and
        /// an error line when the delete reports -1.
        /// </summary>
        public void RemoveConnectionEntriesOfTheProcess(string processId)
        {
            // -1 is only the starting value and is always overwritten by ExecuteNonQuery's result,
            // so the error branch runs only when that call itself returns -1.
            var removed = -1;

            string message = string.Format("OpenConnectionAdapter.RemoveConnectionEntriesOfTheProcess({0})", processId);
            using (DataSite.CreateConnection(message))
            using (var command = DataSite.CreateDeleteCommand(
                DataTableName,
                new PELVOVANDataSite.CommandParameter(
                    OpenConnectionTableDescriptor.ClientFieldName,
                    processId)))
            {
                removed = DatabaseHelper.ExecuteNonQuery(command);
            }

            if (removed == 0)
            {
                PELVOVANContainer.CurrentLog.Info(string.Format("No open connection entries found for {0}.", processId));
            }
            else if (removed == -1)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Removing open connection entries for {0} failed.", processId));
            }
            else
            {
                PELVOVANContainer.CurrentLog.Info(string.Format("{0} open connection entries removed for {1}.", removed, processId));
            }
        }

        /// <summary>
        /// Returns every entry whose open time is earlier than sixty seconds before now, or an
        /// empty list when none qualifies.
        /// </summary>
        public List<OpenConnectionInfo> GetOldEntries()
        {
            var connections = new List<OpenConnectionInfo>();
            // Adding a TimeSpan of -60000 milliseconds moves the cutoff back one minute. For
            // example, a current UTC time of 10:05:30 gives 10:04:30, so an entry opened at
            // 10:04:29 is returned. Both sides are UTC, since open times are stamped with
            // DateTime.UtcNow.
            var oldestAllowed = DateTime.UtcNow +
                                  new TimeSpan(0, 0, 0, 0, -60000);
            var conditions = new PELVOVANDataSite.CommandParameter[]
                                        {
                                            new PELVOVANDataSite.CommandParameter(
                                                OpenConnectionTableDescriptor.OpenTimeFieldName,
                                                oldestAllowed,
                                                PELVOVANDataSite.CommandParameterCondition.Less)
                                        };
            using (var command = DataSite.CreateCommand(
                string.Format("SELECT * FROM {0} WHERE {1} < {{0}}", DataTableName, OpenConnectionTableDescriptor.OpenTimeFieldName), conditions))
            using (var reader = DatabaseHelper.ExecuteReader(
                command, CommandBehavior.Default))
            {
                // Each row is mapped by CreateWrapperObject while the reader is still open,
                // because the mapping reads columns from the current record.
                while (reader.Read())
                {
                    OpenConnectionInfo connection = this.CreateWrapperObject(reader);
                    connections.Add(connection);
                }
            }

            return connections;
        }

        /// <summary>
        /// Counts the same old entries that GetOldEntries returns, using the same one-minute
        /// cutoff, and returns 0 when the scalar is null.
        /// </summary>
        public int GetOldEntryCount()
        {
            object count = null;
            var oldestAllowed = DateTime.UtcNow +
                                  new TimeSpan(0, 0, 0, 0, -60000);

            var conditions = new PELVOVANDataSite.CommandParameter[]
                                        {
                                            new PELVOVANDataSite.CommandParameter(
                                                OpenConnectionTableDescriptor.OpenTimeFieldName,
                                                oldestAllowed,
                                                PELVOVANDataSite.CommandParameterCondition.Less)
                                        };

            using (var command = DataSite.CreateCommand(
                string.Format("SELECT COUNT(*) FROM {0} WHERE {1} < {{0}}", DataTableName, OpenConnectionTableDescriptor.OpenTimeFieldName), conditions))
            {
                count = command.ExecuteScalar();
            }

            if (count != null)
            {
                return DataSite.DatabaseToInt(count);
            }

            return 0;
        }

        /// <summary>
        /// Builds an OpenConnectionInfo from the current record by reading each column by name and
        /// converting it with DataSite.DatabaseToManaged, so column order in the result set does
        /// not matter. Valid is read as a string and Exclusive as a bool.
        /// </summary>
        protected override OpenConnectionInfo CreateWrapperObject(IDataRecord reader)
        {
            var conn = new OpenConnectionInfo();
            conn.Id = DataSite.DatabaseToManaged<long>(
                reader[OpenConnectionTableDescriptor.IdFieldName]);
            conn.Valid = DataSite.DatabaseToManaged<string>(
                reader[OpenConnectionTableDescriptor.ValidFieldName]);
            conn.OpenTime = DataSite.DatabaseToManaged<DateTime>(
                reader[OpenConnectionTableDescriptor.OpenTimeFieldName]);
            conn.Description = DataSite.DatabaseToManaged<string>(
                reader[OpenConnectionTableDescriptor.DescriptionFieldName]);
            conn.Client = DataSite.DatabaseToManaged<string>(
                reader[OpenConnectionTableDescriptor.ClientFieldName]);
            conn.Exclusive = DataSite.DatabaseToManaged<bool>(
                reader[OpenConnectionTableDescriptor.ExclusiveFieldName]);

            return conn;
        }
    }
}
