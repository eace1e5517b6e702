/*
 * Starts the administration application: the constructor parses the command line into static
 * fields, saves a valid language argument to the user settings and sets the thread's UI culture
 * from that saved language or from the detected system culture. It then hooks Application_Startup,
 * which configures log4net, tries a command-line logon, falls back to the logon dialog and opens
 * the main window only after a logon. CurrentCulture derives a culture from the user's default UI
 * language id through a chain of fallbacks. ProcessCommandLineArguments must run before anything
 * reads LogonParam, PasswordParam or the language.
 */
#region Namespaces

using PELVOVAN.Apps.Administration.Properties;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Threading;
using PELVOVAN.Internal.Common;
using System.Globalization;
using log4net.Config;


#endregion

namespace PELVOVAN.Apps.Administration
{
    /// <summary>
    /// The class consumed consumed by the rest of the application and serves as the application's starting point.
    /// </summary>
    public partial class App
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="App"/> class.
        /// </summary>
        public App()
        {
            // This must come first because it fills _logonParam, _passwordParam and _language,
            // which the next lines and Application_Startup read.
            ValidCommandLineArgs = ProcessCommandLineArguments();

            // _language can be non-empty even when parsing failed after the language argument was
            // read, so both checks are needed before it is saved for later runs.
            if (!string.IsNullOrEmpty(_language) && ValidCommandLineArgs)
            {
                Settings.Default.LastLogOnLanguage = _language;
                Settings.Default.Save();
            }

            // A language saved by any earlier run takes priority over the detected culture, even
            // when no language argument was given.
            if (string.IsNullOrEmpty(Settings.Default.LastLogOnLanguage))
            {
                // CurrentCulture here is the App property below, not CultureInfo.CurrentCulture.
                Thread.CurrentThread.CurrentUICulture = CurrentCulture;
            }
            else
            {
                // CreateSpecificCulture turns a neutral name into a specific one, for example "en"
                // into "en-US".
                Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CreateSpecificCulture(Settings.Default.LastLogOnLanguage);
            }

            Startup += Application_Startup;
        }
        #endregion

        #region Methods

        #region Properties
        public static CultureInfo CurrentCulture
        {
            get
            {
                // Defualt empty Culture object
                CultureInfo _culture = null;
                // Deterministic initialisation value
                CultureInfo _defaultCulture = null;

                // The numeric language id is turned into a culture. An empty Name marks the
                // invariant culture and triggers the fallbacks in order: current UI culture,
                // installed UI culture, then current culture.
                uint langId = NativeMethods.GetUserDefaultUILanguage();
                _culture = CultureInfo.GetCultureInfo((int)langId);
                if (string.IsNullOrEmpty(_culture.Name))
                {
                    _culture = CultureInfo.CurrentUICulture;
                }

                if (string.IsNullOrEmpty(_culture.Name))
                {
                    _culture = CultureInfo.InstalledUICulture;
                }

                if (string.IsNullOrEmpty(_culture.Name))
                {
                    _culture = CultureInfo.CurrentCulture;
                }

                if (!string.IsNullOrEmpty(_culture.Name))
                {
                    foreach (UILanguages list in (UILanguages[])Enum.GetValues(typeof(UILanguages)))
                    {
                        // A match is either the full name or the part before the first hyphen, so
                        // a culture named "zh-TW" matches a constant whose prefix is "zh".
                        if ((UILanguageConverter.ToCultureConstant(list) == _culture.Name) ||
                            (UILanguageConverter.ToCultureConstant(list).Split('-')[0] == _culture.Name.Split('-')[0]))
                        {
                            _defaultCulture = _culture;
                            break;
                        }
                    }
                }

                // With no match the detected culture is returned as well, so the result is the
                // same culture in both cases.
                if (_defaultCulture == null)
                {
                    _defaultCulture = _culture;
                }

                return _defaultCulture;
            }
        }
        /// <summary>
        /// Set once by the constructor; it is true for no arguments, a help flag alone, or a
        /// complete user, password and language triple.
        /// </summary>
        internal static bool ValidCommandLineArgs { get; private set; }

