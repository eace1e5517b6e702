using System;
using System.Collections.Generic;

/// <summary>
/// The tool's one logger: hands every message to the listeners added to it (console, file, the
/// in-memory buffer). Errors mark the run in <see cref="ExitStatus"/>.
/// </summary>
internal sealed class Logger
{
    private static readonly Logger instance = new Logger();
    private readonly List<LoggerBase> listeners = new List<LoggerBase>();

    private Logger()
    {
    }

    public static Logger GetInstance()
    {
        return instance;
    }

    public void AddListener(LoggerBase listener)
    {
        lock (this.listeners)
        {
            if (!this.listeners.Contains(listener))
                this.listeners.Add(listener);
        }
    }

    public void RemoveListener(LoggerBase listener)
    {
        lock (this.listeners)
        {
            this.listeners.Remove(listener);
        }
    }

    public void Log(LogLevel level, string message, Exception exception)
    {
        if (level >= LogLevel.Error)
            ExitStatus.SetHasErrors();
        DateTime time = DateTime.Now;
        foreach (LoggerBase listener in this.GetListeners())
            listener.Log(time, level, message, exception);
    }

    /// <summary>
    /// Logs a message at the info level.
    /// </summary>
    public void Log(string message, Exception exception)
    {
        this.Log(LogLevel.Info, message, exception);
    }

    public void LogFormat(string format, params object[] args)
    {
        this.Log(LogLevel.Info, string.Format(format, args), null);
    }

    public void LogWarning(string format, params object[] args)
    {
        this.Log(LogLevel.Warning, string.Format(format, args), null);
    }

    public void Info(string format, object[] args)
    {
        this.Log(LogLevel.Info, string.Format(format, args ?? new object[0]), null);
    }

    public void Warn(string format, object[] args)
    {
        this.Log(LogLevel.Warning, string.Format(format, args ?? new object[0]), null);
    }

    public void Error(string message, Exception exception)
    {
        this.Log(LogLevel.Error, message, exception);
    }

    /// <summary>
    /// Reports a problem that does not stop the run, such as a source that failed.
    /// </summary>
    public void ReportWarning(string message, Exception exception)
    {
        this.Log(LogLevel.Warning, message, exception);
    }

    /// <summary>
    /// Reports a problem that makes the collected data incomplete; the run then ends with errors.
    /// </summary>
    public void ReportError(string message, Exception exception)
    {
        this.Log(LogLevel.Error, message, exception);
    }

    /// <summary>
    /// Writes text as it is to every listener, such as the usage text.
    /// </summary>
    public void Write(string text, Exception exception)
    {
        foreach (LoggerBase listener in this.GetListeners())
            listener.Write(text + Environment.NewLine);
        if (exception != null)
            this.Log(LogLevel.Info, exception.Message, exception);
    }

    private LoggerBase[] GetListeners()
    {
        lock (this.listeners)
        {
            return this.listeners.ToArray();
        }
    }
}
