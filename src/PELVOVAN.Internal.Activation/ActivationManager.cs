// PELVOVAN ActivationHandler.cs
using System;
using System.Reflection;
using System.IO;
using System.Data.SqlClient;
using System.Data.Common;
using System.Xml.Serialization;
using System.Data.SqlServerCe;
using PELVOVAN.Internal.Activation;

/// <summary>
/// Wraps one LicenseValidator and two ActivationState records. Every public entry point first
/// passes the calling assembly through CheckAssembly and then forwards connection details from a
/// record to the validator. SetConnectionStrings is the only method that fills the records, so it
/// has to run before any method that reads them.
/// </summary>
internal sealed class ActivationManager
{
	#region Private Members

	/// <summary>
	/// Primary record. Notes holds the server connection string, LogDetails holds the mail string,
	/// and StatusMessage and ErrorDetails hold the data source and database parsed from the server
	/// string. Only the GetPrimary* methods pass it by ref to ValidateCachedActivation.
	/// </summary>
	[NonSerialized]
	private ActivationState _activationInfo;

	/// <summary>
	/// Secondary record. It has the same Notes and LogDetails as the primary record, but
	/// StatusMessage and ErrorDetails come from the mail connection string. The GetPrimary* methods
	/// also read this record's Notes, StatusMessage and ErrorDetails.
	/// </summary>
	[NonSerialized]
	private ActivationState _secondaryActivationInfo;

	/// <summary>
	/// Created in the constructor and created again in SetConnectionStrings, so any LastErrorCode
	/// set before that call is lost. ThrowActivationError reads LastErrorCode from this instance.
	/// </summary>
	[NonSerialized]
	private LicenseValidator _functions;

	/// <summary>
	/// True when the server connection string looks like SQL Server Compact. It selects
	/// SqlCeConnection over SqlConnection and is passed as the third argument by the GetPrimary*
	/// methods, while every secondary path passes false there.
	/// </summary>
	[NonSerialized]
	private bool _isEmptyTable = false;

	/// <summary>
	/// Reset to empty by SetConnectionStrings and passed by ref to every ValidateCachedActivation
	/// call, so a value the validator writes carries over to the next call.
	/// </summary>
	[NonSerialized]
	private string _useServer;

	#endregion

	#region Constructors

	/// <summary>
	/// Only the validator is created here; the two ActivationState records keep whatever state
	/// their type gives them until SetConnectionStrings fills them.
	/// </summary>
	public ActivationManager() {
		_functions = new LicenseValidator();
	}
	#endregion

	#region Public Methods

	#region Initialization

	/// <summary>
	/// Both records receive the same two connection strings, and both have LastCheckUtc reset to
	/// DateTime.MinValue.
	/// </summary>
	public void SetConnectionStrings(string serverConnectionString, string mailConnectionString) {
		_activationInfo.Notes = serverConnectionString;
		_activationInfo.LogDetails = mailConnectionString;
		_secondaryActivationInfo.Notes = serverConnectionString;
		_secondaryActivationInfo.LogDetails = mailConnectionString;
		_activationInfo.LastCheckUtc = DateTime.MinValue;
		_secondaryActivationInfo.LastCheckUtc = DateTime.MinValue;
        // The match ignores case because of ToLower and looks for substrings anywhere in the
        // string. For example, "Data Source=C:\Data\App.SDF" lowers to "...app.sdf", contains
        // "sdf", and so takes the compact branch.
        _isEmptyTable = serverConnectionString.ToLower().Contains("sql localhost solutionfm") || serverConnectionString.ToLower().Contains("sqlce") || serverConnectionString.ToLower().Contains("sdf");
		_useServer = string.Empty;
		DbConnection currentSqlConnection = null;
        // The connection objects here only parse the string and are never opened. DataSource and
        // Database are read from the parsed options.
        if (_isEmptyTable)
        {
            currentSqlConnection = new SqlCeConnection(serverConnectionString);
        }
        else {
			currentSqlConnection = new SqlConnection(serverConnectionString);
		}

		_activationInfo.StatusMessage = currentSqlConnection.DataSource;
		_activationInfo.ErrorDetails = currentSqlConnection.Database;

		// The mail string is always parsed as a SqlConnection string, whatever _isEmptyTable says,
		// so it must be in SqlClient format or this constructor throws.
		currentSqlConnection = new SqlConnection(mailConnectionString);

		_secondaryActivationInfo.StatusMessage = currentSqlConnection.DataSource;
		_secondaryActivationInfo.ErrorDetails = currentSqlConnection.Database;

		currentSqlConnection = null;

		// A fresh validator replaces the one from the constructor, which clears its state,
		// LastErrorCode included.
		_functions = new LicenseValidator();
	}
	#endregion

