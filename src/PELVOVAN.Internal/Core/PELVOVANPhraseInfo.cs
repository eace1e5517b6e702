namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.Serialization;
    using System.Text;
    using System.Xml;

    /// <summary>
    /// PELVOVANPhraseInfo contains all the information recognized for a command.
    /// </summary>
    [DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
    [Serializable]
    public class PELVOVANPhraseInfo
    {
        // Constants used to associate SPPHRASEINFO custom XML file.
        // ref Sapi's sphelpers.h
        internal const string XmlPelvovanRecognitionResultTag = "PELVOVANRecognitionResult";
        internal const string XmlResultTextTag = "Text";
        internal const string XmlResultRuleTag = "Rule";
        internal const string XmlResultPropertyTag = "Property";
        internal const string XmlIdAttribute = "Id";
        internal const string XmlNameAttribute = "Name";
        internal const string XmlValueAttribute = "Value";
        internal const string XmlGrammarIdAttribute = "CmdGrammarId";
        internal const string XmlSreConfidenceAttribue = "SREngineConfidence";
        internal const string XmlConfidenceAttribue = "Confidence";
        internal const string XmlResultTypeAttribute = "Type";

        /// <summary>
        /// Unknown Id.
        /// </summary>
        public static readonly int Unknown = -1;

        // Rule Id's

        /// <summary>
        /// The rule is part of the report navigation
        /// </summary>
        public static readonly int RuleIdReportNavigation = 1000;

        /// <summary>
        /// The rule is part of the section navigation 
        /// </summary>
        public static readonly int RuleIdSectionNavigation = 1001;

        /// <summary>
        /// The rule is part of input device handling (like microphone off command
        /// </summary>
        public static readonly int RuleIdInputDevice = 1002;

        /// <summary>
        /// The rule is part of text formatting (like bold, italic, underline)
        /// </summary>
        public static readonly int RuleIdTextFormatting = 1003;

        /// <summary>
        /// The rule is part of the select all command
        /// </summary>
        public static readonly int RuleIdSelectAll = 1400;

        /// <summary>
        /// The rule is part of the select sentence command
        /// </summary>
        public static readonly int RuleIdSelectSentence = 1401;

        /// <summary>
        /// The rule is part of the select paragraph command
        /// </summary>
        public static readonly int RuleIdSelectParagraph = 1402;

        /// <summary>
        /// The rule is part of the select line command
        /// </summary>
        public static readonly int RuleIdSelectLine = 1403;

        /// <summary>
        /// The rule is part of the cut selected test commands
        /// </summary>
        public static readonly int RuleIdCutSelectedText = 1404;

        /// <summary>
        /// The rule is part of the copy selected test commands
        /// </summary>
        public static readonly int RuleIdCopySelectedText = 1405;

        /// <summary>
        /// The rule is part of the paste clipboard text commands
        /// </summary>
        public static readonly int RuleIdPasteText = 1406;
        
        // Property Id's

        /// <summary>
        /// The property defines the report navigation
        /// </summary>
        public static readonly int PropIdReportNavigation = 2000;

        /// <summary>
        /// The property defines the section navigation
        /// </summary>
        public static readonly int PropIdSectionNavigation = 2001;

        /// <summary>
        /// The property defines the input device handling (e.g. microphone off)
        /// </summary>
        public static readonly int PropIdInputDevice = 2002;

        /// <summary>
        /// The property defines the text formatting
        /// </summary>
        public static readonly int PropIdTextFormatting = 2003;

        /// <summary>
        /// The property defines the number value 
        /// </summary>
        public static readonly int PropIdNumber = 851;
        
        // Property values
        // Section navigation
        
        /// <summary>
        /// Navigate to the next anchor 
        /// </summary>
        public static readonly int PropValueSectionNavigationNextAnchor = 3000;

        /// <summary>
        /// Navigate to the previous anchor 
        /// </summary>
        public static readonly int PropValueSectionNavigationPreviousAnchor = 3001;

        /// <summary>
        /// Navigate to the beginning of the current section
        /// </summary>
        public static readonly int PropValueSectionNavigationBeginningOfSection = 3002;

        /// <summary>
        /// Navigate to the end of the current section
        /// </summary>
        public static readonly int PropValueSectionNavigationEndOfSection = 3003;

        // report navigation

        /// <summary>
        /// Navigate to the beginning of the report
        /// </summary>
        public static readonly int PropValueReportNavigationBeginningOfReport = 3004;

        /// <summary>
        /// Navigate to the end of the report
        /// </summary>
        public static readonly int PropValueReportNavigationEndOfReport = 3005;

        /// <summary>
        /// Navigate to the beginning of the line
        /// </summary>
        public static readonly int PropValueReportNavigationBeginningOfLine = 3006;

        /// <summary>
        /// Navigate to the end of the line
        /// </summary>
        public static readonly int PropValueReportNavigationEndOfLine = 3007;

        // input device handling

        /// <summary>
        /// Microphone on/off
        /// </summary>
        public static readonly int PropValueInputDeviceMicrophoneOff = 3008;

        // text formatting

        /// <summary>
        /// Toggle the bold attribute 
        /// </summary>
        public static readonly int PropValueTextFormattingToggleBold = 3009;

        /// <summary>
        /// Toggle the italic attribute
        /// </summary>
        public static readonly int PropValueTextFormattingToggleItalic = 3010;

        /// <summary>
        /// Toggle the underline attribute
        /// </summary>
        public static readonly int PropValueTextFormattingToggleUnderline = 3011;

        /// <summary>
        /// Switch bold to on
        /// </summary>
        public static readonly int PropValueTextFormattingBoldOn = 3012;

        /// <summary>
        /// Switch bold to off
        /// </summary>
        public static readonly int PropValueTextFormattingBoldOff = 3013;

        /// <summary>
        /// Switch italic to on
        /// </summary>
        public static readonly int PropValueTextFormattingItalicOn = 3014;

        /// <summary>
        /// Switch italic to off
        /// </summary>
        public static readonly int PropValueTextFormattingItalicOff = 3015;

        /// <summary>
        /// Switch underline to on
        /// </summary>
        public static readonly int PropValueTextFormattingUnderlineOn = 3016;

        /// <summary>
        /// Switch underline to off
        /// </summary>
        public static readonly int PropValueTextFormattingUnderlineOff = 3017;

        /// <summary>
        /// Name of the Select-x commands. This is needed to dynamically support customized framework commands
        /// like "markered" using a command set line &lt;select(-|&gt;)(?'TextUnit'.*) text.xml [..];&gt;
        /// </summary>
        /// <remarks>
        /// Warning! The value 800 can NOT be changed, because it is used by the exe file (GrammarCompiler)
        /// to generate the &lt;select(-|&gt;)(?'TextUnit'.*) text.xml&gt;. Is also used for the reg file!
        /// </remarks>
        public static readonly int SelectTextName = 800;

        /// <summary>
        /// Numbers command. Also used in service/SapiWrapper/SpeechProcessor.cs.
        /// </summary>
        public static readonly int Numbers = 850;

        /// <summary>
        /// What can I say command. Also used in SAPIWrapper/SpeechProcessor.cs.
        /// </summary>
        public static readonly int WhatCanISay = 999;

        /// <summary>
        /// Delete that command. Also used in SAPIWrapper/SpeechProcessor.cs.
        /// </summary>
        public static readonly int DeleteThat = 802;

        /// <summary>
        /// Compound handling.
        /// </summary>
        public static readonly int CompoundHandling = 1100;

        /// <summary>
        /// Normal compound handling.
        /// </summary>
        public static readonly int CompoundHandlingNormal = 3100;

        /// <summary>
        /// Add S in compound handling.
        /// </summary>
        public static readonly int CompoundHandlingWithS = 3101;

        /// <summary>
        /// The custom grammar rule Id range start. Also declared in GrammarCompiler.exe! (see GrammarCompiler/Definitins.cs 
        /// See also CommandSetProcessor.cs for the '5000' usage.
        /// </summary>
        public static readonly int CustomGrammarRuleIdRangeStart = 5000;

        /// <summary>
        /// Gets or sets the Text.
        /// </summary>
        /// <value>The Text.</value>
        [DataMember]
        public string Text { get; set; }

        /// <summary>
        /// Gets or sets the properties.
        /// </summary>
        /// <value>The properties.</value>
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification = "Holds a list interface")]
        [DataMember]
        public IList<PELVOVANSpeechPhraseProperty> Properties { get; set; }

        /// <summary>
        /// Gets or sets the rule.
        /// </summary>
        /// <value>The rule.</value>
        [DataMember]
        public PELVOVANSpeechPhraseRule Rule { get; set; }

        /// <summary>
        /// Gets the Command Grammar Id
        /// </summary>
        /// <value>
        /// The Grammar Id
        /// </value>
        [DataMember]
        public int GrammarId { get; private set; }

        /// <summary>
        /// DeSerializes from XML string.
        /// </summary>
        /// <param name="xmlString">The XML string.</param>
        /// <returns>PELVOVANPhraseInfo instance.</returns>        
        public static PELVOVANPhraseInfo DeSerializeFromXml(string xmlString)
        {
            // Parses the recognizer's XML into one phrase. Returns null when there is no
            // PELVOVANRecognitionResult element at the top level, or when the result is dictation.
            // Malformed XML or a missing attribute ends in an exception, and nothing returns null
            // for those.
            XmlDocument doc = new XmlDocument();
            // With no resolver set, the document does not fetch external DTDs or entities while
            // loading. The recognition XML is expected to be self-contained.
            doc.XmlResolver = null;
            doc.LoadXml(xmlString);

            // just use the first result
            PELVOVANPhraseInfo result = null;

            // Each node now is a "PELVOVANRecognitionResult" tag
            foreach (XmlNode child in doc.ChildNodes)
            {
                // Only document-level children are examined, so a PELVOVANRecognitionResult
                // element must be the root. If more than one such node were present, each one
                // would overwrite result, and the last one would win.
                if (child.Name.Equals(XmlPelvovanRecognitionResultTag))
                {
                    // This keeps the value 0 when the element has no attributes at all. In that
                    // case the Type check never runs, so an attribute-less result is treated as a
                    // command with grammar id 0.
                    int grammarId = 0;

                    // we check if the command is not a dictation. We do this when
                    // there is no attribute. The XmlGrammarIdAttribute does NOT exist for
                    // dictation!
                    if (child.Attributes != null && child.Attributes.Count > 0)
                    {
                        // get result type (command or dictation).
                        string resultTypeAttrValue = child.Attributes[XmlResultTypeAttribute]?.Value;
                        
                        // we do not need dictation!
                        if (string.Equals(resultTypeAttrValue, "dictation", StringComparison.OrdinalIgnoreCase))
                        {
                            // Dictation is dropped here, before any Text, Rule or Property child
                            // is read. Callers therefore get null rather than a phrase without a
                            // rule.
                            return null;
                        }
                        else
                        {
                            // get grammarId
                            string grammarAttrId = child.Attributes[XmlGrammarIdAttribute].Value;
                            // This throws FormatException on a non-numeric id and
                            // OverflowException on a value outside Int32. An element with a Type
                            // attribute but no CmdGrammarId throws NullReferenceException one line
                            // earlier.
                            grammarId = int.Parse(grammarAttrId);                            
                        }
                    }
                    
                    // GrammarId has a private setter, so the object initializer here is the only
                    // place that sets it.
                    result = new PELVOVANPhraseInfo { GrammarId = grammarId };

                    // Each child node contains a distinct section from each rule (command part)
                    foreach (XmlNode child2 in child.ChildNodes)
                    {
                        // check if it is the Text tag
                        if (child2.Name.Equals(XmlResultTextTag))
                        {
                            // InnerXml keeps markup and entity escapes as written. For example, "a
                            // &amp; b" stays escaped and is not decoded to "a & b".
                            result.Text = child2.InnerXml;
                        }

                        // check if it is the Rule tag
                        if (child2.Name.Equals(XmlResultRuleTag))
                        {
                            // Only a null from ParseRule is ignored. With several Rule children,
                            // the last non-null one replaces the earlier ones.
                            PELVOVANSpeechPhraseRule rule = PELVOVANSpeechPhraseRule.ParseRule(child2);
                            if (rule != null)
                            {
                                result.Rule = rule;
                            }
                        }
                        else if (child2.Name.Equals(XmlResultPropertyTag)) // check if it is the property tag
                        {
                            PELVOVANSpeechPhraseProperty property = ParseProperty(child2);
                            if (property != null)
                            {
                                // Properties stays null when no Property child is present.
                                // Consumers must handle null as well as a list.
                                if (result.Properties == null)
                                {
                                    result.Properties = new List<PELVOVANSpeechPhraseProperty>();
                                }

                                // Top-level properties keep the order they have in the document.
                                result.Properties.Add(property);
                            }
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Extracts the phrase info as string.
        /// </summary>
        /// <returns>The phrase info as string.</returns>
        public string ExtractPhraseInfoAsString()
        {
            StringBuilder stringBuilder = new StringBuilder();

            // The rule fields are printed empty when Rule was never set. That happens, for
            // example, when the XML had no Rule child or ParseRule returned null.
            stringBuilder.AppendFormat("Phrase Info: Rule [{0}, {1}]", this.Rule != null ? (object)this.Rule.Id : string.Empty, this.Rule != null ? this.Rule.Name : string.Empty);

            if (this.Properties != null)
            {
                foreach (var prop in this.Properties)
                {
                    stringBuilder.AppendFormat(" Property [{0}, {1}, {2}]", prop.Id, prop.Name, prop.Value);

                    if (prop.Children != null)
                    {
                        foreach (PELVOVANSpeechPhraseProperty child in prop.Children)
                        {
                            // Property children are passed to the recursive formatter, which
                            // prints a child's own children without any " --> " prefix.
                            stringBuilder.Append(string.Format(" --> {0}", ExtractPhraseInfoPropertyAsString(child)));
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Extracts the rule info as string.
        /// </summary>
        /// <returns>The rule info as string.</returns>
        public string ExtractRuleInfoAsString()
        {
            // This returns an empty string when Rule is null, unlike ExtractPhraseInfoAsString,
            // which prints empty rule fields in that case.
            return ExtractRuleInfoAsString(this.Rule);
        }

        /// <summary>
        /// Get the information of a property from the Command recognition XML.
        /// </summary>
        /// <param name="propertyName">Property Name</param>
        /// <param name="propertyId">if its known, get the property ID. Otherwise use <c>Unknown</c>.</param>
        /// <returns>The property information.</returns>
        public string GetCommandPropertyValueAndType(string propertyName, int propertyId)
        {
            object obj = new object();

            // The value Unknown (-1) selects the lookup by name, and then propertyName is used.
            // Any other id searches by Id, and propertyName is ignored.
            if (propertyId.Equals(Unknown))
            {
                // A name match returns the property's Value.
                obj = FindStringInProperties(propertyName, this.Properties);
            }
            else
            {
                // An id match returns the property's Name, not its Value. For example, id 2002
                // yields the matching property's Name text.
                obj = FindIdInProperties(propertyId, this.Properties);
            }

            if (obj == null)
            {
                // "Not found" and "no properties" both come back as an empty string, so the caller
                // cannot tell them apart from a match whose text is empty.
                return string.Empty;
            }

            // Both search helpers only return string fields, so this cast does not produce null
            // when a property is found. It can still be null if the matched field itself is null.
            return obj as string;
        }

        /// <summary>
        /// Finds the String in the PELVOVANPhraseInfo property.
        /// </summary>
        /// <param name="stringToFind">String to find.</param>
        /// <param name="properties">Information of properties of a command.</param>
        /// <returns>Value of the property found.</returns>
        private static object FindStringInProperties(string stringToFind, ICollection<PELVOVANSpeechPhraseProperty> properties)
        {
            // A null collection means "not found", which matches a phrase that has no Property
            // children.
            if (properties == null)
            {
                return null;
            }

            // The search is depth-first in document order: each property is checked before its
            // children. The first match wins, even if a later sibling matches too.
            foreach (PELVOVANSpeechPhraseProperty prop in properties)
            {
                // This is an exact, case-sensitive ordinal comparison. A null Name matches only a
                // null stringToFind.
                if (stringToFind == prop.Name)
                {
                    return prop.Value;
                }

                if (prop.Children != null && prop.Children.Count > 0)
                {
                    object result = FindStringInProperties(stringToFind, prop.Children);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the Id in the PELVOVANPhraseInfo property.
        /// </summary>
        /// <param name="idToFind">Id to be found.</param>
        /// <param name="properties">Information of properties of a command.</param>
        /// <returns>Value of the property found.</returns>
        private static object FindIdInProperties(int idToFind, ICollection<PELVOVANSpeechPhraseProperty> properties)
        {
            if (properties == null)
            {
                return null;
            }

            foreach (PELVOVANSpeechPhraseProperty prop in properties)
            {
                // The same depth-first, first-match order applies. Duplicate ids deeper in the
                // tree are never reached once an earlier one matches.
                if (idToFind == prop.Id)
                {
                    return prop.Name;
                }

                if (prop.Children != null && prop.Children.Count > 0)
                {
                    object result = FindIdInProperties(idToFind, prop.Children);
                    if (result != null)
                    {
                        return result;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Extracts the rule info as string.
        /// </summary>
        /// <param name="rule">The rule.</param>
        /// <returns>The rule info as string.</returns>
        private static string ExtractRuleInfoAsString(PELVOVANSpeechPhraseRule rule)
        {
            if (rule != null)
            {
                StringBuilder stringBuilder = new StringBuilder();

                if (rule.Children != null)
                {
                    foreach (PELVOVANSpeechPhraseRule child in rule.Children)
                    {
                        // The nested call prints the child's own Id, Name and confidences again,
                        // inside its sub-rule text. So each level below the top appears twice, and
                        // the output grows with depth.
                        stringBuilder.Append(string.Format(" --> Sub-Rule [ID: {0}, Name: {1}, SREConfidence: {2}, Confidence: {3}] {4}", child.Id, child.Name, child.SREngineConfidence, child.Confidence, child.Children != null ? ExtractRuleInfoAsString(child) : string.Empty));
                    }
                }

                // Passing the StringBuilder as a format argument inserts its ToString() content.
                // When there are no children, the line ends with a trailing space.
                string stringToReturn = string.Format("PELVOVAN Rule [ID: {0}, Name: {1}, SREConfidence: {2}, Confidence: {3}] {4}", rule.Id, rule.Name, rule.SREngineConfidence, rule.Confidence, stringBuilder);

                return stringToReturn;
            }

            // A null rule gives an empty string, so logging never throws here.
            return string.Empty;
        }

        /// <summary>
        /// Extracts a child phrase info Property as string.
        /// </summary>
        /// <param name="child">The child.</param>
        /// <returns>The phrase info Property info as string.</returns>
        private static string ExtractPhraseInfoPropertyAsString(PELVOVANSpeechPhraseProperty child)
        {
            StringBuilder stringBuilder = new StringBuilder();

            // Entries are concatenated with no separator, for example "[ID: 1, Name: a, Value:
            // x][ID: 2, ...]".
            stringBuilder.AppendFormat("[ID: {0}, Name: {1}, Value: {2}]", child.Id, child.Name, child.Value);

            if (child.Children != null)
            {
                foreach (PELVOVANSpeechPhraseProperty childProp in child.Children)
                {
                    // Direct children are printed here, and then each grandchild goes through the
                    // full recursion. Grandchildren therefore print their own line plus their
                    // descendants.
                    stringBuilder.AppendFormat("[ID: {0}, Name: {1}, Value: {2}]", childProp.Id, childProp.Name, childProp.Value);

                    if (childProp.Children != null)
                    {
                        foreach (PELVOVANSpeechPhraseProperty child1 in childProp.Children)
                        {
                            stringBuilder.Append(ExtractPhraseInfoPropertyAsString(child1));
                        }
                    }
                }
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Parses the property.
        /// </summary>
        /// <param name="propNode">The property node.</param>
        /// <returns>PELVOVANSpeechPhraseProperty instance.</returns>
        private static PELVOVANSpeechPhraseProperty ParseProperty(XmlNode propNode)
        {
            PELVOVANSpeechPhraseProperty result = null;

            // A node without attributes yields null. The caller at the top level skips null
            // results, but the nested Add below can still store a null child.
            if (propNode.Attributes != null)
            {
                // Id, Name and Value are all required. A missing attribute throws
                // NullReferenceException, and a non-numeric Id throws FormatException, which
                // aborts the whole deserialization.
                int id = int.Parse(propNode.Attributes[XmlIdAttribute].Value);
                string name = propNode.Attributes[XmlNameAttribute].Value;
                string value = propNode.Attributes[XmlValueAttribute].Value;

                result = new PELVOVANSpeechPhraseProperty { Id = id, Name = name, Value = value };

                // Only Property elements nest. Any other child element or text under a property is
                // ignored.
                foreach (XmlNode child in propNode.ChildNodes)
                {
                    if (child.Name.Equals(XmlResultPropertyTag))
                    {
                        if (result.Children == null)
                        {
                            result.Children = new List<PELVOVANSpeechPhraseProperty>();
                        }

                        // Each nested property is parsed recursively, so the tree depth follows
                        // the XML nesting without a limit. Children is created lazily and stays
                        // null for leaf properties.
                        result.Children.Add(ParseProperty(child));
                    }
                }
            }

            return result;
        }
    }
}
