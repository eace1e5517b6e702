using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// This event args may be used by any engine if it uses any dynamic grammer feature with which the word can be thrown from the lingware
    /// </summary>
    [DataContract(Namespace = "http://speechsdk.example/persistence/2013-09-06/v1")]
    public class FalseRecognitionEventArgs : System.EventArgs 
    {
        public FalseRecognitionEventArgs() { }

        [DataMember]
        public string Text { get; set; }
        public override string ToString()
        {
            // The base ToString gives the type name, which is put directly before "Text=".
            return string.Format("{0}Text={1}", base.ToString(), this.Text);
        }
    }
}
