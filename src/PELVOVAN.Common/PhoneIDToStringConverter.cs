/*
 * Delegate with the same signature as IPhoneticLexicon.PhoneID2String.
 */
namespace PELVOVAN.Common
{
    public delegate string PhoneIDToStringConverter(ushort langID, ushort alphabet, string phoneID);
}
