using System.Collections.Generic;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    class SpeechRecognitionPackageCollection 
        : PackageCollection<SpeechRecognitionPackage>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        public SpeechRecognitionPackageCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public SpeechRecognitionPackageCollection(int capacity)
            : base(capacity)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public SpeechRecognitionPackageCollection(IEnumerable<SpeechRecognitionPackage> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

    }
}
