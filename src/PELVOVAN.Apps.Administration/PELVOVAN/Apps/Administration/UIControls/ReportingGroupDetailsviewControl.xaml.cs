/*
 * Shows a reporting group's data, builds a new reporting group from the entered name, description
 * and topic package, and relays topic package selection changes to subscribers.
 * UpdateDetailsviewControl fills the fields from a wrapper and looks up the package's language and
 * name by id. CheckIfValidInput and GetReportingGroupFromUI both resolve the package from the
 * combo's display text. Handlers added through TopicPackageChanged(EventHandler) are raised from
 * the selection-changed overload of the same name.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Controls;
using PELVOVAN.Internal.Common.Utils;
using System.Windows;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public partial class ReportingGroupDetailsviewControl : UserControl
    {
        public ReportingGroupDetailsviewControl()
        {
            this.InitializeComponent();
            this.TopicPackage.Subscribe(TopicPackageChanged);
        }

        public void SetItemName(string nameOfDetailsItem)
        {
            this.TopHeader.DisplayName = nameOfDetailsItem;
        }

        public void UpdateDetailsviewControl(ReportingGroupWrapper reportingGroupWrapper)
        {
            CentralRepository.TopicPackage topicPackage = new CentralRepository.TopicPackage();
            
            // The wrapper must not be null; a null ReportingGroup selects the clearing branch.
            PELVOVAN.CentralRepository.ReportingGroup reportingGroup = reportingGroupWrapper.ReportingGroup;
     

            if (reportingGroup != null)
            {
                this.SetItemName(reportingGroup.Name);

                this.RepGroupName.Set(reportingGroup.Name, string.Empty);
                this.Description.Set(reportingGroup.Description, string.Empty);
                // Creation time is shown in local time as a short date, a space, then a long time.
                this.InstallDate.Set(reportingGroup.CreationTime.ToLocalTime().ToShortDateString() + @" " + reportingGroup.CreationTime.ToLocalTime().ToLongTimeString(), string.Empty);
                this.InstallDate.Visibility = Visibility.Visible;

                topicPackage = TopicPackageRepository.GetTopicPackage(reportingGroup.TopicPackageId);

                // An id that resolves to no package leaves the language field empty.
                if(topicPackage != null)          
                    this.RepGroupLanguage.Set(topicPackage.Language.ToString(), string.Empty);                
                else
                    this.RepGroupLanguage.Set(string.Empty, string.Empty);    
           
                this.TopicPackage.Set(TopicPackageRepository.GetTopicPackageName(reportingGroup.TopicPackageId), TopicPackageRepository.TopicPackageSelectNone);

                IList<PELVOVAN.CentralRepository.User> usersInReportingGroup = reportingGroupWrapper.GetUsersInReportingGroup();

                this.AssignedUsers.Set(usersInReportingGroup);

                Visibility vbl = Visibility.Visible;

                // The user list is collapsed only when it exists and is empty; a null list leaves
                // it visible.
                if (usersInReportingGroup != null && usersInReportingGroup.Count == 0)
                    vbl = Visibility.Collapsed;

                this.AssignedUsers.Visibility = vbl;               
            }
           else
           {
                this.SetItemName(string.Empty);

                this.RepGroupName.Set(string.Empty, string.Empty);
                this.Description.Set(string.Empty, string.Empty);
                this.RepGroupLanguage.Set(string.Empty, string.Empty);
                this.InstallDate.Set(string.Empty, string.Empty);
                // Clearing hides these rows with Hidden, which keeps their space, whereas an empty
                // user list above uses Collapsed.
                this.InstallDate.Visibility = Visibility.Hidden;
           
                this.AssignedUsers.DataElement.ItemsSource = null;
                this.AssignedUsers.Visibility = Visibility.Hidden;

                this.TopicPackage.Set(string.Empty, TopicPackageRepository.TopicPackageSelectNone);
           }
        }

        event EventHandler topicPackageChanged;
        
        public void TopicPackageChanged (EventHandler handler)
        {
            topicPackageChanged += handler;
        }

        public void SetFocusElement()
        {
            this.RepGroupName.Value.Focus();
        }

        public bool CheckIfValidInput()
        {
            // Input is valid only when the combo text names a known package and no reporting group
            // with the entered name exists yet, so an existing name fails even with a valid
            // package.
            CentralRepository.TopicPackage topicPackage = TopicPackageRepository.GetTopicPackageFromDisplayName(this.TopicPackage.ValueCombo.Text);
            CentralRepository.ReportingGroup reportingGroup = ReportingGroupRepository.GetInstance().FindByName(this.RepGroupName.Value.Text);

            return topicPackage != null && reportingGroup == null;            
        }

        /// <summary>
        /// Returns null when the package cannot be resolved or construction throws, the latter
        /// after an error dialog. It does not check for duplicate names; CheckIfValidInput covers
        /// that.
        /// </summary>
        public PELVOVAN.CentralRepository.ReportingGroup GetReportingGroupFromUI()
        {
            try
            {
                CentralRepository.TopicPackage topicPackage = TopicPackageRepository.GetTopicPackageFromDisplayName(this.TopicPackage.ValueCombo.Text);

                if (topicPackage == null)
                    return null;

                CentralRepository.ReportingGroup reportingGroup = new PELVOVAN.CentralRepository.ReportingGroup(this.RepGroupName.Value.Text, this.Description.Value.Text, topicPackage);    
        
                return reportingGroup;
            }
            catch (Exception ex)
            {
                string errorMessage = StringResourceHelper.GetString("FactoryManagerUpdateHeader");
                ApplicationLogger.ShowErrorDialog(ex, errorMessage, MessageBoxImage.Exclamation, false);
                return null;
            }

        }

        public void TopicPackageChanged(object sender, SelectionChangedEventArgs e)
        {   
            // Subscribers receive this control as sender and the original selection arguments;
            // with none registered nothing happens.
            if (topicPackageChanged != null)
                topicPackageChanged(this, e);
        }

        
    }
}
