/*
 * Opens a Windows Terminal Services virtual channel for the current session, runs locked
 * request/reply exchanges over it, and layers an XML command protocol for client info, device
 * selection and volume on top. VirtualChannelProxy.Open asks WTS for the client protocol type and
 * passes it as a mode to VirtualChannelCommunication.Open. It then sends GETCLIENTINFO and checks
 * the reply's module and version, and the other proxy methods send their own commands and parse
 * the replies through ExtractXmlAnswer. In mode 2, Open claims the first free slot among three
 * global named mutexes and uses that mutex's name as the channel name. The channel handle, mutex,
 * mode and derived DLL name are static, so every instance in the process shares one channel.
 * WTSInfo caches client details from WTS and the registry for a diagnostic string.
 */
#region Using Directives

using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Xml;
using PELVOVAN.Internal.Common.Exceptions;
using Microsoft.Win32;
using System.ComponentModel;
using System.Threading;

#endregion

namespace PELVOVAN.Internal.Common
{
    #region VirtualChannelCommunication

    /// <summary>
    /// documentation -> see VirtualChannelWrite
    /// </summary>
    internal sealed class VirtualChannelCommunication
    {
        /// <summary>
        /// Held from its creation in a mode-2 Open until a remote disconnect; while this handle
        /// lives, later OpenExisting probes of the same name see that slot as taken.
        /// </summary>
        private static Mutex mutex;
        /// <summary>
        /// Process-wide channel handle; IntPtr.Zero means not open, which IsOpen, Open and
        /// SendMessage all test, and which the disconnect handler and the reopen path in
        /// SendMessage set it back to.
        /// </summary>
        private static IntPtr m_Channel;
        /// <summary>
        /// Last mode passed to Open; SendMessage reads it to decide whether a failed write may
        /// reopen the channel and retry.
        /// </summary>
        private static uint sessionType;
        /// <summary>
        /// Static, so the SessionSwitch handler is attached at most once per process however many
        /// times Open runs.
        /// </summary>
        private static bool sessionEventRegistered = false;
        /// <summary>
        /// Three global mutex names probed in order as slots 0, 1 and 2; the index of the claimed
        /// one becomes the digit in the channel DLL name. Unlike the other state, this array
        /// belongs to each instance.
        /// </summary>
        private string[] syncVirtualChannelNames = new string[] { @"Global\800741CAD559_5f178db36d2e_PELVOVAN", @"Global\800741CAD559_bc33459f2e30_PELVOVAN", @"Global\800741CAD527_4ed7762e7702_PELVOVAN" };

        // Win32
        private static readonly int DISABLE_CODE = 6;
        /// <summary>
        /// Passed as the session id to WTSVirtualChannelOpenEx, where the all-ones value denotes
        /// the session of the calling process.
        /// </summary>
        private static readonly int WTS_CURRENT_SESSION = -1;
        private static readonly IntPtr WTS_CURRENT_SERVER_HANDLE = IntPtr.Zero;

        // lock object
        private static readonly object LockToVirtualChannelTransferMessage = new object();

        /// <summary>
        /// Channel name passed to WTSVirtualChannelOpenEx; mode 1 opens it as it stands, while mode
        /// 2 overwrites it with the claimed mutex name, and that change persists for later opens.
        /// </summary>
        private static string m_virtualChannelName = @"PELVOVAN_V2_0";
        /// <summary>
        /// Starts as the unformatted template; a mode-2 Open replaces it with SyncChannel plus the
        /// slot index, and Open treats the template still being present as no slot claimed.
        /// </summary>
        private static string m_pelvovanChannelDllName = @"SyncChannel{0}";

        /// <summary>
        /// Appended to the message of the exceptions thrown when no slot can be used.
        /// </summary>
        private static string localProcessMutex = @"Local\{6A48EE74-E1F1-4990-BEE0-FE3FCAF95D17}_PELVOVAN";
        /// <summary>
        /// Index of the slot being probed, read by the nested catch blocks to know which name
        /// failed to open; -1 until the first mode-2 Open.
        /// </summary>
        private static int MutexOffset = -1;

