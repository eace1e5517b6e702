/*
 * Holds named child sources and loads them all into one ResourceGroup. Load locks the item
 * dictionary and loads each child in turn. While a child loads, its progress events are forwarded
 * as the group's own. A child's exception becomes an ErrorResult, and null results are dropped.
 * Disposing the group disposes each child.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading;

sealed class SourceGroup : DataSourceBase, IEnumerable<DataSourceBase>
{
    private IDictionary<string, DataSourceBase> items = new Dictionary<string, DataSourceBase>();

    public SourceGroup()
    {
    }

    #region Overrides of DataSourceBase

    public override string GetSourceName()
    {
        return GetType().Name;
    }

    public int GetCount()
    {
        return items.Count;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a duplicate name, so each name can be added only
    /// once.
    /// </summary>
    public void AddSource(string name, DataSourceBase item)
    {
        items.Add(name, item);
    }

    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "False positive. The SupportInformations are disposed in dispose method.")]
    public override ObservableSource Load()
    {
        Dictionary<string, ObservableSource> resultComposites;

        bool lockTaken = false;
        IDictionary<string, DataSourceBase> itemsSync = items;
        try
        {
            Monitor.Enter(itemsSync, ref lockTaken);

            resultComposites = new Dictionary<string, ObservableSource>();

            int currentCount = 1;
            int totalCount = items.Count;
            // Children load one after another in dictionary enumeration order. The outer progress
            // message carries the child's index, the total count and the child's name.
            foreach (KeyValuePair<string, DataSourceBase> informationItem in items)
            {

                ReportProgress(string.Format(LocalizedStrings.LocalizedMessage16(), currentCount, totalCount, informationItem.Value.GetSourceName()), currentCount, totalCount);
                currentCount++;
                DataSourceBase item = informationItem.Value;
                // Attached only for this child's Load. The removal below uses a new delegate for
                // the same method and instance, which compares equal to this one.
                item.AddProgressHandler(new ProgressHandler(PropagateProgressChanging));

                ObservableSource result = null;
                try
                {
                    result = item.Load();
                }
                catch (System.Exception ex)
                {
                    Program.GetLogger().ReportWarning(Localization.Composite_FailedWarning + item.GetSourceName(), ex);
                    // A failing child does not stop the others; its key maps to an ErrorResult
                    // instead.
                    result = new ErrorResult(item, ex);
                }

                item.RemoveProgressHandler(new ProgressHandler(PropagateProgressChanging));
                // A null result, such as from a DirectorySource whose folder is missing, leaves no
                // entry under that key.
                if (result != null)
                {
                    resultComposites.Add(informationItem.Key, result);
                }
            }
        }
        finally
        {
            if (lockTaken)
                Monitor.Exit(itemsSync);
        }

        return new ResourceGroup(resultComposites);
    }

    #endregion

    private void PropagateProgressChanging(object sender, ProgressEventArgs args)
    {
        RaiseProgress(args);
    }

    /// <summary>
    /// Child sources are disposed whatever the value of disposing.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        foreach (DataSourceBase item in items.Values)
            item.Dispose();
        base.Dispose(disposing);
    }

    #region IEnumerable<DataSourceBase> Members

    IEnumerator<DataSourceBase> IEnumerable<DataSourceBase>.GetEnumerator()
    {
        return items.Values.GetEnumerator();
    }

    #endregion

    #region IEnumerable Members

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
        return items.Values.GetEnumerator();
    }

    #endregion
}
