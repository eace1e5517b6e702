using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.RichText;
using PELVOVAN.Internal.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DevExpress.Xpf.RichEdit;
using DevExpress.XtraRichEdit;
using DevExpress.XtraRichEdit.API.Native;
using DevExpress.XtraRichEdit.Export;
using DevExpress.XtraRichEdit.Export.Rtf;

namespace PELVOVAN.TextControlAdapters.DXRichEdit
	{
	class DxRichEditAnchorInfo : AnchorInfo
		{

		/// <summary>
		/// DevExpress Range
		/// </summary>
		private DocumentRange mRange;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="anchorInfo">The AnchorInfo from schema.</param>
		/// <param name="textControl">The TextControl</param>
		public DxRichEditAnchorInfo(AnchorInfo anchorInfo, RichEditControl textControl) : base(anchorInfo)
			{
			Range = textControl.Document.CreateRange(anchorInfo.Position.Start, anchorInfo.Position.Length);
			}
		/// <summary>
		/// textControllength is added to the stored start, so stored positions are taken as
		/// relative to this control and shifted by the length of the text before it.
		/// </summary>
		public DxRichEditAnchorInfo(AnchorInfo anchorInfo, RichEditControl textControl, int textControllength) : base(anchorInfo)
			{
			this.TextControlName = textControl.Name;
			Range = textControl.Document.CreateRange(anchorInfo.Position.Start + textControllength, anchorInfo.Position.Length);
			}

		public DxRichEditAnchorInfo(AnchorInfo anchorInfo, RichEditControl textControl, DocumentRange range) : base(anchorInfo)
			{
			this.TextControlName = textControl.Name;
			Range = range;
			}
		/// <summary>
		/// Get/Set DevExpress Range.
		/// </summary>
		public DocumentRange Range
			{
			get
				{
				return mRange;
				}

			set
				{
				mRange = value;
				}
			}

		/// <summary>
		/// Returns AnchorInfo from DevExpress Range
		/// </summary>
		public AnchorInfo BaseInfo
			{

			get
				{
				TextRangeBase textRange = new TextRangeBase();
				textRange.Start = Range.Start.ToInt();
				textRange.End = Range.End.ToInt();
				// Reading BaseInfo overwrites this object's Position with the current range before
				// copying, so each read reflects the range after any edits.
				this.Position = textRange;

				return new AnchorInfo(this);
				}
			}
		}

	/// <summary>
	/// Utility class for supporting TextControl actions.
	/// </summary>
	static class RichEditExtension
		{

		/// <summary>
		/// Returns Document Text which is compliant with PELVOVAN.
		/// </summary>
		/// <param name="document"></param>
		/// <returns></returns>
		public static string GetPelvovanCompliantText(this Document document)
			{
			// Length minus one leaves out the final paragraph mark the editor always holds, so the
			// text matches the tool's own counting.
			DocumentRange entireDocumentRange = document.CreateRange(document.Range.Start, document.Range.Length-1);
			var strEntireDocText = GetPelvovanCompliantText(document, entireDocumentRange);
			return strEntireDocText;
			}

		/// <summary>
		/// Returns Document Text offset which is compliant with PELVOVAN.
		/// </summary>
		/// <param name="document"></param>
		/// <param name="docPosition"></param>
		/// <returns></returns>
		public static int GetCharacterPosition(this Document document, DocumentPosition docPosition)
			{
			// The offset is the compliant text length from document start to the position, not the
			// raw editor position; fields and tabs can make the two differ.
			DocumentRange docRange = document.CreateRange(0, docPosition.ToInt());
			var offset = GetPelvovanCompliantTextLength(document, docRange);
			return offset;
			}

		/// <summary>
		/// Returns character length which is compliant with PELVOVAN.
		/// </summary>
		/// <param name="txtMrgDocument"></param>
		/// <param name="range"></param>
		/// <returns></returns>
		public static int GetPelvovanCompliantTextLength(this Document txtMrgDocument, DocumentRange range)
			{
			string docText = txtMrgDocument.GetPelvovanCompliantText(range);
			return (docText.Length);
			}
		/// <summary>
		/// This method does the same work as DevExpress Document.FindAll(string search text) method, 
		/// which returns the occurrences of the search text.
		/// This method also escapes, if a search text difference is there only in white spaces.
		/// </summary>
		/// <param name="doc">Document</param>
		/// <param name="searchText">Search Text</param>
		/// <returns>Occurrence of search text in string.</returns>
		public static DocumentRange[] FindEx(this Document doc, string searchText)
			{
			List<DocumentRange> docRangesToReturn = new List<DocumentRange>();
			// Splits the search text at every line or paragraph break so each line can be found
			// separately; the pieces must match in order with only breaks between them.
			List<String> searchTexts = Regex.Split(searchText, "\r|\v|\f|\x1E|\x85|\u2028|\u2029|\r\n|\n", RegexOptions.Multiline).ToList();

			// Empty pieces from adjacent breaks would match everywhere, so they are dropped. If
			// nothing remains, blockInfo is empty and Aggregate below throws.
			searchTexts.RemoveAll(string.IsNullOrEmpty);
			List<TextBlockLocationInfo> blockInfo =
			searchTexts.Select(a => new TextBlockLocationInfo { SearchText = a, ItemLocations = doc.FindAll(a, SearchOptions.CaseSensitive) }).ToList();

			//If the search string contains only single line split text.
			if (blockInfo.Count == 1)
				{
				return blockInfo[0].ItemLocations;
				}

			// The least frequent line is the anchor; each of its hits is tried, and the other
			// lines are matched to the nearest hit before or after it.
			var maxTextInArray = blockInfo.Aggregate(GetLessFrequent);
			var maxTextIndex = blockInfo.IndexOf(maxTextInArray);
			PELVOVANContainer.CurrentLog.Info(String.Format("Searchtext with maximum occurences : {0} has {1} occurences",
			maxTextInArray.SearchText, maxTextInArray.ItemLocations.Length));
			for (int i = 0; i < maxTextInArray.ItemLocations.Length; i++)
				{

				var docRangesInfo = new List<Tuple<string, DocumentRange>>();

				// Keep only search occurences that end before the occurunce i 
				for (int j = 0; j < maxTextIndex; j++)
					{
					var itemLocationsPrev = blockInfo[j].ItemLocations.ToList();
					// Keeps only hits of the earlier line that end before the anchor hit starts,
					// then picks the closest one.
					itemLocationsPrev.RemoveAll(a => a.End.ToInt() > maxTextInArray.ItemLocations[i].Start.ToInt());
					// With no hit before, this anchor hit cannot begin a full match, so the search
					// for earlier lines stops.
					if (itemLocationsPrev.Count == 0)
						break;

					var inbetweenRange = itemLocationsPrev.Aggregate(
					(a, b) => (maxTextInArray.ItemLocations[i].Start.ToInt() - a.End.ToInt()
					<= maxTextInArray.ItemLocations[i].Start.ToInt() - b.End.ToInt()) ? a : b);
					docRangesInfo.Add(new Tuple<string, DocumentRange>(blockInfo[j].SearchText, inbetweenRange));
					}

				// If occurences are matching then process occurrences after the currently processing occurence.
				if (docRangesInfo.Count >= maxTextIndex)
					{
					docRangesInfo.Add(new Tuple<string, DocumentRange>(maxTextInArray.SearchText, maxTextInArray.ItemLocations[i]));

					//Locate the occurrences after the occurence i.
					for (int j = maxTextIndex + 1; j < blockInfo.Count; j++)
						{
						var itemLocationsNext = blockInfo[j].ItemLocations.ToList();
						itemLocationsNext.RemoveAll(a => a.Start.ToInt() < maxTextInArray.ItemLocations[i].End.ToInt());
						if (itemLocationsNext.Count == 0)
							break;

						var inbetweenRange = itemLocationsNext.Aggregate(
							(a, b) => (a.Start.ToInt() - maxTextInArray.ItemLocations[i].End.ToInt()
							<= b.Start.ToInt() - maxTextInArray.ItemLocations[i].End.ToInt()) ? a : b);
						docRangesInfo.Add(new Tuple<string, DocumentRange>(blockInfo[j].SearchText, inbetweenRange));
						}

					// A match needs one range per search line, in order.
					if (docRangesInfo.Count >= blockInfo.Count)
						{
						var docExportOptions = new PlainTextDocumentExporterOptions();
						docExportOptions.Encoding = System.Text.Encoding.UTF8;
						docExportOptions.ExportBulletsAndNumbering = false;
						docExportOptions.ExportHiddenText = false;
						// Hidden text, bullets and a final paragraph mark would change the gap
						// text and make the break-only test fail.
						docExportOptions.ExportFinalParagraphMark = DevExpress.XtraRichEdit.Export.PlainText.ExportFinalParagraphMark.Never;

						bool allGapsAreBreaks = true;
						for (int k = 1; k < docRangesInfo.Count; k++)
							{
							DocumentRange textInbetweenRange = doc.CreateRange(docRangesInfo[k - 1].Item2.End,
							docRangesInfo[k].Item2.Start.ToInt() - docRangesInfo[k - 1].Item2.End.ToInt());
							var textInbetween = doc.GetText(textInbetweenRange, docExportOptions);
							// The gap between neighbouring pieces is tested here. A match is rejected
							// when a gap is not made only of breaks, or is only form feeds. The range
							// is added once, after every gap has passed.
							if (!(Regex.Match(textInbetween, "^[\r\n\v\f\x1E\x85\u2028\u2029]+$")).Success ||
							(Regex.Match(textInbetween, "^[\f]+$")).Success)
								{
								allGapsAreBreaks = false;
								break;
								}
							}
						if (allGapsAreBreaks)
							{
							var docRange = docRangesInfo.First().Item2.Start;
							docRangesToReturn.Add(doc.CreateRange(docRange, docRangesInfo.Last().Item2.End.ToInt() - docRange.ToInt()));
							}
						}
					}

				}
			return docRangesToReturn.ToArray();
			}

		/// <summary>
		/// Fields are cut at their bounds: inside one field the rich text is used. A start inside a
		/// field adds that field's result from the start onward. An end inside a field adds plain
		/// text from the result start to the end. The body between is exported as rich text.
		/// </summary>
		public static String GetPelvovanCompliantText(this DevExpress.XtraRichEdit.API.Native.Document document, DevExpress.XtraRichEdit.API.Native.DocumentRange range)
			{
			var finalText = string.Empty;
			var prefixText = string.Empty;
			var startPosition = range.Start.ToInt();
			var endPosition = range.End.ToInt();
			var startRangeInField = document.Fields.FirstOrDefault(a => a.Range.Contains(range.Start));
			var endRangeInField = document.Fields.FirstOrDefault(a => a.Range.Contains(range.End));

			// The whole range is inside one field, so the field logic below is skipped.
			if (startRangeInField != null && (startRangeInField == endRangeInField))
				{
				return GetRichText(document, range);
				}

			if ((startRangeInField != null) && (startRangeInField.Range.Start < range.Start))
				{
				if (range.Start < startRangeInField.ResultRange.End)
					{
					var length = startRangeInField.ResultRange.End.ToInt() - range.Start.ToInt();
					DocumentRange prefixRange = document.CreateRange(range.Start, length);
					prefixText = GetRichText(document, prefixRange);
					}
				// The rest of the field containing the start is skipped; its shown part is already
				// in prefixText.
				startPosition = startRangeInField.Range.End.ToInt();
				}

			if (endRangeInField != null)
				{
				if (range.End > endRangeInField.ResultRange.Start)
					{
					DocumentRange suffixrange = document.CreateRange(endRangeInField.ResultRange.Start, range.End.ToInt() - endRangeInField.ResultRange.Start.ToInt());
					finalText = document.GetText(suffixrange);
					}
				// The body ends where the field holding the end begins, so that field is not
				// counted twice.
				endPosition = endRangeInField.Range.Start.ToInt();
				}

			DocumentRange entireBodyRange = document.CreateRange(startPosition, endPosition - startPosition);
			var strEntireDoc = GetRichText(document, entireBodyRange);

			return prefixText + strEntireDoc + finalText;

			}

		private static String GetRichText(this DevExpress.XtraRichEdit.API.Native.Document document, DevExpress.XtraRichEdit.API.Native.DocumentRange range)
			{
			var exporterOptions = new RtfDocumentExporterOptions()
				{
				ExportFinalParagraphMark = DevExpress.XtraRichEdit.Export.Rtf.ExportFinalParagraphMark.SelectedOnly
				};

			exporterOptions.ExportTheme = false;

			var rtf = document.GetRtfText(range, exporterOptions);

			if (string.IsNullOrEmpty(rtf))
				{
				return string.Empty;
				}

			var rtfParser = new RtfParser(rtf)
				{
				ShowTableRowDelimiter = false,
				ImageReplacementString = string.Empty
				};

			// Tabs count as "▼" to keep one character per tab in the tool's counting.
			var str = rtfParser.PlainText.Replace("\t", "▼");

			// A trailing "\r" may be a paragraph mark the exporter added, not one in the range.
			// This is checked only when the range does not reach the document's last paragraph.
			if (str.EndsWith("\r"))
				{
				if (range.End.ToInt() < document.Range.End.ToInt() - 1)
					{
					if (range.Length == 1)
						{
						// A one-character range ending in a paragraph mark stands as one "▼"
						// character.
						str = "▼";
						}
					else
						{
						DocumentRange range1 = document.CreateRange(range.Start, range.Length - 1);
						rtf = document.GetRtfText(range1, exporterOptions);
						rtfParser = new RtfParser(rtf)
							{
							ShowTableRowDelimiter = false,
							ImageReplacementString = string.Empty
							};
						// The range is exported again one character shorter. If the text differs,
						// the last character really was in the range, yet the trailing "\r" is
						// still removed.
						if (!(str.Equals((rtfParser.PlainText.Replace("\t", "▼")))))
							{
							str = str.Remove(str.Length - 1);
							}
						}
					}
				}
			return str;
			}

		/// <summary>
		/// Compares two objects and returns object which has a smaller size of range array.
		/// </summary>
		/// <param name="first">First option</param>
		/// <param name="second">Second option</param>
		/// <returns></returns>
		private static TextBlockLocationInfo GetLessFrequent(TextBlockLocationInfo first, TextBlockLocationInfo second)
			{
			// Ties keep the first, so among equally rare lines the earliest is the anchor.
			if (second.ItemLocations.Length >= first.ItemLocations.Length)
				{
				return first;
				}
			return second;
			}

		/// <summary>
		/// Represents search text from SearchPattern and array of document ranges where search text is found.
		/// </summary>
		class TextBlockLocationInfo
			{
			private string _searchText;
			private DocumentRange[] _itemLocations;

			public string SearchText
				{
				get
					{
					return _searchText;
					}

				set
					{
					_searchText = value;
					}
				}

			public DocumentRange[] ItemLocations
				{
				get
					{
					return _itemLocations;
					}

				set
					{
					_itemLocations = value;
					}
				}
			}
		}
	}
