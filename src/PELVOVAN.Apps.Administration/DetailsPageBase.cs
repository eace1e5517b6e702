using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PELVOVAN.Apps.Administration.UIControls;
using PELVOVAN.CentralRepository;

/// <summary>
/// Base of the pages of the main window: a toolbar, the overview grid (SOGrid) on the left and the
/// details view of the selected item on the right. A page fills the overview from
/// GetOverviewItems and shows the selected item through GetWrapperObject and SetSelectedItem.
/// </summary>
public abstract class DetailsPageBase : UserControl
{
    private static User loggedInUser;

    private readonly AppContext context;
    private readonly Window parentWindow;
    private readonly DockPanel layout = new DockPanel();
    private readonly ToolBar toolbar = new ToolBar();
    private readonly List<Button> editModeItems = new List<Button>();
    private readonly Dictionary<string, Button> toolbarItems = new Dictionary<string, Button>();
    private EditState editState = EditState.IDLE;

    protected DetailsPageBase(AppContext context, Window parentWindow)
    {
        this.context = context;
        this.parentWindow = parentWindow;
    }

    /// <summary>
    /// The user logged on in LogonDialog; the pages check its roles.
    /// </summary>
    protected static User LoggedInUser
    {
        get { return loggedInUser; }
        set { loggedInUser = value; }
    }

    internal static void SetLoggedInUser(User user)
    {
        LoggedInUser = user;
    }

    protected OverviewControl SOGrid { get; private set; }

    protected UserControl DetailsviewControl { get; private set; }

    protected Window ParentWindow
    {
        get { return parentWindow; }
    }

    /// <summary>
    /// Starts a new item on the pages that create items (UserManagementPage, ReportingGroupPage).
    /// </summary>
    public virtual void NewElement()
    {
    }

    internal abstract bool UsageAllowed();

    protected abstract IList GetOverviewItems();

    protected abstract string GetIdentificationValue(object item);

    protected abstract ItemWrapper GetWrapperObject(object item);

    protected abstract bool FindSame(IList list, object item);

    protected abstract void SetSelectedItem(ItemWrapper item, bool isNew);

    /// <summary>
    /// Builds the empty page: the toolbar on top and the overview grid below it.
    /// </summary>
    protected virtual void Initialize()
    {
        SOGrid = new OverviewControl();
        DockPanel.SetDock(toolbar, Dock.Top);
        layout.Children.Add(toolbar);
        layout.Children.Add(SOGrid);
        Content = layout;
    }

    /// <summary>
    /// Edit mode: the details view takes the input, the overview is locked.
    /// </summary>
    protected virtual void EditModeStarted()
    {
        SetDetailsviewEnabled(true);
        SOGrid.IsEnabled = false;
        UpdateToolbar();
    }

    /// <summary>
    /// Leaves edit mode: the confirm/dismiss items go, the details view is read-only again.
    /// </summary>
    protected virtual void EditModeFinished()
    {
        foreach (Button item in editModeItems)
        {
            toolbar.Items.Remove(item);
            InputBindings.Remove(item.Tag as KeyBinding);
        }
        editModeItems.Clear();
        SetDetailsviewEnabled(false);
        SOGrid.IsEnabled = true;
        UpdateToolbar();
    }

    protected void SetDetailsviewControl(UserControl control)
    {
        DetailsviewControl = control;
        control.IsEnabled = false;
    }

    /// <summary>
    /// Places overview and details side by side with a splitter between them.
    /// </summary>
    protected void SetGridSplitter(OverviewControl overview, UserControl details)
    {
        Grid grid = new Grid();
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        layout.Children.Remove(overview);
        GridSplitter splitter = new GridSplitter { Width = 5, HorizontalAlignment = HorizontalAlignment.Stretch };
        Grid.SetColumn(overview, 0);
        Grid.SetColumn(splitter, 1);
        Grid.SetColumn(details, 2);
        grid.Children.Add(overview);
        grid.Children.Add(splitter);
        grid.Children.Add(details);
        layout.Children.Add(grid);
    }

    protected KeyBinding CreateKeyBinding(ICommand command, ModifierKeys modifiers, Key key)
    {
        return new KeyBinding(command, key, modifiers);
    }

