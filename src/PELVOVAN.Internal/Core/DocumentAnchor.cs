/*
 * Finds the first <anchor ...>...</anchor> placeholder in a piece of text and turns it into a
 * DocumentAnchor holding its position, its raw start and end tags, and an AnchorInfo. ParseText
 * first locates the whole anchor with a loose pattern. It then re-matches that substring with a
 * stricter pattern that captures each quoted attribute and, through a lookahead, the default
 * content and closing tag. GetAttributes turns those captures into a dictionary seeded with a
 * default for every allowed key, parsing enum values and '|'-separated lists, and ParseText copies
 * the entries into the AnchorInfo. Malformed tags, unknown or repeated attributes and bad enum
 * values end in exceptions, while text with no anchor gives null.
 */
namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Linq;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Core.Exceptions;

    /// <summary>
    /// First &lt;anchor ...&gt;...&lt;/anchor&gt; placeholder in document text, with its character
    /// position and the attributes it was parsed into.
    /// </summary>
    internal class DocumentAnchor
    {
        private int position;

        private string startTag;

        private string endTag;

        private AnchorInfo anchor;

        public int Position
        {
            get
            {
                return this.position;
            }

            private set
            {
                this.position = value;
            }
        }

        public string StartTag
        {
            get
            {
                return this.startTag;
            }

            private set
            {
                this.startTag = value;
            }
        }

        public string EndTag
        {
            get
            {
                return this.endTag;
            }

            private set
            {
                this.endTag = value;
            }
        }

        public AnchorInfo Anchor
        {
            get
            {
                return this.anchor;
            }

            private set
            {
                this.anchor = value;
            }
        }

        /// <summary>
        /// The lookahead keeps the content and closing tag out of the match itself, so the whole
        /// match is only the start tag. Double- and single-quoted values share the Value group, so
        /// the Name capture at each index pairs with the Value capture at the same index.
        /// </summary>
        private static readonly Regex AnchorTagRegex = new Regex(@"<anchor\b(?:\s+(?<Name>\w+)\s*=\s*(?:""(?<Value>[^""]*)""|'(?<Value>[^']*)'))*\s*>(?=(?<2>.*?)(?<1></anchor>))", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Non-greedy and Singleline, so it matches the first anchor, even across lines, up to its
        /// nearest closing tag.
        /// </summary>
        private static readonly Regex AnchorRegex = new Regex(@"<anchor [^>]*>.*?</anchor>", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private DocumentAnchor()
        {
        }

        /// <summary>
        /// Returns null when the text holds no anchor. Only the first anchor is parsed.
        /// </summary>
        public static DocumentAnchor ParseText(string text)
        {
            // Get first anchor
            Match anchorMatch = AnchorRegex.Match(text);
            // A tag with no attributes, written <anchor>, is not found here, because the loose
            // pattern needs a space right after the tag name.
            if (!anchorMatch.Success)
            {
                // No Anchors found
                return null;
            }

            // Get the start and end tags
            Match tagsMatch = AnchorTagRegex.Match(anchorMatch.Value);
            // This fails when the start tag holds anything other than Name="..." or Name='...'
            // pairs, for example an unquoted value such as id=5.
            if (!tagsMatch.Success)
            {
                throw new PELVOVANAnchorParseException(string.Format("Could not match start and end anchor tags in anchor anchor '{0}'", anchorMatch.Value));
            }

            // The tag match is indexed within the anchor substring, so adding the anchor's own
            // index gives a position in the whole text. For example, an anchor found at character
            // 12 with the tag match at 0 gives Position 12.
            DocumentAnchor documentAnchor = new DocumentAnchor
                                                {
                                                    Position = (tagsMatch.Index + anchorMatch.Index),
                                                    StartTag = tagsMatch.Groups["0"].Value,
                                                    EndTag = tagsMatch.Groups["1"].Value
                                                };

            // This is the text between the start tag and the first closing tag after it, and it
            // may be empty.
            string defaultContent = tagsMatch.Groups["2"].Value;

            Dictionary<string, object> anchorAttributes = GetAttributes(tagsMatch.Groups);

            // Id and name fall back to empty strings. Editmode and beginningcase may hold an enum
            // or the raw string, since the switch in GetAttributes matches keys by exact case.
            // Calling ToString and then a case-insensitive parse handles both forms.
            documentAnchor.Anchor = new AnchorInfo
                                        {
                                            DefaultContent = defaultContent,
                                            Key = anchorAttributes["id"] as string,
                                            Name = anchorAttributes["name"] as string,
                                            EditMode = (EditModes)Enum.Parse(typeof(EditModes), anchorAttributes["editmode"].ToString(), true),
                                            SpokenAs = anchorAttributes["spokenas"] is string[] ? (anchorAttributes["spokenas"] as string[]).ToList() : null,
                                            BeginningCase = (LetterCase)Enum.Parse(typeof(LetterCase), anchorAttributes["beginningcase"].ToString(), true)
                                        };

            // Phonetics are added only when present as an attribute, split on '|'.
            if (anchorAttributes["phonetics"] is string[])
            {
                documentAnchor.Anchor.Phonetics.AddRange((anchorAttributes["phonetics"] as string[]).ToList());
            }

            return documentAnchor;
        }

        /// <summary>
        /// Splits on '|' and drops empty entries. For example, "a||b|" gives ["a","b"].
        /// </summary>
        private static string[] StringSplit(string aString)
        {
            char[] separator = { '|' };
            return aString.Split(separator, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Requires "Name" and "Value" capture groups in step with each other. A repeated key
        /// throws.
        /// </summary>
        private static Dictionary<string, object> GetAttributes(GroupCollection groups)
        {
            Dictionary<string, string> keyValues = new Dictionary<string, string>();

            // Name and Value are read at the same index, which relies on the pairing set up by the
            // tag pattern.
            for (int i = 0; i < groups["Name"].Captures.Count; i++)
            {
                string key = groups["Name"].Captures[i].Value;
                string value = groups["Value"].Captures[i].Value;
                try
                {
                    keyValues.Add(key, value);
                }
                catch (ArgumentException)
                {
                    // The ArgumentException from Add is replaced by a plain Exception that names
                    // the key, and the original is not attached.
                    throw new Exception(string.Format("Key '{0}' has duplicate values", key));
                }
            }

            // The lookup ignores case, and every allowed key is seeded with its default. Any key
            // outside this set is a schema error.
            Dictionary<string, object> attributes = new Dictionary<string, object>(StringComparer.InvariantCultureIgnoreCase) { { "id", string.Empty }, { "name", string.Empty } };

            // Default anchor search parameters
            // Default anchor values
            attributes.Add("editmode", EditModes.Insert);
            // Null defaults make the "is string[]" checks in ParseText false unless the attribute
            // was actually given.
            attributes.Add("phonetics", null);
            attributes.Add("spokenas", null);
            attributes.Add("beginningcase", LetterCase.Any);

            foreach (KeyValuePair<string, string> keyValue in keyValues)
            {
                if (!attributes.ContainsKey(keyValue.Key))
                {
                    // For example, <anchor color="red"> throws here, because color is not one of
                    // the seeded keys.
                    throw new Exception(string.Format("Schema error! Unknown attribute '{0}' in anchor", keyValue.Key));
                }

                // Id and name take no case in the switch and stay as the raw attribute strings.
                object parsedValue = keyValue.Value;

                switch (keyValue.Key)
                {
                    case "editmode":
                        try
                        {
                            // Unlike the final step in ParseText, this parse is case-sensitive.
                            parsedValue = Enum.Parse(typeof(EditModes), keyValue.Value);
                        }
                        catch (Exception)
                        {
                            throw new Exception(string.Format("Invalid attribute value for valuetype '{0}' edit mode", keyValue.Value));
                        }

                        break;
                    case "phonetics":
                        parsedValue = StringSplit(keyValue.Value);

                        break;
                    case "spokenas":
                        parsedValue = StringSplit(keyValue.Value);

                        break;
                    case "beginningcase":
                        try
                        {
                            parsedValue = Enum.Parse(typeof(LetterCase), keyValue.Value);
                        }
                        catch (Exception)
                        {
                            throw new Exception(string.Format("Invalid attribute value for valuetype '{0}' edit mode", keyValue.Value));
                        }

                        break;
                }

                // The case-insensitive indexer overwrites the seeded default, whatever letter case
                // the attribute used.
                attributes[keyValue.Key] = parsedValue;
            }

            return attributes;
        }
    }
}