        /// <summary>
        /// Gets PelvovanChannelDllName.
        /// </summary>
        public static string PelvovanChannelDllName
        {
            get
            {
                // Read by VirtualChannelProxy.DetermineSessionType to recognise the module the
                // client reports, so the value it returns depends on whether a mode-2 Open has
                // run.
                return m_pelvovanChannelDllName;
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is open.
        /// </summary>
        public bool IsOpen
        {
            // Reads the static handle, so every instance reports the process-wide state, including
            // a reset made by the disconnect handler.
            get { return m_Channel != IntPtr.Zero; }
        }

        /// <summary>
        /// VC opening routine
        /// if mode = 0: No remote session (first call not allowed)
        /// if mode = 1: algemene sessietypebepaling; RDP, ingebouwde VC
        /// if mode = 2: specifiek; plug-in om virtuele kanaal (citrix)
        /// </summary>
        /// <param name="mode">The mode.</param>
        public void Open(uint mode = 2)
        {
            // Stored before any check, so even a refused mode 0 call changes the mode that
            // SendMessage later uses for its retry decision.
            sessionType = mode;

            // An open channel skips all probing; only the handler registration at the end still
            // runs.
            if (m_Channel == IntPtr.Zero)
            {

                // open via WTS
                PELVOVANContainer.CurrentLog.Debug(string.Format("VCC: Open Wts (mode={0})", mode));
                if (mode == 0)
                {
                    PELVOVANContainer.CurrentLog.Error(string.Format("VCC: Trying to open, when we are NOT in a session, mode: {0}", mode));
                    // Returns before the handler registration below; the channel stays closed and
                    // the next SendMessage throws NotOpen.
                    return;
                }

                else if (mode == 1)
                {
                    PELVOVANContainer.CurrentLog.Info(string.Format("VCC: Open Wts, mode {0}, {1} '{2}'", mode, WTS_CURRENT_SESSION, m_virtualChannelName));
                    // Mode 1 opens the fixed channel name directly and claims no mutex slot; the
                    // assignment inside the condition stores the handle and tests it at once.
                    if ((m_Channel = NativeMethods.WTSVirtualChannelOpenEx(WTS_CURRENT_SESSION, m_virtualChannelName, 0)) == IntPtr.Zero)
                    {
                        // Read straight after the failing call, before other native calls on this
                        // thread can replace the last error.
                        int ret = Marshal.GetLastWin32Error();

                        // Exception
                        string Message = new Win32Exception(ret).Message;
                        PELVOVANContainer.CurrentLog.Debug("VCC: Exception from Windows API - " + Message);
                        // Carries the Win32 error code and the Opening cause, so callers can tell
                        // an open failure from a send or receive failure.
                        throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.Opening, ret, @"Unable to open Microsoft RDP VC");
                    }
                    // A mode-1 open that actually opens the channel leaves here, so it never
                    // attaches the SessionSwitch handler.
                    return;
                }
                else
                {
                    // Slot probing: each OpenExisting that succeeds means that slot is taken, so
                    // the next one is tried, and the first name that cannot be opened is created
                    // and claimed. Example: slots 0 and 1 exist and slot 2 does not, so the catch
                    // for slot 2 creates it and the DLL name becomes SyncChannel2.
                    MutexOffset = 0;
                    // use mutexes to see whether we're in a citrix session or not
                    try
                    {
                        // The using only closes this handle to a mutex that is already there; it
                        // takes no ownership of it.
                        using (Mutex.OpenExisting(syncVirtualChannelNames[MutexOffset]))
                        {
                            // Overwritten by a later catch once a free slot is found.
                            m_pelvovanChannelDllName = string.Format(@"SyncChannel{0}", MutexOffset);
                            PELVOVANContainer.CurrentLog.Info(string.Format("VCC: found '{0}', so it's a Citrix 7 session", m_pelvovanChannelDllName));
                            try
                            {
                                // The offset is advanced before OpenExisting so that the matching
                                // catch below creates the mutex for this same index.
                                MutexOffset = 1;
                                using (Mutex.OpenExisting(syncVirtualChannelNames[MutexOffset]))
                                {
                                    m_pelvovanChannelDllName = string.Format(@"SyncChannel{0}", MutexOffset);
                                    PELVOVANContainer.CurrentLog.Info(string.Format("VCC: found '{0}', so it's a Citrix 7 session", m_pelvovanChannelDllName));
                                    try
                                    {
                                        // Last slot; there is no fourth name to fall back to.
                                        MutexOffset = 2;
                                        using (Mutex.OpenExisting(syncVirtualChannelNames[MutexOffset]))
                                        {
                                            m_pelvovanChannelDllName = string.Format(@"SyncChannel{0}", MutexOffset);
                                            PELVOVANContainer.CurrentLog.Info(string.Format("VCC: found '{0}', so it's a Citrix 5.x session", m_pelvovanChannelDllName));
                                            // All three names already exist, so no slot is free;
                                            // this surfaces as an PELVOVANVirtualChannelException from
                                            // Open.
                                            throw new PELVOVANVirtualChannelException(@"Not a remote session. Access to Remote VC is denied." + localProcessMutex);
                                        }
                                    }
                                    catch (WaitHandleCannotBeOpenedException)
                                    {
                                        // Reached when slots 0 and 1 exist and slot 2 does not.
                                        // The new mutex stays in the static field, keeping the
                                        // name visible to OpenExisting until the disconnect
                                        // handler disposes it; the same name becomes the channel
                                        // name.
                                        mutex = new Mutex(true, syncVirtualChannelNames[MutexOffset]);
                                        m_virtualChannelName = syncVirtualChannelNames[MutexOffset];
                                        m_pelvovanChannelDllName = string.Format(@"SyncChannel{0}", MutexOffset);
                                        PELVOVANContainer.CurrentLog.Info(string.Format("VCC: '{0}' not found, so it's an RDP session, creating {0}, so it's a RDP 6.0+ session, '{1}'", syncVirtualChannelNames[MutexOffset], m_pelvovanChannelDllName));
                                    }
                                }
                            }
                            catch (WaitHandleCannotBeOpenedException)
                            {
                                // Reached when slot 0 exists and slot 1 does not; MutexOffset is 1
                                // here.
                                mutex = new Mutex(true, syncVirtualChannelNames[MutexOffset]);
                                m_virtualChannelName = syncVirtualChannelNames[MutexOffset];
                                m_pelvovanChannelDllName = string.Format(@"SyncChannel{0}", MutexOffset);
                                PELVOVANContainer.CurrentLog.Info(string.Format("VCC: '{0}' not found, so it's an RDP session, creating {0}, so it's a RDP 6.0+ session, '{1}'", syncVirtualChannelNames[MutexOffset], m_pelvovanChannelDllName));
                            }
                        }
                    }
                    catch (WaitHandleCannotBeOpenedException)
                    {
                        // Reached when slot 0 itself is free; MutexOffset is still 0.
                        mutex = new Mutex(true, syncVirtualChannelNames[MutexOffset]);
                        m_virtualChannelName = syncVirtualChannelNames[MutexOffset];
                        m_pelvovanChannelDllName = string.Format(@"SyncChannel{0}", MutexOffset);
                        PELVOVANContainer.CurrentLog.Info(string.Format("VCC: '{0}' not found, creating {0}, '{1}'", syncVirtualChannelNames[MutexOffset], m_pelvovanChannelDllName));
                    }

                    // Compares with the raw template text: each branch above that claims a slot
                    // stores a formatted name, so a surviving template means none did.
                    if (m_pelvovanChannelDllName.Equals(@"SyncChannel{0}"))
                    {
                        throw new PELVOVANVirtualChannelException(@"Not a remote session. Access to Remote VC is denied." + localProcessMutex);
                    }

                    PELVOVANContainer.CurrentLog.Info(string.Format("VCC: Open Wts, mode {0}, {1} '{2}'", mode, WTS_CURRENT_SESSION, m_virtualChannelName));
                    // Opens the channel named after the claimed slot, not the fixed mode-1 name.
                    if ((m_Channel = NativeMethods.WTSVirtualChannelOpenEx(WTS_CURRENT_SESSION, m_virtualChannelName, 0)) == IntPtr.Zero)
                    {
                        int ret = Marshal.GetLastWin32Error();

                        // Exception
                        string Message = new Win32Exception(ret).Message;
                        PELVOVANContainer.CurrentLog.Debug("VCC: Exception from Windows API - " + Message);
                        throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.Opening, ret, @"Unable to open Microsoft RDP VC");
                    }
                }
            }
            else
            {
                // A repeat call changes no handle or slot state.
                PELVOVANContainer.CurrentLog.Debug(string.Format("VCC: not opening Wts (mode={0}) - already open", mode));
            }
            //attach eventhandler to remote disconnect to release mutex
            if (!sessionEventRegistered)
            {
                // The lambda is attached to a static system event and touches only static fields,
                // so it keeps firing for every session switch even after the proxy that called
                // Open is gone.
                Microsoft.Win32.SystemEvents.SessionSwitch +=
                    new Microsoft.Win32.SessionSwitchEventHandler((sender, e) =>
                    {
                        PELVOVANContainer.CurrentLog.Info(@"SessionSwitch, reason: " + e.Reason);
                        // Only RemoteDisconnect is acted on; lock, logon and the other reasons are
                        // logged and then ignored.
                        switch (e.Reason)
                        {
                            case SessionSwitchReason.RemoteDisconnect:
                                // Null after a mode-1 open, or when an earlier disconnect has
                                // already disposed it.
                                if (mutex != null)
                                {
                                    // ReleaseMutex must run on the thread that created the mutex,
                                    // and SystemEvents may raise this on another thread, where it
                                    // throws; the handle is still closed below.
                                    try
                                    {
                                        mutex.ReleaseMutex();
                                    }
                                    catch (ApplicationException)
                                    {
                                        // Not owned by this thread; disposing closes the handle.
                                    }
                                    // Dispose closes this process's handle; the global name goes
                                    // away once no process holds a handle to it, so a later Open
                                    // can claim the slot again.
                                    mutex.Dispose();
                                    mutex = null;
                                }
                                // Zeroing the handle makes IsOpen false, so SendMessage throws
                                // NotOpen and the next Open runs its full open path.
                                m_Channel = IntPtr.Zero;
                                break;
                        }
                    });
                // Set after the handler is added, so later Open calls from any instance skip the
                // registration.
                sessionEventRegistered = true;
            }
        }

