/*
 * Wraps one deferred recognition workflow for the administration screens and offers static lookups
 * over all of them. LoadWorkflowInfos copies every item from the deferred recognition query into a
 * new list. FindWorkflowById reloads that list on each call and matches on the DocumentId text.
 * DeleteWorkflow removes the wrapped workflow by its DocumentId, and all failures go to
 * ApplicationLogger.ShowErrorDialog as fatal errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using PELVOVAN;
using PELVOVAN.CentralRepository;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Workflow;
using System.Windows;

public sealed class WorkflowInfoViewModel : ItemWrapper
{
    /// <summary>
    /// Null after the parameterless constructor; DeleteWorkflow then throws at DocumentId, and the
    /// general catch shows the fatal dialog.
    /// </summary>
    private WorkflowInfo workflow;

    #region Constructor
    public WorkflowInfoViewModel()
    {
        this.SetWorkflowInfo(null);
    }
    public WorkflowInfoViewModel(WorkflowInfo Workflow)
    {
        this.SetWorkflowInfo(Workflow);
    }
    #endregion
    #region Methods
    #region Public Accessors
    /// <summary>
    /// Workflow
    /// </summary>
    public WorkflowInfo GetWorkflowInfo()
    {
        return workflow;
    }

    public void SetWorkflowInfo(WorkflowInfo workflowInfo)
    {
        workflow = workflowInfo;
    }
    #endregion
    #region Static Methods
    /// <summary>
    /// Reloads every workflow on each call. Returns null when the load fails, and returns null
    /// when no DocumentId matches.
    /// </summary>
    public static WorkflowInfo FindWorkflowById(string documentIdString)
    {
        List<WorkflowInfo> workflowInfos = LoadWorkflowInfos();
        if (workflowInfos == null)
        {
            return null;
        }
        return workflowInfos.Find(delegate(WorkflowInfo wi)
                                                                {
                                                                    // Exact string match on DocumentId.ToString(); if
                                                                    // several workflows share the text, Find returns the
                                                                    // first.
                                                                    return wi.DocumentId.ToString() == documentIdString;
                                                                });
    }

    /// <summary>
    /// Retrieves all deferred recognition workflows
    /// returns null if they could not be retrieved.
    /// </summary>
    /// <returns></returns>
    public static List<WorkflowInfo> LoadWorkflowInfos()
    {
        try
        {
            List<WorkflowInfo> list = new List<WorkflowInfo>();
            // Copied into a List so callers such as FindWorkflowById can use Find on it.
            foreach (WorkflowInfo wi in WorkflowFactory.DeferredRecognition.QueryItems(String.Empty, null))
            {
                list.Add(wi);
            }
            return list;
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        // Null rather than an empty list marks a failed load, so callers can tell it apart from
        // having no workflows.
        return null;
    }
    #endregion
    #region Instance Methods
    #region Public
    /// <summary>
    /// Removes the Workflow from the repository (destructive)...
    /// </summary>
    public void DeleteWorkflow()
    {
        try
        {
            ApplicationLogger.LogMessage("Delete Deferred Recognition", null);
            // The wrapped WorkflowInfo is kept after deletion and still holds the removed
            // workflow's data.
            WorkflowFactory.DeferredRecognition.Delete(this.GetWorkflowInfo().DocumentId);
        }
        catch (PELVOVANInternalErrorException pelvoVanInternalErrorException)
        {
            // Both catch branches use the same title and are fatal.
            string tempString = StringResourceHelper.GetString("Apps.Administration.Error.Title.DeleteDeferredRecognition");
            ApplicationLogger.ShowErrorDialog(pelvoVanInternalErrorException, tempString, MessageBoxImage.Error, true);
        }
        catch (Exception exception)
        {
            string tempString = StringResourceHelper.GetString("Apps.Administration.Error.Title.DeleteDeferredRecognition");
            ApplicationLogger.ShowErrorDialog(exception, tempString, MessageBoxImage.Error, true);
        }

    }
    #endregion
    #endregion
    #endregion
}
