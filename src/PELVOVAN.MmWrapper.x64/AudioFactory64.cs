/*
 * Looks up default audio devices and routes native log messages, each a numeric level plus a
 * null-terminated character string, to a shared static IPelvovanLog. Static fields hold the
 * logging delegate, its GC handle and function pointers, and the static constructor resets the
 * handle and pointer to defaults. Dispose() calls Dispose(true), which releases native resources,
 * then suppresses finalization.
 */
using PELVOVAN.Common;
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace PELVOVAN.MmWrapper
{
    [Serializable]

    public partial class AudioFactory : IAudioFactory, IDisposable

    {

        /// <summary>
        /// Signature matches Log: a numeric level and a pointer to null-terminated characters.
        /// </summary>
        private unsafe delegate void LogDelegate(uint A_0, char* A_1);



        private static IPelvovanLog _logger;



        private static LogDelegate _logDelInstance;



        private static GCHandle _logGCH;



        private static nint _logDelFuncPtr;



        private unsafe static void* _stdcall_logDelFuncPtr;



        public virtual IAudioDevice GetDefaultDevice(AudioDeviceTypes type)

        {

            return AudioDevice.GetDefaultDevice(type);

        }



        private unsafe static void Log(uint level, char* msg)

        {

            // Messages are dropped while no logger is set.
            if (_logger != null)

            {

                // Copies characters up to the first null, so msg must point to a terminated
                // string.
                string text = new string(msg);

                switch (level)

                {

                    // Level 6 goes to Details under "NAudioActivity"; other unlisted levels, such
                    // as 1 or 7, fall through and are ignored.
                    default:

                        if (level != 6)

                        {

                            break;

                        }

                        _logger.Details("NAudioActivity", text);

                        break;

                    case 2u:

                        _logger.Error(text);

                        break;

                    case 3u:

                        _logger.Warn(text);

                        break;

                    case 4u:

                        _logger.Info(text);

                        break;

                    case 5u:

                        _logger.Debug(text);

                        break;

                }

            }

        }



        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)

        {

            // Native resources are released only on explicit disposal; false does nothing.
            if (A_0)

            {

                ReleaseNativeResources();

            }

        }



        public void Dispose()

        {

            Dispose(true);

            GC.SuppressFinalize(this);

        }



        static unsafe AudioFactory()

        {

            _logGCH = default(GCHandle);

            _logDelFuncPtr = default(nint);

        }
    }
}
