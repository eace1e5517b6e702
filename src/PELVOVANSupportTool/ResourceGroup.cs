using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// The results of a <see cref="SourceGroup"/>, under the names the sources were added with. SetPath
/// writes each result into the given folder under its name.
/// </summary>
internal sealed class ResourceGroup : ObservableSource
{
    private IDictionary<string, ObservableSource> items;

    public ResourceGroup(IDictionary<string, ObservableSource> items)
    {
        this.items = items;
    }

    public IDictionary<string, ObservableSource> GetItems()
    {
        return this.items;
    }

    public override string GetName()
    {
        return GetType().Name;
    }

    public override string GetTitle()
    {
        return string.Format("{0} results", this.items.Count);
    }

    /// <summary>
    /// One block per result: its name and title, then its own description.
    /// </summary>
    public override string GetPath()
    {
        StringBuilder sb = new StringBuilder();
        foreach (KeyValuePair<string, ObservableSource> item in this.items)
        {
            sb.AppendLine(string.Format("[{0}] {1}", item.Key, item.Value.GetTitle()));
            sb.AppendLine(item.Value.GetPath());
        }
        return sb.ToString();
    }

    /// <summary>
    /// Writes every result into the folder. A result that cannot be written is reported as a
    /// warning and the others are still written.
    /// </summary>
    public override void SetPath(string folder)
    {
        Directory.CreateDirectory(folder);
        int step = 1;
        foreach (KeyValuePair<string, ObservableSource> item in this.items)
        {
            Report(string.Format(LocalizedStrings.LocalizedMessage29(), item.Key), step++, this.items.Count);
            item.Value.AddChangedHandler(new ProgressHandler(PropagateProgressChanging));
            try
            {
                item.Value.SetPath(Path.Combine(folder, item.Key));
            }
            catch (Exception ex)
            {
                Program.GetLogger().ReportWarning(Localization.Composite_FailedWarning + item.Key, ex);
            }
            finally
            {
                item.Value.RemoveChangedHandler(new ProgressHandler(PropagateProgressChanging));
            }
        }
    }

    private void PropagateProgressChanging(object sender, ProgressEventArgs args)
    {
        OnStatusChanged(args);
    }

    protected override void Dispose(bool disposing)
    {
        // The group owns the results and disposes them with itself.
        if (disposing)
        {
            foreach (ObservableSource item in this.items.Values)
                item.Dispose();
        }
        base.Dispose(disposing);
    }
}
