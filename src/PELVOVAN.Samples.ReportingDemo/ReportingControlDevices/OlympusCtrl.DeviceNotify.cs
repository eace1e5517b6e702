using System;
using ReportingControlDevices.Interfaces;
using interop.OlyAudCom;

namespace ReportingControlDevices
{
    public partial class OlympusCtrl : IOlympusCtrl
    {
        /// <summary>
        /// Starts the device manager session; devices and their buttons are then reported through
        /// DeviceManager_OnDeviceNotify and Device_OnButtonNotify.
        /// </summary>
        public OlympusCtrl()
        {
            ioaDevManager = deviceManager;
            ioaDevManager.OnDeviceNotify += DeviceManager_OnDeviceNotify;
            ioaDevManager.Initialize();
        }

        /// <summary>
        /// A plugged-in device becomes the device whose buttons are reported; a removed one is
        /// dropped.
        /// </summary>
        public void OnDeviceNotify(oaDeviceEvent eventType, uint deviceHandle)
        {
            switch (eventType)
            {
                case oaDeviceEvent.OA_DEVICE_CONNECT:
                    device = deviceManager.GetDevice(deviceHandle);
                    device.OnButtonNotify += Device_OnButtonNotify;
                    NumberOfDevices++;
                    break;
                case oaDeviceEvent.OA_DEVICE_DISCONNECT:
                    if (device != null)
                    {
                        device.OnButtonNotify -= Device_OnButtonNotify;
                        device = null;
                    }
                    if (NumberOfDevices > 0)
                    {
                        NumberOfDevices--;
                    }
                    break;
            }
        }
    }
}
