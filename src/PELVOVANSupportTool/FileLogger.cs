/*
 * Appends log entries to a text file in UTF-8, one formatted line per entry with time, level,
 * message and, for an exception, its type, message and stack trace. The constructor clears any
 * earlier file, and a path whose directory is missing leaves the logger writing nothing.
 */
using System;
using System.Text;
using System.IO;

internal sealed class FileLogger : LoggerBase
{
    #region -- Private Members --
    private string filePath;
    #endregion

    #region -- Constructors --
    public FileLogger(string filePath)
    {
        // If the directory does not exist, filePath stays null, so GetFilePath returns null and
        // WriteLine skips every write.
        if (Directory.Exists(Path.GetDirectoryName(filePath)))
        {
            this.filePath = filePath;
            if (File.Exists(this.filePath))
                File.Delete(this.filePath);
        }
    }
    #endregion

    #region -- Public Members --
    public string GetFilePath()
    {
        return this.filePath;
    }
    #endregion

    #region -- Override Methods --
    public override void Log(System.DateTime time, LogLevel level, string message, Exception exception)
    {
        if (level < this.GetMinimumLevel())
            return;
        if (exception != null)
            message += string.Format(Getter.MessageExceptionWithTrace, exception.GetType(), exception.Message,exception.StackTrace);
        this.WriteLine(string.Format(Getter.MessagePrintlnFormat, time, level, message));
    }

    protected override void WriteLine(string log)
    {
        if (!string.IsNullOrWhiteSpace(this.filePath))
            File.AppendAllText(
                this.filePath,
                log + Environment.NewLine
                , Encoding.UTF8
                );
    }
    #endregion
}
