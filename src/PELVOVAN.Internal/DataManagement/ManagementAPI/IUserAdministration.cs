using PELVOVAN.CentralRepository;
using Ionic.Zip;
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.SapiBlobs;
using PELVOVAN.Internal.Common.Utils;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.PersistenceContracts;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Xml;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of the users of the central repository (see UserAdministration).
    /// </summary>
    internal interface IUserAdministration
    {
        UserCollection GetUsers();
        void CreateUser(User user, string password);
        void CreateUser(User user, byte[] passwordShadow);
        void RemoveUser(string logonName);
        AuthenticationResult AuthenticateUser(string logonName, string password, out User user);
        void ChangePassword(string logonName, string newClearTextPassword);
        User GetUser(string logonName);
        bool UserExists(string logonName);
        void UpdateUser(User user);
        void AssignAcousticModel(string logonName, SRLanguage language, InputDeviceType deviceType);
        void UnassignAcousticModel(string logonName, SRLanguage language, InputDeviceType deviceType);
        AcousticProfileCollection GetAcousticModelAssignmentsForUser(string logonName);
        void ExportAcousticModel(Stream outputStream, User user, AcousticProfile profile);
        void QueryExportedAcousticModel(Stream inputStream, out User user, out AcousticProfile profile);
        void ImportAcousticModel(string logonName, Stream inputStream);
    }
}
