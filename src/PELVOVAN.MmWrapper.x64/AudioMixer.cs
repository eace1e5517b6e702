/*
 * Holds a native mixer pointer and a device name; disposing deletes the native mixer and clears
 * the pointer.
 */
using PELVOVAN.Common;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PELVOVAN.MmWrapper
{
    [Serializable]
    public class AudioMixer : IAudioMixer, IDisposable
    {
        private unsafe CAudioMixer* _mixer;

        private string _name;

        private unsafe void ReleaseMixer()
        {
            CAudioMixer* mixer = _mixer;
            // Clearing the pointer after delete means a repeat call skips the delete.
            if (mixer != null)
            {
                CC.delete(mixer);
                _mixer = null;
            }
        }

        public virtual string DeviceName => _name;

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
        {
            // Passing false leaves the mixer unreleased.
            if (A_0)
            {
                ReleaseMixer();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
