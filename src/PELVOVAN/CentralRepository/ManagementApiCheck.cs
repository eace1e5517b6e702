using System;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal;
using PELVOVAN.Reporting;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Runs a call of the management API: checks that the API is used from one thread only and
    /// turns every exception that is not yet public into a public one.
    /// </summary>
    internal static class ManagementApiCheck
    {
        internal static void ThreadSafetyCheckAndPelvovanExceptionMapping(Action action, string errorMessage)
        {
            try
            {
                ReportingBootstrapper.ManagementApiThreadSafetyManager.CheckConsistency();
                action();
            }
            catch (PELVOVANException)
            {
                throw;
            }
            catch (PELVOVAN.Internal.Common.Exceptions.PELVOVANExceptionBase e)
            {
                throw ObjectConverter.ConvertInternalExceptionToPublic(e);
            }
            catch (Exception e)
            {
                throw new PELVOVANInternalErrorException(errorMessage, e);
            }
        }
    }
}
