// ReSharper disable once CheckNamespace
namespace PELVOVAN.ReportingInternal
{
    using System;

    /// <summary>
    /// Settings for a single grammar file. 
    /// </summary>
    [Serializable]
    internal sealed class GrammarFile
    {
        /// <summary>
        /// The explicit parameterless constructor keeps the type constructible by serializers that
        /// require one.
        /// </summary>
        public GrammarFile() { }
        public Guid ID { get; set; }
        public string FileName { get; set; }
        public bool Active { get; set; }
    }
}
