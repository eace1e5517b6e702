/// <summary>
/// Writes the progress of the sources to the log, one line per new message.
/// </summary>
internal sealed class ItemLogger
{
    private readonly Logger logger;
    private string lastMessage;

    public ItemLogger(Logger logger)
    {
        this.logger = logger;
    }

    public void Report(ProgressEventArgs e)
    {
        string message = e.GetMessage();
        // Steps of the same message (files of one folder) are logged once, not once per step.
        if (string.IsNullOrEmpty(message) || message == this.lastMessage)
            return;
        this.lastMessage = message;
        if (e.GetCount() > 0)
            this.logger.Log(LogLevel.Info, string.Format(Getter.MessageProgressFormat, e.GetStep(), e.GetCount(), message), null);
        else
            this.logger.Log(LogLevel.Info, message, null);
    }
}
