/*
 * Defines two sequencing modes, with None as the zero default.
 */
namespace PELVOVAN.FrontendRemote.Extensibility.MessageInspectors
{
  /// <summary>
  /// MessageSequencingStrategy
  /// </summary>
  public enum MessageSequencingStrategy
  {
    None = 0,
    Multiple
  }
}
