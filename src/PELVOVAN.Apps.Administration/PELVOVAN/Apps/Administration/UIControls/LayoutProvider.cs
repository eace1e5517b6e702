/*
 * Holds a column layout for a WPF DataGrid and applies it column by column, while subclasses
 * decide where the layout is stored. LayoutFromXml replaces the shared layout object from XML.
 * SetColumnLayout, IsHidden and GetDisplayHeader read from that object by matching each
 * definition's ColName. LayoutToXml turns the object back into XML for StoreLayout to persist.
 * Both XML methods switch the layout's localization off or on around their work, and both report
 * failures in an error dialog instead of throwing.
 */
using System;
using System.Text;
using System.Windows.Controls;
using System.Windows;
using System.ComponentModel;
using System.Xml;
using System.IO;
using System.Xml.Serialization;
using PELVOVAN.Internal.Common.Utils;
using log4net;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public abstract class LayoutProvider
    {
        /// <summary>
        /// Starts as a freshly constructed layout, so a provider whose stored XML is empty or
        /// unreadable still has a layout object to read from.
        /// </summary>
        private DataGridLayout layout = new DataGridLayout();

        public LayoutProvider()
        {
    
        }

        public DataGridLayout Layout
        {
            get { return layout; }
            set { layout = value; }
        }

        public DataGridLayout GetLayout()
        {
            return layout;
        }
       
        /// <summary>
        /// Applies every definition whose ColName equals the column's current header text. The loop
        /// does not stop at the first match, so a later duplicate overrides an earlier one. The
        /// header may be replaced by the display name here, so the match relies on the header still
        /// holding the column name when this is called.
        /// </summary>
        public void SetColumnLayout (DataGrid grid, DataGridColumn col)
        {
            bool columnFound = false;

            foreach (ColumnLayout cl in layout.LayoutDefinitions)
            {
                if (cl.ColName == col.Header.ToString())
                {
                    if (!string.IsNullOrEmpty(cl.ColDisplayName))
                    {
                        col.Header = cl.ColDisplayName;
                    }                    
                    columnFound = true;
                    // Only the upper end is clamped: with 5 grid columns a stored index of 7
                    // becomes 4, while 2 stays 2.
                    col.DisplayIndex = cl.ColIndex >= grid.Columns.Count ? grid.Columns.Count - 1 : cl.ColIndex;
                    col.Width = cl.ColWidth;

                    if (cl.ColSorted)
                    {                        
                        {
                            col.SortDirection = cl.SortDirection;                            
                            switch (cl.SortDirection)
                            {
                                case ListSortDirection.Ascending:
                                    // The sort uses ColName as the property path and is appended
                                    // to the grid's sort descriptions; earlier entries are not
                                    // cleared here, so each call adds one.
                                    grid.Items.SortDescriptions.Add(new SortDescription(cl.ColName,
                                                                                     ListSortDirection.Ascending));
                                    break;
                                case ListSortDirection.Descending:
                                    grid.Items.SortDescriptions.Add(new SortDescription(cl.ColName,
                                                                                     ListSortDirection.Descending));
                                    break;

                            }
                            
                        }
                    }

                   
                    
                    if (cl.IsHidden)
                    {
                        col.Visibility = Visibility.Hidden;
                    }
                }
            }

            // An unmatched column is only logged and keeps its header, width and position.
            if (!columnFound)
            {
                //Error because column not found
                ApplicationLogger.LogMessage(@"Column not found: " + col.Header.ToString(), null);
            }
        }

        ///// <summary>
        ///// Determine if column is hidden
        ///// </summary>
        ///// <param name="header">The header of the column</param>
        public bool IsHidden(string header)
        {
            
            // The first definition with this ColName decides; a header with no definition counts
            // as visible.
            foreach (ColumnLayout cl in layout.LayoutDefinitions)
            {
                if (cl.ColName == header)
                {
                    return cl.IsHidden;
                }
            }

            return false;
        }

        public string GetDisplayHeader(string header)
        {
            // Returns the matching definition's ColDisplayName as stored, even when empty, and
            // falls back to the given header only when no definition matches.
            foreach (ColumnLayout cl in layout.LayoutDefinitions)
            {
                if (cl.ColName == header)
                {
                    return cl.ColDisplayName;
                }
            }

            return header;
        }

        public string LayoutToXml()
        {
            string xmlString = string.Empty;

            using (StringWriter stream = new StringWriter(new StringBuilder()))
            {
                try
                {                                        
                    XmlSerializer serializer = new XmlSerializer(typeof(DataGridLayout));
                    
                    // Localization is turned off while serializing and turned back on afterwards
                    // with the class name minus "LayoutProvider", so NodeGridLayoutProvider passes
                    // "NodeGrid".
                    this.Layout.ActivateLocalization(false, string.Empty);

                    serializer.Serialize(stream, this.Layout);

                    xmlString = stream.ToString();

                    this.Layout.ActivateLocalization(true, this.GetType().Name.Replace("LayoutProvider", string.Empty));
                }
                catch (Exception ex)
                {
                    string errorcaption = PELVOVAN.Internal.Common.Utils.StringResourceHelper.GetString("CommonMessageBoxErrorCaption");
                    ApplicationLogger.ShowErrorDialog(ex, errorcaption, MessageBoxImage.Exclamation, false);
                    // On any failure the caller receives an empty string rather than an exception.
                    xmlString = string.Empty;
                }
            }
            
            return xmlString;
        }

        public void LayoutFromXml(string xmlString)
        {
            // A null or empty string leaves the current layout untouched.
            if (string.IsNullOrEmpty(xmlString))
            {
                ApplicationLogger.LogMessage(@"The Layout string is empty. Cannot restore Layout.", null);
                return;
            }

            using (StringReader stream = new StringReader(xmlString))
            {                
                try
                {                                       
                    XmlSerializer deserializer = new XmlSerializer(typeof(DataGridLayout));
                    XmlReaderSettings readerSettings = new XmlReaderSettings();
                    // The reader rejects any DTD and has no resolver, so the stored XML cannot
                    // pull in external resources.
                    readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                    readerSettings.XmlResolver = null;

                    using (XmlReader reader = XmlReader.Create(stream, readerSettings))
                    {
                        // If deserialization throws, this assignment does not happen and the
                        // previous layout stays in place.
                        this.Layout = (DataGridLayout)deserializer.Deserialize(reader);
                    }

                    this.Layout.ActivateLocalization(true, this.GetType().Name.Replace("LayoutProvider", string.Empty));
                }
                catch (Exception ex)
                {
                    string errorcaption = PELVOVAN.Internal.Common.Utils.StringResourceHelper.GetString("CommonMessageBoxErrorCaption"); 
                    ApplicationLogger.ShowErrorDialog(ex, errorcaption, MessageBoxImage.Exclamation, false);                    
                }
            }
        }

        #region Abstract Methods

        /// <summary>
        /// Subclasses persist the XML from LayoutToXml and report whether storing succeeded.
        /// </summary>
        public abstract bool StoreLayout();
        #endregion
        
    }
}
