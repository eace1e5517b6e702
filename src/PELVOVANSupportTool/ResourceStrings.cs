#define CODE_ANALYSIS
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;

[GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCodeAttribute()]
internal sealed class ResourceStrings {
    private static global::System.Resources.ResourceManager resourceMan;
    private static global::System.Globalization.CultureInfo resourceCulture;
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
    internal ResourceStrings() {
    }
    internal static global::System.Resources.ResourceManager GetResourceManager() {
        if (object.ReferenceEquals(resourceMan, null)) {
            global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(StringDecoder.DecodeString(-1755045299), typeof(ResourceStrings).Assembly);
            resourceMan = temp;
        }
        return resourceMan;
    }
    internal static global::System.Globalization.CultureInfo GetCulture() {
        return resourceCulture;
    }
    internal static void SetCulture(global::System.Globalization.CultureInfo culture) {
        resourceCulture = culture;
    }
    internal static string ErrorDialogCaption() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045224), resourceCulture);
    }
    internal static string ResourceTextAvc() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045236), resourceCulture);
    }
    internal static string ResourceTextAvd() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045185), resourceCulture);
    }
    internal static string RetryDialogCaption() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045210), resourceCulture);
    }
    internal static string ResourceTextAvf() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755047886), resourceCulture);
    }
    internal static string AutoCollectErrorFormat() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045173), resourceCulture);
    }
    internal static string SessionErrorFormat() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045144), resourceCulture);
    }
    internal static string ResourceTextAvi() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045099), resourceCulture);
    }
    internal static string InitializationErrorFormat() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045072), resourceCulture);
    }
    internal static string UnexpectedErrorFormat() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045033), resourceCulture);
    }
    internal static string ResourceTextAvl() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045016), resourceCulture);
    }
    internal static string ResourceTextAvm() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044962), resourceCulture);
    }
    internal static string ResourceTextAvn() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044944), resourceCulture);
    }
    internal static string ResourceTextAvo() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044957), resourceCulture);
    }
    internal static string ResourceTextAvp() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044921), resourceCulture);
    }
    internal static string ResourceTextAvq() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044892), resourceCulture);
    }
    internal static string ResourceTextAvr() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755022125), resourceCulture);
    }
    internal static global::System.Drawing.Icon AppIcon() {
        object obj = GetResourceManager().GetObject(StringDecoder.DecodeString(-1755045875), resourceCulture);
        return ((global::System.Drawing.Icon)(obj));
    }
    internal static string ResourceTextAvt() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045837), resourceCulture);
    }
    internal static string ResourceTextAvu() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045798), resourceCulture);
    }
    internal static string ResourceTextAvv() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045823), resourceCulture);
    }
    internal static string ResourceTextAvw() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045777), resourceCulture);
    }
    internal static string ResourceTextAvx() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045741), resourceCulture);
    }
    internal static string ResourceTextAvy() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045703), resourceCulture);
    }
    internal static string ResourceTextAvz() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045727), resourceCulture);
    }
    internal static string ResourceTextAwa() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045676), resourceCulture);
    }
    internal static string ResourceTextAwb() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045645), resourceCulture);
    }
    internal static string ResourceTextAwc() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045603), resourceCulture);
    }
    internal static string ResourceTextAwd() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045628), resourceCulture);
    }
    internal static string ResourceTextAwe() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045587), resourceCulture);
    }
    internal static string ResourceTextAwf() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045560), resourceCulture);
    }
    internal static string ResourceTextAwg() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045520), resourceCulture);
    }
    internal static string ResourceTextAwh() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045477), resourceCulture);
    }
    internal static string ResourceTextAwi() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045504), resourceCulture);
    }
    internal static string ResourceTextAwj() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045451), resourceCulture);
    }
    internal static string ResourceTextAwk() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045413), resourceCulture);
    }
    internal static string ResourceTextAwl() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045383), resourceCulture);
    }
    internal static string ResourceTextAwm() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755045404), resourceCulture);
    }
    internal static string UsageText() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755050869), resourceCulture);
    }
    internal static string ResourceTextAwo() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044333), resourceCulture);
    }
    internal static string ResourceTextAwp() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044298), resourceCulture);
    }
    internal static string ResourceTextAwq() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044258), resourceCulture);
    }
    internal static string ResourceTextAwr() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044248), resourceCulture);
    }
    internal static string ResourceTextAws() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044204), resourceCulture);
    }
    internal static string RetryDialogMessage() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044169), resourceCulture);
    }
    internal static string ResourceTextAwu() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044129), resourceCulture);
    }
    internal static string ResourceTextAwv() {
        return GetResourceManager().GetString(StringDecoder.DecodeString(-1755044101), resourceCulture);
    }
}
internal sealed class DeviceInfoReport : DataSourceBase {
    public DeviceInfoReport() {
    }
    public sealed override string GetSourceName() {
        return StringDecoder.DecodeString(-1755023777);
    }