        /// <summary>
        /// Send and receive.
        /// </summary>
        /// <param name="command">The command.</param>
        /// <returns>result string</returns>
        public string SendMessage(string command)
        {
            // One static lock shared by every instance, so each write and its reads finish before
            // another exchange starts, and no caller can read another caller's reply.
            lock (LockToVirtualChannelTransferMessage)
            {
                if (m_Channel == IntPtr.Zero)
                {
                    // Cause NotOpen with code -1 marks that no Win32 call failed.
                    throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.NotOpen, -1, @"PELVOVAN Virtual Channel not open");
                }

                PELVOVANContainer.CurrentLog.Debug(string.Format(@"VCC request: '{0}'", command));

                // transform string into bytes
                byte[] commandBytes = Encoding.Unicode.GetBytes(command);
                // The request goes out as Encoding.Unicode (UTF-16LE) bytes in a single write,
                // without the two-byte length header the reply carries; e.g. GETCLIENTINFO has 13
                // characters and so makes 26 bytes.
                int bytesWritten = 0;

                // send command
                if (!NativeMethods.WTSVirtualChannelWrite(m_Channel, commandBytes, commandBytes.Length, ref bytesWritten))
                {
                    // Taken at once, before Open makes further native calls.
                    int ret = Marshal.GetLastWin32Error();

                    // If sessionType = RDP (mode 1), reopen the channel and retry the write.
                    if (sessionType == 1 && DISABLE_CODE == 6)
                    {
                        // reopen connection
                        m_Channel = IntPtr.Zero;
                        // Only mode 1 gets one retry: the handle is cleared so that Open runs its
                        // open path again instead of returning early, and the same bytes are then
                        // written once more. Open runs inside the lock, so no other exchange can
                        // use the handle while it is replaced, and an Opening exception from it
                        // leaves SendMessage in place of a Sending one.
                        Open(sessionType);

                        // A second failure is final and reported with the Sending cause.
                        if (!NativeMethods.WTSVirtualChannelWrite(m_Channel, commandBytes, commandBytes.Length, ref bytesWritten))
                        {
                            ret = Marshal.GetLastWin32Error();
                            throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.Sending, ret, @"Unable to Send message. WTSVirtualChannelWrite failed.");
                        }

                        PELVOVANContainer.CurrentLog.Info(@"VCC:Reopened channel and the WTSVirtualChannelWrite suceeded.");
                    }

                    else
                    {
                        // Mode 2 fails at the first write; VirtualChannelProxy.Open catches this
                        // Sending cause in mode 2 and treats it as no remote session.
                        throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.Sending, ret, @"Unable to Send message. WTSVirtualChannelWrite failed.");
                    }
                }

