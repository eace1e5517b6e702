/*
 * Names a file pull's outcome; Failure comes first with value 0, so it is the enum's default.
 */
namespace PELVOVAN.Internal.DataManagement.Core
{
    public enum PullFileResult
    {
        Failure,
        Success,
        FailureMissingFile,
        FailureFileContentChanged
    }
}
