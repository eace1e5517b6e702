using System;
namespace PELVOVAN.Internal.Core
{
/// <summary>
/// Selection is null until assigned. The setter accepts any value.
/// </summary>
internal class UpdateSelectionEventArgs : EventArgs
{
    private MecSelection selection;

    /// <summary>
    /// Gets or sets the Selection.
    /// </summary>
    public MecSelection Selection
    {
        get { return this.selection; }
        set { this.selection = value; }
    }
}
}
