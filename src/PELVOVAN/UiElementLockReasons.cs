namespace PELVOVAN
{
    /// <summary>
    /// Describes why a UI element is locked.
    /// </summary>
    public enum UiElementLockReasons
    {
        /// <summary>
        /// The element is not locked.
        /// </summary>
        None = 0,

        /// <summary>
        /// The element is locked, because the selected text changed.
        /// </summary>
        SelectionChange,

        /// <summary>
        /// The element is locked, because the caret is moved to an anchor.
        /// </summary>
        NavigateToAnchor,
    }
}
