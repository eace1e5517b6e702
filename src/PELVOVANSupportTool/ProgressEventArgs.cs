using System;

/// <summary>
/// Handles the progress reported by a source, a result or a session.
/// </summary>
internal delegate void ProgressHandler(object sender, ProgressEventArgs e);

/// <summary>
/// A progress message, with the current step out of a count when the work is counted.
/// </summary>
internal sealed class ProgressEventArgs : EventArgs
{
    private string message;
    private int step;
    private int count;

    /// <summary>
    /// A message without steps; step and count are 0.
    /// </summary>
    public ProgressEventArgs(string message)
        : this(message, 0, 0)
    {
    }

    public ProgressEventArgs(string message, int step, int count)
    {
        this.message = message;
        this.step = step;
        this.count = count;
    }

    public string GetMessage()
    {
        return message;
    }

    public int GetStep()
    {
        return step;
    }

    public int GetCount()
    {
        return count;
    }

    /// <summary>
    /// The percentage done, from 0 to 100; a message without a count gives 0.
    /// </summary>
    public int GetPercentage()
    {
        if (count <= 0)
            return 0;
        return Math.Min(100, Math.Max(0, step * 100 / count));
    }
}
