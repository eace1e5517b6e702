using System;
using System.Collections.Generic;
using System.IO;
using PELVOVAN.Internal.Core;
using PELVOVAN.ReportingInternal.Interfaces;

namespace PELVOVAN.ReportingInternal
{
    /// <summary>
    /// A thin wrapper that forwards to GrammarRepository. Each Add returns the Guid that the
    /// repository assigns.
    /// </summary>
    internal class ReportingGrammarCollection : IReportingGrammarCollection
    {
        private GrammarRepository _grammarRepository;

        /// <summary>
        /// The grammars added through this collection and their activation, in the order added.
        /// </summary>
        private readonly List<GrammarItem> _content = new List<GrammarItem>();

        internal ReportingGrammarCollection(GrammarRepository grammarRepository)
        {
            _grammarRepository = grammarRepository;
        }

        public void Activate(Guid guid, bool activate)
        {
            _grammarRepository.ActivateCustomGrammar(guid, activate);
            _content.Find(g => g.ID == guid).Active = activate;
        }

        /// <summary>
        /// A copy, so callers cannot change the collection through it.
        /// </summary>
        public List<GrammarItem> Content
        {
            get { return _content.ConvertAll(g => new GrammarItem { ID = g.ID, Active = g.Active }); }
        }

        #region IReportingGrammarCollection Members

        public Guid Add(string filepath)
        {
            // The whole file is read into memory, and file I/O exceptions reach the caller
            // unchanged.
            var id = Add(File.ReadAllBytes(filepath));
            return id;
        }

        /// <summary>
        /// Used to add a custom grammar.
        /// </summary>
        /// <param name="value">A grammar file containing one custom grammar</param>
        /// <returns>The Guid that is automatically assigned to the grammar</returns>
        public Guid Add(byte[] value)
        {
            var id = _grammarRepository.AddCustomGrammar(value);
            // A newly loaded grammar starts inactive in the repository.
            _content.Add(new GrammarItem { ID = id, Active = false });
            return id;
        }

        public Guid Add(byte[] value, string grammarFile)
        {
            // A null or empty name keeps the repository's previous GrammarFile instead of clearing
            // it.
            if (!string.IsNullOrEmpty(grammarFile))
            {
                _grammarRepository.GrammarFile = grammarFile;
            }

            return Add(value);
        }

        public void Remove(Guid guid)
        {
            _grammarRepository.RemoveCustomGrammar(guid);
            _content.RemoveAll(g => g.ID == guid);
        }

        #endregion
    }
}
