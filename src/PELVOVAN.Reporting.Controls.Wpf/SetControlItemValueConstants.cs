namespace PELVOVAN.Reporting.Controls.Wpf
{
    /// <summary>
    /// Keys of the items passed to <see cref="ReportingToolbar.SetControlItemValue"/>: what to do
    /// with the value for a control type (the reporting-group picker, the audio position slider).
    /// </summary>
    public static class SetControlItemValueConstants
    {
        public const string ADD_TO_COMBO_BOX = "add";
        public const string CLEAR_COMBO_BOX = "clear";
        public const string SET_SELECTED_ITEM_COMBO_BOX = "selected";
        public const string SET_TOTAL_TIME = "length";
        public const string SET_CURRENT_TIME = "position";
    }
}
