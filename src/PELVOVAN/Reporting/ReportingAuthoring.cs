#region Using directives

using System;
using System.Collections.Generic;
using System.Linq;

using OBTAFEN.SpMikeCtrl;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using PELVOVAN.ReportingInternal.Exceptions;

#endregion

namespace PELVOVAN.Reporting
{
#region ReportingAuthoring

	/// <summary>
	/// Basisklasse für Rechner mit voller Installation (Server oder autarke Workstation)
	/// </summary>
	internal abstract class ReportingAuthoring : ReportingInternal
	{
		private ReportingGroupCollection assignedReportingGroups;

#region CustomConstructor
		public ReportingAuthoring(SoundControl soundControl)
			: base(soundControl)
		{
		}
#endregion

		/// <summary>
		/// Gibt die der Gruppe zugewiesenen Berichtsgruppen zurück.
		/// </summary>
		protected abstract ReportingGroupCollection GetAssignedReportingGroups(User user);

		/// <summary>
		/// Gets the assigned reporting groups.
		/// </summary>
		/// <value>The assigned reporting groups.</value>
		protected ReportingGroupCollection AssignedReportingGroups
		{
			get { return assignedReportingGroups; }
			set { this.assignedReportingGroups = value; }
		}

		/// <summary>
		/// Setzt den Diktierer.
		/// </summary>
		/// <param name="value"></param>
		internal override void SetCurrentUser(User value)
		{
			base.SetCurrentUser(value);

			// Microphone setup is only redone for live audio input; a file audio source needs no
			// device setup.
			if (this.SoundControl.IsAudioInputSet && !this.SoundControl.IsFileAudioSource)
			{
				// MicrophoneSetup is called again because if the user was not set
				// before when the control was assigned MicrophoneSetup was not
				// called.
				this.MicrophoneSetup(this.OmitCredentialCheck);
			}

			// When the credential check is omitted, the assigned groups are left unchanged, which
			// may still hold the previous user's groups.
			if (!this.OmitCredentialCheck)
			{
				if (value != null)
				{
					// get the reporting groups the user is assigned to.
					this.AssignedReportingGroups = this.GetAssignedReportingGroups(value);
				}
				else
				{
					this.AssignedReportingGroups = null;
				}

				if (this.AssignedReportingGroups == null)
				{
					// The message uses CurrentUser, which base.SetCurrentUser has already set.
					// Passing a null user also ends here, where CurrentUser.LogonName would be
					// read on null.
					throw new PELVOVANUserIsNotAssignedToReportingGroupException(this.CurrentUser.LogonName, "Bitte loggen Sie sich erneut am Diktatserver ein.");
				}

				// Setzt die Active-Eigenschaft der jeweiligen Berichtsgruppe beim User.
				// Dies wird im Diktat (Ordnerhierarchie) verwendet.
				this.UpdateReportingGroupInfo(this.AssignedReportingGroups);
			}
		}

