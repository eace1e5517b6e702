/*
 * Lists the two reasons an operation is refused: mode or usage.
 */
namespace PELVOVAN.ReportingInternal.Exceptions
{
    public enum NotAllowedReasons { WrongMode, WrongUsage }
}
