namespace PELVOVAN.Internal.Core
{
    internal sealed partial class SoundControl
    {
        /// <summary>
        /// Stand-in for the hidden-string accessor of this class: gives back its key as text.
        /// </summary>
        private static string i(string key)
        {
            return key;
        }
    }
}
