using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Text;
using PELVOVAN.Exceptions;
using PELVOVAN.Internal.Core;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common.Configuration;
using NAudio.Wave;
using PELVOVAN.Internal.Common.Testing;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.Core.Exceptions;
using WordApp = Microsoft.Office.Interop.Word.Application;
using WordField = Microsoft.Office.Interop.Word.Field;
using WordDocument = Microsoft.Office.Interop.Word._Document;
using WordApplication = Microsoft.Office.Interop.Word._Application;
using WordDocuments = Microsoft.Office.Interop.Word.Documents;
using WordFields = Microsoft.Office.Interop.Word.Fields;
using WordWdOpenFormat = Microsoft.Office.Interop.Word.WdOpenFormat;
using WordWdSaveFormat = Microsoft.Office.Interop.Word.WdSaveFormat;
using PELVOVAN.Internal.Common.Properties;
using System.Xml;
using PELVOVAN.CentralRepository;

namespace PELVOVAN.Reporting
{
    /// <summary>
    /// Represents a speech document
    /// </summary>
    public sealed class SpeechDocument
    {
        /// <summary>
        /// Internal speech document class
        /// </summary>
        readonly SpeechDocumentCore documentCore;


        /// <summary>
        /// Initializes a new instance of the <see cref="SpeechDocument"/> class.
        /// </summary>
        /// <param name="data">Data to create <see cref="SpeechDocument"/> instance from.</param>
        /// <exception cref="PELVOVANUnsupportedDataFormatException"><paramref name="data"/> is in format not supported by PELVOVAN (<para>e.g. was compressed by different codec than PELVOVAN version</para>.</exception>
        /// <exception cref="PELVOVANUnsupportedVersionException"><paramref name="data"/> is not in the appropriate format (<para>it was created by an PELVOVAN version, that is incompatible with current PELVOVAN version, or was corrupted</para>.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="data"/> not supported or is null.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing document.</exception>
        public SpeechDocument(byte[] data)
        {
            try
            {
                // The field is readonly, so it can only be set here. A failing deserialization
                // makes the constructor throw, and no instance is produced.
                documentCore = null;
                documentCore = deserializeDocument(data);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileCreatingSpeechDoc, x);
                throw;
            }
        }


        /// <summary>
        /// SpeechDocument constructor.
        /// </summary>
        /// <param name="path">Path of the file where the instance of this class is stored.</param>
        /// <exception cref="PELVOVANUnsupportedDataFormatException"><paramref name="path"/> is in format not supported by PELVOVAN (<para>e.g. was compressed by different codec than PELVOVAN version.</para>)</exception>
        /// <exception cref="PELVOVANUnsupportedVersionException"><paramref name="path"/> is not in the appropriate format (<para>it was created by an PELVOVAN version, that is incompatible with current PELVOVAN version, or was corrupted</para>.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing document.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">null  passed.</exception>
        public SpeechDocument(string path)
        {
            try
            {
                documentCore = null;
                documentCore = deserializeDocument(path);
            }
            catch (Exception x)
            {
                // The exception is passed as a format argument, so it only appears in the message
                // text if the resource string has a slot for it.
                PELVOVANContainer.CurrentLog.Error(string.Format(AppResources.ErrWhileCreatingSpeechDocWithPath, path, x));
                throw;
            }
        }


