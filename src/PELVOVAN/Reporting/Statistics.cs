/*
 * Exports per-document speech data and builds bulk statistics: tab-separated text reports and one
 * XML report, all under a single export directory. The constructor checks the calling assembly and
 * fixes the export root, which is either the given folder or a timestamped subfolder. When
 * statistics are on, it also opens every report file and writes its header. Each
 * ProcessSpeechDocument call may write the document's text and audio components into a folder
 * tree, then appends one row to the text and XML statistics files and widens the oldest/newest
 * timestamp range. Error, over-dictation and unknown-word data stay in memory across calls and are
 * written only by CloseOutputFiles, which also writes the summary and ends the XML document. The
 * expected order is therefore: constructor, any number of ProcessSpeechDocument calls,
 * CloseOutputFiles, then Dispose.
 */
namespace PELVOVAN.Reporting
{
    using PELVOVAN.Internal.Common;
    using PELVOVAN.Internal.Common.Exceptions;
    using PELVOVAN.Internal.Core;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Text;
    using System.Xml;
    using Configuration = PELVOVAN.Internal.Common.Configuration;

    /// <summary>
    /// Owns the writers it opens; Dispose releases the seven StreamWriter fields and is also run by
    /// the constructor when construction throws.
    /// </summary>
    internal sealed class Statistics : IDisposable
    {
        /// <summary>
        /// Starts at the largest possible value so the first recorded timestamp replaces it; if no
        /// document reaches the statistics step, the summary prints this starting value unchanged.
        /// </summary>
        private DateTime _minRecognitionTime = DateTime.MaxValue;
        /// <summary>
        /// Starts at the smallest possible value for the same reason, so any real timestamp is
        /// greater.
        /// </summary>
        private DateTime _maxRecognitionTime = DateTime.MinValue;
        /// <summary>
        /// Receives the StatisticsFileHeader row first, then one tab-separated row per document
        /// that reaches the statistics step.
        /// </summary>
        private StreamWriter _statisticsFile;
        
        private StreamWriter _errorPatternDistributionFile;
        private StreamWriter _errorPatternFile;
        private StreamWriter _overDictationDistributionFile;
        private StreamWriter _overDictationFile;
        private StreamWriter _summaryFile;

        /// <summary>
        /// Counts keyed by a pair of strings, handed by reference to each StatisticsItem;
        /// CloseOutputFiles writes them sorted by count, highest first.
        /// </summary>
        private Dictionary<Tuple<string, string>, int> _errorPatternDistribution = null;
        private Dictionary<Tuple<string, string>, int> _overDictationDistribution = null;
        /// <summary>
        /// Lines held in memory until CloseOutputFiles writes them, in list order, to
        /// Error_patterns.txt.
        /// </summary>
        private List<string> _listOfErrors = null;
        private List<string> _overDictationList = null;
        /// <summary>
        /// Written one entry per line to UnknownWordsFile.txt by CloseOutputFiles, below its header
        /// row.
        /// </summary>
        private List<string> _unknownWordsHeard = null;
        /// <summary>
        /// Set once in the constructor; it names the timestamped export folder and is the time
        /// printed on the summary's "Extraction ended on" line.
        /// </summary>
        private DateTime _startTImeOfTheBulkExport;
        /// <summary>
        /// Incremented on every ProcessSpeechDocument call, including calls that return before any
        /// statistics are written.
        /// </summary>
        private int _numberOfDocumentProcessed = 0;
        /// <summary>
        /// Root element opened in CreateNewStatisticsFiles, one SpeechDocument element added per
        /// document, document ended in CloseOutputFiles.
        /// </summary>
        private XmlWriter _statisticsFileXml;
        /// <summary>
        /// Prefix shared by the text and XML statistics file names and the comment written at the
        /// top of the XML file.
        /// </summary>
        private string _statisticsFilePrefix = "Bulk_speech_stats";
        private string bulkExportDirectoryToExportTo;
        /// <summary>
        /// Gates both the opening of all report files and the per-document statistics rows.
        /// </summary>
        private bool _extractStatistics;
        /// <summary>
        /// Gates creation of the Audio folder and the .wav export, and decides whether
        /// digital-dictation documents log a warning.
        /// </summary>
        private bool exportReportFilesFlag;
        /// <summary>
        /// When true, component folders start at the export root; when false, they go under an
        /// ExportPerTopic folder.
        /// </summary>
        private bool extractPerTopic;
        private StreamWriter _wordsNotInStdVocab;
        /// <summary>
        /// With ProcessSpeechDocument's default argument, this flag decides whether document
        /// components are exported at all.
        /// </summary>
        private bool _ExtractSDComponents;
        private string _customNameForSDComponentsExports;
        
