/*
 * Holds a data grid's saved column layout as XML-serializable objects: DataGridLayout keeps one
 * ColumnLayout per column with its position, width, visibility, sort state and display name. The
 * localization switch and layout name are XmlIgnore, so after loading they stay off until
 * ActivateLocalization sets them on every column. From then on, display names are looked up in
 * string resources, and Update finds a column by that current display name.
 */
using PELVOVAN.Internal.Common.Utils;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace PELVOVAN.Apps.Administration.UIControls
{
    public class ColumnLayout
    {
        private string colName = string.Empty;
        private string colDisplayName = string.Empty;
        private int colIndex = 0;
        private double colWidth;
        private bool colHidden = false;
        private bool colSorted = false;
        private ListSortDirection? sortDirection = null;
        private string colTemplate = string.Empty;

        /// <summary>
        /// Repeats the field initializers; ColTemplate keeps its initializer value.
        /// </summary>
        public ColumnLayout()
        {
            this.ColName = string.Empty;
            this.ColDisplayName = string.Empty;
            this.ColIndex = 0;
            this.ColWidth = 0;
            this.IsHidden = false;
            this.ColSorted = false;
            this.SortDirection = null;
        }

        public string ColName
        {
            get { return colName; }
            set { colName = value; }
        }

        public string ColDisplayName
        {
            get 
            {
                if (this.IsLocalizationEnabled == false)
                {
                    return this.NonLocalizedColDisplayName;
                }
                
                // With LayoutName "Grid" and ColName "Size" the key is "Grid_Size". A resource
                // result that is empty or equal to the key counts as missing, and the stored name
                // is used instead.
                string key = this.LayoutName + @"_" + this.ColName;
                string value = StringResourceHelper.GetString(key);
                if (string.IsNullOrEmpty(value) || value == key)
                {
                    value = this.NonLocalizedColDisplayName;
                }

                return value;
            }

            // Stores the raw name, while the getter may return a localized one. A value written
            // and read back can therefore differ, and serialization writes whatever the getter
            // returns.
            set { colDisplayName = value; }
        }

        public int ColIndex
        {
            get { return colIndex; }
            set { colIndex = value; }
        }

        public double ColWidth
        {
            get { return colWidth; }
            set { colWidth = value; }
        }

        public bool IsHidden
        {
            get { return colHidden; }
            set { colHidden = value; }
        }

        public bool ColSorted
        {
            get { return colSorted; }
            set { colSorted = value; }
        }

        public ListSortDirection? SortDirection
        {
            get { return sortDirection; }
            set { sortDirection = value; }
        }

        public string ColTemplate
        {
            get { return colTemplate; }
            set { colTemplate = value; }
        }

        /// <summary>
        /// Not serialized, so it is false after a load until ActivateLocalization sets it.
        /// </summary>
        [XmlIgnore]
        public bool IsLocalizationEnabled { get; set; }

        [XmlIgnore]
        public string LayoutName { get; set; }

        private string NonLocalizedColDisplayName
        {
            get
            {
                // This getter has a side effect: when no display name was stored, it copies
                // colName into colDisplayName, so later reads and serialization carry that name.
                if (!string.IsNullOrEmpty(colDisplayName))
                {
                    return colDisplayName;
                }

                // Workaround for compatibility with previous versions,
                // Previous versions didn't have display names
                // In that case we will use colName as non-localized display name
                return (colDisplayName = colName);
            }
        }
    }

    public class DataGridLayout
    {
        private List<ColumnLayout> layoutDefinitions = new List<ColumnLayout>();

        public DataGridLayout()
        {
        }

        public List<ColumnLayout> LayoutDefinitions
        {
            get { return layoutDefinitions; }
            set { layoutDefinitions = value; }
        }

        public void Update(string name, int index, double width, bool ishidden, bool issorted, ListSortDirection? sortDir)
        {
            foreach (ColumnLayout layout in LayoutDefinitions)
            {
                // Compares against the current display name, which is localized when enabled, so
                // callers pass the header text as shown. Only the first match is updated, and an
                // unknown name changes nothing.
                if (layout.ColDisplayName == name)
                {
                    layout.ColIndex = index;
                    layout.ColSorted = issorted;
                    layout.ColWidth = width;
                    layout.IsHidden = ishidden;
                    layout.SortDirection = sortDir;
                    break;
                }
            }
        }

        /// <summary>
        /// Reaches only the columns in the list right now; columns added later, or a newly loaded
        /// layout, need another call.
        /// </summary>
        public void ActivateLocalization(bool value, string layoutName)
        {
            foreach (ColumnLayout layout in LayoutDefinitions)
            {
                layout.IsLocalizationEnabled = value;
                layout.LayoutName = layoutName;
            }
        }
    }
}
