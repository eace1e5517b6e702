namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Details of a selection within a MEC context between controls.
    /// </summary>
    internal class MecSelection
    {
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        public string ControlName { get; set; }

        /// <summary>
        /// Gets or sets the range.
        /// </summary>
        public TextRangeBase Range { get; set; }
    }
}