        public Statistics(string outputDirectory, bool extractStatistics, bool exportReportFiles, bool exportSDDocumentComponents, bool extractInBDirNoSubfolders)
        {
            // Rejects callers other than this assembly and its InternalsVisibleTo entries before
            // any folder or file is created.
            ValidateAssembly(Assembly.GetCallingAssembly());

            try
            {
                // The buffers are created before any file work because ProcessSpeechDocument
                // passes them to StatisticsItem even when no component export happens.
                this._errorPatternDistribution = new Dictionary<Tuple<string, string>, int>();
                this._listOfErrors = new List<string>();
                this._unknownWordsHeard = new List<string>();
                this._overDictationDistribution = new Dictionary<Tuple<string, string>, int>();
                this._overDictationList = new List<string>();
                this._startTImeOfTheBulkExport = DateTime.Now;
                // Which argument sets which flag: extractStatistics sets component export,
                // exportSDDocumentComponents sets the audio flag, and exportReportFiles sets the
                // statistics flag.
                this._ExtractSDComponents = extractStatistics;
                this.exportReportFilesFlag = exportSDDocumentComponents;
                this._extractStatistics = exportReportFiles;
                this.extractPerTopic = extractInBDirNoSubfolders;

                // Flat mode uses the given folder as is. Otherwise the start time, formatted
                // yyyyMMdd_HHmmss, becomes a subfolder of outputDirectory, with the configured
                // RSDKCENTRALDBNAME folder below it, joined by a literal backslash.
                if (extractInBDirNoSubfolders == true)
                {
                    this._bulkExportDirectoryToExportTo = outputDirectory;
                }
                else
                {
                    this._bulkExportDirectoryToExportTo = string.Format(System.Globalization.CultureInfo.CurrentCulture, "{0}\\{1}", Path.Combine(outputDirectory, this._startTImeOfTheBulkExport.ToString("yyyyMMdd_HHmmss")), PELVOVAN.Internal.Common.Configuration.DataManagement.RSDKCENTRALDBNAME);
                }

                // Creates any missing parent folders as well, and does nothing if the folder
                // already exists.
                Directory.CreateDirectory(this._bulkExportDirectoryToExportTo);

                // CloseOutputFiles writes through these writers, so it relies on this branch
                // having run.
                if (this._extractStatistics)
                {
                    this.CreateNewStatisticsFiles();
                }
            }
            catch (Exception)
            {
                // Releases any writers already opened before the failure; the bare throw then
                // passes on the original exception with its stack trace.
                this.Dispose();
                throw;
            }
        }

        /// <summary>
        /// Export root for statistics and components. Setting it after construction changes where
        /// later component exports go, but the report files stay where they were opened.
        /// </summary>
        public string _bulkExportDirectoryToExportTo
        {
            get { return bulkExportDirectoryToExportTo; }
            set { bulkExportDirectoryToExportTo = value; }
        }

        /// <summary>
        /// Changing this between calls switches component export on or off for later
        /// ProcessSpeechDocument calls that use the default argument.
        /// </summary>
        public bool ExtractSDComponents
        {
            get { return this._ExtractSDComponents; }
            set { _ExtractSDComponents = value; }
        }

        /// <summary>
        /// Gets or sets the custom name for the export of the document components.
        /// </summary>
        public string CustomNameForSDExports
        {
            get { return this._customNameForSDComponentsExports; }
            set { this._customNameForSDComponentsExports = value; }
        }

        /// <summary>
        /// Writes the in-memory lists first and then both distributions sorted by count. For
        /// example, counts {("a","b"):3, ("c","d"):5} give the row "c d 5" before "a b 3". The
        /// summary is written next, then the text writers are closed, and the XML document is ended
        /// last.
        /// </summary>
        public void CloseOutputFiles()
        {
            // --- Error pattern distribution file creation
            for (int i = 0; i < this._listOfErrors.Count; i++)
            {
                _errorPatternFile.WriteLine(_listOfErrors[i]);
            }

            foreach (var item in this._errorPatternDistribution.OrderByDescending(pair => pair.Value).ToDictionary(pair => pair.Key, pair => pair.Value))
            {
                _errorPatternDistributionFile.WriteLine("{0}\t{1}\t{2}", item.Key.Item1, item.Key.Item2, item.Value);
            }

            foreach (var overDic in this._overDictationList)
            {
                this._overDictationFile.WriteLine(overDic);
            }

            foreach (string unknown in this._unknownWordsHeard)
            {
                this._wordsNotInStdVocab.WriteLine(unknown);
            }

            foreach (var item in this._overDictationDistribution.OrderByDescending(pair => pair.Value).ToDictionary(pair => pair.Key, pair => pair.Value))
            {
                this._overDictationDistributionFile.WriteLine("{0}\t{1}\t{2}", item.Key.Item1, item.Key.Item2, item.Value);
            }

            // The summary must be written before the writers are closed, because Close flushes and
            // ends the writer.
            this.WriteEndOfStatisticsFiles();

            this._statisticsFile.Close();
            this._errorPatternDistributionFile.Close();
            this._errorPatternFile.Close();
            this._summaryFile.Close();
            this._overDictationFile.Close();
            this._overDictationDistributionFile.Close();
            this._wordsNotInStdVocab.Close();

            // Closes the SpeechDocumentsStatistics root element opened in
            // CreateNewStatisticsFiles, then ends and flushes the XML document.
            this._statisticsFileXml.WriteString(Environment.NewLine);
            this._statisticsFileXml.WriteEndElement();
            this._statisticsFileXml.WriteEndDocument();
            this._statisticsFileXml.Close();
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Each of the seven StreamWriter fields is disposed and set to null, so a second call
            // skips writers already released or never opened, as after a failed constructor.
            if (this._errorPatternDistributionFile != null)
            {
                this._errorPatternDistributionFile.Dispose();
                this._errorPatternDistributionFile = null;
            }

            if (this._statisticsFile != null)
            {
                this._statisticsFile.Dispose();
                this._statisticsFile = null;
            }

            if (this._wordsNotInStdVocab != null)
            {
                this._wordsNotInStdVocab.Dispose();
                this._wordsNotInStdVocab = null;
            }


            if (this._errorPatternFile != null)
            {
                this._errorPatternFile.Dispose();
                this._errorPatternFile = null;
            }

            if (this._summaryFile != null)
            {
                this._summaryFile.Dispose();
                this._summaryFile = null;
            }

            if (this._overDictationFile != null)
            {
                this._overDictationFile.Dispose();
                this._overDictationFile = null;
            }

            if (this._overDictationDistributionFile != null)
            {
                this._overDictationDistributionFile.Dispose();
                this._overDictationDistributionFile = null;
            }
        }

