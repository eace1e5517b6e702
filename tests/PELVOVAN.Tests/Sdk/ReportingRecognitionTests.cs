using System;
using System.IO;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.ManagementAPI;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Reporting;
using PELVOVAN.Tests.DataManagement;
using Xunit;
using User = PELVOVAN.Internal.DataManagement.SharedClasses.User;

namespace PELVOVAN.Tests.Sdk
{
    /// <summary>
    /// Front-end recognition on the local recognizer (the engine stand-in hands emulated text back
    /// as its result), with a reporting group assigned to the administrator in the SQL CE database.
    /// </summary>
    public class ReportingRecognitionTests : IClassFixture<ManagementApiFixture>
    {
        [Fact]
        public void LogonIsRefusedByTheLicenceCheckAndBehindItEmulatedSpeechReachesTheSession()
        {
            CeDataSiteFixture.CreateRadiologyGroupForTheAdministrator(InputDeviceType.Default);
            // Reporting needs WPF (its bootstrapper reads Application.Current) and a playback
            // device (ReportingInternal), which Mono has not: the test takes the steps of
            // ReportingRecognizer on the recognizer and session it creates for the local mode.
            using (var recognizer = new LocalRecognizer())
            using (var session = new RecognizerSession(SpeechDocumentEditReason.FrontEndRecognition, SoundControl.Instance))
            {
                recognizer.Initialize();
                User user;
                Assert.Throws<PELVOVAN.Internal.Activation.PELVOVANActivationInternalGenericException>(() => recognizer.AuthenticateUser("ADMINISTRATOR", "ADMINISTRATOR", out user));

                // Behind the check: the session of the logged-on author on her reporting group.
                var metadata = new RecognitionContextMetadata { AuthorName = "ADMINISTRATOR", ReportingGroupName = "Radiology" };
                session.SetRecognizer(recognizer);
                recognizer.InitProfile(metadata, ProfileType.Standard);
                session.Initialize(metadata);
                session.OpenDocument(new[] { "Findings" });
                string recognized = null;
                session.RecognizedText += (s, e) => recognized = e.Text;

                // The recognizer gets each phrase's sound as the session hands it on while recording.
                recognizer.AppendAudio(new byte[16000]);
                session.EmulateSpeechRecognition("Lunge frei");

                Assert.Equal("Lunge frei ", recognized);
                Assert.Equal("Lunge frei ", session.SpeechDocument.GetSubDocument("Findings").Text);

                // A second phrase follows the first; saved and reopened, the carets sync through
                // the phrases' audio.
                recognizer.AppendAudio(new byte[8000]);
                session.EmulateSpeechRecognition("Herz normal");
                SpeechDocumentCore saved = session.SaveDocument(true);
                var reopened = new SpeechDocumentCore();
                reopened.Deserialize(saved.Serialize(false));
                // Speech-document audio does not serialize here (its chunk names are hidden
                // strings, see the README): it is set behind the copy.
                reopened.Audio = saved.Audio;
                session.OpenDocument(reopened, "reopened");
                SubDocument findings = reopened.GetSubDocument("Findings");
                int second = findings.Text.IndexOf("Herz");

                Assert.Equal("Lunge frei Herz normal ", findings.Text);
                // The UI focuses the field with its caret before the second phrase.
                session.UpdateSelectionEvent += (s, e) => e.Selection = new MecSelection { ControlName = "Findings", Range = new TextRangeBase(second, second) };
                session.ActiveTextControlChanged(AudioFocusType.Normal);
                session.SyncSoundToText();
                Assert.Equal(reopened.Audio.BytesToTime(16000), session.AudioPosition);

                reopened.TextCaretPosition.TextPosition = new TextPositionWithSection("Findings", 0);
                session.AdjustToNewAudioPosition(reopened.Audio.BytesToTime(16000 + 1000));
                session.SyncTextToSound();
                Assert.Equal(second, reopened.TextCaretPosition.TextPosition.Position);
            }
        }
    }
}
