// Stand-in for interop.OlyAudCom (Olympus audio device control, COM interop): the members the code
// calls. No device is attached here: the device manager never reports a device and raises no
// device or button notifications.
using System;

namespace interop.OlyAudCom
{
    public enum oaButtonID
    {
        OA_BUTTONID_STOP,
        OA_BUTTONID_PLAY,
        OA_BUTTONID_REW,
        OA_BUTTONID_FF,
        OA_BUTTONID_REC,
        OA_BUTTONID_ERASE,
        OA_BUTTONID_INDEX,
        OA_BUTTONID_MENU,
        OA_BUTTONID_FOLDER,
        OA_BUTTONID_DISPLAY,
        OA_BUTTONID_NEW,
        OA_BUTTONID_REV,
        OA_BUTTONID_VOLUMEDOWN,
        OA_BUTTONID_VOLUMEUP,
        OA_BUTTONID_FUNC_A,
        OA_BUTTONID_FUNC_B,
        OA_BUTTONID_FS_REW,
        OA_BUTTONID_FS_LISTEN,
        OA_BUTTONID_FS_FF,
        OA_BUTTONID_FUNC_C,
        OA_BUTTONID_MOUSE_L,
        OA_BUTTONID_MOUSE_R,
        OA_BUTTONID_FUNC_D,
        OA_BUTTONID_FUNC_E,
        OA_BUTTONID_INSERT,
        OA_BUTTONID_FS_TOP
    }

    public enum oaFunctionID
    {
        OA_FUNCTIONID_DISABLE,
        OA_FUNCTIONID_FOLDER,
        OA_FUNCTIONID_INDEX,
        OA_FUNCTIONID_DISPLAY,
        OA_FUNCTIONID_PRIORITY,
        OA_FUNCTIONID_RECORDINGMODE,
        OA_FUNCTIONID_MICSENSE,
        OA_FUNCTIONID_VCVA,
        OA_FUNCTIONID_INSERT,
        OA_FUNCTIONID_REV,
        OA_FUNCTIONID_PLAY,
        OA_FUNCTIONID_FF,
        OA_FUNCTIONID_REC,
        OA_FUNCTIONID_STOP,
        OA_FUNCTIONID_NEW,
        OA_FUNCTIONID_REW,
        OA_FUNCTIONID_VOLUMEDOWN,
        OA_FUNCTIONID_VOLUMEUP,
        OA_FUNCTIONID_MUTE,
        OA_FUNCTIONID_FS_REW,
        OA_FUNCTIONID_FS_LISTEN,
        OA_FUNCTIONID_FS_FF,
        OA_FUNCTIONID_MOUSE_L,
        OA_FUNCTIONID_MOUSE_R,
        OA_FUNCTIONID_MOUSE_WHEEL,
        OA_FUNCTIONID_BARCODE,
        OA_FUNCTIONID_APPLICATION,
        OA_FUNCTIONID_FUNC_A,
        OA_FUNCTIONID_FUNC_B,
        OA_FUNCTIONID_FUNC_C,
        OA_FUNCTIONID_FUNC_D,
        OA_FUNCTIONID_FUNC_E,
        OA_FUNCTIONID_FS_TOP
    }

    public enum oaButtonEvent
    {
        OA_EVENT_BUTTON_PUSH,
        OA_EVENT_BUTTON_RELEASE
    }

    public enum oaDeviceEvent
    {
        OA_DEVICE_CONNECT,
        OA_DEVICE_DISCONNECT
    }

    public delegate void OADeviceNotifyEventHandler(oaDeviceEvent eventType, uint deviceHandle);

    public delegate void OAButtonNotifyEventHandler(oaButtonID buttonID, oaFunctionID functionID, oaButtonEvent buttonEvent);

    /// <summary>One attached device; it reports its button presses through OnButtonNotify.</summary>
    public class OADevice
    {
        public event OAButtonNotifyEventHandler OnButtonNotify;

        public string DeviceName { get; set; }
    }

    public interface IOADeviceManager
    {
        /// <summary>Reports devices plugged in or removed.</summary>
        event OADeviceNotifyEventHandler OnDeviceNotify;

        void Initialize();

        void Terminate();

        /// <summary>The device of a handle given by OnDeviceNotify.</summary>
        OADevice GetDevice(uint deviceHandle);
    }

    /// <summary>The device manager; with no device attached it never notifies.</summary>
    public class OADeviceManager : IOADeviceManager
    {
        public event OADeviceNotifyEventHandler OnDeviceNotify;

        public void Initialize()
        {
        }

        public void Terminate()
        {
        }

        public OADevice GetDevice(uint deviceHandle)
        {
            throw new ArgumentOutOfRangeException("deviceHandle", "No Olympus device is attached.");
        }
    }
}