        /// <summary>
        /// This method will append the statistics for a single Speech Document to all the current opened statistics files
        /// </summary>
        /// <param name="speechDocumentCore">The Speech Document</param>
        [SuppressMessage("Microsoft.Usage", "CA2202:DoNotDisposeObjectsMultipleTimes"), SuppressMessage("Microsoft.Performance", "CA1804:RemoveUnusedLocals", MessageId = "file")]
        internal void ProcessSpeechDocument(SpeechDocumentCore speechDocumentCore, string language, out string sdName, bool needToExtractSDComponents = true)
        {
            // Checks the caller of this internal entry point as well as the constructor's caller.
            ValidateAssembly(Assembly.GetCallingAssembly());

            // sdName stays empty unless component export runs and succeeds.
            sdName = string.Empty;

            // Counted before the statistics check, so the summary count includes documents that
            // produced no statistics row.
            this._numberOfDocumentProcessed++;

            string message = string.Format(System.Globalization.CultureInfo.CurrentCulture, "Process SpeechDocument {0}", speechDocumentCore.Header.DocumentID);
            PELVOVANContainer.CurrentLog.Info(message);

            // With needToExtractSDComponents true, components are exported only when the flag is
            // set, using the nested folder layout. With it false, they are always exported, flat
            // into the export root.
            bool toExtractSDComponents = (needToExtractSDComponents && this._ExtractSDComponents || !needToExtractSDComponents);
            bool isDigitalDictation = false;
            if (toExtractSDComponents)
            {
                // The returned flag is false only when the document has neither a recognition or
                // training session nor digital-dictation history; in that case nothing is written
                // and sdName stays empty.
                isDigitalDictation = this.ExportSpeechDocumentComponents(speechDocumentCore, out sdName, needToExtractSDComponents);
                if (!isDigitalDictation)
                {
                    PELVOVANContainer.CurrentLog.Warn(string.Format(System.Globalization.CultureInfo.CurrentCulture, "The Speech Document {0} hasn't produced any document, thus no file will be produced", speechDocumentCore.Header.DocumentID));
                }
            }

            // Statistics are skipped entirely here, including the timestamp range that feeds the
            // summary.
            if (!this._extractStatistics)
            {
                return;
            }

            #region Exporting the statistics

            // The shared buffers are passed by reference; nothing else in this class fills them
            // before CloseOutputFiles writes them.
            StatisticsItem statisticsItem =
                new StatisticsItem(
                    speechDocumentCore,
                    language,
                    this._errorPatternDistribution,
                    this._listOfErrors,
                    this._bulkExportDirectoryToExportTo,
                    this._extractStatistics,
                    this._overDictationDistribution,
                    this._overDictationList,
                    this._unknownWordsHeard);

            statisticsItem.ExtractStatistics();

            // update the processing summary
            this.WriteExceltatisticsFileLine(this._statisticsFile, statisticsItem.GetValuesForStatisticsFile());
            // The values array is matched to StatisticsFileHeader by position, so its order must
            // follow that header.
            this.WriteXmlStatisticsFileLine(statisticsItem.GetValuesForStatisticsFileXML());

            // tracking the time of dictation to produce the general summary
            DateTime currentDictationTime = statisticsItem.GetDictationTimestamp();
            // For dictation times T2, T1, T3 arriving in that order with T1 < T2 < T3, the range
            // ends as T1 to T3.
            if (currentDictationTime < this._minRecognitionTime)
            {
                this._minRecognitionTime = currentDictationTime;
            }
            if (currentDictationTime > this._maxRecognitionTime)
            {
                this._maxRecognitionTime = currentDictationTime;
            }

            #endregion  Exporting the statistics
        }

