using System;

/// <summary>
/// Base class for all data sources which can be loaded and report their progress.
/// </summary>
abstract class DataSourceBase : ComponentBase, IDisposable
{
    private ProgressHandler progressHandler;

    /// <summary>
    /// Gets the name of the source.
    /// </summary>
    public abstract string GetSourceName();

    /// <summary>
    /// Loads the data of the source.
    /// </summary>
    public abstract ObservableSource Load();

    public void AddProgressHandler(ProgressHandler handler)
    {
        progressHandler += handler;
    }

    public void RemoveProgressHandler(ProgressHandler handler)
    {
        progressHandler -= handler;
    }

    public void Dispose()
    {
        Dispose(true);
    }

    protected void ReportMessage(string message)
    {
        RaiseProgress(new ProgressEventArgs(message));
    }

    protected void ReportProgress(string message, int step, int count)
    {
        RaiseProgress(new ProgressEventArgs(message, step, count));
    }

    protected virtual void RaiseProgress(ProgressEventArgs e)
    {
        if (progressHandler != null)
        {
            // The delegate is copied into the field and tested before it is called, so having no
            // handlers is allowed.
            progressHandler(this, e);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
    }
}
