using System.Windows;
using System.Windows.Controls;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// The window App opens after the logon: the pages as tabs, the dialogs in its menu.
    /// </summary>
    public sealed class MainWindow : Window
    {
        public MainWindow()
        {
            Title = StringResourceHelper.GetString("strCaption_PELVOVANForAD");
            Width = 1024;
            Height = 700;

            global::AppContext context = new global::AppContext();
            TabControl pages = new TabControl();
            pages.Items.Add(new TabItem { Header = StringResourceHelper.GetString("DLGUS_HeaderTitle"), Content = new UserManagementPage(context, this) });
            pages.Items.Add(new TabItem { Header = StringResourceHelper.GetString("DLGRG_HeaderTitle"), Content = new ReportingGroupPage(context, this) });
            pages.Items.Add(new TabItem { Header = StringResourceHelper.GetString("DLGUW_HeaderTitle"), Content = new UnknownWordPage(context, this) });
            pages.Items.Add(new TabItem { Header = StringResourceHelper.GetString("DLGND_HeaderTitle"), Content = new NodePage(context, this) });
            pages.Items.Add(new TabItem { Header = StringResourceHelper.GetString("DLGAS_HeaderTitle"), Content = new AdaStorePage(context, this) });
            pages.Items.Add(new TabItem { Header = StringResourceHelper.GetString("DLGWF_HeaderTitle"), Content = new WorkflowPage(context, this) });

            Menu menu = new Menu();
            MenuItem tools = new MenuItem { Header = StringResourceHelper.GetString("strMenu_Tools") };
            tools.Items.Add(CreateDialogItem(StringResourceHelper.GetString("strMenu_ExportStatistics"), () => new ExportStatisticsDlg()));
            tools.Items.Add(CreateDialogItem(StringResourceHelper.GetString("strMenu_SubmitTrainingData"), () => new SubmitTrainingDataDlg()));
            menu.Items.Add(tools);
            MenuItem help = new MenuItem { Header = StringResourceHelper.GetString("strMenu_Help") };
            help.Items.Add(CreateDialogItem(StringResourceHelper.GetString("strMenu_About"), () => new AboutDlg()));
            menu.Items.Add(help);

            DockPanel layout = new DockPanel();
            DockPanel.SetDock(menu, Dock.Top);
            layout.Children.Add(menu);
            layout.Children.Add(pages);
            Content = layout;
        }

        private MenuItem CreateDialogItem(string header, System.Func<Window> createDialog)
        {
            MenuItem item = new MenuItem { Header = header };
            item.Click += delegate
            {
                Window dialog = createDialog();
                dialog.Owner = this;
                dialog.ShowDialog();
            };
            return item;
        }
    }
}
