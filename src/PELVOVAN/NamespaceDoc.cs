using System.Runtime.CompilerServices;

namespace PELVOVAN
{
  /// <summary> Access to speech transcription components </summary>
  [CompilerGenerated]
  internal class NamespaceDoc
  {
  }
}
