/*
 * Event data for a recognition hypothesis. It is a data contract, so only Text is serialized, and
 * ToString appends the text to the base representation.
 */
using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core
{
    [DataContract(Namespace = "http://speech.example/persistence/2013-09-06/v1")]
    public class HypothesisEventArgs : EventArgs
    {
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// インスタンスの文字列表現を取得する
        /// </summary>
        /// <returns>文字列表現を含んだ<see cref="System.String"/></returns>
        public override string ToString()
        {
            // EventArgs.ToString gives the full type name, so the result reads like
            // "PELVOVAN.Internal.Core.HypothesisEventArgs, Text=hello". A null Text leaves nothing
            // after "Text=".
            return
                $@"{base.ToString()}, Text={this.Text}";
        }
    }
}