    public sealed override ObservableSource Load() {
        global::System.Collections.Generic.List<global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo> results = new global::System.Collections.Generic.List<global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo>();
        using (SpeechMikeDevice spm01 = new SpeechMikeDevice()) {
            results = spm01.GetDeviceInfos();
        }
        return new DeviceInfoTable(results);
    }
    protected sealed class DeviceInfoTable : ObservableSource {
        private global::System.Collections.Generic.List<global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo> devices;
        public DeviceInfoTable(global::System.Collections.Generic.IEnumerable<global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo> x) {
            devices = new global::System.Collections.Generic.List<global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo>(x);
        }
        public sealed override string GetName() {
            return StringDecoder.DecodeString(-1755025182);
        }

        public sealed override string GetTitle() {
            return StringDecoder.DecodeString(-1755025129);
        }

        public sealed override string GetPath() {
            global::System.Text.StringBuilder sb = new global::System.Text.StringBuilder();
            sb.AppendFormat(StringDecoder.DecodeString(-1755025100), devices.Count);
            sb.AppendLine();
            foreach (global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo info in devices) {
                sb.AppendLine(global::System.String.Format(StringDecoder.DecodeString(-1755025113), info.LFHNumber, info.InstanceID, info.SerialNumber));
            }
            return sb.ToString();
        }

        public override sealed void SetPath(string x) {
            using (CsvWriter writer = new CsvWriter(x)) {
                CsvWriter virtualDevManagerWriter = writer;
                // Header
                virtualDevManagerWriter.WriteStrings(new string[] { StringDecoder.DecodeString(-1755025054), StringDecoder.DecodeString(-1755025007), StringDecoder.DecodeString(-1755025018), StringDecoder.DecodeString(-1755024970), StringDecoder.DecodeString(-1755024986), StringDecoder.DecodeString(-1755024937), StringDecoder.DecodeString(-1755024902), StringDecoder.DecodeString(-1755024928), StringDecoder.DecodeString(-1755023861) });

                // Rows
                int num = 1;
                foreach (global::OBTAFEN.SpMikeCtrl.CSpmDeviceInfo device in devices) {
                    this.Report(global::System.String.Format(LocalizedStrings.LocalizedMessage29(), StringDecoder.DecodeString(-1755023818)), num++, devices.Count);
                    virtualDevManagerWriter.WriteObjects(new object[] {
                                               device.VendorID, 
                                               device.DeviceTypeName, 
                                               device.ProductID, 
                                               device.LFHNumber, 
                                               device.InstanceID, 
                                               device.SerialNumber, 
                                               device.FirmwareVersion, 
                                               device.FirmwareVersionMajor, 
                                               device.FirmwareVersionMinor });
                }
            }
        }
    }
}
internal static class Program {
    private static global::MainViewModel mainViewModel;
    private static global::ItemLogger reportService;
    private static global::System.Boolean isInteractive;
    private static readonly global::StringBufferLog logBuffer = new global::StringBufferLog();
    private static global::System.Nullable<global::System.Boolean> isAdministrator = null;
    private static global::System.String cacheFolder = null;

    public static bool IsAdministrator() {
        if (!isAdministrator.HasValue) {
            try {
                global::System.Security.Principal.WindowsIdentity identity = global::System.Security.Principal.WindowsIdentity.GetCurrent();
                global::System.Security.Principal.WindowsPrincipal principal = new global::System.Security.Principal.WindowsPrincipal(identity);
                isAdministrator = principal.IsInRole(global::System.Security.Principal.WindowsBuiltInRole.Administrator);
            } catch (global::System.Exception ex) {
                GetLogger().Error(ex.ToString(), null);
                isAdministrator = false;
            }
        }
        return isAdministrator.Value;
    }

