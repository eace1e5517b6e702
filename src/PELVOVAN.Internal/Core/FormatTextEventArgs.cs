/*
 * Event arguments carrying a TextFormatting value, which is set through the Format property after
 * parameterless construction.
 */
namespace PELVOVAN.Internal.Core
{
    internal class FormatTextEventArgs : System.EventArgs
    {

        private TextFormatting format;


        public FormatTextEventArgs() { }

        public TextFormatting Format
        {
            get { return this.format; }
            set { this.format = value; }
        }
    }
}
