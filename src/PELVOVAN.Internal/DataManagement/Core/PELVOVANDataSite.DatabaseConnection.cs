using System.Linq;

namespace PELVOVAN.Internal.DataManagement.Core
{
	internal abstract partial class PELVOVANDataSite
	{
		protected partial class DatabaseConnection<TSite>
		{
			/// <summary>
			///     Restores the datasite state and gives the connection stack back, if this
			///     connection was opened (is on the stack); a second call does nothing.
			/// </summary>
			/// <param name="disposing">True, if this function call comes from the Dispose function.</param>
			protected virtual void Dispose(bool disposing)
			{
				lock (this)
				{
					if (isDisposed)
					{
						return;
					}

					isDisposed = true;
				}

				if (!disposing || datasite == null || !datasite.ConnectionStack.Contains(this))
				{
					return;
				}

				try
				{
					RestoreDataSiteState();
				}
				finally
				{
					datasite.ReleaseLock(this);
				}
			}
		}
	}
}
