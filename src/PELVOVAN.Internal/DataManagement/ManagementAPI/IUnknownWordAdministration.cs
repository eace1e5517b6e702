using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Core.Exceptions;
using PELVOVAN.Internal.Core.Helpers;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;
using System;

namespace PELVOVAN.Internal.DataManagement.ManagementAPI
{
    /// <summary>
    /// Administration of the unknown words of reporting groups (see UnknownWordAdministration).
    /// </summary>
    internal interface IUnknownWordAdministration
    {
        UnknownWordCollection GetUnknownWords(bool loadOccurrences);
        UnknownWordCollection GetUnknownWords(ReportingGroup reportingGroup, bool loadOccurrences);
        UnknownWordCollection GetUnknownWords(long reportingGroupID, bool loadOccurrences);
        UnknownWordCollection GetUnknownWords(ReportingGroup reportingGroup, UnknownWordStatus status, bool loadOccurrences);
        UnknownWordCollection GetUnknownWords(long reportingGroupID, UnknownWordStatus status, bool loadOccurrences);
        UnknownWordOccurrenceCollection GetUnknownWordOccurrences(UnknownWord unknownWord);
        void AddUnknownWords(long userId, long reportingGroupId, Guid speechDocumentId, System.Collections.Generic.IEnumerable<PELVOVAN.Internal.Core.DataTransferObjects.UnknownWordOccurrence> unknownWords);
        void UpdateUnknownWord(UnknownWord word);
        void MarkToAdd(UnknownWord word);
        void MarkToIgnore(UnknownWord word);
        void DeleteUnknownWordFromDB(UnknownWord word);
    }
}
