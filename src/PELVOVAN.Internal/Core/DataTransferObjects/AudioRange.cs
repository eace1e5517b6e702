using System;
using System.Runtime.Serialization;

namespace PELVOVAN.Internal.Core.DataTransferObjects
{
    /// <summary>
    /// A stretch of audio: its offset and its length, in bytes.
    /// </summary>
    [Serializable]
    [DataContract(Namespace = "http://brivarel.example/persistence/2013-09-06/v1")]
    public class AudioRange
    {
        public AudioRange(long offset, long length)
        {
            this.Offset = offset;
            this.Length = length;
        }

        [DataMember]
        public long Offset { get; set; }

        [DataMember]
        public long Length { get; set; }
    }
}
