namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ComboControl.xaml
    /// </summary>
    public partial class ComboControl : UserControl
    {
        /// <summary>
        /// stores the event handler which is rebound when the control is enabled.
        /// </summary>
        private SelectionChangedEventHandler selectionChangedEvt;
        
        /// <summary>
        /// Initializes a new instance of the ComboControl class.
        /// </summary>
        public ComboControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Gets or sets DisplayName.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return this.ValueName.Text;
            }

            set
            {
                this.ValueName.Text = value;
            }
        }

        /// <summary>
        /// Method to set the initial value of the combo box
        /// </summary>
        /// <param name="defaultVal">default value to be set</param>
        /// <param name="optionalVals">optional values available</param>
        public void Set(string defaultVal, List<string> optionalVals)
        {
            // Clearing first means every call rebuilds the list; items from an earlier call never
            // remain.
            this.ValueCombo.Items.Clear();

            // The default value is always item 0, so the selection made below lands on it even
            // when it is absent from optionalVals.
            ComboBoxItem combovalpre = new ComboBoxItem();
            combovalpre.Content = defaultVal;
            this.ValueCombo.Items.Add(combovalpre);

            foreach (string c in optionalVals)
            {
                // Skips the default so it is not listed twice; duplicates among the other options
                // are kept.
                if (c != defaultVal)
                {
                    ComboBoxItem comboval0 = new ComboBoxItem();
                    comboval0.Content = c;
                    this.ValueCombo.Items.Add(comboval0);
                }
            }

            // Setting the index raises SelectionChanged for any handler already attached while the
            // combo is enabled.
            this.ValueCombo.SelectedIndex = 0;
        }

        /// <summary>
        /// Subscribe event
        /// </summary>
        /// <param name="handler">the callback handler</param>
        public void Subscribe(SelectionChangedEventHandler handler)
        {
            // The handler is kept as well as attached so the enabled-change callback can detach
            // and reattach it.
            this.selectionChangedEvt += handler;
            this.ValueCombo.SelectionChanged += handler;
        }

        /// <summary>
        /// Callback function for enabled event
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event</param>
        private void ValueCombo_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Nothing to rebind until Subscribe has been called at least once.
            if (this.selectionChangedEvt != null)
            {
                // Only an enable transition reattaches; every other change detaches, so a disabled
                // combo raises no selection events to subscribers.
                if (e.Property.Name == StringLookup.jk(1707404047) && (bool)e.NewValue)
                {
                    // we are trying to enable the combo
                    this.ValueCombo.SelectionChanged += this.selectionChangedEvt;
                }
                else
                {
                    // we are disabling.
                    this.ValueCombo.SelectionChanged -= this.selectionChangedEvt;
                }
            }
        }
    }
}
