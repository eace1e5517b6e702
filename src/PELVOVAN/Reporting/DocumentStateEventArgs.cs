using System;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// Contains information about reporting state that has changed
  /// </summary>
  public sealed class DocumentStateEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets recording state.
    /// </summary>
    public DocumentStates State { get; set; }
  }
}
