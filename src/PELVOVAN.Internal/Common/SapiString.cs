/*
 * Wraps a string, exposing its length and a ToString that turns each vertical-tab character into a
 * newline while leaving all other characters unchanged.
 */
namespace PELVOVAN.Internal.Common
{
    internal class SapiString
    {
        public SapiString(string s)
        {
            text = s;
        }

        public int Length
        {
            get
            {
                return text.Length;
            }
        }

        public override string ToString()
        {
            return text.Replace('\n', '\n').Replace('\x0B', '\n');
        }

        private readonly string text;
    }
}
