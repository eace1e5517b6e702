using System;
using System.Runtime.Serialization;
using System.ServiceModel;


namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Class for defining the contents of a commandMatched event.
    /// </summary>
    [DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
    [Serializable]
    public class CommandEventArgs : EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public CommandEventArgs() { }
        /// <summary>
        /// Gets or sets matched command's phrase text.
        /// </summary>
        [DataMember]
        public String Text { get; set; }

        /// <summary>
        /// Gets or sets matched command's XML description.
        /// </summary>
        [DataMember]
        public String CommandInfoXML { get; set; }

        /// <summary>
        /// Gets or sets concatenated string of tags of the matched command
        /// </summary>
        [DataMember]
        public virtual PELVOVANPhraseInfo PhraseInfo { get; set; }

        /// <summary>
        /// Gets or Sets the speech display attributes
        /// </summary>
        [DataMember]
        public virtual DisplayAttributes SpeechDisplayAttribute { get; set; }

        /// <summary>
        /// string representation of the struct
        /// </summary>
        /// <returns>Text and display attributes of the event.</returns>
        public override string ToString()
        {
            // The doubled braces write literal { and }, giving the form "Type-{Text: ...,
            // SpeechDisplayAttributes: ...}".
            return String.Format("{0}-{{Text: {1}, SpeechDisplayAttributes: {2}}}", base.ToString(), this.Text, SpeechDisplayAttribute);
        }
    }
}
