/*
 * Extension helpers in three areas. The first runs WinForms reads and writes on the control's UI
 * thread. The second appends elements and attributes to an XmlElement within its own document. The
 * third reads and writes typed registry values. Getters and setters are paired by storage format:
 * dates as UTC round-trip strings, processes as "id; start ticks; name", enums as DWords. A value
 * written by a setter is meant to be read by the matching getter.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Win32;
using System.Diagnostics;
using System.Xml;

public static class SystemExtensions
{
    /// <summary>
    /// Splits a path such as HKLM\Software\X into a root hive and a subkey via ParseKeyName.
    /// Returns null when the subkey does not exist.
    /// </summary>
    public static RegistryKey OpenKeyFromPath(string keyName, bool writable)
    {
        RegistryKey rootKey;
        string subKeyName;
        ParseKeyName(keyName, out rootKey, out subKeyName);
        return rootKey.OpenSubKey(subKeyName, writable);
    }

    public static void InvokeOnUiThread(this Control item, Action action)
    {
        // Invoke is synchronous, so the caller waits until the UI thread has run the action.
        if (item.InvokeRequired)
        {
            item.Invoke(new MethodInvoker(action));
        }
        else
        {
            action();
        }
    }

    public static bool IsItemChecked(this ListViewItem item)
    {
        // The item must belong to a ListView, whose thread is used to read Checked.
        ListView itemListView = item.ListView;
        if (itemListView.InvokeRequired)
        {
            bool result = false;
            itemListView.Invoke(new MethodInvoker(delegate { result = item.Checked; }));
            return result;
        }

        return item.Checked;
    }

    public static void SetItemChecked(this ListViewItem item, bool value)
    {
        item.ListView.InvokeOnUiThread(delegate { item.Checked = value; });
    }

    public static void SetControlText(this Control item, string value)
    {
        item.InvokeOnUiThread(delegate { item.Text = value; });
    }

    public static string GetControlText(this Control item)
    {
        Control mainForm = item;
        if (mainForm.InvokeRequired)
        {
            string result = null;
            mainForm.Invoke(new MethodInvoker(delegate { result = mainForm.Text; }));
            return result;
        }

        return mainForm.Text;
    }
    
    public static XmlElement AddChildElement(this XmlElement parent, string name)
    {
        // Created in the parent's own document and appended as its last child.
        XmlElement result = parent.OwnerDocument.CreateElement(name);
        parent.AppendChild(result);
        return result;
    }

    public static XmlElement AddChildElementWithText(this XmlElement parent, string name, string value)
    {
        XmlElement result = parent.OwnerDocument.CreateElement(name);
        result.InnerText = value;
        parent.AppendChild(result);
        return result;
    }

    public static XmlElement AddChildElementWithValue(this XmlElement parent, string name, object value)
    {
        XmlElement result = parent.OwnerDocument.CreateElement(name);
        // A null value leaves the element with no text.
        result.InnerText = value == null ? null : value.ToString();
        parent.AppendChild(result);
        return result;
    }

    public static XmlAttribute AddAttributeWithText(this XmlElement parent, string name, string value)
    {
        XmlAttribute result = parent.OwnerDocument.CreateAttribute(name);
        result.Value = value;
        parent.Attributes.Append(result);
        return result;
    }

    public static XmlAttribute AddAttributeWithValue(this XmlElement parent, string name, object value)
    {
        XmlAttribute result = parent.OwnerDocument.CreateAttribute(name);
        // A null value gives an empty attribute value.
        result.Value = value == null ? string.Empty : value.ToString();
        parent.Attributes.Append(result);
        return result;
    }

    public static string GetString(this RegistryKey key, string name)
    {
        // A missing value and a value of any non-string kind, such as a DWord, both give null.
        return key.GetValue(name) as string;
    }

    public static string GetStringOrDefault(this RegistryKey key, string name, string defaultValue)
    {
        // The default applies only when the value is missing; an existing non-string value still
        // gives null.
        return key.GetValue(name, defaultValue) as string;
    }

    public static string GetStringWithOptions(this RegistryKey key, string name, string defaultValue, RegistryValueOptions options)
    {
        return key.GetValue(name, defaultValue, options) as string;
    }

    public static int GetInt(this RegistryKey key, string name, int defaultValue)
    {
        // The stored value must be a DWord; a value of another kind fails the unboxing cast with
        // InvalidCastException.
        return (int)key.GetValue(name, defaultValue);
    }

    public static long GetLong(this RegistryKey key, string name, int defaultValue)
    {
        // The int default is widened to long so that a missing value unboxes correctly. An
        // existing value must be stored as a QWord.
        return (long)key.GetValue(name, (long)defaultValue);
    }

    public static DateTime GetDateTime(this RegistryKey key, string name, DateTime defaultValue)
    {
        string registryValue = key.GetString(name);
        DateTime dateTimeResult;
        // Expects the round-trip string written by SetDateTime and returns it as UTC. A missing or
        // unparsable value returns the default.
        if (DateTime.TryParseExact(registryValue, "O", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal, out dateTimeResult))
        {
            return dateTimeResult;
        }

        return defaultValue;
    }

    public static Guid GetGuid(this RegistryKey key, string name)
    {
        string registryValue = key.GetString(name);
        Guid result;
        if (Guid.TryParse(registryValue, out result))
        {
            return result;
        }

        // A missing or malformed value gives Guid.Empty.
        return Guid.Empty;
    }

    /// <summary>
    /// Returns the process only if it is still running and matches what SetProcess stored, so a
    /// reused process id is rejected. For "1234; 5000; notepad" the id is 1234. The ticks text "
    /// 5000" must equal StartTime.Ticks, and long.Parse accepts its leading space. "notepad" must
    /// then equal ProcessName, ignoring case.
    /// </summary>
    public static Process GetProcess(this RegistryKey key, string name)
    {
        string registryValue = key.GetString(name);
        if (string.IsNullOrWhiteSpace(registryValue)) return null;

        int idSeparatorIdx = registryValue.IndexOf(';');
        // The "invalid" marker that SetProcess writes for null has no separator, so it ends here.
        if (idSeparatorIdx < 0) return null;

        // Parsed outside the try, so a non-numeric id throws FormatException to the caller.
        int id = int.Parse(registryValue.Substring(0, idSeparatorIdx));

        try
        {
            Process process = Process.GetProcessById(id);
            int startTicksSeparatorIdx = registryValue.IndexOf(';', idSeparatorIdx + 1);
            long startTicks = long.Parse(registryValue.Substring(idSeparatorIdx + 1, startTicksSeparatorIdx - idSeparatorIdx - 1));
            if (startTicks != process.StartTime.Ticks) return null;

            if (!process.ProcessName.Equals(registryValue.Substring(startTicksSeparatorIdx + 1).Trim(), StringComparison.OrdinalIgnoreCase)) return null;

            return process;
        }
        catch
        {
            // Any later failure returns null. Examples are an exited process, a denied StartTime
            // read or a missing second separator.
            return null;
        }
    }

    public static TEnum GetEnum<TEnum>(this RegistryKey key, string name, TEnum defaultValue) where TEnum : struct
    {
        // A missing value returns the default. An existing value must be an int-based DWord, as
        // SetEnum writes it, to unbox into TEnum.
        return (TEnum)key.GetValue(name, defaultValue);
    }

    public static void SetString(this RegistryKey key, string name, string value)
    {
        key.SetValue(name, value, RegistryValueKind.String);
    }

    public static void SetInt(this RegistryKey key, string name, int value)
    {
        key.SetValue(name, value, RegistryValueKind.DWord);
    }

    public static void SetLong(this RegistryKey key, string name, long value)
    {
        key.SetValue(name, value, RegistryValueKind.QWord);
    }

    public static void SetDateTime(this RegistryKey key, string name, DateTime value)
    {
        // Stored as UTC in round-trip format, so GetDateTime can parse it exactly.
        key.SetValue(name, value.ToUniversalTime().ToString("O"), RegistryValueKind.String);
    }

    public static void SetGuid(this RegistryKey key, string name, Guid value)
    {
        key.SetValue(name, value.ToString(), RegistryValueKind.String);
    }

    public static void SetEnum(this RegistryKey key, string name, Enum value)
    {
        key.SetValue(name, value, RegistryValueKind.DWord);
    }

    public static void SetProcess(this RegistryKey key, string name, Process value)
    {
        if (value != null)
            key.SetString(name, string.Join("; ", value.Id, value.StartTime.Ticks, value.ProcessName));
        else
            key.SetString(name, "invalid");
    }

    public static RegistryKey OpenOrCreateSubKey(this RegistryKey key, string name)
    {
        // Opened writable, and created when missing.
        RegistryKey result = key.OpenSubKey(name, true);
        if (result == null)
            result = key.CreateSubKey(name);
        return result;
    }

    private static void ParseKeyName(string keyName, out RegistryKey key, out string subKeyName)
    {
        // The root is everything before the first backslash, upper-cased so it matches
        // case-insensitively. A name without a backslash makes Substring throw
        // ArgumentOutOfRangeException.
        int firstSeparator = keyName.IndexOf('\\');
        string rootName = keyName.Substring(0, firstSeparator).ToUpper();
        subKeyName = keyName.Substring(firstSeparator + 1);
        switch (rootName)
        {
            case "HKCR":
            case "HKEY_CLASSES_ROOT":
            case "CLASSESROOT":
                key = Registry.ClassesRoot;
                return;
            case "HKCU":
            case "HKEY_CURRENT_USER":
            case "CURRENTUSER":
                key = Registry.CurrentUser;
                return;
            case "HKLM":
            case "HKEY_LOCAL_MACHINE":
            case "LOCALMACHINE":
                key = Registry.LocalMachine;
                return;
            case "HKEY_USERS":
            case "USERS":
                key = Registry.Users;
                return;
            case "HKEY_PERFORMANCE_DATA":
            case "PERFORMANCEDATA":
                key = Registry.PerformanceData;
                return;
            case "HKCC":
            case "HKEY_CURRENT_CONFIG":
            case "CURRENTCONFIG":
                key = Registry.CurrentConfig;
                return;
            case "HKEY_DYN_DATA":
            case "DYNDATA":
                // DYNDATA names are recognised only so they can throw; any other unknown root
                // throws after the switch.
                throw new ArgumentException("The DyndData registry key is not supported under Windows Vista.", "keyName");
        }

        throw new ArgumentException("Unknown root registry key: " + rootName, "keyName");
    }
}
