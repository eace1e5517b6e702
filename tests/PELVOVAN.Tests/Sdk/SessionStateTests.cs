using System.Collections.Generic;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Tests.DataManagement;
using Xunit;

namespace PELVOVAN.Tests.Sdk
{
    [Collection("Configuration")]
    public class SessionStateTests
    {
        [Fact]
        public void DictationSessionGoesFromNotInitializedThroughReadyToIdleAndSavesItsEdit()
        {
            // The audio writer reads the core configuration (the keys are the hidden-string
            // stand-in's).
            CeDataSiteFixture.WriteConfiguration();

            using (var session = new DigitalDictationSession(SoundControl.Instance))
            {
                var states = new List<SessionStates>();
                session.SessionStateChanged += (s, e) => states.Add(e.NewState);

                // A document needs an initialized session.
                Assert.Throws<PELVOVANInternalErrorException>(() => session.OpenDocument(new[] { SpeechDocumentCore.NewDigitalDictationID }));

                session.Initialize(new RecognitionContextMetadata { AuthorName = "anna", ReportingGroupName = "radiology" });
                session.OpenDocument(new[] { SpeechDocumentCore.NewDigitalDictationID });
                SpeechDocumentCore saved = session.SaveDocument(true);

                Assert.Equal(new[] { SessionStates.Ready, SessionStates.Idle }, states.ToArray());
                Assert.Equal("anna", saved.Header.ModificationHistory.GetLastAuthorSession().AuthorName);

                // Cutting outside the audio is refused; the session stays idle.
                Assert.ThrowsAny<System.ArgumentOutOfRangeException>(() => session.CutFromTo(0, 5000));
                Assert.Equal(SessionStates.Idle, session.State);
            }
        }
    }
}
