// Stand-in for OBTAFEN.SpMikeCtrl (SpeechMike device control, COM interop): the members the code
// calls. No device is attached here: the device count is 0, no button event is raised, and asking
// for a device's info or configuration fails as it does for an index with no device.
using System;
using System.Runtime.InteropServices;

[assembly: ImportedFromTypeLib("OBTAFEN.SpMikeCtrl")]
[assembly: Guid("90d8c17a-63dc-489c-9742-0eaa2f48d236")]

namespace OBTAFEN.SpMikeCtrl
{
    /// <summary>Device selector; the same type as the slice embedded in PELVOVAN (SpPdkIntense.cs).</summary>
    [Guid("1CFE692C-06CA-4060-856B-12C511D1918E")]
    public enum spmDeviceID
    {
        spmAllDevices = 0
    }

    /// <summary>Configuration of one device; the same type as the slice embedded in PELVOVAN (SpPdkIntense.cs).</summary>
    [ComImport]
    [Guid("4EF5A22A-BEEB-406C-ACD2-3E10D7D63B55")]
    public interface ISpmDeviceConfiguration
    {
        [DispId(2)]
        bool SwitchClicks { get; set; }
    }

    /// <summary>The button events a device sends (pressed and released per button): the event id of SpmEventButton.</summary>
    public enum spmControlDeviceEvent
    {
        RecordPressed,
        RecordReleased,
        PlayPressed,
        PlayReleased,
        PlayStopPressed,
        PlayStopReleased,
        ForwardPressed,
        ForwardReleased,
        RewindPressed,
        RewindReleased,
        EolPressed,
        EolReleased,
        InsertPressed,
        InsertReleased,
        IndexPressed,
        IndexReleased,
        CommandPressed,
        CommandReleased,
        F1Pressed,
        F1Released,
        F2Pressed,
        F2Released,
        F3Pressed,
        F3Released,
        F4Pressed,
        F4Released
    }

    /// <summary>The same button events under the name the support tool's SpeechMikeDevice gives them.</summary>
    public enum SpeechMikeButton
    {
        RecordPressed,
        RecordReleased,
        PlayPressed,
        PlayReleased,
        PlayStopPressed,
        PlayStopReleased,
        ForwardPressed,
        ForwardReleased,
        RewindPressed,
        RewindReleased,
        EolPressed,
        EolReleased,
        InsertPressed,
        InsertReleased,
        IndexPressed,
        IndexReleased,
        CommandPressed,
        CommandReleased,
        F1Pressed,
        F1Released,
        F2Pressed,
        F2Released,
        F3Pressed,
        F3Released,
        F4Pressed,
        F4Released
    }

    public enum LedType
    {
        Steady
    }

    public enum LedState
    {
        Off,
        On
    }

    /// <summary>A button event: which device (index) and which button event.</summary>
    public delegate void SpmEventButtonHandler(int deviceId, spmControlDeviceEvent eventId);

    /// <summary>Identity and firmware of one attached device.</summary>
    public class CSpmDeviceInfo
    {
        public int VendorID { get; set; }
        public int ProductID { get; set; }
        public string DeviceTypeName { get; set; }
        public int LFHNumber { get; set; }
        public int InstanceID { get; set; }
        public string SerialNumber { get; set; }
        public string SerialNumberEncrypted { get; set; }
        public string FirmwareVersion { get; set; }
        public int FirmwareVersionMajor { get; set; }
        public int FirmwareVersionMinor { get; set; }
    }

    /// <summary>The device control; with no device attached it counts 0 devices and raises no events.</summary>
    public class SpeechMikeControl
    {
        public event SpmEventButtonHandler SpmEventButton;

        public void Initialize(bool exclusive)
        {
        }

        public void Deactivate()
        {
        }

        public void Deinitialize()
        {
        }

        /// <summary>The number of attached devices of the given kind.</summary>
        public int this[spmDeviceID deviceId]
        {
            get { return 0; }
        }

        public CSpmDeviceInfo get_DeviceInfo(int index)
        {
            throw new ArgumentOutOfRangeException("index", "No SpeechMike device is attached.");
        }

        public ISpmDeviceConfiguration get_DeviceConfiguration(int instanceId)
        {
            throw new ArgumentOutOfRangeException("instanceId", "No SpeechMike device is attached.");
        }

        public void SetLED(int deviceIndex, int ledId, LedType ledType, LedState ledState)
        {
        }
    }
}
