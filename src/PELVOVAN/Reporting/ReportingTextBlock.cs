namespace PELVOVAN.Reporting
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    ///   A Textblock for nuance Client Compati Modules
    /// </summary>
    [Serializable]
    public sealed class ReportingTextBlock
    {
        /// <summary>
        /// The list is created once and has no setter, so callers fill it in place and it is never
        /// null.
        /// </summary>
        private List<string> _wordsToSay = new List<string>();

        /// <summary>
        /// A public parameterless constructor is needed by serializers that create the object
        /// before setting its properties.
        /// </summary>
        public ReportingTextBlock()
        {

        }

        #region Properties

        /// <summary>The Id.</summary>
        public long Id { get; set; }

        /// <summary>The Guid.</summary>
        public Guid Guid { get; set; }

        /// <summary>The Name.</summary>
        public string Name { get; set; }

        /// <summary>The WordsToSay.</summary>
        public List<string> WordsToSay
        {
            get
            {
                return _wordsToSay;
            }
        }

        /// <summary>The Active.</summary>
        public bool Active { get; set; }

        /// <summary>The ContentFormat.</summary>
        public string ContentFormat { get; set; }

        /// <summary>The Content.</summary>
        public byte[] Content { get; set; }
        #endregion
    }
}
