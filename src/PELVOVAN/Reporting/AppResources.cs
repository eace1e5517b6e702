using System.Globalization;
using System.Resources;

namespace PELVOVAN.Internal.Common.Properties {
    /// <summary>
    /// Strongly typed access to the plain-key strings of the speech document in AppResources.resx.
    /// </summary>
    internal static class AppResources {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager {
            get {
                if (resourceMan == null) {
                    resourceMan = new ResourceManager("PELVOVAN.Reporting.AppResources", typeof(AppResources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string AutomaticTable {
            get { return ResourceManager.GetString("AutomaticTable", Culture); }
        }

        internal static string ErrCannotConvertToAudioData {
            get { return ResourceManager.GetString("ErrCannotConvertToAudioData", Culture); }
        }

        internal static string ErrCannotGetSoundFromNewSD {
            get { return ResourceManager.GetString("ErrCannotGetSoundFromNewSD", Culture); }
        }

        internal static string ErrCannotObtainInfoFromNewSD {
            get { return ResourceManager.GetString("ErrCannotObtainInfoFromNewSD", Culture); }
        }

        internal static string ErrCouldNotReadWaveDataFromFile {
            get { return ResourceManager.GetString("ErrCouldNotReadWaveDataFromFile", Culture); }
        }

        internal static string ErrCouldNotWriteDataToFile {
            get { return ResourceManager.GetString("ErrCouldNotWriteDataToFile", Culture); }
        }

        internal static string ErrDocFieldNotFound {
            get { return ResourceManager.GetString("ErrDocFieldNotFound", Culture); }
        }

        internal static string ErrEnumDocFieldsFailed {
            get { return ResourceManager.GetString("ErrEnumDocFieldsFailed", Culture); }
        }

        internal static string ErrExpectedTelephonyRecForMicrophoneRec {
            get { return ResourceManager.GetString("ErrExpectedTelephonyRecForMicrophoneRec", Culture); }
        }

        internal static string ErrIOExceptionWritingToFile {
            get { return ResourceManager.GetString("ErrIOExceptionWritingToFile", Culture); }
        }

        internal static string ErrSDCannotBeCreatedFromData {
            get { return ResourceManager.GetString("ErrSDCannotBeCreatedFromData", Culture); }
        }

        internal static string ErrSDINotAppropriate {
            get { return ResourceManager.GetString("ErrSDINotAppropriate", Culture); }
        }

        internal static string ErrSDINotAppropriateSpeechDocumentOrder {
            get { return ResourceManager.GetString("ErrSDINotAppropriateSpeechDocumentOrder", Culture); }
        }

        internal static string ErrSerializedData {
            get { return ResourceManager.GetString("ErrSerializedData", Culture); }
        }

        internal static string ErrSubDocNotFound {
            get { return ResourceManager.GetString("ErrSubDocNotFound", Culture); }
        }

        internal static string ErrSubDocumentHasNoFormattedText {
            get { return ResourceManager.GetString("ErrSubDocumentHasNoFormattedText", Culture); }
        }

        internal static string ErrUnableToCloneSpeechDoc {
            get { return ResourceManager.GetString("ErrUnableToCloneSpeechDoc", Culture); }
        }

        internal static string ErrUnexpectedSDObjState {
            get { return ResourceManager.GetString("ErrUnexpectedSDObjState", Culture); }
        }

        internal static string ErrUnkRSDKCODECInWave {
            get { return ResourceManager.GetString("ErrUnkRSDKCODECInWave", Culture); }
        }

        internal static string ErrUnsupportedTextFormat {
            get { return ResourceManager.GetString("ErrUnsupportedTextFormat", Culture); }
        }

        internal static string ErrUnsupportedWaveFormat {
            get { return ResourceManager.GetString("ErrUnsupportedWaveFormat", Culture); }
        }

        internal static string ErrWhileCreatingRTFDocument {
            get { return ResourceManager.GetString("ErrWhileCreatingRTFDocument", Culture); }
        }

        internal static string ErrWhileCreatingSpeechDoc {
            get { return ResourceManager.GetString("ErrWhileCreatingSpeechDoc", Culture); }
        }

        internal static string ErrWhileCreatingSpeechDocWithPath {
            get { return ResourceManager.GetString("ErrWhileCreatingSpeechDocWithPath", Culture); }
        }

        internal static string ErrWhileExtractingSoundFromSD {
            get { return ResourceManager.GetString("ErrWhileExtractingSoundFromSD", Culture); }
        }

        internal static string ErrWhileExtractingXmlInfoFromSD {
            get { return ResourceManager.GetString("ErrWhileExtractingXmlInfoFromSD", Culture); }
        }

        internal static string ErrWhileGettingSpeechDocData {
            get { return ResourceManager.GetString("ErrWhileGettingSpeechDocData", Culture); }
        }

        internal static string ErrWriteBytesToFile {
            get { return ResourceManager.GetString("ErrWriteBytesToFile", Culture); }
        }

        internal static string RSDKAPISpeechDocumentData {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentData", Culture); }
        }

        internal static string RSDKAPISpeechDocumentEnumDocFields {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentEnumDocFields", Culture); }
        }

        internal static string RSDKAPISpeechDocumentExtractDocData {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentExtractDocData", Culture); }
        }

        internal static string RSDKAPISpeechDocumentExtractSound {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentExtractSound", Culture); }
        }

        internal static string RSDKAPISpeechDocumentExtractTextData {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentExtractTextData", Culture); }
        }

        internal static string RSDKAPISpeechDocumentExtractTextDataToPath {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentExtractTextDataToPath", Culture); }
        }

        internal static string RSDKAPISpeechDocumentGrabSoundData {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentGrabSoundData", Culture); }
        }

        internal static string RSDKAPISpeechDocumentGrabXmlInfo {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentGrabXmlInfo", Culture); }
        }

        internal static string RSDKAPISpeechDocumentInfo {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentInfo", Culture); }
        }

        internal static string RSDKAPISpeechDocumentMergeCorrectionData {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentMergeCorrectionData", Culture); }
        }

        internal static string RSDKAPISpeechDocumentRetrieveCorrectionData {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentRetrieveCorrectionData", Culture); }
        }

        internal static string RSDKAPISpeechDocumentSave {
            get { return ResourceManager.GetString("RSDKAPISpeechDocumentSave", Culture); }
        }

        internal static string TestIntUnhandledUnknownWordCount {
            get { return ResourceManager.GetString("TestIntUnhandledUnknownWordCount", Culture); }
        }

        internal static string TestIntUnknownWordsFoundInSD {
            get { return ResourceManager.GetString("TestIntUnknownWordsFoundInSD", Culture); }
        }
    }
}
