using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.Apps.Administration.UIControls;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Workflow;

/// <summary>
/// Page of the deferred recognition workflows: lists them and deletes the selected one.
/// </summary>
public sealed class WorkflowPage : DetailsPageBase
{
    private WorkflowInfoViewModel currentWorkflow = new WorkflowInfoViewModel();

    public WorkflowPage(AppContext context, Window parentWindow) : base(context, parentWindow)
    {
        Initialize();
    }

    public RelayCommand DeleteButtonCommand { get; private set; }

    internal override bool UsageAllowed()
    {
        return LoggedInUser.IsSystemAdministrator;
    }

    protected override void Initialize()
    {
        base.Initialize();
        DeleteButtonCommand = new RelayCommand(ExecuteDelete, CanExecuteDetailsCommand);
        if (!UsageAllowed())
        {
            return;
        }
        SOGrid.SetSelectionChangedHandler(new SelectionChangedEventHandler(OnSelectionChanged));
        SOGrid.TopHeader.Fill(StringResourceHelper.GetString("DLGWF_HeaderTitle"), "Header_640");
        SOGrid.OverviewDataGrid.SetLayoutProvider(new WorkflowInfoGridLayoutProvider());

        Button deleteButton = CreateToolbarItem(StringResourceHelper.GetString("DLGUS_Delete_Button"), "TBDelete", this);
        SetKeyBinding(deleteButton, CreateKeyBinding(DeleteButtonCommand, ModifierKeys.Control, Key.Delete));
        SetDescriptionText(deleteButton);
        ContextMenu menu = new ContextMenu();
        menu.Items.Add(CreateMenuItem(StringResourceHelper.GetString("DLGUS_Delete_Button"), "TBDelete", this));
        SOGrid.OverviewDataGrid.SetContextMenu(menu);

        BuildSOGrid();
    }

    protected override IList GetOverviewItems()
    {
        return WorkflowInfoViewModel.LoadWorkflowInfos();
    }

    protected override string GetIdentificationValue(object item)
    {
        return ((WorkflowInfo)item).DocumentId.ToString();
    }

    protected override ItemWrapper GetWrapperObject(object item)
    {
        return new WorkflowInfoViewModel(item as WorkflowInfo);
    }

    protected override bool FindSame(IList list, object item)
    {
        if (item == null || list == null)
        {
            return false;
        }
        Guid id = ((WorkflowInfo)item).DocumentId;
        foreach (WorkflowInfo workflow in (List<WorkflowInfo>)list)
        {
            if (workflow.DocumentId == id)
            {
                return true;
            }
        }
        return false;
    }

    protected override void SetSelectedItem(ItemWrapper item, bool isNew)
    {
        currentWorkflow = (WorkflowInfoViewModel)item;
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is WorkflowInfo)
        {
            SetSelectedItem(GetWrapperObject(SOGrid.GetSelectedItem()), false);
            UpdateToolbar();
        }
    }

    private void ExecuteDelete(object parameter)
    {
        WorkflowInfo workflow = currentWorkflow.GetWorkflowInfo();
        if (workflow == null)
        {
            return;
        }
        if (MessageBox.Show(string.Format(StringResourceHelper.GetString("DLGWF_DeleteQuestion"), workflow.DocumentId),
            StringResourceHelper.GetString("DLGDelete_QuestionCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            currentWorkflow.DeleteWorkflow();
            SelectOverviewItemByKey(string.Empty);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }
}
