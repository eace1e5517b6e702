using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Reporting;
using Xunit;

namespace PELVOVAN.Tests.Sdk
{
    public class StateConverterTests
    {
        [Fact]
        public void SessionStatesMapToReportingStatesWithTheCrossedOverNames()
        {
            Assert.Equal(ReportingStates.Ready, StateConverter.SessionToReporting(SessionStates.NotInitialized));
            Assert.Equal(ReportingStates.Initialized, StateConverter.SessionToReporting(SessionStates.Ready));
            Assert.Equal(ReportingStates.SessionRecording, StateConverter.SessionToReporting(SessionStates.SessionRecord));
        }

        [Fact]
        public void InternalOnlySessionStateIsRejectedAsOutOfRange()
        {
            var e = Assert.Throws<PELVOVANInvalidArgumentException>(() => StateConverter.SessionToReporting(SessionStates.Processing));
            Assert.Equal(InvalidArgumentExceptionReasons.OutOfRange, e.Reason);
        }
    }
}
