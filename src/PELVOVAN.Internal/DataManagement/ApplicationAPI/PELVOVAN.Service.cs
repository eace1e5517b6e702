/*
 * Declares a disposable contract that builds a speech engine from user, input device, reporting
 * group, audio device and profile settings, and finds an existing engine by file Guid.
 */
using PELVOVAN.Internal.Common;
using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    internal interface ISapiManagement : IDisposable
    {
        /// <summary>
        /// forSpecificTranscription defaults to false when callers omit it.
        /// </summary>
        ISpeechEngine BuildUpSAPIProfileAndEngine(PELVOVAN.Internal.DataManagement.SharedClasses.User user, InputDeviceType inputDevice, PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup reportingGroup, PELVOVAN.Internal.Core.AudioDevice newDevice, ProfileType profileType, bool forSpecificTranscription = false);

        ISpeechEngine GetSpeechEngine(Guid associatedFileId);

        void CleanupEnvironments(int tryTimes);
    }
}
