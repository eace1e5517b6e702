/*
 * Wraps the unknown-word administration service for the administration screens. Each static method
 * logs a line, calls the service and turns any exception into a fatal error dialog through
 * ApplicationLogger.ShowErrorDialog. The group queries first look up the data-management
 * ReportingGroup by the repository group's Name, then ask for its unknown words. On failure a
 * method returns whatever its local held before the error: a collection, null or false, or nothing
 * for the update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PELVOVAN;
using PELVOVAN.Apps.Administration;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.DataManagement;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Windows;
using System.Collections.ObjectModel;

/// <summary>
/// All members are static, so no instance state from ItemWrapper is used here.
/// </summary>
internal sealed class UnknownWordManager : ItemWrapper
{
    /// <summary>
    /// Read again on each access rather than cached, so every call goes to whatever
    /// ManagementDataAccess returns at that moment.
    /// </summary>
    static IUnknownWordAdministration UnknownWordAdministration
    {
        get { return ManagementDataAccess.UnknownWordAdministration; }
    }
    
    #region AdministrationHelper Methods

    /// <summary>
    /// Returns only words still undecided (status Detected, as the repository stores a newly
    /// detected word) and whose Count is at least the
    /// NewWordsDisplayMinCount setting. For example, with a minimum of 3, a word seen twice is left
    /// out. On failure the list comes back empty or partly filled, never null.
    /// </summary>
    public static ObservableCollection<UnknownWordWithNotify> GetUnknownWordsForGroup(PELVOVAN.CentralRepository.ReportingGroup reportingGroup)
    {
        // Declared outside the try so the success path and the catch path return the same
        // collection.
        ObservableCollection<UnknownWordWithNotify> unknownWordsWithNotify = new ObservableCollection<UnknownWordWithNotify>();

        try
        {
            ApplicationLogger.LogMessage("Received UnkownWords from ReportingGroup", null);
            // The two ReportingGroup types are matched by Name alone.
            PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup pelvovanReportingGroup =
                ManagementDataAccess.ReportingGroupAdministration.GetReportingGroup(reportingGroup.Name);
            // The status filter is applied by the service; the count threshold is applied below,
            // word by word.
            foreach (var unknownWord in UnknownWordAdministration.GetUnknownWords(pelvovanReportingGroup, UnknownWordStatus.Detected, false))
            {
                // Inclusive comparison: a word whose Count equals the minimum is kept.
                if(unknownWord.Count >= PELVOVAN.Apps.Administration.Properties.Settings.Default.NewWordsDisplayMinCount)
                    unknownWordsWithNotify.Add(new UnknownWordWithNotify(unknownWord));
            }
            return unknownWordsWithNotify;
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            // fatal is true, so the main window is closed after the dialog, yet control still
            // returns here and the collection is returned.
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }

        return unknownWordsWithNotify;
    }

    /// <summary>
    /// Unlike GetUnknownWordsForGroup, this applies no status filter or count threshold of its own
    /// and returns the service list as a non-generic IList.
    /// </summary>
    public static System.Collections.IList GetUnknownWordList(PELVOVAN.CentralRepository.ReportingGroup reportingGroup)
    {
        // Stays null when the lookup throws, so callers must handle a null IList.
        List<PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord> unknownWords = null;
        try
        {
            ApplicationLogger.LogMessage("Received UnkownWords from ReportingGroup", null);
            PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup pelvovanReportingGroup =
                ManagementDataAccess.ReportingGroupAdministration.GetReportingGroup(reportingGroup.Name);
            unknownWords = UnknownWordAdministration.GetUnknownWords(pelvovanReportingGroup, false);
            return unknownWords;
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }

        return unknownWords;
    }

    /// <summary>
    /// Returns the service's occurrence collection directly; the null local is returned only after
    /// an error.
    /// </summary>
    public static System.Collections.IList GetUnknownWordOccurrences2(UnknownWord unknownWord)
    {
        UnknownWordOccurrenceCollection unknownWordOccurrences = null;
        try
        {
            ApplicationLogger.LogMessage("Received UnkownWordOccurrences", null);
            return UnknownWordAdministration.GetUnknownWordOccurrences(unknownWord);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return unknownWordOccurrences;
    }
    
    /// <summary>
    /// Errors surface only through the dialog; the caller gets no result to tell success from
    /// failure.
    /// </summary>
    public static void UpdateUnknownWord2(UnknownWord unknownWord)
    {
        try
        {
            // Logged before the call, so the entry appears even when the update throws.
            ApplicationLogger.LogMessage("Updated UnkownWord", null);
            UnknownWordAdministration.UpdateUnknownWord(unknownWord);
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
    }

    /// <summary>
    /// Returns true only when MarkToAdd did not throw; any exception gives false after the fatal
    /// dialog.
    /// </summary>
    public static bool MarkWordToAdd(UnknownWord unknownWord)
    {
        try
        {
            ApplicationLogger.LogMessage("Marked UnkownWord to add", null);
            UnknownWordAdministration.MarkToAdd(unknownWord);
            return true;
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    /// <summary>
    /// Returns true only when MarkToIgnore did not throw.
    /// </summary>
    public static bool MarkWordToRemove(UnknownWord unknownWord)
    {
        try
        {
            ApplicationLogger.LogMessage("Marked UnkownWord to remove", null);
            UnknownWordAdministration.MarkToIgnore(unknownWord);
            return true;
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return false;
    }

    #endregion
}
