using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The Windows functions PELVOVAN calls. The profile (INI file) functions are carried out in
    /// managed code with the same results where kernel32 is not there (Mono on Linux).
    /// </summary>
    internal static class NativeMethods
    {
        private static readonly bool isWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;

        [DllImport("kernel32.dll", EntryPoint = "FreeConsole", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool NativeFreeConsole();

        /// <summary>
        /// Detaches the process from its console (there is none to free outside Windows).
        /// </summary>
        public static bool FreeConsole()
        {
            return isWindows && NativeFreeConsole();
        }

        internal enum WTS_INFO_CLASS
        {
            WTSInitialProgram = 0,
            WTSApplicationName = 1,
            WTSWorkingDirectory = 2,
            WTSOEMId = 3,
            WTSSessionId = 4,
            WTSUserName = 5,
            WTSWinStationName = 6,
            WTSDomainName = 7,
            WTSConnectState = 8,
            WTSClientBuildNumber = 9,
            WTSClientName = 10,
            WTSClientDirectory = 11,
            WTSClientProductId = 12,
            WTSClientHardwareId = 13,
            WTSClientAddress = 14,
            WTSClientDisplay = 15,
            WTSClientProtocolType = 16
        }

        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        internal struct MiniDumpExceptionInformation
        {
            public uint ThreadId;
            public CriticalObjectHandle ExceptionPointers;
            [MarshalAs(UnmanagedType.Bool)]
            public bool ClientPointers;
        }

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NativeGetPrivateProfileString(string section, string key, string defaultValue, StringBuilder result, int size, string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionNamesA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int NativeGetPrivateProfileSectionNames(byte[] result, int size, string fileName);

        [DllImport("kernel32.dll", EntryPoint = "GetPrivateProfileSectionA", CharSet = CharSet.Ansi, SetLastError = true)]
        private static extern int NativeGetPrivateProfileSection(string section, byte[] result, int size, string fileName);

        [DllImport("kernel32.dll", EntryPoint = "WritePrivateProfileStringW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int NativeWritePrivateProfileString(string section, string key, string value, string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern IntPtr GetModuleHandle(string moduleName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern int GetModuleFileName(IntPtr module, StringBuilder fileName, int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        internal static extern SafeProcessHandle OpenProcess(ProcessAccessRights desiredAccess, [MarshalAs(UnmanagedType.Bool)] bool inheritHandle, uint processId);

        [DllImport("kernel32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool CloseHandle(IntPtr handle);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        internal static extern uint QueryDosDevice(string deviceName, StringBuilder targetPath, int max);

        [DllImport("kernel32.dll")]
        internal static extern uint GetCurrentThreadId();

        [DllImport("kernel32.dll")]
        internal static extern uint GetCurrentProcessId();

        [DllImport("kernel32.dll")]
        internal static extern ushort GetUserDefaultUILanguage();

        [DllImport("kernel32.dll")]
        internal static extern IntPtr SetUnhandledExceptionFilter(IntPtr filter);

        [DllImport("ntdll.dll")]
        internal static extern NTStatus NtQuerySystemInformation(SystemInformationClass infoClass, IntPtr info, int size, out int length);

        [DllImport("ntdll.dll")]
        internal static extern NTStatus NtQueryObject(IntPtr objectHandle, ObjectInformationClass informationClass, IntPtr informationPtr, int informationLength, out int returnLength);

        [DllImport("dbghelp.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool MiniDumpWriteDump(IntPtr process, uint processId, SafeFileHandle file, uint dumpType, IntPtr exceptionParam, IntPtr userStreamParam, IntPtr callbackParam);

        [DllImport("ole32.dll")]
        internal static extern void CoFreeUnusedLibraries();

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool FlashWindowEx(ref FLASHWINFO flashInfo);

        [DllImport("user32.dll")]
        internal static extern uint MapVirtualKey(uint code, uint mapType);

        [DllImport("user32.dll")]
        internal static extern IntPtr GetDesktopWindow();

        [DllImport("user32.dll")]
        internal static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        internal static extern short GetKeyState(int virtualKey);

        [DllImport("user32.dll", SetLastError = true)]
        internal static extern uint GetWindowThreadProcessId(HandleRef window, out uint processId);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool AttachThreadInput(uint attachThreadId, uint attachToThreadId, [MarshalAs(UnmanagedType.Bool)] bool attach);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool SetForegroundWindow(IntPtr window);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool BringWindowToTop(IntPtr window);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        internal static extern IntPtr WTSVirtualChannelOpenEx(int sessionId, [MarshalAs(UnmanagedType.LPStr)] string virtualName, int flags);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSVirtualChannelWrite(IntPtr channelHandle, byte[] buffer, int length, ref int bytesWritten);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSVirtualChannelRead(IntPtr channelHandle, int timeOut, byte[] buffer, int bufferSize, ref int bytesRead);

        [DllImport("wtsapi32.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool WTSQuerySessionInformation(IntPtr server, int sessionId, WTS_INFO_CLASS infoClass, out IntPtr buffer, out uint bytesReturned);

        [DllImport("wtsapi32.dll")]
        internal static extern void WTSFreeMemory(IntPtr memory);

        /// <summary>
        /// Copies the value of the key, or the default when the key is missing, and returns its length.
        /// </summary>
        public static int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder result, int size, string fileName)
        {
            if (isWindows)
                return NativeGetPrivateProfileString(section, key, defaultValue, result, size, fileName);

            string value = null;
            List<KeyValuePair<string, string>> entries = ReadSection(fileName, section);
            if (entries != null)
            {
                foreach (KeyValuePair<string, string> entry in entries)
                {
                    if (entry.Key != null && string.Equals(entry.Key, key, StringComparison.OrdinalIgnoreCase))
                    {
                        value = entry.Value;
                        break;
                    }
                }
            }
            if (value == null)
                value = (defaultValue ?? string.Empty).TrimEnd();
            if (value.Length >= size)
                value = value.Substring(0, Math.Max(0, size - 1));
            result.Length = 0;
            result.Append(value);
            return value.Length;
        }

        /// <summary>
        /// Like <see cref="GetPrivateProfileString"/>, but an error other than a missing file throws.
        /// </summary>
        public static int GetPrivateProfileStringErrorHandling(string section, string key, string defaultValue, StringBuilder result, int size, string fileName)
        {
            int length = GetPrivateProfileString(section, key, defaultValue, result, size, fileName);
            if (isWindows)
            {
                int error = Marshal.GetLastWin32Error();
                // 0 is success and 2 a missing file, which gives the default like a missing key.
                if (error != 0 && error != 2)
                    throw new Win32Exception(error);
            }
            return length;
        }

        /// <summary>
        /// Copies the names of all sections, each ended by a null character and the list by a second
        /// one, and returns the length without the last null.
        /// </summary>
        public static int GetPrivateProfileSectionNames(byte[] result, int size, string fileName)
        {
            if (isWindows)
                return NativeGetPrivateProfileSectionNames(result, size, fileName);

            List<string> names = new List<string>();
            foreach (string line in ReadLines(fileName))
            {
                string name = GetSectionName(line);
                if (name != null)
                    names.Add(name);
            }
            return CopyList(names, result, size);
        }

        /// <summary>
        /// Copies the lines of the section, each ended by a null character and the list by a second
        /// one, and returns the length without the last null.
        /// </summary>
        public static int GetPrivateProfileSection(string section, byte[] result, int size, string fileName)
        {
            if (isWindows)
                return NativeGetPrivateProfileSection(section, result, size, fileName);

            List<string> lines = new List<string>();
            List<KeyValuePair<string, string>> entries = ReadSection(fileName, section);
            if (entries != null)
            {
                foreach (KeyValuePair<string, string> entry in entries)
                    lines.Add(entry.Key == null ? entry.Value : entry.Key + "=" + entry.Value);
            }
            return CopyList(lines, result, size);
        }

        /// <summary>
        /// Sets the key to the value; a null value removes the key, a null key the whole section.
        /// Returns 0 when the file cannot be written.
        /// </summary>
        public static int WritePrivateProfileString(string section, string key, string value, string fileName)
        {
            if (isWindows)
                return NativeWritePrivateProfileString(section, key, value, fileName);

            if (section == null)
                return 0;
            try
            {
                List<string> lines = new List<string>(ReadLines(fileName));
                int start = -1;
                int end = lines.Count;
                for (int i = 0; i < lines.Count; i++)
                {
                    string name = GetSectionName(lines[i]);
                    if (name == null)
                        continue;
                    if (start >= 0)
                    {
                        end = i;
                        break;
                    }
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                        start = i;
                }

                if (key == null)
                {
                    if (start >= 0)
                        lines.RemoveRange(start, end - start);
                }
                else if (start < 0)
                {
                    if (value != null)
                    {
                        lines.Add("[" + section + "]");
                        lines.Add(key + "=" + value);
                    }
                }
                else
                {
                    int found = -1;
                    int last = start;
                    for (int i = start + 1; i < end; i++)
                    {
                        string line = lines[i].Trim();
                        if (line.Length == 0)
                            continue;
                        last = i;
                        int separator = line.IndexOf('=');
                        if (separator > 0 && string.Equals(line.Substring(0, separator).Trim(), key, StringComparison.OrdinalIgnoreCase))
                            found = i;
                    }
                    if (found >= 0 && value == null)
                        lines.RemoveAt(found);
                    else if (found >= 0)
                        lines[found] = key + "=" + value;
                    else if (value != null)
                        lines.Insert(last + 1, key + "=" + value);
                }

                File.WriteAllLines(fileName, lines.ToArray());
                return 1;
            }
            catch (IOException)
            {
                return 0;
            }
            catch (UnauthorizedAccessException)
            {
                return 0;
            }
        }

        private static string[] ReadLines(string fileName)
        {
            return File.Exists(fileName) ? File.ReadAllLines(fileName) : new string[0];
        }

        private static string GetSectionName(string line)
        {
            string text = line.Trim();
            if (text.StartsWith("[") && text.IndexOf(']') > 0)
                return text.Substring(1, text.IndexOf(']') - 1).Trim();
            return null;
        }

        /// <summary>
        /// The lines of the section as key and value (the key is null for a line without '='), or
        /// null when there is no such section. Values lose their surrounding blanks and quotes.
        /// </summary>
        private static List<KeyValuePair<string, string>> ReadSection(string fileName, string section)
        {
            List<KeyValuePair<string, string>> entries = null;
            foreach (string line in ReadLines(fileName))
            {
                string name = GetSectionName(line);
                if (name != null)
                {
                    if (entries != null)
                        break;
                    if (string.Equals(name, section, StringComparison.OrdinalIgnoreCase))
                        entries = new List<KeyValuePair<string, string>>();
                    continue;
                }
                string text = line.Trim();
                if (entries == null || text.Length == 0)
                    continue;
                int separator = text.IndexOf('=');
                if (separator < 0)
                {
                    entries.Add(new KeyValuePair<string, string>(null, text));
                    continue;
                }
                string value = text.Substring(separator + 1).Trim();
                if (value.Length >= 2 && ((value[0] == '"' && value[value.Length - 1] == '"') || (value[0] == '\'' && value[value.Length - 1] == '\'')))
                    value = value.Substring(1, value.Length - 2);
                entries.Add(new KeyValuePair<string, string>(text.Substring(0, separator).Trim(), value));
            }
            return entries;
        }

        private static int CopyList(List<string> items, byte[] result, int size)
        {
            int position = 0;
            foreach (string item in items)
            {
                byte[] bytes = Encoding.Default.GetBytes(item);
                // Like the Windows function, a list that does not fit is cut and size - 2 returned.
                if (position + bytes.Length + 2 > size)
                {
                    result[Math.Max(0, size - 2)] = 0;
                    result[size - 1] = 0;
                    return size - 2;
                }
                Array.Copy(bytes, 0, result, position, bytes.Length);
                position += bytes.Length;
                result[position++] = 0;
            }
            result[position] = 0;
            return position;
        }
    }
}
