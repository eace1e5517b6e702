using System.ServiceModel.Channels;
using PELVOVAN.Internal.Core.DataTransferObjects;
using PELVOVAN.Reporting.FrontendRemote.MessageInspectors;
using Xunit;

namespace PELVOVAN.Tests.FrontendRemote
{
    public class MultiSequenceTests
    {
        private const string Operations = "http://brivarel.net/2020-08-06/FrontendRemote/IRemoteRecognizer/";

        private static MessageCorrelator Send(MultiSequence sequence, string operation)
        {
            var request = Message.CreateMessage(MessageVersion.Soap12WSAddressing10, Operations + operation);
            var correlator = new MessageCorrelator { SessionId = "session-1" };
            sequence.Increment(ref request, ref correlator);
            Assert.True(request.Headers.FindHeader(MultiSequenceIndex.HeaderName, MultiSequenceIndex.HeaderNamespace) >= 0);
            return correlator;
        }

        [Fact]
        public void AudioOperationAndKeepAliveCountApart()
        {
            var sequence = new MultiSequence();

            Send(sequence, "Record");
            Send(sequence, "AppendAudio");
            var afterKeepAlive = Send(sequence, "RoundtripSynchronous");
            var last = Send(sequence, "AppendAudio");

            Assert.Equal(1UL, afterKeepAlive.CurrentOperationRequestId);
            Assert.Equal(2UL, last.CurrentAudioRequestId);
            Assert.Equal(1UL, last.CurrentOperationRequestId);
            Assert.Equal(0UL, last.CurrentCallbackRequestId);
        }
    }
}
