/*
 * Names two Win32 system error codes, typed unsigned to match exit-code values.
 */
namespace PELVOVAN.Internal.Common
{
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms681381(v=vs.85).aspx
    // https://msdn.microsoft.com/en-us/library/windows/desktop/ms681400(v=vs.85).aspx

    internal enum ProcessExitCode : uint
    {
        ERROR_SUCCESS = 0,
        ERROR_TIMEOUT = 1460,
    }
}
