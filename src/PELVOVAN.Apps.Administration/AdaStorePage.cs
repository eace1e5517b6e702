using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using PELVOVAN.Apps.Administration;
using PELVOVAN.Apps.Administration.UIControls;
using PELVOVAN.Internal.Common.Utils;

/// <summary>
/// Page of the adaptation store: lists the adaptation jobs of the central repository and shows the
/// selected one, read-only, in AdaStoreDetailsviewControl.
/// </summary>
public sealed class AdaStorePage : DetailsPageBase
{
    public AdaStorePage(AppContext context, Window parentWindow) : base(context, parentWindow)
    {
        Initialize();
    }

    internal override bool UsageAllowed()
    {
        return LoggedInUser.IsSystemAdministrator;
    }

    protected override void Initialize()
    {
        base.Initialize();
        if (!UsageAllowed())
        {
            return;
        }
        SetDetailsviewControl(new AdaStoreDetailsviewControl());
        SOGrid.SetSelectionChangedHandler(new SelectionChangedEventHandler(OnSelectionChanged));
        SOGrid.TopHeader.Fill(StringResourceHelper.GetString("DLGAS_HeaderTitle"), "Header_640");
        SOGrid.OverviewDataGrid.SetLayoutProvider(new AdaStoreGridLayoutProvider());
        SetGridSplitter(SOGrid, DetailsviewControl);
        BuildSOGrid();
        UpdateDetailviewControl();
    }

    /// <summary>
    /// Null, after the error is shown, when the store could not be read.
    /// </summary>
    protected override IList GetOverviewItems()
    {
        try
        {
            return AdaptationManager.GetAdaptationStoreObjects();
        }
        catch (Exception exception)
        {
            string title = StringResourceHelper.GetString("Common.Message.Exception.Title");
            ApplicationLogger.ShowErrorDialog(exception, title, MessageBoxImage.Error, true);
        }
        return null;
    }

    protected override string GetIdentificationValue(object item)
    {
        return ((AdaptationManager.AdaptationStoreObject)item).Id.ToString();
    }

    protected override ItemWrapper GetWrapperObject(object item)
    {
        return item as AdaptationManager.AdaptationStoreObject;
    }

    protected override bool FindSame(IList list, object item)
    {
        if (item == null || list == null)
        {
            return false;
        }
        long id = ((AdaptationManager.AdaptationStoreObject)item).Id;
        foreach (AdaptationManager.AdaptationStoreObject entry in (List<AdaptationManager.AdaptationStoreObject>)list)
        {
            if (entry.Id == id)
            {
                return true;
            }
        }
        return false;
    }

    protected override void SetSelectedItem(ItemWrapper item, bool isNew)
    {
        ((AdaStoreDetailsviewControl)DetailsviewControl).UpdateDetailsviewControl(item as AdaptationManager.AdaptationStoreObject);
    }

    private void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SetSelectedItem(GetWrapperObject(SOGrid.GetSelectedItem()), false);
    }
}
