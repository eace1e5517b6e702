using System;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// Contains information about command execution
  /// </summary>
  public sealed class CommandEventArgs : EventArgs
  {
    /// <summary>
    /// Gets or sets rule id.
    /// </summary>
    public int RuleId { get; set; }

    /// <summary>
    /// Gets or sets rule name.
    /// </summary>
    public string RuleName { get; set; }

    /// <summary>
    /// Gets or sets command text. 
    /// </summary>
    public string Text { get; set; }

    /// <summary>
    /// Gets or sets XML containing data from Python's dgn.command_info() function.
    /// </summary>
    public string CommandInfoXML { get; set; }
  }
}