    internal static global::System.String GetCacheFolder() {
        if (cacheFolder != null) {
            return cacheFolder;
        }
        try {
            cacheFolder = global::PELVOVANSupportTool.Properties.Settings.Default.LocalCacheFolder;
        } catch {
            cacheFolder = null;
        }
        if (global::System.String.IsNullOrEmpty(cacheFolder)) {
            cacheFolder = ReadCacheFolderFromIni();
        }
        return cacheFolder;
    }

    internal static void SetCacheFolder(global::System.String x) {
        cacheFolder = x;
        global::PELVOVANSupportTool.Properties.Settings.Default.LocalCacheFolder = cacheFolder;
        global::PELVOVANSupportTool.Properties.Settings.Default.Save();
    }

    internal static global::System.String GetLogFolder() {
        global::System.String folder;
        try {
            folder = global::PELVOVANSupportTool.Properties.Settings.Default.LogFolder;
        } catch {
            folder = null;
        }
        return global::System.String.IsNullOrEmpty(folder) ? global::System.IO.Path.Combine(GetCacheFolder(), StringDecoder.DecodeString(-1755021492)) : folder;
    }

    internal static void SetLogFolder(global::System.String x) {
        global::PELVOVANSupportTool.Properties.Settings.Default.LogFolder = x;
        global::PELVOVANSupportTool.Properties.Settings.Default.Save();
    }

    internal static global::System.String GetBinariesFolder() {
        global::System.String folder;
        try {
            folder = global::PELVOVANSupportTool.Properties.Settings.Default.BinariesFolder;
        } catch {
            folder = null;
        }
        if (!global::System.String.IsNullOrEmpty(folder)) {
            return folder;
        }

        if (global::System.String.IsNullOrEmpty(folder)) {
            using (global::System.Diagnostics.Process current = global::System.Diagnostics.Process.GetCurrentProcess()) {
                global::System.String directoryName = global::System.IO.Path.GetDirectoryName(current.Modules[0].FileName);
                if (directoryName != null && global::System.IO.Directory.GetFiles(directoryName, StringDecoder.DecodeString(-1755042708), global::System.IO.SearchOption.TopDirectoryOnly).Length == 1) {
                    return directoryName;
                }
            }
        }

        return folder;
    }

    internal static void SetBinariesFolder(global::System.String x) {
        global::PELVOVANSupportTool.Properties.Settings.Default.BinariesFolder = x;
        global::PELVOVANSupportTool.Properties.Settings.Default.Save();
    }

    internal static global::Logger GetLogger() {
        return global::Logger.GetInstance();
    }

    internal static global::ItemLogger GetReportService() {
        if (reportService == null) {
            reportService = new global::ItemLogger(GetLogger());
        }
        return reportService;
    }

    internal static global::MainViewModel GetMainViewModel() {
        if (mainViewModel == null) {
            mainViewModel = new global::MainViewModel();
        }
        return mainViewModel;
    }

    internal static global::System.String GetSettingsFilePath() {
        return logBuffer.GetText();
    }

    [global::System.STAThreadAttribute()]
    private static global::System.Int32 Main(global::System.String[] x) {
        global::System.AppDomain.CurrentDomain.UnhandledException += new global::System.UnhandledExceptionEventHandler(OnUnhandledException);
        global::Logger.GetInstance().AddListener(logBuffer);
        if (x.Length == 1) {
            if (x[0].Equals(StringDecoder.DecodeString(-1755042661)) || x[0].Equals(StringDecoder.DecodeString(-1755042668)) || x[0].Equals(StringDecoder.DecodeString(-1755042675)) || x[0].Equals(StringDecoder.DecodeString(-1755042630))) {
                global::System.Console.WriteLine(ResourceStrings.UsageText());
                return 0;
            }
        }
        if (x.Length > 0) {
            isInteractive = false;
            global::System.Int32 num = RunAutoCollect(x);
            if (num == 0) {
                global::System.ConsoleColor foregroundColor = global::System.Console.ForegroundColor;
                global::System.Console.ForegroundColor = global::System.ConsoleColor.Green;
                GetLogger().Info(StringDecoder.DecodeString(-1755042634), new object[] { num });
                global::System.Console.ForegroundColor = foregroundColor;
            } else {
                GetLogger().Warn(StringDecoder.DecodeString(-1755042634), new object[] { num });
            }

            return num;
        }
        isInteractive = true;
        global::PELVOVAN.Internal.Common.NativeMethods.FreeConsole();
        return RunInteractive(x);
    }

