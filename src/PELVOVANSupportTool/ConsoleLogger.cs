/*
 * Writes log entries to the console, dropping those below the minimum level: warnings in yellow to
 * standard output, errors in red and fatal entries in black on red to standard error, and all
 * others uncoloured to standard output. An attached exception adds only its type and message.
 */
using System;

internal sealed class ConsoleLogger : LoggerBase
{
    #region -- Constructor --
    public ConsoleLogger()
    {
    }
    #endregion

    #region -- Override Methods --
    public override void Log(System.DateTime time, LogLevel level, string message, Exception exception)
    {
        // Levels compare by enum order, so an entry passes only when its level is at or above the
        // minimum.
        if (level < this.GetMinimumLevel())
            return;
        if (exception != null)
            message += string.Format(Getter.MessageException, exception.GetType(), exception.Message);
        switch (level)
        {
            case LogLevel.Warning:
                Console.ForegroundColor = ConsoleColor.Yellow;
                Console.WriteLine(Getter.MessageLogFormat,time.ToString("HH:mm:ss"),message);
                break;
            case LogLevel.Error:
                Console.ForegroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(Getter.MessageLogFormat, time.ToString("HH:mm:ss"), message);
                break;
            case LogLevel.Fatal:
                Console.ForegroundColor = ConsoleColor.Black;
                Console.BackgroundColor = ConsoleColor.Red;
                Console.Error.WriteLine(Getter.MessageLogFormat, time.ToString("HH:mm:ss"), message);
                break;
            default:
                Console.WriteLine(Getter.MessageLogFormat, time.ToString("HH:mm:ss"), message);
                break;
        }
        // Puts back the default colours so later console output is not tinted by this entry.
        Console.ResetColor();
    }

    protected override void WriteLine(string log)
    {
        // Writes the text as given, adding no line break, unlike the file logger's version.
        Console.Write(log);
    }
    #endregion
}
