namespace PELVOVAN.Samples.ReportingDemo.Properties
{
    /// <summary>
    /// The demo's user settings (written in the form the settings designer gives them). They are
    /// stored per user by ApplicationSettingsBase and written back by Save().
    /// </summary>
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase
    {
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default
        {
            get
            {
                return defaultInstance;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool IntermediateSDSaveEnabled
        {
            get
            {
                return ((bool)(this["IntermediateSDSaveEnabled"]));
            }
            set
            {
                this["IntermediateSDSaveEnabled"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string IntermediateSDSaveFolder
        {
            get
            {
                return ((string)(this["IntermediateSDSaveFolder"]));
            }
            set
            {
                this["IntermediateSDSaveFolder"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public ulong LastAudioBackspaceValue
        {
            get
            {
                return ((ulong)(this["LastAudioBackspaceValue"]));
            }
            set
            {
                this["LastAudioBackspaceValue"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("0")]
        public int LastModeIndex
        {
            get
            {
                return ((int)(this["LastModeIndex"]));
            }
            set
            {
                this["LastModeIndex"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPlaybackDeviceDescription
        {
            get
            {
                return ((string)(this["LastPlaybackDeviceDescription"]));
            }
            set
            {
                this["LastPlaybackDeviceDescription"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastPlaybackDeviceName
        {
            get
            {
                return ((string)(this["LastPlaybackDeviceName"]));
            }
            set
            {
                this["LastPlaybackDeviceName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastRecordingDeviceDescription
        {
            get
            {
                return ((string)(this["LastRecordingDeviceDescription"]));
            }
            set
            {
                this["LastRecordingDeviceDescription"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastRecordingDeviceName
        {
            get
            {
                return ((string)(this["LastRecordingDeviceName"]));
            }
            set
            {
                this["LastRecordingDeviceName"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastReportingGroup
        {
            get
            {
                return ((string)(this["LastReportingGroup"]));
            }
            set
            {
                this["LastReportingGroup"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("False")]
        public bool LastSynchronizeWithTextCursorValue
        {
            get
            {
                return ((bool)(this["LastSynchronizeWithTextCursorValue"]));
            }
            set
            {
                this["LastSynchronizeWithTextCursorValue"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastUser
        {
            get
            {
                return ((string)(this["LastUser"]));
            }
            set
            {
                this["LastUser"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Layouts/SEC.xml")]
        public string Layout_SECFile
        {
            get
            {
                return ((string)(this["Layout_SECFile"]));
            }
            set
            {
                this["Layout_SECFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Layouts/MEC.xml")]
        public string Layout_MECFile
        {
            get
            {
                return ((string)(this["Layout_MECFile"]));
            }
            set
            {
                this["Layout_MECFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Layouts/MFS.xml")]
        public string Layout_MFSFile
        {
            get
            {
                return ((string)(this["Layout_MFSFile"]));
            }
            set
            {
                this["Layout_MFSFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Layouts/DX_SEC.xml")]
        public string Layout_DX_SECFile
        {
            get
            {
                return ((string)(this["Layout_DX_SECFile"]));
            }
            set
            {
                this["Layout_DX_SECFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Layouts/DX_MEC.xml")]
        public string Layout_DX_MECFile
        {
            get
            {
                return ((string)(this["Layout_DX_MECFile"]));
            }
            set
            {
                this["Layout_DX_MECFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("Layouts/DX_MFS.xml")]
        public string Layout_DX_MFSFile
        {
            get
            {
                return ((string)(this["Layout_DX_MFSFile"]));
            }
            set
            {
                this["Layout_DX_MFSFile"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("WPF_RichTextBox")]
        public string NewDocumentControl
        {
            get
            {
                return ((string)(this["NewDocumentControl"]));
            }
            set
            {
                this["NewDocumentControl"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("SEC")]
        public string NewDocumentSetting
        {
            get
            {
                return ((string)(this["NewDocumentSetting"]));
            }
            set
            {
                this["NewDocumentSetting"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        public global::System.Collections.Specialized.StringCollection RecentEmulateRecognitionStrings
        {
            get
            {
                return ((global::System.Collections.Specialized.StringCollection)(this["RecentEmulateRecognitionStrings"]));
            }
            set
            {
                this["RecentEmulateRecognitionStrings"] = value;
            }
        }

        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TextBlockFilters
        {
            get
            {
                return ((string)(this["TextBlockFilters"]));
            }
            set
            {
                this["TextBlockFilters"] = value;
            }
        }
    }
}
