/*
 * Hands out default audio devices and forwards native log messages to a static logger. Log turns a
 * null-terminated character pointer into a string and dispatches it to the logger method that
 * matches its level code. LogDelegate has the same signature as Log. Disposing with true destroys
 * the factory.
 */
using PELVOVAN.Common;
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;

namespace PELVOVAN.MmWrapper
{
  [Serializable]
  public partial class AudioFactory : IAudioFactory, IDisposable
  {
    private static IPelvovanLog _logger;
    private static AudioFactory.LogDelegate _logDelInstance;
    private static GCHandle _logGCH;
    private static IntPtr _logDelFuncPtr;
    private static unsafe void* _stdcall_logDelFuncPtr;

    static AudioFactory()
    {
      // The log handle starts as an unallocated GCHandle and the function pointer as zero.
      _logGCH = default(GCHandle);
      _logDelFuncPtr = default(IntPtr);
    }

    public virtual IAudioDevice GetDefaultDevice(AudioDeviceTypes type)
    {
      return AudioDevice.GetDefaultDevice(type);
    }

    /// <summary>
    /// Messages are dropped when no logger is set. Only level codes 2 through 6 are forwarded, and
    /// any other code is silently ignored.
    /// </summary>
    private static unsafe void Log(uint level, char* msg)
    {
      if (_logger != null)
      {
        // The string is read from msg up to the first null character.
        string text = new string(msg);
        switch (level)
        {
          case 2:
            _logger.Error(text);
            break;
          case 3:
            _logger.Warn(text);
            break;
          case 4:
            _logger.Info(text);
            break;
          case 5:
            _logger.Debug(text);
            break;
          case 6:
            _logger.Details("NAudioActivity", text);
            break;
        }
      }
    }

    /// <summary>
    /// Only a call with true destroys the factory; with false this does nothing.
    /// </summary>
    protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool A_0)
    {
      if (A_0)
      {
        DestroyFactory();
      }
    }

    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    private unsafe delegate void LogDelegate(uint A_0, char* A_1);
  }
}
