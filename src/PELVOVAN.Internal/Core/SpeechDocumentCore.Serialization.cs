namespace PELVOVAN.Internal.Core
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Serialization;
    using System.Runtime.Serialization.Formatters.Binary;
    using PELVOVAN.Internal.Core.Exceptions;

    /// <summary>
    /// The header and edit history of a speech document, its editing sessions, its carets and its
    /// stored form. The stored form is what the parts write themselves, one after another through
    /// one formatter: the document version, the header, the number of sub-documents, each
    /// sub-document (<see cref="SubDocument.Serialize"/>), then a flag and the audio
    /// (<see cref="SpeechDocumentAudio.Serialize"/>).
    /// </summary>
    internal sealed partial class SpeechDocumentCore
    {
        /// <summary>
        /// Version written into new documents; a document of another major version is refused.
        /// </summary>
        public const string CurrentDocumentVersion = "1.0";

        /// <summary>
        /// Name of the sub-document that a digital dictation opens.
        /// </summary>
        public const string NewDigitalDictationID = "DigitalDictation";

        private SpeechDocumentHeader header = new SpeechDocumentHeader(CurrentDocumentVersion);

        private readonly TextCaret textCaret = new TextCaret();

        public SpeechDocumentHeader Header
        {
            get { return this.header; }
            set { this.header = value; }
        }

        /// <summary>
        /// The text position of the caret: text is added there.
        /// </summary>
        public TextCaret TextCaretPosition
        {
            get { return this.textCaret; }
        }

        /// <summary>
        /// True when a sub-document carries anchor data.
        /// </summary>
        public bool ContainsAnchors
        {
            get { return this.subDocuments.Any(s => s.AnchorData != null && s.AnchorData.Length > 0); }
        }

        /// <summary>
        /// The recognized words of all sub-documents, in document order, with their audio offsets.
        /// </summary>
        public List<SpeechResultWord> WordListWithTimeStamps
        {
            get
            {
                var words = new List<SpeechResultWord>();
                foreach (SubDocument subDocument in this.subDocuments)
                {
                    foreach (SpeechRange range in subDocument.GetSpeechResultIterator())
                    {
                        if (range.RcgResult.WordList != null)
                        {
                            words.AddRange(range.RcgResult.WordList);
                        }
                    }
                }

                return words;
            }
        }

        /// <summary>
        /// Tells the format of formatted text data by its first bytes (<see cref="TextControlDataFormatHeader"/>);
        /// anything else is plain text.
        /// </summary>
        public static TextControlDataFormats GetFormattedDataFormat(byte[] data)
        {
            if (StartsWith(data, TextControlDataFormatHeader.Rtf))
            {
                return TextControlDataFormats.RtfText;
            }

            if (StartsWith(data, TextControlDataFormatHeader.XamlPackage))
            {
                return TextControlDataFormats.XamlPackage;
            }

            if (StartsWith(data, TextControlDataFormatHeader.Docx))
            {
                return TextControlDataFormats.OpenXML;
            }

            return TextControlDataFormats.Text;
        }

        public SubDocument GetSubDocument(string name)
        {
            SubDocument subDocument = this.subDocuments.Find(s => s.Name == name);
            if (subDocument == null)
            {
                throw new ArgumentOutOfRangeException("name", name);
            }

            return subDocument;
        }

        /// <summary>
        /// Adds an empty sub-document and puts the text caret at its start.
        /// </summary>
        public SubDocument AddSubDocument(string name)
        {
            var subDocument = new SubDocument(this, name);
            this.subDocuments.Add(subDocument);
            this.textCaret.TextPosition = new TextPositionWithSection(name, 0);
            return subDocument;
        }

        /// <summary>
        /// Inserts corrected text at the text caret, which moves behind it.
        /// </summary>
        public void AddCorrectedText(string text)
        {
            SubDocument subDocument = this.GetCaretSubDocument();
            subDocument.AddCorrectedText(this.textCaret.TextPosition.Position, text);
            this.textCaret.TextPosition.Move(text.Length);
        }

        /// <summary>
        /// Inserts a text block at the text caret, which moves behind it.
        /// </summary>
        public void AddTextBlock(string text)
        {
            SubDocument subDocument = this.GetCaretSubDocument();
            subDocument.AddTextBlock(this.textCaret.TextPosition.Position, text);
            this.textCaret.TextPosition.Move(text.Length);
        }

        /// <summary>
        /// Maps a position in the text of the whole document (the sub-documents one after another)
        /// to a sub-document and a position in it.
        /// </summary>
        public TextPositionWithSection GetTextPosition(int position)
        {
            int start = 0;
            foreach (SubDocument subDocument in this.subDocuments)
            {
                int length = subDocument.Text.Length;
                if (position <= start + length)
                {
                    return new TextPositionWithSection(subDocument.Name, position - start);
                }

                start += length;
            }

            throw new ArgumentOutOfRangeException("position");
        }

        /// <summary>
        /// Replaces the text of the document by the given corrected text, as an edit of its own with
        /// the given reason (by the current author).
        /// </summary>
        public void SetCorrectedText(string text, SpeechDocumentEditReason reason)
        {
            string author = this.header.ModificationHistory.Current != null ? this.header.ModificationHistory.Current.AuthorName : string.Empty;
            this.BeginEditing(author, reason, -1, -1);
            if (this.subDocuments.Count > 0)
            {
                this.subDocuments[0].ApplyCorrectedText(text);
            }

            this.EndEditing(true, null);
        }

        /// <summary>
        /// Starts an edit: a new entry of the modification history, which becomes its current one.
        /// </summary>
        public void BeginEditing(string authorName, SpeechDocumentEditReason editReason, int activeSessionVolume, int activeSessionSNR)
        {
            var edit = new SpeechDocumentEditInfo
            {
                EditReason = editReason,
                AuthorName = authorName ?? string.Empty,
                StartDate = DateTime.UtcNow,
                ActiveSessionVolume = activeSessionVolume,
                ActiveSessionSNR = activeSessionSNR,
                AudioLength = this.GetAudioLengthMilliseconds(),
                MachineName = Environment.MachineName,
                UserDomainName = Environment.UserDomainName,
                OperatingSystemVersion = Environment.OSVersion.ToString(),
                ClrVersion = Environment.Version.ToString(),
                PelvovanVersion = typeof(SpeechDocumentCore).Assembly.GetName().Version.ToString()
            };

            Assembly entryAssembly = Assembly.GetEntryAssembly();
            if (entryAssembly != null)
            {
                edit.ModuleName = entryAssembly.GetName().Name;
                edit.FullyQualifiedPath = entryAssembly.Location;
            }

            this.header.ModificationHistory.Add(edit);
        }

        /// <summary>
        /// Starts an edit for the author and audio input of a recording context.
        /// </summary>
        public void BeginEditing(string authorName, ContextMetadata metadata, SpeechDocumentEditReason editReason, int activeSessionVolume, int activeSessionSNR)
        {
            this.BeginEditing(authorName, editReason, activeSessionVolume, activeSessionSNR);
            if (metadata != null)
            {
                SpeechDocumentEditInfo edit = this.header.ModificationHistory.Current;
                edit.AuthorId = metadata.AuthorGuid;
                edit.AudioInputDeviceType = metadata.AudioInputDeviceType;
                if (!string.IsNullOrEmpty(metadata.AudioInputFileName))
                {
                    edit.WaveFilePath = metadata.AudioInputFileName;
                }
            }
        }

        /// <summary>
        /// Ends the current edit: its end date, audio length (of the whole document) and text
        /// lengths are filled in. With <paramref name="append"/> false the edit is not kept in the
        /// history.
        /// </summary>
        public void EndEditing(bool append, List<AudioRecorderEventDisplay> audioRecorderEvents)
        {
            SpeechDocumentEditInfo edit = this.header.ModificationHistory.Current;
            if (edit == null)
            {
                return;
            }

            if (!append)
            {
                this.header.ModificationHistory.Remove(edit);
                return;
            }

            edit.EndDate = DateTime.UtcNow;
            edit.AudioLength = this.GetAudioLengthMilliseconds();
            edit.CorrectedTextLength = this.subDocuments.Sum(s => s.Text.Length);
            edit.RecognizedTextLength = this.subDocuments.Sum(s => s.GetRecognizedContinuousText().Length);
            edit.RegisteredAudioRecorderEvents = audioRecorderEvents;
        }

        /// <summary>
        /// A copy of this document, made through its stored form.
        /// </summary>
        public SpeechDocumentCore Clone(bool includeAudio)
        {
            var copy = new SpeechDocumentCore();
            copy.Deserialize(this.Serialize(includeAudio));
            copy.AudioCaretPosition = this.AudioCaretPosition;
            return copy;
        }

        public byte[] Serialize(bool includeAudio)
        {
            using (var stream = new MemoryStream())
            {
                this.Serialize(stream, includeAudio);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Writes the document to a file; <paramref name="createDirectory"/> creates its folder
        /// when missing (otherwise a missing folder is an IOException).
        /// </summary>
        public void Serialize(string path, bool includeAudio, bool createDirectory)
        {
            if (createDirectory)
            {
                string directory = Path.GetDirectoryName(Path.GetFullPath(path));
                Directory.CreateDirectory(directory);
            }

            using (var stream = new FileStream(path, FileMode.Create, FileAccess.Write))
            {
                this.Serialize(stream, includeAudio);
            }
        }

        public void Deserialize(byte[] data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            using (var stream = new MemoryStream(data))
            {
                this.Deserialize(stream);
            }
        }

        public void Deserialize(string path)
        {
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read))
            {
                this.Deserialize(stream);
            }
        }

        private void Serialize(Stream stream, bool includeAudio)
        {
            IFormatter formatter = new BinaryFormatter();
            formatter.Serialize(stream, CurrentDocumentVersion);
            formatter.Serialize(stream, this.header);
            formatter.Serialize(stream, this.subDocuments.Count);
            foreach (SubDocument subDocument in this.subDocuments)
            {
                subDocument.Serialize(formatter, stream);
            }

            bool hasAudio = includeAudio && this.Audio != null;
            formatter.Serialize(stream, hasAudio);
            if (hasAudio)
            {
                formatter.Serialize(stream, this.Audio.Serialize());
            }
        }

        private void Deserialize(Stream stream)
        {
            IFormatter formatter = new BinaryFormatter();
            string version = formatter.Deserialize(stream) as string;
            if (version == null)
            {
                throw new SerializationException("The data is not a speech document.");
            }

            if (MajorVersion(version) != MajorVersion(CurrentDocumentVersion))
            {
                throw new PELVOVANUnsupportedVersionException(CurrentDocumentVersion, version);
            }

            var readHeader = (SpeechDocumentHeader)formatter.Deserialize(stream);
            int count = (int)formatter.Deserialize(stream);
            var readSubDocuments = new List<SubDocument>();
            for (int i = 0; i < count; i++)
            {
                var subDocument = new SubDocument(this);
                subDocument.Deserialize(formatter, stream);
                readSubDocuments.Add(subDocument);
            }

            SpeechDocumentAudio audio = null;
            if ((bool)formatter.Deserialize(stream))
            {
                audio = new SpeechDocumentAudio((byte[])formatter.Deserialize(stream));
            }

            this.header = readHeader;
            this.subDocuments.Clear();
            this.subDocuments.AddRange(readSubDocuments);
            this.Audio = audio;
        }

        private SubDocument GetCaretSubDocument()
        {
            if (this.textCaret.TextPosition == null)
            {
                if (this.subDocuments.Count == 0)
                {
                    throw new InvalidOperationException("The speech document has no sub-document.");
                }

                SubDocument last = this.subDocuments[this.subDocuments.Count - 1];
                this.textCaret.TextPosition = new TextPositionWithSection(last.Name, last.Text.Length);
            }

            return this.GetSubDocument(this.textCaret.TextPosition.SectionName);
        }

        private long GetAudioLengthMilliseconds()
        {
            return this.Audio != null ? (long)this.Audio.SoundLength.TotalMilliseconds : 0;
        }

        private static string MajorVersion(string version)
        {
            int dot = version.IndexOf('.');
            return dot < 0 ? version : version.Substring(0, dot);
        }

        private static bool StartsWith(byte[] data, byte[] prefix)
        {
            if (data == null || data.Length < prefix.Length)
            {
                return false;
            }

            for (int i = 0; i < prefix.Length; i++)
            {
                if (data[i] != prefix[i])
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The text caret of a document: a sub-document and a position in its text.
        /// </summary>
        internal sealed class TextCaret
        {
            public TextPositionWithSection TextPosition { get; set; }
        }
    }
}
