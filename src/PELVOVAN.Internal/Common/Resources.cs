namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// The texts and symbols of the Common folder: those of the expression evaluator, and the
    /// common messages (<see cref="CommonResources"/>).
    /// </summary>
    internal static class Resources
    {
        public const string ListSeparator = ",";
        public const string BracketOpening = "(";
        public const string BracketClosing = ")";
        public const string ParameterOperands = "operands";
        public const string ComparedValue1 = "value1";
        public const string ComparedValue2 = "value2";
        public const string InvalidNumberOfParameters = "Invalid number of parameters.";
        public const string ErrParameterNotSet1 = "The first parameter is not set.";
        public const string ErrParameterNotSet2 = "The second parameter is not set.";
        public const string ErrParameterNotSet3 = "The third parameter is not set.";
        public const string ErrUnsupportedTypeForCalculation = "Unsupported type for calculation: {0}";
        public const string ErrUnsupportedTypeForCoersion = "Unsupported type for coercion: {0}";
        public const string ErrInvalidOperator = "Invalid operator at position {0}: '{1}'.";
        public const string ErrInvalidComparedValue = "Invalid value to compare: ";
        public const string ErrInvalidTypesForComparison = "Invalid types for comparison: ";
        public const string ErrDuplicateVariableName = "Duplicate variable name '{0}'.";
        public const string ExcVariableAttributeConflict = "Variable attributes conflict.";
        public const string ExcInvalidVariableIdentifier = "Invalid variable identifier at position {0}: '{1}'.";
        public const string ExcInvalidRuleIdentifier = "Invalid rule identifier at position {0}: '{1}'.";
        public const string ExcInvalidOperatorIdentifier = "Invalid operator identifier at position {0}: '{1}'.";
        public const string ExcParenthesesNestingError = "Parentheses nesting error at position {0}.";

        /// <summary>
        /// The common messages.
        /// </summary>
        internal static class CommonResources
        {
            public const string EncryptedStringCannotBeNull = "The string to encrypt or decrypt cannot be null.";
            public const string StringEncryptionKeyIsNull = "The encryption key cannot be null.";
            public const string StringEncryptionInvalidFormat = "The encrypted string has an invalid format.";
            public const string PathCannotBeEmpty = "path";
            public const string CustomRegistryKeyCtorArgumentNullForRegKeyFormat = "The registry key path cannot be empty: '{0}'.";
            public const string CustomRegistryKeyCtorSecurityExceptionForRegKeyFormat = "No permission to open the registry key '{0}'.";
            public const string CustomRegistryKeyCtorErrorForRegKeyFormat = "The registry key '{0}' cannot be opened.";
            public const string DeviceSubKeysNotOpenFormat = "The device sub keys of '{0}' cannot be opened.";
            public const string FoundingDeviceVolumeErrorFormat = "Error finding the device volume of '{0}' under '{1}'.";
            public const string RegKeyMustBeOpenBeforeGetValue = "The registry key must be open before a value is read.";
            public const string CustomRegistryKeyPathExceptionMessage = "The registry value name contains a path.";
            public const string CustomRegistryKeyValueExceptionMessage = "The registry value is not valid.";
            public const string CustomRegistryKeyCannotBeUnknown = "The registry value kind cannot be Unknown.";
            public const string CustomRegistryKeyKindName = "kind";
            public const string CustomRegistryKeyMultiStringDelimiterNotFound = "The multi-string value has no delimiter.";
            public const string CustomRegistryKeyTypeIsUnknownFormat = "The registry value kind {0} is unknown.";
            public const string RegistryKeyCannotBeSetNameFormat = "The value '{1}' of the registry key '{0}' cannot be set.";
            public const string RegistryKeyCannotBeSetNameInnerExceptionFormat = "The value '{1}' of the registry key '{0}' cannot be set, see the inner exception.";
            public const string CustomRegistryKeyUnknownRootKey = "Unknown root key in path '{0}'.";
            public const string CustomRegistryKeyCannotCreateSubkeyForPath = "Cannot create the sub key for path '{0}'.";
            public const string RegisteryKeyEnumeratonNameToDetermineKey = "keyName";
            public const string RegisteryKeyEnumeratonNameToDetermineKeyWrongKeyMessage = "The key name cannot be empty.";
            public const string RegisteryKeyEnumeratonNameToDetermineKeyWrongNameMessage = "The key name '{0}' is not valid.";
            public const string CustomRegistryKeyUnrecognizedKind = "Unrecognized registry value kind {0}.";
        }
    }
}
