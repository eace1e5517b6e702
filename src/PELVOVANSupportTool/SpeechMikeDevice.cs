/*
 * Wraps a COM control for a button device with an LED. It creates and initializes the control,
 * reads how many devices it reports and their details for diagnostic text, sets an LED, and turns
 * raw button codes into higher-level events for subscribers. CreateSpeechMikeControl is the way
 * into the COM side, and GetDeviceInfos calls it on every use, releasing any earlier control
 * first. ReleaseDevice tears the control down and is reached from Dispose, the finalizer and each
 * re-creation. Button events must arrive on the main UI thread, and the flags set through
 * SetLedOn, SetKeepAlive and SetSuppressed change how presses and releases map to events.
 */
using OBTAFEN.SpMikeCtrl;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

public sealed class SpeechMikeDevice : DeviceBase, IDisposable
{
    /// <summary>
    /// Holds one found file: its directory, file name and version strings, all set once by the
    /// constructor through private setters.
    /// </summary>
    public sealed class ComponentVersion
    {
        private string _AssemblyDir;
        private string _AssemblyName;
        private string _FileVersion;
        private string _ProductVersion;

        public ComponentVersion(string assemblyDir,
            string assemblyName,
            string fileVersion,
            string productVersion)
        {
            SetDirectory(assemblyDir);
            SetFileName(assemblyName);
            SetFileVersion(fileVersion);
            SetProductVersion(productVersion);
        }

        public string GetFileName()
        {
            return _AssemblyName;
        }

        private void SetDirectory(string value)
        {
            _AssemblyDir = value;
        }

        public string GetDirectory()
        {
            return _AssemblyDir;
        }

        private void SetFileName(string value)
        {
            _AssemblyName = value;
        }

        public string GetFileVersion()
        {
            return _FileVersion;
        }

        private void SetFileVersion(string value)
        {
            _FileVersion = value;
        }

        public string GetProductVersion()
        {
            return _ProductVersion;
        }

        private void SetProductVersion(string value)
        {
            _ProductVersion = value;
        }
    }

    private readonly OBTAFEN.SpMikeCtrl.CSpmDeviceInfo _model;
    private SpeechMikeControl _control;
    /// <summary>
    /// Holds the device index from the most recent button event; SetLedOn uses it to choose which
    /// device's LED to set.
    /// </summary>
    private int _volume;
    /// <summary>
    /// Read by RaiseButtonEvent: with suppression on, a rewind press while this is true raises Stop
    /// instead of Rewind.
    /// </summary>
    private bool _isPlaying;
    /// <summary>
    /// With suppression on, a play press while this is true raises Stop instead of Play.
    /// </summary>
    private bool _isRecording;
    private EventHandler<SpeechMikeEventArgs> _KeyPressed;
    /// <summary>
    /// Returned by GetSuppressed. When true, rewind and play releases raise nothing, and presses
    /// can turn into Stop.
    /// </summary>
    private bool _speechMikeSupported;
    /// <summary>
    /// Device count read from the control during creation; GetDeviceInfos uses it as its loop
    /// bound.
    /// </summary>
    private int _speechMikeIndex;

    /// <summary>
    /// Finalizer path: releases the control when Dispose was never called.
    /// </summary>
    ~SpeechMikeDevice()
    {
        ReleaseDevice(false);
    }

    /// <summary>
    /// Adds without a lock: it reads the current delegate, builds the combined one, and swaps it in
    /// only if no other thread changed the field in between. Otherwise it retries with the newer
    /// value.
    /// </summary>
    public void AddButtonPressedHandler(EventHandler<SpeechMikeEventArgs> value)
    {
        var handler2 = _KeyPressed;

        EventHandler<SpeechMikeEventArgs> handler1;
        do
        {
            handler1 = handler2;
            var handler3 = (EventHandler<SpeechMikeEventArgs>)Delegate.Combine(handler1, value);
            handler2 = System.Threading.Interlocked.CompareExchange(ref _KeyPressed, handler3, handler1);
        }
        while ((object)handler2 != (object)handler1);
    }

