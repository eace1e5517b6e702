/*
 * Loads typed application settings from INI files and serves them by Guid. Initialize reflects
 * over the static properties of every type in ConfigStructures and collects their
 * PelvovanSettingAttribute descriptions into settings. It opens each referenced INI file that
 * exists in the local repository directory once into iniFiles, caches the current strings of
 * non-volatile settings in localValues, and checks a version entry in every opened file. The Get*,
 * TryGet* and SetValue methods read or write these strings with the invariant culture, decrypting
 * encrypted entries with the setting's Guid string. The same descriptions can be exported as XML,
 * as an HTML table or as a skeleton INI file, and one lock guards all the shared dictionaries.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Xml;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;

using System.Threading;

using p = PELVOVAN.XorStrings.XORstr;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// All members are static, so the whole process shares one set of loaded settings. The getters
    /// load it on demand through GetString, but SetValue, CreateEmptyConfigFile and
    /// WriteHtmlDocumentation expect Initialize to have run already.
    /// </summary>
    internal class ConfigFramework
    {
        #region Fields and Constants

        /// <summary>
        /// Every number is parsed and formatted with this culture, so "1.5" in a file means one and
        /// a half whatever the machine's regional settings are.
        /// </summary>
        private static readonly CultureInfo CI = CultureInfo.InvariantCulture;

        /// <summary>
        /// Guards initialisation and every access to settings, localValues and iniFiles, so a
        /// reader never sees a half-rebuilt dictionary.
        /// </summary>
        private static readonly object StaticSyncObject = new object();

        /// <summary>
        /// Only the static properties of these types are scanned by Initialize. A setting declared
        /// on any other type is unknown to every getter and setter.
        /// </summary>
        private static readonly Type[] ConfigStructures =
        {
            typeof (General),
            typeof (Common),
            typeof (Core),
            typeof (DataManagement),
            typeof (Reporting),
            typeof (FrontendRemoteClient),
            typeof (TextControlAdapters),
            typeof (PELVOVANService),
            typeof (PELVOVANNode),
            typeof(PELVOVANDeferredRecognition),
            typeof(PELVOVANDataProvisioning),
            typeof(PELVOVANAcousticAdaptation),
            typeof(PELVOVANReportingGroupAdaptation),
            typeof(PELVOVANFrontendRemote)
        };

        /// <summary>
        /// Cached repository directory. It starts as null and is filled on the first read of
        /// LocalFileRepository.
        /// </summary>
        private static string localFileRepository;

        /// <summary>
        /// Setting descriptions keyed by their Guid. It stays null until Initialize runs, and the
        /// getters test that null to decide whether to initialise.
        /// </summary>
        private static ConcurrentDictionary<Guid, PelvovanSettingAttribute> settings;

        /// <summary>
        /// Current strings of non-volatile settings, filled by Initialize and updated by SetValue.
        /// Volatile settings are never stored here, so each read of one goes back to its INI file.
        /// </summary>
        private static ConcurrentDictionary<Guid, string> localValues;

        /// <summary>
        /// Opened INI files keyed by the attribute's IniFileName as written, not by full path.
        /// Files that were missing during Initialize have no entry.
        /// </summary>
        private static ConcurrentDictionary<string, IniFile> iniFiles;

        /// <summary>
        /// Initialize requires the version entry of every opened INI file to equal this value
        /// exactly, and it also appears in the error messages of that check.
        /// </summary>
        private static string defaultCryptPhrase = p.ku(1367468713);

        #endregion

        #region Properties

        /// <summary>
        /// Directory that holds every INI file named by a setting. The value is read from a
        /// bootstrap INI file beside this assembly, and a missing or unusable value throws.
        /// </summary>
        public static string LocalFileRepository
        {
            get
            {
                // Only the first call reads the bootstrap file. Later calls reuse the cached value
                // but still repeat the existence checks below.
                if (localFileRepository == null)
                {
                    // The bootstrap file is looked up beside the executing assembly, not the entry
                    // assembly, so a host that loads this library from another folder uses the
                    // copy in the library's folder.
                    var tempFramework = new IniFile(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        p.ku(1367469402)), false);
                    // Environment variables are expanded, so a value such as %ProgramData%\Config
                    // becomes a full path before it is tested.
                    localFileRepository = Environment.ExpandEnvironmentVariables(tempFramework.GetString(p.ku(1367469379),
                        p.ku(1367469420), null));

                    // An absent, empty or whitespace-only repository entry is fatal, because every
                    // INI path below is built from this directory.
                    if (string.IsNullOrWhiteSpace(localFileRepository))
                    {
                        throw new PELVOVANConfigurationException(
                            string.Format(p.ku(1367469409), tempFramework.Filename));
                    }
                }

                // check for absolute path
                if (!Directory.Exists(localFileRepository))
                {
                    // check for relative path
                    localFileRepository = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                        localFileRepository);

                    // still not found? Throw exception!
                    if (!Directory.Exists(localFileRepository))
                    {
                        // Reached only when neither the value as given nor the value joined to the
                        // assembly folder is an existing directory. Path.Combine returns an
                        // absolute second argument unchanged, so an absolute path fails here as
                        // well. A relative value such as "data" becomes "<assembly folder>\data",
                        // and that joined path is written back to the field, so the next call
                        // finds it directly.
                        throw new Exception(
                            string.Format(
                                p.ku(1367469535),
                                localFileRepository));
                    }
                }

                // Each read runs the existence checks again, so removing the directory later makes
                // this property throw.
                return localFileRepository;
            }
        }

        /// <summary>
        /// Finds the folder of the running program in three steps. It uses the domain base
        /// directory when no custom domain manager is set, then the entry assembly's folder, and
        /// finally the process image path from the native API when no entry assembly is available.
        /// </summary>
        private static string determineWorkingDirectory()
        {
            // Without a custom AppDomainManager, the domain's base directory is the folder the
            // process started from.
            if (AppDomain.CurrentDomain.DomainManager == null)
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
            else
            {
                // GetEntryAssembly can return null, for example when the process was started by
                // unmanaged code, so the native path is kept as a fallback.
                var result = Assembly.GetEntryAssembly();

                if (result != null)
                {
                    return Path.GetDirectoryName(result.Location);
                }
                else
                {
                    // call win32 apis directly
                    var moduleHandle = NativeMethods.GetModuleHandle(null);

                    // The buffer holds up to 65535 characters, so long paths fit.
                    // GetModuleFileName with a null module handle returns the path of the process
                    // executable.
                    var stringBuilder = new StringBuilder(65535);

                    var res = NativeMethods.GetModuleFileName(moduleHandle, stringBuilder, stringBuilder.Capacity);
                    // The error code is read straight after the native call, because the logging
                    // below could make other calls that overwrite the last Win32 error.
                    var lastError = Marshal.GetLastWin32Error();

                    // A return of zero means the call failed. The error is logged and then thrown,
                    // so the caller always sees it.
                    if (res == 0)
                    {
                        var msgGetModuleFileName2 = string.Format(p.ku(1367469469), lastError);

                        PELVOVANContainer.CurrentLog.Error(msgGetModuleFileName2);
                        throw new Exception(msgGetModuleFileName2);
                    }

                    // Only the directory part of the executable path is returned, for example
                    // C:\App for C:\App\host.exe.
                    return Path.GetDirectoryName(stringBuilder.ToString());
                }
            }
        }

        #endregion

        #region BackendActivity

        /// <summary>
        /// Maps an activity name to BackendActivity, ignoring case. Any text that does not parse
        /// gives BackendActivity.None instead of an error.
        /// </summary>
        public static BackendActivity GetActivityType(string activity)
        {
            BackendActivity result = BackendActivity.None;
            try
            {
                // Enum.TryParse also accepts numeric text, so "3" yields the member with value 3,
                // or an undefined value if no member has it.
                var success = Enum.TryParse(activity, true, out result);
                if (!success)
                {
                    result = BackendActivity.None;
                }
            }
            catch (Exception e)
            {
                // Only an exception thrown during parsing reaches this handler. It is logged and
                // wrapped, while a plain parse failure never gets here.
                var msg = string.Format(p.ku(1367469173), activity);
                PELVOVANContainer.CurrentLog.Error(msg, e);
                throw new PELVOVANInternalErrorException(msg, e, true);
            }
            return result;
        }

        /// <summary>
        /// Returns the numeric value of the activity as its kill order, except that zero is mapped
        /// to int.MaxValue, the largest value an int can hold.
        /// </summary>
        public static int GetKillOrderFromActivityType(BackendActivity activity)
        {
            try
            {
                // GetTypeCode reports the enum's underlying integral type, so ChangeType boxes the
                // raw number. Unboxing it as int works only when that underlying type is int; any
                // other type throws and is wrapped below.
                var num = (int) Convert.ChangeType(activity, activity.GetTypeCode());
                if (num == 0)
                {
                    // Example: a member with value 0 returns 2147483647, while a member with value
                    // 3 returns 3.
                    return int.MaxValue;
                }
                else
                {
                    return num;
                }
            }
            catch (Exception e)
            {
                var msg = string.Format(p.ku(1367469110), activity);
                PELVOVANContainer.CurrentLog.Error(msg, e);
                throw new PELVOVANInternalErrorException(msg, e, true);
            }
        }

        #endregion

        /// <summary>
        /// Rebuilds all caches from scratch under the lock. Calling it again reloads every value
        /// from disk and replaces any cached string that SetValue stored earlier.
        /// </summary>
        public static void Initialize()
        {
            lock (StaticSyncObject)
            {
                // read description
                settings = new ConcurrentDictionary<Guid, PelvovanSettingAttribute>();
                iniFiles = new ConcurrentDictionary<string, IniFile>();

                // get properties
                foreach (var structure in ConfigStructures)
                {
                    // Both public and non-public static properties are scanned, so a private
                    // static property with the attribute is still registered.
                    foreach (var property in
                        structure.GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    {
                        // reflection and eventually assign attributes
                        foreach (PelvovanSettingAttribute attrNow in property
                            .GetCustomAttributes(typeof (PelvovanSettingAttribute), false))
                        {
                            // Each attribute left without an explicit Type, Description or
                            // IniFileName is completed here from the property, so later code can
                            // rely on all three being set.
                            if (attrNow.Type == null)
                            {
                                attrNow.Type = property.PropertyType;
                            }

                            // The generated description is built from the property type, the
                            // declaring type and the property name.
                            if (attrNow.Description == null)
                            {
                                attrNow.Description = string.Format(p.ku(1367469248),
                                    property.PropertyType.FullName, property.DeclaringType.FullName,
                                    property.Name);
                            }

                            // Settings that name no INI file are stored in the default INI file.
                            if (string.IsNullOrEmpty(attrNow.IniFileName))       
                            {
                                attrNow.IniFileName = p.ku(1367469298);
                            }

                            // TryAdd keeps the first attribute registered for a Guid and silently
                            // ignores later ones with the same Guid. Their INI file is still
                            // opened by the step below.
                            settings.TryAdd(attrNow.Guid, attrNow);

                            // Each INI file name is opened only once, however many settings refer
                            // to it.
                            if (!iniFiles.ContainsKey(attrNow.IniFileName))
                            {
                                var iniFilenameWithLocalRepoPath = Path.Combine(LocalFileRepository, attrNow.IniFileName);

                                // A missing file is fatal only for the default INI name. A missing
                                // optional file is skipped without an error. Its settings are not
                                // cached below and fail later in GetIniFile when read, because
                                // iniFiles has no entry for that file.
                                if (!File.Exists(iniFilenameWithLocalRepoPath))
                                {
                                    var msg = string.Format(p.ku(1367469208), iniFilenameWithLocalRepoPath,
                                        attrNow.Key, attrNow.Section, attrNow.IniFileName);

                                    if (attrNow.IniFileName.Equals(p.ku(1367469298)))
                                    {
                                        throw new PELVOVANConfigurationException(msg, null, false);
                                    }
                                }
                                else
                                {
                                    // Only files that exist are opened and cached. The whole of
                                    // that file is then served from this single IniFile instance.
                                    IniFile iniFile = new IniFile(iniFilenameWithLocalRepoPath, false);
                                    iniFiles.TryAdd(attrNow.IniFileName, iniFile);
                                }
                            }
                        }
                    }
                }

                // load local values
                localValues = new ConcurrentDictionary<Guid, string>();

                // Second pass over the descriptions: once every file is opened, the current string
                // of each setting can be resolved.
                foreach (var attrNow in settings.Values)
                {
                    // skip volatile settings, we don't want to load retrieved values now
                    if (attrNow.Volatile)
                    {
                        continue;
                    }

                    var fileNameWithLocalRepoPath = Path.Combine(LocalFileRepository, attrNow.IniFileName);
                    // This is a second guard for the default file, which may have been removed
                    // since the first pass checked it.
                    if (!File.Exists(fileNameWithLocalRepoPath) && attrNow.IniFileName.Equals(p.ku(1367469298)))
                    {
                        throw new PELVOVANInternalErrorException(string.Format(
                            p.ku(1367469843), attrNow.IniFileName));
                    }

                    // settings of an optional file that was not found are not cached
                    if (!iniFiles.ContainsKey(attrNow.IniFileName))
                    {
                        continue;
                    }

                    // at this point the current value determination logic takes place
                    var currentString = getTypeSpecificString(attrNow);

                    // The cached string is already decrypted and falls back to DefaultValue when
                    // the key is absent, so GetString can return it unchanged.
                    localValues.TryAdd(attrNow.Guid, currentString);
                }

                // check configuration version
                foreach (var kvp in iniFiles)
                {
                    // A file that returns null for the version entry fails the comparison below
                    // just as a wrong value does.
                    var configVersion = string.Empty;
                    try
                    {
                        // Reads a fixed section and key from each opened file, optional files
                        // included.
                        configVersion = kvp.Value.GetString(p.ku(1367470034), p.ku(1367470016), null);
                    }
                    catch (Exception e)
                    {
                        // A read error is wrapped, and its message names the file key and the
                        // expected value.
                        throw new PELVOVANInternalErrorException(string.Format(p.ku(1367470070), kvp.Key, defaultCryptPhrase), e, true);
                    }

                    // Any mismatch stops initialisation after the caches have been filled, so
                    // settings is not null afterwards and the getters will not retry Initialize on
                    // their own.
                    if (configVersion != defaultCryptPhrase)
                    {
                        throw
                            new PELVOVANInternalErrorException(string.Format(p.ku(1367469662), kvp.Key, configVersion, defaultCryptPhrase));
                    }
                }
            }
        }

        #region Configuration Documentation

        /// <summary>
        /// Creates or overwrites the file with indented UTF-8 output and disposes the writer when
        /// done, which flushes it.
        /// </summary>
        public static void WriteXmlDocumentation(string filename)
        {
            using (var writer = XmlWriter.Create(filename, new XmlWriterSettings
            {
                Indent = true,
                IndentChars = p.ku(1367469622),
                Encoding = Encoding.UTF8
            }))
            {
                WriteXmlDocumentation(writer);
            }
        }

        /// <summary>
        /// Writes one root element whose attribute holds the number of settings, and inside it one
        /// element per setting. Settings are loaded first if that has not happened yet.
        /// </summary>
        public static void WriteXmlDocumentation(XmlWriter writer)
        {
            // ensure initialisation (writer may not be null, exception if null)
            bool required = false;
            // Only the null check runs under the lock. Initialize takes the same lock itself.
            lock (StaticSyncObject)
            {
                required = settings == null;
            }
            
            if (required)
            {
                Initialize();
            }

            // do all the work
            lock (StaticSyncObject)
            {
                // Everything except the closing of the root element is written while the lock is
                // held, so the count and the entries come from the same dictionary state.
                writer.WriteStartElement(p.ku(1367469614));

                // The count is formatted with the current culture, which for an int affects
                // nothing but a negative sign.
                writer.WriteAttributeString(p.ku(1367469787), settings.Count.ToString());

                // Enumeration follows the dictionary's order, which is not the order of
                // declaration and may differ between runs.
                foreach (var setting in settings.Values)
                {
                    writer.WriteStartElement(p.ku(1367469775));

                    writer.WriteAttributeString(p.ku(1367469819), setting.GuidString);
                    writer.WriteAttributeString(p.ku(1367469804), setting.Section);
                    writer.WriteAttributeString(p.ku(1367469794), setting.Key);
                    
                    writer.WriteElementString(p.ku(1367469716), setting.Type.FullName);
                    writer.WriteElementString(p.ku(1367469711), setting.DefaultValue);
                    // Boolean flags are written as one of two fixed tokens, the same pair used by
                    // the HTML output and by GetBool.
                    writer.WriteElementString(p.ku(1367469757), setting.Encrypted ? p.ku(1367469734) : p.ku(1367469741));
                    writer.WriteElementString(p.ku(1367466328), setting.Volatile ? p.ku(1367469734) : p.ku(1367469741));
                    writer.WriteElementString(p.ku(1367466319), setting.Description);

                    writer.WriteEndElement();
                }
            }

            // Closes the root element opened above.
            writer.WriteEndElement();
        }

        /// <summary>
        ///     Not thread safe!
        /// </summary>
        /// <param name="filename"></param>
        /// <exception cref="InvalidOperationException">Thrown when no configuration is loaded.</exception>
        public static void WriteHtmlDocumentation(string filename)
        {
            // Builds a complete page around the table and writes it with the same indentation and
            // encoding as the XML export.
            using (var writer = XmlWriter.Create(filename, new XmlWriterSettings
            {
                Indent = true,
                IndentChars = p.ku(1367469622),
                Encoding = Encoding.UTF8
            }))
            {
                // The document-type name and the root element use the same text.
                writer.WriteDocType(p.ku(1367466361), null, null, null);
                writer.WriteStartElement(p.ku(1367466361));

                writer.WriteStartElement(p.ku(1367466348));
                writer.WriteElementString(p.ku(1367466343), p.ku(1367466267));
                writer.WriteEndElement();

                // This element is opened before the table is written into it and closed at the
                // end, just before the root element.
                writer.WriteStartElement(p.ku(1367466299));

                WriteHtmlDocumentation(writer);

                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        ///     Not thread safe!
        /// </summary>
        /// <param name="writer"></param>
        /// <exception cref="InvalidOperationException">Thrown when no configuration is loaded.</exception>
        public static void WriteHtmlDocumentation(XmlWriter writer)
        {
            // Writes one table element whose attribute carries a fixed value. It contains a header
            // row of seven cells and then one row per setting, with the cells in matching order.
            writer.WriteStartElement(p.ku(1367466286));
            writer.WriteAttributeString(p.ku(1367469819), p.ku(1367466274));

            // Header row. The first four and the last cells differ from the two flag columns only
            // in the value of their attribute.
            writer.WriteStartElement(p.ku(1367466446));

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466476));
            writer.WriteString(p.ku(1367466470));
            writer.WriteEndElement();

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466476));
            writer.WriteString(p.ku(1367466388));
            writer.WriteEndElement();

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466476));
            writer.WriteString(p.ku(1367469716));
            writer.WriteEndElement();

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466476));
            writer.WriteString(p.ku(1367469711));
            writer.WriteEndElement();

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466382));
            writer.WriteString(p.ku(1367469757));
            writer.WriteEndElement();

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466382));
            writer.WriteString(p.ku(1367466328));
            writer.WriteEndElement();

            writer.WriteStartElement(p.ku(1367466439));
            writer.WriteAttributeString(p.ku(1367466488), p.ku(1367466368));
            writer.WriteString(p.ku(1367466319));
            writer.WriteEndElement();

            writer.WriteEndElement();

            // The header is written before the lock is taken, and settings must already be loaded,
            // because this method never calls Initialize.
            lock (StaticSyncObject)
            {
                foreach (var setting in settings.Values)
                {
                    writer.WriteStartElement(p.ku(1367466446));
                    // Row attributes join a fixed prefix to the setting's Guid string, giving each
                    // row an identifier unique to its setting.
                    writer.WriteAttributeString(p.ku(1367469819), p.ku(1367466426) + setting.GuidString);
                    
                    // The Guid and the assembly-qualified type name go into comments, so they
                    // appear in the source of the page but not in the visible table.
                    writer.WriteComment(p.ku(1367466414) + setting.GuidString);
                    writer.WriteComment(p.ku(1367466402) + setting.Type.AssemblyQualifiedName);

                    // The cell order is Section, Key, short type name, default, encrypted flag,
                    // volatile flag and description, matching the header cells above.
                    writer.WriteElementString(p.ku(1367466064), setting.Section);
                    writer.WriteElementString(p.ku(1367466064), setting.Key);
                    writer.WriteElementString(p.ku(1367466064), setting.Type.Name);
                    writer.WriteElementString(p.ku(1367466064), setting.DefaultValue);
                    writer.WriteElementString(p.ku(1367466064), setting.Encrypted ? p.ku(1367469734) : p.ku(1367469741));
                    writer.WriteElementString(p.ku(1367466064), setting.Volatile ? p.ku(1367469734) : p.ku(1367469741));
                    writer.WriteElementString(p.ku(1367466064), setting.Description);

                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes a skeleton INI file that lists every known setting, using its default value where
        /// there is one and a placeholder naming its type where there is none.
        /// </summary>
        public static void CreateEmptyConfigFile(string filename)
        {
            // The file is created before the lock is taken. Settings must already be loaded, or
            // the loop below has nothing to iterate.
            var newIniFile = new IniFile(filename, true);
            lock (StaticSyncObject)
            {
                // create empty ini file
                foreach (var settingNow in settings.Values)
                {
                    // A setting with no default gets its key with a prefix and a placeholder value
                    // naming the type. The placeholder wording depends on whether the setting is
                    // encrypted.
                    if (settingNow.DefaultValue == null)
                    {
                        if (settingNow.Encrypted)
                        {
                            newIniFile.Set(settingNow.Section,
                                p.ku(1367466057) + settingNow.Key,
                                string.Format(p.ku(1367466050), settingNow.Type.FullName));
                        }
                        else
                        {
                            newIniFile.Set(settingNow.Section,
                                p.ku(1367466057) + settingNow.Key,
                                string.Format(p.ku(1367466098), settingNow.Type.FullName));
                        }
                    }
                    else
                    {
                        // For an encrypted setting, the default is written with the same prefix
                        // that getTypeSpecificString looks for, so the first read encrypts it in
                        // place in this file.
                        if (settingNow.Encrypted)
                        {
                            newIniFile.Set(settingNow.Section, settingNow.Key,
                                p.ku(1367466086) + settingNow.DefaultValue);
                        }
                        else
                        {
                            newIniFile.Set(settingNow.Section, settingNow.Key, settingNow.DefaultValue);
                        }
                    }
                }
            }
        }

        #endregion

        #region Configuration Getter

        #region Local Configuration Value Getter

        /// <summary>
        /// Returns the current string of a setting. Cached non-volatile values come first;
        /// otherwise the INI file is read, decrypted and defaulted on every call.
        /// </summary>
        internal static string GetString(Guid guid)
        {
            // This check runs outside the lock. Initialize takes the lock itself, and concurrent
            // first calls may each run it.
            if (settings == null || localValues == null)
            {
                Initialize();
            }

            lock (StaticSyncObject)
            {
                // A cached entry may hold null when the setting has no value in its file and no
                // default, and that null is returned to the caller.
                if (localValues.ContainsKey(guid))
                {
                    return localValues[guid];
                }

                // A Guid that no scanned property declares is a configuration error, not a missing
                // value.
                if (!settings.ContainsKey(guid))
                {
                    throw new PELVOVANConfigurationException(string.Format(p.ku(1367466009), guid));
                }

                var result = settings[guid];
                // Reached for volatile settings and for settings of an optional file that was
                // missing, in which case GetIniFile throws.
                var currentString = getTypeSpecificString(result);
                return currentString;
            }
        }

        /// <summary>
        /// Converts a setting to a boolean. Three tokens mean true and three mean false, and any
        /// other text falls back to bool.Parse.
        /// </summary>
        internal static bool GetBool(Guid guid)
        {
            var value = GetString(guid);
            if (value == null)
            {
                throw new PELVOVANConfigurationException(string.Format(p.ku(1367466027), guid.ToString()));
            }

            // ToLower uses the current culture here, so the comparison is case-insensitive for the
            // listed tokens.
            var lowerValue = value.ToLower();
            // One of these true tokens is also what SetValue(Guid, bool) writes for true, so that
            // written value reads back as true.
            if (lowerValue == p.ku(1367466234) || lowerValue == p.ku(1367469734) || lowerValue == p.ku(1367466226))
            {
                return true;
            }

            // One of these false tokens is also what SetValue(Guid, bool) writes for false.
            if (lowerValue == p.ku(1367466213) || lowerValue == p.ku(1367469741) || lowerValue == p.ku(1367466141))
            {
                return false;
            }

            // bool.Parse accepts "True" or "False" in any case with surrounding spaces, and throws
            // a FormatException for anything else.
            return bool.Parse(value);
        }

        /// <summary>
        /// The stored text must be exactly one character. An empty string or a longer one throws.
        /// </summary>
        internal static char GetChar(Guid guid)
        {
            return char.Parse(GetString(guid));
        }

        /// <summary>
        /// Guid.Parse accepts the usual Guid layouts, with or without braces or hyphens.
        /// </summary>
        internal static Guid GetGuid(Guid guid)
        {
            return Guid.Parse(GetString(guid));
        }

        /// <summary>
        /// Enum.Parse is called without ignoreCase, so unlike GetActivityType the member name must
        /// match in case. Numeric text is also accepted.
        /// </summary>
        internal static TEnum GetEnum<TEnum>(Guid guid)
            where TEnum : struct
        {
            return (TEnum) Enum.Parse(typeof (TEnum), GetString(guid));
        }

        internal static byte GetByte(Guid guid)
        {
            // This method and the numeric getters below parse with the invariant culture, so an
            // out-of-range value such as "300" for a byte throws OverflowException, and a null
            // string throws ArgumentNullException.
            return byte.Parse(GetString(guid), CI);
        }

        internal static ushort GetUInt16(Guid guid)
        {
            return ushort.Parse(GetString(guid), CI);
        }

        internal static uint GetUInt32(Guid guid)
        {
            return uint.Parse(GetString(guid), CI);
        }

        internal static ulong GetUInt64(Guid guid)
        {
            return ulong.Parse(GetString(guid), CI);
        }

        internal static sbyte GetInt8(Guid guid)
        {
            return sbyte.Parse(GetString(guid), CI);
        }

        internal static short GetInt16(Guid guid)
        {
            return short.Parse(GetString(guid), CI);
        }

        internal static int GetInt32(Guid guid)
        {
            return int.Parse(GetString(guid), CI);
        }

        internal static long GetInt64(Guid guid)
        {
            return long.Parse(GetString(guid), CI);
        }

        internal static float GetFloat(Guid guid)
        {
            // With the invariant culture only "." is a decimal separator; "1,5" is not read as one
            // and a half.
            return float.Parse(GetString(guid), CI);
        }

        internal static double GetDouble(Guid guid)
        {
            return double.Parse(GetString(guid), CI);
        }

        internal static decimal GetDecimal(Guid guid)
        {
            return decimal.Parse(GetString(guid), CI);
        }

        /// <summary>
        /// TimeSpan text such as "01:30:00" means ninety minutes; a bare number such as "2" is read
        /// as days.
        /// </summary>
        internal static TimeSpan GetTimeSpan(Guid guid)
        {
            return TimeSpan.Parse(GetString(guid), CI);
        }

        #endregion

        #region TryGet*

        /// <summary>
        /// TryGetBool and the other TryGet methods swallow every exception, including unknown Guids
        /// and initialisation failures, so null can mean missing, unparsable or misconfigured.
        /// </summary>
        internal static bool? TryGetBool(Guid guid)
        {
            try
            {
                return GetBool(guid);
            }
            catch
            {
                return null;
            }
        }

        internal static char? TryGetChar(Guid guid)
        {
            try
            {
                return GetChar(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static Guid? TryGetGuid(Guid guid)
        {
            try
            {
                return GetGuid(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static TEnum? TryGetEnum<TEnum>(Guid guid)
            where TEnum : struct
        {
            try
            {
                return GetEnum<TEnum>(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static byte? TryGetByte(Guid guid)
        {
            try
            {
                return GetByte(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static ushort? TryGetUInt16(Guid guid)
        {
            try
            {
                return GetUInt16(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static uint? TryGetUInt32(Guid guid)
        {
            try
            {
                return GetUInt32(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static ulong? TryGetUInt64(Guid guid)
        {
            try
            {
                return GetUInt64(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static sbyte? TryGetInt8(Guid guid)
        {
            try
            {
                return GetInt8(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static short? TryGetInt16(Guid guid)
        {
            try
            {
                return GetInt16(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static int? TryGetInt32(Guid guid)
        {
            try
            {
                return GetInt32(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static long? TryGetInt64(Guid guid)
        {
            try
            {
                return GetInt64(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static float? TryGetFloat(Guid guid)
        {
            try
            {
                return GetFloat(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static double? TryGetDouble(Guid guid)
        {
            try
            {
                return GetDouble(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static decimal? TryGetDecimal(Guid guid)
        {
            try
            {
                return GetDecimal(guid);
            }
            catch
            {
                return null;
            }
        }
        internal static TimeSpan? TryGetTimeSpan(Guid guid)
        {
            try
            {
                return GetTimeSpan(guid);
            }
            catch
            {
                return null;
            }
        }

        #endregion

        #endregion

        #region Configuration Setter

        /// <summary>
        /// Initialize must have run first. Unlike the getters, this method does not initialise on
        /// demand. The value is stored as given, with no encryption, even for an encrypted setting.
        /// A null value resets the cached entry to the default and deletes the key from the file.
        /// </summary>
        internal static void SetValue(Guid guid, string value)
        {
            // The whole update, the cache and the file write, runs under the lock, so a reader
            // sees either the old state or the new one.
            lock (StaticSyncObject)
            {
                if (settings == null)
                {
                    throw new InvalidOperationException(p.ku(1367466129));
                }

                if (!settings.ContainsKey(guid))
                {
                    throw new PELVOVANConfigurationException(string.Format(p.ku(1367466009), guid));
                }

                var setting = settings[guid];

                // Volatile settings are not cached, so the next GetString reads the new value back
                // from the file.
                if (!setting.Volatile)
                {
                    // For a null value the cache falls back to the default, matching what a read
                    // gives once the key is gone from the file.
                    localValues[guid] = value ?? setting.DefaultValue;
                }

                // The file write needs the setting's INI file to be loaded; for a missing optional
                // file GetIniFile throws after the cache has already been updated.
                setValueToIni(setting, value);
            }
        }

        /// <summary>
        /// Writes one of the true or false tokens that GetBool recognises before it falls back to
        /// bool.Parse.
        /// </summary>
        internal static void SetValue(Guid guid, bool value)
        {
            SetValue(guid, value ? p.ku(1367466234) : p.ku(1367466213));
        }

        /// <summary>
        /// Guid.ToString uses the hyphenated form, which GetGuid parses back.
        /// </summary>
        internal static void SetValue(Guid guid, Guid value)
        {
            SetValue(guid, value.ToString());
        }

        /// <summary>
        /// This overload and the numeric overloads below format with the invariant culture, so the
        /// text matches what the typed getters parse.
        /// </summary>
        internal static void SetValue(Guid guid, byte value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, ushort value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, uint value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, ulong value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, sbyte value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, short value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, int value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, long value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, float value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, double value)
        {
            SetValue(guid, value.ToString(CI));
        }

        internal static void SetValue(Guid guid, decimal value)
        {
            SetValue(guid, value.ToString(CI));
        }

        #endregion

        /// <summary>
        /// Returns the cached IniFile for a file name exactly as it appears in the attributes. An
        /// unknown name throws KeyNotFoundException, which is logged and rethrown.
        /// </summary>
        internal static IniFile GetIniFile(string filename)
        {
            try
            {
                lock (StaticSyncObject)
                {
                    // The name must match an IniFileName key exactly, not a full path.
                    return iniFiles[filename];
                }
            }
            catch (Exception e)
            {
                // The error is logged with the file name, and the original exception is rethrown
                // with its stack trace intact.
                PELVOVANContainer.CurrentLog.Error(string.Format(p.ku(1367466151), filename, e));
                throw;
            }
        }

        #region Helper Methods

        /// <summary>
        /// Reads a setting's raw text from its INI file and turns it into the value callers see:
        /// the default when the key is absent, otherwise the decrypted text for encrypted settings.
        /// </summary>
        private static string getTypeSpecificString(PelvovanSettingAttribute attribute)
        {
            var currentString  = GetIniFile(attribute.IniFileName).GetString(attribute.Section, attribute.Key, null);
            // Only a null read counts as absent; an empty value stays empty and does not fall back
            // to the default.
            var isNullOrEmpty = currentString == null;

            // set default value if not present
            if (isNullOrEmpty)
            {
                // The default is returned as it is, without decryption, and it is not written to
                // the file.
                currentString = attribute.DefaultValue;
            }

            // decrypt string and re-encrypt if crypt prefix is set
            else if (attribute.Encrypted)
            {
                // Prefixed text is plain text waiting to be encrypted, such as values written by
                // CreateEmptyConfigFile.
                if (currentString.StartsWith(p.ku(1367466086)))
                {
                    // Drops the first four characters. Example: a prefixed value returns the text
                    // after them, and the file then holds the encrypted form.
                    currentString = currentString.Substring(4);

                    try
                    {
                        // The setting's Guid string serves as the key, so the stored text is tied
                        // to that one setting.
                        var crypted = Cryptography.EncryptString(currentString, attribute.GuidString);
                        // The encrypted form replaces the plain text in the file, so the next read
                        // takes the decrypt branch below.
                        setValueToIni(attribute, crypted);
                    }
                    catch (Exception e)
                    {
                        throw new PELVOVANConfigurationException(string.Format(
                            p.ku(1367466852),
                            getIniKeyAsString(attribute)), e, true);
                    }
                }
                else if (currentString.Length > 0) // do not decrypt if empty
                {
                    try
                    {
                        // A decrypted value is not cached by this method; Initialize or GetString
                        // decides whether it is kept.
                        currentString = Cryptography.DecryptString(currentString, attribute.GuidString);
                    }
                    catch (ArgumentException e)
                    {
                        // Only an ArgumentException from decryption is wrapped here; any other
                        // exception reaches the caller unchanged.
                        throw new PELVOVANConfigurationException(string.Format(
                            p.ku(1367466797),
                            getIniKeyAsString(attribute)), e, true);
                    }

                    // A null result is logged but still returned, so the caller gets null instead
                    // of an exception.
                    if (currentString == null)
                    {
                        PELVOVANContainer.CurrentLog.Error(string.Format(
                            p.ku(1367466894),
                            getIniKeyAsString(attribute)));
                    }
                }
            }

            return currentString;
        }

        /// <summary>
        /// Writes a string to the setting's key in its INI file, or deletes the key when the value
        /// is null.
        /// </summary>
        private static void setValueToIni(PelvovanSettingAttribute attribute, string value)
        {
            if (value == null)
            {
                // After the key is deleted, the next read returns the setting's DefaultValue.
                GetIniFile(attribute.IniFileName).DeleteKey(attribute.Section, attribute.Key);
                return;
            }
            GetIniFile(attribute.IniFileName).Set(attribute.Section, attribute.Key, value);
        }

        /// <summary>
        /// Formats the section and key of a setting for error messages.
        /// </summary>
        private static string getIniKeyAsString(PelvovanSettingAttribute currentAttribute)
        {
            return string.Format(p.ku(1367466606), currentAttribute.Section, currentAttribute.Key);
        }

        /// <summary>
        /// Builds the value part of a message. An encrypted setting always gets a fixed text, so
        /// its value never appears; a null value gets another fixed text.
        /// </summary>
        private static string getKeyValueAsString(PelvovanSettingAttribute attribute, string value)
        {
            if (attribute.Encrypted)
            {
                return p.ku(1367466526);
            }
            else if (value == null)
            {
                return p.ku(1367466512);
            }

            // A non-null value of an unencrypted setting is wrapped in the same fixed text on both
            // sides.
            return p.ku(1367466507) + value + p.ku(1367466507);
        }

        #endregion
		
		 /// <summary>
		 /// Builds semaphore security that allows full control to the well-known group of
		 /// authenticated users.
		 /// </summary>
		 private static SemaphoreSecurity createAccessRules()
        {
            // create semaphore security object
            var security = new SemaphoreSecurity();

            // add rules
            var user =
                new SecurityIdentifier(WellKnownSidType.AuthenticatedUserSid,
                                       null);
            // This is the only rule added, so any account outside that group receives no rights
            // from it.
            var rule = new SemaphoreAccessRule(user, SemaphoreRights.FullControl, AccessControlType.Allow);
            security.AddAccessRule(rule);
            return security;
        }
    }
}
