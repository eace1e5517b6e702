/*
 * Describes one anchor (key, default content, phonetic spellings, leading letter case, edit flag
 * and text range) as a serializable navigable item whose Id is a Guid fixed per instance. Static
 * Save and Load turn a set of anchors into one byte array and back with BinaryFormatter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using PELVOVAN.Common;

namespace PELVOVAN.Internal.Core
{
    [Serializable]
    public class AnchorInfo : NavigableItem
    {
        #region Members

        /// <summary>
        /// A new Guid is made for each instance; the copy constructor replaces it with the
        /// source's, so a copy reports the same Id.
        /// </summary>
        private readonly Guid _guid = Guid.NewGuid();
        private List<string> _phonetics = new List<string>();

        #endregion

        /// <summary>
        /// The anchor data the text control adapters save and load (ITextControl.SaveAnchors /
        /// LoadAnchors): the anchors as one serialized array.
        /// </summary>
        internal static byte[] Save(IEnumerable<AnchorInfo> anchors)
        {
            using (var stream = new MemoryStream())
            {
                // Serialized as an array so Load can cast the result straight back to
                // AnchorInfo[].
                new BinaryFormatter().Serialize(stream, anchors.ToArray());
                return stream.ToArray();
            }
        }

        internal static AnchorInfo[] Load(byte[] anchorData)
        {
            using (var stream = new MemoryStream(anchorData))
            {
                return (AnchorInfo[])new BinaryFormatter().Deserialize(stream);
            }
        }

        #region CTOR

        public AnchorInfo()
        {
        }

        public AnchorInfo(AnchorInfo other)
        {
            // Set directly because Id has no setter and the reflection loop below skips it.
            _guid = other._guid;

            // Only properties with both a getter and a setter are copied, so Phonetics is skipped
            // and the copy keeps its own empty list.
            foreach (var pinfo in typeof(AnchorInfo).GetProperties())
            {
                if (!pinfo.CanRead || !pinfo.CanWrite)
                    continue;
                pinfo.SetValue(this, pinfo.GetValue(other, null), null);
            }
        }

        #endregion

        #region AnchorInfo Properties

        public string Key { get; set; }
        public string DefaultContent { get; set; }
        public List<string> Phonetics {
            get { return _phonetics; }
        }
        public LetterCase BeginningCase { get; set; }
        public bool IsEdited { get; set; }

        #endregion

        #region Base class properties

        public TextRangeBase Position { get; set; }

        public override Guid Id
        {
            get { return _guid; } 
        }
        #endregion
    }
}
