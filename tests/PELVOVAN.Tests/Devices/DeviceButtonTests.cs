using System.Collections.Generic;
using interop.OlyAudCom;
using OBTAFEN.SpMikeCtrl;
using PELVOVAN.Reporting;
using ReportingControlDevices;
using Xunit;

namespace PELVOVAN.Tests.Devices
{
    // Button mapping of the dictation devices against the device stand-ins (no device attached);
    // no WPF type is loaded.
    public class DeviceButtonTests
    {
        private static List<SpMikeEventId> Press(SpeechMikeCtrl ctrl, params spmControlDeviceEvent[] buttons)
        {
            var raised = new List<SpMikeEventId>();
            ctrl.SpMikeButtonEvent += (s, e) => raised.Add(e.EventId);
            foreach (spmControlDeviceEvent button in buttons)
            {
                ctrl.SpMikeSpmEventButton(0, button);
            }
            return raised;
        }

        [Fact]
        public void SpeechMikeButtonsBecomeDeviceEvents()
        {
            using (var ctrl = new SpeechMikeCtrl())
            {
                Assert.Equal(0, ctrl.NumberOfDevices);
                List<SpMikeEventId> raised = Press(ctrl,
                    spmControlDeviceEvent.RecordPressed, spmControlDeviceEvent.RecordReleased,
                    spmControlDeviceEvent.RewindPressed, spmControlDeviceEvent.InsertPressed,
                    spmControlDeviceEvent.F3Pressed, spmControlDeviceEvent.CommandPressed);
                Assert.Equal(new[] { SpMikeEventId.Record, SpMikeEventId.Stop, SpMikeEventId.FastRewind, SpMikeEventId.InsOvr, SpMikeEventId.F3 }, raised.ToArray());
            }
        }

        [Fact]
        public void InToggleModeASecondPressStopsAndReleasesSendNothing()
        {
            using (var ctrl = new SpeechMikeCtrl { PlayAndRecordToggleModeOn = true })
            {
                ctrl.RecordingIndicator = true;
                List<SpMikeEventId> raised = Press(ctrl,
                    spmControlDeviceEvent.RecordPressed, spmControlDeviceEvent.RecordReleased, spmControlDeviceEvent.PlayPressed);
                Assert.Equal(new[] { SpMikeEventId.Stop, SpMikeEventId.Play }, raised.ToArray());
            }
        }

        [Fact]
        public void OlympusPushesAndReleasesBecomeDeviceEvents()
        {
            using (var ctrl = new OlympusCtrl())
            {
                var raised = new List<OlympusEventId>();
                ctrl.OlympusButtonEvent += (s, e) => raised.Add(e.EventId);
                ctrl.OnButtonNotify(oaButtonID.OA_BUTTONID_REC, oaFunctionID.OA_FUNCTIONID_REC, oaButtonEvent.OA_EVENT_BUTTON_PUSH);
                ctrl.OnButtonNotify(oaButtonID.OA_BUTTONID_REV, oaFunctionID.OA_FUNCTIONID_REV, oaButtonEvent.OA_EVENT_BUTTON_PUSH);
                ctrl.OnButtonNotify(oaButtonID.OA_BUTTONID_PLAY, oaFunctionID.OA_FUNCTIONID_PLAY, oaButtonEvent.OA_EVENT_BUTTON_RELEASE);
                ctrl.OnButtonNotify(oaButtonID.OA_BUTTONID_MENU, oaFunctionID.OA_FUNCTIONID_DISABLE, oaButtonEvent.OA_EVENT_BUTTON_PUSH);
                Assert.Equal(new[] { OlympusEventId.Record, OlympusEventId.FastRewind, OlympusEventId.Stop }, raised.ToArray());
            }
        }

        [Fact]
        public void OlympusRewindUnderItsOtherSpellingStopsOnRelease()
        {
            using (var ctrl = new OlympusCtrl())
            {
                var raised = new List<OlympusEventId>();
                ctrl.OlympusButtonEvent += (s, e) => raised.Add(e.EventId);
                ctrl.OnButtonNotify(oaButtonID.OA_BUTTONID_REV, oaFunctionID.OA_FUNCTIONID_REV, oaButtonEvent.OA_EVENT_BUTTON_PUSH);
                ctrl.OnButtonNotify(oaButtonID.OA_BUTTONID_REV, oaFunctionID.OA_FUNCTIONID_REV, oaButtonEvent.OA_EVENT_BUTTON_RELEASE);
                Assert.Equal(new[] { OlympusEventId.FastRewind, OlympusEventId.Stop }, raised.ToArray());
            }
        }

        [Fact]
        public void OlympusDeviceKeepsThePositionTheSdkSends()
        {
            using (var device = new OlympusControlDevice())
            {
                device.SetControlItemValue(ReportingControlItemTypes.AudioPositionIndicator, new KeyValuePair<string, object>(Constants.ReportingControlKeys.Position, 1200L));
                device.SetControlItemValue(ReportingControlItemTypes.AudioPositionIndicator, new KeyValuePair<string, object>(Constants.ReportingControlKeys.Length, 5000L));
                device.SetControlItemValue(ReportingControlItemTypes.AudioLevelMeter, new KeyValuePair<string, object>(Constants.ReportingControlKeys.Position, 7L));
                Assert.Equal(1200L, device.AudioPosition);
                Assert.Equal(5000L, device.AudioLength);
            }
        }
    }
}