    /// <summary>
    /// Uses the same retry loop as the add, with Delegate.Remove. Removing a handler that was never
    /// added leaves the list unchanged.
    /// </summary>
    public void RemoveButtonPressedHandler(EventHandler<SpeechMikeEventArgs> value)
    {
        var handler2 = _KeyPressed;

        EventHandler<SpeechMikeEventArgs> handler1;
        do
        {
            handler1 = handler2;
            var handler3 = (EventHandler<SpeechMikeEventArgs>)Delegate.Remove(handler1, value);
            handler2 = System.Threading.Interlocked.CompareExchange(ref _KeyPressed, handler3, handler1);
        }
        while ((object)handler2 != (object)handler1);
    }

    public bool GetSuppressed()
    {
        return _speechMikeSupported;
    }

    public void SetSuppressed(bool value)
    {
        _speechMikeSupported = value;
    }

    public int GetDeviceCount()
    {
        return _speechMikeIndex;
    }

    public void SetDeviceCount(int value)
    {
        _speechMikeIndex = value;
    }

    public string GetDeviceTypeName()
    {
        // Returns an empty string rather than null when no device model is held.
        if (_model == null) { return string.Empty; }

        return _model.DeviceTypeName;
    }

    public bool GetLedOn()
    {
        return _isPlaying;
    }

    /// <summary>
    /// The flag is stored even when no control exists, so later button mapping still sees it.
    /// </summary>
    public void SetLedOn(bool value)
    {
        _isPlaying = value;

        if (_control != null)
        {
            try
            {
                // The LED is set only outside a remote session; in a remote session only the flag
                // changes.
                if (!SystemParameters.IsRemoteSession)
                {
                    _control.SetLED(_volume, 1, LedType.Steady, _isPlaying ? LedState.On : LedState.Off);
                }
            }
            catch(Exception ex)
            {
                // Only a COM failure during a remote session is traced and swallowed. Any other
                // exception goes on to the caller.
                if (ex is System.Runtime.InteropServices.COMException && SystemParameters.IsRemoteSession)
                {
                    var message = String.Format("The SpeechMike LED status could not be set because the DPI of the client machine does not match activeDirectory. ErrorCode: {0} DPI:{1}", (uint)((System.Runtime.InteropServices.COMException)ex).ErrorCode, SystemParameters.IsRemoteSession);
                    System.Diagnostics.Trace.WriteLine(message);
                }
                else
                {
                    throw;
                }
            }
        }
    }

    public bool GetKeepAlive()
    {
        return _isRecording;
    }

    public void SetKeepAlive(bool value)
    {
        _isRecording = value;
    }

    /// <summary>
    /// Builds one line per file found by FindComponentVersions, or a fixed fallback line when none
    /// is found.
    /// </summary>
    public static string GetComponentReport()
    {
        var sb = new System.Text.StringBuilder();
        var versions = FindComponentVersions();
        foreach (var version in versions)
        {
            sb.AppendFormat("{0} FileVersion={1} ProductVersion={2}/{3}", version.GetFileName(), version.GetDirectory(), version.GetFileVersion(), version.GetProductVersion()).AppendLine();
        }

        if (sb.Length == 0)
        {
            sb.Append("Zalvomex SpeechMike files not found");
        }

        return sb.ToString();
    }

