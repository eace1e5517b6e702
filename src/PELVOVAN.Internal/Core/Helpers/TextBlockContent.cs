/*
 * Parses a block of rich or plain text bytes, finds the anchors in its plain text one at a time,
 * turns each into a field in the underlying data, and records its key, id, default content and
 * text range. ProcessTextBlock sets Text, Anchors, DataFormat and the data returned by GetData, so
 * it must run before those are read or GetAnchorId is called. After each anchor is converted, the
 * updated bytes are parsed again, so the next anchor search works on text where earlier anchors
 * are already replaced. Two private static helpers render a string into a cropped WPF bitmap and
 * encode that bitmap as PNG.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.RichText;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Interfaces;

namespace PELVOVAN.Internal.Core.Helpers
{
    internal class TextBlockContent
    {
        public TextBlockContent()
            : base()
        {
        }

        public string Text { get; private set; }

        public List<AnchorInfo> Anchors { get; private set; }

        public string DataFormat { get; private set; }

        /// <summary>
        /// Only an anchor given as a JSON-like string with an "id" property first, followed by at
        /// least one more property, is looked up. The captured id is compared with each anchor's
        /// Key, not its Id. For example, {"id":"a1","x":1} returns the Guid of the anchor keyed
        /// "a1". A plain key, {"id":"a1"} with no second property, or an unknown key all return
        /// Guid.Empty. Anchors is null until ProcessTextBlock has run.
        /// </summary>
        public Guid GetAnchorId(string anchor)
        {
            // To support forms the anchor can come in as JSON, if it does try and parse it to find the id
            Match strippedAnchor = Regex.Match(anchor, @"^\{""id"":""(.*?)"",.*\}$", RegexOptions.IgnoreCase);
            if (strippedAnchor.Success && strippedAnchor.Groups.Count > 1)
            {
                var pos = Anchors.Find(c => c.Key == strippedAnchor.Groups[1].Value);
                if (pos != null)
                {
                    return pos.Id;
                }
            }

            return Guid.Empty;
        }

        /// <summary>
        /// Returns the working buffer: the input bytes until the first anchor is converted, then
        /// the output of the latest conversion, and null before ProcessTextBlock runs.
        /// </summary>
        public byte[] GetData()
        {
            return _data;
        }


        public void ProcessTextBlock(byte[] data, TextControlAttributes attributes)
        {
            // A null ImageReplacementString is normalized to empty, so the first parser and every
            // re-created parser get the same non-null setting.
            string imageReplPlaceholder = attributes.ImageReplacementString ?? string.Empty;
            Anchors = new List<AnchorInfo>();
            RtfParser contentParser = new RtfParser(data)
            {
                ImageReplacementString = imageReplPlaceholder
            };
            // The format is taken from the original input, before any anchor conversion changes
            // the bytes.
            DataFormat = contentParser.IsPlainText ? DataFormats.Text : DataFormats.Rtf;
            _data = data;

            // Each pass handles exactly one anchor, so the loop only ends once
            // ConvertAnchorToField has removed every anchor that DocumentAnchor.ParseText can find
            // in the plain text.
            while (true)
            {
                DocumentAnchor lpos = DocumentAnchor.ParseText(contentParser.PlainText);

                if (lpos == null)
                {
                    break;
                }

                AnchorInfo info = lpos.Anchor;

                // A repeated key aborts processing. Anchors found before it stay in the list, and
                // _data keeps the conversions already made.
                if (Anchors.Any(a => a.Key == info.Key))
                {
                    throw new PELVOVANAnchorParseException(string.Format("Anchor key \"{0}\" already exists", info.Key));
                }

                info.DefaultContent = lpos.Anchor.DefaultContent;
                // The placeholder is used only when the anchor has no default content and
                // AnchorPlaceholder is actually a string.
                if (string.IsNullOrEmpty(info.DefaultContent)
                    && attributes.AnchorPlaceholder is string placeholder) // Apply anchor placeholder
                {
                    info.DefaultContent = placeholder;
                }

                // The range covers the default content at the anchor's position in the plain text
                // as it stands now, with earlier anchors already converted. An anchor at 10 with
                // default "name" gets Start 10 and End 14; with no default content it gets an
                // empty range from 10 to 10.
                var repLength = info.DefaultContent?.Length ?? 0;
                info.Position = new TextRangeBase() { Start = lpos.Position, End = lpos.Position + repLength };
                Anchors.Add(info);

                _data = contentParser.ConvertAnchorToField(info.Key, info.Id, attributes.AnchorFieldType, attributes.AnchorPlaceholder as string);
                // A fresh parser over the converted bytes is what lets the next ParseText call see
                // the updated plain text.
                contentParser = new RtfParser(_data)
                {
                    ImageReplacementString = imageReplPlaceholder
                };
            }

            // Text is the plain text after all anchors have been converted.
            Text = contentParser.PlainText;
        }

        /// <summary>
        /// Lays out a TextBlock with the given brush and a font size that falls back to 12 when it
        /// is zero or less. The text is measured at unlimited size, rendered at 96 DPI and wrapped
        /// in an Image. Null or empty text is logged and rejected with ArgumentException, and any
        /// rendering failure is logged together with the text and rethrown. Because it creates WPF
        /// elements, it has to run on a thread that WPF allows to create them.
        /// </summary>
        private static Image CreateImageFromString(string text, Brush foreground, double fontSize)
        {
            if (string.IsNullOrEmpty(text))
            {
                PELVOVANContainer.CurrentLog.Error("Invalid argument for CreateImageFromString, value is empty");
                throw new ArgumentException("Invalid argument for CreateImageFromString, value is empty");
            }

            try
            {
                Image result = new Image();
                var textBlock = new TextBlock() { Text = text };
                textBlock.Foreground = foreground;
                if (fontSize > 0)
                {
                    textBlock.FontSize = fontSize;
                }
                else
                {
                    textBlock.FontSize = 12;
                }

                // Force textBlock to get the width/height
                textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                // The desired size is truncated to whole pixels for the bitmap dimensions.
                int textWidth = (int)textBlock.DesiredSize.Width;
                int textHeight = (int)textBlock.DesiredSize.Height;
                textBlock.Arrange(new Rect(0, 0, textWidth, textHeight));
                var rentar = new RenderTargetBitmap(textWidth, textHeight, 96, 96, PixelFormats.Pbgra32);
                rentar.Render(textBlock);

                // Remove the bottom descender by cropping the image
                CroppedBitmap cb = new CroppedBitmap(rentar, new Int32Rect(0, 0, textWidth, (int)(0.95f * textHeight)));

                // The crop keeps the full width and 95% of the height, truncated, so a 40x20
                // rendering becomes 40x19. The Image is still measured and arranged at the
                // uncropped size, and Stretch.None keeps the bitmap from being scaled.
                result.Source = cb;
                result.Measure(new Size(textWidth, textHeight));
                result.Arrange(new Rect(0, 0, textWidth, textHeight));
                result.Stretch = Stretch.None;
                return result;
            }
            catch (Exception e)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format("Unable to create image from string \"{0}\"", text), e);
                throw;
            }
        }

        /// <summary>
        /// Renders the text through CreateImageFromString and writes the cropped bitmap as a
        /// single-frame PNG into a memory stream. If the image source is not a CroppedBitmap, it
        /// returns an empty string.
        /// </summary>
        private static string ConvertStringToWpfImage(string text, Brush foreground, double fontSize)
        {
            Image img = CreateImageFromString(text, foreground, fontSize);
            if (!(img.Source is CroppedBitmap bmpSource))
            {
                return string.Empty;
            }

            using (System.IO.MemoryStream meStream = new System.IO.MemoryStream())
            {
                var p = new PngBitmapEncoder();
                p.Frames.Add(BitmapFrame.Create(bmpSource));
                p.Save(meStream);
                var imgBytes = meStream.ToArray();

                var base64 = "data:image/png;base64, " + BitConverter.ToString(imgBytes).Replace("-", string.Empty) + "\" width=\"";

                return base64;
            }
        }

        /// <summary>
        /// Working byte buffer that ProcessTextBlock replaces after every anchor conversion.
        /// </summary>
        private byte[] _data;
    }
}
