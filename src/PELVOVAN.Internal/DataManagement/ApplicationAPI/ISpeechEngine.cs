using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
    /// <summary>
    /// A speech engine instance with its profile (see SpeechEngine).
    /// </summary>
    internal interface ISpeechEngine
    {
        Guid Id { get; }
        string Name { get; }
        long AcousticAdaptationAmountSeconds { get; }
        string ProfileId { get; }
        string EngineId { get; }
        long FinalAdaptedMaterialSeconds { get; }
        bool CheckIfAcousticModelFilesAreLocked(bool exceptionOnError);
        bool CheckIfProfileFilesAreLocked(bool exceptionOnError);
        void StoreInfoToLC(int numCharsOrWords, SpeechResourceFileHandling resourceFileContext);
        string GetGrammarPath();
        void Dispose();
    }
}