    private static global::System.Int32 RunAutoCollect(global::System.String[] x) {
        global::ConsoleLogger consoleLogger = new global::ConsoleLogger();
        global::Logger.GetInstance().AddListener(consoleLogger);
        global::PELVOVANSupportTool.AutoCollectSession autoCollectSession = null;
        try {
            if (x.Length == 1) {
                autoCollectSession = new global::PELVOVANSupportTool.AutoCollectSession(x[0]);
            } else {
                autoCollectSession = new global::PELVOVANSupportTool.AutoCollectSession(x);
            }
            autoCollectSession.AddProgressHandler(new ProgressHandler(OnProgress));
            autoCollectSession.Run();
        } catch (global::System.TypeInitializationException ex) {
            GetLogger().Error(ResourceStrings.InitializationErrorFormat(), ex);
            return -4;
        } catch (global::PELVOVANSupportTool.AutoCollectSession.AutoCollectException ex2) {
            GetLogger().Error(global::System.String.Format(ResourceStrings.AutoCollectErrorFormat(), ex2.GetDetails()), ex2);
            GetLogger().Write(ResourceStrings.UsageText(), null);
            return -1;
        } catch (global::PELVOVANSupportTool.AutoCollectSession.SessionException ex3) {
            GetLogger().Error(global::System.String.Format(ResourceStrings.SessionErrorFormat(), ex3.GetDetails()), ex3);
            GetLogger().Write(ResourceStrings.UsageText(), null);
            return -2;
        } catch (global::System.Exception ex4) {
            GetLogger().Error(global::System.String.Format(ResourceStrings.UnexpectedErrorFormat(), ex4.GetType(), ex4.Message), ex4);
            return -3;
        } finally {
            if (autoCollectSession != null) {
                autoCollectSession.RemoveProgressHandler(new ProgressHandler(OnProgress));
                autoCollectSession.Dispose();
            }
        }

        if (global::ExitStatus.HasErrors()) {
            return -5;
        }

        return 0;
    }

