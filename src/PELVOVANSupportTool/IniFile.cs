/*
 * Reads and writes values in a Windows INI file through the native private-profile functions,
 * addressed by section and key. Each typed read (bool, number, date, GUID, enum) calls ReadString
 * with a null default and then ReadRawValue, so a missing or unparsable value falls back to the
 * caller's default. Every write ends in WriteValueFunctionInternal, which throws when the native
 * call reports failure. Numbers and dates are formatted and parsed with the invariant culture, so
 * a file reads the same under any locale. Section and key listings use fixed 65535-byte buffers
 * and treat a full buffer as an error.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

using PELVOVAN.Internal.Common;

/// <summary>
/// Wraps access to the classic native Windows INI files in .NET friendly terms.
/// </summary>
internal sealed class IniFile
{
    /// <summary>
    /// Set to a full path by the constructor, because the native profile functions look in the
    /// Windows directory when given a bare file name; SetFilePath can later replace it with any
    /// string.
    /// </summary>
    private string _filename;
    /// <summary>
    /// Every formatted read and write uses this culture, so numbers and dates round-trip whatever
    /// the thread's culture is: 1.5 is written as "1.5", never "1,5".
    /// </summary>
    private CultureInfo _invariantCulture = CultureInfo.InvariantCulture;

    /// <summary>
    /// INIFile Constructor.
    /// </summary>
    /// <param name="FileName">The INI file to use</param>
    /// <param name="CreateIfMissing">Creates an empty file when the file does not exist.</param>
    /// <exception cref="System.IO.FileNotFoundException">Thrown when filename does not exist on the filesystem</exception>
    public IniFile(string FileName, bool CreateIfMissing = false)
    {
        var fileInfo = new FileInfo(FileName);

        if (!fileInfo.Exists)
        {
            // With CreateIfMissing the stream is disposed at once, which leaves an empty file and
            // no open handle; otherwise a missing file throws FileNotFoundException carrying the
            // full path.
            if (CreateIfMissing)
                using (File.Create(FileName)) { }
            else
                throw new FileNotFoundException(StringDecoder.DecodeString(-1755034040), fileInfo.FullName);
        }

        _filename = fileInfo.FullName;
    }

    /// <summary>
    /// Size of every native read buffer: 65535 characters for values and 65535 bytes for name
    /// lists. The native call cuts off anything longer.
    /// </summary>
    private static int BUFSIZE = ushort.MaxValue;

    public string GetFilePath()
    {
        return _filename;
    }

    public void SetFilePath(string Filename)
    {
        // Stored exactly as passed, without the existence check or full-path resolution that the
        // constructor applies.
        _filename = Filename;
    }

    /// <summary>
    /// Reads a raw value using native calls.
    /// </summary>
    /// <param name="inputFilename">The INI file.</param>
    /// <param name="sectionName">The section containing the value.</param>
    /// <param name="sectionField">The key for the value.</param>
    /// <param name="Default">The default value (returned when the key is not found).</param>
    /// <returns>The value whose key was located or the default value.</returns>
    public static string ReadRawValue(string inputFilename, string sectionName, string sectionField, string Default)
    {
        StringBuilder sb = new StringBuilder(BUFSIZE);

        // When the section or the key is null, no native call is made and the empty builder gives
        // an empty string, not Default.
        if (sectionName != null && sectionField != null)
        {
            if (Default == null)
            {
                // With a null default the native call copies an empty string for a missing key, so
                // a zero count cannot tell a missing key from an empty value.
                int qResultCode = NativeMethods.GetPrivateProfileString(sectionName, sectionField, null, sb, BUFSIZE, inputFilename);

                if (qResultCode == 0)
                {
                    // A second lookup with a non-null decoded default settles that case: a
                    // returned count of 3 is treated as missing and gives null, and any other
                    // count returns what the buffer now holds.
                    int qLastError = NativeMethods.GetPrivateProfileString(sectionName, sectionField, StringDecoder.DecodeString(-1755033997), sb, BUFSIZE, inputFilename);

                    if (qLastError == 3)
                    {
                        return null;
                    }
                }

                return sb.ToString();
            }
            else
            {
                // The buffer filled by this call is returned whatever the call reports.
                NativeMethods.GetPrivateProfileStringErrorHandling(sectionName, sectionField, Default, sb, BUFSIZE, inputFilename);

                return sb.ToString();
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Removes a key from its section by writing a NULL value.
    /// </summary>
    /// <param name="section">The section containing key.</param>
    /// <param name="key">The key to remove from the containing section in the INI file.</param>
    public void DeleteKey(String section, String key)
    {
        // The native write removes the key when the value is null.
        WriteString(section, key, null);
    }

    /// <summary>Deletes a whole section.</summary>
    /// <param name="section"></param>
    public void DeleteSection(string section)
    {
        // With a null key, the native write deletes the section together with all of its entries.
        WriteValueFunctionInternal(section, null, _filename);
    }

    /// <summary>Returns the names of all sections, or null on failure.</summary>
    public string[] GetSectionNames()
    {
        string[] result;

        try
        {
            byte[] buffer = new byte[BUFSIZE];
            // The native call fills the buffer with names separated by zero bytes and ends the
            // list with an extra zero.
            int length = NativeMethods.GetPrivateProfileSectionNames(buffer, BUFSIZE, _filename);

            // A return of BUFSIZE minus two (65533) is how the native call reports that the names
            // did not fit, so a truncated list becomes an error instead of being returned.
            if (length == BUFSIZE - 2)
            {
                string msg = string.Format(StringDecoder.DecodeString(-1755034003), BUFSIZE);
                throw new Exception(msg);
            }

            string allNames = Encoding.ASCII.GetString(buffer);
            // The unused buffer's zeros are trimmed before splitting, so "A\0B\0\0" gives {"A",
            // "B"}. A file with no sections gives a single empty string rather than an empty
            // array.
            result = allNames.Trim('\0').Split('\0');
        }
        catch (Exception e)
        {
            LogError(StringDecoder.DecodeString(-1755033915), e);
            // Any failure, including a truncated list, is reported as null instead of an
            // exception.
            result = null;
        }

        return result;
    }

    /// <summary>Tells whether a section exists.</summary>
    /// <param name="section"></param>
    /// <param name="comparison"></param>
    public bool HasSection(string section, StringComparison comparison)
    {
        try
        {
            byte[] buffer = new byte[BUFSIZE];
            int length = NativeMethods.GetPrivateProfileSectionNames(buffer, BUFSIZE, _filename);

            if (length == BUFSIZE - 2)
            {
                string msg = string.Format(StringDecoder.DecodeString(-1755034003), BUFSIZE);
                throw new Exception(msg);
            }

            string allNames = Encoding.ASCII.GetString(buffer);
            string[] names = allNames.Trim('\0').Split('\0');

            foreach (string name in names)
            {
                // The caller's comparison decides the match; OrdinalIgnoreCase, for example, lets
                // "Main" match a stored "MAIN".
                if (section.Equals(name, comparison))
                    return true;
            }

            return false;
        }
        catch (Exception e)
        {
            LogError(StringDecoder.DecodeString(-1755033915), e);
            // Unlike GetSectionNames, this method logs the failure and then rethrows it, so
            // callers see the exception rather than false.
            throw;
        }
    }

    /// <summary>Returns the key names of a section, or null on failure.</summary>
    /// <param name="section"></param>
    public string[] GetKeyNames(string section)
    {
        string[] result;

        try
        {
            byte[] buffer = new byte[BUFSIZE];
            // The section comes back as raw "key=value" entries separated by zeros, in the same
            // layout as the section-name list, and 65533 again means the buffer was too small.
            int length = NativeMethods.GetPrivateProfileSection(section, buffer, BUFSIZE, _filename);

            if (length == BUFSIZE - 2)
            {
                string msg = string.Format(StringDecoder.DecodeString(-1755033884), BUFSIZE);
                throw new Exception(msg);
            }

            string allEntries = Encoding.ASCII.GetString(buffer);
            string[] entries = allEntries.Trim('\0').Split('\0');

            List<string> keys = new List<string>();

            foreach (string entry in entries)
            {
                if (string.IsNullOrEmpty(entry))
                    continue;

                string line = entry.TrimStart();

                // Entries whose first non-blank character is ';' or '#' are skipped as comments.
                if (line[0] == ';' || line[0] == '#')
                    continue;

                int separator = line.IndexOf('=');

                // Only an entry with text before '=' yields a key: "  Port = 80" gives "Port",
                // while "=80" or a line with no '=' gives nothing.
                if (separator > 0)
                {
                    line = line.Substring(0, separator).Trim();

                    if (line.Length > 0)
                        keys.Add(line);
                }
            }

            result = keys.ToArray();
        }
        catch (Exception e)
        {
            LogError(StringDecoder.DecodeString(-1755033915), e);
            result = null;
        }

        return result;
    }

    public bool ReadBool(string section, string key, bool defaultValue)
    {
        bool value;
        // A missing key comes back as null, which TryParse rejects, so both missing and unparsable
        // text give defaultValue. True or False is matched ignoring case.
        string text = ReadString(section, key, null);

        if (!bool.TryParse(text, out value)) return defaultValue;

        return value;
    }

    public int ReadInt(string section, string key, int defaultValue)
    {
        int value;
        string text = ReadString(section, key, null);

        // Parsed with the invariant culture to match the Write methods; "1,000" fails under
        // NumberStyles.Integer and returns defaultValue.
        if (!int.TryParse(text, NumberStyles.Integer, _invariantCulture.NumberFormat, out value)) return defaultValue;

        return value;
    }

    public float ReadFloat(string section, string key, float defaultValue)
    {
        float value;
        string text = ReadString(section, key, null);

        // NumberStyles.Float accepts "1.5e3" but not a thousands separator.
        if (!float.TryParse(text, NumberStyles.Float, _invariantCulture.NumberFormat, out value)) return defaultValue;

        return value;
    }

    public string ReadString(string section, string key, string defaultValue)
    {
        // Passes this instance's file to the static reader; a null defaultValue lets a missing key
        // return null.
        return ReadRawValue(_filename, section, key, defaultValue);
    }

    public DateTime ReadDateTime(string section, string key, DateTime defaultValue)
    {
        DateTime value;
        string text = ReadString(section, key, null);

        // AssumeUniversal treats text without an offset as UTC, and AdjustToUniversal converts any
        // offset, so the result is UTC: text carrying +02:00 is shifted back two hours.
        if (!DateTime.TryParse(text, _invariantCulture.DateTimeFormat, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out value)) return defaultValue;

        return value;
    }

    public Guid ReadGuid(string section, string key, Guid defaultValue)
    {
        Guid value;
        string text = ReadString(section, key, null);

        if (!Guid.TryParse(text, out value)) return defaultValue;

        return value;
    }

    /// <summary>
    /// IniFile ReadValue-by-Type Function.
    /// </summary>
    /// <typeparam name="TEnum"></typeparam>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="defaultValue"></param>
    /// <returns></returns>
    public TEnum ReadEnum<TEnum>(String section, String key, TEnum defaultValue) where TEnum : struct
    {
        string eValue = ReadString(section, key, null);

        var value = default(TEnum);

        // Enum.TryParse is case-sensitive here and also accepts numeric text, so "7" parses even
        // when no member has that value.
        if (!Enum.TryParse(eValue, out value)) return defaultValue;

        return value;
    }

    /// <summary>Returns the stored process if it is still running with the same start time, else null.</summary>
    public Process ReadProcess(string section, string key)
    {
        Process process = null;

        try
        {
            string value = ReadString(section, key, null);

            if (value == null)
                return null;

            // The stored text is expected as "<id>;<start ticks>"; a missing key or text without
            // ';' gives null.
            int separator = value.IndexOf(';');

            if (separator == -1)
                return null;

            // A non-numeric id throws FormatException, which the outer catch turns into a warning
            // and a null result.
            int processId = int.Parse(value.Substring(0, separator));

            try
            {
                // GetProcessById throws when no process has this id, and that also ends in the
                // outer catch with null.
                process = Process.GetProcessById(processId);
            }
            catch (InvalidOperationException e)
            {
                LogError(string.Format(StringDecoder.DecodeString(-1755033785), processId), e);
                throw;
            }

            long startTicks = long.Parse(value.Substring(separator + 1));

            // Process ids can be reused after a process exits, so the recorded start ticks must
            // match; a different start time means another process and gives null.
            if (process.StartTime.Ticks != startTicks)
                process = null;
        }
        catch (Exception e)
        {
            Logger logger = Program.GetLogger();
            // Every failure in the read, parse or lookup is logged as a warning and reported as
            // null rather than thrown.
            logger.Warn(StringDecoder.DecodeString(-1755033712), new object[] { e.ToString() });
            process = null;
        }

        return process;
    }

    public int ReadProcessId(string section, string key)
    {
        // A key that does not start with the decoded prefix gives -1 without touching the file.
        if (!key.StartsWith(StringDecoder.DecodeString(-1755033687)))
            return -1;

        string value = ReadString(section, key, null);

        if (value == null)
            return -1;

        int separator = value.IndexOf(';');

        if (separator == -1)
            return -1;

        // Only the id part is parsed here; unlike ReadProcess, a non-numeric id throws
        // FormatException to the caller.
        return int.Parse(value.Substring(0, separator));
    }

    public string ReadPath(string section, string key, string defaultValue)
    {
        string value = ReadString(section, key, defaultValue);

        // Non-blank values have %NAME% variables expanded, and names not defined in the
        // environment are left as written. Null or blank values come back unchanged.
        if (!string.IsNullOrWhiteSpace(value))
            return Environment.ExpandEnvironmentVariables(value);

        return value;
    }

    public void WriteBool(string section, string key, bool value)
    {
        // A bool formats as "True" or "False", which ReadBool parses back.
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteSByte(string section, string key, sbyte value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteInt16(string section, string key, short value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteInt32(string section, string key, int value)
    {
        // Invariant formatting lets ReadInt read the value back under any culture.
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteInt64(string section, string key, long value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteByte(string section, string key, byte value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteUInt16(string section, string key, ushort value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteUInt32(string section, string key, uint value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteUInt64(string section, string key, ulong value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteSingle(string section, string key, float value)
    {
        // float and double use the invariant '.' separator, matching ReadFloat.
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteDouble(string section, string key, double value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    public void WriteDecimal(string section, string key, decimal value)
    {
        WriteString(section, key, value.ToString(_invariantCulture.NumberFormat));
    }

    /// <summary>
    /// IniFile WriteValue Function.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <remarks>
    /// When the native write raises an <see cref="System.ArgumentException"/>, the value is converted to ASCII and written again.
    /// </remarks>
    public void WriteString(String section, String key, String value)
    {
        try
        {
            // Only an ArgumentException from the write leads to the ASCII retry; the plain
            // Exception thrown on a failed native write reaches the caller.
            WriteValueFunctionInternal(section, key, value);
        }
        catch (ArgumentException e)
        {
            string handledMessage = StringDecoder.DecodeString(-1755033693);

            WriteDebug(string.Format(handledMessage, section, key, value, _filename, e));

            var asciiEncoding = Encoding.ASCII;
            var unicodeEncoding = Encoding.Unicode;
            var utf8Encoding = Encoding.UTF8;

            byte[] unicodeBytes = unicodeEncoding.GetBytes(value);
            // Encoding.ASCII replaces each character above 127 with '?', so "café" is written as
            // "caf?".
            byte[] asciiBytes = Encoding.Convert(unicodeEncoding, asciiEncoding, unicodeBytes);

            char[] asciiChars = new char[asciiEncoding.GetCharCount(asciiBytes, 0, asciiBytes.Length)];

            asciiEncoding.GetChars(asciiBytes, 0, asciiBytes.Length, asciiChars, 0);
            string asciiString = new string(asciiChars);

            // The UTF-8 form is built only for the debug message, which sets it beside the ASCII
            // form.
            byte[] utf8Bytes = Encoding.Convert(unicodeEncoding, utf8Encoding, unicodeBytes);

            char[] utf8Chars = new char[asciiEncoding.GetCharCount(utf8Bytes, 0, utf8Bytes.Length)];

            utf8Encoding.GetChars(utf8Bytes, 0, utf8Bytes.Length, utf8Chars, 0);
            string utf8String = new string(utf8Chars);

            WriteDebug(string.Format(StringDecoder.DecodeString(-1755034551), utf8String, asciiString));

            // The retry has no handler of its own, so a second failure propagates to the caller.
            WriteValueFunctionInternal(section, key, asciiString);
        }
    }

    /// <summary>
    /// IniFile WriteValue Byte-Array Function, stored as hex.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void WriteBytes(String section, String key, Byte[] value)
    {
        WriteString(section, key, PELVOVAN.Internal.Common.Utils.Cryptography.GetHexString(value));
    }

    /// <summary>
    /// IniFile WriteValue DateTime Function.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void WriteDateTime(String section, String key, DateTime value)
    {
        // Written in the round-trip "o" format, which keeps the offset so ReadDateTime can convert
        // the value to UTC. This call skips WriteString, so there is no ASCII retry.
        WriteValueFunctionInternal(section, key, value.ToString("o", _invariantCulture));
    }

    /// <summary>
    /// IniFile WriteValue Guid Function.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void WriteGuid(String section, String key, Guid value)
    {
        WriteValueFunctionInternal(section, key, value.ToString());
    }

    /// <summary>
    /// IniFile WriteValue Enum Function.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    public void WriteEnum(String section, String key, Enum value)
    {
        WriteValueFunctionInternal(section, key, value.ToString());
    }

    /// <summary>
    /// IniFile WriteValue System.Diagnostics.Process Function.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="p"></param>
    public void WriteProcess(String section, String key, Process p)
    {
        // A null process is written as a decoded placeholder instead of removing the key.
        if (p == null)
        {
            WriteValueFunctionInternal(section, key, StringDecoder.DecodeString(-1755034479));
            return;
        }

        // The id and start ticks are joined by a decoded separator; ReadProcess splits the stored
        // text on ';'.
        string formatted = string.Concat(p.Id, StringDecoder.DecodeString(-1755034487), p.StartTime.Ticks);

        WriteValueFunctionInternal(section, key, formatted);
    }

    /// <summary>
    /// IniFile WriteValue Function for any supported value type.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="obj"></param>
    public void Write(String section, String key, object obj)
    {
        if (obj == null)
        {
            // A null object removes the key, as DeleteKey does.
            WriteString(section, key, null);
            return;
        }

        // Types are matched exactly with GetType, so subclasses and enum values fall through to
        // ToString; an enum then stores its name, as WriteEnum does.
        Type t = obj.GetType();

        if (t == typeof(String))
        { WriteString(section, key, (String)obj); return; }

        if (t == typeof(Boolean))
        { WriteBool(section, key, (Boolean)obj); return; }

        if (t == typeof(byte))
        { WriteByte(section, key, (byte)obj); return; }

        if (t == typeof(ushort))
        { WriteUInt16(section, key, (ushort)obj); return; }

        if (t == typeof(uint))
        { WriteUInt32(section, key, (uint)obj); return; }

        if (t == typeof(ulong))
        { WriteUInt64(section, key, (ulong)obj); return; }

        if (t == typeof(sbyte))
        { WriteSByte(section, key, (sbyte)obj); return; }

        if (t == typeof(short))
        { WriteInt16(section, key, (short)obj); return; }

        if (t == typeof(int))
        { WriteInt32(section, key, (int)obj); return; }

        if (t == typeof(long))
        { WriteInt64(section, key, (long)obj); return; }

        if (t == typeof(float))
        { WriteSingle(section, key, (float)obj); return; }

        if (t == typeof(double))
        { WriteDouble(section, key, (double)obj); return; }

        if (t == typeof(decimal))
        { WriteDecimal(section, key, (decimal)obj); return; }

        if (t == typeof(DateTime))
        { WriteDateTime(section, key, (DateTime)obj); return; }

        if (t == typeof(Guid))
        { WriteGuid(section, key, (Guid)obj); return; }

        if (t == typeof(Process))
        { WriteProcess(section, key, (Process)obj); return; }

        if (t == typeof(byte[]))
        {
            WriteBytes(section, key, (byte[])obj);
            return;
        }

        // Any unmatched type is stored as its ToString text.
        WriteString(section, key, obj.ToString());
    }

    private void LogError(string message, Exception e)
    {
    }

    private void WriteDebug(string message)
    {
    }

    /// <summary>
    /// IniFile WriteValue
    /// Writer Function.
    /// </summary>
    /// <param name="section"></param>
    /// <param name="key"></param>
    /// <param name="value"></param>
    private void WriteValueFunctionInternal(String section, String key, String value)
    {
        // The native write returns zero on failure. The last Win32 error code is read straight
        // away, before another call can overwrite it, and goes into the exception message with the
        // key, section, value and file.
        if (NativeMethods.WritePrivateProfileString(section, key, value, _filename) == 0)
        {
            int lastError = Marshal.GetLastWin32Error();

            string s = StringDecoder.DecodeString(-1755034495);

            string msg = string.Format(s, key == null ? (object)null : key, section, value, _filename, lastError);

            throw new Exception(msg);
        }
    }
}
