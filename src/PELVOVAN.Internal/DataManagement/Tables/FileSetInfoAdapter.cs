/*
 * Adapter for FileSetInfo rows that uses the base class for reads, inserts and deletes, builds
 * objects from four columns, refuses updates through this type, and runs a time-based cleanup
 * command.
 */
using System;
using System.Data;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

using CommandParameter = PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameter;
using CommandParameterCondition = PELVOVAN.Internal.DataManagement.Core.PELVOVANDataSite.CommandParameterCondition;

namespace PELVOVAN.Internal.DataManagement.Tables
{
    internal class FileSetInfoAdapter : DataTableAdapter<FileSetInfo>
    {
        public FileSetInfoAdapter(PELVOVANDataSite dataSite = null)
            : base(dataSite)
        { }

        /// <summary>
        /// Reads the StringLength maximum cached for the column named by the Gjcwvz result, or 0 if
        /// that property has no such attribute.
        /// </summary>
        public int FileSetDescriptionMaxLength { get { return GetStringPropertyMaxLength(0xDEADBEA7.Gjcwvz()); } }

        /// <summary>
        /// Hides the base method with new, so it only throws when called through a
        /// FileSetInfoAdapter reference; a call through DataTableAdapter&lt;FileSetInfo&gt; reaches
        /// the base UpdateObject.
        /// </summary>
        public new bool UpdateObject(FileSetInfo item)
        {
            throw new InvalidOperationException((0xDEADBCF1).Gjcwvz()); 
        }

        public void CleanupUnreferencedItems()
        {

            using (var connection = DataSite.CreateConnection(0xDEADBD93.Gjcwvz()))
            {
                // The single parameter carries a cutoff time: the current UTC time minus
                // TooOldFileAgeInMinutes. With a setting of 60 at 12:00, the cutoff is 11:00.
                CommandParameter[] parameters = new CommandParameter[]
                {
                    new CommandParameter(0xDEADBADB.Gjcwvz(), DateTime.UtcNow.AddMinutes(-PELVOVANDataSite.TooOldFileAgeInMinutes), CommandParameterCondition.Equal)
                };

                using (IDbCommand deleteCommand = DataSite.CreateCommand(0xDEADBD15.Gjcwvz(), parameters))
                {
                    PELVOVANContainer.CurrentLog.LogDetailsDebugFormat(0xDEADBD3B.Gjcwvz(), 0xDEADBD27.Gjcwvz(), deleteCommand.CommandText, DateTime.UtcNow.AddMinutes(-PELVOVANDataSite.TooOldFileAgeInMinutes));
                    // The affected-row count is only logged, not returned.
                    var count = DatabaseHelper.ExecuteNonQuery(deleteCommand);
                    PELVOVANContainer.CurrentLog.DebugFormat(0xDEADBD69.Gjcwvz(), count);
                }
            }
        }

        protected override FileSetInfo CreateWrapperObject(IDataRecord dr)
        {
            FileSetInfo fileSet = new FileSetInfo();
            fileSet.Id = DataSite.DatabaseToManaged<Guid>(dr[UniqueObject.IdentifierPropertyName]);
            fileSet.CreationTime = DataSite.DatabaseToManaged<DateTime>(dr[FileSetInfo.CreationTimePropertyName]);
            fileSet.FileCount = DataSite.DatabaseToManaged<int>(dr[FileSetInfo.FileCountPropertyName]);
            // ToString is used here instead of DatabaseToManaged, so a DBNull description becomes
            // an empty string.
            fileSet.Description = dr[FileSetInfo.DescriptionPropertyName].ToString();
            return fileSet;
        }
    }
}