        internal static string LogonParam
        {
            get
            {
                return _logonParam;
            }
        }
        internal static string PasswordParam
        {
            get
            {
                return _passwordParam;
            }
        }

        private static bool ProcessCommandLineArguments()
        {
            string[] args = Environment.GetCommandLineArgs();

            _logonParam = string.Empty;
            _passwordParam = string.Empty;
            _language = string.Empty;

            // args[0] is the program path, so a length of 2 means one argument, and the only
            // argument accepted alone is a help flag.
            if (args.Length == 2)
            {
                if (args[1].Equals(Constants.ProgramCommandArguments.CommandHelpShort)
                    || args[1].Equals(Constants.ProgramCommandArguments.CommandhelpLong))
                {
                    return true;
                }
            }

            // Apart from help, only no arguments or exactly three arguments are accepted.
            if ((args.Length != 1) && (args.Length != 4))
            {
                return false;
            }

            if (args.Length == 1)
            {
                return true;
            }

            // The three arguments must come in the fixed order user, password, language, and each
            // must start with its prefix; removing the prefix leaves the value.
            if (args[1].StartsWith(Constants.ProgramCommandArguments.CommandUser))
            {
                _logonParam = args[1].Replace(Constants.ProgramCommandArguments.CommandUser, string.Empty);
            }
            else
            {
                return false;
            }

            if (args[2].StartsWith(Constants.ProgramCommandArguments.CommandPassword))
            {
                _passwordParam = args[2].Replace(Constants.ProgramCommandArguments.CommandPassword, string.Empty);
            }
            else
            {
                return false;
            }

            if (args[3].StartsWith(Constants.ProgramCommandArguments.CommandLanguage))
            {
                _language = args[3].Replace(Constants.ProgramCommandArguments.CommandLanguage, string.Empty);
                // The language must equal one of these three names exactly; Equals here is ordinal
                // and case-sensitive.
                string[] validCommands = { Constants.ProgramCommandArguments.CommandLanguageEn, Constants.ProgramCommandArguments.CommandLanguageJp, Constants.ProgramCommandArguments.CommandLanguageZh };
                bool isValid = false;
                foreach (string cultureName in validCommands)
                {
                    if (_language.Equals(cultureName))
                    {
                        isValid = true;
                        break;
                    }
                }

                if (!isValid)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Logs on (with the command line's user and password when given, else through
        /// LogonDialog) and opens the main window; without a logon the program ends.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // Loads the log4net settings from the application's configuration file before anything
            // logs.
            XmlConfigurator.Configure();
            // The logon dialog is the first window to close, which must not end the program.
            ShutdownMode = ShutdownMode.OnExplicitShutdown;
            // TryLogOn is tried only when a user name was given on the command line; if it fails,
            // the dialog is shown instead.
            bool loggedOn = !string.IsNullOrEmpty(LogonParam) && LogonDialog.TryLogOn(LogonParam, PasswordParam, true);
            if (!loggedOn)
            {
                // ShowDialog returns a nullable bool, so a closed or cancelled dialog counts as no
                // logon.
                loggedOn = new LogonDialog().ShowDialog() == true;
            }
            if (!loggedOn)
            {
                // In explicit shutdown mode, closing a window does not end the process, so it is
                // ended here.
                Shutdown();
                return;
            }
            MainWindow mainWindow = new MainWindow();
            // MainWindow is set before the mode changes, so closing this window ends the
            // application.
            MainWindow = mainWindow;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            mainWindow.Show();
        }
        #endregion
        
        /// <summary>
        /// These static values are filled by ProcessCommandLineArguments. Each starts as an empty
        /// string and stays empty when parsing does not reach its argument.
        /// </summary>
        private static string _logonParam;
        private static string _passwordParam;
        private static string _language;
        #endregion
    }
}