    /// <summary>
    /// A toolbar button; the name keys it for CreateMenuItem only (page keys are no WPF names).
    /// </summary>
    protected Button CreateToolbarItem(string text, string name, object dataContext)
    {
        Button button = new Button { Content = text, DataContext = dataContext };
        toolbarItems[name] = button;
        return button;
    }

    /// <summary>
    /// The button runs the key binding's command, and the key runs it on this page.
    /// </summary>
    protected void SetKeyBinding(Button button, KeyBinding keyBinding)
    {
        button.Command = keyBinding.Command;
        button.Tag = keyBinding;
        InputBindings.Add(keyBinding);
    }

    /// <summary>
    /// Puts a button on the toolbar for good, with its text and key as the tooltip.
    /// </summary>
    protected void SetDescriptionText(Button button)
    {
        KeyBinding keyBinding = button.Tag as KeyBinding;
        button.ToolTip = keyBinding == null
            ? button.Content
            : string.Format("{0} ({1})", button.Content, new KeyGesture(keyBinding.Key, keyBinding.Modifiers).GetDisplayStringForCulture(null));
        toolbar.Items.Add(button);
    }

    /// <summary>
    /// Puts a control other than a button (e.g. a selection box) on the toolbar for good.
    /// </summary>
    protected void AddToolbarControl(Control control)
    {
        toolbar.Items.Add(control);
    }

    /// <summary>
    /// Puts a button on the toolbar until edit mode ends.
    /// </summary>
    protected void AddToolbarItem(Button button)
    {
        editModeItems.Add(button);
        toolbar.Items.Add(button);
    }

    /// <summary>
    /// A context menu item that runs the command of the toolbar button of the same name.
    /// </summary>
    protected MenuItem CreateMenuItem(string text, string name, object dataContext)
    {
        MenuItem item = new MenuItem { Header = text, DataContext = dataContext };
        Button button;
        if (toolbarItems.TryGetValue(name, out button))
        {
            item.Command = button.Command;
        }
        return item;
    }

    /// <summary>
    /// Fills the overview from GetOverviewItems.
    /// </summary>
    protected void BuildSOGrid()
    {
        SOGrid.BindData(GetOverviewItems());
    }

    /// <summary>
    /// Shows the selected overview item, if any, in the read-only details view.
    /// </summary>
    protected void UpdateDetailviewControl()
    {
        object selected = SOGrid.GetSelectedItem();
        if (selected != null)
        {
            SetSelectedItem(GetWrapperObject(selected), false);
        }
        SetDetailsviewEnabled(false);
        UpdateToolbar();
    }

    protected void SetEditMode(EditState state)
    {
        editState = state;
    }

    /// <summary>
    /// The overview takes input only while no item is being created or modified.
    /// </summary>
    protected void UpdateOverviewState()
    {
        SOGrid.IsEnabled = editState == EditState.IDLE || editState == EditState.DELETE;
    }

    /// <summary>
    /// Rebuilds the overview and selects the item whose identification value is key; an empty key
    /// selects nothing.
    /// </summary>
    protected void SelectOverviewItemByKey(string key)
    {
        IList items = GetOverviewItems();
        SOGrid.BindData(items);
        object found = null;
        if (!string.IsNullOrEmpty(key) && items != null)
        {
            foreach (object item in items)
            {
                if (GetIdentificationValue(item) == key)
                {
                    found = item;
                    break;
                }
            }
        }
        SOGrid.SetSelectedItem(found);
        if (found != null)
        {
            SetSelectedItem(GetWrapperObject(found), false);
        }
        SetDetailsviewEnabled(false);
        UpdateToolbar();
    }

    protected void SetDetailsviewEnabled(bool enabled)
    {
        if (DetailsviewControl != null)
        {
            DetailsviewControl.IsEnabled = enabled;
        }
    }

    protected void UpdateToolbar()
    {
        CommandManager.InvalidateRequerySuggested();
    }

    /// <summary>
    /// Delete and modify need a selected item and no edit in progress.
    /// </summary>
    protected bool CanExecuteDetailsCommand(object parameter)
    {
        return SOGrid != null && SOGrid.GetSelectedItem() != null && SOGrid.IsEnabled;
    }

    /// <summary>
    /// Locks the overview while a new item is entered.
    /// </summary>
    protected void LockOverview() { SOGrid.IsEnabled = false; }
}
