#region Using directives

using System;
using System.ServiceModel;
using System.Threading;

using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;

using FEOMInt = PELVOVAN.Reporting.FrontendRemote.Interfaces;

#endregion

namespace PELVOVAN.Reporting
{
#region Class RemoteRecognizerEvents

	/// <summary>
	/// Callbackbehavior für den Remote-Server. Leiste im RecognitionCenter nur weiter
	/// </summary>
	[CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
	class RemoteRecognizerEvents : FEOMInt.IRemoteRecognizerEvents
	{
		#region Constructor

		public RemoteRecognizerEvents()
		{
		}

		#endregion


		#region Events...

		/// <summary>
		/// Ereignis, das auftritt, wenn die Spracherkennung einen Text am Text Control des
		/// Microsoft Office Diktatprogramms ausgegeben hat.
		/// </summary>
		public event EventHandler<RecognitionEventArgs> Recognition;


		/// <summary>
		/// Befehl
		/// </summary>
		public event EventHandler<Internal.Core.CommandEventArgs> Command;

		/// <summary>
		/// Ereignis, das auftritt, wenn die Transformationsengine vorhanden ist und die Spracherkennung ein Hypothesenergebnis ausgegeben hat.
		/// </summary>
		public event EventHandler<HypothesisEventArgs> Hypothesis;

		/// <summary>
		/// Ereignis, das auftritt, wenn sich der Engine-Status ändert, also aktiv etc.
		/// </summary>
		public event EventHandler<RecognizerStateChangeEventArgs> RecognizerStateChanged;

		/// <summary>
		/// Ereignis, das auftritt, wenn ein Audiostream
		/// gestartet wurde.
		/// </summary>
		public event EventHandler<StreamEventArgs> StreamStart;

		/// <summary>
		/// Ereignis, das auftritt, wenn ein Audiostream
		/// gestoppt wurde.
		/// </summary>
		public event EventHandler<StreamEndEventArgs> StreamEnd;

		/// <summary>
		/// Falsche Erkennung
		/// </summary>
		public event EventHandler<FalseRecognitionEventArgs> FalseRecognition;

		/// <summary>
		/// Interferenz
		/// </summary>
		public event EventHandler<InterferenceEventArgs> Interference;

		#endregion


		#region RemoteEventHandler

		/// <summary>
		/// Emulated and real recognitions share one path, so both are checked for a null result and
		/// both are marshalled to the reporting context the same way.
		/// </summary>
		public void RecognizedText(RecognitionEventArgs e)
		{
			this.HandleRecognitionEvent(e.Result, e.CommunicationTimeStamps);
		}

		public void RecognizedTextEmulated(RecognitionEventArgs e)
		{
			this.HandleRecognitionEvent(e.Result, e.CommunicationTimeStamps);
		}

		public void RaiseCommand(Internal.Core.CommandEventArgs e)
		{
			this.RaiseEvent(this.Command, e, "Command");
		}

		public void RaiseFalseRecognition(FalseRecognitionEventArgs e)
		{
			this.RaiseEvent(this.FalseRecognition, e, "FalseRecognition");
		}

		public void RaiseHypothesis(HypothesisEventArgs e)
		{
			this.RaiseEvent(this.Hypothesis, e, "Hypothesis");
		}

		public void RaiseInterference(InterferenceEventArgs e)
		{
			this.RaiseEvent(this.Interference, e, "Interference");
		}

		public void RaiseRecognizerStateChanged(RecognizerStateChangeEventArgs e)
		{
			this.RaiseEvent(this.RecognizerStateChanged, e, "RecognizerStateChanged");
		}

		public void RaiseStreamStart(StreamEventArgs e)
		{
			this.RaiseEvent(this.StreamStart, e, "StreamStart");
		}

		public void RaiseStreamEnd(StreamEndEventArgs e)
		{
			this.RaiseEvent(this.StreamEnd, e, "StreamEnd");
		}

		/// <summary>
		/// Übermittelt das TimeStamps-Objekt zurück an den Initiator und berechnet Laufzeit zwischen Initiator und Empfärnger
		/// </summary>
		/// <param name="timeStamps"></param>
		/// <param name="timeStampContext"></param>
		public void RoundtripAsynchronousCx(CommunicationTimeStamps timeStamps, string timeStampContext)
		{
			// Stamp N4 first, so the round trip includes the time spent in this callback before
			// logging.
			timeStamps.N4_ArrivalTimeInitiatorSide = DateTime.UtcNow;

			// The marker is appended each time this callback runs, so one stamps object passed
			// through twice carries it twice.
			timeStamps.Descriptor += " [LaufzeitRoot]";

			// Überprüft die Gesamtlaufzeit der Kommunikation zwischen Aufrufer und Empfänger, falls diese größer 
			// als die definierte Zeitspanne ist, so wird diese Tatsache als Warnung geschrieben
			// -> zu aufwändiger Aufruf bzw. lange Dauer, Ergebnisse im Log einsehbar.

			int n1_n4_diff;
			int n2_n3_diff;
			int maxCxTime = 100;
			// N1 to N4 is the whole round trip on the initiator's clock, and N2 to N3 is the time
			// spent on the receiver side. Each is measured on one machine, so clock skew between
			// the two sides does not enter. Example: N1 10:00:00.000 and N4 10:00:00.150 give 150
			// ms, which is over the 100 ms limit, so a warning is logged.
			n1_n4_diff = (int)timeStamps.N4_ArrivalTimeInitiatorSide.Subtract(timeStamps.N1_SendInitiatorSide).TotalMilliseconds;
			n2_n3_diff = (int)timeStamps.N3_SendBackReceiverSide.Subtract(timeStamps.N2_ArrivalReceiverSide).TotalMilliseconds;

			// Only the total round trip is compared with the limit; receiver time is logged but
			// never judged. A value of exactly 100 ms still counts as within the limit.
			if (n1_n4_diff <= maxCxTime)
			{
				string logEntry1 = "{0} ({1}, LocalName={2}, LocalIp={3}) {{LaufzeitRoot=({4}ms; {5}ms)}}";

				string logResult1;
				logResult1 = string.Format(logEntry1,
					timeStampContext,
					timeStamps,
					Environment.MachineName,
					new PELVOVAN.Internal.Common.FrontendRemoteServerData(Guid.Empty).LocalIpAddress,
					n1_n4_diff,
					n2_n3_diff);

				PELVOVAN.Internal.Common.PELVOVANContainer.CurrentLog.Info(logResult1);
			}
			else
			{
				string logEntry2 = "{0} ({1}, LocalName={2}, LocalIp={3}) {{LaufzeitRoot=({4}ms; {5}ms)}} {{Wert überschreitet definiertes Zeitlimit [{6}ms]!}}";

				string logResult2;
				logResult2 = string.Format(logEntry2,
					timeStampContext,
					timeStamps,
					Environment.MachineName,
					new PELVOVAN.Internal.Common.FrontendRemoteServerData(Guid.Empty).LocalIpAddress,
					n1_n4_diff,
					n2_n3_diff,
					maxCxTime);

				PELVOVAN.Internal.Common.PELVOVANContainer.CurrentLog.Warn(logResult2);
			}
		}
		#endregion


		#region RaiseEvent-Methoden

		/// <summary>
		/// Listener exceptions are logged and swallowed, so one failing subscriber cannot send a
		/// fault back through the WCF callback. The delegate is a copy taken by the caller, so
		/// unsubscribing during the call cannot null it here.
		/// </summary>
		private void RaiseEvent<T>(EventHandler<T> EventDelegate, T e, String EventName)
			where T : EventArgs
		{
			if (EventDelegate != null)
			{
				try
				{
					EventDelegate(this, e);
				}
				catch (Exception ex)
				{
					PELVOVAN.Internal.Common.PELVOVANContainer.CurrentLog.Error($"Failure in {EventName}", ex);
				}
			}

		}

		#endregion RaiseEvent-Methoden


		#region HandleRecognitionEvent

		private void HandleRecognitionEvent(PELVOVAN.Internal.Core.PELVOVANRecognitionResult recognitionResult, CommunicationTimeStamps timestamps)
		{
			if (recognitionResult == null)
			{
				PELVOVAN.Internal.Common.PELVOVANContainer.CurrentLog.Error("Recognition without recognition result raised.");
				return;
			}
			if (this.Recognition != null)
			{
				var e = new RecognitionEventArgs
				{
					Result = recognitionResult,
					CommunicationTimeStamps = timestamps
				};
				try
				{
					// With ConcurrencyMode.Multiple and no synchronization context, callbacks
					// arrive on WCF pool threads. Posting moves recognition onto the reporting
					// thread; when already on it, or when none is set, listeners are invoked
					// inline.
					if (PELVOVAN.Internal.Common.PELVOVANContainer.ReportingSynchronizationContext != null &&
						SynchronizationContext.Current != PELVOVAN.Internal.Common.PELVOVANContainer.ReportingSynchronizationContext)
					{
						var extendedPostCallback = new PELVOVAN.Internal.Common.ExtendedSendOrPostCallback
						{
							StackInfo = "HandleRecognitionEvent",
							TimeStamp = DateTime.UtcNow,
							Method = new SendOrPostCallback(delegate
							{
								// The event is read again when the posted callback runs, because
								// listeners may have unsubscribed meanwhile. Exceptions thrown
								// there happen after posting and are not caught by the handler
								// below.
								if (Recognition != null)
								{
									Recognition(this, e);
								}
							})
						};
						PELVOVAN.Internal.Common.PELVOVANContainer.ReportingSynchronizationContextPost(extendedPostCallback);
					}
					else
					{
						this.Recognition(this, e);
					}

				}
				catch (Exception exception)
				{
					PELVOVAN.Internal.Common.PELVOVANContainer.CurrentLog.Error("Error in Recognition event.", exception);
					// Unlike RaiseEvent, this rethrows, so a listener failure during inline
					// delivery reaches the remote caller.
					throw;
				}
			}

		}
		#endregion
	}
	#endregion
}
