using System;
using PELVOVAN.Internal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core;

namespace PELVOVAN
{
  /// <summary>
  /// Playback options for text to speech
  /// </summary>
  public sealed class PlaybackOptions
  {
    /// <summary> The core playback options </summary>
    private readonly Internal.Core.PlaybackOptions _options; 

    /// <summary>
    /// Initializes a new instance of the PlaybackOptions class with user defined
    /// values.
    /// </summary>
    /// <param name="options">Core playback options.</param>
    internal PlaybackOptions(Internal.Core.PlaybackOptions options)
    {
      _options = options;
    }

    /// <summary>
    /// Gets or sets flag synchronizing playback with text cursor
    /// </summary>
    public bool SynchronizeWithTextCursor
    {
      get
      {
        return _options.SynchronizeWithTextCursor;
      }
      set
      {
        try
        {
          PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("SynchronizeWithTextCursor:=(" + value + ")");
          _options.SynchronizeWithTextCursor = value;
        }
        catch (PELVOVANExceptionBase e)
        {
          // Internal exceptions are translated so callers only see public exception types.
          throw ObjectConverter.ConvertInternalExceptionToPublic(e);
        }
        catch (Exception e)
        {
          PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
          throw;
        }
      }
    }

    /// <summary>
    /// Gets or sets audio backspace interval (in milliseconds)
    /// </summary>
    public UInt64 AudioBackspaceInterval
    {
      get
      {
        // Fractional milliseconds are truncated by the cast; for example 1500.7 ms reads back as
        // 1500.
        return (ulong)(_options.AudioBackspaceInterval.TotalMilliseconds);
      }
      set
      {
        try
        {
          PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("AudioBackspaceInterval:=(" + value + ")");
          // FromMilliseconds takes a double, so very large values lose precision and values past
          // TimeSpan's range throw OverflowException, which is logged and rethrown unchanged.
          _options.AudioBackspaceInterval = TimeSpan.FromMilliseconds(value);
        }
        catch (PELVOVANExceptionBase e)
        {
          throw ObjectConverter.ConvertInternalExceptionToPublic(e);
        }
        catch (Exception e)
        {
          PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
          throw;
        }
      }
    }

    /// <summary>
    /// Gets or sets playback speed
    /// </summary>
    public float PlaybackSpeed
    {
      get
      {
        return _options.PlaybackSpeed;
      }
      set
      {
        try
        {
          PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("PlaybackSpeed:=(" + value + ")");
          _options.PlaybackSpeed = value;
        }
        catch (PELVOVANExceptionBase e)
        {
          // all exceptions from the internals should be derived from PELVOVANExceptionBase
          // So let's make sure they're sensible for external users. 
          throw ObjectConverter.ConvertInternalExceptionToPublic(e);
        }
        catch (ArgumentException aex)
        {
          // The core rejects out-of-range speeds with ArgumentException, which is reported to
          // callers as an out-of-range invalid argument. This clause must follow the
          // PELVOVANExceptionBase clause and precede the general one.
          throw new Exceptions.PELVOVANInvalidArgumentException(aex.Message, Exceptions.InvalidArgumentExceptionReasons.OutOfRange, null);
        }
        catch (Exception e)
        {
          PELVOVANContainer.CurrentLog.Error("Unexpected Exception", e);
          throw;
        }
      }
    }
  }

  /// <summary> Defines a length of audio, identified by it's start and end point </summary>
  public sealed class Range
  {
    /// <summary> Start position of the range </summary>
    private Int64 _start;

    /// <summary> End position of the range </summary>
    private Int64 _end;

    /// <summary> Getter/setter for range start </summary>
    public Int64 Start
    {
      get { return _start; }
      set { _start = value; }
    }

    /// <summary> Getter/setter for range end </summary>
    public Int64 End
    {
      get { return _end; }
      set { _end = value; }
    }


  /// <summary>
  /// Start and End are not checked against each other, so a range may end before it starts.
  /// </summary>
  public Range() {}
  }
}
