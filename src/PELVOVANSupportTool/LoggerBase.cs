using System;

/// <summary>
/// Base of the listeners the <see cref="Logger"/> hands each message to.
/// </summary>
internal abstract class LoggerBase
{
    private LogLevel minimumLevel = LogLevel.Info;

    public LogLevel GetMinimumLevel()
    {
        return this.minimumLevel;
    }

    public void SetMinimumLevel(LogLevel value)
    {
        this.minimumLevel = value;
    }

    /// <summary>
    /// Logs one message of the given level.
    /// </summary>
    public abstract void Log(DateTime time, LogLevel level, string message, Exception exception);

    /// <summary>
    /// Writes text as it is, without time or level.
    /// </summary>
    public void Write(string text)
    {
        this.WriteLine(text);
    }

    protected abstract void WriteLine(string log);
}
