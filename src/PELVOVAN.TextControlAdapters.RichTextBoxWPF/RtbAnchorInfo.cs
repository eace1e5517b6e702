/*
 * Wraps anchor data with a live TextRange in a WPF RichTextBox document, and keeps a font
 * description beside it. Each constructor builds an XAMLHelper over the box's document and gets
 * its range in one of three ways: from the stored start and end offsets, from those offsets read
 * relative to a given pointer, or directly from a range the caller supplies. BaseInfo goes the
 * other way, turning the current range back into offsets and a plain AnchorInfo.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Helpers;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    class RtbAnchorInfo : AnchorInfo
    {
        private readonly XAMLHelper xamlHelper;
        private TextRange range;
        private RtbTextFormat format;
        
        /// <summary>
        /// Resolves the stored offsets against the document; unlike the other two constructors,
        /// this one does not set TextControlName.
        /// </summary>
        public RtbAnchorInfo(AnchorInfo info, RichTextBox rtb)
            : base(info)
        {
            xamlHelper = new XAMLHelper(rtb.Document);
            Range = new TextRange(xamlHelper.GetTextPointer(info.Position.Start), xamlHelper.GetTextPointer(info.Position.End));
            Format = null;
        }

        public RtbAnchorInfo(AnchorInfo info, RichTextBox rtb, TextPointer start)
            : base(info)
        {
            TextControlName = rtb.Name;
            xamlHelper = new XAMLHelper(rtb.Document);
            // Both offsets go through the XAMLHelper overload that also takes the given start
            // pointer.
            Range = new TextRange(xamlHelper.GetTextPointer(start, info.Position.Start), xamlHelper.GetTextPointer(start, info.Position.End));
            Format = null;
        }

        public RtbAnchorInfo(AnchorInfo info, RichTextBox rtb, TextRange range)
            : base(info)
        {
            TextControlName = rtb.Name;
            xamlHelper = new XAMLHelper(rtb.Document);
            // Uses the caller's range object as is, with no offset lookup.
            Range = range;
            Format = null;
        }


        public TextRange Range
        {
            get
            {
                return range;
            }
            set
            {
                range = value;
            }
        }

        /// <summary>
        /// Reading this property has a side effect: it converts the range's current ends to
        /// offsets, writes them into this object's Position, and only then copies this object into
        /// a new AnchorInfo. If the range now starts at offset 5 and ends at 12, both Position here
        /// and the returned copy carry 5 and 12.
        /// </summary>
        public AnchorInfo BaseInfo
        {
            get
            {
                TextRangeBase pos = new TextRangeBase();
                pos.Start = xamlHelper.GetOffset(this.Range.Start);
                pos.End = xamlHelper.GetOffset(this.Range.End);
                this.Position = pos;
                AnchorInfo ai = new AnchorInfo(this);
                return ai;
            }
        }

        /// <summary>
        /// Null after every constructor until a caller assigns one.
        /// </summary>
        public RtbTextFormat Format
        {
            get
            {
                return format;
            }
            set
            {
                format = value;
            }
        }
    }

    /// <summary>
    /// Plain holder for the character formatting of a run of text; every property starts at its
    /// type's default, so FontSize is 0 and the reference-typed properties are null until set.
    /// </summary>
    class RtbTextFormat
    {
        private FontFamily family;
        private FontStyle style;
        private FontWeight weight;
        private FontStretch stretch;
        private double size;
        private Brush foreground;
        private Typography type;
        private BaselineAlignment alignment;
        private TextDecorationCollection decorations;

        public RtbTextFormat()
        {
        }

        public FontFamily FontFamily
        {
            get
            {
                return family;
            }
            set
            {
                family = value;
            }
        }

        public FontStyle FontStyle
        {
            get
            {
                return style;
            }
            set
            {
                style = value;
            }
        }

        public FontWeight FontWeight
        {
            get
            {
                return weight;
            }
            set
            {
                weight = value;
            }
        }

        public FontStretch FontStretch
        {
            get
            {
                return this.stretch;
            }
            set
            {
                this.stretch = value;
            }
        }

        public double FontSize
        {
            get
            {
                return this.size;
            }
            set
            {
                this.size = value;
            }
        }

        public Brush Foreground
        {
            get
            {
                return this.foreground;
            }
            set
            {
                this.foreground = value;
            }
        }

        public Typography Typography
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        public BaselineAlignment BaselineAlignment
        {
            get
            {
                return this.alignment;
            }
            set
            {
                this.alignment = value;
            }
        }

        public TextDecorationCollection TextDecorations
        {
            get
            {
                return this.decorations;
            }
            set
            {
                this.decorations = value;
            }
        }
    }
}
