using System;
namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Applies PELVOVAN setting attributes to config files
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    internal class PelvovanSettingAttribute : Attribute
    {
        private Guid guid;
        private string iniFileName;
        private string section;
        private string key;
        private bool isvolatile;
        private bool encrypted;
        private string defaultValue;
        private Type type;
        private string description;

        /// <summary>
        /// Initializes a new instance of the PelvovanSettingAttribute class.
        /// </summary>
        /// <param name="guid">Guid of the setting.</param>
        public PelvovanSettingAttribute(string guid)
        {
            // The string is parsed immediately, so a malformed Guid in an attribute surfaces when
            // the attribute instance is created, typically during reflection lookup.
            this.GuidString = guid;
        }

        /// <summary>
        /// Gets or sets Guid string.
        /// </summary>
        public string GuidString
        {
            // Guid.ToString returns lower-case hyphenated form, so upper-case input strings do not
            // round-trip unchanged.
            get
            {
                return this.Guid.ToString();
            }

            set
            {
                // Any parse failure, including a null value, is rethrown as a configuration
                // exception that names the offending string and keeps the original exception as
                // inner.
                try
                {
                    this.Guid = new global::System.Guid(value);
                }
                catch (Exception ex)
                {
                    throw new Exceptions.PELVOVANConfigurationException(string.Format("Guid '{0}' is not valid.", value),
                        ex, true);
                }
            }
        }

        /// <summary>
        /// Gets or sets Guid.
        /// </summary>
        public Guid Guid
        {
            get
            {
                return this.guid;
            }

            set
            {
                this.guid = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the ini file containing setting for this config.
        /// </summary>
        public string IniFileName
        {
            get
            {
                return this.iniFileName;
            }

            set
            {
                this.iniFileName = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the section in the ini file that have the config.
        /// </summary>
        public string Section
        {
            get
            {
                return this.section;
            }

            set
            {
                this.section = value;
            }
        }

        /// <summary>
        /// Gets or sets the name of the key that contains the config inside the section of the ini file.
        /// </summary>
        public string Key
        {
            get
            {
                return this.key;
            }

            set
            {
                this.key = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the config can be modified on a running system or it requires node restart to change.
        /// </summary>
        public bool Volatile
        {
            // Only a flag carried as metadata. Nothing in this class acts on it.
            get
            {
                return this.isvolatile;
            }

            set
            {
                this.isvolatile = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the config is encrypted or not.
        /// </summary>
        public bool Encrypted
        {
            // Only a flag carried as metadata. Nothing in this class decrypts a value.
            get
            {
                return this.encrypted;
            }

            set
            {
                this.encrypted = value;
            }
        }

        /// <summary>
        /// Gets or sets the default value of the config.
        /// </summary>
        public string DefaultValue
        {
            get
            {
                return this.defaultValue;
            }

            set
            {
                this.defaultValue = value;
            }
        }

        /// <summary>
        /// Gets or sets the type of the config.
        /// </summary>
        public Type Type
        {
            get
            {
                return this.type;
            }

            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Gets or sets the description of the config.
        /// </summary>
        public string Description
        {
            get
            {
                return this.description;
            }

            set
            {
                this.description = value;
            }
        }
    }
}
