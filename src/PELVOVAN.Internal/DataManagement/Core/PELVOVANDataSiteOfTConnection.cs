/*
 * Keeps a data site's typed connection in a thread-static field, so each thread holds its own.
 * Close disposes and clears the calling thread's connection; Maintain does nothing and returns
 * true.
 */
namespace PELVOVAN.Internal.DataManagement.Core
{
	internal abstract class PELVOVANDataSite<TConnection> : PELVOVANDataSite where TConnection : class, System.Data.IDbConnection
	{
		public override void Close()
		{
			try
			{
				if (this.CustomDataBaseConnection != null)
				{
					PELVOVAN.Internal.Common.PELVOVANContainer.CurrentLog.Debug("Closing " + base.SiteName);
					this.CustomDataBaseConnection.Dispose();
				}
			}
			finally
			{
				// Runs in finally so the slot is cleared even if Dispose throws.
				this.CustomDataBaseConnection = default(TConnection);
			}
		}
		public override bool Maintain(bool dropSiteIfLargerThanGB, bool rebuildIndicies, bool compressKeyTables)
		{
			return true;
		}
		protected TConnection CustomDataBaseConnection
		{
			get
			{
				return threadLocalDBConnection;
			}
			set
			{
				if (threadLocalDBConnection != value)
				{
					threadLocalDBConnection = value;
				}
			}
		}
		protected override System.Data.IDbConnection DataBaseConnection
		{
			get
			{
				return this.CustomDataBaseConnection;
			}
		}
		protected PELVOVANDataSite(DbConnectionInfo connectionInfo) : base(connectionInfo)
		{
		}
		/// <summary>
		/// One slot per thread per TConnection type, shared by every instance with that type.
		/// </summary>
		[System.ThreadStatic]
		private static TConnection threadLocalDBConnection;
	}
}
