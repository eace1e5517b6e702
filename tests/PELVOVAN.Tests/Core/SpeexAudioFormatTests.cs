using System.Linq;
using NAudio.Wave;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using Xunit;

namespace PELVOVAN.Tests.Core
{
    public class SpeexAudioFormatTests
    {
        [Fact]
        public void CopiedSpeexAudioKeepsItsExtraDataAndPassesTheFormatCheck()
        {
            WaveFormat speex = WaveFormatFactory.CreatePelvovanSpeexFormat(false);
            var audio = new SpeechDocumentAudio(speex, new byte[103 * 4]);

            var copy = new SpeechDocumentAudio(audio);

            Assert.Equal(36, speex.ExtraData().Length);
            Assert.Equal(speex.ExtraData(), copy.Format.ExtraData());
            Assert.Equal(WaveFormatEncoding.Extensible, copy.Format.Encoding);
            Assert.Equal(103 * 4, copy.AudioData.Length);
            copy.CheckPELVOVANSupportedFormat();
        }

        [Fact]
        public void SpeexAudioWithOtherExtraDataIsRejected()
        {
            byte[] extraData = WaveFormatFactory.CreatePelvovanSpeexFormat(false).ExtraData().ToArray();
            extraData[10] ^= 0xFF;
            WaveFormat other = WaveFormatFactory.CreateCustomFormat(WaveFormatEncoding.Extensible, 16000, 1, 2575, 103, 16, extraData.Length, extraData.Length, extraData);
            var audio = new SpeechDocumentAudio(other, new byte[103]);

            Assert.Throws<PELVOVANAudioFormatException>(() => audio.CheckPELVOVANSupportedFormat());
        }
    }
}