    public static List<ComponentVersion> FindComponentVersions()
    {
        var versions = new List<ComponentVersion>();

        var programFilesx86 = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFilesX86);
        var programFilesx = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ProgramFiles);
        // The running assembly's own directory is the third place searched.
        var currentDir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        // The search order is the 32-bit program files folder, the native one, then the current
        // directory. Each hit adds an entry, so the same file name can appear once for every
        // folder that holds it.
        string[] pelrirelRootDirs = { Path.Combine(programFilesx86, "Pelrirel"), Path.Combine(programFilesx, "Pelrirel"), currentDir };
        string[] assemblyNames = { "OBTAFENAddIn.dll" };

        foreach (var pelrirelRootDir in pelrirelRootDirs)
        {
            foreach (var assemblyName in assemblyNames)
            {
                var possibleFullName = Path.Combine(pelrirelRootDir, assemblyName);
                if (File.Exists(possibleFullName))
                {
                    // Version strings come from the file's version resource and may be null when
                    // the file has none.
                    var versionInfo = FileVersionInfo.GetVersionInfo(possibleFullName);
                    versions.Add(new ComponentVersion(pelrirelRootDir, assemblyName, versionInfo.FileVersion, versionInfo.ProductVersion));
                }
            }
        }

        return versions;
    }

    /// <summary>
    /// Goes through GetDeviceInfos, so calling this replaces any control already held.
    /// </summary>
    public string GetDeviceReport()
    {
        var sb = new System.Text.StringBuilder();
        var info = GetDeviceInfos();

        // Null means creation failed or threw. An empty list means creation worked but the count
        // was zero, and the count header is still written.
        if (info == null)
        {
            sb.Append("SpeechMike instance not found");
        }
        else
        {
            sb.AppendFormat("For {0} instance(s)", GetDeviceCount());

            var index = 0;

            // Each device gets its own line, numbered from 0 in enumeration order.
            foreach (var mike in info)
            {
                sb.AppendLine().AppendFormat("{0}:VendorID={1} DeviceTypeName={2} ProductID={3} LFHNumber={4} InstanceID={5} SerialNumber={6} SerialNumberEncrypted={7} FirmwareVersion={8} FirmwareVersionMajor={9} FirmwareVersionMinor={10}", index++, mike.VendorID, mike.DeviceTypeName, mike.ProductID, mike.LFHNumber, mike.InstanceID, mike.SerialNumber, mike.SerialNumberEncrypted, mike.FirmwareVersion, mike.FirmwareVersionMajor, mike.FirmwareVersionMinor);
            }
        }

        return sb.ToString();
    }

    public List<CSpmDeviceInfo> GetDeviceInfos()
    {
        var info = new List<CSpmDeviceInfo>();

        // Every exception from creation, including the wrapped one rethrown there, becomes a null
        // result here.
        try
        {
            if (!CreateSpeechMikeControl()) { return null; }
        }
        catch
        {
            return null;
        }

        // Queries each index from 0 to the stored count minus one; with a count of 2 it reads
        // indexes 0 and 1.
        for (var i = 0; i < this.GetDeviceCount(); i++) { info.Add(_control.get_DeviceInfo(i)); }

        return info;
    }

    /// <summary>
    /// Releases the control now and keeps the finalizer from running a second release.
    /// </summary>
    public void Dispose()
    {
        ReleaseDevice(true);
        GC.SuppressFinalize(this);
    }

    public void RaiseButtonEvent(int index, SpeechMikeButton button)
    {
        // Accepts the call only on an STA thread that has a dispatcher, has access to it, and has
        // managed thread id 1. Anything else is traced and thrown before any state changes.
        var d = Dispatcher.FromThread(System.Threading.Thread.CurrentThread);
        if (!(System.Threading.Thread.CurrentThread.GetApartmentState() == System.Threading.ApartmentState.STA && d != null && d.CheckAccess() && System.Threading.Thread.CurrentThread.ManagedThreadId == 1))
        {
            var message = "A SpeechMike is processing a key event on a thread that is not the UI thread. This will cause a crash.";
            System.Diagnostics.Trace.WriteLine(message);
            throw new Exception(message); //You are not allowed the interact with WPF Controls on the thread where the SpeechMike key event was raised
        }

        // Stored so that a later SetLedOn targets the device whose button was pressed.
        _volume = index;

        // With no subscribers nothing is mapped; only the index above is stored.
        if (_KeyPressed != null)
        {
            SpeechMikeEventKind kind;
            switch (button)
            {
                // These codes raise no event at all.
                case SpeechMikeButton.IndexReleased:
                case SpeechMikeButton.EolPressed:
                case SpeechMikeButton.InsertPressed:
                case SpeechMikeButton.InsertReleased:
                case SpeechMikeButton.CommandPressed:
                case SpeechMikeButton.CommandReleased:
                case SpeechMikeButton.F1Released:
                case SpeechMikeButton.F2Released:
                case SpeechMikeButton.F3Released:
                    return;

                // Example: with suppression on and the LED flag true, a rewind press raises Stop.
                // With suppression off it raises Rewind, and the release then raises Stop.
                case SpeechMikeButton.RewindPressed:
                    kind = GetSuppressed() && _isPlaying ? SpeechMikeEventKind.Stop : SpeechMikeEventKind.Rewind;
                    break;

                // With suppression on, rewind and play releases are ignored, so the press alone
                // decides the event.
                case SpeechMikeButton.RewindReleased:
                    if (GetSuppressed()) { return; }
                    kind = SpeechMikeEventKind.Stop;
                    break;

                // With suppression on and the keep-alive flag true, this press raises Stop;
                // otherwise it raises Play.
                case SpeechMikeButton.PlayStopPressed:
                    kind = GetSuppressed() && _isRecording ? SpeechMikeEventKind.Stop : SpeechMikeEventKind.Play;
                    break;

                case SpeechMikeButton.PlayStopReleased:
                    if (GetSuppressed()) { return; }
                    kind = SpeechMikeEventKind.Stop;
                    break;

                case SpeechMikeButton.PlayPressed:
                    kind = GetSuppressed() && _isRecording ? SpeechMikeEventKind.Stop : SpeechMikeEventKind.Play;
                    break;

                case SpeechMikeButton.PlayReleased:
                    if (GetSuppressed()) { return; }
                    kind = SpeechMikeEventKind.Stop;
                    break;

                case SpeechMikeButton.ForwardPressed:
                    kind = SpeechMikeEventKind.Forward;
                    break;

                case SpeechMikeButton.ForwardReleased:
                    kind = SpeechMikeEventKind.Stop;
                    break;

                case SpeechMikeButton.RecordPressed:
                    kind = SpeechMikeEventKind.Record;
                    break;

                case SpeechMikeButton.RecordReleased:
                    kind = SpeechMikeEventKind.Stop;
                    break;

                case SpeechMikeButton.EolReleased:
                    kind = SpeechMikeEventKind.EndOfLetter;
                    break;

                case SpeechMikeButton.F1Pressed:
                    kind = SpeechMikeEventKind.Function1;
                    break;

                case SpeechMikeButton.F2Pressed:
                    kind = SpeechMikeEventKind.Function2;
                    break;

                case SpeechMikeButton.F3Pressed:
                    kind = SpeechMikeEventKind.Function3;
                    break;

                case SpeechMikeButton.F4Pressed:
                    kind = SpeechMikeEventKind.Function4;
                    break;

                case SpeechMikeButton.IndexPressed:
                    kind = SpeechMikeEventKind.Index;
                    break;

                // Button codes not listed above are ignored.
                default:
                    return;
            }

            // One event is raised per accepted button, carrying only the mapped kind.
            var args = new SpeechMikeEventArgs();
            args.SetKind(kind);
            _KeyPressed(this, args);
        }
    }

    public void LogValue(int value)
    {
        System.Diagnostics.Trace.WriteLine("Delay Reelapsed " + value);
    }

    /// <summary>
    /// Deactivates before deinitializing. Errors from either are traced, not thrown, and the field
    /// is cleared in finally so that repeated calls return at once.
    /// </summary>
    protected void ReleaseDevice(bool explicitDispose)
    {
        if (_control == null) { return; }

        try
        {
            _control.Deactivate();

            _control.Deinitialize();
        }
        catch (Exception exception)
        {
            System.Diagnostics.Trace.WriteLine("SpeechMike Deactivate or Deinitialize failed: " + exception.Message);
        }
        finally
        {
            _control = null;
        }
    }

    private bool CreateSpeechMikeControl()
    {
        // Any earlier control is released first, so only one instance is held at a time.
        ReleaseDevice(true);

        try
        {
            // Creates the COM object from its class id and casts it to the control type.
            _control = (SpeechMikeControl)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("7a282de3-b16c-4dda-9392-6a81fccf3c1e"))); //The CLSID of the COM instance you need to initialize

        }
        catch (System.Runtime.InteropServices.COMException comException)
        {
            _control = null;
            // This one error code is rethrown wrapped in a plain Exception. Every other creation
            // failure is traced and reported as false.
            if (comException.ErrorCode == unchecked((int)0x80040154))
            {
                throw new Exception(comException.Message, comException);
            }
            System.Diagnostics.Trace.WriteLine("SpeechMike Unexpected Exception " + comException.Message);
            return false;
        }
        catch (Exception exception)
        {
            _control = null;
            System.Diagnostics.Trace.WriteLine("SpeechMike Unexpected Exception " + exception.Message);
            return false;
        }

        try
        {
            _control.Initialize(false);
        }
        catch (System.Runtime.InteropServices.COMException exception)
        {
            // This error code makes creation report false. Other COM errors from Initialize are
            // traced, and creation goes on to read the count.
            if (exception.ErrorCode == unchecked((int)0x80040064))
            {
                return false;
            }
            System.Diagnostics.Trace.WriteLine("SpeechMike Unexpected Exception " + exception.Message);
        }

        // The control's indexer at 0 supplies the device count.
        SetDeviceCount(_control[0]);

        return true;
    }
}