    private static global::System.Int32 RunInteractive(global::System.String[] x) {
        global::System.String text = global::System.IO.Path.Combine(global::System.IO.Path.GetTempPath(), StringDecoder.DecodeString(-1755030475));
        if (!global::System.IO.Directory.Exists(text)) {
            text = global::System.IO.Path.Combine(text, StringDecoder.DecodeString(-1755031135));
        }
        GetLogger().AddListener(new global::FileLogger(text));
        global::System.Windows.Forms.Application.EnableVisualStyles();
        global::System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        if (!IsAdministrator()) {
            global::System.Windows.Forms.DialogResult dialogResult = global::System.Windows.Forms.MessageBox.Show(ResourceStrings.RetryDialogMessage(), ResourceStrings.RetryDialogCaption(), global::System.Windows.Forms.MessageBoxButtons.AbortRetryIgnore, global::System.Windows.Forms.MessageBoxIcon.Exclamation, global::System.Windows.Forms.MessageBoxDefaultButton.Button2);
            global::System.Windows.Forms.DialogResult dialogResult2 = dialogResult;
            switch (dialogResult2) {
                case global::System.Windows.Forms.DialogResult.OK: {
                    break;
                }
                case global::System.Windows.Forms.DialogResult.Retry: {
                    global::System.Diagnostics.ProcessStartInfo processStartInfo = new global::System.Diagnostics.ProcessStartInfo();
                    using (global::System.Diagnostics.Process process = global::System.Diagnostics.Process.GetCurrentProcess()) {
                        processStartInfo.FileName = process.MainModule.FileName;
                    }
                    processStartInfo.WorkingDirectory = global::System.Environment.CurrentDirectory;
                    processStartInfo.Verb = StringDecoder.DecodeString(-1755042605);
                    try {
                        using (global::System.Diagnostics.Process process2 = global::System.Diagnostics.Process.Start(processStartInfo)) {
                        }
                    } catch (global::System.Exception ex) {
                        GetLogger().Error(ex.ToString(), null);
                    }
                    return 0;
                }
                case global::System.Windows.Forms.DialogResult.Cancel:
                case global::System.Windows.Forms.DialogResult.Abort:
                case global::System.Windows.Forms.DialogResult.No: {
                    return 0;
                }
            }
        }

        global::MainViewModel viewModel = null;
        try {
            viewModel = new global::MainViewModel();
            viewModel.AddProgressHandler(new ProgressHandler(OnProgress));
            global::System.Windows.Forms.Application.Run(new global::MainWindow(viewModel));
        } catch (global::System.TypeInitializationException ex2) {
            global::System.Exception ex3 = ((ex2.InnerException == null) ? ex2 : ex2.InnerException);
            GetLogger().Error(StringDecoder.DecodeString(-1755042609) + ex3.Message, ex2);
            global::System.Windows.Forms.MessageBox.Show(global::System.String.Format(ResourceStrings.InitializationErrorFormat(), ex3.Message), ResourceStrings.ErrorDialogCaption(), global::System.Windows.Forms.MessageBoxButtons.OK, global::System.Windows.Forms.MessageBoxIcon.Hand);
            return -4;
        } finally {
            if (viewModel != null) {
                viewModel.Dispose();
            }
        }

        return 0;
    }

    private static void OnProgress(global::System.Object x, global::ProgressEventArgs y) {
        GetReportService().Report(y);
    }

    private static global::System.String ReadCacheFolderFromIni() {
        global::System.String text = null;
        global::System.String text2 = global::System.IO.Path.Combine(GetBinariesFolder(), StringDecoder.DecodeString(-1755042590));
        if (global::System.IO.File.Exists(text2)) {
            global::IniFile iniFile = new global::IniFile(text2, false);
            text = global::System.Environment.ExpandEnvironmentVariables(iniFile.ReadString(StringDecoder.DecodeString(-1755042549), StringDecoder.DecodeString(-1755042500), null));
            if (global::System.String.IsNullOrWhiteSpace(text)) {
                throw new global::System.Exception(StringDecoder.DecodeString(-1755042519) + iniFile.GetFilePath());
            }

            return text;
        }

        throw new global::System.Exception(StringDecoder.DecodeString(-1755042433));
    }

    private static void OnUnhandledException(global::System.Object x, global::System.UnhandledExceptionEventArgs y) {
        global::System.Exception ex = y.ExceptionObject as global::System.Exception;
        if (ex == null) {
            global::System.UnhandledExceptionEventArgs unhandledExceptionEventArgs = y.ExceptionObject as global::System.UnhandledExceptionEventArgs;
            if (unhandledExceptionEventArgs != null) {
                ex = unhandledExceptionEventArgs.ExceptionObject as global::System.Exception;
            } else {
                global::System.Windows.Threading.DispatcherUnhandledExceptionEventArgs dispatcherUnhandledExceptionEventArgs = y.ExceptionObject as global::System.Windows.Threading.DispatcherUnhandledExceptionEventArgs;
                if (dispatcherUnhandledExceptionEventArgs != null) {
                    ex = dispatcherUnhandledExceptionEventArgs.Exception;
                }
            }
        }

        global::System.String text = StringDecoder.DecodeString(-1755042370);
        if (ex != null) {
            text = ex.Message;
            if (ex.InnerException != null) {
                text = text + StringDecoder.DecodeString(-1755042345) + ex.InnerException.Message;
            }
        }

        global::System.String text2 = global::System.String.Format(StringDecoder.DecodeString(-1755042320), text);
        GetLogger().Error(text2, null);
        if (isInteractive) {
            global::System.Windows.Forms.MessageBox.Show(text2, StringDecoder.DecodeString(-1755045319));
        }

        global::System.Environment.Exit(1);
    }
}
