/*
 * Signals that orphaned files were found. Only the caller's message is kept, with no extra fields
 * to serialize.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANOrphanedFilesFoundException : PELVOVANExceptionBase
    {
        public PELVOVANOrphanedFilesFoundException(string message)
            : base(message, null, true)
        {
        }
    }
}