        /// <summary>
        /// SpeechDocument constructor.
        /// </summary>
        /// <param name="waveData">Wave data of the audio recorded for this speech document.</param>
        /// <param name="authorName">Name of the author of this speech document.</param>
        /// <param name="reportingGroupName">Name of the reporting group of this speech document.</param>
        /// <param name="isTelephonyData">Indicates whether provided audio recording data is telephony or microphone recording. PELVOVAN SDK can recognize and convert right telephony or microphone recordings only. If provide telephony data when only microphone recognizer is supported exception will be thrown. Please use <see cref="PELVOVANConfiguration["UseOnlyLicensedTelephonyRecognition"].BoolValue"/> to check whether telephony is supported at all.</param>
        /// <exception cref="PELVOVANUnsupportedDataFormatException">Data provided in <paramref name="waveData"/> is in a format not supported by PELVOVAN.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">Passed data is not supported or <paramref name="waveData"/> is null.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing document.</exception>
        /// <exception cref="PELVOVANParameterOutOfRangeException">Exception <paramref name="isTelephonyData"/> is true when telephony is not supported by chosen runtime port.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="isTelephonyData"/> is not suitable for this recognizer</exception>
        public SpeechDocument(byte[] waveData, string authorName, string reportingGroupName, bool isTelephonyData)
        {
            try
            {
                documentCore = null;
                documentCore = createSpeechDocument(waveData, authorName, reportingGroupName, isTelephonyData);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileCreatingSpeechDoc, x);
                throw;
            }
        }


        /// <summary>
        /// SpeechDocument constructor.
        /// </summary>
        /// <param name="waveFilePath">Wave file path of the audio recorded for this speech document.</param>
        /// <param name="authorName">Name of the author of this speech document.</param>
        /// <param name="reportingGroup">Name of the reporting group of this speech document.</param>
        /// <param name="isTelephonyFile">Indicates whether provided file is telephony or microphone recording. PELVOVAN SDK can recognize and convert right telephony or microphone recordings only. If provide a telephony file when only microphone recognizer is supported exception will be thrown. Please use <see cref="PELVOVANConfiguration["UseOnlyLicensedTelephonyRecognition"].BoolValue"/> to check whether telephony is supported at all.</param>
        /// <exception cref="PELVOVANUnsupportedDataFormatException">File provided in <paramref name="waveFilePath"/> is in a format not supported by PELVOVAN SDK.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">Passed data is not supported.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">Null  passed.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN SDK internal error, error occured while processing document.</exception>
        /// <exception cref="PELVOVANParameterOutOfRangeException">Exception <paramref name="isTelephonyFile"/> is true when telephony is not supported by chosen runtime port.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="isTelephonyFile"/> is not suitable for this recognizer</exception>
        public SpeechDocument(string waveFilePath, string authorName, string reportingGroup, bool isTelephonyFile)
        {
            try
            {
                documentCore = null;
                byte[] waveData = readWaveDataFromFile(waveFilePath);
                documentCore = createSpeechDocument(waveData, authorName, reportingGroup, isTelephonyFile);
                // add wave file path
                documentCore.Header.ModificationHistory.Current.WaveFilePath = waveFilePath;
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileCreatingSpeechDoc, x);
                throw;
            }
        }

        internal SpeechDocument(SpeechDocumentCore doc)
        {
            // Keeps its own copy, so later changes to the passed core do not reach this instance.
            this.documentCore = doc.Clone(true);
        }


        /// <summary>
        /// Gets this instance of <see cref="SpeechDocument"/> in a serialized form.
        /// </summary>
        /// <exception cref="PELVOVANInternalErrorException">RSDKSDK object is in wrong state (internal error).</exception>
        public byte[] Data
        {
            get
            {
                PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(AppResources.RSDKAPISpeechDocumentData);
                try
                {
                    // Returns null only when no core is held.
                    if (documentCore != null)
                        return documentCore.Serialize(true);
                    else
                        return null;
                }
                catch (Exception x)
                {
                    PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileGettingSpeechDocData, x);
                    throw;
                }
            }
        }

        /// <summary>
        /// Returns generic information about the document and the sound.
        /// </summary>
        public DocumentInfo Info
        {
            get
            {
                PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(AppResources.RSDKAPISpeechDocumentInfo);

                // Checked before the try, so this NotAllowed exception is not turned into an
                // internal error.
                if (documentCore == null)
                    throw new PELVOVANNotAllowedException(AppResources.ErrCannotObtainInfoFromNewSD, NotAllowedReasons.WrongState);

                try
                {
                    DocumentInfo ret = new DocumentInfo
                    {
                        AudioLength = (long)documentCore.Audio.SoundLength.TotalMilliseconds,
                        AuthorName = documentCore.Header.ModificationHistory.Current.AuthorName,
                        DocumentID = documentCore.Header.DocumentID,
                        Language = documentCore.Header.ModificationHistory.Current.Language.ToString(),
                        ReportingGroupName = documentCore.Header.ModificationHistory.Current.ReportingGroupName,
                        TextLength = documentCore.Header.ModificationHistory.Current.CorrectedTextLength
                    };
                    return ret;
                }
                catch (Exception x)
                {
                    // Any failure while reading the header or audio is reported as an internal
                    // state error.
                    throw new PELVOVANInternalErrorException(AppResources.ErrUnexpectedSDObjState, x);
                }
            }
        }


        /// <summary>
        /// A place to store any string value (eg. some fileID or any similar application-specific ID)
        /// </summary>
        public string CustomString
        {
            get { return documentCore.Header.CustomString; }
            set { documentCore.Header.CustomString = value; }
        }


        /// <summary>
        /// Saves the current instance of <see cref="SpeechDocument"/> to specified file.
        /// </summary>
        /// <param name="path">Path to save speech document to.</param>
        /// <exception cref="IOException"><paramref name="path"/> is null or directory (at least one of directories in <paramref name="path"/> does not exist</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">null  passed.</exception>
        public void Save(string path)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(AppResources.RSDKAPISpeechDocumentSave, path));
            try
            {
                // IOException reaches the caller as is. Every other failure is wrapped as an
                // internal error.
                documentCore.Serialize(path, true, false);
            }
            catch (IOException x)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(AppResources.ErrIOExceptionWritingToFile, path, x.Message), x);
                throw;
            }
            catch (Exception x)
            {
                throw new PELVOVANInternalErrorException(string.Format(AppResources.ErrIOExceptionWritingToFile, path, x.Message), x);
            }
        }


        /// <summary>
        /// Enumerates the instance of <see cref="DocumentFieldInfoEnumerator"/> with all <see cref="DocumentFieldInfo"/> objects of this document.
        /// </summary>
        /// <returns>Returns an enumerator, which enumerates all <see cref="DocumentFieldInfo"/> objects.</returns>
        public DocumentFieldInfoEnumerator EnumDocumentFields()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(AppResources.RSDKAPISpeechDocumentEnumDocFields);

            try
            {
                List<DocumentFieldInfo> lst = new List<DocumentFieldInfo>();
                foreach (SubDocument doc in documentCore.SubDocuments)
                {
                    // A field without formatted data is reported as UTF8, because only its plain
                    // Text can be exported.
                    SpeechDocumentExportFormats format = (doc.FormattedData != null) ? (
                        (SpeechDocumentExportFormats)SpeechDocumentCore.GetFormattedDataFormat(doc.FormattedData)) : (
                        SpeechDocumentExportFormats.UTF8);
                    lst.Add(new DocumentFieldInfo { Name = doc.Name, DataFormat = format });
                }

                return new DocumentFieldInfoEnumerator(lst);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrEnumDocFieldsFailed, x);
                throw;
            }
        }


        /// <summary>
        /// Extracts the sound file (wave file) from this speech document.
        /// </summary>
        /// <param name="path">The target path.</param>
        /// <exception cref="PELVOVANUnsupportedDataFormatException">Underlying wave data can not be decoded (compressed by an unsupported codec).</exception>
        /// <exception cref="IOException"><paramref name="path" /> is null or a directory (at least one of directories in <paramref name="path" /> does not exist).</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">null  passed.</exception>
        public void ExtractSound(string path)
        {
            this.ExtractSound(path, SupportedAudioFormats.PELVOVANSpeex);
        }


        /// <summary>
        /// Extracts the sound file (WAVE file) from this speech document.
        /// </summary>
        /// <param name="path">The target path.</param>
        /// <param name="audioFormat">Format of audio file that's to be extracted. Currently PELVOVAN supported and Wave formats are supported.</param>
        /// <exception cref="PELVOVANUnsupportedDataFormatException">Underlying wave data can not be decoded (compressed by an unsupported codec).</exception>
        /// <exception cref="IOException"><paramref name="path" /> is null or a directory (at least one of directories in <paramref name="path" /> does not exist).</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">null  passed.</exception>
        public void ExtractSound(string path, SupportedAudioFormats audioFormat)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(AppResources.RSDKAPISpeechDocumentExtractSound, path, audioFormat));
            try
            {
                byte[] wavetowrite = ExtractSound(audioFormat);
                File.WriteAllBytes(path, wavetowrite);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileExtractingSoundFromSD, x);
                throw;
            }
        }


        /// <summary>
        /// Extracts the sound file (wave file) from this speech document.
        /// </summary>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">null  passed.</exception>
        /// <returns>Sound present in this speech document.</returns>
        public byte[] ExtractSound()
        {
            return ExtractSound(SupportedAudioFormats.PELVOVANSpeex);
        }


        /// <summary>
        /// Extracts the sound file (WAVE file) from this speech document.
        /// </summary>
        /// <param name="audioFormat">Format of audio file that's to be extracted. Currently PELVOVAN supported and Wave formats are supported.</param>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">null  passed.</exception>
        /// <returns>Sound present in this speech document.</returns>
        public byte[] ExtractSound(SupportedAudioFormats audioFormat)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(AppResources.RSDKAPISpeechDocumentGrabSoundData, audioFormat));
            try
            {
                if (documentCore.Audio != null)
                {
                    // Any request other than Speex is treated as a request for PCM.
                    if (audioFormat == SupportedAudioFormats.PELVOVANSpeex)
                    {
                        if (documentCore.Audio.Format.Encoding == WaveFormatEncoding.Extensible)
                            return documentCore.Audio.Serialize();
                        else
                        {
                            // copy SpeechDocumentAudio
                            var doc = new SpeechDocumentAudio(documentCore.Audio);
                            doc.Encode(WaveFormatEncoding.Extensible);
                            return doc.Serialize();
                        }
                    }
                    else
                        if (documentCore.Audio.Format.Encoding != WaveFormatEncoding.Pcm)
                        {
                            var doc = new SpeechDocumentAudio(documentCore.Audio);
                            doc.Decode();
                            return doc.Serialize();
                        }
                        else
                        {
                            return documentCore.Audio.Serialize();
                        }
                }
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileExtractingSoundFromSD, x);
                throw;
            }

            // Reached only when the document has no audio. It sits outside the try, so this case
            // is not logged as an extraction error.
            throw new PELVOVANNotAllowedException(AppResources.ErrCannotGetSoundFromNewSD, NotAllowedReasons.WrongUsage);
        }


        /// <summary>
        /// Extracts the formatted text data from the specified field.
        /// </summary>
        /// <param name="documentFieldName">Name of the document field.</param>
        /// <returns>Contents of the selected document field.</returns>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="documentFieldName" /> not found in speech document or is null.</exception>
        public byte[] ExtractTextDocument(string documentFieldName)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(String.Format(AppResources.RSDKAPISpeechDocumentExtractTextData, documentFieldName));
            byte[] formatted_data = null;
            try
            {
                // Any failure of the lookup, a null name included, is reported as an out-of-range
                // argument. The original exception is not passed on.
                formatted_data = documentCore.GetSubDocument(documentFieldName).FormattedData;
            }
            catch
            {
                PELVOVANContainer.CurrentLog.Error(String.Format(AppResources.ErrSubDocNotFound, documentFieldName));
                throw new PELVOVANInvalidArgumentException(documentFieldName, InvalidArgumentExceptionReasons.OutOfRange);
            }
            // A field with no formatted data yields null. The path overload then passes null to
            // File.WriteAllBytes, which throws ArgumentNullException, and that is rethrown as an
            // internal error.
            if (formatted_data != null)
            {
                if (SpeechDocumentCore.GetFormattedDataFormat(formatted_data) == TextControlDataFormats.OpenXML)
                {
                    return ConvertXmlToDoc(formatted_data);
                }
                else
                {
                    byte[] rt = new byte[formatted_data.Length];
                    Buffer.BlockCopy(formatted_data, 0, rt, 0, formatted_data.Length);
                    return rt;
                }
            }
            else
                return null;
        }


        /// <summary>
        /// Extracts the document.
        /// </summary>
        /// <param name="documentFieldName">Name of the document field.</param>
        /// <param name="speechDocumentExportFormat">Format the document will be exported in.</param>
        /// <returns>Bitstream of the extracted document.</returns>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="documentFieldName" /> is invalid or not found in speech document or is null.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">Wrong <paramref name="speechDocumentExportFormat"/>.SpeechDocumentExportFormat of the specified field do not match passed <paramref name="speechDocumentExportFormat"/>.</exception>
        /// <exception cref="PELVOVANNoFormattedTextInDocument">Document has no formatted text, only corrected text</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        public byte[] ExtractTextDocument(string documentFieldName, SpeechDocumentExportFormats speechDocumentExportFormat)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(AppResources.RSDKAPISpeechDocumentExtractDocData, documentFieldName, speechDocumentExportFormat));
            SubDocument subdoc;
            try
            {
                subdoc = documentCore.GetSubDocument(documentFieldName);
            }
            catch (Exception)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(AppResources.ErrDocFieldNotFound, documentFieldName));
                throw new PELVOVANInvalidArgumentException(documentFieldName, InvalidArgumentExceptionReasons.OutOfRange);
            }

            // fill doc data
            byte[] docdata = null;
            // utf8 requested
            if (speechDocumentExportFormat == SpeechDocumentExportFormats.UTF8)
            {
                // adjust text for windows
                string text = subdoc.Text.Replace(Char.ToString('\n'), Environment.NewLine);
                try
                {
                    var enc = Encoding.UTF8;
                    docdata = enc.GetBytes(text);
                }
                catch (Exception x)
                {
                    throw new PELVOVANInternalErrorException(AppResources.ErrWhileCreatingRTFDocument, x);
                }
            }
            // some formatted text requested
            else
            {
                if (subdoc.FormattedData == null)
                    throw new PELVOVANNoFormattedTextInDocument(this.Info.DocumentID,
                                                            AppResources.ErrSubDocumentHasNoFormattedText);
                var format = SpeechDocumentCore.GetFormattedDataFormat(subdoc.FormattedData);
                // Compares by numeric value. This relies on SpeechDocumentExportFormats and
                // TextControlDataFormats sharing the same values for the same format, as the cast
                // in EnumDocumentFields does too.
                if (((int)format) != ((int)speechDocumentExportFormat))
                {
                    throw new PELVOVANInvalidArgumentException(AppResources.ErrUnsupportedTextFormat,
                                                           InvalidArgumentExceptionReasons.UnknownObject);
                }
                // OpenXML data is converted to a Word document. Other formats are returned as a
                // copy, so callers cannot change the stored bytes.
                if (format == TextControlDataFormats.OpenXML)
                {
                    docdata = ConvertXmlToDoc(subdoc.FormattedData);
                }
                else
                {
                    docdata = new byte[subdoc.FormattedData.Length];
                    Buffer.BlockCopy(subdoc.FormattedData, 0, docdata, 0, subdoc.FormattedData.Length);
                }
            }
            return docdata;
        }

        /// <summary>
        /// Extracts the document.
        /// </summary>
        /// <param name="documentFieldName">Name of the document field.</param>
        /// <param name="destinationPath">Where to save the extracted file.</param>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="documentFieldName" /> is invalid or not found in speech document or is null.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">Wrong <paramref name="destinationPath"/> null  passed.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        public void ExtractTextDocument(string documentFieldName, string destinationPath)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(String.Format(AppResources.RSDKAPISpeechDocumentExtractTextDataToPath, documentFieldName, destinationPath));
            byte[] extracteddoc = ExtractTextDocument(documentFieldName);
            try
            {
                WriteBytesToFile(destinationPath, extracteddoc);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWriteBytesToFile, x);
                throw;
            }
        }

        /// <summary>
        /// Extracts the document.
        /// </summary>
        /// <param name="documentFieldName">Name of the document field.</param>
        /// <param name="destinationPath">Where to save the extracted file.</param>
        /// <param name="speechDocumentExportFormats">Format to export document as.</param>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="documentFieldName" /> is invalid or not found in speech document or is null.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException">Wrong <paramref name="destinationPath"/> null  passed.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        public void ExtractTextDocument(string documentFieldName, string destinationPath, SpeechDocumentExportFormats speechDocumentExportFormats)
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(AppResources.RSDKAPISpeechDocumentExtractTextDataToPath, documentFieldName, destinationPath, speechDocumentExportFormats));
            byte[] extracteddoc = ExtractTextDocument(documentFieldName, speechDocumentExportFormats);
            try
            {
                WriteBytesToFile(destinationPath, extracteddoc);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWriteBytesToFile, x);
                throw;
            }
        }


        /// <summary>
        /// Retrieves the correction data of the current document: if a resulting speech document is an update of the current instance, it contains only the new data since the last save occurrence, otherwise it is cleared from all correction information.
        /// </summary>
        /// <returns>Correction data of the resulting document</returns>
        /// <exception cref="PELVOVANNotAllowedException">The resulting document is not valid, because some of the underlying formatting information is not compatible with chosen <see cref="FormatConverter"/>.</exception>
        /// <exception cref="PELVOVANInternalErrorException">PELVOVAN internal error, error occured while processing request.</exception>
        /// 
        public byte[] RetrieveCorrectionData()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(AppResources.RSDKAPISpeechDocumentRetrieveCorrectionData);
            // dont work on original doc, might have been loaded as pure
            SpeechDocumentCore doc;
            if (documentCore != null)
            {
                try
                {
                    // Works on a copy so that the RemoveAudio entry added below never reaches this
                    // instance.
                    doc = documentCore.Clone(false);
                }
                catch (Exception)
                {
                    throw new PELVOVANInternalErrorException(AppResources.ErrUnableToCloneSpeechDoc);
                }
                try
                {
                    // Appends a RemoveAudio entry under the current author. MergeCorrectionData
                    // requires this entry as the last one.
                    doc.BeginEditing(
                        documentCore.Header.ModificationHistory.Current.AuthorName,
                        SpeechDocumentEditReason.RemoveAudio,
                        -1,
                        -1);
                    doc.EndEditing(true, null);
                    return doc.Serialize(true);
                }
                catch (Exception x)
                {
                    PELVOVANContainer.CurrentLog.Error(AppResources.ErrWriteBytesToFile, x);
                    throw;
                }
            }
            return null;
        }

        /// <summary>
        /// Gets all the logs and debug logs of a speech document.
        /// </summary>
        /// <param name="logs">All logs appended into Speech Document. The logs are divided upon Editors usage.</param>
        /// <param name="logdebugs">All debug logs appended into Speech Document. The logs are divided upon Editors usage.</param>
        public void GetLogs(out System.Collections.Generic.List<string> logs, out System.Collections.Generic.List<string> logdebugs)
        {
            logs = new System.Collections.Generic.List<string>();
            logdebugs = new System.Collections.Generic.List<string>();
            // Adds one string per history entry that has a log. Entries without one are skipped,
            // so the two lists can differ in length and their positions need not line up.
            foreach (var item in this.documentCore.Header.ModificationHistory)
            {
                if (item.ApplicationLog != null)
                {
                    logs.Add(Encoding.UTF8.GetString(item.ApplicationLog, 0, item.ApplicationLog.Length));
                }
                if (item.ApplicationDebugLog != null)
                {
                    logdebugs.Add(Encoding.UTF8.GetString(item.ApplicationDebugLog, 0, item.ApplicationDebugLog.Length));
                }
            }
        }


        /// <summary>
        /// Creates new speech document and sets the <paramref name="data"/> as a correcton data, that is merged with the current instance of speech document.
        /// </summary>
        /// <param name="data">Correction data.</param>
        /// <returns>New speech document - an update of this document.</returns>
        /// <exception cref="PELVOVANUnsupportedVersionException">It is not possible to merge the instances, because their format is incompatible (version incompatability).</exception>
        /// <exception cref="PELVOVANDocumentIsNotAppropriateException">It is not possible to merge the instances, because <paramref name="data"/> is not an update for the current instance of speech document.</exception>
        /// <exception cref="PELVOVANUnsupportedDataFormatException"><paramref name="data"/> is in format not supported by PELVOVAN Core (perhaps was compressed by different codec than PELVOVAN Core version.</exception>
        /// <exception cref="PELVOVANInvalidArgumentException"><paramref name="data"/> is null or does not contain valid information. May bee thrown when the length of <paramref name="data"/> is non-zero.</exception>
        public SpeechDocument MergeCorrectionData(byte[] data)
        {
            // Correction data is loaded with the same exception mapping used by the constructors.
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(string.Format(AppResources.RSDKAPISpeechDocumentMergeCorrectionData, data.Length));
            //
            // load serenced speech document into new speech document
            var newsd = new SpeechDocumentCore();
            try
            {
                newsd.Deserialize(data);
            }
            catch (PELVOVAN.Internal.Core.Exceptions.PELVOVANUnsupportedVersionException x)
            {
                throw new PELVOVAN.Exceptions.PELVOVANUnsupportedVersionException(x.SupportedVersion, x.ActualVersion);
            }
            catch (SerializationException x)
            {
                PELVOVANContainer.CurrentLog.Warn(AppResources.ErrSDCannotBeCreatedFromData);
                throw new PELVOVANUnsupportedDataFormatException(x);
            }
            catch (Exception x)
            {
                throw new PELVOVANInvalidArgumentException(AppResources.ErrSerializedData, InvalidArgumentExceptionReasons.UnknownObject, x);
            }
            // check GUID
            if (documentCore.Header.DocumentID != newsd.Header.DocumentID)
            {
                throw new PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID,
                                                                AppResources.ErrSDINotAppropriate);
            }


            try
            {
                // first entries have to be same
                //
                var oldEnum = documentCore.Header.ModificationHistory.GetEnumerator();
                var newEnum = newsd.Header.ModificationHistory.GetEnumerator();
                bool moveForNew = true;
                // Walks both modification histories in step. Each entry of this document's history
                // must equal the entry at the same position in the data, and the data must hold at
                // least one entry more. The loop stops when this history runs out, leaving
                // newEnum.Current on the first entry added after it.
                while (moveForNew)
                {
                    if (!newEnum.MoveNext())
                        throw new PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID,
                                                                        AppResources.ErrSDINotAppropriate);

                    // future modification, end of enum
                    if (!oldEnum.MoveNext())
                        moveForNew = false;
                    else
                    {
                        var osupdate = oldEnum.Current;
                        var nsupdate = newEnum.Current;
                        // A null entry in this history is not compared, so it matches any entry at
                        // that position.
                        if (osupdate != null && (!osupdate.Equals(nsupdate)))
                            throw new PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID,
                                                                            AppResources.ErrSDINotAppropriate);
                    }
                }
                bool originalOk = false;
                // The entries added after this history must be either one or more ManualEdit
                // entries closed by a RemoveAudio entry, or a lone RemoveAudio entry. Any other
                // edit reason among them rejects the data as out of order.
                if (newEnum.Current != null && newEnum.Current.EditReason == SpeechDocumentEditReason.ManualEdit)
                {
                    // Skips further ManualEdit entries until the first entry with another reason.
                    // That entry must be RemoveAudio.
                    while (originalOk == false && newEnum.MoveNext())
                    {
                        if (newEnum.Current != null && newEnum.Current.EditReason != SpeechDocumentEditReason.ManualEdit)
                        {
                            if (newEnum.Current.EditReason != SpeechDocumentEditReason.RemoveAudio)
                                throw new
                                    PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID, AppResources.ErrSDINotAppropriateSpeechDocumentOrder);
                            else
                                originalOk = true;
                        }
                    }
                }
                else if (newEnum.Current != null && newEnum.Current.EditReason == SpeechDocumentEditReason.RemoveAudio)
                {
                    originalOk = true;
                }
                else
                    throw new PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID, AppResources.ErrSDINotAppropriateSpeechDocumentOrder);

                // Reached when the ManualEdit run ends without any RemoveAudio entry after it.
                if (!originalOk)
                    throw new PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID, AppResources.ErrSDINotAppropriateSpeechDocumentOrder);
                // RemoveAudio must be the last entry. Anything after it means the data was edited
                // again after it was retrieved.
                if (newEnum.MoveNext())
                {
                    throw new PELVOVANDocumentIsNotAppropriateException(newsd.Header.DocumentID, AppResources.ErrSDINotAppropriate);
                }

                // set audio data and do AddAudio modification
                newsd.BeginEditing(newsd.Header.ModificationHistory.Current.AuthorName, SpeechDocumentEditReason.AddAudio, -1, -1);
                newsd.Audio = documentCore.Audio;
                newsd.EndEditing(true, null);

                // OK return data
                return new SpeechDocument(newsd);
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileExtractingSoundFromSD, x);
                throw;
            }
        }


        /// <summary>
        /// Extracts the SpeechDocument information into a XML document.
        /// </summary>
        /// <returns>XmlDocument object with speech document information.</returns>
        public XmlDocument ExtractSpeechDocumentXmlInfo()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity(AppResources.RSDKAPISpeechDocumentGrabXmlInfo);
            try
            {
                var doc = XmlSpeechDoc.SpeechDocPublicInfoToXmlDocument(documentCore);
                // The statistics are built from the document alone. Every recognizer and profile
                // argument is passed empty.
                var speakerProfiles = new Dictionary<Tuple<string, string>, int>();
                var speakerProfilesVersion = new List<String>();
                var modelType = new List<String>();
                var recognizerType = String.Empty;
                var multipass = false;
                var recognizerProfiles = new Dictionary<Tuple<string, string>, int>();
                var recognizerProfilesVersion = new List<String>();
                var statitisticsItem = new StatisticsItem(documentCore, recognizerType, speakerProfiles, speakerProfilesVersion, String.Empty, multipass, recognizerProfiles, recognizerProfilesVersion, modelType);
                statitisticsItem.ExtractStatistics();
                var statisticsXml = statitisticsItem.GetXmlSubDocument(doc);
                doc.DocumentElement.AppendChild(statisticsXml);
                return doc;
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileExtractingXmlInfoFromSD, x);
                throw;
            }
        }


        /// <summary>
        /// Extracts the SpeechDocument subdocuments information into a XML document.
        /// </summary>
        /// <returns>XmlDocument object with speech document's subdocument information.</returns>
        public XmlDocument ExtractSpeechDocumentSubdocumentsXmlInfo()
        {
            try
            {
                var doc = XmlSpeechDoc.SpeechDocPublicInfoToXmlDocument(documentCore);
                foreach (XmlElement element in XmlSpeechDoc.SpeechDocSubdocumentsInfoToXmlDocument(documentCore))
                {
                    // The elements belong to another XmlDocument and must be imported before they
                    // can be appended; AppendChild rejects a node from a foreign document.
                    var importedNode = doc.ImportNode(element, true);
                    doc.DocumentElement.AppendChild(importedNode);
                }
                return doc;
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Error(AppResources.ErrWhileExtractingXmlInfoFromSD, x);
                throw;
            }
        }


        /// <summary>
        /// sets the corrected text of the speech document
        /// </summary>
        /// <param name="text">Text to be set</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SetCorrectedText(string text)
        {
            documentCore.SetCorrectedText(text, SpeechDocumentEditReason.ManualEdit);
        }


        /// <summary>
        /// Gets the summary of the speech document
        /// </summary>
        /// <returns>SpeechDocumentSummary object containing the summary of the document</returns>
        public SpeechDocumentSummary GetSummary()
        {
            // The summary only copies the eligibility result computed from the modification
            // history.
            var adaptationEligibility = documentCore.Header.ModificationHistory.GetEligiblityForAcousticAdaptation(documentCore.Header.DocumentID);
            var summary = new SpeechDocumentSummary();
            summary.IsMultiAuthor = adaptationEligibility.IsMultiAuthor;
            summary.IsEligibleForAcousticAdaptation = adaptationEligibility.Eligible;
            summary.FirstAuthorName = adaptationEligibility.FirstAuthorName;
            summary.SoundAmountFirstAuthor = adaptationEligibility.SoundAmountFirstAuthor;
            summary.SoundAmountSubSeqAuthors = adaptationEligibility.SoundAmountSubSeqAuthors;
            summary.ContributingAuthors = adaptationEligibility.ContributingAuthors;
            return summary;
        }

        //
        // Methods for testing purposes
        //
        internal SpeechDocumentCore GetInternalSpeechDocument()
        {
            return documentCore;
        }

        internal void TestHelperModifyCurrentModificationHistory(int magic, string propertyname, object newpropertyval)
        {
            // Does nothing unless the magic value matches. Unknown property names are ignored, and
            // a value of the wrong type throws InvalidCastException.
            if (magic == 2018)
            {
                if (String.Compare(propertyname, "Starttime", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.StartDate = (DateTime)newpropertyval;
                }
                else if (String.Compare(propertyname, "Endtime", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.EndDate = (DateTime)newpropertyval;
                }
                else if (String.Compare(propertyname, "AuthorName", StringComparison.InvariantCulture) == 0)
                {
                    // Author, reporting group and their IDs are overwritten in every history
                    // entry. The other properties change only the current entry.
                    foreach (var item in this.documentCore.Header.ModificationHistory)
                    {
                        item.AuthorName = (string)newpropertyval;
                    }
                }
                else if (String.Compare(propertyname, "AuthorID", StringComparison.InvariantCulture) == 0)
                {
                    foreach (var item in this.documentCore.Header.ModificationHistory)
                    {
                        item.AuthorId = (Guid)newpropertyval;
                    }
                }
                else if (String.Compare(propertyname, "RecognizerName", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.RecognizerName = (string)newpropertyval;
                }
                else if (String.Compare(propertyname, "TopicName", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.TopicName = (string)newpropertyval;
                }
                else if (String.Compare(propertyname, "ReportingGroupName", StringComparison.InvariantCulture) == 0)
                {
                    foreach (var item in this.documentCore.Header.ModificationHistory)
                    {
                        item.ReportingGroupName = (string)newpropertyval;
                    }
                }
                else if (String.Compare(propertyname, "ReportingGroupId", StringComparison.InvariantCulture) == 0)
                {
                    foreach (var item in this.documentCore.Header.ModificationHistory)
                    {
                        item.ReportingGroupId = (Guid)newpropertyval;
                    }
                }
                else if (String.Compare(propertyname, "Language", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.Language = (SRLanguage)newpropertyval;
                }
                else if (String.Compare(propertyname, "AudioInputDeviceType", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.AudioInputDeviceType = (InputDeviceType)newpropertyval;
                }
                else if (String.Compare(propertyname, "Grammars", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.Grammars = (List<String>)newpropertyval;
                }
                else if (String.Compare(propertyname, "UsedTextBlocks", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UsedTextBlocks = (List<Guid>)newpropertyval;
                }
                else if (String.Compare(propertyname, "AudioLength", StringComparison.InvariantCulture) == 0)
                {
                    // Expects a boxed int, not a long. A boxed long fails this cast.
                    this.documentCore.Header.ModificationHistory.Current.AudioLength = (long)((int)newpropertyval);
                }
                else if (String.Compare(propertyname, "CorrectedTextLength", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.CorrectedTextLength = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "EditReason", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.EditReason = (SpeechDocumentEditReason)newpropertyval;
                }
                else if (String.Compare(propertyname, "UnrecognizableAudioEvents", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.InterferenceEventsCount = (Queue<SpeechInterferenceType>)newpropertyval;
                }
                else if (String.Compare(propertyname, "FalseRecognizedAudioEventsCount", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.FalseRecognitionEventsCount = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "ActiveSessionVolume", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.ActiveSessionVolume = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "ActiveSessionSNR", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.ActiveSessionSNR = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "ActiveSessionAcousticModelAdaptedAmountSeconds", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.ActiveSessionAcousticModelAdaptedAmountSeconds = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "ActiveRecordingDeviceName", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.ActiveRecordingDeviceName = (string)newpropertyval;
                }
                else if (String.Compare(propertyname, "ActivePlaybackDeviceName", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.ActivePlaybackDeviceName = (string)newpropertyval;
                }
                else if (String.Compare(propertyname, "RecordingAudioEndpointVolumeInfo", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.RecordingAudioEndpointVolumeInfo = (string)newpropertyval;
                }
                else if (String.Compare(propertyname, "PlaybackAudioEndpointVolumeInfo", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.PlaybackAudioEndpointVolumeInfo = (string)newpropertyval;
                }
                else if (String.Compare(propertyname, "UnhandledUnknownWordCount", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UnhandledUnknownWordCount = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "UnknownWordsFoundInSD", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UnknownWordsFoundInSD = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "UnknownWordsFoundInSD", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UnknownWordsFoundInSD = (int)newpropertyval;
                }
                else if (String.Compare(propertyname, "AuthorGender", StringComparison.InvariantCulture) == 0)
                {
                    // Expects the gender name as a string, parsed by Enum.Parse, which throws on
                    // an unknown name.
                    this.documentCore.Header.ModificationHistory.Current.AuthorGender = (UserGender)Enum.Parse(typeof(UserGender), (string)newpropertyval);
                }
                else if (String.Compare(propertyname, "EditDistance", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.EditDistance = (int)newpropertyval;
                }
            }
        }

        internal void TestHelperModifyHeader(int magic, string propertyname, object newpropertyval)
        {
            if (magic == 2018)
            {
                // These checks are separate ifs, not an else chain, so every matching name is
                // applied.
                if (String.Compare(propertyname, "DocumentID", StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.DocumentID = (Guid)newpropertyval;
                }
                if (String.Compare(propertyname, AppResources.TestIntUnhandledUnknownWordCount, StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UnhandledUnknownWordCount = (int)newpropertyval;
                }
                if (String.Compare(propertyname, AppResources.TestIntUnknownWordsFoundInSD, StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UnknownWordsFoundInSD = (int)newpropertyval;
                }
                if (String.Compare(propertyname, AppResources.TestIntUnknownWordsFoundInSD, StringComparison.InvariantCulture) == 0)
                {
                    this.documentCore.Header.ModificationHistory.Current.UnknownWordsFoundInSD = (int)newpropertyval;
                }
            }
        }


        internal void GetInternalObject(int object_id, ref object returnobj)
        {
            // Any other ID clears the reference.
            if (object_id != 894289)
            {
                returnobj = null;
                return;
            }
            if (returnobj == null)
            {
                return;
            }
            var retobj = returnobj as InternalSpeechDocumentObject;
            // Fills the object only if it is an InternalSpeechDocumentObject with the expected
            // marker value. In every other case it is left unchanged.
            if (retobj == null || retobj.MagicValue != 42029)
            {
                return;
            }
            // Resets the marker, so the same object is filled only once.
            retobj.MagicValue = 0;
            retobj.SubDocumentsCount = documentCore.SubDocuments.Count;
            returnobj = retobj;
        }

        #region Helpers

        private static SpeechDocumentCore createSpeechDocument(byte[] waveData, string authorName, string reportingGroupName, bool isTelephonyData)
        {
            SpeechDocumentAudio wave;
            try
            {
                // Any failure to parse the wave data is reported as an unsupported format, without
                // the original exception.
                wave = new SpeechDocumentAudio(waveData);
            }
            catch (Exception)
            {
                PELVOVANContainer.CurrentLog.Warn(AppResources.ErrCannotConvertToAudioData);
                throw new PELVOVANUnsupportedDataFormatException(null);
            }

            SpeechDocumentCore doc = new SpeechDocumentCore();
            // Opens the first history entry. The reporting group, audio format and device type
            // below are written into this entry.
            doc.BeginEditing(authorName, SpeechDocumentEditReason.RecognitionInProgress, -1, -1);
            doc.Header.ModificationHistory.Current.ReportingGroupName = reportingGroupName;
            // Records the incoming format before any re-encoding. For example, 16000 Hz 16-bit PCM
            // gives "Pcm_16000_16".
            doc.Header.ModificationHistory.Current.AudioFormat = string.Format("{0}_{1}_{2}", wave.Format.Encoding, wave.Format.SampleRate, wave.Format.BitsPerSample);

            // The sample rate alone decides the device type. 16000 Hz and above counts as
            // microphone audio, and asking for telephony there throws. Below 16000 Hz, for example
            // 8000 Hz, the flag picks Telephony when true and TelephonyAtNarrowband when false.
            if (wave.Format.SampleRate >= 16000)
            {
                if (isTelephonyData)
                {
                    PELVOVANContainer.CurrentLog.Warn(AppResources.ErrExpectedTelephonyRecForMicrophoneRec);
                    throw new PELVOVANUnsupportedDataFormatException(null);
                }
                doc.Header.ModificationHistory.Current.AudioInputDeviceType = InputDeviceType.Microphone;
            }
            else
            {
                if (isTelephonyData)
                {
                    doc.Header.ModificationHistory.Current.AudioInputDeviceType = InputDeviceType.Telephony;
                }
                else
                {
                    doc.Header.ModificationHistory.Current.AudioInputDeviceType = InputDeviceType.TelephonyAtNarrowband;
                }
            }

            // Stored audio follows the UseSpeex setting. PCM is encoded when it is on, and Speex
            // is decoded when it is off. Any other encoding is kept as given.
            if (PELVOVAN.Internal.Common.Configuration.Core.UseSpeex && wave.Format.Encoding == WaveFormatEncoding.Pcm)
            {
                wave.Encode(WaveFormatEncoding.Extensible);
            }
            else if (!PELVOVAN.Internal.Common.Configuration.Core.UseSpeex && wave.Format.Encoding == WaveFormatEncoding.Extensible)
            {
                wave.Decode();
            }

            try
            {
                // Assigning the audio can fail on an unknown codec. That failure is reported as an
                // unsupported data format.
                doc.Audio = wave;
            }
            catch (PELVOVANAudioFormatException)
            {
                PELVOVANContainer.CurrentLog.Warn(AppResources.ErrUnkRSDKCODECInWave);
                throw new PELVOVANUnsupportedDataFormatException(null);
            }

            try
            {
                // The supported-format check runs on the already converted audio, after it has
                // been attached.
                wave.CheckPELVOVANSupportedFormat();
            }
            catch (Exception x)
            {
                PELVOVANContainer.CurrentLog.Warn(AppResources.ErrUnsupportedWaveFormat);
                throw new PELVOVANUnsupportedDataFormatException(x);
            }
            // Closes the RecognitionInProgress entry opened above. On every throw in between, the
            // document is dropped and never returned.
            doc.EndEditing(true, null);
            return doc;
        }


        private static void WriteBytesToFile(string filename, byte[] extracteddoc)
        {
            string message = String.Format(AppResources.ErrCouldNotWriteDataToFile, filename);

            // IOException is passed on unchanged after logging. Any other failure, such as null
            // data, becomes an internal error.
            try
            {
                File.WriteAllBytes(filename, extracteddoc);
            }
            catch (IOException)
            {
                PELVOVANContainer.CurrentLog.Error(message);
                throw;
            }
            catch (Exception x)
            {
                throw new PELVOVANInternalErrorException(message, x);
            }
        }


        private static byte[] readWaveDataFromFile(string path)
        {
            // Same split as for writing: IOException passes through, and anything else becomes an
            // internal error.
            try
            {
                byte[] ret = File.ReadAllBytes(path);
                return ret;
            }
            catch (IOException x)
            {
                PELVOVANContainer.CurrentLog.Error(string.Format(AppResources.ErrCouldNotReadWaveDataFromFile, path), x);
                throw;
            }
            catch (Exception x)
            {
                throw new PELVOVANInternalErrorException(String.Format(AppResources.ErrCouldNotReadWaveDataFromFile, path), x);
            }
        }


        private static SpeechDocumentCore deserializeDocument(byte[] data)
        {
            var ret = new SpeechDocumentCore();
            // Internal version errors are mapped to the public exception type of the same name.
            // Serialization failures mean an unsupported format, and any other failure means
            // invalid data.
            try
            {
                ret.Deserialize(data);
            }
            catch (PELVOVAN.Internal.Core.Exceptions.PELVOVANUnsupportedVersionException x)
            {
                throw new PELVOVAN.Exceptions.PELVOVANUnsupportedVersionException(x.SupportedVersion, x.ActualVersion);
            }
            catch (SerializationException x)
            {
                PELVOVANContainer.CurrentLog.Warn(AppResources.ErrSDCannotBeCreatedFromData);
                throw new PELVOVANUnsupportedDataFormatException(x);
            }
            catch (Exception x)
            {
                throw new PELVOVANInvalidArgumentException(AppResources.ErrSerializedData, InvalidArgumentExceptionReasons.UnknownObject, x);
            }

            // A document whose latest entry is RemoveAudio is correction data, not a full speech
            // document. It is refused here and can only be used through MergeCorrectionData.
            if (ret.Header.ModificationHistory.Current != null && ret.Header.ModificationHistory.Current.EditReason == SpeechDocumentEditReason.RemoveAudio)
            {
                throw new PELVOVANInvalidArgumentException(AppResources.ErrSerializedData, InvalidArgumentExceptionReasons.UnsupportedType);
            }
            return ret;
        }

        private static SpeechDocumentCore deserializeDocument(string path)
        {
            var ret = new SpeechDocumentCore();
            try
            {
                ret.Deserialize(path);
            }
            catch (PELVOVAN.Internal.Core.Exceptions.PELVOVANUnsupportedVersionException x)
            {
                throw new PELVOVAN.Exceptions.PELVOVANUnsupportedVersionException(x.SupportedVersion, x.ActualVersion);
            }
            catch (SerializationException x)
            {
                PELVOVANContainer.CurrentLog.Warn(AppResources.ErrSDCannotBeCreatedFromData);
                throw new PELVOVANUnsupportedDataFormatException(x);
            }
            catch (Exception x)
            {
                throw new PELVOVANInvalidArgumentException(AppResources.ErrSerializedData, InvalidArgumentExceptionReasons.UnknownObject, x);
            }

            // Same rule as for byte data: correction data cannot be loaded as a document on its
            // own.
            if (ret.Header.ModificationHistory.Current != null && ret.Header.ModificationHistory.Current.EditReason == SpeechDocumentEditReason.RemoveAudio)
            {
                throw new PELVOVANInvalidArgumentException(AppResources.ErrSerializedData, InvalidArgumentExceptionReasons.UnsupportedType);
            }
            return ret;
        }

        /// <summary>
        /// Converts the xml file to word document
        /// </summary>
        /// <param name="xmldoc">byte stream of the xml file</param>
        /// <returns>byte stream of the converted doc file</returns>
        private static byte[] ConvertXmlToDoc(byte[] xmldoc)
        {
            // Word reads and writes files only, so the XML is staged in a temporary file. The same
            // file receives the converted result and is removed when the using block ends.
            using (TemporaryFile src = new TemporaryFile("dot", KnownTemporaryDirectories.PelvovanApi.ToString()))
            {
                File.WriteAllBytes(src.FullName, xmldoc);

                // Starts a hidden Word instance from its COM class ID, which needs Word installed
                // on this machine.
                WordApp word = (WordApp)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("000209FF-0000-0000-C000-000000000046")));
                word.Visible = false;

                WordApplication wordApp = word as WordApplication;

                WordDocuments wordDocs = wordApp.Documents;
                WordDocument wordDoc =
                    wordDocs.Open(src.FullName.ToString(), Format: WordWdOpenFormat.wdOpenFormatXML);
                foreach (WordField field in wordDoc.Fields)
                {
                    // Matches any field whose code contains "TOC". A field whose result equals the
                    // AutomaticTable resource text is deleted. Any other such field is unlinked,
                    // keeping its current text as plain content.
                    if (field.Code.Text.Contains("TOC"))
                    {
                        string text = field.Result.Text;
                        if (text != AppResources.AutomaticTable)
                        {
                            field.Unlink();
                        }
                        else
                        {
                            field.Delete();
                        }
                    }
                }

                // Overwrites the staged XML with the default Word format. The close below then
                // skips saving, so the saved file is not replaced.
                wordDoc.SaveAs(src.FullName.ToString(), WordWdSaveFormat.wdFormatDocumentDefault);
                wordDoc.Close(Microsoft.Office.Interop.Word.WdSaveOptions.wdDoNotSaveChanges);
                // Releases the COM references and quits Word, so no hidden instance stays running
                // after the conversion.
                System.Runtime.InteropServices.Marshal.ReleaseComObject(wordDocs);
                wordDocs = null;
                wordApp.Quit(false);
                System.Runtime.InteropServices.Marshal.ReleaseComObject(word);
                word = null;
                // Read only after Word has closed the document and quit.
                return File.ReadAllBytes(src.FullName);
            }
        }

        #endregion
    }
}
