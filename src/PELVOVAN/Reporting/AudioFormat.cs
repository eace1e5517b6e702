using System;
using System.Runtime.CompilerServices;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;

namespace PELVOVAN.Reporting
{  
  /// <summary> Describes the audio format </summary>
  [Serializable]
  public sealed class AudioFormat
  {
    /// <summary> The getter/setter for channel </summary>
    public int Channels { get; set; }

    /// <summary> The getter/setter for SamplesPerSecond</summary>
    public int SamplesPerSecond { get; set; }

    /// <summary> The getter/setter for BitsPerSample</summary>
    public int BitsPerSample { get; set; }
  }
}
