/*
 * Holds acoustic profiles identified by a long id. On top of the id lookups inherited from
 * UniqueObjectCollection, it adds a check for whether any profile matches a given language and
 * input device pair.
 */
using System.Collections.Generic;
using System.Linq;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.DataManagement.Collections
{
    //============================================================================
    class AcousticProfileCollection
        : UniqueObjectCollection<AcousticProfile, long>
    //============================================================================
    {
        //----------------------------------------------------------------------------
        public AcousticProfileCollection()
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public AcousticProfileCollection(IEnumerable<AcousticProfile> collection)
            : base(collection)
        //----------------------------------------------------------------------------
        {
        }

        //----------------------------------------------------------------------------
        public bool Contains(SRLanguage language, InputDeviceType deviceType)
        //----------------------------------------------------------------------------
        {
            // A linear scan that stops at the first profile matching both language and device
            // type, and returns false for an empty collection. It does not report which profile
            // matched or how many did, and it does not prevent two profiles with the same pair.
            return this.Any<AcousticProfile>(x => (x.Language == language && x.DeviceType == deviceType));
        }
    }
}
