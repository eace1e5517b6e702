/*
 * Holds one saved filter (name, filter string, last-edit time, default flag and description) and
 * moves lists of such filters to and from a single string application setting as XML. Load reads
 * the setting through a UTF-16 stream into XmlSerializer, Save writes it back through XmlWriter,
 * and GetDefaultFilter builds on Load to pick the flagged entry. A second, string-only path
 * (GetObjectData and the SerializationInfo constructor) writes every value as text: the time
 * through DateToString and the flag as "Yes"/"No". StringToDate and DateToString use the same
 * fixed invariant-culture pattern, so either one reads the other's output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace PELVOVAN.Samples.ReportingDemo
{
    /// <summary>
    /// XmlSerializer needs the public parameterless constructor below to rebuild items, and it maps
    /// each [XmlAttribute] property to an attribute of the item element.
    /// </summary>
    [Serializable]
    public class FilterData
    {
        /// <summary>
        /// Fallback item that GetDefaultFilter returns when no stored filter is flagged as default;
        /// Descripition stays null here.
        /// </summary>
        public FilterData()
        {
            this.Name = "0";
            this.LastEditDateTime = DateTime.UtcNow;

            // Static field initializers run before any instance constructor, so this is always the
            // empty string.
            this.FilterString = _defaultFilterString;
            this.DefaultFilter = false;
        }
        
        public FilterData(string name, DateTime lastEditDateTime, string filterString, bool defaultFilter, string description)
        {
            this.Name = name;
            this.LastEditDateTime = lastEditDateTime;

            this.FilterString = filterString;
            this.DefaultFilter = defaultFilter;
            this.Descripition = description;
        }

        /// <summary>
        /// Copies field by field; originalItem must not be null, as its members are read directly.
        /// </summary>
        public FilterData(FilterData originalItem)
        {
            this.Name = originalItem.Name;
            this.LastEditDateTime = originalItem.LastEditDateTime;

            this.FilterString = originalItem.FilterString;
            this.DefaultFilter = originalItem.DefaultFilter;
            this.Descripition = originalItem.Descripition;
        }

        /// <summary>
        /// Reads the keys GetObjectData writes, all as strings; the time must match the
        /// StringToDate pattern or parsing throws.
        /// </summary>
        public FilterData(SerializationInfo info, StreamingContext ctxt) 
        {
            this.Name = (string)info.GetValue("Name", typeof(string));
            this.LastEditDateTime = StringToDate((string)info.GetValue("LastEditDateTime", typeof(string)));

            this.FilterString = (string)info.GetValue("FilterString", typeof(string));
            // Any value starting with "y" in any case counts as true, so "Yes" reads back as true
            // and "No" as false.
            this.DefaultFilter = ((string)info.GetValue("DefaultFilter", typeof(string))).StartsWith("y", StringComparison.InvariantCultureIgnoreCase);
            this.Descripition = (string)info.GetValue("Descripition", typeof(string));
        }

        [XmlAttribute()]
        public string Name
        {
            get { return this._name; }
            set { this._name = value; }
        }

        [XmlAttribute()]
        public DateTime LastEditDateTime
        {
            get { return this._lastEditDateTime; }
            set { this._lastEditDateTime = value; }
        }

        [XmlAttribute()]
        public string FilterString
        {
            get { return this._filterString; }
            set { this._filterString = value; }
        }

        [XmlAttribute()]
        public bool DefaultFilter
        {
            get { return this._defaultFilter; }
            set { this._defaultFilter = value; }
        }

        [XmlAttribute()]
        public string Descripition
        {
            get { return this._descripition; }
            set { this._descripition = value; }
        }

        /// <summary>
        /// Needs the exact pattern with a comma before three millisecond digits; any other shape
        /// throws FormatException. With AssumeUniversal the text is taken as UTC and
        /// AdjustToUniversal keeps the result in UTC.
        /// </summary>
        public static DateTime StringToDate(string dateString)
        {
            return DateTime.ParseExact(
                dateString,
                "yyyy-MM-dd HH:mm:ss,fff", 
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal
            );
        }

        /// <summary>
        /// Formats the value as given, with no conversion to UTC, in the same pattern StringToDate
        /// parses.
        /// </summary>
        public static string DateToString(DateTime dateTime)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss,fff}", dateTime);
        }

        public static List<FilterData> LoadAllFilterDataFromAppSettings()
        {
            List<FilterData> retval = new List<FilterData>();

            try
            {
                    // The setting string is written into memory as UTF-16, then the stream is
                    // rewound so XmlReader reads it from the start.
                    using (MemoryStream memstream = new MemoryStream())
                {
                    StreamWriter writer = new StreamWriter(memstream, Encoding.Unicode);
                    writer.Write(Properties.Settings.Default.TextBlockFilters);
                    // Flush pushes the buffered text into memstream; without it the reader would
                    // see an empty or partial stream.
                    writer.Flush();
                    memstream.Seek(0, SeekOrigin.Begin);

                    XmlReader xmlReader = XmlReader.Create(memstream);

                    XmlSerializer serializerFilterDataList = 
                        new XmlSerializer(typeof(List<FilterData>));

                    // An empty or malformed setting makes Deserialize throw; the catch below
                    // rethrows with the original as the inner exception.
                    retval = (List<FilterData>)serializerFilterDataList.Deserialize(xmlReader);
                    return retval;
                }
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred while reading TextBlock filters. No data retrieved.", e);
            }
        }

        public static void SaveAllFilterDataToAppSettings(List<FilterData> filterDataList)
        {
            try
            {
                StringBuilder builder = new StringBuilder();
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Encoding = System.Text.Encoding.Unicode;

                // XmlWriter buffers its output, so the Flush call is needed before builder holds
                // the whole document.
                XmlWriter writer = XmlWriter.Create(builder, settings);

                XmlSerializer serializerFilterDataList = new XmlSerializer(typeof(List<FilterData>));
                serializerFilterDataList.Serialize(writer, filterDataList);
                writer.Flush();

                // Only the in-memory setting is replaced; this method does not call Save on the
                // settings.
                Properties.Settings.Default.TextBlockFilters = builder.ToString();
            }
            catch (Exception e)
            {
                throw new Exception("An error occurred while saving filters.", e);
            }
        }

        /// <summary>
        /// Returns the first loaded item whose DefaultFilter is true. If none is flagged, or
        /// loading throws (the exception is swallowed), a new default-constructed item is returned
        /// instead.
        /// </summary>
        public static FilterData GetDefaultFilter()
        {
            try
            {
                List<FilterData> filterDataList = LoadAllFilterDataFromAppSettings();

                foreach (FilterData item in filterDataList)
                {
                    if (item.DefaultFilter)
                    {
                        return item;
                    }
                }
            }
            catch
            {
            }
            return new FilterData();
        }

        /// <summary>
        /// Writes the values under the same keys the SerializationInfo constructor reads, turning
        /// the time and flag into text.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext ctxt)
        {
            info.AddValue("Name", this.Name);
            info.AddValue("LastEditDateTime", DateToString(this.LastEditDateTime));
            info.AddValue("FilterString", this.FilterString);
            info.AddValue("DefaultFilter", this.DefaultFilter ? "Yes" : "No");
            info.AddValue("Descripition", this.Descripition);
        }
        public override string ToString()
        {
            return string.Format(
                "Name: {0}\nFilterString: {1}\nLastEditDateTime: {2}\nDefaultFilter: {3}\nDescription: {4}", 
                this.Name, 
                this.FilterString,
                DateToString(this.LastEditDateTime),
                this.DefaultFilter ? "Yes" : "No",
                this.Descripition
            );
        }

        private static string _defaultFilterString = string.Empty;

        private string _name;
        private DateTime _lastEditDateTime;
        private string _filterString;
        private bool _defaultFilter;
        private string _descripition;
    }
}
