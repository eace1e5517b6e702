namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for RolesControl.xaml
    /// </summary>
    public partial class RolesControl : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the RolesControl class.
        /// </summary>
        public RolesControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Method to subscribe or unsubscribe to the author roles check event.
        /// </summary>
        /// <param name="handler">the event handler</param>
        /// <param name="subscribe">flag to indicate whether to subscribe or unsubscribe</param>
        public void SubscribeRoleAuthorChecked(RoutedEventHandler handler, bool subscribe)
        {
            if (subscribe)
            {
                // The same handler added twice runs twice per event, so each subscribe call needs
                // a matching unsubscribe.
                this.Author.Checked += handler;
            }
            else
            {
                // Removing a handler that was never added does nothing.
                this.Author.Checked -= handler;
            }
        }

        /// <summary>
        /// Method to subscribe or unsubscribe to the author roles uncheck event.
        /// </summary>
        /// <param name="handler">the event handler</param>
        /// <param name="subscribe">flag to indicate whether to subscribe or unsubscribe</param>
        public void SubscribeRoleAuthorUnChecked(RoutedEventHandler handler, bool subscribe)
        {
            if (subscribe)
            {
                // Unchecked is separate from Checked; callers tracking both states subscribe to
                // each.
                this.Author.Unchecked += handler;
            }
            else
            {
                this.Author.Unchecked -= handler;
            }
        }

        /// <summary>
        /// Method to subscribe or unsubscribe to the reporting group administrator checked event.
        /// </summary>
        /// <param name="handler">the event handler</param>
        /// <param name="subscribe">flag to indicate whether to subscribe or unsubscribe</param>
        public void SubscribeRoleReportingGroupAdministratorChecked(RoutedEventHandler handler, bool subscribe)
        {
            if (subscribe)
            {
                // Only the Author and Reporting Group Administrator boxes expose events; Editor
                // and System Administrator have no subscribe methods here.
                this.ReportingGroupAdministrator.Checked += handler;
            }
            else
            {
                this.ReportingGroupAdministrator.Checked -= handler;
            }
        }

        /// <summary>
        /// Method to subscribe or unsubscribe to the reporting group administratorr unchecked event.
        /// </summary>
        /// <param name="handler">the event handler</param>
        /// <param name="subscribe">flag to indicate whether to subscribe or unsubscribe</param>
        public void SubscribeRoleReportingGroupAdministratorUnChecked(RoutedEventHandler handler, bool subscribe)
        {
            if (subscribe)
            {
                // Unchecked is separate from Checked; callers tracking both states subscribe to
                // each.
                this.ReportingGroupAdministrator.Unchecked += handler;
            }
            else
            {
                this.ReportingGroupAdministrator.Unchecked -= handler;
            }
        }
    }
}
