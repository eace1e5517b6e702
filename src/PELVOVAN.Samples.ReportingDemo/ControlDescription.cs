/*
 * Holds the settings for one editor control as an XML-serializable object: its kind, caption,
 * position, size, phrase list, edit mode, identifier and initial RTF path. Create reads one
 * description from an XmlReader through XmlSerializer, which fills each public property from the
 * element named in its attribute.
 */
namespace PELVOVAN.Samples.ReportingDemo
{
    using System;
    using System.Xml;
    using System.Xml.Serialization;

    [Serializable]
    [XmlRoot("ControlDescription")]
    public class ControlDescription
    {
        /// <summary>
        /// XmlSerializer reads and writes these members by name, so the TYPE element must hold one
        /// of these names exactly, and renaming a member breaks existing XML.
        /// </summary>
        public enum Type
        {
            WPF_RichTextBox,
            WPF_EditBox,
            DX_RichEdit,
            MicrosoftWord,
            MicrosoftOutlook
        }

        private Type _controlType;
        [XmlElement("TYPE")]
        public Type ControlType
            {
            get { return _controlType; }
            set { _controlType = value; }
        }

        private string _caption;
        [XmlElement("CAPTION")]
        public string Caption
        {
            get { return _caption; }
            set { _caption = value; }
        }

        /// <summary>
        /// LEFT, TOP, WIDTH and HEIGHT are parsed as ints, so non-numeric text in any of them makes
        /// Deserialize throw.
        /// </summary>
        private int _positionX;
        [XmlElement("LEFT")]
        public int PositionX
        {
            get { return _positionX; }
            set { _positionX = value; }
        }

        private int _positionY;
        [XmlElement("TOP")]
        public int PositionY
        {
            get { return _positionY; }
            set { _positionY = value; }
        }

        private int _width;
        [XmlElement("WIDTH")]
        public int Width
        {
            get { return _width; }
            set { _width = value; }
        }

        private int _height;
        [XmlElement("HEIGHT")]
        public int Height
        {
            get { return _height; }
            set { _height = value; }
        }

        private string[] _phrases;
        /// <summary>
        /// Read as a PHRASES element that wraps one PHRASE element per string.
        /// </summary>
        [XmlArray("PHRASES"), XmlArrayItem("PHRASE")]
        public string[] Phrases
        {
            get { return _phrases; }
            set { _phrases = value; }
        }

        private string _editMode;
        [XmlElement("EDITMODE")]
        public string EditMode
        {
            get { return _editMode; }
            set { _editMode = value; }
        }

        private string _controlIdentifier;
        [XmlElement("ID")]
        public string ControlIdentifier
        {
            get { return _controlIdentifier; }
            set { _controlIdentifier = value; }
        }

        private string _pathToInitialRtf;
        [XmlElement("INITIALRTF")]
        public string PathToInitialRTF
        {
            get { return _pathToInitialRtf; }
            set { _pathToInitialRtf = value; }
		}

		/// <summary>
		/// Serialization skips this property, so it stays null after Create until other code sets
		/// it.
		/// </summary>
		[XmlIgnore]
		public string LabelIdentifier { get; set; }

		/// <summary>
		/// Builds a new serializer on each call and reads one ControlDescription root at the
		/// reader's position. Malformed content surfaces as an InvalidOperationException from
		/// Deserialize.
		/// </summary>
		public static ControlDescription Create(XmlReader reader)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(ControlDescription));
            return (ControlDescription)serializer.Deserialize(reader);
        }
    }
}
