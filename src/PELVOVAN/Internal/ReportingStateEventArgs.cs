using System;
using PELVOVAN.Reporting;

namespace PELVOVAN.Internal
{
  /// <summary>
  /// Contains the reporting states before and after a state change of the test reporting control.
  /// </summary>
  internal sealed class ReportingStateEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets the state before the change.
    /// </summary>
    public ReportingStates OldState { get; set; }

    /// <summary>
    /// Gets or sets the state after the change.
    /// </summary>
    public ReportingStates NewState { get; set; }
  }
}
