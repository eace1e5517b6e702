using System;
using System.Collections.Generic;
using System.Linq;

namespace PELVOVAN.Reporting.Interfaces
{
    /// <summary>
    /// Changes are local until the session closes, and only then are they committed to the server.
    /// </summary>
    public interface IReportingGrammarCollection
    {
        /// <summary>
        /// If property is accessed it will retrieve once the list of grammars.
        /// </summary>
        List<GrammarItem> Content { get; }

        /// <summary>
        /// Activate\deviate a command list (only after session is opened)
        /// </summary>
        /// <param name="grammarId">guid of the command list</param>
        /// <param name="active">Is grammar active \ deacticate</param>
        void Activate(Guid grammarId, bool active);

        /// <summary>
        /// Adds a grammar to collection from a local (from reporting pc) filesystem.
        /// </summary>
        /// <param name="fileName">The path to and file name on the filesystem.</param>
        /// <returns>The grammar guid</returns>
        Guid Add(string fileName);

        /// <summary>
        /// Adds a grammar to collection from a a network location.
        /// </summary>
        /// <param name="grammarBuffer">the actual grammar as buffer.</param>
        /// <returns></returns>
        Guid Add(byte[] grammarBuffer);

        /// <summary>
        /// Removes a grammar from the collection. The collection is instant and server changes commited only on
        /// session closed.
        /// * Only user grammars can be deleted
        /// </summary>
        /// <param name="grammarId">guid of the grammar</param>
        void Remove(Guid grammarId);
    }
}
