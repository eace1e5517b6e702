/*
 * Decides whether temporary acoustic adaptation is in effect. It is always on when the current
 * process name contains either of two fixed substrings; otherwise both a static process-wide flag
 * and the Core.PerformTemporaryAcousticAdaptation setting must be true.
 */
using System.Diagnostics;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Core.Helpers
{
    internal class AdaptationStatus
    {
        /// <summary>
        /// Starts true; changed only through TemporaryAcousticAdaptationProcessControlled, and the
        /// change applies to every later read in the process.
        /// </summary>
        private static bool acousticAdaptationStatusProcessControlled = true; // Default TemporaryAcousticAdaptation is in use

        public static bool AcousticAdaptationStatus
        {
            get 
            {
                // is dictation app (wordpad) or dragon app (dgnipcl)
                if (IsDictationAppOrDragonApp())
                {
                    PELVOVANContainer.CurrentLog.Debug(SapiStrings.Debug_DictationAppOrDragonAppDetected);
                    return true; 
                }

                // Each read logs the result together with both inputs.
                bool returnValue = acousticAdaptationStatusProcessControlled && PELVOVAN.Internal.Common.Configuration.Core.PerformTemporaryAcousticAdaptation;

                PELVOVANContainer.CurrentLog.Info(string.Format(SapiStrings.Debug_PromptAdaptationStatus, returnValue, acousticAdaptationStatusProcessControlled, PELVOVAN.Internal.Common.Configuration.Core.PerformTemporaryAcousticAdaptation));
                return returnValue;                
            }
        }

        internal static void TemporaryAcousticAdaptationProcessControlled(bool value)
        {
            acousticAdaptationStatusProcessControlled = value;

            PELVOVANContainer.CurrentLog.Info(string.Format(SapiStrings.Debug_TemporaryAcousticAdaptationProcessControlled, acousticAdaptationStatusProcessControlled));
        }

        private static bool IsDictationAppOrDragonApp()
        {
            // Case-sensitive substring match, so any process name containing either text counts.
            bool isDictationAppOrDragonApp = PELVOVANContainer.ProcessInfo.ProcessName.Contains("wordpad") ||
                                             PELVOVANContainer.ProcessInfo.ProcessName.Contains("dgnipcl");

            return isDictationAppOrDragonApp;
        }
    }
}
