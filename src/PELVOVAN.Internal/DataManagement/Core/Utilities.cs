using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Helpers shared by the local cache and the synchronization.
    /// </summary>
    internal static class Utilities
    {
        /// <summary>
        /// The session folder of a speech engine environment: its own folder below the active sessions.
        /// </summary>
        internal static string GetSessionFolder(SapiConfiguration sapiConfiguration)
        {
            return Path.Combine(CommonConfiguration.ActiveSessionPath, sapiConfiguration.EnvironmentGuid.ToString());
        }

        /// <summary>
        /// Compares two tables by id: rows of the source missing in the target are to be inserted,
        /// rows of both whose values differ are to be updated (with the source row), rows of the
        /// target missing in the source are to be deleted.
        /// </summary>
        internal static void SynchronizeTable<T, IdType>(UniqueObjectCollection<T, IdType> source, UniqueObjectCollection<T, IdType> target,
            out List<T> toInsert, out List<T> toUpdate, out List<T> toDelete) where T : UniqueObject<IdType>
        {
            var targetById = new Dictionary<IdType, T>();
            foreach (T row in (List<T>)target)
            {
                targetById[row.Id] = row;
            }
            toInsert = new List<T>();
            toUpdate = new List<T>();
            var sourceIds = new HashSet<IdType>();
            foreach (T row in (List<T>)source)
            {
                sourceIds.Add(row.Id);
                T targetRow;
                if (!targetById.TryGetValue(row.Id, out targetRow))
                {
                    toInsert.Add(row);
                }
                else if (!row.CompareByValue(targetRow))
                {
                    toUpdate.Add(row);
                }
            }
            toDelete = ((List<T>)target).Where(row => !sourceIds.Contains(row.Id)).ToList();
        }
    }
}
