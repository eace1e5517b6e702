/*
 * Defines the XML document shape of an environment configuration record and of one file entry in
 * it, for reading and writing with XmlSerializer. XmlEnvironmentConfig maps each scalar value to
 * an attribute on the EnvironmentConfig root element, which sits in its own XML namespace. It also
 * holds two child lists: RegistryKeys, written as RegistryKey elements, and Files, written as File
 * elements. Each File is an XmlProfileFileInfo whose values are also attributes. Neither class
 * validates, converts or links its values, so what is read back is exactly what was set or
 * deserialized.
 */
using System;
using System.Xml.Serialization;
using PELVOVAN.Internal.Common;
using System.Collections.Generic;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    //============================================================================
    [Serializable()]
    [XmlRoot("EnvironmentConfig", Namespace="http://brivarel.net/EnvironmentConfig")]
    public class XmlEnvironmentConfig
    //============================================================================
    {
        /// <summary>
        /// Until they are set, Guid fields hold Guid.Empty, numeric fields hold 0 and enum fields
        /// hold the value 0. XmlSerializer still writes these defaults as attributes, because no
        /// DefaultValue attributes or ShouldSerialize methods are declared here.
        /// </summary>
        private Guid _id;
        /// <summary>
        /// String fields stay null until set. XmlSerializer writes no attribute for a null string,
        /// and when a document lacks that attribute the field stays null after reading.
        /// </summary>
        private string _logonName;
        private long _userId;
        private Guid _userGuid;
        private string _reportingGroup;
        private long _reportingGroupId;
        /// <summary>
        /// XmlSerializer writes enum values by member name, not by number. Renaming a member of
        /// InputDeviceType, SRLanguage or ProfileType therefore stops documents that were already
        /// written from being read back. Unless the enum is marked [Flags], serializing a value
        /// that no member names fails.
        /// </summary>
        private InputDeviceType _device;
        private SRLanguage _language;
        private int _acousticModelVersion;
        private ProfileType _profileType;
        private Guid _centralDbId;
        private string _sessionFolder;
        private long _lastUseTime;
        private string _ownerDescriptor;
        private string _creatorProcess;
        private string _windowsUserName;
        private string _windowsUserSID;
        private Guid _activeSessionGuid;
        private long _acousticAdaptationMaterialSeconds;
        /// <summary>
        /// Both lists are created together with the object and have no setter, so they are never
        /// null. XmlSerializer fills them by adding to these existing instances, because it cannot
        /// assign new lists.
        /// </summary>
        private List<string> _registryKeys = new List<string>();
        private List<XmlProfileFileInfo> _files = new List<XmlProfileFileInfo>();

        /// <summary>
        /// XmlSerializer needs this public parameterless constructor to create the object while
        /// reading. It leaves every value at its default and both lists empty.
        /// </summary>
        public XmlEnvironmentConfig()
        {
        }

        //============================================================================
        [XmlAttribute("Id")]
        public Guid Id
        //============================================================================
        {
            // A Guid is written as its hyphenated 8-4-4-4-12 hexadecimal text. Guid.Empty is
            // written too, as all zeros, rather than being left out.
            get { return _id; }
            set { _id = value; }
        }

        //============================================================================
        [XmlAttribute("LogonName")]
        public string LogonName
        //============================================================================
        {
            get { return _logonName; }
            set { _logonName = value; }
        }

        //============================================================================
        [XmlAttribute("UserId")]
        public long UserId
        //============================================================================
        {
            get { return _userId; }
            set { _userId = value; }
        }

        //============================================================================
        [XmlAttribute("UserGuid")]
        public Guid UserGuid
        //============================================================================
        {
            get { return _userGuid; }
            set { _userGuid = value; }
        }

        //============================================================================
        [XmlAttribute("ReportingGroup")]
        public string ReportingGroup
        //============================================================================
        {
            get { return _reportingGroup; }
            set { _reportingGroup = value; }
        }

        //============================================================================
        [XmlAttribute("ReportingGroupId")]
        public long ReportingGroupId
        //============================================================================
        {
            get { return _reportingGroupId; }
            set { _reportingGroupId = value; }
        }

        //============================================================================
        [XmlAttribute("Device")]
        public InputDeviceType Device
        //============================================================================
        {
            get { return _device; }
            set { _device = value; }
        }

        //============================================================================
        [XmlAttribute("Language")]
        public SRLanguage Language
        //============================================================================
        {
            get { return _language; }
            set { _language = value; }
        }

        //============================================================================
        [XmlAttribute("AcousticModelVersion")]
        public int AcousticModelVersion
        //============================================================================
        {
            get { return _acousticModelVersion; }
            set { _acousticModelVersion = value; }
        }

        //============================================================================
        [XmlAttribute("ProfileType")]
        public ProfileType ProfileType
        //============================================================================
        {
            get { return _profileType; }
            set { _profileType = value; }
        }

        //============================================================================
        [XmlAttribute("CentralDbId")]
        public Guid CentralDbId
        //============================================================================
        {
            get { return _centralDbId; }
            set { _centralDbId = value; }
        }

        //============================================================================
        [XmlAttribute("SessionFolder")]
        public string SessionFolder
        //============================================================================
        {
            get { return _sessionFolder; }
            set { _sessionFolder = value; }
        }

        //============================================================================
        [XmlAttribute("LastUseTime")]
        public long LastUseTime
        //============================================================================
        {
            // A plain long with no conversion. Whatever unit callers put in is stored and written
            // unchanged as an integer attribute.
            get { return _lastUseTime; }
            set { _lastUseTime = value; }
        }

        //============================================================================
        [XmlAttribute("OwnerDescriptor")]
        public string OwnerDescriptor
        //============================================================================
        {
            get { return _ownerDescriptor; }
            set { _ownerDescriptor = value; }
        }

        //============================================================================
        [XmlAttribute("WindowsUserName")]
        public string WindowsUserName
        //============================================================================
        {
            get { return _windowsUserName; }
            set { _windowsUserName = value; }
        }

        //============================================================================
        [XmlAttribute("WindowsUserSID")]
        public string WindowsUserSID
        //============================================================================
        {
            get { return _windowsUserSID; }
            set { _windowsUserSID = value; }
        }

        //============================================================================
        [XmlAttribute("CreatorProcess")]
        public string CreatorProcess
        //============================================================================
        {
            get { return _creatorProcess; }
            set { _creatorProcess = value; }
        }

        //============================================================================
        [XmlAttribute("ActiveSessionGuid")]
        public Guid ActiveSessionGuid
        //============================================================================
        {
            get { return _activeSessionGuid; }
            set { _activeSessionGuid = value; }
        }

        //============================================================================
        [XmlAttribute("AcousticAdaptationMaterialSeconds")]
        public long AcousticAdaptationMaterialSeconds
        //============================================================================
        {
            get { return _acousticAdaptationMaterialSeconds; }
            set { _acousticAdaptationMaterialSeconds = value; }
        }

        //============================================================================
        [XmlArray("RegistryKeys")]
        [XmlArrayItem("RegistryKey")]
        public List<string> RegistryKeys
        //============================================================================
        {
            // The list has a getter only, so callers change its contents but never replace it. The
            // field is returned without copying, so every holder of the reference sees the same
            // entries.
            get { return _registryKeys; }
        }

        //============================================================================
        [XmlArray("Files")]
        [XmlArrayItem("File")]
        public List<XmlProfileFileInfo> Files
        //============================================================================
        {
            // Entries keep their insertion order, and that is also the order of the File elements
            // inside the Files element when written.
            get { return _files; }
        }
    }

    //============================================================================
    [Serializable()]
    public class XmlProfileFileInfo
    //============================================================================
    {
        /// <summary>
        /// The Buildup and Release hash and size values are separate fields. Nothing in this class
        /// fills one from the other or compares them.
        /// </summary>
        private string _copyOf;
        private string _hashAtBuildup;
        private string _hashAtRelease;
        private string _key;
        private string _path;
        private long _sizeAtBuildup;
        private long _sizeAtRelease;
        /// <summary>
        /// FileFlags is a plain int rather than an enum, so it is written as a number and any bit
        /// combination round-trips unchanged.
        /// </summary>
        private int _fileFlags;

        /// <summary>
        /// XmlSerializer uses this constructor to create one object for each File element while
        /// reading the Files list.
        /// </summary>
        public XmlProfileFileInfo()
        {
        }

        //============================================================================
        [XmlAttribute("CopyOf")]
        public string CopyOf
        //============================================================================
        {
            // CopyOf is a free-form string. Nothing here checks that it matches the Key or Path of
            // another entry.
            get { return _copyOf; }
            set { _copyOf = value; }
        }

        //============================================================================
        [XmlAttribute("HashAtBuildup")]
        public string HashAtBuildup
        //============================================================================
        {
            // Hashes are held as strings with no format check, and the text is written and read
            // back verbatim.
            get { return _hashAtBuildup; }
            set { _hashAtBuildup = value; }
        }

        //============================================================================
        [XmlAttribute("HashAtRelease")]
        public string HashAtRelease
        //============================================================================
        {
            get { return _hashAtRelease; }
            set { _hashAtRelease = value; }
        }

        //============================================================================
        [XmlAttribute("Key")]
        public string Key
        //============================================================================
        {
            // Nothing here keeps Key unique within a Files list or non-null. Any lookup by Key
            // over that list has to handle duplicates and null itself.
            get { return _key; }
            set { _key = value; }
        }

        //============================================================================
        [XmlAttribute("Path")]
        public string Path
        //============================================================================
        {
            get { return _path; }
            set { _path = value; }
        }

        //============================================================================
        [XmlAttribute("SizeAtBuildup")]
        public long SizeAtBuildup
        //============================================================================
        {
            // Sizes are longs, so values beyond the int range keep their exact count.
            get { return _sizeAtBuildup; }
            set { _sizeAtBuildup = value; }
        }

        //============================================================================
        [XmlAttribute("SizeAtRelease")]
        public long SizeAtRelease
        //============================================================================
        {
            get { return _sizeAtRelease; }
            set { _sizeAtRelease = value; }
        }

        //============================================================================
        [XmlAttribute("FileFlags")]
        public int FileFlags
        //============================================================================
        {
            get { return _fileFlags; }
            set { _fileFlags = value; }
        }
    }
}