	#region Retrieve Activation Data
	/// <summary>
	/// Retrieves the activation data of the current activation
	/// </summary>
	/// <param name="serializedData">
	/// The serialized data of the retrieved activation data
	/// </param>
	public void Activate(out string serializedData, Assembly activatingAssembly, string configFile) {
        // serializedData stays empty on the path with zero activations, because only
        // HandleActivationReadout writes it back to the caller.
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);

		// The config file is parsed here to choose the branch, and the chosen helper parses it
		// again, so each call reads it twice. A count of 0 records a new activation; any other
		// count reads out the existing one.
		if (_functions.ParseActivationData(configFile, false).activations == 0)
			SetActivationInternally(activatingAssembly, configFile);
        else
            HandleActivationReadout(out serializedData, activatingAssembly, configFile);

	}

	/// <summary>
	/// Reads through the secondary record only: its mail connection string, data source and
	/// database.
	/// </summary>
	public void ReadLicenseInfo(out string serializedData, out string activationKey, Assembly activatingAssembly) {
		serializedData = string.Empty;
		activationKey = string.Empty;
		CheckAssembly(activatingAssembly);

		_functions.ValidateActivation(
			out serializedData,
			out activationKey,
			_secondaryActivationInfo.LogDetails,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails);
	}
	#endregion

	#region Set Activation Data Internally

    /// <summary>
    /// Sets the activation information internally
    /// </summary>
    private void SetActivationInternally(Assembly activatingAssembly, string configFile) {
        // Differs from HandleActivationReadout only in passing true to AssertActivationState. The
        // serialized result written by RecordActivation goes into a local and is discarded.
        CheckAssembly(activatingAssembly);
        PELVOVANActivationData activationData = _functions.ParseActivationData(configFile, false);
        _functions.AssertActivationState(true, activationData);
        string serializedData = string.Empty;
        _functions.RecordActivation(out serializedData, _secondaryActivationInfo.LogDetails, configFile, activationData); 
    }

    private void HandleActivationReadout(out string serializedData, Assembly activatingAssembly, string configFile) {
        serializedData = string.Empty;
        CheckAssembly(activatingAssembly);
        PELVOVANActivationData activationData = _functions.ParseActivationData(configFile, false);
        // The false here is paired with a non-zero activation count from Activate, and the result
        // of RecordActivation is returned through serializedData.
        _functions.AssertActivationState(false, activationData);
        _functions.RecordActivation(out serializedData, _secondaryActivationInfo.LogDetails, configFile, activationData);
    }
	#endregion

	#region Validate Secondary Activation

	/// <summary>
	/// Uses the mail connection string with the compact flag forced to false and updates
	/// _secondaryActivationInfo by ref. The serialized output is dropped.
	/// </summary>
	public void ValidateSecondary(Assembly activatingAssembly) {
		CheckAssembly(activatingAssembly);
		string serializedData = string.Empty;
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.LogDetails,
			false,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _secondaryActivationInfo,
			true,
			false,
			true,
            ref _useServer);
	}

	/// <summary>
	/// Passes exactly the same arguments as ValidateSecondary.
	/// </summary>
	public void ValidateSecondaryAlt(Assembly activatingAssembly) {
		CheckAssembly(activatingAssembly);
		string serializedData = string.Empty;
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.LogDetails,
			false,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _secondaryActivationInfo,
			true,
			false,
			true,
            ref _useServer);
	}

	/// <summary>
	/// Differs from ValidateSecondary only in passing false as the sixth argument and the caller's
	/// connectionLost as the ninth argument.
	/// </summary>
	public void ValidateWithFlag(Assembly activatingAssembly, bool connectionLost)
	{
		CheckAssembly(activatingAssembly);
		string serializedData = string.Empty;
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.LogDetails,
			false,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			false,
			ref _secondaryActivationInfo,
			true,
			connectionLost,
			true,
            ref _useServer);
	}

	/// <summary>
	/// Passes the same arguments as ValidateSecondary. Creating the local before CheckAssembly does
	/// not change the outcome.
	/// </summary>
	public void RefreshSecondary(Assembly activatingAssembly) {
		string serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.LogDetails,
			false,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _secondaryActivationInfo,
			true,
			false,
			true,
            ref _useServer);
	}

	/// <summary>
	/// Passes the same arguments as RefreshSecondary.
	/// </summary>
	public void RefreshSecondaryAlt(Assembly activatingAssembly) {
		string serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.LogDetails,
			false,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _secondaryActivationInfo,
			true,
			false,
			true,
            ref _useServer);
	}
	#endregion

	#region Primary Activation Data

	/// <summary>
	/// Primary path: it uses the server connection string with _isEmptyTable and updates
	/// _activationInfo by ref, with false as the last argument where the secondary paths pass true.
	/// The eighth argument is false here and in GetPrimaryDetails.
	/// </summary>
	public void GetPrimaryStatus(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			false,
			false,
			false,
            ref _useServer);
	}

	/// <summary>
	/// Passes the same arguments as GetPrimaryStatus.
	/// </summary>
	public void GetPrimaryDetails(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			false,
			false,
			false,
            ref _useServer);
	}

	/// <summary>
	/// Like GetPrimaryStatus except that the eighth argument is true. GetPrimaryKey,
	/// GetPrimaryToken, GetPrimaryRecord and GetPrimaryCode pass the same arguments as this method.
	/// </summary>
	public void GetPrimaryLicense(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			true,
			false,
			false,
            ref _useServer);
	}

	public void GetPrimaryKey(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			true,
			false,
			false,
            ref _useServer);
	}

	public void GetPrimaryToken(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			true,
			false,
			false,
            ref _useServer);
	}

	public void GetPrimaryRecord(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			true,
			false,
			false,
            ref _useServer);
	}

	public void GetPrimaryCode(out string serializedData, Assembly activatingAssembly) {
        serializedData = string.Empty;
		CheckAssembly(activatingAssembly);
		_functions.ValidateCachedActivation(
			out serializedData,
			_secondaryActivationInfo.Notes,
			_isEmptyTable,
			_secondaryActivationInfo.StatusMessage,
			_secondaryActivationInfo.ErrorDetails,
			true,
			ref _activationInfo,
			true,
			false,
			false,
            ref _useServer);
	}
	#endregion

	#region Serialization
	/// <summary>
	/// Returns the parsed config as an XML string. Passing the nested types as extra types lets the
	/// serializer handle members declared with those types.
	/// </summary>
	public string SerializeActivationData(Assembly activatingAssembly, string configFile) {
		CheckAssembly(activatingAssembly);

		PELVOVANActivationData activationData = _functions.ParseActivationData(configFile, false);
		string serializedData = string.Empty;

        XmlSerializerNamespaces xmlNamespace = new XmlSerializerNamespaces();
		// Mapping the empty prefix to the empty namespace stops the serializer from adding the xsi
		// and xsd namespace declarations to the root element.
		xmlNamespace.Add(string.Empty, string.Empty);

		XmlSerializer xmlSerializer = new XmlSerializer(typeof(PELVOVANActivationData), typeof(PELVOVANActivationData).GetNestedTypes());

		// StringWriter reports UTF-16, so the XML declaration in the result names utf-16 even if
		// the text is later stored in another encoding.
		using (StringWriter writer = new StringWriter())
		{
			xmlSerializer.Serialize(writer, activationData, xmlNamespace);
			serializedData = writer.ToString();
		}

		return serializedData;
	}
	/// <summary>
	/// Serialize activationdata without reading the xml file?
	/// </summary>
	public void ExportActivationData(Assembly activatingAssembly, string encryptedActivationData, ref string serializedData, ref string decryptedActivationData)
	{
		// Builds the data from the encrypted string instead of the config file.
		// DecodeActivationPayload fills both the object and the caller's decryptedActivationData
		// before serialization runs.
		CheckAssembly(activatingAssembly);

		PELVOVANActivationData activationData = new PELVOVANActivationData();

        _functions.DecodeActivationPayload(encryptedActivationData, ref activationData, ref decryptedActivationData);

        XmlSerializerNamespaces xmlNamespace = new XmlSerializerNamespaces();
		xmlNamespace.Add(string.Empty, string.Empty);

		XmlSerializer xmlSerializer = new XmlSerializer(typeof(PELVOVANActivationData), typeof(PELVOVANActivationData).GetNestedTypes());

		using (StringWriter writer = new StringWriter())
		{
			xmlSerializer.Serialize(writer, activationData, xmlNamespace);
			// serializedData is overwritten only when serialization succeeds. If the method throws
			// earlier, the caller's ref value stays as it was.
			serializedData = writer.ToString();
		}
	}
	#endregion

	#region Exception Handler
	/// <summary>
	/// Handles the given exception thrown by a failed activation from PELVOVAN
	/// </summary>
	/// <param name="exception">
	/// The exception thrown by the activation library
	/// </param>
	public void ThrowActivationError(Exception exception) {
		// This method always throws. The exception type depends on the validator's LastErrorCode,
		// not on the type of the exception passed in, and the incoming exception is kept as the
		// inner exception. For example, a MacAddressMismatch code turns any exception into a
		// MismatchException that carries the same message.
		switch (_functions.LastErrorCode) {
			case LicenseValidator.ActivationErrorCode.NoActivationFound:
				{
					throw new PELVOVANActivationInternalGenericException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.UnknownActivationError:
				{
					throw new PELVOVANActivationInternalGenericException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.NoActivationDoneFound:
				{
					throw new PELVOVANActivationInternalNotYetActivatedException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.ExpirationDateExceeded:
				{
					throw new PELVOVANActivationInternalExpiredException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.AuthorCountExceeded:
				{
					throw new PELVOVANActivationInternalAuthorCountExceededException(exception.Message, exception);
				}
            case LicenseValidator.ActivationErrorCode.NodeCountExceeded:
				{
					throw new PELVOVANActivationInternalNodeCountExceededException(exception.Message, exception);
				}

			// ProductCodeMismatch, MainVersionNumberMismatch, MinorVersionNumberMismatch,
			// BuildVersionNumberMismatch, PublicKeyTokenMismatch, MachineNameMismatch and
			// MacAddressMismatch all collapse into one exception type, so callers cannot tell them
			// apart by type.
			case LicenseValidator.ActivationErrorCode.ProductCodeMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.MainVersionNumberMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.MinorVersionNumberMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.BuildVersionNumberMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.PublicKeyTokenMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.MachineNameMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.MacAddressMismatch:
				{
					throw new PELVOVANActivationInternalMismatchException(exception.Message, exception);
				}

			case LicenseValidator.ActivationErrorCode.ActivationHasBeenExpired:
				{
					throw new PELVOVANActivationInternalExpiredException(exception.Message, exception);
				}

            case LicenseValidator.ActivationErrorCode.MalformedActivationException:
                {
                    throw new PELVOVANActivationInternalMalformedException(exception.Message, exception);
                }

            case LicenseValidator.ActivationErrorCode.SystemMovedException:
                {
                    throw new PELVOVANActivationInternalSystemMovedException(exception.Message, exception);
                }

            // Only unmatched codes have their message wrapped with
            // Resources.GenericExceptionMessage. NoActivationFound and UnknownActivationError pass
            // the message through unchanged.
            default:
				{
					throw new PELVOVANActivationInternalGenericException(
							string.Format(Resources.GenericExceptionMessage, exception.Message), exception);
				}
		}
	}
	#endregion

	#endregion

	#region Private Methods

	/// <summary>
	/// Checks whether the workstation assembly is loaded
	/// </summary>
	/// <param name="activatingAssembly">
	/// The activating assembly
	/// </param>
	private void CheckAssembly(Assembly activatingAssembly) {
        string activatingAssemblyFilename = activatingAssembly.CodeBase;
        activatingAssemblyFilename = activatingAssemblyFilename.Replace("file/", "file:///");

        // The test is a case-sensitive EndsWith, so a path ending in ".EXE" is rejected. It
        // accepts the seven listed extensions plus one more supplied by ResourceStrings.ax.
        if (activatingAssemblyFilename.EndsWith(".exe") == (false)
			&& activatingAssemblyFilename.EndsWith(".dll") == (false)
			&& activatingAssemblyFilename.EndsWith(".scr") == (false)
			&& activatingAssemblyFilename.EndsWith(".sys") == (false)
			&& activatingAssemblyFilename.EndsWith(".xlam") == (false)
			&& activatingAssemblyFilename.EndsWith(".ppam") == (false)
            && activatingAssemblyFilename.EndsWith(".dl1") == (false)
            && activatingAssemblyFilename.EndsWith(ResourceStrings.ax(-1792910737)) == (false) )

            {
            // Setting the code before throwing means that passing this exception to
            // ThrowActivationError yields a generic exception with the message unchanged.
            _functions.LastErrorCode = LicenseValidator.ActivationErrorCode.UnknownActivationError;
			throw new InvalidOperationException(Resources.AssemblyMustBeDynamicLinkLibary +
                string.Format(Resources.AssemblyMismatch, activatingAssemblyFilename));
		}
	}

	#endregion
}
