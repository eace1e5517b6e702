using System;
using System.IO;
using System.Runtime.CompilerServices;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Reporting
{
  /// <summary>
  /// Encapsulates information about a wav audio file used for reporting
  /// audio input.
  /// </summary>
  public sealed class DictationAudioFile : IAudioEndpoint
  {
    #region fields

    /// <summary>
    /// The device name of the audio file
    /// </summary>
    private string _name;

    /// <summary>
    /// The name of the audio file
    /// </summary>
    private string _description;

    /// <summary>
    /// The audio format of the audio file
    /// </summary>
    private AudioFormat _format;

    #endregion fields

    #region constructors

    /// <summary>
    /// Initializes a new instance of the DictationAudioFile class.
    /// </summary>
    /// <param name="path">The full path to the wav file.</param>
    public DictationAudioFile(string path)
    {
      // A null result means the path could not be resolved to a wav file, which is reported as an
      // unsuitable device.
      string path2Wav = Internal.Core.AudioInputDefinition.GetWavPath(path);

      #region Make sure the file exists
      if (path2Wav == null)
      {
        throw new PELVOVANAudioDeviceException(AudioDeviceExceptionReasons.NotSuitable, path, string.Empty, DeviceTypes.AudioInputFile);
      }
      #endregion Make sure the file exists

      // Make sure our name is initialized to the file path in case the file
      // is not accessible.
      Name = path;
      Format = new AudioFormat();

      byte[] wavData = null;

      try
      {
        wavData = System.IO.File.ReadAllBytes(path2Wav);
      }
      catch (Exception e)
      {
        PELVOVANContainer.CurrentLog.Error(string.Format("Could not access the specified audio file {0}. Error {1}", path2Wav, e.Message));
        // Description is still null at this point, because it is only assigned once the audio has
        // parsed.
        throw new PELVOVANAudioDeviceException(AudioDeviceExceptionReasons.NotAvailable, Name, Description, DeviceTypes.AudioInputFile, e);
      }

      SpeechDocumentAudio sa = null;

      try
      {
        // A parse failure means the file is not usable audio, so it is reported as unsuitable
        // rather than unavailable.
        sa = new SpeechDocumentAudio(wavData);
      }
      catch (Exception sae)
      {
        throw new PELVOVANAudioDeviceException(AudioDeviceExceptionReasons.NotSuitable, Name, Description, DeviceTypes.AudioInputFile, sae);
      }

      Format.Channels = sa.Format.Channels;
      Format.SamplesPerSecond = sa.Format.SampleRate;
      Format.BitsPerSample = sa.Format.BitsPerSample;
      // Setting Description last means a fully initialized object always has both name and
      // description equal to the given path.
      Description = path;
    }

    #endregion constructors

    #region properties

    /// <summary> Gets or sets the friendly name of the file </summary>
    public string Name
    {
      get
      {
        return _name;
      }

      internal set
      {
        _name = value;
      }
    }

    /// <summary> Gets or sets textual description of this device </summary>
    public string Description
    {
      get
      {
        return _description;
      }

      internal set
      {
        _description = value;
      }
    }

    /// <summary> Gets or sets audio format used by this device </summary>
    public AudioFormat Format
    {
      get
      {
        return _format;
      }

      internal set
      {
        _format = value;
      }
    }

    #endregion properties
  }
}
