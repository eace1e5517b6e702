using System;
using System.Text;

/// <summary>
/// Keeps every log line of the run in memory, so the whole log can be read back as text.
/// </summary>
internal sealed class StringBufferLog : LoggerBase
{
    private readonly StringBuilder buffer = new StringBuilder();

    public StringBufferLog()
    {
        this.SetMinimumLevel(LogLevel.Debug);
    }

    public string GetText()
    {
        lock (this.buffer)
        {
            return this.buffer.ToString();
        }
    }

    public override void Log(DateTime time, LogLevel level, string message, Exception exception)
    {
        if (level < this.GetMinimumLevel())
            return;
        if (exception != null)
            message += string.Format(Getter.MessageExceptionWithTrace, exception.GetType(), exception.Message, exception.StackTrace);
        this.WriteLine(string.Format(Getter.MessagePrintlnFormat, time, level, message) + Environment.NewLine);
    }

    protected override void WriteLine(string log)
    {
        lock (this.buffer)
        {
            this.buffer.Append(log);
        }
    }
}
