using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using UWEligibility = PELVOVAN.Internal.Core.UWEligibility;
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
	using PELVOVAN.Internal.Common;

	/// <summary>
	/// Administrator for Unknown Words and Unknown Word Occurrences.
	/// </summary>
	internal class UnknownWordAdministration : Administration, IUnknownWordAdministration
	{
		/// <summary>
		/// Initializes a new instance of <see cref="UnknownWordAdministration"/>
		/// </summary>
		/// <param name="serverSite">Data site context to perform administration on</param>
		public UnknownWordAdministration(PELVOVANDataSite serverSite)
			: base(serverSite)
		{ }

		/// <summary>
		/// The set of characters used to separate pronunciations.
		/// </summary>
		private static readonly char[] PronunciationSeperator = new char[] { ';' };

		/// <summary>
		/// Performs commons validation before updating an unknown word
		/// </summary>
		/// <param name="word">Unknown word to be validated</param>
		/// <returns>Validated unknown word</returns>
		public static UnknownWord ValidateEditingUnknownWord(UnknownWord word)
		{
			// Grapheme, SpokenForms, PhoneticTranscriptions and DetectedGrapheme must be non-null,
			// or the length checks below throw.
			var grapheme = word.Grapheme;
			var spokenForms = word.SpokenForms;

			// check max length of spoken form
			var spokenFormProperty = word.GetType().GetProperty("SpokenForms");
			// Limits are read from StringLength attributes on the word's runtime type; when an
			// attribute is absent, that property has no upper bound.
			var spokenFormAttr =
				(StringLengthAttribute)
					spokenFormProperty
					.GetCustomAttributes(
					typeof(StringLengthAttribute), false)
					.FirstOrDefault();

			if (spokenFormAttr != null &&
				spokenForms.Length >
					spokenFormAttr.MaximumLength)
			{
				throw new PELVOVANSpokenFormTooLongException(
					"The Spoken Form for the Unknown Word is too long.  See the Quality Review Guide for help writing spoken forms.",
					spokenForms.Length,
					spokenFormAttr.MaximumLength);
			}

			// Graphemes under 3 characters are rejected, so "ab" fails while "abc" passes the
			// length check.
			if (grapheme.Length < 3)
			{
				throw new PELVOVANUnknownWordTooShortException(
					grapheme,
					3);
			}

			// check max length of grapheme
			var graphemeProperty = word.GetType().GetProperty("Grapheme");
			var graphemeAttr =
				(StringLengthAttribute)
					graphemeProperty
					.GetCustomAttributes(
					typeof(StringLengthAttribute), false)
					.FirstOrDefault();

			if (graphemeAttr != null &&
				grapheme.Length >
					graphemeAttr.MaximumLength)
			{
				throw new PELVOVANUnknownWordTooLongException(
					grapheme,
					graphemeAttr.MaximumLength);
			}

			var transcriptions = word.PhoneticTranscriptions;
			var transcriptionProperty = word.GetType().GetProperty("PhoneticTranscriptions");
			var transcriptionAttr =
				(StringLengthAttribute)
					transcriptionProperty
					.GetCustomAttributes(
					typeof(StringLengthAttribute), false)
					.FirstOrDefault();

			if (transcriptionAttr != null &&
				transcriptions.Length >
				transcriptionAttr.MaximumLength)
			{
				throw new PELVOVANTranscriptionTooLongException(
					"The phonetic transcriptions are too long.  See the Quality Review Guide for help writing phonetic transcriptions.",
					transcriptions.Length,
					transcriptionAttr.MaximumLength);
			}

			// Digits are allowed unconditionally only for an ignored word whose detected form
			// already had digits, such as "all20".
			var detectedContainsNumbers = word.DetectedGrapheme.Any(char.IsDigit);
			var allowDigitInGrapheme = word.Status == UnknownWordStatus.Ignore
										&& detectedContainsNumbers;

			// check for validity of grapheme-spelling and spoken form
			if (allowDigitInGrapheme)
			{
				// allow digit-ignore for mixed graphemes like "123abc" or "all20"
				ValidateEditingUnknownWordGraphemeWithSpokenForm(
					grapheme,
					spokenForms,
					true);
			}
			else
			{
				// Even with allowNumbers false, digits pass when spoken forms are given (see
				// allowDigit below).
				ValidateEditingUnknownWordGraphemeWithSpokenForm(
					grapheme,
					spokenForms,
					false);
			}

			return word;
		}

		/// <summary>
		/// Performs common validations on grapheme before marking an unknown word
		/// with ignore and unmarking it back
		/// </summary>
		/// <param name="grapheme">Grapheme to be validated</param>
		public static void ValidateEditingUnknownWordGrapheme(string grapheme)
		{
			// Empty spoken forms with allowNumbers true skip the spoken-form check and accept
			// digits.
			ValidateEditingUnknownWordGraphemeWithSpokenForm(grapheme, string.Empty, true);
		}

		/// <summary>
		/// Performs common validations on grapheme before marking an unknown word
		/// with ignore and unmarking it back
		/// </summary>
		/// <param name="grapheme">Grapheme to be validated</param>
		/// <param name="spokenForms">
		/// Spoken form to be validated.
		/// If Empty, ValidateSpokenForm call shall be skipped.
		/// </param>
		/// <param name="allowNumbers">
		/// If set, digits are allowed in the grapheme.
		/// </param>
		public static void ValidateEditingUnknownWordGraphemeWithSpokenForm(string grapheme, string spokenForms, bool allowNumbers)
		{
			// if currently spoken forms are empty and grapheme contains digits
			// only grapheme shall be searched in dictionary and
			// allowNumber must be passed as true otherwise quality review
			// exception shall be thrown.
			var allowDigit = !string.IsNullOrWhiteSpace(spokenForms) || allowNumbers;

			// Only letters, '-', '\'' and, when allowed, digits are accepted; for example
			// "o'neil-2" passes only if digits are allowed.
			foreach (var character in grapheme.ToCharArray())
			{
				bool isValidCharackter = char.IsLetter(character)
										|| character == '-'
										|| character == '\''
										|| (char.IsDigit(character) && allowDigit);

				if (!isValidCharackter)
				{
					// A digit that is not allowed gets its own exception type, which
					// UpdateUnknownWord lets through unless the word is ToBeAdded.
					if ((char.IsDigit(character) && !allowDigit))
					{
						throw new PELVOVANUnknownWordNoSpokenForm(
							grapheme,
							character);
					}

					throw new PELVOVANUnknownWordContainsIllegalCharacterException(
						grapheme,
						character);
				}
			}

			// Whitespace-only spoken forms are treated as empty and are not validated.
			if (!string.IsNullOrWhiteSpace(spokenForms))
			{
				ValidateEditingUnknownWordSpokenForm(spokenForms);
			}
		}

		/// <summary>
		/// Performs common validations on spoken-form before marking an unknown word
		/// with ignore and unmarking it back
		/// </summary>
		/// <param name="spokenForm">Spoken form to be validated</param>
		public static void ValidateEditingUnknownWordSpokenForm(string spokenForm)
		{
			PhoneticsHelper.ValidateSpokenForms(spokenForm);
		}

		#region IUnknownWordAdministration Members

		/// <summary>
		/// Load a list of all known unknown words.
		/// </summary>
		/// <param name="loadOccurrences"><c>true</c> if <see cref="UnknownWordOccurrence"/>s associated with
		/// the returned <see cref="UnknownWord"/>s (the <see cref="UnknownWord.Occurrences"/> property) should
		/// be filled in; <c>false</c> if <see cref="UnknownWord.Occurrences"/> should be left unset.</param>
		/// <returns>A collection of all unknown words</returns>
		public UnknownWordCollection GetUnknownWords(bool loadOccurrences)
		{
			using (ServerSite.CreateConnection("UnknownWordAdministration.GetUnknownWords"))
			{
				var words = new UnknownWordCollection(
					ServerSite.UnknownWordAdapter.GetObjects());

				if (loadOccurrences)
				{
					LoadOccurrences(words);
				}

				return words;
			}
		}

		/// <summary>
		/// Get a collection of all known unknown words.
		/// </summary>
		/// <param name="reportingGroup">Reporting group for which to find unknown words.</param>
		/// <param name="loadOccurrences"><c>true</c> if <see cref="UnknownWordOccurrence"/>s associated with
		/// the returned <see cref="UnknownWord"/>s (the <see cref="UnknownWord.Occurrences"/> property) should
		/// be filled in; <c>false</c> if <see cref="UnknownWord.Occurrences"/> should be left unset.</param>
		/// <returns>A collection of unknown words in the given reporting group.</returns>
		public UnknownWordCollection GetUnknownWords(ReportingGroup reportingGroup, bool loadOccurrences)
		{
			var logMessage =
				string.Format(
					"UnknownWordAdministration.GetUnknownWords({0})",
					reportingGroup.Name);

			using (ServerSite.CreateConnection(logMessage))
			{
				var words = new UnknownWordCollection(
					ServerSite.UnknownWordAdapter.GetUnknownWords(reportingGroup.Id));

				if (loadOccurrences)
				{
					LoadOccurrences(words);
				}

				return words;
			}
		}

		/// <summary>
		/// Get a collection of all known unknown words.
		/// </summary>
		/// <param name="reportingGroupID">Reporting Group Identifier for which to find unknown words.</param>
		/// <param name="loadOccurrences"><c>true</c> if <see cref="UnknownWordOccurrence"/>s associated with
		/// the returned <see cref="UnknownWord"/>s (the <see cref="UnknownWord.Occurrences"/> property) should
		/// be filled in; <c>false</c> if <see cref="UnknownWord.Occurrences"/> should be left unset.</param>
		/// <returns>A collection of unknown words in the given reporting group.</returns>
		public UnknownWordCollection GetUnknownWords(long reportingGroupID, bool loadOccurrences)
		{
			var logMessage =
				string.Format(
					"UnknownWordAdministration.GetUnknownWords({0})",
					reportingGroupID);

			using (ServerSite.CreateConnection(logMessage))
			{
				var words = new UnknownWordCollection(
					ServerSite.UnknownWordAdapter.GetUnknownWords(reportingGroupID));

				if (loadOccurrences)
				{
					LoadOccurrences(words);
				}

				return words;
			}
		}

		/// <summary>
		/// Get a collection of all known unknown words.
		/// </summary>
		/// <param name="reportingGroup">Reporting group for which to find unknown words.</param>
		/// <param name="status">Unknown word status determines the list of unknown words that needs to be viewed.</param>
		/// <param name="loadOccurrences"><c>true</c> if <see cref="UnknownWordOccurrence"/>s associated with
		/// the returned <see cref="UnknownWord"/>s (the <see cref="UnknownWord.Occurrences"/> property) should
		/// be filled in; <c>false</c> if <see cref="UnknownWord.Occurrences"/> should be left unset.</param>
		/// <returns>A collection of unknown words (with matching status) in the given reporting group.</returns>
		public UnknownWordCollection GetUnknownWords(ReportingGroup reportingGroup, UnknownWordStatus status, bool loadOccurrences)
		{
			var logMessage =
				string.Format(
					"UnknownWordAdministration.GetUnknownWords({0})",
					reportingGroup.Name);

			using (ServerSite.CreateConnection(logMessage))
			{
				// -1 is passed as the last argument to the adapter lookup; its meaning is not
				// shown here.
				var words =
					new UnknownWordCollection(
						ServerSite.UnknownWordAdapter.GetUnknownWords(
							status, reportingGroup.Id, -1));

				if (loadOccurrences)
				{
					LoadOccurrences(words);
				}
				return words;
			}
		}

		/// <summary>
		/// Get a collection of all known unknown words.
		/// </summary>
		/// <param name="reportingGroupID">Reporting Group Identifier for which to find unknown words.</param>
		/// <param name="status">Unknown word status determines the list of unknown words that needs to be viewed.</param>
		/// <param name="loadOccurrences"><c>true</c> if <see cref="UnknownWordOccurrence"/>s associated with
		/// the returned <see cref="UnknownWord"/>s (the <see cref="UnknownWord.Occurrences"/> property) should
		/// be filled in; <c>false</c> if <see cref="UnknownWord.Occurrences"/> should be left unset.</param>
		/// <returns>A collection of unknown words (with matching status) in the given reporting group.</returns>
		public UnknownWordCollection GetUnknownWords(long reportingGroupID, UnknownWordStatus status, bool loadOccurrences)
		{
			var logMessage =
				string.Format(
					"UnknownWordAdministration.GetUnknownWords({0})",
					reportingGroupID);

			using (ServerSite.CreateConnection(logMessage))
			{
				var words =
					new UnknownWordCollection(
						ServerSite.UnknownWordAdapter.GetUnknownWords(
							status, reportingGroupID, -1));

				if (loadOccurrences)
				{
					LoadOccurrences(words);
				}
				return words;
			}
		}

		/// <summary>
		/// Get a collection of all occurrences of an unknown word.
		/// </summary>
		/// <param name="unknownWord">Unknown word for which to find occurrences.</param>
		/// <returns>Collection of occurrences.</returns>
		public UnknownWordOccurrenceCollection GetUnknownWordOccurrences(UnknownWord unknownWord)
		{
			var logMessage =
				string.Format(
					"UnknownWordAdministration.GetUnknownWordOccurrences({0})",
					unknownWord.Grapheme);

			using (ServerSite.CreateConnection(logMessage))
			{
				return
					new UnknownWordOccurrenceCollection(
						ServerSite.UnknownWordOccurrenceAdapter.GetOccurrencesOfUnknownWord(unknownWord.Id));
			}
		}

		/// <summary>
		/// Adds unknown words to the DB and updates unknown word occurrences tables.
		/// </summary>
		/// <param name="userId">User Id.</param>
		/// <param name="reportingGroupId">Reporting Group Id.</param>
		/// <param name="speechDocumentId">Speech Document Id.</param>
		/// <param name="unknownWords"></param>
		public void AddUnknownWords(long userId,
									long reportingGroupId,
									Guid speechDocumentId,
									System.Collections.Generic.IEnumerable<PELVOVAN.Internal.Core.DataTransferObjects.UnknownWordOccurrence> unknownWords)
		{
			using (ServerSite.CreateConnection("UnknownWordAdministration.AddUnknownWords()"))
			{
				UnknownWordCollection unknownWordsInDB = ServerSite.UnknownWordAdapter.GetUnknownWords(reportingGroupId);

				// A word already in the group is looked up by grapheme, so repeated graphemes in
				// one batch share one record and increase its count.
				foreach (var unknownWord in unknownWords)
				{
					// add only eligible responses.
					if ((unknownWord.Eligibility & UWEligibility.Eligible) == UWEligibility.Eligible)
					{
						PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord uw = unknownWordsInDB[unknownWord.Grapheme];

						// New words are inserted right away so uw.Id is set before the occurrence
						// row references it.
						if (uw == null)
						{
							uw = new UnknownWord();
							uw.DetectedGrapheme = unknownWord.Grapheme;
							uw.Grapheme = unknownWord.Grapheme;
							uw.ReportingGroupId = reportingGroupId;
							uw.Status = UnknownWordStatus.Detected;
							uw.IsValid = true;
							ServerSite.UnknownWordAdapter.InsertObject(uw, false);
							// Added to the local collection so a later duplicate in the same batch
							// finds it instead of inserting twice.
							unknownWordsInDB.Add(uw);
						}

						uw.Count = uw.Count + 1;
						// set detection and status change time of unknown word to current time
						var modificationTime = System.DateTime.UtcNow;
						uw.LastTimeDetected = modificationTime;
						uw.LastStatusChange = modificationTime;

						UnknownWordOccurrence uwo = new UnknownWordOccurrence();
						uwo.UnknownWordId = uw.Id;
						uwo.SpeechDocumentId = speechDocumentId;
						uwo.TextSurrounding = unknownWord.TextSurrounding;
						uwo.TextPosition = unknownWord.TextPosition;
						uwo.UserId = userId;
						uwo.IsValid = true;
						ServerSite.UnknownWordOccurrenceAdapter.InsertObject(uwo, false);
					}
				}

				// Every word loaded for the group is written back, including those this batch did
				// not touch.
				foreach (PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord unknownWord in unknownWordsInDB)
				{
					ServerSite.UnknownWordAdapter.UpdateObject(unknownWord);
				}
			}
		}

		/// <summary>
		/// Update an existing unknown word.
		/// </summary>
		/// <param name="word">Unknown word to be updated.</param>
		public void UpdateUnknownWord(UnknownWord word)
		{
			// validate edited grapheme
			// graphemes containing digits can be accepted if user doesn't specify a spoken form.
			// mixed forms shall be accepted only if marked with ignore
			try
			{
				ValidateEditingUnknownWord(word);
			}
			catch (PELVOVANUnknownWordNoSpokenForm)
			{
				// A missing spoken form is tolerated unless the word is about to be added, where
				// it is required.
				if (word.Status == UnknownWordStatus.ToBeAdded)
				{
					throw;
				}
			}
			catch (PELVOVANPhoneticTranscriptionException)
			{
				//
				// invalid symbols shall be considered as unknown
				// send this word back so that QR user can change it again.
				//
				DeleteUnknownWordFromDB(word);

				throw;
			}

			ServerSite.UnknownWordAdapter.UpdateObject(word);

			string logMessage = string.Format("UnknownWordAdministration.UpdateUnknownWord({0})",
				word.ToStringDetailed());
			PELVOVANContainer.CurrentLog.Info(logMessage);
		}

		/// <summary>
		/// Mark an unknown word's status as to be added.
		/// </summary>
		/// <param name="word">Unknown word to be marked as to be added.</param>
		public void MarkToAdd(UnknownWord word)
		{
			// Words already added are final and cannot change status.
			if (word.Status == UnknownWordStatus.Added)
			{
				throw new InvalidOperationException(string.Format(
					"Invalid state of the unknown word has status '{0}'", word.Status));
			}

			// Validation runs before the connection is opened, so an invalid word changes nothing.
			ValidateEditingUnknownWord(word);

			using (ServerSite.CreateConnection("UnknownWordAdministration.MarkToAdd()"))
			{
				word.Status = UnknownWordStatus.ToBeAdded;
				ServerSite.UnknownWordAdapter.UpdateObject(word);
				ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(word.ReportingGroupId);
			}
		}

		/// <summary>
		/// Mark an unknown word's status as ignore.
		/// </summary>
		/// <param name="word">Unknown word to be marked as ignore.</param>
		public void MarkToIgnore(UnknownWord word)
		{
			if (word.Status == UnknownWordStatus.Added)
			{
				throw new InvalidOperationException(string.Format(
					"Invalid state of the unknown word has status '{0}'", word.Status));
			}

			using (ServerSite.CreateConnection("UnknownWordAdministration.MarkToIgnore()"))
			{
				word.Status = UnknownWordStatus.Ignore;
				ServerSite.UnknownWordAdapter.UpdateObject(word);

				// delete all occurrences of the unknown word to be ignored.
				ServerSite.UnknownWordOccurrenceAdapter.RemoveOccurrences(word.Id);
				
				ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(word.ReportingGroupId);
			}
		}

		/// <summary>
		/// Deletes an unknown word that is not yet added from the DB.
		/// </summary>
		/// <param name="word">Unknown word to be deleted.</param>
		public void DeleteUnknownWordFromDB(UnknownWord word)
		{
			if (word.Status == UnknownWordStatus.Added)
			{
				throw new InvalidOperationException(string.Format(
					"Invalid state of the unknown word has status '{0}'", word.Status));
			}

			using (ServerSite.CreateConnection("UnknownWordAdministration.DeleteUnknownWordFromDB()"))
			{
				// assuming that the phonetic pronunciation contains invalid symbols.
				// delete all the occurences of the unknown words along with.
				ServerSite.UnknownWordOccurrenceAdapter.RemoveOccurrences(word.Id);

				// update reportingGroup's unhandled unknown word count
				ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(word.ReportingGroupId);

				// delete the unknown word.
				bool success = ServerSite.UnknownWordAdapter.RemoveObject(word.Id);

				if (!success)
				{
					throw new Exception(
							String.Format(
							"Unable to remove the unknown word='{0}' from the DB",
							word.Grapheme));
				}
			}
		}

		/// <summary>
		/// Mark an unknown word's status as added.
		/// </summary>
		/// <param name="word">Unknown word to be marked as added.</param>
		internal void MarkToAlreadyAdded(PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord word)
		{
			using (ServerSite.CreateConnection("UnknownWordAdministration.MarkToAlreadyAdded()"))
			{
				word.Status = UnknownWordStatus.Added;
				ServerSite.UnknownWordAdapter.UpdateObject(word);
				ServerSite.ReportingGroupAdapter.UpdateUnhandledUnknownWordCount(word.ReportingGroupId);
			}
		}

		/// <summary>
		/// Loads all occurrences for all unknown words into the <see cref="PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord.Occurrences"/>
		/// property of each unknown word in a collection.
		/// </summary>
		/// <param name="unknownWords">The collection of unknown words to load occurrences into.</param>
		private void LoadOccurrences(System.Collections.Generic.IEnumerable<PELVOVAN.Internal.DataManagement.SharedClasses.UnknownWord> unknownWords)
		{
			using (ServerSite.CreateConnection("UnknownWordAdministration::LoadOccurrences"))
			{
				foreach (var uw in unknownWords)
				{
					// Each word triggers its own occurrence query inside the shared connection
					// scope.
					uw.Occurrences = GetUnknownWordOccurrences(uw);
				}
			}
		}

		#endregion IUnknownWordAdministration Members
	}
}
