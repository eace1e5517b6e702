using System;
using System.Reflection;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.ApplicationAPI;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.Reporting.MicrophoneCalibration;

namespace PELVOVAN.Reporting
{
    // Inside PELVOVAN the name would find the public PELVOVAN.MicrophoneCalibrationResult first.
    using MicrophoneCalibrationResult = PELVOVAN.Reporting.MicrophoneCalibration.MicrophoneCalibrationResult;

    /// <summary>
    /// Calibrates the current recording device for a user. The calibration dialog is reached
    /// through <see cref="IMicrophoneSetupUI"/>: by default the MicrophoneCalibrationWizard of
    /// PELVOVAN.Reporting.Controls.Wpf, which this assembly cannot reference (that assembly
    /// references this one), so it is loaded by name.
    /// </summary>
    /// <remarks>
    /// This file is compiled into the PELVOVAN assembly (build/PELVOVAN); its user interface is in
    /// PELVOVAN.Reporting.Controls.Wpf.
    /// </remarks>
    internal class MicrophoneSetup
    {
        internal const string WizardAssemblyName = "PELVOVAN.Reporting.Controls.Wpf";
        internal const string WizardTypeName = "PELVOVAN.Reporting.Controls.Wpf.MicrophoneCalibrationWizard";

        private readonly User user;
        private readonly bool omitCredentialCheck;

        internal MicrophoneSetup(User user)
            : this(user, false)
        {
        }

        internal MicrophoneSetup(User user, bool omitCredentialCheck)
        {
            this.user = user;
            this.omitCredentialCheck = omitCredentialCheck;
        }

        /// <summary>
        /// Runs the calibration only when the recording device carries no calibration yet.
        /// </summary>
        internal void EnsureCalibration(UILanguages uiLanguage, bool omitCredentialCheck)
        {
            var device = SoundControl.Instance.RecordingDevice;
            if (device.CalibrationSource != CalibrationSources.None && device.CalibrationSource != CalibrationSources.Uncalibrated)
            {
                PELVOVANContainer.CurrentLog.Debug(string.Format("Microphone {0} is calibrated ({1}).", device.Name, device.CalibrationSource));
                return;
            }

            RunCalibrationWizard(uiLanguage, omitCredentialCheck);
        }

        /// <summary>
        /// Calibrates the current recording device; a calibrated result is applied to the device
        /// and kept in the user's local calibration cache.
        /// </summary>
        internal MicrophoneCalibrationResult RunCalibrationWizard(UILanguages uiLanguage, bool omitCredentialCheck)
        {
            var device = SoundControl.Instance.RecordingDevice;
            int volume;
            int snr;
            var result = RunCalibrationWizard(device, out volume, out snr,
                (PELVOVAN.Internal.Common.UILanguages)Enum.Parse(typeof(PELVOVAN.Internal.Common.UILanguages), uiLanguage.ToString()), null);

            if (result == MicrophoneCalibrationResult.Calibrated)
            {
                device.Volume = volume;
                device.SNR = snr;
                device.CalibrationSource = CalibrationSources.StandaloneCalibration;
                RecordingDevice.StoreStandaloneCalibrationDataInLocalCache(new RecordingDevice(device), user.LogonName);
            }

            return result;
        }

        /// <summary>
        /// Shows the calibration UI for the device and returns its result. Volume and SNR are the
        /// calibrated values, or the device's own when the calibration did not succeed.
        /// createUI makes the UI for the calibrator; null means the default wizard.
        /// </summary>
        internal static MicrophoneCalibrationResult RunCalibrationWizard(AudioDeviceEx device, out int volume, out int snr,
            PELVOVAN.Internal.Common.UILanguages uiLanguage, Func<MicrophoneCalibrator, IMicrophoneSetupUI> createUI)
        {
            volume = device.Volume;
            snr = device.SNR;
            PELVOVANContainer.CurrentLog.Info(string.Format("Microphone calibration of {0} (UI language {1}).", device.Name, uiLanguage));

            using (var calibrator = new MicrophoneCalibrator(device))
            {
                var setupUI = (createUI ?? CreateWizard)(calibrator);
                var result = setupUI.PerformCalibration();
                if (result == MicrophoneCalibrationResult.Calibrated)
                {
                    volume = calibrator.Volume;
                    snr = calibrator.SNR;
                }

                return result;
            }
        }

        /// <summary>
        /// The default UI: the wizard window, created by assembly and type name.
        /// </summary>
        private static IMicrophoneSetupUI CreateWizard(MicrophoneCalibrator calibrator)
        {
            var wizardType = Assembly.Load(WizardAssemblyName).GetType(WizardTypeName, true);
            return (IMicrophoneSetupUI)Activator.CreateInstance(wizardType, calibrator);
        }
    }
}
