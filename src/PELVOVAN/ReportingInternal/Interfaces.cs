/*
 * Shared reporting types: enums for document state, reporting mode, control items and their
 * statuses, plus internal interfaces for grammar and text block collections and audio endpoints.
 * Grammars and text blocks are identified by the Guid that Add returns, which the activation and
 * removal methods then take.
 */
using System;
using System.Collections.Generic;

// Do not change any namespace. The cs file is shared between the backend and frontend.

namespace PELVOVAN.ReportingInternal
{
    public enum DocumentStates 
    { 
        Finished 
    }

    /// <summary>
    /// Values are implicit ordinals, so appending a member, as with FrontendRemoteRecognition,
    /// keeps the numbers of earlier members.
    /// </summary>
    public enum ReportingModes 
    { 
        FrontendRecognition, 
        DigitalDictation, 
        Correction,
		FrontendRemoteRecognition
    }

    /// <summary>
    /// None is 0 and All is last; inserting a member shifts All and every member after it.
    /// </summary>
    public enum ReportingControlItemType
    {
        None,
        RecordButton,
        PlayButton,
        StopButton,
        HomeButton,
        RewindButton,
        FastForwardButton,
        AudioLevelMeter,
        AudioPositionIndicator,
        AudioQualityIndicator,
        SyncAudioToTextButton,
        SyncTextToAudioButton,
        ConfigureMicrophoneButton,
        ReportingGroupPicker,
        CutFromToButton,
        NextFieldButton,
        PrevFieldButton,
        All
    }

    public enum ReportingControlItemStatus
    {
        ToggleButtonPressed,
        ToggleButtonReleased,
        RequestingUpdate
    }

    namespace Interfaces
    {
        interface IReportingGrammarCollection
        {
            List<GrammarItem> Content { get; }
            void Activate(Guid grammarId, bool isActivated);
            /// <summary>
            /// The returned Guid is the handle later passed to Activate and Remove.
            /// </summary>
            Guid Add(byte[] data);
            Guid Add(byte[] data, string uniqueGrammarName);
            void Remove(Guid grammarId);
        }

        interface IReportingTextBlockCollection
        {
            List<TextBlockCommand> Content { get; }
            /// <summary>
            /// One call carries both the Guids to turn off and those to turn on.
            /// </summary>
            void ChangeActivation(IEnumerable<Guid> guidsToDeactivate, IEnumerable<Guid> guidsToActivate);
            Guid Add(string textBlockName, List<string> numberedAnchorNames, byte[] data, Guid grammarElementId, long scriptStartOffset);
            void Remove(IEnumerable<Guid> guids);
            /// <summary>
            /// The format of the returned bytes comes back through the out parameter.
            /// </summary>
            byte[] GetTextBlockContent(string uniqueTextBlockName, out string format);
        }

        interface IAudioEndpointInternal
        {
            string Name { get; }
            string Description { get; }
            AudioFormatInternal Format { get; }
        }
    }
}
