/*
 * Gathers per-document statistics for one speech document (a SpeechDocumentCore) and turns them
 * into one row of report values. ExtractStatistics is the single entry point: it reads the
 * header's modification history and picks one of three report paths (transcription, dictation
 * only, or recognition). The recognition path then rebuilds recognized and corrected text from
 * word diffs, computes accuracies and classifies over-dictation corrections. Along the way it
 * appends rows and counts to caller-owned lists and dictionaries that collect data across many
 * documents. After extraction, GetValuesForStatisticsFile, GetValuesForStatisticsFileXML or
 * GetXmlSubDocument export the collected fields in one fixed column order.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Reporting.MicrophoneCalibration;
using UserGender = PELVOVAN.CentralRepository.UserGender;

namespace PELVOVAN.Reporting
{

	/// <summary>
	/// Holds the extracted values for a single document; call ExtractStatistics once before reading
	/// any values, otherwise the fields keep their initial values.
	/// </summary>
	internal class StatisticsItem
	{
		//Member variables
		private Guid mguDocumentID;
		/// <summary>
		/// Many fields below start at -1, which marks "not measured"; the export methods turn some
		/// of these into the text "Asteriks" and print the others as -1.
		/// </summary>
		private string msCustomString = string.Empty; 
		/// <summary>
		/// Audio length is treated as milliseconds: it is divided by 1000 for seconds and by 1000
		/// and 60 for minutes.
		/// </summary>
		private int miAudioLength = -1;
		/// <summary>
		/// Counts AuthorEdit and both speech recognition score sessions in
		/// evaluateModificationHistory; the transcription and dictation-only paths overwrite it.
		/// </summary>
		private int miRecognitionCount;
		/// <summary>
		/// Number of distinct author names seen in Dictation, AuthorEdit and recognition sessions.
		/// </summary>
		private int miAuthorCount = -1;
		private string msAuthor = string.Empty; 
		private string msMachine = string.Empty; 
		private string msDictationDate = string.Empty; 
		private string msEditType = string.Empty; 
		private UserGender mAuthorGender = UserGender.NotSet;
		private SRLanguage mLanguage;
		private int miRecognizedTextLength = -1;
		private int miTextLength = -1;
		private string msTopicName = string.Empty; 
		private string msTopicVersion = string.Empty; 
		private string msSRPackageName = string.Empty; 
		private string msGroup = string.Empty; 
		private int miEditDistance = -1;
		private double mdEditRate = -1;
		private int miEditedTextLength = -1;
		private int miEditorSessionCount;
		private string msEditor = string.Empty;
		/// <summary>
		/// Sum of session durations in seconds for dictation and recognition sessions; set to -1
		/// when the last author session rejected the document.
		/// </summary>
		private double mdDictationDuration;
		/// <summary>
		/// Sum of Correction session durations in seconds; the CSV export prints seconds and the
		/// XML export prints minutes.
		/// </summary>
		private double mdEditingDuration;
		private string msEditTimestamp = string.Empty;
		/// <summary>
		/// Hours from the start of the first author session to the end of the last user session.
		/// </summary>
		private double mdTurnaroundHours;
		private int miUnknownWordsFound = -1;
		/// <summary>
		/// Up to 15 eligible unknown words joined by " | ", with "..." appended when more exist.
		/// </summary>
		private string msEligibleUnknownWords = string.Empty;
		private string msIneligibleUnknownWords = string.Empty;
		private int miAdaptedUnknownWordCount = -1;
		private int miMaterialUsedForAdaptation = -1;
		private int miUnhandledUnknownWordCount = -1;
		private DateTime mdEditTimestamp = DateTime.MinValue;
		private DateTime mdDictationTimestamp = DateTime.MinValue;
		private int miAcousticAdaptationMinutes = -1;
		/// <summary>
		/// Holds "Yes" when the document has more than one subdocument, otherwise "No".
		/// </summary>
		private string msSubDocumentCount = string.Empty;
		private bool mbHasAnchorTags;
		/// <summary>
		/// Underscore-separated trace of every counted session, such as "SR(name/seconds/rate)",
		/// built in evaluateModificationHistory.
		/// </summary>
		private string msFlags = string.Empty; 
		/// <summary>
		/// Monday of the dictation week, with the time of day kept from the source timestamp.
		/// </summary>
		private DateTime mdDictationWeek;
		private DateTime mdEditWeek;
		/// <summary>
		/// Starts true and is cleared by validateAccuracy, or earlier when normalized corrected
		/// text turns out empty.
		/// </summary>
		private bool mbIsValidForStatistics = true;
		private double mdRecognizedCharsPerMinute = -1;
		private double mdTextCharsPerMinute = -1;
		private double mdEditSpeed = -1;
		private double mdEditTimePerAudio = -1;
		private string msSoundcardSetting = string.Empty;
		private string msDevice = string.Empty;
		private int miActiveSessionVolume = -1;
		private bool mbWasInDocumentEdited;
		private string msPELVOVANVersion = string.Empty;
		private string msDocumentPath = string.Empty;
		/// <summary>
		/// The document being measured; every extraction step reads from it.
		/// </summary>
		private SpeechDocumentCore mCore;
		/// <summary>
		/// Session references are looked up once in ExtractStatistics and shared by all the report
		/// helpers; any of them may be null.
		/// </summary>
		private SpeechDocumentEditInfo firstAuthorSessionReference;
		private SpeechDocumentEditInfo firstRecognitionSessionReference;
		private SpeechDocumentEditInfo lastEditorSessionReference;
		private SpeechDocumentEditInfo lastAuthorSessionReference;
		private SpeechDocumentEditInfo lastTrainingSessionReference;
		private SpeechDocumentEditInfo lastUserSessionReference;
		private SpeechDocumentEditInfo lastRGASessionReference;
		private SpeechDocumentEditInfo lastAnonymizationSessionReference;
		/// <summary>
		/// Shared counter of (deleted, inserted) text pairs across documents, filled by
		/// addCorrectionPair.
		/// </summary>
		private Dictionary<Tuple<string, string>, int> mdctCorrectionPair;
		/// <summary>
		/// Shared list of comma-joined correction pair rows across documents.
		/// </summary>
		private List<string> mlstGeneralReporting;
		/// <summary>
		/// Shared list of comma-joined unknown word rows across documents.
		/// </summary>
		private List<string> mlstGeneralAnon;
		/// <summary>
		/// Shared counter of (replaced, replacement) over-dictation pairs across documents, keyed
		/// by the untrimmed texts.
		/// </summary>
		private Dictionary<Tuple<string, string>, int> lstDictionaryPath;
		/// <summary>
		/// Shared list of comma-joined over-dictation rows, one per over-dictation item.
		/// </summary>
		private List<string> lstOverDictation;
		private float mdAudioQualityLevel = -1;
		private float mdAudioQualityMinLevel = -1;
		private float mdAudioQualityMaxLevel = -1;
		private float mdAudioQualityMeanP = -1;
		private float mdAudioQualityClipP = -1;
		private double mdSREditAccuracy = -1;
		private double mdSRAccuracy = -1;
		private double mdSRAccuracyNormalized = -1;
		private double mdCorrectedTextAccuracy = -1;
		/// <summary>
		/// Folder in which buildRecognizedAndCorrectedText writes one text file per eSROption,
		/// named after the option.
		/// </summary>
		private string DictationPath = string.Empty;
		private int miOverDictationCount = -1;
		/// <summary>
		/// First line written into a newly created option file.
		/// </summary>
		private string msStartDictationCounter = "StartDictation Counter";
		/// <summary>
		/// When true, correction pairs are extracted and edit rows are written to files under
		/// DictationPath; when false the rows go to a discarded memory stream.
		/// </summary>
		private bool mbdoKernal;
		private bool mbIsWTSMachineNameSet;
		/// <summary>
		/// Edit distance and length of the lowercased, whitespace-collapsed texts; they seed the
		/// running totals in calculateOverdictationAddedDeletedText.
		/// </summary>
		private int miNormalizedEditDistance = -1;
		private int miNormalizedTextLength = -1;
		private double mdOverDictationEditDocAccuracyI = -1;
		private double mdOverDictationEditDocAccuracyII = -1;
		private int miOverDictationCorrectionCount = -1;
		private int mFalseRecognitionCount;
		private int mInterferenceEventsCount;
		private bool miHasAnonymizedDocument;
		private int miAudioRecorderEventCount = -1;
		private long miAudioLengthAfterAnonymization = -1;
		private int miRecognizedTextLengthAfterAnonymization = -1;
		private int miCorrectedTextLengthAfterAnonymization = -1;

		/// <summary>
		/// Selects how buildRecognizedAndCorrectedText treats edit segments and which file name it
		/// writes to; ToString of the value becomes the file name.
		/// </summary>
		private enum eSROption
		{
			None,
			SRScoreI,
			SRScoreII,
			SRScoreIII,
			SRAccuracy
		}

		/// <summary>
		/// Stores the references it is given, so the collections stay shared with the caller and
		/// receive rows appended while this item extracts.
		/// </summary>
		internal StatisticsItem(SpeechDocumentCore core, string inputDocPath, Dictionary<Tuple<string, string>, int> dctCorrectionPair, List<string> lstAllCorrectionPairDoc, string dictationPath, bool boolKernal, Dictionary<Tuple<string, string>, int> hashSetDictionaryPath, List<string> reportDictationCorrelation, List<string> GeneralAnon)
		{
			mCore = core;
			msDocumentPath = inputDocPath;
			mdctCorrectionPair = dctCorrectionPair;
			mlstGeneralReporting = lstAllCorrectionPairDoc;
			lstDictionaryPath = hashSetDictionaryPath;
			lstOverDictation = reportDictationCorrelation;
			DictationPath = dictationPath;
			mbdoKernal = boolKernal;
			mlstGeneralAnon = GeneralAnon;
		}

		/// <summary>
		/// Fills all fields from the document; the order of steps matters because later steps read
		/// fields set by earlier ones.
		/// </summary>
		public void ExtractStatistics()
		{
			mguDocumentID = mCore.Header.DocumentID;

			if (!string.IsNullOrEmpty(mCore.Header.CustomString))
				msCustomString = mCore.Header.CustomString;

			// Looks up each session reference once; the helpers below read these fields instead of
			// querying the history again.
			firstAuthorSessionReference = mCore.Header.ModificationHistory.GetFirstAuthorSession();
			firstRecognitionSessionReference = mCore.Header.ModificationHistory.GetFirstRecognitionSession();
			lastEditorSessionReference = mCore.Header.ModificationHistory.GetLastEditorSession();
			lastAuthorSessionReference = mCore.Header.ModificationHistory.GetLastAuthorSession();
			lastTrainingSessionReference = mCore.Header.ModificationHistory.GetLastTrainingSession();
			lastUserSessionReference = mCore.Header.ModificationHistory.GetLastUserSession();
			lastRGASessionReference = mCore.Header.ModificationHistory.GetLastRGASession();
			lastAnonymizationSessionReference = mCore.Header.ModificationHistory.GetLastAnonymizationSession();
			// An anonymization session supplies the lengths measured after anonymization; without
			// one those fields stay -1.
			if (lastAnonymizationSessionReference != null)
			{
				miHasAnonymizedDocument = true;
				miAudioLengthAfterAnonymization = lastAnonymizationSessionReference.AudioLength;
				miRecognizedTextLengthAfterAnonymization = lastAnonymizationSessionReference.RecognizedTextLength;
				miCorrectedTextLengthAfterAnonymization = lastAnonymizationSessionReference.CorrectedTextLength;
			}
			msSubDocumentCount = mCore.SubDocuments.Count > 1 ? "Yes" : "No";
			mbHasAnchorTags = mCore.ContainsAnchors;

			// Runs before the report helpers, because dictationReport uses the editing duration
			// and the author count computed here.
			evaluateModificationHistory();

			// A training session takes priority and marks the document as a transcription, which
			// validateAccuracy always marks invalid.
			if (this.lastTrainingSessionReference != null)
			{
				dictationReportTranscoder();
			}
			else if (this.firstRecognitionSessionReference == null && lastAuthorSessionReference != null && lastAuthorSessionReference.EditReason == SpeechDocumentEditReason.Dictation)
			{
				// This path is reached only when there is no recognition session and the last
				// author session was plain Dictation.
				dictationReportDictationOnly();
			}
			else if (this.firstRecognitionSessionReference != null)
			{
				// Recognition path: base fields first, then optional correction pairs, then
				// accuracy from rebuilt texts, then over-dictation.
				dictationReport();
				if (mbdoKernal)
				{
					extractCorrectionPairs();
				}

				// The rebuilt texts leave out segments that calculateSegmentEditDistance considers
				// too large, so this accuracy differs from the editor-reported one.
				string recognizedText = string.Empty;
				string correctedText = string.Empty;
				// When the rebuild fails, the accuracy fields keep their earlier values and only
				// the over-dictation step follows.
				if (buildRecognizedAndCorrectedText(eSROption.SRScoreII, out recognizedText, out correctedText))
				{
					if (correctedText.Length > 0)
					{
						int editDistance = RcgErrorCalculation.Levenshtein(correctedText, recognizedText);
						// Edit rate is percent of corrected length; for example a distance of 10
						// over 200 characters gives 5, so accuracy is 95, and a distance above the
						// length gives a negative accuracy.
						double editRate = 100.0 * editDistance / correctedText.Length;
						mdSRAccuracy = editRate == -1 ? -1 : 100 - editRate;
						// Second pass compares lowercase text with every whitespace run collapsed
						// to one space, so case and spacing no longer count as errors.
						correctedText = correctedText.ToLower();
						correctedText = Regex.Replace(correctedText, @"\s+", " ");
						recognizedText = recognizedText.ToLower();
						recognizedText = Regex.Replace(recognizedText, @"\s+", " ");
						if (correctedText.Length == 0)
						{
							mdSRAccuracyNormalized = -1;
							mdCorrectedTextAccuracy = -1;
							mbIsValidForStatistics = false;
						}
						else
						{
							// These normalized values also become the starting totals for the
							// over-dictation accuracies.
							editDistance = RcgErrorCalculation.Levenshtein(correctedText, recognizedText);
							editRate = 100.0 * editDistance / correctedText.Length;
							mdSRAccuracyNormalized = editRate == -1 ? -1 : 100 - editRate;
							mdCorrectedTextAccuracy = mdSRAccuracyNormalized;
							miNormalizedEditDistance = editDistance;
							miNormalizedTextLength = correctedText.Length;
						}
					}
					else
					{
						mdSRAccuracy = -1;
						mdSRAccuracyNormalized = -1;
						mdCorrectedTextAccuracy = -1;
					}
				}
				// Must run after the normalized distance and length are set above, since it seeds
				// its totals with them; if they were never set it starts from -1.
				miOverDictationCount = calculateOverdictationAddedDeletedText();
			}

			// Adaptation and unknown word counts come from the first recognition session,
			// whichever report path ran.
			if (firstRecognitionSessionReference != null)
			{
				miMaterialUsedForAdaptation = firstRecognitionSessionReference.MaterialUsedForAdaptation;
				miAdaptedUnknownWordCount = firstRecognitionSessionReference.AdaptedUnknownWordCount;
				miUnhandledUnknownWordCount = firstRecognitionSessionReference.UnhandledUnknownWordCount;
			}

			if (lastRGASessionReference != null)
			{
				// Unknown words come from the most recent RGA session only.
				miUnknownWordsFound = lastRGASessionReference.UnknownWordsFoundInSD;
				if (lastRGASessionReference.UnknownWords != null)
				{
					List<string> eligibleWords = new List<string>();
					List<string> ineligibleWords = new List<string>();
					foreach (UnknownWordInfoForSpeechDocumentEditInfo unknownWord in lastRGASessionReference.UnknownWords)
					{
						// One row per unknown word: grapheme, document id, group, author,
						// dictation time and eligibility; these fields were filled by the report
						// path above.
						mlstGeneralAnon.Add(string.Join(",", new object[] {
							unknownWord.Grapheme,
							mguDocumentID,
							msGroup,
							msAuthor,
							mdDictationTimestamp.ToString("yyyy-MM-dd HH:mm:ss"),
							unknownWord.IsEligible.ToString()
						}));
						// Any eligibility value other than Eligible goes to the ineligible list.
						if (unknownWord.IsEligible.Equals(UWEligibility.Eligible))
						{
							eligibleWords.Add(unknownWord.Grapheme);
						}
						else
						{
							ineligibleWords.Add(unknownWord.Grapheme);
						}
					}
					// Caps the exported list at 15 words; for example 20 eligible words give the
					// first 15 joined by " | " followed by " | ...".
					if (eligibleWords.Count > 15)
					{
						msEligibleUnknownWords = string.Join(" | ", eligibleWords.Take(15).Append("..."));
					}
					else
					{
						msEligibleUnknownWords = string.Join(" | ", eligibleWords);
					}
					if (ineligibleWords.Count > 15)
					{
						msIneligibleUnknownWords = string.Join(" | ", ineligibleWords.Take(15).Append("..."));
					}
					else
					{
						msIneligibleUnknownWords = string.Join(" | ", ineligibleWords);
					}
				}
			}

			// Runs last so it can override the accuracy fields and the validity flag set above.
			validateAccuracy();
		}

		/// <summary>
		/// Builds one "Document" element with one child per value, named by the header entry at the
		/// same index, so StatisticsFileHeader must have at least as many entries as the value
		/// array.
		/// </summary>
		public XmlElement GetXmlSubDocument(XmlDocument xmlDocument)
		{
			XmlElement element = xmlDocument.CreateElement("Document");
			string[] values = GetValuesForStatisticsFileXML();
			for (int i = 0; i < values.Length; i++)
			{
				element.AppendTextElement(StatisticsDefinition.StatisticsFileHeader[i], values[i]);
			}
			return element;
		}

		/// <summary>
		/// Returns the row values in the column order used by the statistics file; numbers are
		/// formatted with the current culture.
		/// </summary>
		public string[] GetValuesForStatisticsFile()
		{
			// Timestamps at DateTime.MinValue become empty strings, and several -1 values become
			// "Asteriks" instead of a number.
			return new[] {
				this.mguDocumentID.ToString(),
				this.msCustomString,
				this.mdDictationTimestamp == DateTime.MinValue ? string.Empty : this.mdDictationTimestamp.ToString("yyyy-MM-dd HH:mm:ss"),
				this.msDictationDate,
				this.mdDictationWeek == DateTime.MinValue ? string.Empty : this.mdDictationWeek.ToString("yyyy-MM-dd"),
				this.msAuthor,
				this.mAuthorGender.ToString(),
				this.mbIsWTSMachineNameSet.ToString(),
				this.msMachine,
				this.msGroup,
				this.msEditType,
				this.msSubDocumentCount,
				this.mbHasAnchorTags.ToString(),
				this.msSoundcardSetting,
				this.miAcousticAdaptationMinutes != -1 ? this.miAcousticAdaptationMinutes.ToString() : "Asteriks",
				this.miMaterialUsedForAdaptation.ToString(),
				this.miAdaptedUnknownWordCount.ToString(),
				this.miUnhandledUnknownWordCount.ToString(),
				this.miUnknownWordsFound.ToString(),
				this.msEligibleUnknownWords,
				this.msIneligibleUnknownWords,
				this.msDevice,
				this.miActiveSessionVolume.ToString(),
				string.Format("{0:F}", this.mdTurnaroundHours),
				this.mdDictationDuration != -1 ? string.Format("{0:F}", this.mdDictationDuration) : "Asteriks",
				this.miRecognitionCount.ToString(),
				this.miAuthorCount.ToString(),
				this.miAudioLength != -1 ? string.Format("{0:F}", this.miAudioLength / 1000.0) : "Asteriks",
				this.mdEditTimestamp == DateTime.MinValue ? string.Empty : this.mdEditTimestamp.ToString("yyyy-MM-dd HH:mm:ss"),
				this.msEditTimestamp,
				this.mdEditWeek == DateTime.MinValue ? string.Empty : this.mdEditWeek.ToString("yyyy-MM-dd"),
				this.msEditor,
				this.mdEditingDuration != -1 ? string.Format("{0:F}", this.mdEditingDuration) : "Asteriks",
				this.miEditorSessionCount.ToString(),
				string.Format("{0:F}", this.mdEditSpeed),
				string.Format("{0:F}", this.mdEditTimePerAudio),
				this.mbIsValidForStatistics.ToString(),
				string.Format("{0:F}", this.mdSREditAccuracy),
				string.Format("{0:F}", this.mdSRAccuracy),
				string.Format("{0:F}", this.mdSRAccuracyNormalized),
				string.Format("{0:F}", this.mdCorrectedTextAccuracy),
				string.Format("{0:F}", this.mdOverDictationEditDocAccuracyI),
				string.Format("{0:F}", this.mdOverDictationEditDocAccuracyII),
				this.miOverDictationCount.ToString(),
				this.miOverDictationCorrectionCount.ToString(),
				this.mFalseRecognitionCount.ToString(),
				this.mInterferenceEventsCount.ToString(),
				this.miRecognizedTextLength.ToString(),
				this.miEditedTextLength.ToString(),
				this.miTextLength.ToString(),
				string.Format("{0:F}", this.mdRecognizedCharsPerMinute),
				string.Format("{0:F}", this.mdTextCharsPerMinute),
				this.mLanguage.ToString(),
				this.msTopicName,
				this.msTopicVersion,
				this.msSRPackageName,
				string.Format("{0:F}", this.mdAudioQualityLevel),
				string.Format("{0:F}", this.mdAudioQualityMinLevel),
				string.Format("{0:F}", this.mdAudioQualityMaxLevel),
				string.Format("{0:F}", this.mdAudioQualityMeanP),
				string.Format("{0:F}", this.mdAudioQualityClipP),
				this.miAudioRecorderEventCount.ToString(),
				this.mbWasInDocumentEdited.ToString(),
				this.msDocumentPath.StartsWith("C:") ? this.msDocumentPath : "'" + this.msDocumentPath,
				this.msPELVOVANVersion,
				this.miHasAnonymizedDocument.ToString(),
				this.miAudioLengthAfterAnonymization != -1 ? string.Format("{0:F}", this.miAudioLengthAfterAnonymization / 1000.0) : "Asteriks",
				this.miRecognizedTextLengthAfterAnonymization.ToString(),
				this.miCorrectedTextLengthAfterAnonymization.ToString(),
				this.msFlags
			};
		}

		/// <summary>
		/// Same columns and order as GetValuesForStatisticsFile, but most decimals use the
		/// invariant culture, editing duration is printed in minutes, and turnaround -1 prints as
		/// "Asteriks".
		/// </summary>
		public string[] GetValuesForStatisticsFileXML()
		{
			return new[] {
				this.mguDocumentID.ToString(),
				this.msCustomString,
				this.mdDictationTimestamp == DateTime.MinValue ? string.Empty : this.mdDictationTimestamp.ToString("yyyy-MM-dd HH:mm:ss"),
				this.msDictationDate,
				this.mdDictationWeek == DateTime.MinValue ? string.Empty : this.mdDictationWeek.ToString("yyyy-MM-dd"),
				this.msAuthor,
				this.mAuthorGender.ToString(),
				this.mbIsWTSMachineNameSet.ToString(),
				this.msMachine,
				this.msGroup,
				this.msEditType,
				this.msSubDocumentCount,
				this.mbHasAnchorTags.ToString(),
				this.msSoundcardSetting,
				this.miAcousticAdaptationMinutes != -1 ? string.Format(CultureInfo.InvariantCulture, "{0}", this.miAcousticAdaptationMinutes) : "Asteriks",
				this.miMaterialUsedForAdaptation.ToString(),
				this.miAdaptedUnknownWordCount.ToString(),
				this.miUnhandledUnknownWordCount.ToString(),
				this.miUnknownWordsFound.ToString(),
				this.msEligibleUnknownWords,
				this.msIneligibleUnknownWords,
				this.msDevice,
				this.miActiveSessionVolume.ToString(),
				this.mdTurnaroundHours != -1 ? string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdTurnaroundHours) : "Asteriks",
				this.mdDictationDuration != -1 ? string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdDictationDuration) : "Asteriks",
				this.miRecognitionCount.ToString(),
				this.miAuthorCount.ToString(),
				this.miAudioLength != -1 ? string.Format(CultureInfo.InvariantCulture, "{0:F}", this.miAudioLength / 1000.0) : "Asteriks",
				this.mdEditTimestamp == DateTime.MinValue ? string.Empty : this.mdEditTimestamp.ToString("yyyy-MM-dd HH:mm:ss"),
				this.msEditTimestamp,
				this.mdEditWeek == DateTime.MinValue ? string.Empty : this.mdEditWeek.ToString("yyyy-MM-dd"),
				this.msEditor,
				this.mdEditingDuration != -1 ? string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdEditingDuration / 60.0) : "Asteriks",
				this.miEditorSessionCount.ToString(),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdEditSpeed),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdEditTimePerAudio),
				this.mbIsValidForStatistics.ToString(),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdSREditAccuracy),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdSRAccuracy),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdSRAccuracyNormalized),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdCorrectedTextAccuracy),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdOverDictationEditDocAccuracyI),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdOverDictationEditDocAccuracyII),
				this.miOverDictationCount.ToString(),
				this.miOverDictationCorrectionCount.ToString(),
				this.mFalseRecognitionCount.ToString(),
				this.mInterferenceEventsCount.ToString(),
				this.miRecognizedTextLength.ToString(),
				this.miEditedTextLength.ToString(),
				this.miTextLength.ToString(),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdRecognizedCharsPerMinute),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdTextCharsPerMinute),
				this.mLanguage.ToString(),
				this.msTopicName,
				this.msTopicVersion,
				this.msSRPackageName,
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdAudioQualityLevel),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdAudioQualityMinLevel),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdAudioQualityMaxLevel),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdAudioQualityMeanP),
				string.Format(CultureInfo.InvariantCulture, "{0:F}", this.mdAudioQualityClipP),
				this.miAudioRecorderEventCount.ToString(),
				this.mbWasInDocumentEdited.ToString(),
				this.msDocumentPath.StartsWith("C:") ? this.msDocumentPath : "'" + this.msDocumentPath,
				this.msPELVOVANVersion,
				this.miHasAnonymizedDocument.ToString(),
				this.miAudioLengthAfterAnonymization != -1 ? string.Format("{0:F}", this.miAudioLengthAfterAnonymization / 1000.0) : "Asteriks",
				this.miRecognizedTextLengthAfterAnonymization.ToString(),
				this.miCorrectedTextLengthAfterAnonymization.ToString(),
				this.msFlags
			};
		}

		/// <summary>
		/// Returns the dictation timestamp, DateTime.MinValue when no report path set it.
		/// </summary>
		public DateTime GetDictationTimestamp()
		{
			return this.mdDictationTimestamp;
		}

		/// <summary>
		/// Fills the base fields for a recognized document; requires
		/// firstRecognitionSessionReference to be non-null and reads mdEditingDuration from
		/// evaluateModificationHistory.
		/// </summary>
		private void dictationReport()
		{
			// Dictation time, author, machine, audio and recognizer settings all come from the
			// first recognition session.
			mdDictationTimestamp = firstRecognitionSessionReference.StartDate;
			msDictationDate = firstRecognitionSessionReference.StartDate.ToString("yyyy-MM-dd");
			mdDictationWeek = getMonday(firstRecognitionSessionReference.StartDate);
			msAuthor = firstRecognitionSessionReference.AuthorName;
			mAuthorGender = firstRecognitionSessionReference.AuthorGender;
			msMachine = firstRecognitionSessionReference.MachineName;
			// A client name other than "Console" replaces the machine name, and the flag records
			// that the replacement happened.
			if (firstRecognitionSessionReference.WTSClientName != null && !firstRecognitionSessionReference.WTSClientName.Equals("Console"))
			{
				//Edit the document tab User>Client Names
				msMachine = firstRecognitionSessionReference.WTSClientName;
				mbIsWTSMachineNameSet = true;
			}
			msPELVOVANVersion = firstRecognitionSessionReference.PelvovanVersion;
			msDevice = this.firstRecognitionSessionReference.ActiveRecordingDeviceName;
			miActiveSessionVolume = firstRecognitionSessionReference.ActiveSessionVolume;
			miAudioLength = (int)firstRecognitionSessionReference.AudioLength;
			miRecognizedTextLength = firstRecognitionSessionReference.RecognizedTextLength;
			msSoundcardSetting = firstRecognitionSessionReference.AudioInputDeviceType.ToString();
			// Characters per audio minute; for example 1200 recognized characters over 120000 ms
			// of audio gives 2 minutes and 600 per minute, and zero audio gives -1.
			mdRecognizedCharsPerMinute = miAudioLength == 0 ? -1 : miRecognizedTextLength / (miAudioLength / 1000.0 / 60.0);
			// Adaptation material is converted from seconds to whole minutes, truncating; 150
			// seconds gives 2.
			miAcousticAdaptationMinutes = (int)(firstRecognitionSessionReference.AcousticAdaptationMaterialSeconds / 60.0);
			mLanguage = firstRecognitionSessionReference.Language;
			msTopicName = firstRecognitionSessionReference.TopicName;
			msTopicVersion = firstRecognitionSessionReference.TopicVersion;
			msSRPackageName = firstRecognitionSessionReference.SRPackageVersion;
			msGroup = firstRecognitionSessionReference.ReportingGroupName;
			mFalseRecognitionCount = firstRecognitionSessionReference.FalseRecognitionEventsCount;
			// Counts only CrossTalk entries in the interference list; other interference types are
			// not counted.
			if (firstRecognitionSessionReference.InterferenceEventsCount != null)
			{
				foreach (SpeechInterferenceType interferenceType in Enum.GetValues(typeof(SpeechInterferenceType)))
				{
					if (interferenceType == SpeechInterferenceType.CrossTalk)
					{
						mInterferenceEventsCount = firstRecognitionSessionReference.InterferenceEventsCount.Count(type => type == SpeechInterferenceType.CrossTalk);
					}
				}
			}
			if (firstRecognitionSessionReference.RegisteredAudioRecorderEvents != null)
			{
				// The audio recorder event count is only taken for the two speech recognition
				// score edit reasons, otherwise it stays -1.
				if (firstRecognitionSessionReference.EditReason == SpeechDocumentEditReason.SpeechRecognitionScoreI || firstRecognitionSessionReference.EditReason == SpeechDocumentEditReason.SpeechRecognitionScore)
				{
					// Each event whose description contains "merg" lowers the count by two; for
					// example 10 events with 2 such events gives 6.
					int mergedEventCount = firstRecognitionSessionReference.RegisteredAudioRecorderEvents.FindAll(events => events.Description.Contains("merg")).Count;
					miAudioRecorderEventCount = firstRecognitionSessionReference.RegisteredAudioRecorderEvents.Count - 2 * mergedEventCount;
				}
			}
			// Current text length is the sum of all subdocument text lengths, reset to 0 first so
			// the sum starts clean.
			miTextLength = 0;
			foreach (SubDocument subDocument in mCore.SubDocuments)
			{
				miTextLength += subDocument.Text.Length;
			}
			mdTextCharsPerMinute = miAudioLength == 0 ? -1 : miTextLength / (miAudioLength / 1000.0 / 60.0);

			if (lastAuthorSessionReference != null)
			{
				// A rejected document gets dictation duration -1 and the fixed edit type
				// "Unedited_recognition"; otherwise the edit type is the first recognition
				// session's edit reason.
				if (lastAuthorSessionReference.EditReason == SpeechDocumentEditReason.DocumentRejected)
				{
					mdDictationDuration = -1;
					msEditType = "Unedited_recognition";
				}
				else
				{
					msEditType = firstRecognitionSessionReference.EditReason.ToString();
				}
				// The module name is compared exactly, so any other spelling leaves the flag
				// false.
				if (lastAuthorSessionReference.ModuleName.Equals("InDocumentEditor"))
				{
					mbWasInDocumentEdited = true;
				}
			}

			if (lastUserSessionReference != null)
			{
				// Turnaround needs both ends; for example a first author start at 08:00 and a last
				// user end at 14:30 the same day gives 6.5 hours, and a missing first author
				// session gives -1.
				mdTurnaroundHours = firstAuthorSessionReference != null ? (lastUserSessionReference.EndDate - firstAuthorSessionReference.StartDate).TotalHours : -1;
			}

			// The last editor session wins over the last author session as the source of edit
			// distance, rate and corrected length.
			if (lastEditorSessionReference != null)
			{
				miEditDistance = lastEditorSessionReference.EditDistance;
				mdEditRate = lastEditorSessionReference.EditRate;
				mdSREditAccuracy = mdEditRate == -1 ? -1 : 100 - mdEditRate;
				miEditedTextLength = lastEditorSessionReference.CorrectedTextLength;
				msEditor = lastEditorSessionReference.AuthorName;
				mdEditTimestamp = lastEditorSessionReference.StartDate;
				msEditTimestamp = lastEditorSessionReference.StartDate.ToString("yyyy-MM-dd");
				mdEditWeek = getMonday(lastEditorSessionReference.StartDate);
				// Edit speed is corrected characters per second of editing, and edit time per
				// audio is editing seconds per audio minute; zero divisors give -1.
				mdEditSpeed = mdEditingDuration == 0 ? -1 : miEditedTextLength / mdEditingDuration;
				mdEditTimePerAudio = miAudioLength == 0 ? -1 : mdEditingDuration / (miAudioLength / 1000.0 / 60.0);
			}
			else if (lastAuthorSessionReference != null)
			{
				// Without an editor session, the author's own last session supplies the edit
				// figures, but editor name, edit time and week stay unset.
				miEditDistance = lastAuthorSessionReference.EditDistance;
				mdEditRate = lastAuthorSessionReference.EditRate;
				mdSREditAccuracy = mdEditRate == -1 ? -1 : 100 - mdEditRate;
				miEditedTextLength = lastAuthorSessionReference.CorrectedTextLength;
			}
			else
			{
				// With neither session, mdEditRate is still -1, so edit accuracy becomes -1.
				mdSREditAccuracy = mdEditRate == -1 ? -1 : 100 - mdEditRate;
			}

			PELVOVANContainer.CurrentLog.Debug($"Finished normal document part for document {msDocumentPath}");
			// Audio quality is scanned only when the session reports a positive audio length.
			if (miAudioLength > 0)
			{
				extractAudioQuality();
			}
		}

		/// <summary>
		/// Walks every recognition score session's over-dictation list, classifies each item, adds
		/// rows and pair counts to the shared collections, and updates the over-dictation
		/// accuracies. Returns the total number of items seen, or -1 when a recognition session has
		/// no list.
		/// </summary>
		private int calculateOverdictationAddedDeletedText()
		{
			int iTotalOverDictationWordCount = 0;
			// Accepted totals grow only with items the classifier accepts; total totals grow with
			// every item.
			int acceptedEditDistance = miNormalizedEditDistance;
			int acceptedTextLength = miNormalizedTextLength;
			int totalEditDistance = miNormalizedEditDistance;
			int totalTextLength = miNormalizedTextLength;
			// -1 stays as the rate until a running length becomes positive.
			double acceptedErrorRate = -1;
			double totalErrorRate = -1;
			int iOverDictationCorrectionCount = 0;

			// Any exception is logged as a warning and the count reached so far is returned.
			try
			{
				foreach (SpeechDocumentEditInfo segment in mCore.Header.ModificationHistory)
				{
					if (segment.EditReason == SpeechDocumentEditReason.SpeechRecognitionScoreI || segment.EditReason == SpeechDocumentEditReason.SpeechRecognitionScore)
					{
						// Returning here leaves any rows and counts already added for earlier
						// sessions in the shared collections.
						if (segment.OverDictationList == null)
						{
							return -1;
						}

						iTotalOverDictationWordCount += segment.OverDictationList.Count;

						foreach (OverDictation item in segment.OverDictationList)
						{
							var trimmedReplacedText = item.ReplacedText.Trim();
							var trimmedReplacementText = item.ReplacementText.Trim();
							// Distance and rate use trimmed texts; the rate is relative to the
							// replacement length and is -1 when the replacement is empty.
							var editDistance = RcgErrorCalculation.Levenshtein(trimmedReplacedText, trimmedReplacementText);
							var editRate = trimmedReplacementText.Length == 0 ? -1 : 100.0 * editDistance / trimmedReplacementText.Length;
							bool ClosenessValue = false;
							StatisticsDefinition.OverDictationClassification overDictationClassification = StatisticsDefinition.OverDictationClassification.ODNone;
							totalEditDistance += editDistance;
							// Length moves by replaced minus replacement length; for example seed
							// 10/200, replacing "twelve" with "12" adds distance 6 and length 4,
							// giving 16/204, about 7.84 percent.
							totalTextLength += trimmedReplacedText.Length - trimmedReplacementText.Length;
							totalErrorRate = totalTextLength <= 0 ? -1 : 100.0 * totalEditDistance / totalTextLength;

							// The result decides whether the item joins the accepted totals; the
							// classification is written into the row either way.
							ClosenessValue = ValidationResearchDoNotChangeForStatistic(trimmedReplacedText, trimmedReplacementText, editDistance, editRate, out overDictationClassification);
							if (ClosenessValue)
							{
								iOverDictationCorrectionCount++;
								acceptedEditDistance += editDistance;
								acceptedTextLength += trimmedReplacedText.Length - trimmedReplacementText.Length;
								acceptedErrorRate = acceptedTextLength <= 0 ? -1 : 100.0 * acceptedEditDistance / acceptedTextLength;
							}

							// Row fields: raw texts, author, session start, path, acceptance,
							// class, item rate and distance, trimmed lengths, then accepted and
							// total running figures.
							lstOverDictation.Add(string.Join(",", new object[] {
								item.ReplacedText,
								item.ReplacementText,
								segment.AuthorName,
								segment.StartDate.ToString("yyyy-MM-dd HH:mm:ss"),
								msDocumentPath,
								ClosenessValue,
								overDictationClassification,
								string.Format(CultureInfo.InvariantCulture, "{0:F}", editRate),
								editDistance,
								trimmedReplacedText.Length,
								trimmedReplacementText.Length,
								acceptedEditDistance,
								acceptedTextLength,
								string.Format(CultureInfo.InvariantCulture, "{0:F}", acceptedErrorRate),
								totalEditDistance,
								totalTextLength,
								string.Format(CultureInfo.InvariantCulture, "{0:F}", totalErrorRate)
							}));

							// Keys use the untrimmed texts, so pairs that differ only in
							// surrounding spaces are counted separately.
							if (lstDictionaryPath.TryGetValue(Tuple.Create(item.ReplacedText, item.ReplacementText), out int countValue))
							{
								var key = Tuple.Create(item.ReplacedText, item.ReplacementText);
								lstDictionaryPath[key] = countValue + 1;
							}
							else
							{
								lstDictionaryPath.Add(Tuple.Create(item.ReplacedText, item.ReplacementText), 1);
							}
						}

						// These assignments run once per recognition session, so with several
						// sessions the last one's results remain, built on totals carried from all
						// earlier ones.
						miOverDictationCorrectionCount = iOverDictationCorrectionCount;
						// With no usable accepted rate, the normalized corrected-text accuracy is
						// used; for example the 7.84 percent above gives 92.16.
						if (acceptedErrorRate == -1)
						{
							mdOverDictationEditDocAccuracyI = mdCorrectedTextAccuracy;
						}
						else
						{
							mdOverDictationEditDocAccuracyI = 100 - acceptedErrorRate;
						}
						if (totalErrorRate == -1)
						{
							mdOverDictationEditDocAccuracyII = mdCorrectedTextAccuracy;
						}
						else
						{
							mdOverDictationEditDocAccuracyII = 100 - totalErrorRate;
						}
					}
				}
			}
			catch (Exception error)
			{
				var warningMessage = $"overDictationCorrectionDictationCorrection failed for document {mguDocumentID}({msDocumentPath}) with error {error}";
				PELVOVANContainer.CurrentLog.Warn(warningMessage);
			}
			return iTotalOverDictationWordCount;
		}

		/// <summary>
		/// Classifies one over-dictation item, with o as the replaced text and o2 as the
		/// replacement; checks run in order and the first match decides. For example "twelve" to
		/// "12" fails the equality and emptiness checks, then matches the digit rule and is
		/// accepted.
		/// </summary>
		bool ValidationResearchDoNotChangeForStatistic(string o, string o2, int iEditDistance, double  dEditRate, out StatisticsDefinition.OverDictationClassification overDictationClassification)
		{
			var numberRegex = new Regex(@"[0-9]");
			// Identical texts are accepted before any other test.
			if (o.Equals(o2))
			{
				overDictationClassification = StatisticsDefinition.OverDictationClassification.ODLREqual;
				return true;
			}
			if (string.IsNullOrEmpty(o) || string.IsNullOrEmpty(o2))
			{
				overDictationClassification = StatisticsDefinition.OverDictationClassification.ODLorREmpty;
				return false;
			}
			// Accepted when only the replacement contains a digit, as in a spelled number replaced
			// by figures.
			if (!numberRegex .IsMatch(o) && numberRegex .IsMatch(o2))
			{
				overDictationClassification = StatisticsDefinition.OverDictationClassification.ODRContainsDigit;
				return true;
			}
			// Any distance under 15 is accepted as similar, whatever the lengths.
			if (iEditDistance < 15)
			{
				overDictationClassification = StatisticsDefinition.OverDictationClassification.ODLRSimilarContent;
				return true;
			}
			// From here on the distance is at least 15; a rate above 25 percent of the replacement
			// length rejects the item.
			if (dEditRate > 25)
			{
				overDictationClassification = StatisticsDefinition.OverDictationClassification.ODLRTooDifferentContent;
				return false;
			}
			// Short replaced texts of at most 31 characters are still accepted when the
			// replacement has at most 12 characters or the lengths differ by less than 3.
			if (o.Length <= 31)
			{
				if (o2.Length <= 12)
				{
					overDictationClassification = StatisticsDefinition.OverDictationClassification.ODShortR;
					return true;
				}
				if (Math.Abs(o.Length - o2.Length) < 3)
				{
					overDictationClassification = StatisticsDefinition.OverDictationClassification.ODLRSimilarLength;
					return true;
				}
			}
			overDictationClassification = StatisticsDefinition.OverDictationClassification.ODNone;
			return false;
		}

		/// <summary>
		/// Scans the document audio and copies level, minimum, maximum, mean and clipping figures
		/// into the fields; on a scan failure the fields stay -1 and an error is logged.
		/// </summary>
		private void extractAudioQuality()
		{
			// The audio wrapper is built before the try block, so an exception here is not caught
			// by this method.
			SpeechDocumentAudio speechDocumentAudio = new SpeechDocumentAudio(mCore.Audio);
			try
			{
				AudioQualityScan audioQualityScan = new AudioQualityScan(speechDocumentAudio);
				audioQualityScan.PerformScan();

				mdAudioQualityLevel = audioQualityScan.Level;
				mdAudioQualityMinLevel = audioQualityScan.MinLevel;
				mdAudioQualityMaxLevel = audioQualityScan.MaxLevel;
				mdAudioQualityMeanP = audioQualityScan.MeanP;
				mdAudioQualityClipP = audioQualityScan.ClipP;
			}
			catch (Exception error)
			{
				PELVOVANContainer.CurrentLog.Error($"Could not extract audio quality information from {msDocumentPath} because {error}");
			}
		}

		/// <summary>
		/// Fills fields for a transcribed document from the last training session; machine, device
		/// and recognition figures are not set on this path.
		/// </summary>
		private void dictationReportTranscoder()
		{
			msEditType = "Transcription";
			// For a rejected document the audio length comes from the last author session and the
			// recognition count is forced to 1, replacing the count from
			// evaluateModificationHistory.
			if (lastAuthorSessionReference != null && lastAuthorSessionReference.EditReason == SpeechDocumentEditReason.DocumentRejected)
			{
				miAudioLength = (int)lastAuthorSessionReference.AudioLength;
				miRecognitionCount = 1;
			}
			mdDictationTimestamp = lastTrainingSessionReference.StartDate;
			msDictationDate = lastTrainingSessionReference.StartDate.ToString("yyyy-MM-dd");
			mdDictationWeek = getMonday(lastTrainingSessionReference.StartDate);
			// The training session's corrected length is used as the edited text length.
			miEditedTextLength = lastTrainingSessionReference.CorrectedTextLength;
			msAuthor = lastTrainingSessionReference.AuthorName;
			mAuthorGender = lastTrainingSessionReference.AuthorGender;
			msSoundcardSetting = lastTrainingSessionReference.AudioInputDeviceType.ToString();
			msGroup = lastTrainingSessionReference.ReportingGroupName;
			mLanguage = lastTrainingSessionReference.Language;
			msTopicName = lastTrainingSessionReference.TopicName;
			msTopicVersion = lastTrainingSessionReference.TopicVersion;
			msSRPackageName = lastTrainingSessionReference.SRPackageVersion;
			msPELVOVANVersion = lastTrainingSessionReference.PelvovanVersion;
		}

		/// <summary>
		/// Fills fields for a document that was dictated but never recognized, all from the last
		/// author session; ExtractStatistics guarantees that session is not null here.
		/// </summary>
		private void dictationReportDictationOnly()
		{
			msEditType = "DictationOnly";
			miAudioLength = (int)lastAuthorSessionReference.AudioLength;
			// Replaces any count from evaluateModificationHistory, since no recognition happened
			// on this path.
			miRecognitionCount = 0;
			mdDictationTimestamp = lastAuthorSessionReference.StartDate;
			msDictationDate = lastAuthorSessionReference.StartDate.ToString("yyyy-MM-dd");
			mdDictationWeek = getMonday(lastAuthorSessionReference.StartDate);
			msAuthor = lastAuthorSessionReference.AuthorName;
			mAuthorGender = lastAuthorSessionReference.AuthorGender;
			msMachine = lastAuthorSessionReference.MachineName;
			if (lastAuthorSessionReference.WTSClientName != null && !lastAuthorSessionReference.WTSClientName.Equals("Console"))
			{
				msMachine = lastAuthorSessionReference.WTSClientName;
				mbIsWTSMachineNameSet = true;
			}
			msDevice = lastAuthorSessionReference.ActiveRecordingDeviceName;
			miActiveSessionVolume = lastAuthorSessionReference.ActiveSessionVolume;
			msSoundcardSetting = lastAuthorSessionReference.AudioInputDeviceType.ToString();
			msPELVOVANVersion = lastAuthorSessionReference.PelvovanVersion;
			// Audio quality is scanned only for positive audio length, as in dictationReport.
			if (miAudioLength > 0)
			{
				extractAudioQuality();
			}
		}

		/// <summary>
		/// Final check of the accuracy fields; it may reset the values computed earlier in
		/// ExtractStatistics.
		/// </summary>
		private void validateAccuracy()
		{
			// -1 means no editor or author session supplied an edit rate.
			if (mdEditRate == -1)
			{
				// Text that exists although nothing was recognized or edited counts as fully
				// accurate, with every accuracy set to 100.
				if (miRecognizedTextLength == 0 && miEditedTextLength == 0 && miTextLength > 0)
				{
					mbIsValidForStatistics = true;
					mdSREditAccuracy = 100;
					mdSRAccuracy = 100;
					mdSRAccuracyNormalized = 100;
					mdCorrectedTextAccuracy = 100;
				}
				else
				{
					mbIsValidForStatistics = false;
					mdSREditAccuracy = -1;
					mdSRAccuracy = -1;
					mdSRAccuracyNormalized = -1;
					mdCorrectedTextAccuracy = -1;
				}
			}
			// Edit accuracy outside 0 to 100 marks the item invalid but keeps the value.
			if (mdSREditAccuracy < 0 || mdSREditAccuracy > 100)
			{
				mbIsValidForStatistics = false;
			}
			// This also catches the -1 default, so a document without corrected-text accuracy is
			// never valid.
			if (mdCorrectedTextAccuracy <= 0)
			{
				mbIsValidForStatistics = false;
			}
			// Transcriptions are always excluded, whatever their accuracy.
			if (msEditType == "Transcription")
			{
				mbIsValidForStatistics = false;
			}
		}

		/// <summary>
		/// One pass over the history that sums dictation and editing durations, counts recognition
		/// and editor sessions, collects distinct authors and builds the flag trace. Session types
		/// not listed in the switch are ignored.
		/// </summary>
		private void evaluateModificationHistory()
		{
			Dictionary<string, int> sessionsPerAuthor = new Dictionary<string, int>();
			foreach (SpeechDocumentEditInfo editInfo in mCore.Header.ModificationHistory)
			{
				string sessionType = string.Empty;
				double sessionDuration = -1;
				// Duration in seconds, including fractions.
				sessionDuration = (editInfo.EndDate - editInfo.StartDate).TotalMilliseconds / 1000.0;
				switch (editInfo.EditReason)
				{
					case SpeechDocumentEditReason.Dictation:
						sessionType = "Dictation";
						// Dictation entries record author, duration and edit rate, and the
						// duration is added to the dictation total.
						msFlags += string.Format("_{0}({1}/{2}/{3})", sessionType, editInfo.AuthorName, sessionDuration, editInfo.EditRate);
						mdDictationDuration += sessionDuration;
						if (sessionsPerAuthor.ContainsKey(editInfo.AuthorName))
						{
							sessionsPerAuthor[editInfo.AuthorName] = sessionsPerAuthor[editInfo.AuthorName] + 1;
						}
						else
						{
							sessionsPerAuthor.Add(editInfo.AuthorName, 1);
						}
						break;
					// Author edits add to the recognition count but not to any duration; the label
					// depends on whether the last author session rejected the document.
					case SpeechDocumentEditReason.AuthorEdit:
						miRecognitionCount++;
						if (lastAuthorSessionReference != null && lastAuthorSessionReference.EditReason == SpeechDocumentEditReason.DocumentRejected)
						{
							sessionType = "AuthorEditRejected";
						}
						else
						{
							sessionType = "AuthorEdit";
						}
						msFlags += string.Format("_{0}({1}/{2})", sessionType, editInfo.AuthorName, editInfo.EditRate);
						if (sessionsPerAuthor.ContainsKey(editInfo.AuthorName))
						{
							sessionsPerAuthor[editInfo.AuthorName] = sessionsPerAuthor[editInfo.AuthorName] + 1;
						}
						else
						{
							sessionsPerAuthor.Add(editInfo.AuthorName, 1);
						}
						break;
					// Both recognition score reasons count as recognitions and dictation time, and
					// differ only in the "SR" and "SR2" labels.
					case SpeechDocumentEditReason.SpeechRecognitionScoreI:
						miRecognitionCount++;
						mdDictationDuration += sessionDuration;
						sessionType = "SR";
						msFlags += string.Format("_{0}({1}/{2}/{3})", sessionType, editInfo.AuthorName, sessionDuration, editInfo.EditRate);
						if (sessionsPerAuthor.ContainsKey(editInfo.AuthorName))
						{
							sessionsPerAuthor[editInfo.AuthorName] = sessionsPerAuthor[editInfo.AuthorName] + 1;
						}
						else
						{
							sessionsPerAuthor.Add(editInfo.AuthorName, 1);
						}
						break;
					case SpeechDocumentEditReason.SpeechRecognitionScore:
						miRecognitionCount++;
						mdDictationDuration += sessionDuration;
						sessionType = "SR2";
						msFlags += string.Format("_{0}({1}/{2}/{3})", sessionType, editInfo.AuthorName, sessionDuration, editInfo.EditRate);
						if (sessionsPerAuthor.ContainsKey(editInfo.AuthorName))
						{
							sessionsPerAuthor[editInfo.AuthorName] = sessionsPerAuthor[editInfo.AuthorName] + 1;
						}
						else
						{
							sessionsPerAuthor.Add(editInfo.AuthorName, 1);
						}
						break;
					// Correction sessions count as editor sessions and editing time, but their
					// authors are not added to the author count.
					case SpeechDocumentEditReason.Correction:
						miEditorSessionCount++;
						mdEditingDuration += sessionDuration;
						sessionType = "Correction";
						msFlags += string.Format("_{0}({1}/{2}/{3})", sessionType, editInfo.AuthorName, sessionDuration, editInfo.EditRate);
						break;
				}
			}
			// Every entry starts with "_", so only the leading one is removed, leaving entries
			// joined by single underscores.
			msFlags = msFlags.TrimStart('_');
			miAuthorCount = sessionsPerAuthor.Count;
		}

		/// <summary>
		/// Rebuilds recognized and corrected text for all subdocuments from word diffs and writes
		/// one row per edit group to the option file. Segments judged too large are replaced by
		/// their unchanged text in both outputs. Returns false, with empty outputs, when any step
		/// throws.
		/// </summary>
		private bool buildRecognizedAndCorrectedText(eSROption srOption, out string recognizedText, out string correctedText)
		{
			recognizedText = string.Empty;
			correctedText = string.Empty;
			try
			{
				string sRecognized = string.Empty;
				string sCorrected = string.Empty;
				// The option name picks the file, for example SRScoreII.txt in DictationPath.
				string filePath = Path.Combine(DictationPath, srOption.ToString() + ".txt");
				// Checked once; when the file does not exist the header line is written, even into
				// the memory stream.
				bool fileExists = File.Exists(filePath);
				Stream stream = null;
				try
				{
					// With mbdoKernal set, rows are appended to the option file; otherwise they go
					// into a memory stream that is never read.
					if (mbdoKernal)
					{
						if (fileExists)
						{
							stream = File.Open(filePath, FileMode.Append);
						}
						else
						{
							stream = File.Create(filePath);
						}
					}
					else
					{
						stream = new MemoryStream();
					}
					using (StreamWriter writer = new StreamWriter(stream, Encoding.UTF8))
					{
						// The writer now owns the stream, so clearing the local keeps the finally
						// block from disposing it a second time; if the writer's constructor
						// throws, the finally block disposes the stream.
						stream = null;
						if (!fileExists)
						{
							writer.WriteLine(msStartDictationCounter);
						}
						// Output pieces are prepended, so each subdocument's text lands in front
						// of the text collected for earlier ones.
						foreach (SubDocument subDocument in mCore.SubDocuments)
						{
							bool skipped = false;
							eSROption segmentOption = eSROption.None;
							// The edit list is a word diff between the recognizer's text, returned
							// as transcription, and the current text.
							List<EditListItem> editList = getDocumentEditsList(subDocument, out string transcription);
							// An item at position -1 forces the last real edit group to be
							// flushed, because its position never matches the current group.
							editList.Add(new EditListItem(-1, EditListItem.EditTypes.Insertion, string.Empty));
							if (editList.Count == 0)
							{
								return false;
							}

							// Items are consumed from the end of the text toward its start: text
							// is prepended and unchanged text is cut from the end.
							string recognized = transcription;
							int editPosition = -1;
							int remainingLength = recognized.Length;
							string deletedText = string.Empty;
							string insertedText = string.Empty;
							int segmentDistance = 0;
							int deletedWordCount = 0;
							int insertedWordCount = 0;
							foreach (EditListItem item in editList)
							{
								int location = item.Position;
								// Items at the same position belong to the current group.
								if (location == editPosition || editPosition == -1)
								{
									editPosition = location;
								}
								else if (location + item.EditedElement.ToString().Length == editPosition)
								{
									// An item that ends exactly where the current group starts
									// extends the group backwards.
									editPosition = location;
								}
								else
								{
									// Only these options measure segment size; for SRScoreI the
									// distance stays 0, so every edit is kept.
									if (srOption == eSROption.SRScoreII || srOption == eSROption.SRScoreIII || srOption == eSROption.SRAccuracy)
									{
										// A nonzero distance means the segment is large by
										// calculateSegmentEditDistance's rules and is left out of
										// the rebuilt texts.
										segmentDistance = calculateSegmentEditDistance(deletedText, insertedText, out deletedWordCount, out insertedWordCount);
										if (segmentDistance > 0)
										{
											segmentOption = eSROption.SRScoreII;
										}
										else
										{
											segmentOption = eSROption.None;
										}
									}

									// Row type: both sides present is an edit, only deleted text
									// is a delete, anything else is an insert.
									bool isEdit = !string.IsNullOrEmpty(deletedText) && !string.IsNullOrEmpty(insertedText);
									string pattern;
									if (isEdit)
									{
										pattern = "Do_Edit";
									}
									else if (!string.IsNullOrEmpty(deletedText))
									{
										pattern = "Do_Delete";
									}
									else
									{
										pattern = "Do_Insert";
									}
									// Text between the end of this group's deleted span and the
									// start of the group handled before it.
									string unchangedText = recognized.Substring(editPosition + deletedText.Length, remainingLength - editPosition - deletedText.Length);
									// Large segments contribute only their unchanged text to both
									// outputs, so they add no error.
									if (segmentDistance != 0)
									{
										sRecognized = unchangedText + sRecognized;
										sCorrected = unchangedText + sCorrected;
										skipped = true;
									}
									else if (!isEdit && srOption == eSROption.SRAccuracy)
									{
										// For SRAccuracy, pure inserts and deletes are dropped
										// from both outputs in the same way.
										sRecognized = unchangedText + sRecognized;
										sCorrected = unchangedText + sCorrected;
										segmentOption = eSROption.SRAccuracy;
										skipped = true;
									}
									else
									{
										// Kept segments put the deleted recognizer words into
										// recognized text and the inserted words into corrected
										// text.
										sRecognized = deletedText + unchangedText + sRecognized;
										sCorrected = insertedText + unchangedText + sCorrected;
										skipped = false;
									}
									// The next unchanged slice ends where this group starts.
									remainingLength = editPosition;

									// Normalization only affects the written row; the text outputs
									// above already used the raw texts.
									deletedText = normalizeText(deletedText);
									insertedText = normalizeText(insertedText);
									// Groups that differ only in spacing, line breaks or commas
									// are not written.
									if (deletedText != insertedText)
									{
										writer.WriteLine(string.Format("{0},{1},{2},{3},{4},{5},{6},{7},{8},{9},{10}",
											pattern,
											deletedText,
											insertedText,
											deletedWordCount,
											insertedWordCount,
											mCore.Header.ModificationHistory.GetLastAuthorSession()?.AuthorName,
											string.Empty,
											msDocumentPath,
											segmentDistance,
											skipped,
											segmentOption.ToString()));
									}
									// The group is reset and a new one starts at the current
									// item's position.
									deletedText = string.Empty;
									insertedText = string.Empty;
									editPosition = location;
								}
								// Each item's text is prepended because items arrive from back to
								// front.
								if (item.EditType == EditListItem.EditTypes.Deletion)
								{
									deletedText = item.EditedElement.ToString() + deletedText;
								}
								else if (item.EditType == EditListItem.EditTypes.Insertion)
								{
									insertedText = item.EditedElement.ToString() + insertedText;
								}
							}
							// The text before the first edit group is added to both outputs
							// unchanged.
							if (remainingLength != 0)
							{
								sRecognized = recognized.Substring(0, remainingLength) + sRecognized;
								sCorrected = recognized.Substring(0, remainingLength) + sCorrected;
							}
						}
					}
				}
				finally
				{
					// Disposes the stream only when the writer never took it over.
					if (stream != null)
					{
						stream.Dispose();
						stream = null;
					}
				}
				// Reached only without exceptions; the catch below leaves both outputs empty.
				recognizedText = sRecognized;
				correctedText = sCorrected;
				return true;
			}
			catch (Exception error)
			{
				PELVOVANContainer.CurrentLog.Error($"Processing document edits failed with error {error}");
				return false;
			}
		}

		/// <summary>
		/// Groups the word diff of each subdocument into edit pairs the same way as
		/// buildRecognizedAndCorrectedText and records each pair; it needs
		/// firstRecognitionSessionReference, which addCorrectionPair reads.
		/// </summary>
		private void extractCorrectionPairs()
		{
			foreach (SubDocument subDocument in mCore.SubDocuments)
			{
				List<EditListItem> editList = getDocumentEditsList(subDocument, out string recognizedText);
				// Subdocuments with no edits add nothing.
				if (editList.Count != 0)
				{
					int editPosition = -1;
					string deletedText = string.Empty;
					string insertedText = string.Empty;
					foreach (EditListItem item in editList)
					{
						int location = item.Position;
						// Same grouping rule: same position, or an item ending where the group
						// starts, joins the group.
						if (location == editPosition || editPosition == -1)
						{
							editPosition = location;
						}
						else if (location + item.EditedElement.ToString().Length == editPosition)
						{
							editPosition = location;
						}
						else
						{
							// The previous group is recorded before the current item starts a new
							// one.
							addCorrectionPair(deletedText, insertedText);
							deletedText = string.Empty;
							insertedText = string.Empty;
							editPosition = location;
						}
						if (item.EditType == EditListItem.EditTypes.Deletion)
						{
							deletedText = item.EditedElement.ToString() + deletedText;
						}
						else if (item.EditType == EditListItem.EditTypes.Insertion)
						{
							insertedText = item.EditedElement.ToString() + insertedText;
						}
					}
					// Records the final group, since no sentinel item is appended on this path.
					addCorrectionPair(deletedText, insertedText);
				}
			}
		}

		/// <summary>
		/// Classifies one deleted and inserted pair, adds a row to the shared report list and
		/// increments the pair's count.
		/// </summary>
		private void addCorrectionPair(string deletedText, string insertedText)
		{
			string pattern;
			// The pattern is chosen from the raw texts, before normalization.
			if (!string.IsNullOrEmpty(deletedText) && !string.IsNullOrEmpty(insertedText))
			{
				pattern = "Do_Edit";
			}
			else if (!string.IsNullOrEmpty(deletedText) && string.IsNullOrEmpty(insertedText))
			{
				pattern = "Do_Delete";
			}
			else
			{
				pattern = "Do_Insert";
			}
			deletedText = normalizeText(deletedText);
			insertedText = normalizeText(insertedText);
			// Pairs that become equal after normalization are skipped, so whitespace-only changes
			// are neither listed nor counted.
			if (deletedText != insertedText)
			{
				// Row: pattern, both texts, author, first recognition start, path and document id.
				mlstGeneralReporting.Add(string.Join(",", new object[] {
					pattern,
					deletedText,
					insertedText,
					msAuthor,
					firstRecognitionSessionReference.StartDate.ToString("yyyy-MM-dd HH:mm:ss"),
					msDocumentPath,
					mguDocumentID
				}));
				// Keys use the normalized texts, so pairs that differ only in spacing share one
				// count.
				if (mdctCorrectionPair.TryGetValue(Tuple.Create(deletedText, insertedText), out int countValue))
				{
					var key = Tuple.Create(deletedText, insertedText);
					mdctCorrectionPair[key] = countValue + 1;
				}
				else
				{
					mdctCorrectionPair.Add(Tuple.Create(deletedText, insertedText), 1);
				}
			}
		}

		/// <summary>
		/// Returns 0 for segments small enough to keep, and otherwise a positive size: the nonempty
		/// side's length when one side is empty, or the edit distance. Word counts are returned for
		/// the written rows.
		/// </summary>
		private int calculateSegmentEditDistance(string originalText, string correctedText, out int originalWordCount, out int correctedWordCount)
		{
			// Thresholds: a word count gap of 3 or more, or 11 or more words on either side, makes
			// a segment large.
			int minCountDifference = 3;
			int minCounterEditDistanceSR = 11;
			originalText = originalText.Trim();
			correctedText = correctedText.Trim();
			// Split with no arguments splits on whitespace; runs of spaces yield empty entries
			// that are counted as words.
			originalWordCount = originalText.Length == 0 ? 0 : originalText.Split().Length;
			correctedWordCount = correctedText.Length == 0 ? 0 : correctedText.Split().Length;
			// For example no deleted words and 3 inserted words return the inserted text's length.
			if (originalWordCount == 0 && correctedWordCount >= minCountDifference)
			{
				PELVOVANContainer.CurrentLog.Debug($"DC LogEntry DocumentEditRateCounter  dictWordCount = {originalWordCount} SRwordCount = {correctedWordCount} iMinCounterDifference = {minCountDifference} : {originalText} <> {correctedText}");
				return correctedText.Length;
			}
			if (correctedWordCount == 0 && originalWordCount >= minCountDifference)
			{
				PELVOVANContainer.CurrentLog.Debug($"DC LogEntry DocumentEditRateCounter  dictWordCount = {originalWordCount} SRwordCount = {correctedWordCount} iMinCounterDifference = {minCountDifference} : {originalText} <> {correctedText}");
				return originalText.Length;
			}
			// For example 2 words against 5 words is a gap of 3 and returns the edit distance.
			if (correctedWordCount - originalWordCount >= minCountDifference)
			{
				return RcgErrorCalculation.Levenshtein(originalText, correctedText);
			}
			if (originalWordCount - correctedWordCount >= minCountDifference)
			{
				return RcgErrorCalculation.Levenshtein(originalText, correctedText);
			}
			// Even with close word counts, 11 or more words on either side count as large.
			if (originalWordCount >= minCounterEditDistanceSR || correctedWordCount >= minCounterEditDistanceSR)
			{
				return RcgErrorCalculation.Levenshtein(originalText, correctedText);
			}
			// Everything else, such as 2 words replaced by 3, is kept.
			return 0;
		}

		/// <summary>
		/// Prepares text for a comma-joined row: trims, turns line breaks and tabs into spaces, and
		/// commas into semicolons; for example "a,\r\nb" becomes "a; b".
		/// </summary>
		private string normalizeText(string text)
		{
			text = text.Trim();
			// "\r\n" is replaced first so the pair becomes one space instead of two.
			text = text.Replace("\r\n", " ");
			text = text.Replace("\n", " ");
			text = text.Replace("\r", " ");
			text = text.Replace("\t", " ");
			text = text.Replace(",", ";");
			return text;
		}

		/// <summary>
		/// Returns the Monday on or before the date, with the time of day kept.
		/// </summary>
		DateTime getMonday(DateTime dDate)
		{
			// DayOfWeek counts Sunday as 0, so the offset is (6 + day) % 7: Monday gives 0,
			// Wednesday gives 2, and Sunday gives 6, moving back to the previous Monday.
			int iOffset = (7 - (1 - (int)(dDate.DayOfWeek))) % 7;
			return dDate.AddDays(-iOffset);
		}

		/// <summary>
		/// Builds a word diff for one subdocument; the out parameter returns the recognizer's words
		/// joined by single spaces.
		/// </summary>
		private List<EditListItem> getDocumentEditsList(SubDocument subDocument, out string htruths)
		{
			List<string> lstSRWordsInSegment = new List<string>();
			List<string> lstTranscriptionWordsInSegment = new List<string>();

			// Collects words range by range: the range's current text and the recognizer's text
			// for the same range.
			foreach (SpeechRange speechRange in subDocument.GetSpeechResultIterator())
			{
				Text words = new Text(speechRange.Text);
				words.ConvertNonbreakingSpaces();
				// Nonbreaking spaces are converted first so words split the same way on both
				// sides.
				lstSRWordsInSegment.AddRange(words.Words.Select(w => w.Grapheme));

				Text correctedWords = new Text(speechRange.RcgResult.RecognizedText);
				correctedWords.ConvertNonbreakingSpaces();
				lstTranscriptionWordsInSegment.AddRange(correctedWords.Words.Select(w => w.Grapheme));

			}
			// Both sides are rejoined with single spaces, so original spacing does not appear in
			// the diff.
			string htruth = string.Join(" ", lstSRWordsInSegment);
			htruths = string.Join(" ", lstTranscriptionWordsInSegment);
			// The diff runs from the recognizer's text to the current text; its items and
			// positions drive the grouping in the callers.
			var editList = Diff.TextDiffWordBased(htruths, htruth, false);
			return editList;
		}
	}
}
