using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.Apps.Administration.UIControls;
using PELVOVAN.CentralRepository;
using PELVOVAN.Internal.Common.Utils;

/// <summary>
/// Details page for the backend nodes: lists the nodes that registered with the repository, changes
/// the activities of the selected one and removes it.
/// </summary>
public sealed class NodePage : DetailsPageBase
{
    private NodeWrapper currentNode = new NodeWrapper(null);

    public NodePage(AppContext context, Window parentWindow) : base(context, parentWindow)
    {
        Initialize();
    }

    public RelayCommand ModifyButtonCommand { get; private set; }
    public RelayCommand DeleteButtonCommand { get; private set; }
    public RelayCommand ConfirmModifyButtonCommand { get; private set; }
    public RelayCommand DismissButtonCommand { get; private set; }

    internal override bool UsageAllowed()
    {
        return LoggedInUser.IsSystemAdministrator;
    }

    protected override void Initialize()
    {
        base.Initialize();
        ModifyButtonCommand = new RelayCommand(ExecuteModify, CanExecuteDetailsCommand);
        DeleteButtonCommand = new RelayCommand(ExecuteDelete, CanExecuteDetailsCommand);
        ConfirmModifyButtonCommand = new RelayCommand(ExecuteConfirmModify, CanExecuteInEditMode);
        DismissButtonCommand = new RelayCommand(ExecuteDismiss, CanExecuteInEditMode);
        if (!UsageAllowed())
        {
            return;
        }
        SetDetailsviewControl(new NodeDetailsviewControl());
        SOGrid.SetSelectionChangedHandler(new SelectionChangedEventHandler(OnSelectionChanged));
        SOGrid.TopHeader.Fill(StringResourceHelper.GetString("DLGND_HeaderTitle"), "Header_640");
        SOGrid.OverviewDataGrid.SetLayoutProvider(new NodeGridLayoutProvider());
        SetGridSplitter(SOGrid, DetailsviewControl);

        Button modifyButton = CreateToolbarItem(StringResourceHelper.GetString("DLGUS_Modify_Button"), "TBModify", this);
        SetKeyBinding(modifyButton, CreateKeyBinding(ModifyButtonCommand, ModifierKeys.Control, Key.M));
        SetDescriptionText(modifyButton);
        Button deleteButton = CreateToolbarItem(StringResourceHelper.GetString("DLGUS_Delete_Button"), "TBDelete", this);
        SetKeyBinding(deleteButton, CreateKeyBinding(DeleteButtonCommand, ModifierKeys.Control, Key.Delete));
        SetDescriptionText(deleteButton);

        ContextMenu menu = new ContextMenu();
        menu.Items.Add(CreateMenuItem(StringResourceHelper.GetString("DLGUS_Modify_Button"), "TBModify", this));
        menu.Items.Add(CreateMenuItem(StringResourceHelper.GetString("DLGUS_Delete_Button"), "TBDelete", this));
        SOGrid.OverviewDataGrid.SetContextMenu(menu);

        BuildSOGrid();
        UpdateDetailviewControl();
    }

    protected override IList GetOverviewItems()
    {
        return CentralRepositoryFactory.NodeAdministration.GetNodes();
    }

    protected override string GetIdentificationValue(object item)
    {
        return ((Node)item).ComputerName;
    }

    /// <summary>
    /// The SDK keeps no topic assignment per node: every registered node serves the installed
    /// packages, so its activities can be changed.
    /// </summary>
    protected override ItemWrapper GetWrapperObject(object item)
    {
        NodeWrapper wrapper = new NodeWrapper(item as Node);
        wrapper.IsMachineAssignedToTopic = wrapper.Node != null;
        wrapper.PackageSupportsRepGroups = wrapper.Node != null;
        return wrapper;
    }

    protected override bool FindSame(IList list, object item)
    {
        if (item == null || list == null)
        {
            return false;
        }
        string name = ((Node)item).ComputerName;
        foreach (Node node in (List<Node>)list)
        {
            if (node.ComputerName == name)
            {
                return true;
            }
        }
        return false;
    }

