using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// One use of AppDataAccess, from AppDataAccess.Initialize to its Dispose, which closes it
    /// again (AppDataAccess.Close).
    /// </summary>
    internal sealed class AppDataAccessScope : IDisposable
    {
        private bool _disposed;

        internal AppDataAccessScope()
        {
        }

        public void Dispose()
        {
            if (!_disposed)
            {
                _disposed = true;
                AppDataAccess.Close();
            }
        }
    }
}
