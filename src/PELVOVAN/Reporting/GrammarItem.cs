using System;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// DTO for the IReportingGrammarCollection
  /// Gives information about a grammar item residing in IReportingGrammarCollection
  /// </summary>
  [Serializable]
  public sealed class GrammarItem
  {
    /// <summary>
    /// Constructor
    /// </summary>
    public GrammarItem()
    {
    }

    /// <summary>
    /// The grammar ID that is assigned to IReportingGrammarCollection when added
    /// </summary>
    public Guid ID  { get; set; }

    /// <summary>
    /// Whether the grammar is active
    /// </summary>
    public bool Active { get; set; }
  }
}
