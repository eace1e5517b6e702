namespace PELVOVAN.Apps.Administration.UIControls.UIRawControls
{
    /// <summary>
    /// A node activity in NodeDetailsviewControl: whether it is assigned, and how many of it run.
    /// </summary>
    public partial class CheckControl
    {
        public string DisplayName
        {
            get
            {
                return ValueName.Text;
            }
            set
            {
                ValueName.Text = value;
            }
        }

        public CheckControl()
        {
            InitializeComponent();
        }

        public void Set(bool value)
        {
            ValueCheck.IsChecked = value;
        }

        /// <summary>
        /// Shows the amount box (it is hidden for activities without an amount).
        /// </summary>
        public void ShowAmount(bool show)
        {
            AmountValue.Visibility = show ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
        }

        public void SetAmount(int amount)
        {
            AmountValue.Text = amount.ToString();
        }
    }
}
