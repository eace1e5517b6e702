/*
 * Holds one node of a speech phrase rule tree in a form the data contract serializer can persist,
 * and builds that tree from XML. ParseRule reads the ID, Name and optional confidence attributes
 * of one rule node, then calls itself for each child element named RULE and adds the results to
 * Children, so the object tree follows the XML nesting. The define keeps the SuppressMessage
 * attribute below in the build, since that attribute is conditional on CODE_ANALYSIS.
 */
#define CODE_ANALYSIS

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Xml;

namespace PELVOVAN.Internal.Core
{
    [Serializable]
    [System.Runtime.Serialization.DataContract(Namespace = "http://brivarel.net/persistence/2013-09-06/v1")]
    public class PELVOVANSpeechPhraseRule
    {
        public PELVOVANSpeechPhraseRule()
        {
        }

        [System.Runtime.Serialization.DataMember]
        public int Id { get; set; }
        [System.Runtime.Serialization.DataMember]
        public string Name { get; set; }
        [System.Runtime.Serialization.DataMember]
        public float SREngineConfidence { get; set; }

        [System.Runtime.Serialization.DataMember]
        public ConfidenceLevel Confidence { get; set; }
        [System.Runtime.Serialization.DataMember]
        [SuppressMessage("Microsoft.Usage", "CA2227:CollectionPropertiesShouldBeReadOnly", Justification="Holds a list interface")]
        public IList<PELVOVANSpeechPhraseRule> Children { get; set; }

        /// <summary>
        /// Returns null when the node's attribute collection is null, as for non-element nodes. ID
        /// and Name are required: a missing one makes the indexer return null and the Value access
        /// throw, and a non-numeric ID throws in Int32.Parse.
        /// </summary>
        internal static PELVOVANSpeechPhraseRule ParseRule(XmlNode ruleNode)
        {
            PELVOVANSpeechPhraseRule rule = null;
            if (ruleNode.Attributes != null)
            {
                int id = Int32.Parse(ruleNode.Attributes["ID"].Value);
                string name = ruleNode.Attributes["Name"].Value;
                float confidence = -1;
                ConfidenceLevel confidenceLevel = ConfidenceLevel.Undefined;
                if (ruleNode.Attributes["Confidence"] != null)
                {
                    // Invariant culture makes "0.85" parse the same on machines whose locale uses
                    // a decimal comma.
                    confidence = float.Parse(ruleNode.Attributes["Confidence"].Value, System.Globalization.CultureInfo.InvariantCulture);
                }

                if (ruleNode.Attributes["EngineConfidence"] != null)
                {
                    int atInt = Int32.Parse(ruleNode.Attributes["EngineConfidence"].Value);
                    // Maps -1, 0 and 1 to low, normal and high; any other value, such as 2, leaves
                    // the level Undefined.
                    switch (atInt)
                    {
                        case -1:
                            confidenceLevel = ConfidenceLevel.LowConfidence;
                            break;
                        case 0:
                            confidenceLevel = ConfidenceLevel.NormalConfidence;
                            break;
                        case 1:
                            confidenceLevel = ConfidenceLevel.HighConfidence;
                            break;
                    }
                }
                
                rule = new PELVOVANSpeechPhraseRule
                {
                    Id = id,
                    Name = name,
                    SREngineConfidence = confidence,
                    Confidence = confidenceLevel
                };

                foreach (XmlNode child in ruleNode.ChildNodes)
                {
                    // Compared case-sensitively, so only elements named exactly RULE count; text
                    // nodes and other elements are skipped.
                    if (child.Name.Equals("RULE"))
                    {
                        if (rule.Children == null)
                        {
                            rule.Children = new List<PELVOVANSpeechPhraseRule>();
                        }
                        rule.Children.Add(ParseRule(child));
                    }
                }
            }
            return rule;
        }
    }
}