		/// <summary>
		/// Setzt den Namen der Fachrichtung.
		/// </summary>
		/// <param name="name">Name der Berichtsgruppe</param>
		internal override void SetReportingGroup(String name)
		{
			ReportingGroup reportingGroup = null;

			// No assigned groups, or an empty collection, is treated like a user without an
			// assignment, whatever name is asked for.
			if (this.AssignedReportingGroups != null && this.AssignedReportingGroups.Count > 0)
			{
            if (!string.IsNullOrEmpty(name))
            {
                // try to get exactly the reporting group which name is specified
                try
                {
                    // Names are matched exactly and case-sensitively; with duplicate names the
                    // first in collection order wins. No match makes First throw, and that is
                    // turned into the not-found case below.
                    reportingGroup = this.AssignedReportingGroups.Where<ReportingGroup>(o => o.Name == name).First();
                }
                catch (InvalidOperationException)
                {
                    reportingGroup = null;
                }
            }
            else
            {
                // caution: it can lead to weird behaviors if a user is
                // assigned to several reporting groups and no specific group
                // is set. the first one of the assigned reporting group found 
                // will be used.
                reportingGroup = this.AssignedReportingGroups.First<ReportingGroup>();
            }
			}
			else
			{
				throw new PELVOVANUserIsNotAssignedToReportingGroupException(this.CurrentUser.LogonName, "Bitte loggen Sie sich erneut am Diktatserver ein.");
			}

			if (reportingGroup == null)
			{
				throw new PELVOVANReportingGroupNotFoundException(name, true);
			}

			// The metadata below is copied from the group, so CurrentReportingGroup and Metadata
			// stay in step only if every change goes through this method.
			this.CurrentReportingGroup = reportingGroup;

			// attribute zuweisen
			this.Metadata.ReportingGroupId = this.CurrentReportingGroup.Id;
			this.Metadata.ReportingGroupGuid = this.CurrentReportingGroup.Guid;
			this.Metadata.ReportingGroupName = this.CurrentReportingGroup.Name;
			this.Metadata.Language = this.CurrentReportingGroup.Language;
			this.Metadata.TopicPackageId = this.CurrentReportingGroup.TopicPackageId;
		}

		/// <summary>
		/// Berichtsgruppe wechseln.
		/// </summary>
		/// <param name="name">Name der Berichtsgruppe.</param>
		internal override void SwitchCurrentReportingGroup(String name)
		{
			// skip if name of current reporting group is the same as name of the
			// one that is passed through this method
			if (name == this.Metadata.ReportingGroupName) return;

			// we cannot and willnot switch to null or empty
			// overridden reporting group
			if (string.IsNullOrWhiteSpace(name)) throw new PELVOVANInvalidArgumentException("", PELVOVANInvalidArgumentException.InvalidArgumentExceptionReasons.NullOrEmpty);

			// save old name of reporting group before it gets overridden
			string oldName = this.Metadata.ReportingGroupName;

			// If the fallback SetReportingGroup(oldName) throws too, for example when oldName is
			// null or no longer assigned, that exception replaces the original one.
			try
			{
				// set the reporting group which name is specified
				SetReportingGroup(name);
			}
			catch (Exception ex)
			{
				// write error to the log file
				PELVOVANContainer.CurrentLog.Error("Error when switching current reporting group.", ex);

				// fallback: reset current reporting group to the one that was
				// seted before the try of overriding
				this.SetReportingGroup(oldName);

				throw;
			}
		}

