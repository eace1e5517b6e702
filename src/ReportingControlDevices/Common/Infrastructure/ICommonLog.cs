/*
 * Declares a one-method contract that receives log text one line at a time.
 */
namespace Common.Infrastructure
{
    public interface ICommonLog
    {
        void WriteLine(string logLine);
    }
}