                // receive 'return' value
                PELVOVANContainer.CurrentLog.Debug(@"VCC: Receiving result...");
                // Each read fills at most this many bytes, so longer replies take several passes
                // of the loop below.
                int BufferSize = 2048;
                byte[] ResultBytes = new byte[BufferSize];
                int BytesRead = 0;
                // The first read waits up to 10000 ms for the reply; a false return, including a
                // timeout, becomes a ReceiveTimeout exception.
                string result = string.Empty;

                // read the first block containing the datalength
                if (!NativeMethods.WTSVirtualChannelRead(m_Channel, 10000, ResultBytes, BufferSize, ref BytesRead))
                {
                    int ret = Marshal.GetLastWin32Error();
                    throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.ReceiveTimeout, ret, @"Unable to Receive message (timeout).");
                }

                // The reply starts with a two-byte length, read as Int16, that counts the payload
                // bytes after those two. Example: a header of 3000 and a first read of 2048 bytes
                // give 2046 payload bytes now and 954 still to read. A header at or below the
                // first block's payload, including a negative one, skips the loop.
                int dataLength = BitConverter.ToInt16(ResultBytes, 0);

                // the first 2 bytes are the "datalength"
                result += Encoding.Unicode.GetString(ResultBytes, 2, BytesRead - 2);

                // calculate the remaining data
                dataLength -= (BytesRead - 2);

                // read remaining data if any
                while (dataLength > 0)
                {
                    // Follow-up reads wait at most 500 ms each, against 10000 ms for the first
                    // read.
                    if (!NativeMethods.WTSVirtualChannelRead(m_Channel, 500, ResultBytes, BufferSize, ref BytesRead))
                    {
                        int ret = Marshal.GetLastWin32Error();
                        throw new PELVOVANVirtualChannelException(PELVOVANVirtualChannelException.Causes.ReceiveTimeout, ret, @"Unable to Receive more bytes (timeout).");
                    }

                    // Decodes from index 0 because only the first block carries the length header.
                    result += Encoding.Unicode.GetString(ResultBytes, 0, BytesRead);
                    // The loop ends once the remainder reaches zero or below, so a last read
                    // longer than announced is still kept whole.
                    dataLength -= BytesRead;


                }

                PELVOVANContainer.CurrentLog.Debug(string.Format(@"VCC result: '{0}'", result));

                // The returned text is the XML that VirtualChannelProxy.ExtractXmlAnswer parses.
                return result;
            }
        }
    }

    #endregion


    #region VirtualChannelProxy

    /// <summary>
    /// <c>VirtualChannelProxy</c> class that implements the proxy to access the PELVOVAN 'server' side from a remote VC
    /// </summary>
    internal sealed class VirtualChannelProxy
    {
        /// <summary>
        /// <c>VirtualChannelCommunication</c> object used for client server communication
        /// </summary>
        private readonly VirtualChannelCommunication m_VirtualChannel;

        /// <summary>
        /// Client info if Open has been made
        /// </summary>
        private VirtualChannelClientInfo m_ClientInfo;

        /// <summary>
        /// Initializes a new instance of the <c>VirtualChannelProxy</c> class.
        /// </summary>
        /// 
        public VirtualChannelProxy()
        {
            // Each proxy gets its own communication object, but the channel, mutex and lock inside
            // it are static and shared with every other proxy.
            m_VirtualChannel = new VirtualChannelCommunication();
        }

        /// <summary>
        /// get client information
        /// </summary>
        public VirtualChannelClientInfo ClientInfo
        {
            // Null until Open sets it. After a mode-2 Sending failure it holds an object with
            // SessionType None, and the failed checks in Open also leave SessionType None.
            get { return m_ClientInfo; }
        }


        /// <summary>
        /// Opens the virtual channel.
        /// </summary>
        public void Open()
        {
            // A channel already open, perhaps by another proxy, returns here with no handshake, so
            // ClientInfo can stay null for this instance.
            if (m_VirtualChannel.IsOpen)
            {
                return;
            }
            uint mode;
            IntPtr ppBuffer = IntPtr.Zero;

            // mode 0 = niet in sessie, mode 1 = RDP Sessie , mode 2 = Citrix sessie
            uint bytesReturned;

            const int WTS_CURRENT_SESSION = -1;
            // Asks WTS for the client protocol type of the current session on the local server;
            // WTS allocates the buffer, and it has to go back through WTSFreeMemory.
            bool queryResult = NativeMethods.WTSQuerySessionInformation(IntPtr.Zero, // WTS_CURRENT_SERVER_HANDLE
                                                         WTS_CURRENT_SESSION,
                                                         NativeMethods.WTS_INFO_CLASS.WTSClientProtocolType,
                                                         out ppBuffer, out bytesReturned);
            if (!queryResult)
            {
                throw new Exception(@"Session type - WTSQuerySessionInformation call failed");
            }

            // Only the first byte of the returned value is read and used as the mode; the buffer
            // is freed straight after, so it must not be read later.
            mode = (uint)Marshal.ReadByte(ppBuffer);
            NativeMethods.WTSFreeMemory(ppBuffer);
            PELVOVANContainer.CurrentLog.Debug(string.Format(@"WTSQuerySessionInformation returned value: {0} - DetermineSessionType", mode));

            // Zero is refused here, so VirtualChannelCommunication.Open never gets mode 0 from
            // this path.
            if (mode == 0)
            {
                throw new Exception(@"Access Denied: cannot open remote Virtual Channel");
            }

            // open the virtual channel First
            m_VirtualChannel.Open(mode);

            // send the 'GETCLIENTINFO' request and receive the result
            // set the result as the client information in this proxy
            string res = null;
            try
            {
                // GETCLIENTINFO is the handshake: the reply must have a CLIENTINFO root, and its
                // MODULE, VERSION and CLIENTOSVERSION children become ClientInfo.
                res = m_VirtualChannel.SendMessage(@"GETCLIENTINFO");
                // An EXCEPTION reply makes ExtractXmlAnswer return null here rather than throw.
                m_ClientInfo = (VirtualChannelClientInfo)ExtractXmlAnswer(res, @"CLIENTINFO");
            }
            catch (PELVOVANVirtualChannelException ex)
            {
                // Only a failed write in mode 2 is turned into a non-remote result; receive
                // timeouts, and every failure in other modes, propagate.
                if ((ex.Cause == PELVOVANVirtualChannelException.Causes.Sending) && (mode == 2))
                {
                    // invalid handle. we are in no-session mode
                    PELVOVANContainer.CurrentLog.Warn(@"VCC - received an invalid handle. Switching to mode 0");
                    // Returns normally, skipping the version check, and leaves the channel handle
                    // set.
                    m_ClientInfo = new VirtualChannelClientInfo() { SessionType = RemoteSessionType.None };
                    return;
                }

                // rethrow exception
                throw;
            }

            // A client whose module matched the channel DLL name (WTS) is accepted only when the
            // channel was opened in mode 2.
            if ((m_ClientInfo.SessionType == RemoteSessionType.WTS) && (mode != 2))
            {
                m_ClientInfo.SessionType = RemoteSessionType.None;
                throw new Exception(@"Version mismatch: The client is not valid for the PELVOVAN that is running on the server: expected:CITRIX ,actual:WTS");
            }

            // compare versions here
            string versionTobeNoted = string.Empty;
            // DetermineSessionType only returns Citrix or WTS, or throws, so one of these cases
            // always sets the expected version.
            switch (m_ClientInfo.SessionType)
            {
                case RemoteSessionType.Citrix:
                case RemoteSessionType.WTS:
                    versionTobeNoted = @"2.1.262.0";
                    break;
            }
            // Exact ordinal comparison: the client must report exactly this version text, with no
            // range or prefix match.
            if (!versionTobeNoted.Equals(m_ClientInfo.Version))
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(@"SessionType {0}, Version '{1}'", m_ClientInfo.SessionType, m_ClientInfo.Version, versionTobeNoted, res));
                // SessionType is lowered to None before throwing, so a caller that reads
                // ClientInfo after the exception sees None and not the rejected type.
                m_ClientInfo.SessionType = RemoteSessionType.None;
                throw new Exception(@"PELVOVAN version mismatch between client & server (product type mismatch)");
            }

            // Reached only after the handshake, the WTS/mode check and the version check have all
            // passed.
            PELVOVANContainer.CurrentLog.Info(string.Format("Opened VirtualChannel with session type {0}, Client version {1}, Client OS version {2}", m_ClientInfo.SessionType, m_ClientInfo.Version, m_ClientInfo.ClientOsVersion ?? @"unknown"));


        }

        public bool SetPlaybackVolume(string microphone, int level)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(@"Setting the volume for device {0} to {1}", microphone, level));
            string int_request = string.Format(@"DEVVOL<device>{0}</device><level>{1}</level>", microphone, level, @"out");
            // SendMessage throws NotOpen if Open has not succeeded; unlike QueryDevices, this
            // method does not open the channel itself.
            string int_result = m_VirtualChannel.SendMessage(int_request);
            // An OK reply gives true and an EXCEPTION reply gives false, while any other root
            // throws, so false means the server reported an error.
            bool int_answer = (bool)ExtractXmlAnswer(int_result, @"OK");

            return int_answer;
        }

        public int GetPlaybackVolume(string microphone)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(@"Getting the playback volume for device {0}", microphone));
            string int_request = string.Format(@"GETDEVVOL<device>{0}</device>", microphone, @"out");
            string int_result = m_VirtualChannel.SendMessage(int_request);
            // The INT reply's VALUE text comes back as a string, or null when the server answered
            // EXCEPTION.
            object int_answer = ExtractXmlAnswer(int_result, @"INT");
            if (int_answer == null)
            {
                throw new PELVOVANVirtualChannelException(string.Format(@"The volume level for microphone {0} has an invalid value.", microphone));
            }
            // ReSharper disable once PossibleInvalidCastException
            int levl = int.Parse((string)int_answer);
            // int.Parse above throws FormatException when VALUE is not an integer, so only a
            // parsed level gets here.
            return levl;
        }

        public bool SetRecordingVolume(string microphone, int level)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(@"Setting the volume for device {0} to {1}", microphone, level));
            string int_request = string.Format(@"DEVVOL<device>{0}</device><level>{1}</level>", microphone, level, @"in");
            string int_result = m_VirtualChannel.SendMessage(int_request);
            // Same reply handling as SetPlaybackVolume: true for OK, false for an EXCEPTION reply.
            bool int_answer = (bool)ExtractXmlAnswer(int_result, @"OK");

            return int_answer;
        }

        public int GetRecordingVolume(string microphone)
        {
            PELVOVANContainer.CurrentLog.Debug(string.Format(@"Getting the recording volume for device {0}", microphone));
            string int_request = string.Format(@"GETDEVVOL<device>{0}</device>", microphone, @"in");
            string int_result = m_VirtualChannel.SendMessage(int_request);
            // Same GETDEVVOL/INT exchange as GetPlaybackVolume, with the same null check and
            // parsing.
            object int_answer = ExtractXmlAnswer(int_result, @"INT");
            if (int_answer == null)
            {
                throw new PELVOVANVirtualChannelException(string.Format(@"The volume level for microphone {0} has an invalid value.", microphone));
            }
            // ReSharper disable once PossibleInvalidCastException
            int levl = int.Parse((string)int_answer);
            return levl;
        }

        public bool SelectDevice(string device)
        {
            // DEVSET names the device to select; the reply is read as OK or EXCEPTION, as for the
            // volume setters.
            string int_result = m_VirtualChannel.SendMessage(string.Format(@"DEVSET<device>{0}</device>", device));
            bool int_answer = (bool)ExtractXmlAnswer(int_result, @"OK");
            return int_answer;
        }

        public XmlNode QueryDevices(string type = @"")
        {
            string request = @"GETDEVS";
            // Only the exact, case-sensitive value out adds a type filter; any other value,
            // including the empty default, sends plain GETDEVS.
            if (type.Equals(@"out"))
            {
                request = string.Format(@"GETDEVS type={0}", type);
            }
            if (!m_VirtualChannel.IsOpen)
            {
                // Opens with the default mode 2 directly, skipping the WTS protocol query and the
                // GETCLIENTINFO handshake that VirtualChannelProxy.Open performs.
                m_VirtualChannel.Open();
            }
            string int_result = m_VirtualChannel.SendMessage(request);
            // Returns the DEVICES root node itself, or null when the server replied EXCEPTION.
            return (XmlNode)ExtractXmlAnswer(int_result, @"DEVICES");
        }

        /// <summary>
        /// extract valid information from returned Vc data
        /// </summary>
        /// <param name="xmlString">The xml string.</param>
        /// <param name="expectedAnswer">The expected answer.</param>
        /// <returns></returns>
        private object ExtractXmlAnswer(string xmlString, string expectedAnswer)
        {
            // Set when the server replied EXCEPTION; each expected type then yields its failure
            // value rather than throwing.
            bool invalidAnswer = false;

            // construct return value document (we expect xml into xml)
            var returnValueDoc = new XmlDocument();
            // LoadXml throws XmlException for empty or malformed text, before any of the checks
            // below.
            returnValueDoc.LoadXml(xmlString);
            // The checks below treat only the document's first child as the reply root.
            if (returnValueDoc.ChildNodes.Count == 0)
            {
                throw new PELVOVANExceptionBase(@"No valid xml received", default(Exception), true);
            }

            // An EXCEPTION root is accepted whatever answer was expected, matched without regard
            // to case.
            if (string.Equals(returnValueDoc.ChildNodes[0].Name, @"EXCEPTION",
                          StringComparison.OrdinalIgnoreCase))
            {
                // use exception message
                XmlNode mnode = returnValueDoc.ChildNodes[0].SelectSingleNode(@"/EXCEPTION/MESSAGE");
                // Absolute XPath evaluated from the document root; a missing MESSAGE element is
                // logged as Unknown.
                string strmess = mnode != null ? mnode.InnerText : @"Unknown";

                PELVOVANContainer.CurrentLog.Error(string.Format(@"PVC - exception from server {0}", strmess));

                invalidAnswer = true;


            }

            // Check for either CLIENTINFO or OK given as reply to a command that was sent to the server
            else if (!string.Equals(returnValueDoc.ChildNodes[0].Name, expectedAnswer,
                StringComparison.OrdinalIgnoreCase))
            {
                // Any other root name is rejected, e.g. an OK reply where CLIENTINFO was expected.
                throw new PELVOVANExceptionBase(@"No valid xml received", default(Exception), true);
            }
            // The switch is case-sensitive on the caller's value, so only OK, DEVICES, CLIENTINFO
            // and INT get special handling; any other expected name returns true below.
            switch (expectedAnswer)
            {
                case @"OK":
                    return !invalidAnswer;
                case @"DEVICES":
                    if (!invalidAnswer) return returnValueDoc.ChildNodes[0];
                    return null;
                case @"CLIENTINFO":
                    if (!invalidAnswer) return GetClientInfo(returnValueDoc.ChildNodes[0]);
                    return null;
                case @"INT":
                    if (!invalidAnswer) return this.GetVolumeInfo(returnValueDoc.ChildNodes[0]);
                    return null;
            }
            return true;
        }

        /// <summary>
        /// Gets the client info.
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns><see cref="VirtualChannelClientInfo"/> object</returns>
        private VirtualChannelClientInfo GetClientInfo(XmlNode node)
        {
            // get the first three
            XmlNode xModule = node.SelectSingleNode(@"/CLIENTINFO/MODULE");
            // These paths are absolute, so they are evaluated from the document root and not from
            // node.
            XmlNode xVersion = node.SelectSingleNode(@"/CLIENTINFO/VERSION");
            XmlNode xClientOsVersion = node.SelectSingleNode(@"/CLIENTINFO/CLIENTOSVERSION");
            // All three elements are required; a reply that lacks any of them is rejected.
            if ((xModule == null) || (xVersion == null) || (xClientOsVersion == null))
            {
                throw new PELVOVANExceptionBase(@"No valid xml received", default(Exception), true);
            }

            // Side effect: stores the client OS text in the static WTSInfo, which no other shown
            // code sets.
            WTSInfo.WTSClientOpSystemName = xClientOsVersion.InnerText;

            var info = new VirtualChannelClientInfo();
            info.ModulePath = xModule.InnerText;
            info.Version = xVersion.InnerText;
            info.ClientOsVersion = xClientOsVersion.InnerText;
            // The session type comes from the module path, not from the mode used to open the
            // channel, and DetermineSessionType throws for a module it does not know.
            info.SessionType = DetermineSessionType(xModule.InnerText);

            return info;
        }

        /// <summary>
        /// Gets the volume information
        /// </summary>
        /// <param name="node">The node.</param>
        /// <returns></returns>
        private string GetVolumeInfo(XmlNode node)
        {
            // Absolute XPath, so VALUE must sit directly under an INT root.
            XmlNode xLevel = node.SelectSingleNode(@"/INT/VALUE");

            if (xLevel == null)
            {
                throw new PELVOVANExceptionBase(@"No valid xml received", default(Exception), true);
            }

            return xLevel.InnerText;
        }


        /// <summary>
        /// Determines the type of the session.
        /// </summary>
        /// <param name="module">The path to the module that sent the command.</param>
        /// <returns> RemoteSessionType enum value</returns>
        private RemoteSessionType DetermineSessionType(string module)
        {
            // Only the file name part of the module path is compared, without regard to case; e.g.
            // a path ending in WFICA32.EXE gives Citrix.
            var filen = Path.GetFileName(module);
            if (string.Equals(filen, @"wfica32.exe",
                              StringComparison.OrdinalIgnoreCase))
            {
                return RemoteSessionType.Citrix;
            }
            else if (string.Equals(filen, VirtualChannelCommunication.PelvovanChannelDllName,
                StringComparison.OrdinalIgnoreCase))
            {
                // Matched against the DLL name from the slot claimed in
                // VirtualChannelCommunication.Open, e.g. SyncChannel1 when slot 1 was claimed.
                return RemoteSessionType.WTS;
            }

            // Any other module is rejected, which also aborts the GETCLIENTINFO handshake in Open.
            throw new PELVOVANExceptionBase(@"Unknown caller module of received message: " + module, default(Exception), true);
        }


    }

    
    #endregion

    #region static class WTSInfo

    /// <summary>
    /// Holds the client name, read once from WTS in the static constructor, and the OS text set by
    /// GetClientInfo, and combines them with environment and registry data into a diagnostic
    /// string.
    /// </summary>
    internal static class WTSInfo
    {
        private static String wtsClientName;
        private static String wtsClientOpSystemName;

        /// <summary>
        /// Runs once, on first use of the type; every exception is logged and swallowed, so a
        /// failed query leaves the client name empty instead of making the type unusable.
        /// </summary>
        static WTSInfo()
        {
            wtsClientName = string.Empty;
            try
            {
                int sessionID = -1;
                IntPtr hServer = IntPtr.Zero;// WTS_CURRENT_SERVER_HANDLE
                IntPtr buffer = IntPtr.Zero;
                uint buffersize = 0;

                // Session -1 and server handle zero select the calling process's session on the
                // local server.
                if (NativeMethods.WTSQuerySessionInformation(hServer,
                                                               sessionID,
                                                             NativeMethods.WTS_INFO_CLASS.WTSClientName,
                                                                       out buffer,
                                                                        out buffersize))
                {
                    // Read as an ANSI string from the buffer WTS allocated, which is freed right
                    // after the copy.
                    wtsClientName = Marshal.PtrToStringAnsi(buffer);
                    NativeMethods.WTSFreeMemory(buffer);
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Warn(@"WTSQuerySessionInformation returned non-success value (WTSClientName)");
                }

                // Resets the locals so that the second query starts from the same state as the
                // first.
                sessionID = -1;
                hServer = IntPtr.Zero;// WTS_CURRENT_SERVER_HANDLE
                buffer = IntPtr.Zero;
                buffersize = 0;

                if (NativeMethods.WTSQuerySessionInformation(hServer,
                                                               sessionID,
                                                               NativeMethods.WTS_INFO_CLASS.WTSClientBuildNumber,
                                                                       out buffer,
                                                                        out buffersize))
                {
                    Marshal.ReadInt32(buffer);
                    NativeMethods.WTSFreeMemory(buffer);
                }
                else
                {
                    PELVOVANContainer.CurrentLog.Warn(@"WTSQuerySessionInformation returned non-success value (WTSClientName)");
                }
            }
            catch (Exception ex)
            {
                PELVOVANContainer.CurrentLog.Info(@"Discarded exception but it still is interesting for support. It will not influence Recognito.", ex);
            }
        }

        public static String WTSClientName
        {
            get
            {
                // Empty when the WTS query failed or threw.
                return wtsClientName;
            }
        }

        public static String WTSClientOpSystemName
        {
            get
            {
                // Null until GetClientInfo stores the value from a CLIENTINFO reply.
                return wtsClientOpSystemName;
            }

            set
            {
                wtsClientOpSystemName = value;
            }
        }

        /// <summary>
        /// Gets client name and type from server to server instance
        /// Returns a human readable string containing the client name and type.
        /// </summary>
        public static string WTSSessionInfo
        {
            get
            {

                // ICAFILENAME is read once for the prefix checks; the format call below reads it
                // again for display.
                var citrixEnvVar = Environment.GetEnvironmentVariable(@"ICAFILENAME");
                // Find out the terminal server session type
                // http://stackoverflow.com/questions/11509858/c-sharp-detecting-remote-administration-as-opposed-to-remote-desktop-or-citrix

                bool isWTSSession = false;
                bool isCitrixViaEnvVar = false;
                bool isCitrixSession = false;
                
                // The prefix checks run in order on the lower-cased value, so at most one of the
                // three flags is set, and a missing variable leaves all three false.
                if (citrixEnvVar != null)
                {
                    if (citrixEnvVar.ToLower().StartsWith(@"c:\windows\ica\citrix"))
                    {
                        isWTSSession = true;
                    }
                    else if (citrixEnvVar.ToLower().StartsWith(@"c:\windows\temp\"))
                    {
                        isCitrixViaEnvVar = true;
                    }
                    else if (citrixEnvVar.ToLower().StartsWith(@"c:\windows\ica\seamless"))
                    {
                        isCitrixSession = true;
                    }
                }

                // The client name is included only when WPF's SystemParameters.IsRemoteSession
                // reports a remote session; the registry lookup in getCurrentUserDN runs on every
                // read of this property.
                return String.Format(@"! IsRemoteSession = {0}{1}, sessiontype: {2}, ICAFILENAME environment variable : {3}, EnvVar indicates WTS: {4}, " +
                                     @"EnvVar indicates Citrix(local): {5}, EnvVar indicates Citrix(remote): {6}, CurrentUserDN : {7}",
                                    SystemParameters.IsRemoteSession,
                                    SystemParameters.IsRemoteSession ? WTSClientName : @"",
                                    RemoteSessionChecker.GetRemoteSession(),
                                    Environment.GetEnvironmentVariable(@"ICAFILENAME"),
                                    isWTSSession,
                                    isCitrixViaEnvVar,
                                    isCitrixSession,
                                    getCurrentUserDN());
            }
        }

        private static String getCurrentUserDN()
        {
            // Fallback returned whenever a key or value is missing; the catch block returns the
            // same text.
            const string cyAllUsersDN = @"Kon niet bepalen";
            var strDomainName = string.Empty;

            // Read outside the try, so a failure to get the current identity's SID reaches the
            // caller.
            String strUserSID = System.Security.Principal.WindowsIdentity.GetCurrent().User.ToString();

            try
            {
                // Opens HKEY_USERS with the default registry view; the subkeys below are opened
                // read-only.
                using (var rkRoot = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.Users, Microsoft.Win32.RegistryView.Default))
                {
                    String strUserRegistryKey = strUserSID + @"\Volatile Environment";

                    // A missing Volatile Environment key under this SID returns the fallback.
                    using (var rkUser = rkRoot.OpenSubKey(strUserRegistryKey, false))
                    {
                        if (rkUser == null) //user even niet ingelogd
                        {
                            return cyAllUsersDN;
                        }

                        String[] ssRegistrySessionKeys = rkUser.GetSubKeyNames();
                        if (ssRegistrySessionKeys == null || ssRegistrySessionKeys.Length < 1)
                            return cyAllUsersDN;

                        // Only the first subkey is used, in the order GetSubKeyNames returns them.
                        var rkIdentifier = rkUser.OpenSubKey(ssRegistrySessionKeys[0]);

                        if (rkIdentifier != null)
                            {
                                // Takes the last path segment of that subkey's full name and uses
                                // it in place of the SID for the ProfileList lookup below.
                                String[] ssIdentifier = rkIdentifier.Name.Split('\\');
                                strUserSID = ssIdentifier[ssIdentifier.Length - 1];
                            }
                            else return cyAllUsersDN;
                        }
                    }



                // Looks that segment up under ProfileList in HKEY_LOCAL_MACHINE.
                using (var rkLocalRoot = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Default))
                {
                    // get UserName from securityID
                    String strUserProfileInfoKey = String.Format(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\ProfileList\{0}", strUserSID);

                    using (RegistryKey rkUserProfileDomainKeyValues = rkLocalRoot.OpenSubKey(strUserProfileInfoKey, false))
                    {
                        if (rkUserProfileDomainKeyValues == null) //user even niet ingelogd
                        {
                            return cyAllUsersDN;
                        }

                        // Returns ProfileImagePath, or the fallback when the value is absent; if
                        // the value is not a string, the cast throws and the catch below returns
                        // the fallback.
                        strDomainName = (String)rkUserProfileDomainKeyValues.GetValue(@"ProfileImagePath", cyAllUsersDN);
                    }
                }
                
                return strDomainName;
}
            catch (System.Exception)
            {
                // Failed to retrieve user's domain name, assumed to never fail.
                return @"Kon niet bepalen";
            }
        }
    }

    #endregion
}