		/// <summary>
		/// Überprüft auftretende Softwareprobleme der angeschlossenen SpeechMike-Geräte, 
		/// welche das Verhalten beeinflussen (z.B. Firmware-Versionen mit Fehlern bzgl Button-Klicks)
		/// </summary>
		void CheckForKnownFWIssues()
		{
			SpeechMikeControl mikeControl = GetSpeechMikeControl();
			if (mikeControl != null)
			{
				try
				{
					DateTime eolDate = new DateTime(2020, 03, 30);
					string eolText = $"Seit EOL-Datum: {eolDate} der ausgelieferten SpeechMikes (max. ~April 2021) wurden Dateien mit folgenden bekannten Softwareproblemen identifiziert:";

					string minVersionSpeechMikeType = " SWAPPO-Vorbereitung";

					TimeSpan sinceEol = DateTime.Now - eolDate;
					string logResult;
					// 182 days is about half a year after the EOL date. Once past it, the notice
					// is logged as an error on every check, whatever devices are attached.
					if (sinceEol.TotalDays > 182)
					{
						logResult = eolText + $" Seit dem EOL-Datum sind {(int)sinceEol.TotalDays} Tage vergangen.";
						PELVOVANContainer.CurrentLog.Error(logResult);
					}

					var mikeDeviceInfos = GetSpeechMikeDeviceInfos(mikeControl);
					foreach (var mikeDeviceInfo in mikeDeviceInfos)
					{
						// The LFH number divided by 100 gives the device type code used in the
						// switch; for example 5276 becomes 52.
						var currentLfhNumberType = mikeDeviceInfo.LFHNumber / 100;

						// Defaults of current + 1 never equal the current version, so a type left
						// unset by the switch is also reported as below the minimum version.
						var minFirmwareVersionMajor = mikeDeviceInfo.FirmwareVersionMajor + 1;
						var minFirmwareVersionMinor = mikeDeviceInfo.FirmwareVersionMinor + 1;
						var anyVersionIsValid = true;

						// Min-FW-Versionen für identifzierte Probleme
						switch (currentLfhNumberType)
						{
							case 52: // SM DM
								minVersionSpeechMikeType = "SpeechMike DM (52)";
								minFirmwareVersionMajor = 2;
								minFirmwareVersionMinor = 25;
								anyVersionIsValid = false;
								break;
							case 40: // SM USB (Champ, 27)
								minVersionSpeechMikeType = "SpeechMike USB (40)";
								minFirmwareVersionMajor = 4;
								minFirmwareVersionMinor = 65;
								break;
							case 30: // SM STM
								minVersionSpeechMikeType = "SpeechMike STM (30)";
								minFirmwareVersionMajor = 1;
								minFirmwareVersionMinor = 21;
								anyVersionIsValid = false;
								break;
							case 32: // SM An
							case 33: // SM STM
							case 35: // SM LFH ohne Displaybeleuchtung (STM101 => höherer Sicherheitslevel als 32)
							case 36: // SM LFH mit Displaybeleuchtung (STM201)
								minVersionSpeechMikeType = "SpeechMike An (32)";
								minFirmwareVersionMajor = 2;
								minFirmwareVersionMinor = 65;
								break;
							case 31: // SM STM 207-02
							case 34: // SM SE (STM212)
							case 37: // SM STM 207-01
							case 38: // SM STM 200
							case 39: // SM STM 207-03
								anyVersionIsValid = false;
								break;
							case 60: // SM STM (STM202)
								minVersionSpeechMikeType = "SpeechMike STM (60)";
								minFirmwareVersionMajor = 5;
								minFirmwareVersionMinor = 26;
								break;
							default:
								anyVersionIsValid = false;
								break;
						}

						// Types marked false in the switch (including all unknown types) are
						// reported as invalid even with an ideal firmware and configuration.
						bool invalidSpeechMikeType = anyVersionIsValid ? false : true;

						// Min-FW-Versionen für Softwareprobleme
						bool invalidMinFirmwareVersion = minFirmwareVersionMajor == mikeDeviceInfo.FirmwareVersionMajor && minFirmwareVersionMinor == mikeDeviceInfo.FirmwareVersionMinor ? false : true;

						// Prüft, ob relevante Feature-Einstellungen (in SM) gesetzt sind 
						bool notSetFeatureConfig = false;
						var currentSpeechMikeConfig = mikeControl.get_DeviceConfiguration(mikeDeviceInfo.InstanceID);

						// 1) Shift Click Erkennung
						if (currentSpeechMikeConfig.SwitchClicks == false) //Shift Click / Doppelklick/Einfachklick Auswertung: NOK
						{
							notSetFeatureConfig = true;
						}

						bool invalidConfiguration = invalidSpeechMikeType || invalidMinFirmwareVersion || notSetFeatureConfig;

						if (invalidConfiguration) //Mindest-FW-Version aktueller SpeechMike-Geräte nicht erfüllt: NOK)
						{
							logResult = eolText + $" {!invalidSpeechMikeType}; {!invalidMinFirmwareVersion}; {!notSetFeatureConfig} -> SpeechMike '{currentLfhNumberType}': Mindestfirmwareversionen {minFirmwareVersionMajor}.{minFirmwareVersionMinor} (min) erfordert -> '{minVersionSpeechMikeType}' bei Firmwareversion {mikeDeviceInfo.FirmwareVersionMajor}.{mikeDeviceInfo.FirmwareVersionMinor} (aktuell).";

							PELVOVANContainer.CurrentLog.Error(logResult);
						}
					}
				}
				catch (System.DllNotFoundException ex)
				{
					PELVOVANContainer.CurrentLog.Info($"In der Laufzeitumgebung nicht vorhanden: {ex}");
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					PELVOVANContainer.CurrentLog.Info($"Interaktion mit Device nicht erfolgreich: {ex}");
				}
			}
		}

