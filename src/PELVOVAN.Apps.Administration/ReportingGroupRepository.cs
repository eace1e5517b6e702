/*
 * Caches the reporting groups read from CentralRepositoryFactory.ReportingGroupAdministration in a
 * process-wide singleton and offers lookups by name and by id. AddGroup and RemoveGroup first
 * change the central repository, then mirror the change in the cached list if that list loaded.
 * Their failures are shown through ApplicationLogger error dialogs instead of being thrown.
 * ClearInstance, called from ResettableService.ResetAllState, drops the singleton, so the next
 * GetInstance builds a new one and reads the groups again.
 */
using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common.Utils;

public sealed partial class ReportingGroupRepository : ResettableService {
    /// <summary>
    /// Null until the first GetInstance call, and again after ClearInstance.
    /// </summary>
    private static ReportingGroupRepository instance;

    /// <summary>
    /// Null until loaded and after a failed load; otherwise it is the same list object that
    /// GetGroups hands out.
    /// </summary>
    private List<ReportingGroup> groups;

    private ReportingGroupRepository() {
    }

    /// <summary>
    /// Lazily created, unsynchronized singleton; groups load once successfully and stay cached until
    /// ClearInstance.
    /// </summary>
    public static ReportingGroupRepository GetInstance() {
        if (instance == null) {
            instance = new ReportingGroupRepository();
        }

        if (instance.groups == null) {
            // LoadGroups returns null after showing its error dialog, and GetGroups then hands
            // back that null; the next GetInstance call loads again.
            instance.groups = instance.LoadGroups();
        }

        return instance;
    }

    /// <summary>
    /// Returns the cached list itself, so changes made through it, like those from AddGroup and
    /// RemoveGroup, are seen by every holder.
    /// </summary>
    public List<ReportingGroup> GetGroups() {
        return groups;
    }

    public ReportingGroup FindByName(string name) {
        NameMatcher matcher = new NameMatcher();
        matcher.targetName = name;
        // List.Find returns the first group the matcher accepts, or null when none does.
        return groups.Find(new Predicate<ReportingGroup>(matcher.Matches));
    }

    public ReportingGroup FindById(System.Guid id) {
        IdMatcher matcher = new IdMatcher();
        matcher.targetId = id;
        return groups.Find(new Predicate<ReportingGroup>(matcher.Matches));
    }

    /// <summary>
    /// Names come in cache order. The returned list is new, so changing it leaves the cache alone.
    /// </summary>
    public List<string> GetGroupNames() {
        List<string> names = new List<string>();

        foreach (ReportingGroup group in groups) {
            names.Add(group.Name);
        }

        return names;
    }

    public bool AddGroup(ReportingGroup group) {
        try {
            ApplicationLogger.LogMessage(StringLookup.jk(1707406966), null);
            // GetInstance is used instead of this so that the current singleton's cache is
            // updated, loading it first when it is null.
            ReportingGroupRepository current = GetInstance();
            CentralRepositoryFactory.ReportingGroupAdministration.CreateReportingGroup(group);
            // The group is read back by name after creation, and that stored object, not the
            // argument, goes into the cache.
            ReportingGroup added = CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroup(group.Name);
            if (current.groups != null) {
                current.groups.Add(added);
            }
            return true;
        } catch (PELVOVANTopicPackageNotFoundException ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707407041));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Exclamation, false);
        } catch (PELVOVANInvalidPropertyValueException ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707407041));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Exclamation, false);
        } catch (PELVOVANInternalErrorException ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707407041));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        } catch (ArgumentException ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707407041));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        } catch (Exception ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707407041));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        }

        return false;
    }

    public void RemoveGroup(ReportingGroup group) {
        try {
            ApplicationLogger.LogMessage(StringLookup.jk(1707407076), null);
            // The group is removed centrally by name, then from the cache with List.Remove.
            // List.Remove uses Equals, so the match is by reference unless ReportingGroup
            // overrides Equals.
            CentralRepositoryFactory.ReportingGroupAdministration.RemoveReportingGroup(group.Name);
            ReportingGroupRepository current = GetInstance();
            if (current.groups != null) {
                current.groups.Remove(group);
            }
        } catch (PELVOVANReportingGroupNotFoundException ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707406640));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        } catch (Exception ex) {
            string message = StringResourceHelper.GetString(StringLookup.jk(1707406679));
            ApplicationLogger.ShowErrorDialog(ex, message, System.Windows.MessageBoxImage.Hand, true);
        }
    }

    /// <summary>
    /// Only the static reference is cleared; the old instance and its list stay usable by any code
    /// still holding them.
    /// </summary>
    internal static void ClearInstance() {
        ApplicationLogger.LogMessage(StringLookup.jk(1707406714), null);
        instance = null;
    }

    /// <summary>
    /// Any exception is shown in an error dialog and turned into null, which GetInstance stores, so
    /// the next GetInstance call tries again.
    /// </summary>
    private List<ReportingGroup> LoadGroups() {
        try {
            ApplicationLogger.LogMessage(StringLookup.jk(1707406766), null);
            return CentralRepositoryFactory.ReportingGroupAdministration.GetReportingGroups();
        } catch (Exception ex) {
            StringResourceHelper.GetString(StringLookup.jk(1707406842));
            ApplicationLogger.ShowErrorDialog(ex, StringLookup.jk(1707406337), System.Windows.MessageBoxImage.Hand, true);
            return null;
        }
    }

    private sealed partial class NameMatcher {
        /// <summary>
        /// Set by FindByName before the matcher's Matches predicate is passed to List.Find.
        /// </summary>
        public string targetName;
    }

    private sealed partial class IdMatcher {
        /// <summary>
        /// Set by FindById before the matcher's Matches predicate is passed to List.Find.
        /// </summary>
        public System.Guid targetId;
    }
}
