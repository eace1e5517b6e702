using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.ApplicationAPI
{
	/// <summary>
	/// The registry names and lock messages of the phonetic application lexicon registration.
	/// </summary>
	public partial class RegisteredPhoneticAppLex
	{
		// The three locks share the one global mutex; these are their lock messages.
		private const string mutexName = "CheckForLeftoverPhoneticApplex";
		private const string registerMutexName = "RegisterPhoneticApplex";
		private const string unregisterMutexName = "UnRegisterPhoneticApplex";

		/// <summary>
		/// The speech engine's category of application lexicons; one subkey per registered applex.
		/// </summary>
		private const string REGISTRYKEY_NAME_ROOTCATEGORY = PELVOVANRegKeyPathList.HKEY_LOCAL_MACHINE + @"\SOFTWARE\Microsoft\Speech\AppLexicons\Tokens";

		/// <summary>
		/// Where a leftover's applex path is looked for until it is read from its key.
		/// </summary>
		private const string KeyFullPath = REGISTRYKEY_NAME_ROOTCATEGORY;

		private const string KEYDEF_STRING = PELVOVANRegKeyPathList.RegValueKindString;

		private const string REGISTRYKEY_VALUE_ROOT = "PELVOVAN Phonetic Application Lexicon";
		private const string REGISTRYKEY_VALUE_OWNERINSTANCENAME = "OwnerInstanceName";
		private const string REGISTRYKEY_VALUE_OWNERINSTANCE = "OwnerInstance";
		private const string REGISTRYKEY_VALUE_OWNERGUID = "OwnerGuid";
		private const string OWNERGUID_FORMAT = "{0}_{1}";
		private const string REGISTRYKEY_VALUE_NOOVERWRITE = "NoOverwrite";
		private const string NOOVERWRITE_VALUE = "1";

		/// <summary>
		/// The applex path is kept in the owner instance key itself, where the leftover cleanup reads it.
		/// </summary>
		private const string OWNERINSTANCE_KEY_FORMAT = "{0}";
		private const string REGISTRYKEY_VALUE_APPLEX_FULLPATH = "ApplexFullPath";

		private const string REGISTRYKEY_NAME_LANGUAGE = "Attributes";
		private const string REGISTRYKEY_VALUE_LANGUAGE = "Language";
	}
}