        /// <summary>
        /// Times use the yyyy-MM-dd HH:mm:ss format. The oldest and most recent lines show
        /// DateTime.MaxValue and DateTime.MinValue if no document reached the statistics step.
        /// </summary>
        private void WriteEndOfStatisticsFiles()
        {
            this._summaryFile.WriteLine("Extraction ended on:\t" + this._startTImeOfTheBulkExport.ToString("yyyy-MM-dd HH:mm:ss"));
            this._summaryFile.WriteLine("Number of SpeechDocuments: \t" + this._numberOfDocumentProcessed);
            this._summaryFile.WriteLine("Oldest SpeechDocument dated: \t" + this._minRecognitionTime.ToString("yyyy-MM-dd HH:mm:ss"));
            this._summaryFile.WriteLine("Most recent SpeechDocument dated: \t" + this._maxRecognitionTime.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// Each value becomes a child element named by the StatisticsFileHeader entry at the same
        /// index. The statistics array may therefore be no longer than the header array.
        /// </summary>
        private void WriteXmlStatisticsFileLine(string[] statistics)
        {
            this._statisticsFileXml.WriteString(Environment.NewLine);
            this._statisticsFileXml.WriteStartElement("SpeechDocument");
            for (int i = 0; i < statistics.Length; i++)
            {
                // empty values of these fields are exported as nil elements
                if (string.IsNullOrEmpty(statistics[i]))
                {
                    // These four fields are matched by literal name, so renaming one in
                    // StatisticsFileHeader stops its nil output. Empty values in any other field
                    // become empty elements.
                    if (StatisticsDefinition.StatisticsFileHeader[i] == "MaxNberOfAnchors"
                        || StatisticsDefinition.StatisticsFileHeader[i] == "DictationTimestamp"
                        || StatisticsDefinition.StatisticsFileHeader[i] == "TopicName"
                        || StatisticsDefinition.StatisticsFileHeader[i] == "RSGName")
                    {
                        string xmlSchemaInstanceNamespace = "http://www.w3.org/2001/XMLSchema-instance";

                        this._statisticsFileXml.WriteStartElement(StatisticsDefinition.StatisticsFileHeader[i]);
                        // The xsi prefix resolves to the XMLSchema-instance namespace declared on
                        // the root element, so the element carries xsi:nil="true".
                        this._statisticsFileXml.WriteAttributeString("xsi", "nil", xmlSchemaInstanceNamespace, "true");
                        this._statisticsFileXml.WriteString(statistics[i]);
                        this._statisticsFileXml.WriteEndElement();
                        continue;
                    }
                }

                // escaping invalid characters
                try
                {
                    // VerifyXmlChars returns the string unchanged when every character is legal in
                    // XML and throws otherwise. Any exception raised while writing takes the
                    // fallback path below.
                    this._statisticsFileXml.WriteElementString(StatisticsDefinition.StatisticsFileHeader[i], XmlConvert.VerifyXmlChars(statistics[i]));
                }
                catch (Exception e)
                {
                    // EncodeName escapes characters that are not valid in an XML name as _xHHHH_
                    // sequences. The written value is prefixed with "EncodedName:" so it can be
                    // told apart from an original value.
                    string modifiedStringValue = XmlConvert.EncodeName(statistics[i]);
                    PELVOVANContainer.CurrentLog.Warn(string.Format(System.Globalization.CultureInfo.CurrentCulture, "There is an invalid character in the Speech Document {0}, field {1}. It's an invalid character for XML export. We will encode it : {2}. Exception: {3}", statistics[0], i, modifiedStringValue, e));
                    this._statisticsFileXml.WriteElementString(StatisticsDefinition.StatisticsFileHeader[i], string.Format(System.Globalization.CultureInfo.CurrentCulture, "EncodedName:{0}", modifiedStringValue));
                }
            }
            // Closes the SpeechDocument element opened for this row.
            this._statisticsFileXml.WriteEndElement();
        }

        /// <summary>
        /// Writes one document's recognized and corrected texts, and optionally its audio, into a
        /// folder tree built from the document's recognition context. Returns false without
        /// creating anything when no context can be found.
        /// </summary>
        private bool ExportSpeechDocumentComponents(SpeechDocumentCore speechDocumentCore, out string sdName, bool create)
        {
            string author = string.Empty;
            string topic = string.Empty;
            string reportingGroup = string.Empty;
            bool digitalDictationMode = false;
            // get the recognition context of the document from the Modification History
            SpeechDocumentEditInfo sdEditInfo = speechDocumentCore.Header.ModificationHistory.GetFirstRecognitionOrTrainingSession();
            // Context comes from the first recognition or training session. The author folder name
            // is the session language's string form, and a topic of "<not found>" is renamed
            // "Cloud".
            if (sdEditInfo != null)
            {
                author = sdEditInfo.Language.ToString();
                reportingGroup = sdEditInfo.ReportingGroupName;
                topic = sdEditInfo.TopicName;
                if (topic.Equals("<not found>"))
                {
                    topic = "Cloud";
                }
            }
            else if (speechDocumentCore.Header.ModificationHistory.IsDigitalDictation())
            {
                // Digital dictation with no session uses "Cloud" for all three folder levels.
                digitalDictationMode = true;
                author = "Cloud";
                reportingGroup = "Cloud";
                topic = "Cloud";
            }
            else
            {
                // Neither a session nor digital dictation: no folders or files are created.
                sdName = string.Empty;
                return false;
            }

            string baseDirectory = string.Empty;

            // For example, author A, topic T and group G give root\A\T\G when extractPerTopic is
            // true, and root\ExportPerTopic\A\T\G when it is false.
            if (create)
            {
                if (extractPerTopic)
                {
                    baseDirectory = Path.Combine(bulkExportDirectoryToExportTo, author, topic, reportingGroup);
                }
                else
                {
                    baseDirectory = Path.Combine(bulkExportDirectoryToExportTo, "ExportPerTopic", author, topic, reportingGroup);
                }
            }
            else
            {
                // Without create, every component type shares the export root, so the extensions
                // alone tell the files apart.
                baseDirectory = bulkExportDirectoryToExportTo;
            }

            string audioExportDirectory = string.Empty;
            string speechDataExportDirectory = string.Empty;
            string speechRecognizedTextExportDirectory = string.Empty;
            string speechCorrectedTextExportDirectory = string.Empty;
            string dictionaryExportDirectory = string.Empty;
            string languageDirectory = string.Empty;

            if (create)
            {
                audioExportDirectory = Path.Combine(baseDirectory, "Audio");
                speechDataExportDirectory = Path.Combine(baseDirectory, "SpeechData");
                speechRecognizedTextExportDirectory = Path.Combine(baseDirectory, "SpeechDataText");
                speechCorrectedTextExportDirectory = Path.Combine(baseDirectory, "CorrectedText");
                dictionaryExportDirectory = Path.Combine(baseDirectory, "Dictionaries");
                languageDirectory = Path.Combine(baseDirectory, "Language");
            }
            else
            {
                audioExportDirectory = baseDirectory;
                speechDataExportDirectory = baseDirectory;
                speechRecognizedTextExportDirectory = baseDirectory;
                speechCorrectedTextExportDirectory = baseDirectory;
                dictionaryExportDirectory = baseDirectory;
                languageDirectory = baseDirectory;
            }

            // Three subdocuments with anchors give "_SplitSubdocuments_Anchored"; zero or one
            // subdocument without anchors give "_FullSd_NonAnchored".
            string sdMode = speechDocumentCore.SubDocuments.Count > 1
                ? "_SplitSubdocuments"
                : "_FullSd";

            sdMode += speechDocumentCore.ContainsAnchors ? "_Anchored" : "_NonAnchored";

            // directory level 3 generation
            if (create && sdEditInfo != null)
            {
                // The component folders were derived from the earlier path, so this deeper
                // mode/gender/author folder is only created; none of the files below are written
                // into it.
                baseDirectory = Path.Combine(baseDirectory, sdMode, sdEditInfo.AuthorGender.ToString(), sdEditInfo.AuthorName);
            }

            // Created in every case, including the flat layout and digital dictation.
            Directory.CreateDirectory(baseDirectory);

            // create the directories depending on the configuration
            if (exportReportFilesFlag)
            {
                // Only the Audio folder depends on the audio flag; the four text folders depend on
                // digital-dictation mode instead.
                Directory.CreateDirectory(audioExportDirectory);
            }
            else if (digitalDictationMode)
            {
                // The statistics row for this document is still produced; only the components are
                // missing.
                string message = string.Format(System.Globalization.CultureInfo.CurrentCulture, "Digital Dictation SD's (Doc ID: {0}) data is present, but the export of the speech document components is turned off in the configuration files. In the statistics, you will find the language column populated with Cloud, but no data exported.", speechDocumentCore.Header.DocumentID);
                PELVOVANContainer.CurrentLog.Warn(message);
            }

            // Digital-dictation documents get no text files, only possibly audio, which the check
            // below also rules out because sdEditInfo is null for them.
            if (!digitalDictationMode)
            {
                Directory.CreateDirectory(speechDataExportDirectory);
                Directory.CreateDirectory(speechRecognizedTextExportDirectory);
                Directory.CreateDirectory(speechCorrectedTextExportDirectory);
                Directory.CreateDirectory(dictionaryExportDirectory);

                string extractedRecognizedText = string.Empty;
                string extractedCorrectedText = string.Empty;
                string extractedRecognizedJsonText = string.Empty;
                string extractedCorrectedJsonText = string.Empty;

                #region Creating Speechdata Text

                // if more than 1 sub document
                if (speechDocumentCore.SubDocuments.Count > 1)
                {
                    // Builder-to-file mapping: sbracjt holds corrected continuous text (.jct),
                    // sbracdt holds subdocument Text (.ract), sbracdtwj holds recognized
                    // continuous text (.txt), and sbract holds one recognized line per speech
                    // range (.racdt).
                    StringBuilder sbracjt = new StringBuilder();
                    StringBuilder sbracdt = new StringBuilder();
                    StringBuilder sbracdtwj = new StringBuilder();
                    StringBuilder sbract = new StringBuilder();

                    // Each subdocument adds a "----------Name----------" section to all four
                    // builders, in collection order.
                    foreach (SubDocument subDocument in speechDocumentCore.SubDocuments)
                    {
                        if (!digitalDictationMode)
                        {
                            StringBuilder sbSubDocSpeechRecognizedContinuousText = new StringBuilder();

                            // we add the continuous recognized text
                            foreach (PELVOVAN.Internal.Core.SpeechRange speechRange in subDocument.GetSpeechResultIterator())
                            {
                                // One line per speech range, each ending with Environment.NewLine.
                                sbSubDocSpeechRecognizedContinuousText.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}", speechRange.RcgResult.RecognizedText, Environment.NewLine);
                            }

                            sbracdt.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "----------{0}----------{1}{2}{3}", subDocument.Name, Environment.NewLine, subDocument.Text, Environment.NewLine);
                            sbracdtwj.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "----------{0}----------{1}{2}{3}", subDocument.Name, Environment.NewLine, subDocument.GetRecognizedContinuousText(), Environment.NewLine);
                            sbracjt.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "----------{0}----------{1}{2}{3}", subDocument.Name, Environment.NewLine, subDocument.GetCorrectedContinuousText(), Environment.NewLine);
                            // Placeholder {1} is used twice, so the per-range text is followed by
                            // one more newline that closes the section.
                            sbract.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "----------{0}----------{1}{2}{1}", subDocument.Name, Environment.NewLine, sbSubDocSpeechRecognizedContinuousText.ToString());
                        }
                    }
                    