    protected override void SetSelectedItem(ItemWrapper item, bool isNew)
    {
        currentNode = (NodeWrapper)item;
        ((NodeDetailsviewControl)DetailsviewControl).UpdateDetailsviewControl(currentNode);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems.Count > 0 && e.AddedItems[0] is Node)
        {
            SetSelectedItem(GetWrapperObject(SOGrid.GetSelectedItem()), false);
            UpdateToolbar();
        }
    }

    private void ExecuteModify(object parameter)
    {
        SetEditMode(EditState.MODIFY);
        UpdateOverviewState();
        Button confirmButton = CreateToolbarItem(StringResourceHelper.GetString("DLGFinish_Button"), "TBConfirm", this);
        SetKeyBinding(confirmButton, CreateKeyBinding(ConfirmModifyButtonCommand, ModifierKeys.Control, Key.F));
        AddToolbarItem(confirmButton);
        Button dismissButton = CreateToolbarItem(StringResourceHelper.GetString("DLGDismiss_Button"), "TBDismiss", this);
        SetKeyBinding(dismissButton, CreateKeyBinding(DismissButtonCommand, ModifierKeys.Control, Key.S));
        AddToolbarItem(dismissButton);
        EditModeStarted();
        ((NodeDetailsviewControl)DetailsviewControl).SetFocusElement();
    }

    /// <summary>
    /// Writes the activities entered for the node; with an invalid amount edit mode stays open.
    /// </summary>
    private void ExecuteConfirmModify(object parameter)
    {
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            if (!((NodeDetailsviewControl)DetailsviewControl).UpdateFromUI(ref currentNode))
            {
                return;
            }
            Node node = currentNode.Node;
            try
            {
                CentralRepositoryFactory.NodeAdministration.ModifyNode(node.ComputerName,
                    node.IsAssignedDeferredRecognitionActivity, node.NumberDeferredRecognitionActivities,
                    node.IsAssignedAcousticAdaptationActivity, node.NumberAcousticAdaptationActivities,
                    node.IsAssignedReportingGroupAdaptationActivity, node.NumberReportingGroupActivities,
                    node.IsAssignedFrontendRemote, node.NumberFrontendRemoteConnections);
            }
            catch (Exception ex)
            {
                ApplicationLogger.ShowErrorDialog(ex, StringResourceHelper.GetString("FactoryManagerUpdateHeader"), MessageBoxImage.Exclamation, false);
                return;
            }
            EditModeFinished();
            SetEditMode(EditState.IDLE);
            SelectOverviewItemByKey(node.ComputerName);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private void ExecuteDismiss(object parameter)
    {
        if (MessageBox.Show(StringResourceHelper.GetString("DLGDismiss_Question"), StringResourceHelper.GetString("DLG_ApplicationCaption"),
            MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
        {
            EditModeFinished();
            SetEditMode(EditState.IDLE);
            SelectOverviewItemByKey(currentNode.Node == null ? string.Empty : currentNode.Node.ComputerName);
        }
    }

    private void ExecuteDelete(object parameter)
    {
        Node node = SOGrid.GetSelectedItem() as Node;
        if (node == null)
        {
            return;
        }
        if (MessageBox.Show(string.Format(StringResourceHelper.GetString("DLGND_DeleteQuestion"), node.ComputerName),
            StringResourceHelper.GetString("DLGDelete_QuestionCaption"), MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
        {
            return;
        }
        try
        {
            Mouse.OverrideCursor = Cursors.Wait;
            CentralRepositoryFactory.NodeAdministration.RemoveNode(node.ComputerName);
            SelectOverviewItemByKey(string.Empty);
        }
        catch (Exception ex)
        {
            ApplicationLogger.ShowErrorDialog(ex, StringResourceHelper.GetString("Apps.Administration.Common.Error.Title"), MessageBoxImage.Hand, false);
        }
        finally
        {
            Mouse.OverrideCursor = null;
        }
    }

    private bool CanExecuteInEditMode(object parameter)
    {
        return DetailsviewControl.IsEnabled;
    }
}
