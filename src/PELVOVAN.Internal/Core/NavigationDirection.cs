namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// The direction of a navigation between anchors.
    /// </summary>
    public enum NavigationDirection
    {
        Next,
        Previous
    }
}
