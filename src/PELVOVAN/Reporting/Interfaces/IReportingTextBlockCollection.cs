using System;
using System.Collections.Generic;
using System.Linq;

namespace PELVOVAN.Reporting.Interfaces
{
    public interface IReportingTextBlockCollection
    {
        /// <summary>
        /// If property is accessed it will retrieve once the list of text blocks.
        /// </summary>
        List<ReportingTextBlock> Content { get; }

        /// <summary>
        /// Activate and deactivate collections of text blocks.
        /// Only if session is opened...
        /// </summary>
        /// <remarks> !!! DO NOT USE THIS WITH CURRENT REPORTING CLIENT !!!
        /// CURRENTLY ONLY FOR TEST PURPOS</remarks>
        /// <param name="textBlocksToActivate">Activate.</param>
        /// <param name="textBlocksToDeactivate">Deactivate</param>
        void ChangeActivation(IEnumerable<Guid> textBlocksToActivate, IEnumerable<Guid> textBlocksToDeactivate);

        /// <summary>
        /// Add anew text block. The collection is instant and server changes commited only on
        /// session closed.
        /// </summary>
        /// <param name="name">TemplatePack name</param>
        /// <param name="wordsToSay">Words to say as list</param>
        /// <param name="data">TemplatePack as byte[].</param>
        /// <returns>The text block guid</returns>
        Guid Add(string name, List<string> wordsToSay, byte[] data);

        /// <summary>
        /// Removes text blocks from the collection. The deletion is instant and server changes commited only on session closed.
        /// </summary>
        /// <param name="textBlockGuid">The text block guid</param>
        void Remove(IEnumerable<Guid> textBlockGuid);
    }
}
