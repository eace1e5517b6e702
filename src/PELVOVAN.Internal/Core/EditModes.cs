namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// How text in a speech-enabled element or at an anchor may be edited. Parsed by name from
    /// anchor attributes ("editmode") and from the edit mode strings of the public API.
    /// </summary>
    public enum EditModes
    {
        None,
        Insert,
        Preset,
        SelectedTextEditable,
        EditableReadOnly,
        /// <summary>The client edit mode a bound UI element is dictated and corrected in ("DESK" in the public API).</summary>
        Desk
    }
}
