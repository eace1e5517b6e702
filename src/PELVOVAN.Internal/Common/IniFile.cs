using System;
using System.Globalization;
using System.IO;
using System.Text;
using PELVOVAN.Common;
using PELVOVAN.Internal.Common.Utils;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// Wraps the Win32 private profile functions. Values are formatted and parsed with the
    /// invariant culture so files read the same on every locale.
    /// </summary>
    internal class IniFile
    {
        /// <summary>
        /// Default maximum total number of character allowed when enumerating the key names
        /// in the ini-file through <see cref="GetKeyNames"/>. otherwise the value of key item need to
        /// be explicitly specified by calling <see cref="GetString(string, string, string)"/>
        /// individually.
        /// </summary>
        private static int maxQueryBufferSize = 0xFFFF;

        /// <summary>
        /// The default given when looking for a missing key: three characters no value holds.
        /// </summary>
        private const string MissingKeyDefault = "\u0001\u0002\u0003";

        private CultureInfo CurrentCulture = CultureInfo.InvariantCulture;

        /// <summary>
        /// Initializes a new instance of the <code>IniFile</code> class that represents the ini-file
        /// by the specified filename and optionally create a new file if the file is not found.
        /// </summary>
        /// <param name="filename">Name of the ini-file, can be a relative path or an absolute path.</param>
        /// <param name="createFileIfNotExist">
        /// A boolean value indicates whether to create a new file if the specified file name
        /// cannot be found.</param>
        /// <exception cref="FileNotFoundException">If the file cannot be found.</exception>
        /// <exception cref="UnauthorizedAccessException">
        /// If the caller does not have the required permission to access the specified path.</exception>
        public IniFile(string filename, bool createFileIfNotExist = false)
        {
            FileInfo file = new FileInfo(filename);

            if (!file.Exists)
            {
                if (createFileIfNotExist)
                {
                    // The File.Create method returns an open FileStream object, we have to close this stream immediately.
                    // The using statement that implicitly invoke Dispose() to release all resources
                    // on the returned FileStream object.
                    using (File.Create(filename))
                    {
                        // do nothing
                    }
                }
                else
                {
                    throw new FileNotFoundException("Failed to find the specified file.", file.FullName);
                }
            }

            this.Filename = file.FullName;
        }

        /// <summary>
        /// Gets or sets the path to the ini-file represented by this <code>IniFile</code> instance. If
        /// the value of this property is not an absolute path, the relative path currently in use
        /// is combined to form a fully qualified path.
        /// </summary>
        public string Filename { get; set; }

        /// <summary>
        /// Retrieves the string associated with the given section and key name from the specified
        /// ini-file.
        /// </summary>
        /// <param name="filename">The path to the ini-file.</param>
        /// <param name="section">The name of the section to be retrieved.</param>
        /// <param name="key">The name of the key whose associated string is to be retrieved.</param>
        /// <param name="defaultValue">The value to returned when the requested key cannot be found.</param>
        /// <returns>The string associated with the given section and key name.</returns>
        public static string GetString(string filename, string section, string key, string defaultValue = null)
        {
            StringBuilder buffer = new StringBuilder(maxQueryBufferSize);

            if (section != null && key != null)
            {
                if (defaultValue == null)
                {
                    // Call GetPrivateProfileString once to determine whether the key exists or not.
                    int buflen = NativeMethods.GetPrivateProfileString(section, key, null, buffer, maxQueryBufferSize, filename);

                    // If the string is not found, call GetPrivateProfileString once more with a default string.
                    if (buflen == 0)
                    {
                        // Looked up again with a three-character default; getting that default
                        // back means the key is missing, and this method returns null instead of
                        // a string.
                        if (NativeMethods.GetPrivateProfileString(section, key, MissingKeyDefault, buffer, maxQueryBufferSize, filename) == 3
                            && buffer.ToString() == MissingKeyDefault)
                        {
                            // The key is missing.
                            return null;
                        }
                    }
                }
                else
                {
                    // With a non-null default the API puts that default into the buffer when the
                    // key is absent.
                    NativeMethods.GetPrivateProfileStringErrorHandling(section, key, defaultValue, buffer, maxQueryBufferSize, filename);
                }
            }
            return buffer.ToString();
        }

        /// <summary>
        /// Deletes the specified key in the given section of the ini-file represented by this
        /// <code>IniFile</code> instance.
        /// </summary>
        /// <param name="section">The ini file section where the key resides.</param>
        /// <param name="key">The key to delete.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void DeleteKey(string section, string key)
        {
            // A null value makes the native write delete the key.
            Set(section, key, (string)null);
        }

        /// <summary>
        /// Deletes the specified section and all its keys and values in the ini-file represented
        /// by this <code>IniFile</code> instance.
        /// </summary>
        /// <param name="section">The ini file section to delete.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        public void DeleteSection(string section)
        {
            // A null key deletes the whole section; the value argument is passed as this
            // instance's path.
            WritePrivateProfileStringErrorHandling(section, null, this.Filename);
        }

        /// <summary>
        /// Gets a list contains all section name in the ini-file represented by this <code>IniFile</code>
        /// instance.
        /// </summary>
        /// <returns>A list of section name from the ini-file.</returns>
        public string[] GetSectionNames()
        {
            try
            {
                var buffer = new byte[maxQueryBufferSize];
                // The API returns names separated by NUL and ending in a double NUL. A length
                // equal to size minus 2 is how it signals truncation.
                int bufLen = NativeMethods.GetPrivateProfileSectionNames(buffer, maxQueryBufferSize, this.Filename);

                // Check whether buffer indicate there is more data than the buffer was able to return.
                if (bufLen == (maxQueryBufferSize - 2))
                {
                    string ex = string.Format("Insufficient buffer size, (must smaller than ini-max-length {0} and the buffer 2 char less) to enumerate all names", maxQueryBufferSize);
                    PELVOVANContainer.CurrentLog.Error(ex);
                    throw new Exception(ex);
                }
                // Decoded as ASCII, so non-ASCII bytes turn into '?'. Trimming the NUL padding
                // first means no trailing empty entries; an empty file still yields one empty
                // string.
                return Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');
            }
            catch (Exception ex)
            {
                // Errors are logged and the caller gets null, not an exception.
                HandleINIFileGetException(ex.ToString(), ex);
                return null;
            }
        }

        /// <summary>
        /// Determines whether the the ini-file represented by this <code>IniFile</code> instance contains
        /// a specified section.
        /// </summary>
        /// <param name="Name">The name of the section.</param>
        /// <param name="comparison">Specifies how the section names are compared; the default comparison is case sensitive.</param>
        /// <returns>True if named member of INI section was found. Default search case is sensitive.</returns>
        public bool ContainsSection(string Name, StringComparison comparison = StringComparison.Ordinal)
        {
            try
            {
                var buffer = new byte[maxQueryBufferSize];
                int bufLen = NativeMethods.GetPrivateProfileSectionNames(buffer, maxQueryBufferSize, this.Filename);

                // Check whether buffer indicate there is more data than the buffer was able to return.
                if (bufLen == (maxQueryBufferSize - 2))
                {
                    string ex = string.Format("Insufficient buffer size, (must smaller than ini-max-length {0} and the buffer 2 char less) to enumerate all names", maxQueryBufferSize);
                    PELVOVANContainer.CurrentLog.Error(ex);
                    throw new Exception(ex);
                }
                var sections = Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');
                foreach (string section in sections)
                {
                    if (Name.Equals(section, comparison))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                HandleINIFileGetException(ex.ToString(), ex);
                throw;
            }
            return false;
        }

        /// <summary>
        /// Returns the entries in the specified ini-file section.
        /// </summary>
        /// <param name="section">The ini file section.</param>
        /// <returns>Array list of key names in the section.</returns>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        public string[] GetKeyNames(string section)
        {
            try
            {
                var buffer = new byte[maxQueryBufferSize];
                // Returns the section as "key=value" lines separated by NUL; each line is checked
                // and split on its first '='.
                int bufLen = NativeMethods.GetPrivateProfileSection(section, buffer, maxQueryBufferSize, this.Filename);

                // Check whether buffer indicate there is more data than the buffer was able to return.
                if (bufLen == (maxQueryBufferSize - 2))
                {
                    string ex = string.Format("Insufficient buffer size, (must smaller than ini-max-length {0} and the buffer 2 char less) to enumerate all names", maxQueryBufferSize);
                    PELVOVANContainer.CurrentLog.Error(ex);
                    throw new Exception(ex);
                }
                var lines = Encoding.ASCII.GetString(buffer).Trim('\0').Split('\0');
                var keys = new System.Collections.Generic.List<string>();
                foreach (string line in lines)
                {
                    if (!string.IsNullOrEmpty(line))
                    {
                        var eq = line.TrimStart();
                        // Lines starting with ';' or '#' are skipped, as are lines with no '=' or
                        // with '=' first. Duplicate keys are kept as they appear.
                        if (eq[0] != ';' && eq[0] != '#')
                        {
                            var pos = eq.IndexOf('=');
                            if (pos > 0)
                            {
                                eq = eq.Substring(0, pos).Trim();
                                if (eq.Length > 0)
                                {
                                    keys.Add(eq);
                                }
                            }
                        }
                    }
                }
                return keys.ToArray();
            }
            catch (Exception ex)
            {
                HandleINIFileGetException(ex.ToString(), ex);
                return null;
            }
        }

        /// <summary>
        /// Retrieves the value associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance as a Boolean value.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>A boolean value associated with the specified key, otherwize return the default value.</returns>
        public bool GetBoolean(string section, string key, bool defaultValue = false)
        {
            bool intVal;
            // Only "True" or "False" in any case and with whitespace around is accepted; "1",
            // "yes", null or "" give the default.
            if (!bool.TryParse(GetString(section, key, null), out intVal))
            {
                return defaultValue;
            }
            return intVal;
        }

        /// <summary>
        /// Retrieves the value associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance as an integer value.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>An integer associated with the specified key, otherwize return the default value.</returns>
        public int GetInteger(string section, string key, int defaultValue = 0)
        {
            int intVal;
            // Invariant integer parsing: "42" gives 42, "1,000" or an out-of-range number gives
            // the default.
            if (!Int32.TryParse(GetString(section, key, null), NumberStyles.Integer, CurrentCulture.NumberFormat, out intVal))
            {
                return defaultValue;
            }
            return intVal;
        }

        /// <summary>
        /// Retrieves the value associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance as a floating point value.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>A floating point value associated with the specified key, otherwize return the default value.</returns>
        public float GetFloat(string section, string key, float defaultValue = 0f)
        {
            float floatVal;
            // Invariant parsing, so "1.5" gives 1.5 but "1,5" does not give 1.5.
            if (!float.TryParse(this.GetString(section, key, null), NumberStyles.Float, this.CurrentCulture.NumberFormat, out floatVal))
            {
                return defaultValue;
            }

            return floatVal;
        }

        /// <summary>
        /// Retrieved the string associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>The string associated with the specified key, otherwize return the default value.</returns>
        public string GetString(string section, string key, string defaultValue)
        {
            return IniFile.GetString(this.Filename, section, key, defaultValue);
        }

        /// <summary>
        /// Retrieves the datetime value associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>The datatime value associated with the specified key, otherwize return the default value.</returns>
        public DateTime GetDate(string section, string key, DateTime defaultValue)
        {
            DateTime dateTime;
            // A value with no zone is taken as UTC and returned with Kind set to Utc.
            if (!DateTime.TryParse(GetString(section, key, null), this.CurrentCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out dateTime))
            {
                return defaultValue;
            }
            return dateTime;
        }

        /// <summary>
        /// Retrieves the Guid value associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>The Guid value associated with the specified key, otherwize return the default value.</returns>
        public Guid GetGuid(string section, string key, Guid defaultValue)
        {
            Guid dateTime;
            if (!Guid.TryParse(GetString(section, key, null), out dateTime))
            {
                return defaultValue;
            }
            return dateTime;
        }

        /// <summary>
        /// Retrieves the Enum value associated with the specified key in the given section of the
        /// ini-file represented by this <code>IniFile</code> instance.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to retrieve.</param>
        /// <param name="defaultValue">A default value to return if no value can be found for the specified key</param>
        /// <returns>The Enum value associated with the specified key, otherwize return the default value.</returns>
        public TEnum Get<TEnum>(string section, string key, TEnum defaultValue)
            where TEnum : struct
        {
            string enumString = GetString(section, key, null);
            TEnum enumVal;
            // Enum.TryParse is case sensitive and also accepts digit strings, so "7" parses even
            // when 7 is not a defined member.
            if (!Enum.TryParse(enumString, out enumVal))
            {
                return defaultValue;
            }
            return enumVal;
        }

        /// <summary>
        /// Helps in retrieving a string from config files that contain variables, that must be
        /// expanded from the environment. This is not a general purpose function (you should use
        /// <code>GetString()</code> for those), but it is used in several locations in PELVOVAN.
        /// </summary>
        /// <param name="section">Ini section containing the entry.</param>
        /// <param name="key">Key of the ini entry to fetch.</param>
        /// <param name="defaultValue">Default value to be used in case there is no such entry.</param>
        /// <returns>The value with its embedded environment variables, such as %WINDIR% or %USERPROFILE%,
        /// expanded; the value as read when it is null or white space.</returns>
        public string GetExpandedString(string section, string key, string defaultValue = null)
        {
            var displayName = GetString(section, key, defaultValue);
            if (!string.IsNullOrWhiteSpace(displayName))
            {
                return Environment.ExpandEnvironmentVariables(displayName);
            }
            return displayName;
        }


        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, bool value)
        {
            // bool ignores the format provider and writes "True" or "False", which GetBoolean
            // reads back.
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, sbyte value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, short value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, int value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, long value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, byte value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, ushort value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, uint value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, ulong value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, float value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, double value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, decimal value)
        {
            Set(section, key, value.ToString(this.CurrentCulture.NumberFormat));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, string value)
        {
            // A null value deletes the key, as DeleteKey relies on.
            try
            {
                WritePrivateProfileStringErrorHandling(section, key, value);
            }
            catch (ArgumentException ex)
            {
                // Only ArgumentException starts the ASCII fallback; native write failures throw
                // the plain Exception from WritePrivateProfileStringErrorHandling and reach the
                // caller.
                string errMsg = string.Format("Setting INI [{0}].{1}='{2}' in File {3} failed, exception: {4}. Trying Unicode handling.", section, key, value, this.Filename, ex);
                HandleINIFileGetWarn(errMsg);

                var Ascii = Encoding.ASCII;
                var Unicode = Encoding.Unicode;
                var Utf8 = Encoding.UTF8;

                //Convert unicode String to an ASCII encoded byte[]
                var unicodeBytes = Encoding.Convert(Unicode, Ascii, Unicode.GetBytes(value));

                //Convert the new byte[] into a char[] and then into a String
                //This is the new ASCII String created by converstion from unicode.
                var ascii_chars = new char[Ascii.GetCharCount(unicodeBytes, 0, unicodeBytes.Length)];
                Ascii.GetChars(unicodeBytes, 0, unicodeBytes.Length, ascii_chars, 0);
                var asciiString = new string(ascii_chars);

                //Convert unicode String to an UTF8 encoded byte[]
                var unicodeToUTF8bytes = Encoding.Convert(Unicode, Utf8, Unicode.GetBytes(value));

                //Convert the new byte[] into a char[] and then into a String
                //This is the new UTF8 String converted from unicode.
                var ascii_utf8chars = new char[Ascii.GetCharCount(unicodeToUTF8bytes, 0, unicodeToUTF8bytes.Length)];
                Utf8.GetChars(unicodeToUTF8bytes, 0, unicodeToUTF8bytes.Length, ascii_utf8chars, 0);
                var utf8String = new string(ascii_utf8chars);

                errMsg = string.Format("Continue with Unicode handling: data loss could occur, UTF8 String: {0}, new ASCII String: '{1}'.", utf8String, asciiString);
                HandleINIFileGetWarn(errMsg);

                // The ASCII form is what gets written; the UTF-8 text built above is only used in
                // the log message.
                WritePrivateProfileStringErrorHandling(section, key, asciiString);
            }
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, byte[] value)
        {
            // Stored as text from Cryptography.GetHexString; nothing in this class reads it back
            // as bytes.
            Set(section, key, Cryptography.GetHexString(value));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, DateTime value)
        {
            this.WritePrivateProfileStringErrorHandling(section, key, value.ToString("o", this.CurrentCulture));
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, Guid value)
        {
            this.WritePrivateProfileStringErrorHandling(section, key, value.ToString());
        }

        /// <summary>
        /// Associates or Modify the string to the specified key in the given section of the ini-file
        /// represented by this <code>IniFile</code> instance. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The value to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, Enum value)
        {
            this.WritePrivateProfileStringErrorHandling(section, key, value.ToString());
        }

        /// <summary>
        /// Associates the specified value to a key in the given section of the ini-file represented
        /// by this <code>IniFile</code> instance, if this is an primitive value contained natively
        /// in the system, use its format to write. Performs file write access in file-system.
        /// </summary>
        /// <param name="section">The ini file section where the value for the specific key resides.</param>
        /// <param name="key">The key for the ini value to update or associate with.</param>
        /// <param name="value">The object to update or associate.</param>
        /// <exception cref="ArgumentNullException">If section is null.</exception>
        /// <exception cref="ArgumentNullException">If key is null.</exception>
        public void Set(string section, string key, object value)
        {
            // Matches the exact runtime type only, so enums and nullable wrappers reach the
            // ToString branch; boxed enums therefore give the same text as Set(Enum).
            if (value == null)
            {
                Set(section, key, (string)null);
            }
            else
            {
                Type type = value.GetType();

                if (type == typeof(string))
                {
                    Set(section, key, (string)value);
                }
                else if (type == typeof(bool))
                {
                    Set(section, key, (bool)value);
                }
                else if (type == typeof(byte))
                {
                    Set(section, key, (byte)value);
                }
                else if (type == typeof(ushort))
                {
                    Set(section, key, (ushort)value);
                }
                else if (type == typeof(uint))
                {
                    Set(section, key, (uint)value);
                }
                else if (type == typeof(ulong))
                {
                    Set(section, key, (ulong)value);
                }
                else if (type == typeof(sbyte))
                {
                    Set(section, key, (sbyte)value);
                }
                else if (type == typeof(short))
                {
                    Set(section, key, (short)value);
                }
                else if (type == typeof(int))
                {
                    Set(section, key, (int)value);
                }
                else if (type == typeof(long))
                {
                    Set(section, key, (long)value);
                }
                else if (type == typeof(float))
                {
                    Set(section, key, (float)value);
                }
                else if (type == typeof(double))
                {
                    Set(section, key, (double)value);
                }
                else if (type == typeof(decimal))
                {
                    Set(section, key, (decimal)value);
                }
                else if (type == typeof(DateTime))
                {
                    Set(section, key, (DateTime)value);
                }
                else if (type == typeof(Guid))
                {
                    Set(section, key, (Guid)value);
                }
                else if (type == typeof(Byte[]))
                {
                    Set(section, key, (Byte[])value);
                }
                else
                {
                    // Unknow type, try to serialize the vallue using ToString()
                    Set(section, key, value.ToString());
                }
            }
        }

        #region : error handling :

        private void HandleINIFileGetException(string errMsg, Exception ex)
        {
            PELVOVANContainer.CurrentLog.Error(errMsg, ex);
        }

        private void HandleINIFileGetWarn(string errMsg)
        {
            PELVOVANContainer.CurrentLog.Warn(errMsg);
        }

        /// <summary>
        /// Win32 returns zero on failure. The error code is read right after the call, before
        /// logging can overwrite the thread's last error.
        /// </summary>
        private void WritePrivateProfileStringErrorHandling(string section, string key, string value)
        {
            // Write Data To INI File
            if (NativeMethods.WritePrivateProfileString(section, key, value, this.Filename) == 0)
            {
                int err = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                string errMsg = string.Format("Failed to write INI [{0}].{1}='{2}' to File {3}, errror code: {4}.", section, key, value, this.Filename, err);
                PELVOVANContainer.CurrentLog.Error(errMsg);
                throw new Exception(errMsg);
            }
        }
        #endregion
    }
}
