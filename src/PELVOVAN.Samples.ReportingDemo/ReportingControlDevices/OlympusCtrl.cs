/*
 * Connects an audio device interop library to the application. Device notifications are handed to
 * a delegate that runs asynchronously. Button notifications are turned into a small set of
 * transport events raised through OlympusButtonEvent. A button name and an event name are joined
 * into one string and matched against fixed pairs, so only those pairs produce events. The device
 * manager and current device are static and shared by all instances. Dispose terminates the
 * instance manager and clears the shared device.
 */
using System;
using System.Windows.Forms;
using ReportingControlDevices.Interfaces;
using interop.OlyAudCom;

namespace ReportingControlDevices
{
    public partial class OlympusCtrl : IOlympusCtrl
    {
        #region Private Member Fields

        private bool _recordingIndicator;
        private bool _playbackIndicator;
        /// <summary>
        /// Terminated and cleared by Dispose(bool); when it is null, that step does nothing.
        /// </summary>
        private IOADeviceManager ioaDevManager;

        #endregion

        #region Public Member Fields

        public bool PlayAndRecordToggleModeOn { get; set; }
        public int NumberOfDevices { get; set; }

        public bool RecordingIndicator
        {
            get { return _recordingIndicator; }
            set { _recordingIndicator = value; }
        }

        public bool PlaybackIndicator
        {
            get { return _playbackIndicator; }
            set { _playbackIndicator = value; }
        }

        #endregion

        #region Device Type Information

        /// <summary>
        /// Structure for containing DLL Information
        /// </summary>
        public class DllInfo
        {
            /// <summary>
            /// Captures location and version strings once; the private setters keep each instance
            /// unchanged after construction.
            /// </summary>
            public DllInfo(string folder, string fileName,
                           string fileVersion, string productVersion)
            {
                this.Folder = folder;
                this.FileName = fileName;
                this.FileVersion = fileVersion;
                this.ProductVersion = productVersion;
            }

            public string Folder { get; private set; }
            public string FileName { get; private set; }
            public string FileVersion { get; private set; }
            public string ProductVersion { get; private set; }
        }

        #endregion

        /// <summary>
        /// Reads the shared static device, so every instance reports the same name; returns an
        /// empty string rather than throwing while no device is held.
        /// </summary>
        public string DeviceTypeName
        {
            get
            {
                if (device == null)
                {
                    return String.Empty;
                }
                return device.DeviceName;
            }
        }

        /// <summary>
        /// Completion callback for BeginInvoke: the delegate arrives in AsyncState, and EndInvoke
        /// on it finishes the asynchronous call and rethrows any exception the call raised.
        /// </summary>
        public static void DeviceNotifyCallback(IAsyncResult ar)
        {
            DeviceNotifyDelegate callBack = (DeviceNotifyDelegate)ar.AsyncState;
            callBack.EndInvoke(ar);
        }

        public static void ButtonNotifyCallback(IAsyncResult ar)
        {
            ButtonNotifyDelegate callBack = (ButtonNotifyDelegate)ar.AsyncState;
            callBack.EndInvoke(ar);
        }

        //
        // Call from the Olympus SDK when a device is plugged in and sends
        // notification of such
        public void DeviceManager_OnDeviceNotify(oaDeviceEvent eventType, uint deviceHandle)
        {
            // invoke it using a thread to guarantee that it won't obstruct or dead lock the SDK
            DeviceNotifyDelegate callBack = OnDeviceNotify;
            // Passing the delegate itself as state lets the static callback recover it and call
            // EndInvoke; the SDK thread returns at once instead of waiting for OnDeviceNotify.
            callBack.BeginInvoke(eventType, deviceHandle, new AsyncCallback(DeviceNotifyCallback), callBack);
        }

        //
        // Call from the Olympus SDK when a button event
        // notification of such
        public void Device_OnButtonNotify(oaButtonID buttonID, oaFunctionID functionID, oaButtonEvent buttonEvent)
        {
            // Runs synchronously on the calling thread, unlike device notifications.
            OnButtonNotify(buttonID, functionID, buttonEvent);
        }

        public void OnButtonNotify(oaButtonID buttonID, oaFunctionID functionID, oaButtonEvent buttonEvent)
        {
            // Get the button pressed or realeased.
            ButtonConstant bc = new ButtonConstant();
            // For example, a button name of REC and an event name of ON give "REC ON", the key the
            // switch below matches; any pair not listed there is ignored.
            string btnName = bc.GetButtonName(buttonID) + ' ' + bc.GetEventName(buttonEvent);
            // Copying the event to a local keeps the null check and the call on the same delegate
            // even if a subscriber detaches in between; with no subscribers nothing is translated.
            EventHandler<OlympusButtonEventArgs> handler = OlympusButtonEvent;
            if (handler == null)
            {
                return;
            }

            switch (btnName)
            {
                case "REC ON":  
                    handler(this, new OlympusButtonEventArgs { EventId = OlympusEventId.Record });
                    break;
                 case "PLAY ON": 
                    handler(this, new OlympusButtonEventArgs { EventId = OlympusEventId.Play });
                    break;
                case "FF ON":   
                    handler(this, new OlympusButtonEventArgs { EventId = OlympusEventId.FastForward });
                    break;
                // Both the REW and REV spellings map to rewind.
                case "REW ON":  
                case "REV ON":  
                    handler(this, new OlympusButtonEventArgs { EventId = OlympusEventId.FastRewind });
                    break;
                // Releasing any transport button, or pressing STOP, yields Stop, so releasing
                // PLAY, FF, REW, REV or REC ends the action its press started.
                case "PLAY OFF":
                case "FF OFF":
                case "REW OFF":
                case "REV OFF":
                case "REC OFF":
                case "STOP ON":
                    handler(this, new OlympusButtonEventArgs { EventId = OlympusEventId.Stop });
                    break;
                 default:
                    break;
            }
        }

        public event EventHandler<OlympusButtonEventArgs> OlympusButtonEvent;

        #region IDisposable Members

        /// <summary>
        /// The finalizer path runs the same cleanup as Dispose, since Dispose(bool) does not branch
        /// on its flag.
        /// </summary>
        ~OlympusCtrl()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is skipped.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (ioaDevManager != null)
                {
                    ioaDevManager.Terminate();
                }
            }
            catch (Exception e)
            {
                // Errors from Terminate are shown to the user rather than rethrown, and the
                // finally still clears the reference, so a later Dispose will not call Terminate
                // again.
                MessageBox.Show(e.Message);
            }
            finally
            {
                ioaDevManager = null;
            }

            if (device != null)
            {
                try
                {
                    device = null;
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                finally
                {
                    // device is static, so this clears it for every instance, after which
                    // DeviceTypeName returns an empty string.
                    device = null;
                }
            }
        }

        #endregion

        #region Method Calling delegate

        /// <summary>
        /// Matches the OnButtonNotify signature and is the type ButtonNotifyCallback casts its
        /// state to.
        /// </summary>
        private delegate void ButtonNotifyDelegate(oaButtonID buttonID,
                                                        oaFunctionID functionID, oaButtonEvent buttonEvent);

        /// <summary>
        /// Signature of OnDeviceNotify, which DeviceManager_OnDeviceNotify invokes asynchronously.
        /// </summary>
        public delegate void DeviceNotifyDelegate(oaDeviceEvent eventType, uint deviceHandle);

        #endregion

        #region Olympus Automate Object Members

        /// <summary>
        /// Created once when the type initializes and shared across all instances.
        /// </summary>
        private static OADeviceManager deviceManager = new OADeviceManager();
        private static OADevice device = null;

        #endregion
    }
}
