namespace PELVOVAN.Internal.Core.Interfaces
{
    /// <summary>
    /// The grammars of a session.
    /// </summary>
    internal interface IGrammarRepository
    {
        bool IsDictationActive { get; }
    }
}
