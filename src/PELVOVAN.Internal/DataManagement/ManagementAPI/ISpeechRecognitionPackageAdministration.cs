using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.Serialization.Json;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of speech recognition packages (see SpeechRecognitionPackageAdministration).
    /// </summary>
    internal interface ISpeechRecognitionPackageAdministration
    {
        SpeechRecognitionPackage QuerySpeechRecognitionPackage(string packagePath);
        Guid InstallSpeechRecognitionPackage(string packagePath);
        void UninstallSpeechRecognitionPackage(Guid speechRecognitionPackageId);
        SpeechRecognitionPackageCollection GetSpeechRecognitionPackages();
    }
}
