/*
 * Keeps a document's edit sessions as a serializable list and answers questions about them: which
 * session of a given kind came first or last, whether the document holds only dictated or imported
 * audio, and whether it qualifies for deferred recognition, acoustic adaptation or reporting-group
 * adaptation. The first and last lookups go through GetFirst and GetLast, which filter by
 * EditReason and order the matches by StartDate. The adaptation checks instead walk the list in
 * its stored order and treat AudioLength as a running total of the document's audio. The separate
 * _events list is reached only through Events, and CopyFromEventsField loads a given list into
 * this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.Core
{
    [Serializable]
    internal sealed class SpeechDocumentHistory : List<SpeechDocumentEditInfo>
    {
        /// <summary>
        /// A second list, independent of the entries the class itself holds; every query method
        /// below reads only the class's own entries.
        /// </summary>
        private List<SpeechDocumentEditInfo> _events = new List<SpeechDocumentEditInfo>();

        public SpeechDocumentHistory()
        {
            _events = new List<SpeechDocumentEditInfo>();
        }

        /// <summary>
        /// Last entry in stored order, or null for an empty history; unlike GetLast it does not
        /// sort by StartDate, so it is the most recently added entry rather than the
        /// latest-starting one.
        /// </summary>
        public SpeechDocumentEditInfo Current
        {
            get
            {
                return this.LastOrDefault();
            }
        }

        internal List<SpeechDocumentEditInfo> Events
        {
            get
            {
                return _events;
            }
        }

        /// <summary>
        /// Recognition sessions are those with FrontEndRecognition, DeferredRecognition or
        /// FrontendRemote; returns null when none exist.
        /// </summary>
        public SpeechDocumentEditInfo GetLastRecognitionSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.DeferredRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.FrontendRemote);
        }

        public SpeechDocumentEditInfo GetFirstRecognitionSession()
        {
            return this.GetFirst(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                      c.EditReason == SpeechDocumentEditReason.DeferredRecognition ||
                                      c.EditReason == SpeechDocumentEditReason.FrontendRemote);
        }

        /// <summary>
        /// Falls back to the first author session when there is no recognition session; since the
        /// author set also holds FrontEndRecognition and FrontendRemote, the fallback can only find
        /// a DigitalDictation or ImportSound entry.
        /// </summary>
        public SpeechDocumentEditInfo GetFirstRecognitionOrDigitalDictationSession()
        {
            if (GetFirstRecognitionSession() == null)
            {
                return GetFirstAuthorSession();
            }

            return GetFirstRecognitionSession();
        }

        public SpeechDocumentEditInfo GetFirstRecognitionOrTrainingSession()
        {
            return this.GetFirst(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                      c.EditReason == SpeechDocumentEditReason.FrontendRemote ||
                                      c.EditReason == SpeechDocumentEditReason.DeferredRecognition ||
                                      c.EditReason == SpeechDocumentEditReason.Training);
        }

        public SpeechDocumentEditInfo GetLastRecognitionOrTrainingSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.FrontendRemote ||
                                     c.EditReason == SpeechDocumentEditReason.DeferredRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.Training);
        }

        public SpeechDocumentEditInfo GetLastEditorSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.Correction);
        }

        /// <summary>
        /// Author sessions are live or remote front-end recognition, digital dictation and imported
        /// sound; DeferredRecognition is not counted here.
        /// </summary>
        public SpeechDocumentEditInfo GetLastAuthorSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.DigitalDictation ||
                                     c.EditReason == SpeechDocumentEditReason.ImportSound ||
                                     c.EditReason == SpeechDocumentEditReason.FrontendRemote);
        }

        public SpeechDocumentEditInfo GetFirstAuthorSession()
        {
            return this.GetFirst(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                      c.EditReason == SpeechDocumentEditReason.DigitalDictation ||
                                      c.EditReason == SpeechDocumentEditReason.ImportSound ||
                                      c.EditReason == SpeechDocumentEditReason.FrontendRemote);
        }

        public SpeechDocumentEditInfo GetLastTrainingSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.Training);
        }

        public SpeechDocumentEditInfo GetLastRGASession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.RGA);
        }

        public SpeechDocumentEditInfo GetLastAnonymizationSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.Anonymization);
        }

        /// <summary>
        /// Matches the same four reasons as GetLastRecognitionOrTrainingSession.
        /// </summary>
        public SpeechDocumentEditInfo GetLastAuthorOrTrainingSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.FrontendRemote ||
                                     c.EditReason == SpeechDocumentEditReason.DeferredRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.Training);
        }

        /// <summary>
        /// User sessions cover live and remote front-end recognition plus manual Correction.
        /// </summary>
        public SpeechDocumentEditInfo GetLastUserSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                                     c.EditReason == SpeechDocumentEditReason.FrontendRemote ||
                                     c.EditReason == SpeechDocumentEditReason.Correction);
        }

        public SpeechDocumentEditInfo GetLastDigitalDictationSession()
        {
            return this.GetLast(c => c.EditReason == SpeechDocumentEditReason.ImportSound ||
                                     c.EditReason == SpeechDocumentEditReason.DigitalDictation);
        }

        /// <summary>
        /// True when every entry is DigitalDictation or every entry is ImportSound, and also for an
        /// empty history; a history mixing the two, e.g. one DigitalDictation and one ImportSound
        /// entry, yields false because each check finds an entry of the other kind.
        /// </summary>
        public bool IsDigitalDictation()
        {
            if (!Exists(c => c.EditReason != SpeechDocumentEditReason.DigitalDictation))
            {
                return true;
            }

            if (!Exists(c => c.EditReason != SpeechDocumentEditReason.ImportSound))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Needs at least one dictated or imported-sound session and none of Correction,
        /// DeferredRecognition, FrontEndRecognition or Training; FrontendRemote, RGA and
        /// Anonymization entries do not block it.
        /// </summary>
        public bool IsAppropriateForDeferredRecognition()
        {
            if (!Exists(c => c.EditReason == SpeechDocumentEditReason.ImportSound ||
                             c.EditReason == SpeechDocumentEditReason.DigitalDictation))
            {
                return false;
            }

            if (Exists(c => c.EditReason == SpeechDocumentEditReason.Correction ||
                            c.EditReason == SpeechDocumentEditReason.DeferredRecognition ||
                            c.EditReason == SpeechDocumentEditReason.FrontEndRecognition ||
                            c.EditReason == SpeechDocumentEditReason.Training))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accepts every history regardless of its entries.
        /// </summary>
        public bool IsAppropriateForCorrection()
        {
            return true;
        }

        /// <summary>
        /// Looks at the latest author session: if its EditControlInfo reports ContainsRevisions as
        /// true, only a user whose name equals that session's AuthorName (ordinal, case-sensitive)
        /// may open the document; a missing EditControlInfo or an unset flag lets any user open it.
        /// </summary>
        public bool IsUserEntitledToOpen(string user)
        {
            SpeechDocumentEditInfo firstAuthorSession = GetLastAuthorSession();
            bool hasRevisions = (firstAuthorSession.EditControlInfo != null) ? (firstAuthorSession.EditControlInfo.ContainsRevisions.HasValue ? firstAuthorSession.EditControlInfo.ContainsRevisions.Value : false) : false;
            return !hasRevisions || user == firstAuthorSession.AuthorName;
        }

        /// <summary>
        /// Walks the entries in stored order and sums, per author, the audio that each recognition,
        /// training or imported-sound session added to the running total in AudioLength.
        /// </summary>
        public AcousticAdaptationEligibility GetEligiblityForAcousticAdaptation(Guid docId)
        {
            var result = new AcousticAdaptationEligibility();
            var e = GetEnumerator();
            // Last known total. Entries with AudioLength -1 leave it unchanged, and every other
            // entry updates it at the bottom of the loop even if it does not qualify, so audio
            // added by a non-qualifying session is not credited to the next qualifying one.
            long lastAudioLength = 0;
            while (e.MoveNext())
            {
                SpeechDocumentEditInfo current = e.Current;
                if (current.IsRecognitionOrTrainingSession() || current.EditReason == SpeechDocumentEditReason.ImportSound)
                {
                    // Example: totals of 4000, then 4000 from a correction, then 7000 from a
                    // second author give the first author 4000 and the second author 3000; an
                    // AudioLength of -1 counts as no added audio.
                    long addedAudio = current.AudioLength == -1 ? 0 : current.AudioLength - lastAudioLength;
                    // The first qualifying entry with a non-empty name fixes the first author;
                    // while the name is still empty, the next qualifying entry takes the slot and
                    // resets SoundAmountFirstAuthor.
                    if (string.IsNullOrEmpty(result.FirstAuthorName))
                    {
                        result.FirstAuthorName = current.AuthorName;
                        result.SoundAmountFirstAuthor = addedAudio;
                        result.ContributingAuthors.Add(current.AuthorName);
                    }
                    else
                    {
                        if (current.AuthorName.Equals(result.FirstAuthorName))
                        {
                            result.SoundAmountFirstAuthor += addedAudio;
                        }
                        else
                        {
                            // Any other author marks the document multi-author, but Eligible is
                            // cleared only by one who actually added audio; that author is added
                            // to ContributingAuthors on each such session.
                            result.IsMultiAuthor = true;
                            var soundSubSeqAuthor = addedAudio;
                            result.SoundAmountSubSeqAuthors += soundSubSeqAuthor;
                            if (soundSubSeqAuthor != 0)
                            {
                                result.Eligible = false;
                            }

                            result.ContributingAuthors.Add(current.AuthorName);
                        }
                    }

                    if (current.OverDictationList != null && current.OverDictationList.Count > 0)
                    {
                        result.ContainsOverDictation = true;
                    }
                }

                if (current.AudioLength != -1)
                {
                    lastAudioLength = current.AudioLength;
                }
            }

            PELVOVANContainer.CurrentLog.Info(string.Format("GetEligiblityForAcousticAdaptation {0} Authors {1} First Author Ms {2} Other Ms {3} Elligible {4}", docId, result.ContributingAuthors.Count, result.SoundAmountFirstAuthor, result.SoundAmountSubSeqAuthors, result.Eligible ? "YES" : "NO"));

            return result;
        }

        /// <summary>
        /// Walks recognition and training sessions in stored order, keeping the latest one by the
        /// first author seen. A session by another author with a larger AudioLength than the one
        /// held ends the walk with null, while a smaller or equal one is ignored. Example: A at
        /// 3000, B at 2000, A at 5000 returns the A entry at 5000; A at 3000 then B at 4000 returns
        /// null.
        /// </summary>
        public SpeechDocumentEditInfo GetEditInfoForAcousticAdaptation()
        {
            SpeechDocumentEditInfo retVal = null;
            var e = GetEnumerator();
            while (e.MoveNext())
            {
                SpeechDocumentEditInfo current = e.Current;
                if (current.IsRecognitionOrTrainingSession())
                {
                    if (retVal == null)
                    {
                        retVal = current;
                    }
                    else
                    {
                        if (current.AuthorName == retVal.AuthorName)
                        {
                            retVal = current;
                        }
                        else
                        {
                            if (current.AudioLength > retVal.AudioLength)
                            {
                                retVal = null;
                                break;
                            }
                        }
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Starts from the first recognition or training session and moves on to each later one in
        /// the same reporting group, so with a single group the result is the last such session. If
        /// the sessions span more than one ReportingGroupId the result is null; author ids are
        /// gathered only for the log line.
        /// </summary>
        public SpeechDocumentEditInfo GetEditInfoForReportingGroupAdaptation(Guid docId)
        {
            var authors = new SortedSet<string>();
            var reportingGroups = new SortedSet<Guid>();
            SpeechDocumentEditInfo retVal = null;
            var e = GetEnumerator();
            while (e.MoveNext())
            {
                SpeechDocumentEditInfo current = e.Current;
                if (retVal == null)
                {
                    if (current.IsRecognitionOrTrainingSession())
                    {
                        retVal = current;
                        authors.Add(current.AuthorId.ToString());
                        reportingGroups.Add(current.ReportingGroupId);
                    }
                }
                else
                {
                    if (current.IsRecognitionOrTrainingSession())
                    {
                        authors.Add(current.AuthorId.ToString());
                        reportingGroups.Add(current.ReportingGroupId);
                        if (current.ReportingGroupId == retVal.ReportingGroupId)
                        {
                            retVal = current;
                        }
                    }
                }
            }

            if (reportingGroups.Count > 1)
            {
                retVal = null;
            }

            PELVOVANContainer.CurrentLog.Info(string.Format("GetEligiblityForReportingGroupAdaptation {0} Authors {1} Groups {2} Eligible {3}", docId, authors.Count, reportingGroups.Count, retVal == null ? "NO" : "YES"));
            return retVal;
        }

        internal void CopyFromEventsField(List<SpeechDocumentEditInfo> events)
        {
            // Clears first so the list ends up holding exactly the given entries in their order,
            // instead of appending them to existing ones.
            Clear();
            foreach (SpeechDocumentEditInfo item in events)
            {
                Add(item);
            }
        }

        /// <summary>
        /// FindAll returns a new list, so sorting it by StartDate leaves the history's own order
        /// untouched; returns null when nothing matches.
        /// </summary>
        protected SpeechDocumentEditInfo GetLast(Predicate<SpeechDocumentEditInfo> pred)
        {
            List<SpeechDocumentEditInfo> all = this.FindAll(pred);
            if (all.Count == 0)
            {
                return null;
            }

            all.Sort((c1, c2) => { return c1.StartDate.CompareTo(c2.StartDate); });
            return all.Last();
        }

        /// <summary>
        /// Same filtering as GetLast, but returns the entry with the earliest StartDate.
        /// </summary>
        protected SpeechDocumentEditInfo GetFirst(Predicate<SpeechDocumentEditInfo> pred)
        {
            List<SpeechDocumentEditInfo> all = this.FindAll(pred);
            if (all.Count == 0)
            {
                return null;
            }

            all.Sort((c1, c2) => { return c1.StartDate.CompareTo(c2.StartDate); });
            return all.First();
        }
    }
}
