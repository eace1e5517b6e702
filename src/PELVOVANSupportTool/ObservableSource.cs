/*
 * Abstract base for a named, titled source with a settable path that reports progress to
 * subscribed ProgressHandler callbacks. Subclasses call Report with a message and an actual/goal
 * pair, which becomes a ProgressEventArgs raised with the source as sender. Dispose and the
 * finaliser both route to the overridable Dispose(bool), which does nothing here.
 */
using System;

internal abstract class ObservableSource : ComponentBase, IDisposable
{
    #region -- Private Members --
    private ProgressHandler statusChanged;
    #endregion

    #region -- Public Abstract Methods --
    public abstract string GetName();
    public abstract string GetTitle();
    public abstract string GetPath();
    public abstract void SetPath(string path);
    #endregion

    #region -- Constructor --
    protected ObservableSource()
    {
    }
    #endregion

    #region -- Finaliser --
    ~ObservableSource()
    {
        this.Dispose(false);
    }
    #endregion

    #region -- Public Event Methods --
    public void AddChangedHandler(ProgressHandler handler)
    {
        this.statusChanged += handler;
    }
    public void RemoveChangedHandler(ProgressHandler handler)
    {
        this.statusChanged -= handler;
    }
    #endregion

    #region -- IDisposable Pattern --
    public void Dispose()
    {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }
    #endregion

    public override string ToString()
    {
        return GetName();
    }

    #region -- Protected Event Methods --
    protected void Report(string msg, int actual, int goal)
    {
        this.OnStatusChanged(new ProgressEventArgs(msg, actual, goal));
    }
    #endregion

    #region -- Protected Virtual Methods --
    protected virtual void OnStatusChanged(ProgressEventArgs e)
    {
        // The delegate is null while no handler is subscribed, so the check avoids invoking
        // nothing.
        if (this.statusChanged != null)
            this.statusChanged(this, e);
    }
    protected virtual void Dispose(bool disposing)
    {
    }
    #endregion
}