                    extractedCorrectedJsonText = sbracjt.ToString();
                    extractedCorrectedText = sbracdt.ToString();
                    extractedRecognizedJsonText = sbracdtwj.ToString();
                    extractedRecognizedText = sbract.ToString();
                }
                else
                {
                    // With zero subdocuments this builder stays empty, and so does every text
                    // below.
                    StringBuilder sbSubDocSpeechRecognizedContinuousText = new StringBuilder();

                    // in that case, there is at most one subdoc but we keep the same iteration as above
                    foreach (SubDocument subDocument in speechDocumentCore.SubDocuments)
                    {
                        // the recognized continuous text is computed directly from the SpeechRanges representing the speech document
                        foreach (PELVOVAN.Internal.Core.SpeechRange speechResult in subDocument.GetSpeechResultIterator())
                        {
                            sbSubDocSpeechRecognizedContinuousText.AppendFormat(System.Globalization.CultureInfo.CurrentCulture, "{0}{1}", speechResult.RcgResult.RecognizedText, Environment.NewLine);
                        }
                    }

                    extractedRecognizedText = sbSubDocSpeechRecognizedContinuousText.ToString();
                    // Only exactly one subdocument fills these three texts; with none, four empty
                    // files are still written.
                    if (speechDocumentCore.SubDocuments.Count == 1)
                    {
                        extractedCorrectedText = speechDocumentCore.SubDocuments[0].Text;
                        extractedRecognizedJsonText = speechDocumentCore.SubDocuments[0].GetRecognizedContinuousText();
                        extractedCorrectedJsonText = speechDocumentCore.SubDocuments[0].GetCorrectedContinuousText();
                    }
                }

