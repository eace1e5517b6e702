/*
 * Contract that builds an application lexicon from lexicon entries for a language ID, with or
 * without a given name, and turns phone IDs into strings.
 */
using System.Collections.Generic;

namespace PELVOVAN.Common
{
    public interface IPhoneticLexicon
    {
        string CreatePhoneticAppLex(List<LexiconEntry> lexiconEntries, ushort langID, string applexName);

        string CreatePhoneticAppLex(List<LexiconEntry> lexiconEntries, ushort langID);

        string PhoneID2String(ushort langID, ushort alphabet, string phoneID);
    }
}
