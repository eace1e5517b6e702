/*
 * Writes dump indentation: five spaces per level, none for zero or negative.
 */
using System.IO;

namespace PELVOVAN.Internal.Common.SapiBlobs
{
	abstract class Utils
	{
		protected Utils()
		{
		}

		public static void Indent(int indent, TextWriter textWriter)
		{
			for (int i = 0; i < indent; i++)
			{
				textWriter.Write("     ");
			}
		}
	}
}
