/*
 * Displays the properties of a SpeechDocument: summary fields from its Info object fill text
 * boxes, and the XML returned by ExtractSpeechDocumentXmlInfo is turned into a tree view.
 * SetDocument must be called before showing the window, and it fills both parts. GetTreeViewItem
 * walks the XML recursively and builds one expanded item per element, attribute and text node.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Xml;

namespace PELVOVAN.Samples.ReportingDemo
{

    public partial class DocumentPropertiesForm : Window
    {
        public DocumentPropertiesForm()
        {
            InitializeComponent();
        }

        public void SetDocument(PELVOVAN.Reporting.SpeechDocument document)
        {
            XmlDocument info = document.ExtractSpeechDocumentXmlInfo();
            
            // Clearing first means calling SetDocument again replaces the tree instead of adding
            // to it.
            _treeView.Items.Clear();

            _textBoxAuthor.Text = document.Info.AuthorName;
            _textBoxReportingGroup.Text = document.Info.ReportingGroupName;
            // "N0" gives group separators and no decimals, so 12345 shows as "12,345" under an
            // en-US culture.
            _textBoxTextLength.Text = document.Info.TextLength.ToString("N0");
            // AudioLength is taken as milliseconds and cast to int: 90500 becomes
            // 00:01:30.5000000.
            _textBoxAudioLength.Text = new TimeSpan(0, 0, 0, 0, (int)document.Info.AudioLength).ToString();

            // Only the element children of the SpeechDocument root are selected, so the root gets
            // no item of its own and GetTreeViewItem never returns null for these nodes.
            XmlNodeList childNodes = info.SelectNodes("SpeechDocument/*");

            foreach (XmlNode childNode in childNodes)
            {
                TreeViewItem treeViewItem = GetTreeViewItem(childNode);
                _treeView.Items.Add(treeViewItem);
            }
        }

        /// <summary>
        /// Returns null for node types other than element, attribute, text and CDATA, such as
        /// comments, and callers skip those nulls.
        /// </summary>
        protected TreeViewItem GetTreeViewItem(XmlNode xmlNode)
        {
            TreeViewItem treeViewItem = new TreeViewItem();
        
            treeViewItem.Header = xmlNode.Name;
            treeViewItem.IsExpanded = true;
            treeViewItem.FontWeight = FontWeights.Normal;
            treeViewItem.FontStyle = FontStyles.Normal; 

            switch (xmlNode.NodeType)
            {
                case XmlNodeType.Element:
                    {
                        treeViewItem.FontWeight = FontWeights.Bold;
                    
                        treeViewItem.Header = xmlNode.Name;
                        // Attributes are added as italic children before the element's child
                        // nodes, so they appear first under the bold element header.
                        foreach (XmlAttribute xmlAttributeNode in xmlNode.Attributes)
                        {
                            TreeViewItem att = GetTreeViewItem(xmlAttributeNode);
                            if (att != null)
                            { treeViewItem.Items.Add(att); }
                        }
                        foreach (XmlNode childNode in xmlNode.ChildNodes)
                        {
                            TreeViewItem att = GetTreeViewItem(childNode);
                            if (att != null)
                            { treeViewItem.Items.Add(att); }
                        }
                    } break;
                
                case XmlNodeType.Attribute:
                    {
                        treeViewItem.FontStyle = FontStyles.Italic;
                    
                        treeViewItem.Header = xmlNode.Name + " = " + xmlNode.Value;
                    } break;

                case XmlNodeType.Text:
                case XmlNodeType.CDATA:
                    {
                        treeViewItem.Header = xmlNode.Value;
                    } break;

                default:
                return null;
            }
            return treeViewItem;
        }



    }
}
