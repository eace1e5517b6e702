/*
 * Holds one named section of a speech document: a recognized and a corrected continuous text, plus
 * lists of recognized elements, corrected elements and text ranges. The constructor stores the
 * references it is given, and each getter returns the stored value as is. The string fields are
 * not readonly, but nothing in the class reassigns them after construction.
 */
using System.Collections.Generic;

namespace PELVOVAN.Internal.Core.Helpers
{
    internal class XmlSpeechDocSection
    {
        private string _recognizedContinuousText;
        private string _correctedContinuousText;
        private readonly List<string> _recognizedTextElements;
        private readonly List<string> _correctedTextElements;
        private readonly List<string> _textRangeElements; 
        private string _name;

        /// <summary>
        /// Parameter order differs from field order: corrected continuous text comes before
        /// recognized continuous text, and the recognized element list comes before the corrected
        /// one. Callers passing arguments by position must match this order exactly.
        /// </summary>
        public XmlSpeechDocSection(string name, string correctedContinuousText,
                                                 string recognizedContinuousText, List<string> recognizedTextElements,
                                                 List<string> correctedTextElements, List<string> textRangeElements)
        {
            Name = name;

            _correctedContinuousText = correctedContinuousText;

            _recognizedTextElements = recognizedTextElements;

            _correctedTextElements = correctedTextElements;

            _recognizedContinuousText = recognizedContinuousText;

            _textRangeElements = textRangeElements;
        }

        public string Name
        { 
            get
            {
                return _name;
            } 
            // A protected setter means only this class or a derived class can rename a section
            // once it has been constructed.
            protected set
            {
                _name = value;
            }
        }

        public string GetCorrectedContinuousText()
        {
            return _correctedContinuousText;
        }

        /// <summary>
        /// Returns the list instance passed to the constructor, not a copy, so a caller that
        /// changes it changes what every other holder of this section sees.
        /// </summary>
        public List<string> GetCorrectedTextElements()
        {
            return _correctedTextElements;
        }

        public string GetRecognizedContinuousText()
        {
            return _recognizedContinuousText;
        }

        public List<string> GetRecognizedTextElements()
        {
            return _recognizedTextElements;
        }

        public List<string> GetTextRangeElements()
        {
            return _textRangeElements;
        }
    }
}
