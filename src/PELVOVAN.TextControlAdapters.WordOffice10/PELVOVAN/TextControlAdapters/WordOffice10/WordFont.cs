/*
 * Plain holder of font attributes, each of which can be null.
 */
namespace PELVOVAN.TextControlAdapters.WordOffice10
{
	class WordFont
	{
		public bool? IsBold { get; set; }
		public bool? IsItalic { get; set; }
		public bool? IsUnderline { get; set; }
		public float? Size { get; set; }
		public string Name { get; set; }
	}
}