		/// <summary>
		/// Gibt die DeviceInfos aller verbundenen SpeechMike-Geräte zurück
		/// </summary>
		/// <param name="mikeControl">SpeechMike-Objekt, welches Zugriff auf Devices hat</param>
		/// <returns>Liste der DeviceInfos am SpeechMike</returns>
		List<CSpmDeviceInfo> GetSpeechMikeDeviceInfos(SpeechMikeControl mikeControl)
		{
			List<CSpmDeviceInfo> mikeDeviceInfos = new List<CSpmDeviceInfo>();

			// The indexer at 0 is used here as the device count; device indices then run from 0 to
			// count - 1.
			int deviceCnt = mikeControl[0];
			for (int i = 0; i < deviceCnt; ++i)
			{
				mikeDeviceInfos.Add(mikeControl.get_DeviceInfo(i));
			}

			return mikeDeviceInfos;
		}

		/// <summary>
		/// Liefert die COM-Instance des SpeechMike-Treibers bzw. NULL bei im Fehlerfall
		/// </summary>
		/// <returns>COM-Instance des SpeechMike-Treibers bzw. NULL bei im Fehlerfall</returns>
		SpeechMikeControl GetSpeechMikeControl()
		{
			SpeechMikeControl speechMikeControl = null;
			try
			{
				var speechMikeControlType = System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("7F0297DC-895D-4F38-B961-A18DB897C63A"));
				speechMikeControl = (SpeechMikeControl)Activator.CreateInstance(speechMikeControlType);
				try
				{
					speechMikeControl.Initialize(false);
				}
				catch (System.Runtime.InteropServices.COMException ex)
				{
					// For this COM error a driver hint is logged in addition to the generic
					// message. The control is still returned even though Initialize failed, so
					// callers may then hit COM errors when using it.
					if (ex.ErrorCode == -2147221404)
					{
						PELVOVANContainer.CurrentLog.Error($"Der SpeechMike-Treiber konnte nicht initialisiert werden (GetSpeechMikeControl -> Aufruf Initialize()). Die Treiber können unter http://www.zentevik.de/dictation/downloads heruntergeladen werden ({ex}).");
					}

					PELVOVANContainer.CurrentLog.Error($"Communication error. Device not connected? ({ex})");
				}
			}
			catch (System.Runtime.InteropServices.COMException ex)
			{
				// Any activation failure yields null, and CheckForKnownFWIssues then skips the
				// whole check.
				speechMikeControl = null;
				if (ex.ErrorCode == -2147221164) /* REGDB_E_CLASSNOTREG*/
				{
					PELVOVANContainer.CurrentLog.Error("Der SpeechMike-Treiber konnte nicht initialisiert werden (GetSpeechMikeControl). Die Treiber können unter http://www.zentevik.de/dictation/downloads heruntergeladen werden.");
				}

				PELVOVANContainer.CurrentLog.Error($"Keine SpeechMike-Geräte an einem der USB-Ports erkannt: {ex}");
			}
			catch (Exception ex)
			{
				speechMikeControl = null;

				PELVOVANContainer.CurrentLog.Error($"Keine SpeechMike-Geräte an einem der USB-Ports erkannt: {ex}");
			}

			return speechMikeControl;
		}
	}
	#endregion
}
