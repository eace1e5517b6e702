using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of backend nodes (see BackendNodeAdministration).
    /// </summary>
    internal interface IBackendNodeAdministration
    {
        BackendNode AddNodeToPELVOVANSystem(BackendActivity a_eActivityFlags);
        void UpdateNode(BackendNode a_oBackendNode);
        bool UpdateNodeAssignmentsUnTouched(BackendNode a_oBackendNode);
        BackendNode GetNode(long a_iId);
        BackendNode GetNode(string a_sComputerName);
        BackendNode GetCurrentNode();
        BackendNodeCollection GetNodes();
        void RemoveNode(BackendNode a_oNode);
        void RemoveNode(string a_sComputerName);
    }
}