                // iteration is done, we can write the files for all subdocuments here                    
                if (string.IsNullOrEmpty(CustomNameForSDExports))
                {
                    // Files are named by DocumentID; .txt holds recognized continuous text, .jct
                    // corrected continuous text, .ract subdocument Text, and .racdt per-range
                    // recognized lines.
                    File.WriteAllText(Path.Combine(speechRecognizedTextExportDirectory, speechDocumentCore.Header.DocumentID + ".txt"), extractedRecognizedJsonText, Encoding.UTF8);
                    File.WriteAllText(Path.Combine(speechCorrectedTextExportDirectory, speechDocumentCore.Header.DocumentID + ".jct"), extractedCorrectedJsonText, Encoding.UTF8);
                    File.WriteAllText(Path.Combine(speechDataExportDirectory, speechDocumentCore.Header.DocumentID + ".ract"), extractedCorrectedText, Encoding.UTF8);
                    File.WriteAllText(Path.Combine(dictionaryExportDirectory, speechDocumentCore.Header.DocumentID + ".racdt"), extractedRecognizedText, Encoding.UTF8);
                }
                else
                {
                    // File.WriteAllText replaces an existing file, so reusing one custom name in
                    // the same folder overwrites the previous document's files.
                    File.WriteAllText(Path.Combine(speechRecognizedTextExportDirectory, this._customNameForSDComponentsExports + ".txt"), extractedRecognizedJsonText, Encoding.UTF8);
                    File.WriteAllText(Path.Combine(speechCorrectedTextExportDirectory, this._customNameForSDComponentsExports + ".jct"), extractedCorrectedJsonText, Encoding.UTF8);
                    File.WriteAllText(Path.Combine(speechDataExportDirectory, this._customNameForSDComponentsExports + ".ract"), extractedCorrectedText, Encoding.UTF8);
                    File.WriteAllText(Path.Combine(dictionaryExportDirectory, this._customNameForSDComponentsExports + ".racdt"), extractedRecognizedText, Encoding.UTF8);
                }

