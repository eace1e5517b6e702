using System;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Common.Configuration
{
    /// <summary>
    /// Defines core settings.
    /// </summary>
    internal static class Core
    {
        #region Constructor

        /// <summary>
        /// Initializes static members of the <see cref="Core"/> class.
        /// </summary>
        static Core()
        {
            // Values are read once, when the class is first touched; later edits to the ini file
            // are not picked up by the read-only properties below.
            performTemporaryAcousticAdaptation = ConfigFramework.GetBool(new Guid("C638E64B-2EEE-4360-8399-1F39459ABA87"));
            // A missing key falls back to true here, so Speex is used unless the ini says
            // otherwise.
            useSpeex = ConfigFramework.TryGetBool(new Guid("56e2fb35-79d2-41d0-aac5-09e9ff9c7ff9")) ?? true;
            // When the key is missing, this line falls back to false, as given in the attribute
            // below, so sound is dumped only if the ini turns it on.
            dumpSoundDuringRecord = ConfigFramework.TryGetBool(new Guid("078b466f-81e9-485f-9881-6f640d83e350")) ?? false;
            logSpeiHypothesisDetails = ConfigFramework.GetBool(new Guid("2636fe3a-0664-4037-a82b-2e693eeb1b81"));
            // Holds the raw keyword list as read; no splitting or trimming happens here.
            logDetails = ConfigFramework.GetString(new Guid("45ECA38A-1322-4D22-BDBD-6CB4681839DA"));
            // A missing key falls back to true, so dynamic grammar elements stay in use unless the
            // ini turns them off.
            useCustomGrammars = ConfigFramework.TryGetBool(new Guid("0e64e8ca-fa4e-4605-9375-e108ed361b41")) ?? true;
            doSetWordSequenceData = ConfigFramework.GetBool(new Guid("e6713bb5-1bf3-4400-98c2-9132adc80256"));
            // Not read from the ini at all: the run always starts at true, and only the setter
            // changes it.
            useDefaultGrammar = true;
            // Frame size and realtime factor come from the PELVOVAN.Core.Test section rather than
            // PELVOVAN.Core.
            rcgFromFileFrameSize = ConfigFramework.GetInt32(new Guid("02B2F6A8-FF1F-4859-9400-047C750722E1"));
            rcgFromFileRealtimeFactor = ConfigFramework.GetInt32(new Guid("747D1204-A825-42C1-9DFE-AE901C9083C0"));
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets a value indicating whether the temporary Acoustic Adaptation is to be performed.
        /// <para>
        /// If <b>config.ini</b> key <b>PerformTemporaryAcousticAdaptation</b> within PELVOVAN.Core section is set to true the temporary Acoustic Adaptation is performed, otherwise omitted.
        /// If the key is not set the default value <c>true</c> applies.
        /// </para>
        /// <para>
        ///  Recommendations for config.ini key settings:
        ///  -------------------------------------------
        ///  [PELVOVAN.Core]
        ///  PerformTemporaryAcousticAdaptation=true
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if to perform the temporary Acoustic Adaptation and comparison before recording. Otherwise <c>false</c>.
        /// </value>
        [PelvovanSetting(
            "C638E64B-2EEE-4360-8399-1F39459ABA87",
            Key = "PerformTemporaryAcousticAdaptation",
            Section = "PELVOVAN.Core",
            DefaultValue = "true",
            Volatile = true,
            Description = "Turn off temporary Acoustic Adaptation if the config.ini key PerformTemporaryAcousticAdaptation (in PELVOVAN.Core section) is set to false. config ini key: PerformTemporaryAcousticAdaptation=true (if not present in config.ini, it will default to true. Affects: PELVOVAN.Reporting based applications (FE applications); DefRcg-a, FER-a; NOT AA-a; neither RGA-a (as not applicable to RGA-a). Internal use only.")]
        public static bool PerformTemporaryAcousticAdaptation
        {
            get
            {
                // Returns the cached field; it never goes back to the configuration source on
                // read.
                return performTemporaryAcousticAdaptation;
            }

            set
            {
                // The field is set before the value is written back, so readers in this process
                // see the new value even if the write-back fails.
                performTemporaryAcousticAdaptation = value;
                // Writes the value back through the configuration layer, so the change can outlive
                // this process, unlike UseDefaultGrammar.
                ConfigFramework.SetValue(new Guid("C638E64B-2EEE-4360-8399-1F39459ABA87"), value);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to use Speex format or PCM format.
        /// <para>
        /// If <b>UseSpeex</b> is true Speex format is used in other case PCM format is used by PELVOVAN.
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if to use Speex format, otherwise Pcm format is used.
        /// </value>
        [PelvovanSetting(
            "56e2fb35-79d2-41d0-aac5-09e9ff9c7ff9",
            Key = "UseSpeex",
            Section = "PELVOVAN.Core",
            DefaultValue = "true",
            Description = "If UseSpeex=true: Speex format is used (default); If USE_SPEEX=false: PCM format is used")]
        public static bool UseSpeex
        {
            get
            {
                return useSpeex;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to dump sound.
        /// <para>
        /// If <b>DumpSoundDuringRecord</b> is true sound is dumped into file in other case sound is not dumped!
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if to dump sound otherwise <c>false</c>.
        /// </value>
        [PelvovanSetting(
            "078b466f-81e9-485f-9881-6f640d83e350",
            Key = "DumpSoundDuringRecord",
            Section = "PELVOVAN.Core",
            DefaultValue = "false",
            Description = "If DumpSoundDuringRecord=true: During record: Sound chunks get saved to an PELVOVAN recording-trace file (*.WAVTrace); If DumpSoundDuringRecord=false: no trace file generated (default); location of recording-trace files: PELVOVAN LC Logs location; PELVOVAN SD-Viewer can be used to create a .WAV file out of an recording-trace file.")]
        public static bool DumpSoundDuringRecord
        {
            get
            {
                return dumpSoundDuringRecord;
            }
        }

        /// <summary>
        /// Gets a value indicating whether verbose logging of the SAPI recognition hypothesis is to be performed.
        /// </summary>
        /// <value>
        ///   <c>true</c> if to log verbose information about SAPI recognition hypothesis; otherwise,  <c>false</c>.
        /// </value>
        [PelvovanSetting(
            "2636fe3a-0664-4037-a82b-2e693eeb1b81",
            Key = "LogSpeiHypothesisDetails",
            Section = "PELVOVAN.Core",
            DefaultValue = "false",
            Description = "If LogSpeiHypothesisDetails=true: PELVOVAN will dump verbose information about SAPI recognition hypothesis; If LogSpeiHypothesisDetails=false: PELVOVAN will not dump verbose information (default)")
        ]
        public static bool LogSpeiHypothesisDetails
        {
            get
            {
                return logSpeiHypothesisDetails;
            }
        }

        /// <summary>
        /// Gets a value indicating whether <c>PELVOVAN</c>
        /// is to log specific details.
        /// </summary>
        /// <value>
        /// Empty string or contains a list of strings, whose elements
        /// specify the keywords each relating details to investigate.
        /// </value>
        [PelvovanSetting(
            "45ECA38A-1322-4D22-BDBD-6CB4681839DA",
            Key = "LogDetails",
            Section = "PELVOVAN.Core",
            DefaultValue = "",
            Description = "LogDetails: Empty string or contains a list of strings, whose elements specify the keywords for areas which need detailed logging using the LogDetails method. Default: no detailed logging.")]
        public static string LogDetails
        {
            get
            {
                return logDetails;
            }
        }

        /// <summary>
        /// Gets a value indicating whether custom grammars, specific for the recorded file, are being used.
        /// <para>
        /// If <c>true</c> controls the use of dynamic grammar element,
        /// If <c>false</c> - the recognition is being done without the use of dynamic grammar elements
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if custom grammars are used, otherwise <c>false</c>.
        /// </value>
        [PelvovanSetting(
            "0e64e8ca-fa4e-4605-9375-e108ed361b41",
            Key = "UseCustomGrammars",
            Section = "PELVOVAN.Core",
            DefaultValue = "true",
            Description = "if false: recognition will be done without using dynamic grammar elements, i.e. anchor navigation will not work etc.; needed for in-house testing")
        ]
        public static bool UseCustomGrammars
        {
            get
            {
                return useCustomGrammars;
            }
        }

        /// <summary>
        /// Gets a value indicating whether to call SAPI::SetWordSequenceData.
        /// <para>
        /// If <c>true</c> controls the callouts to SAPI::SetWordSequenceData,
        /// If <c>false</c> - no callouts to SAPI::SetWordSequenceData
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if to SAPI::SetWordSequenceData is used; otherwise not used.
        /// </value>
        [PelvovanSetting(
            "e6713bb5-1bf3-4400-98c2-9132adc80256",
            Key = "DoSetWordSequenceData",
            Section = "PELVOVAN.Core",
            DefaultValue = "true",
            Description = "if false: S&amp;S will be unavailable; no callouts to SAPI::SetWordSequenceData will be done")]
        public static bool DoSetWordSequenceData
        {
            get
            {
                return doSetWordSequenceData;
            }
        }

        /// <summary>
        /// Gets (set) a value indicating whether the standard grammar element is to be used.
        /// <para>
        /// If <c>true</c> controls the use of default grammar element,
        /// If <c>false</c> - the recognition is being done without the use of default grammar elements
        /// </para>
        /// </summary>
        /// <value>
        ///   <c>true</c> if <c>defaults</c> grammar is to be used, otherwise <c>false</c>.
        /// </value>
        [PelvovanSetting(
            "1471F160-6AA0-4727-9010-93488B45AA5D",
            Key = "UseDefaultGrammar",
            Section = "PELVOVAN.Core",
            DefaultValue = "true",
            Description = "if false: recognition will be done without using default grammar elements; needed for in-house testing")
        ]
        public static bool UseDefaultGrammar
        {
            get
            {
                return useDefaultGrammar;
            }

            set
            {
                // Changes only the in-memory flag; nothing is written back, so a restart returns
                // to true.
                useDefaultGrammar = value;
            }
        }

        /// <summary>
        /// Gets a value frame size in processing audio files during recognition.
        /// </summary>
        /// <value>
        /// The frame size in processing audio files during recognition.
        /// </value>
        [PelvovanSetting(
            "02B2F6A8-FF1F-4859-9400-047C750722E1",
            Key = "RcgFromFileFrameSize",
            Section = "PELVOVAN.Core.Test",
            DefaultValue = "2560",
            Description = "Sets the frame size for recognition from file")]
        public static int RcgFromFileFrameSize
        {
            // The value is passed on unchecked, so zero or negative values reach callers as they
            // stand.
            get { return rcgFromFileFrameSize; }
        }

        /// <summary>
        /// Gets a value indicating how fast the audio processing stream during recogntion.
        /// </summary>
        /// <value>
        /// The speed of recogntion. Measured as:  % of real time.
        /// </value>
        [PelvovanSetting(
            "747D1204-A825-42C1-9DFE-AE901C9083C0",
            Key = "RcgFromFileRealtimeFactor",
            Section = "PELVOVAN.Core.Test",
            DefaultValue = "100",
            Description = "Sets the audio processing speed of recogntion from file as percentage of real time")]
        public static int RcgFromFileRealtimeFactor
        {
            // A percentage of real time: 100 is real time, and 200 would mean twice as fast, if
            // callers read it as the description says.
            get { return rcgFromFileRealtimeFactor; }
        }

        #endregion

        #region Fields

        /// <summary>
        /// See <see cref="PerformTemporaryAcousticAdaptation"/>.
        /// </summary>
        private static bool performTemporaryAcousticAdaptation;

        /// <summary>
        /// The use speex flag see <see cref="UseSpeex"/>
        /// </summary>
        private static bool useSpeex;

        /// <summary>
        /// The dump sound flag see <see cref="DumpSoundDuringRecord"/>
        /// </summary>
        private static bool dumpSoundDuringRecord;

        /// <summary>
        /// See <see cref="LogSpeiHypothesisDetails"/>
        /// </summary>
        private static bool logSpeiHypothesisDetails;

        /// <summary>
        /// The custom detailed log statements see <see cref="LogDetails"/>
        /// </summary>
        private static string logDetails;

        /// <summary>
        /// See <see cref="UseCustomGrammars"/>
        /// </summary>
        private static bool useCustomGrammars;

        /// <summary>
        /// See <see cref="DoSetWordSequenceData"/>
        /// </summary>
        private static bool doSetWordSequenceData;

        /// <summary>
        /// The use default grammar flag see <see cref="UseDefaultGrammar"/>
        /// </summary>
        private static bool useDefaultGrammar;

        private static int rcgFromFileFrameSize;
        private static int rcgFromFileRealtimeFactor;

        #endregion
    }
}
