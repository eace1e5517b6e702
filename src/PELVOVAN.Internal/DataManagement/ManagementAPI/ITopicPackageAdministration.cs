using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.IO;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of topic packages (see TopicPackageAdministration).
    /// </summary>
    internal interface ITopicPackageAdministration
    {
        TopicPackage QueryTopicPackage(string topicPackageFileUri);
        Guid InstallTopicPackage(string topicPackageFileUri);
        void UninstallTopicPackage(Guid topicPackageProductGuid);
        TopicPackageCollection GetTopicPackages();
    }
}
