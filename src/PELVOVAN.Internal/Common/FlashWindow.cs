using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Wraps FlashWindowEx. Every public method returns false without calling native code when the
    /// OS major version is below 5.
    /// </summary>
    static class FlashWindow
    {
        #region Private properties

        private static bool IsFlashSupported()
        {
            // FlashWindowEx requires Windows 2000 or later

            return (Environment.OSVersion.Version.Major >= 5);
        }

        #endregion

        #region Public methods

        //
        // This methods starts FLashing the main Windows window indefinitely.
        //
        public static bool Flash(IntPtr handle)
        {
            if (IsFlashSupported())
            {
                // Create the struct describing how to flash the form
                FLASHWINFO fInfo = CreateFlashInfoStruct(handle,
                            (uint)(FLASHW.ALL | FLASHW.TIMERNOFG), UInt32.MaxValue, 0);

                //Flash the form
                return NativeMethods.FlashWindowEx(ref fInfo);
            }

            // Flashing not supported, just return false
            return false;
        }

        /// <summary>
        /// This methods starts Flashing the main Windows window a number of times determent by the parameter
        /// count.
        /// </summary>
        public static bool Flash(IntPtr handle, uint count)
        {
            if (IsFlashSupported())
            {
                // Without TIMERNOFG, flashing stops after count cycles even if the window is
                // activated.
                FLASHWINFO fInfo = CreateFlashInfoStruct(handle,
                            (uint)(FLASHW.ALL), count, 0);

                return NativeMethods.FlashWindowEx(ref fInfo);
            }

            // Flashing not supported, just return false
            return false;
         }

        public static bool Start(Form form)
        {
            if (IsFlashSupported())
            {
                // Reads form.Handle, which creates the native window if it does not exist yet and
                // must run on the form's UI thread.
                FLASHWINFO fInfo = CreateFlashInfoStruct(form.Handle,
                            (uint)(FLASHW.ALL), UInt32.MaxValue, 0);

                return NativeMethods.FlashWindowEx(ref fInfo);
            }

            // Flashing not supported, just return false
            return false;
        }

        public static bool Stop(Form form)
        {
            if (IsFlashSupported())
            {
                // STOP ends any flashing; the count passed here has no effect.
                FLASHWINFO fInfo = CreateFlashInfoStruct(form.Handle,
                                           (uint)(FLASHW.STOP), UInt32.MaxValue, 0);

                return NativeMethods.FlashWindowEx(ref fInfo);
            }

            // Flashing not supported, just return false
            return false;
        }
        #endregion

        #region Private methods

        ///
        /// Creates a Flash Info struct typically used to start flashing the main Windows window.
        ///
        private static FLASHWINFO CreateFlashInfoStruct(IntPtr handle,
            uint flags, uint count, uint timeout)
        {
            //
            // Make the struc always same size as its used from unmanged code
            //
            FLASHWINFO fInfo = new FLASHWINFO();
            // FlashWindowEx checks cbSize against the native struct size, so this must stay the
            // marshalled size of the whole struct.
            fInfo.Size = Convert.ToUInt32(Marshal.SizeOf(fInfo));
            fInfo.Hwnd = handle;
            fInfo.Flags = flags;
            fInfo.Count = count;
            fInfo.Timeout = timeout;

            return fInfo;
        }
        #endregion
    }
}
