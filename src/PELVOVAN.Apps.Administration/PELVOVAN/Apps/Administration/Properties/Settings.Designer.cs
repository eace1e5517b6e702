namespace PELVOVAN.Apps.Administration.Properties {
    
    
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "11.0.0.0")]
    internal sealed partial class Settings : global::System.Configuration.ApplicationSettingsBase {
        public Settings() {
        }

        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));

        public static Settings Default {
            get {
                return defaultInstance;
            }
        }

        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
        <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
          <LayoutDefinitions>
            <ColumnLayout>
              <ColName>Name</ColName>
              <ColIndex>0</ColIndex>
              <ColWidth>100</ColWidth>
              <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
            </ColumnLayout>
            <ColumnLayout>
              <ColName>Language</ColName>
              <ColIndex>1</ColIndex>
              <ColWidth>70</ColWidth>
              <IsHidden>false</IsHidden>
              <ColSorted>false</ColSorted>
              <SortDirection xsi:nil=""true"" />
            </ColumnLayout>
            <ColumnLayout>
              <ColName>InstallationDate</ColName>
              <ColDisplayName>Install Date</ColDisplayName>
              <ColIndex>2</ColIndex>
              <ColWidth>130</ColWidth>
              <IsHidden>true</IsHidden>
              <ColSorted>false</ColSorted>
              <SortDirection xsi:nil=""true"" />
            </ColumnLayout>
            <ColumnLayout>
              <ColName>Description</ColName>
              <ColIndex>3</ColIndex>
              <ColWidth>250</ColWidth>
              <IsHidden>false</IsHidden>
              <ColSorted>false</ColSorted>
              <SortDirection xsi:nil=""true"" />
            </ColumnLayout>
            <ColumnLayout>
              <ColName>Version</ColName>
              <ColIndex>4</ColIndex>
              <ColWidth>100</ColWidth>
              <IsHidden>false</IsHidden>
              <ColSorted>false</ColSorted>
              <SortDirection xsi:nil=""true"" />
            </ColumnLayout>
            <ColumnLayout>
              <ColName>PackageFiles</ColName>
              <ColDisplayName>Package Files</ColDisplayName>
              <ColIndex>5</ColIndex>
              <ColWidth>1</ColWidth>
              <IsHidden>true</IsHidden>
              <ColSorted>false</ColSorted>
              <SortDirection xsi:nil=""true"" />
            </ColumnLayout>
            <ColumnLayout>
              <ColName>ProductId</ColName>
              <ColDisplayName>Product Id</ColDisplayName>
              <ColIndex>6</ColIndex>
              <ColWidth>1</ColWidth>
              <IsHidden>true</IsHidden>
              <ColSorted>false</ColSorted>
              <SortDirection xsi:nil=""true"" />
            </ColumnLayout>
          </LayoutDefinitions>
        </DataGridLayout>")]
        public string SRPackageGridLayout {
            get {
                return ((string)(this["SRPackageGridLayout"]));
            }
            set {
                this["SRPackageGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>LogonName</ColName>
                <ColDisplayName>Logon Name</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Gender</ColName>
                <ColIndex>1</ColIndex>
                <ColWidth>60</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>FullName</ColName>
                <ColDisplayName>Full Name</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Description</ColName>
                <ColIndex>3</ColIndex>
                <ColWidth>200</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>IsAuthor</ColName>
                <ColDisplayName>Author</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>1</ColWidth>                
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>IsEditor</ColName>
                <ColDisplayName>Editor</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>IsSystemAdministrator</ColName>
                <ColDisplayName>System Administrator</ColDisplayName>
                <ColIndex>6</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>IsReportingGroupAdministrator</ColName>
                <ColDisplayName>Reporting Group Administrator</ColDisplayName>
                <ColIndex>7</ColIndex>
                <ColWidth>180</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomGuid</ColName>
                <ColDisplayName>Custom GUID</ColDisplayName>
                <ColIndex>8</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomNumericField</ColName>
                <ColDisplayName>Custom Number</ColDisplayName>
                <ColIndex>9</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomStringField</ColName>
                <ColDisplayName>Custom String</ColDisplayName>
                <ColIndex>10</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string UserGridLayout {
            get {
                return ((string)(this["UserGridLayout"]));
            }
            set {
                this["UserGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Name</ColName>
                <ColIndex>0</ColIndex>
                <ColWidth>300</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Description</ColName>
                <ColIndex>3</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CreationTime</ColName>
                <ColDisplayName>Creation Time</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>116</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Language</ColName>
                <ColIndex>1</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>TopicPackageId</ColName>
                <ColDisplayName>Topic Package Id</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>UnknownWordCount</ColName>
                <ColDisplayName>Unknown Word Count</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>              
              <ColumnLayout>
                <ColName>Id</ColName>
                <ColIndex>7</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string ReportingGroupGridLayout {
            get {
                return ((string)(this["ReportingGroupGridLayout"]));
            }
            set {
                this["ReportingGroupGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>SpeechRecognitionPackageProductId</ColName>
                <ColDisplayName>SRPackage Product Id</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>ProductId</ColName>
                <ColDisplayName>Product Id</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Name</ColName>
                <ColIndex>2</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Description</ColName>
                <ColIndex>5</ColIndex>
                <ColWidth>260</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Language</ColName>
                <ColIndex>3</ColIndex>
                <ColWidth>70</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>InstallationDate</ColName>
                <ColDisplayName>Install Date</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>120</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Version</ColName>
                <ColIndex>6</ColIndex>
                <ColWidth>150</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>PackageFiles</ColName>
                <ColDisplayName>Package Files</ColDisplayName>
                <ColIndex>7</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string TopicPackageGridLayout {
            get {
                return ((string)(this["TopicPackageGridLayout"]));
            }
            set {
                this["TopicPackageGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string TemplateGridLayout {
            get {
                return ((string)(this["TemplateGridLayout"]));
            }
            set {
                this["TemplateGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Name</ColName>
                <ColDisplayName>Name</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>              
              <ColumnLayout>
                <ColName>Language</ColName>
                <ColDisplayName>Language</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Descending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Description</ColName>
                <ColDisplayName>Description</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>SpokenAs</ColName>
                <ColDisplayName>Spoken As</ColDisplayName>
                <ColIndex>3</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CreationTime</ColName>
                <ColDisplayName>Created</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>120</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>LastModificationTime</ColName>
                <ColDisplayName>Modified</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>120</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomStringField1</ColName>
                <ColDisplayName>String 1</ColDisplayName>
                <ColIndex>6</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomStringField2</ColName>
                <ColDisplayName>String 2</ColDisplayName>
                <ColIndex>7</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomStringField3</ColName>
                <ColDisplayName>String 3</ColDisplayName>
                <ColIndex>8</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomStringField4</ColName>
                <ColDisplayName>String 4</ColDisplayName>
                <ColIndex>9</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomStringField5</ColName>
                <ColDisplayName>String 5</ColDisplayName>
                <ColIndex>10</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomNumericField1</ColName>
                <ColDisplayName>Integer 1</ColDisplayName>
                <ColIndex>11</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomNumericField2</ColName>
                <ColDisplayName>Integer 2</ColDisplayName>
                <ColIndex>12</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomNumericField3</ColName>
                <ColDisplayName>Integer 3</ColDisplayName>
                <ColIndex>13</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomNumericField4</ColName>
                <ColDisplayName>Integer 4</ColDisplayName>
                <ColIndex>14</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CustomNumericField5</ColName>
                <ColDisplayName>Integer 5</ColDisplayName>
                <ColIndex>15</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string TextBlockGridLayout {
            get {
                return ((string)(this["TextBlockGridLayout"]));
            }
            set {
                this["TextBlockGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Name</ColName>
                <ColDisplayName>Reporting Group</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>300</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Description</ColName>
                <ColIndex>3</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>CreationTime</ColName>
                <ColDisplayName>Creation Time</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>116</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Language</ColName>
                <ColIndex>1</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>TopicPackageId</ColName>
                <ColDisplayName>Topic Package Id</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>UnknownWordCount</ColName>
                <ColDisplayName>Unknown Word Count</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Descending</SortDirection>                
              </ColumnLayout>                            
              <ColumnLayout>
                <ColName>Id</ColName>
                <ColIndex>7</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>SharedLexicon</ColName>
                <ColIndex>7</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>SharedLanguageModel</ColName>
                <ColIndex>7</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string RGAdaptationGridLayout {
            get {
                return ((string)(this["RGAdaptationGridLayout"]));
            }
            set {
                this["RGAdaptationGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>StatusIcon</ColName>
                <ColDisplayName>></ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>24</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <ColTemplate>StatusIconCellTemplate</ColTemplate>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Grapheme</ColName>
                <ColDisplayName>Grapheme</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>120</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>ReportingGroupId</ColName>
                <ColDisplayName>Reporting Group Id</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Count</ColName>
                <ColDisplayName>Count</ColDisplayName>
                <ColIndex>3</ColIndex>
                <ColWidth>116</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Descending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Status</ColName>
                <ColDisplayName>Status</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>              
              <ColumnLayout>
                <ColName>LastTimeDetected</ColName>
                <ColDisplayName>Last Time Detected</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>120</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Occurrences</ColName>
                <ColDisplayName>Occurrences</ColDisplayName>
                <ColIndex>6</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>Id</ColName>
                <ColIndex>7</ColIndex>
                <ColWidth>1</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>              
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string UnknownWordGridLayout {
            get {
                return ((string)(this["UnknownWordGridLayout"]));
            }
            set {
                this["UnknownWordGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>User</ColName>
                <ColDisplayName>User</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <ColTemplate>NewWordLocationCellTemplate</ColTemplate>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>              
                <ColName>TextSurrounding</ColName>
                <ColDisplayName>Text Surrounding</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>1000</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <ColTemplate>OccurranceCellTemplate</ColTemplate>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string NewWordLocationGridLayout {
            get {
                return ((string)(this["NewWordLocationGridLayout"]));
            }
            set {
                this["NewWordLocationGridLayout"] = value;
            }
        }
        
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLogOnPassword {
            get {
                return ((string)(this["LastLogOnPassword"]));
            }
            set {
                this["LastLogOnPassword"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string DataCollectionPath {
            get {
                return ((string)(this["DataCollectionPath"]));
            }
            set {
                this["DataCollectionPath"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLogOnName {
            get {
                return ((string)(this["LastLogOnName"]));
            }
            set {
                this["LastLogOnName"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>ComputerName</ColName>
                <ColDisplayName>Computer Name</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
              <ColumnLayout>
                <ColName>OperatingSystem</ColName>
                <ColDisplayName>Operating System</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>              
              <ColumnLayout>
                <ColName>LastHeartBeat</ColName>
                <ColDisplayName>Last Heartbeat</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>IsAssignedDeferredRecognitionActivity</ColName>
                <ColDisplayName>Deferred Recognition</ColDisplayName>
                <ColIndex>3</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>NumberDeferredRecognitionActivities</ColName>
                <ColDisplayName>Amount of Deferred Recognition Activities</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>55</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>               
              <ColumnLayout>
                <ColName>IsAssignedAcousticAdaptationActivity</ColName>
                <ColDisplayName>Acoustic Adaptation</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>NumberAcousticAdaptationActivities</ColName>
                <ColDisplayName>Amount of Acoustic Adaptation Activities</ColDisplayName>
                <ColIndex>6</ColIndex>
                <ColWidth>55</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>               
              <ColumnLayout>
                <ColName>IsAssignedReportingGroupAdaptationActivity</ColName>
                <ColDisplayName>Reporting Group Adaptation</ColDisplayName>
                <ColIndex>7</ColIndex>
                <ColWidth>130</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>IsAssignedFrontendRemote</ColName>
                <ColDisplayName>Frontend Remote</ColDisplayName>
                <ColIndex>8</ColIndex>
                <ColWidth>120</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>              
              <ColumnLayout>
                <ColName>CpuCoreCount</ColName>
                <ColDisplayName>CPU Core(s)</ColDisplayName>
                <ColIndex>9</ColIndex>
                <ColWidth>116</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>PhysicalMemory</ColName>
                <ColDisplayName>Physical Memory</ColDisplayName>
                <ColIndex>10</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>
              <ColumnLayout>
                <ColName>FreeDiskSpace</ColName>
                <ColDisplayName>Free Disk Space</ColDisplayName>
                <ColIndex>11</ColIndex>
                <ColWidth>80</ColWidth>
                <IsHidden>true</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection xsi:nil=""true"" />
              </ColumnLayout>                            
            </LayoutDefinitions>
          </DataGridLayout>")]
        public string NodeGridLayout {
            get {
                return ((string)(this["NodeGridLayout"]));
            }
            set {
                this["NodeGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>AuthorName</ColName>
                <ColDisplayName>Author Name</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>DocumentId</ColName>
                <ColDisplayName>Document Id</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Stage</ColName>
                <ColDisplayName>Stage</ColDisplayName>
                <ColIndex>3</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Priority</ColName>
                <ColDisplayName>Priority</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>CustomStringField</ColName>
                <ColDisplayName>Custom String</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>SubmissionDate</ColName>
                <ColDisplayName>Submission Date</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>            
          </DataGridLayout>")]
        public string WorkflowInfoGridLayout {
            get {
                return ((string)(this["WorkflowInfoGridLayout"]));
            }
            set {
                this["WorkflowInfoGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string UWExportFile {
            get {
                return ((string)(this["UWExportFile"]));
            }
            set {
                this["UWExportFile"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute(@"<?xml version=""1.0"" encoding=""utf-16""?>
          <DataGridLayout xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"">
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Language</ColName>
                <ColDisplayName>Language</ColDisplayName>
                <ColIndex>2</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Status</ColName>
                <ColDisplayName>Status</ColDisplayName>
                <ColIndex>0</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>true</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>LastStatusChange</ColName>
                <ColDisplayName>Last change</ColDisplayName>
                <ColIndex>4</ColIndex>
                <ColWidth>125</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions> 
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>DataCollection</ColName>
                <ColDisplayName>Data Collection</ColDisplayName>
                <ColIndex>8</ColIndex>
                <ColWidth>100</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>   
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>Type</ColName>
                <ColDisplayName>Type</ColDisplayName>
                <ColIndex>1</ColIndex>
                <ColWidth>160</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>  
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>SpeechDocumentId</ColName>
                <ColDisplayName>SpeechDocument ID</ColDisplayName>
                <ColIndex>9</ColIndex>
                <ColWidth>225</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions> 
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>ReportingGroup</ColName>
                <ColDisplayName>Reporting Group</ColDisplayName>
                <ColIndex>7</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions> 
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>DeviceTyp</ColName>
                <ColDisplayName>Device Typ</ColDisplayName>
                <ColIndex>6</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>  
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>User</ColName>
                <ColDisplayName>User</ColDisplayName>
                <ColIndex>5</ColIndex>
                <ColWidth>110</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>                                                                                         
            <LayoutDefinitions>
              <ColumnLayout>
                <ColName>SubmitDate</ColName>
                <ColDisplayName>Submit Date</ColDisplayName>
                <ColIndex>3</ColIndex>
                <ColWidth>125</ColWidth>
                <IsHidden>false</IsHidden>
                <ColSorted>false</ColSorted>
                <SortDirection>Ascending</SortDirection>
              </ColumnLayout>
            </LayoutDefinitions>            
          </DataGridLayout>")]
        public string AdaStoreGridLayout {
            get {
                return ((string)(this["AdaStoreGridLayout"]));
            }
            set {
                this["AdaStoreGridLayout"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportStatSource {
            get {
                return ((string)(this["ExportStatSource"]));
            }
            set {
                this["ExportStatSource"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string ExportStatDestination {
            get {
                return ((string)(this["ExportStatDestination"]));
            }
            set {
                this["ExportStatDestination"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("5")]
        public int NewWordsDisplayMinCount {
            get {
                return ((int)(this["NewWordsDisplayMinCount"]));
            }
            set {
                this["NewWordsDisplayMinCount"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string LastLogOnLanguage {
            get {
                return ((string)(this["LastLogOnLanguage"]));
            }
            set {
                this["LastLogOnLanguage"] = value;
            }
        }
    }
}