                #endregion
            }

            #region Export Audio (if there)

            // Audio needs a recognition session, a nonzero audio length and the audio flag, so
            // digital-dictation documents never reach this step.
            if (sdEditInfo != null && sdEditInfo.AudioLength != 0 && this.exportReportFilesFlag)
            {
                // A-law audio is decoded before it is serialized into the .wav file.
                if (speechDocumentCore.Audio.Format.Encoding == NAudio.Wave.WaveFormatEncoding.ALaw)
                {
                    speechDocumentCore.Audio.Decode();
                }
                if (!string.IsNullOrEmpty(this.CustomNameForSDExports))
                {
                    File.WriteAllBytes(Path.Combine(audioExportDirectory, this.CustomNameForSDExports + @".wav"), speechDocumentCore.Audio.Serialize());
                }
                else
                {
                    File.WriteAllBytes(Path.Combine(audioExportDirectory, speechDocumentCore.Header.DocumentID + @".wav"), speechDocumentCore.Audio.Serialize());
                }
            }
            #endregion Export Audio

            // sdName receives the Language path: baseDirectory\Language in the nested layout, or
            // the export root otherwise. This method never creates that folder.
            sdName = languageDirectory;

            return true;
        }

        /// <summary>
        /// This method will create the statistics files and then
        /// - generates a header line for the statistics files
        /// - not mandatory: insert an empty string of the overDictation global file
        /// </summary>
        private void CreateNewStatisticsFiles()
        {
            // Streams are kept in locals so the catch block can close whichever ones were opened
            // before a failure.
            FileStream statisticsFileStream = null, errorPatternDistributionFileStream = null, errorPatternFileStream = null, overDictationDistributionFileStream = null, overDictationFileStream = null, unknownWordFileStream = null;
            string filename = Path.Combine(this._bulkExportDirectoryToExportTo, string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0}_ReportRecString.xml", this._statisticsFilePrefix));

            try
            {
                // File.Create replaces existing files, and these names are fixed, so a second run
                // into the same folder overwrites the earlier reports.
                statisticsFileStream = File.Create(Path.Combine(this._bulkExportDirectoryToExportTo, string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0}_ReportRecString.txt", this._statisticsFilePrefix)));
                errorPatternFileStream = File.Create(Path.Combine(this._bulkExportDirectoryToExportTo, "Error_patterns.txt"));
                errorPatternDistributionFileStream = File.Create(Path.Combine(this._bulkExportDirectoryToExportTo, "Error_patterns_distribution.txt"));
                overDictationFileStream = File.Create(Path.Combine(this._bulkExportDirectoryToExportTo, "Over_dictation.txt"));
                overDictationDistributionFileStream = File.Create(Path.Combine(this._bulkExportDirectoryToExportTo, "Over_dictation_distribution.txt"));
                unknownWordFileStream = File.Create(Path.Combine(this._bulkExportDirectoryToExportTo, "UnknownWordsFile.txt"));

                // Encoding.UTF8 writes a byte-order mark at the start of each of these files.
                this._statisticsFile = new StreamWriter(statisticsFileStream, System.Text.Encoding.UTF8);
                this._wordsNotInStdVocab = new StreamWriter(unknownWordFileStream, System.Text.Encoding.UTF8);
                this._wordsNotInStdVocab.WriteLine(StatisticsDefinition.UnknownWordsFileHeader);

                this._errorPatternFile = new StreamWriter(errorPatternFileStream, System.Text.Encoding.UTF8);
                this._errorPatternFile.WriteLine(StatisticsDefinition.ErrorPatternsFileHeader);

                this._errorPatternDistributionFile = new StreamWriter(errorPatternDistributionFileStream, System.Text.Encoding.UTF8);
                this._errorPatternDistributionFile.WriteLine(StatisticsDefinition.ErrorPatternsDistributionFileHeader);

                this._overDictationFile = new StreamWriter(overDictationFileStream, System.Text.Encoding.UTF8);
                this._overDictationFile.WriteLine(StatisticsDefinition.OverDictationsFileHeader);

                this._overDictationDistributionFile = new StreamWriter(overDictationDistributionFileStream, System.Text.Encoding.UTF8);
                this._overDictationDistributionFile.WriteLine(StatisticsDefinition.OverDictationsDistributionFileHeader);

                // Opened by path, so this writer uses the StreamWriter default UTF-8 encoding,
                // which writes no byte-order mark.
                this._summaryFile = new StreamWriter(Path.Combine(this._bulkExportDirectoryToExportTo, "SummaryInformation.txt"));

                // Uses default XmlWriterSettings; the file name was built above with the same
                // prefix as the text report.
                this._statisticsFileXml = XmlWriter.Create(filename);
                this._statisticsFileXml.WriteStartDocument();
                this._statisticsFileXml.WriteComment(string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0}
      PLEASE NOTE:
      *  The format of this file may not be identical for all products of PELVOVAN distribution, or for all environments where PELVOVAN will be deployed.
      *  Please verify the format of this file before writing code intended to secondarily parse the data provided in the file.", this._statisticsFilePrefix));
                // The root element declares the xsi namespace that the nil attributes in
                // WriteXmlStatisticsFileLine depend on.
                this._statisticsFileXml.WriteStartElement("SpeechDocumentsStatistics");
                this._statisticsFileXml.WriteAttributeString("xmlns", "xsi", null, @"http://www.w3.org/2001/XMLSchema-instance");
                // This puts xsi:nil="true" on the root element itself as well.
                this._statisticsFileXml.WriteAttributeString("xsi", "nil", null, "true");
            }
            catch
            {
                // cleaning files
                if (statisticsFileStream != null)
                {
                    // Only the raw streams are closed here. The writer fields already assigned are
                    // released by the constructor's Dispose call after the rethrow.
                    statisticsFileStream.Dispose();
                    statisticsFileStream = null;
                }

                if (errorPatternFileStream != null)
                {
                    errorPatternFileStream.Dispose();
                    errorPatternFileStream = null;
                }

                if (errorPatternDistributionFileStream != null)
                {
                    errorPatternDistributionFileStream.Dispose();
                    errorPatternDistributionFileStream = null;
                }

                if (overDictationDistributionFileStream != null)
                {
                    overDictationDistributionFileStream.Dispose();
                    overDictationDistributionFileStream = null;
                }

                if (overDictationFileStream != null)
                {
                    overDictationFileStream.Dispose();
                    overDictationFileStream = null;
                }

                if (unknownWordFileStream != null)
                {
                    unknownWordFileStream.Dispose();
                    unknownWordFileStream = null;
                }

                throw;
            }

            // The header row is written only once every file has opened successfully.
            WriteExceltatisticsFileLine(this._statisticsFile, StatisticsDefinition.StatisticsFileHeader);
        }

        private void WriteExceltatisticsFileLine(StreamWriter resultFile, object[] values)
        {
            // Values are joined with tab characters; a null element becomes an empty field.
            resultFile.WriteLine(string.Join("\t", values.ToArray()));
        }

        /// <summary>
        /// Throws PELVOVANInternalErrorException unless the caller is this assembly or an
        /// InternalsVisibleTo name contains the caller's simple name. The match is on substrings: a
        /// caller named "Core" matches an entry for "Core.Tests".
        /// </summary>
        private static void ValidateAssembly(Assembly sourceAssembly)
        {
            string sourceAssemblyName = sourceAssembly.FullName;
            string currentAssemblyName = Assembly.GetExecutingAssembly().FullName;

            // Something else like a reflection call from outside the PELVOVAN must not be able to access and use the methods listed above.
            // So we check that the caller of our methods is part of the PELVOVAN (i.e. Assembly.GetCallingAssembly() result is coming from Pelvovan.Core).
            Assembly currentAssembly = typeof(Statistics).Assembly;
            // Reads the InternalsVisibleTo entries declared on the assembly that contains this
            // class.
            object[] oList = currentAssembly.GetCustomAttributes(typeof(InternalsVisibleToAttribute), false);
            bool internalsVisibleToAssemblies = false;
            if (oList.Length > 0)
            {
                IEnumerable<InternalsVisibleToAttribute> ivtAl = oList.OfType<InternalsVisibleToAttribute>();
                if (ivtAl.Any(delegate(InternalsVisibleToAttribute ivt)
                    {
                        return ivt.AssemblyName.Split(',')[0].Contains(sourceAssemblyName.Split(',')[0]);
                    }))
                {
                    internalsVisibleToAssemblies = true;
                }
            }

            // The caller passes if it is this assembly or matches an entry; otherwise the refusal
            // is logged and then thrown.
            if (sourceAssembly != Assembly.GetExecutingAssembly() && !internalsVisibleToAssemblies)
            {
                string message = string.Format(System.Globalization.CultureInfo.CurrentCulture, @"{0} Assembly '{1}' is not allowed to access '{2}' methods.", "Statstics Methods", sourceAssemblyName, currentAssemblyName);
                PELVOVANContainer.CurrentLog.Error(message);
                throw new PELVOVANInternalErrorException(message);
            }
        }
    }
}
