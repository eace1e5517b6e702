/*
 * Checks and records software activations kept in a SQL Server or SQL Server Compact database, and
 * produces a signed activation envelope that includes a diagnostic report of the machine.
 * Activation text is a run of marker-delimited base64 blocks. ValidateActivation,
 * ParseActivationData and DecodeActivationPayload cut that text apart by finding the markers in a
 * fixed order, check an RSA signature over a SHA-256 hex hash of the embedded XML, and then
 * deserialize the XML. IsActivationDataValid applies field-level sanity rules. RecordActivation
 * writes a record back together with a hash that binds it to the database's system id and name,
 * and ValidateCachedActivation recomputes that hash and caches the database values in a
 * caller-owned state for thirty minutes. The validating instance methods reset the shared
 * LastErrorCode to Success on entry, and they report failure by throwing InvalidOperationException
 * after setting that code on most paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml.Serialization;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Threading;
using PELVOVAN.Internal.Activation;

internal sealed partial class LicenseValidator
{
    #region Fields

    /// <summary>
    /// Shared error code to indicate the reasons for an unsuccessful operation.
    /// 0 = Success
    /// 1 = Data generation error
    /// 100 = Activation is disabled
    /// 101 = Activation is expired
    /// 102 = License violation: Number of software authors
    /// 103 = License violation: Number of nodes
    /// 104 = systemId differs from system that generated original data
    /// 105 = systemName differs from system that generated original data
    /// 106 = License violation: System time too off
    /// 107 = Provider at installation differs from provider at activation
    /// 108 = License violation: Databasename not allowed
    /// 109 = Activation counter out of sync
    /// 110 = Allowed versions for PELVOVANCore.dll do not match version of activating library
    /// 111 = Activation date invalid
    /// 112 = Checksum error
    /// 113 = Machine constraints not met
    /// </summary>
    [NonSerialized]
    public ActivationErrorCode LastErrorCode;

    #endregion

    #region Methods

    /// <summary>
    /// Returns the SHA-256 of the UTF-8 bytes of the input as 64 lowercase hex characters, because
    /// each of the 32 hash bytes becomes two digits through "x2". For example, a byte 0x0A becomes
    /// "0a". Every signature check and stored checksum in this class compares or signs this exact
    /// text, so changing the case or the format would make existing records fail to verify.
    /// </summary>
    public static string ComputeSha256Hex(string toHash)
    {
        // Declared outside the using block so the builder can still be read after the hash
        // provider is disposed.
        StringBuilder sb;
        byte[] sourceBytes = Encoding.UTF8.GetBytes(toHash);

        using (SHA256 shaProvider = new SHA256Managed())
        {
            byte[] hash = shaProvider.ComputeHash(sourceBytes);

            // The capacity of 64 equals 32 hash bytes times two hex characters, so the builder
            // never has to grow.
            sb = new StringBuilder(64);
            foreach (byte b in hash)
                sb.Append(b.ToString("x2"));
        }

        return sb.ToString();
    }

    /// <summary>
    /// Checks an RSA signature over the UTF-8 text of the first argument. Despite its name, that
    /// argument is not base64-decoded, and callers pass the hex hash from ComputeSha256Hex. Returns
    /// false when the signature does not match. The signature itself must be valid base64, so
    /// callers test its format first.
    /// </summary>
    public bool VerifySignature(
        string dataBase64,
        string signatureBase64,
        KeyType signerKeyPath)
    {
        byte[] signatureBytes;
        bool result = false;

        // The key size passed here is replaced by whatever key FromXmlString imports below.
        using (RSACryptoServiceProvider rsaVerify = new RSACryptoServiceProvider(4096))
        {
            byte[] dataBytes = new UTF8Encoding().GetBytes(dataBase64);

            // This decode sits outside the try block, so invalid base64 raises FormatException
            // straight to the caller. ParseActivationData and DecodeActivationPayload call
            // Convert.FromBase64String on the signature beforehand so that case becomes a
            // ChecksumError instead.
            signatureBytes = Convert.FromBase64String(signatureBase64);

            try
            {
                string signerKey = String.Empty;
                // Only KeyType.Production selects a stored key here.
                if (signerKeyPath == KeyType.Production)
                    signerKey = ResourceStrings.Get(-1792903669);

                rsaVerify.FromXmlString(signerKey);

                SHA256Managed shaVerify = new SHA256Managed();
                shaVerify.ComputeHash(signatureBytes);

                // VerifyData hashes the data bytes with the algorithm whose OID is mapped from the
                // resource name, then checks the hash against the signature with the imported
                // public key.
                result = rsaVerify.VerifyData(dataBytes, CryptoConfig.MapNameToOID(ResourceStrings.Get(-1792903935)), signatureBytes);
            }
            finally
            {
                // Clearing PersistKeyInCsp keeps the imported key out of the machine's key
                // container once the provider is disposed. The finally block makes this happen
                // even when import or verification throws.
                rsaVerify.PersistKeyInCsp = false;
            }
        }

        return result;
    }

    //
    ///<summary>Encrypt the given string using RSA.</summary>
    ///<param name="toEncrypt">The string to encrypt.</param>
    ///<param name="signerKeyPath">selection of key used to encrypt string.</param>
    //
    public String RsaEncrypt(string toEncrypt, KeyType signerKeyPath)
    {
        // The plaintext is UTF-8 encoded. OAEP with a 4096-bit key accepts at most 512 − 2·20 − 2
        // = 470 bytes, so the 64-character hex hash that ValidateActivation passes fits with room
        // to spare.
        var dataToEncrypt = System.Text.Encoding.UTF8.GetBytes(toEncrypt);

        using (var rsaEncrypt = new System.Security.Cryptography.RSACryptoServiceProvider(4096))
        {
            try
            {
                string signerKey = String.Empty;
                // Only KeyType.Test selects a stored key here.
                if (signerKeyPath == KeyType.Test)
                    signerKey = ResourceStrings.Get(-1792903918);

                // Import the key information.
                rsaEncrypt.FromXmlString(signerKey);

                // Encrypt the data using OAEP padding.
                var encryptedData = rsaEncrypt.Encrypt(dataToEncrypt, true);
                // A 4096-bit key gives 512 ciphertext bytes, which encode to 684 base64
                // characters. OAEP padding is randomized, so encrypting the same text twice gives
                // different output, and callers cannot compare ciphertexts to detect changes.
                return Convert.ToBase64String(encryptedData);
            }
            finally
            {
                // Same key-container cleanup as in VerifySignature. It runs on both the return
                // path and the exception path.
                rsaEncrypt.PersistKeyInCsp = false;
            }
        }
    }

    //
    ///<summary>Decrypt the given string using RSA.</summary>
    ///<param name="toDecrypt">The string to decrypt.</param>
    ///<param name="signerKeyPath">selection of key used to decrypt string.</param>
    //
    public String RsaDecrypt(string toDecrypt, KeyType signerKeyPath)
    {
        string privateKey;
        byte[] dataToDecrypt;

        using (var rsaDecrypt = new System.Security.Cryptography.RSACryptoServiceProvider(4096))
        {
            try
            {
                string signerKey = String.Empty;
                privateKey = signerKey;

                // Import the key information.
                rsaDecrypt.FromXmlString(privateKey);

                // The input must be the base64 text produced by RsaEncrypt, and a malformed string
                // throws FormatException.
                dataToDecrypt = Convert.FromBase64String(toDecrypt);

                // Decrypt the data using OAEP padding.
                var decryptedData = rsaDecrypt.Decrypt(dataToDecrypt, true);

                // Obtain the decrypted string.
                return System.Text.Encoding.UTF8.GetString(decryptedData).ToString();
            }
            finally
            {
                rsaDecrypt.PersistKeyInCsp = false;
            }
        }
    }

    //
    ///<summary>Collects a diagnostic report of the machine and the database, validates the stored
    /// activation against the given dbms and returns the activation data extended by the signed report.</summary>
    ///<param name="activationData">Will be set to the activation data including the diagnostic report.</param>
    ///<param name="errorString">Collects warnings about non-fatal differences.</param>
    ///<param name="csConnectionString">The connection string for accessing the database.</param>
    ///<param name="dbmsServer">The expected dbms server.</param>
    ///<param name="databaseName">The expected database name.</param>
    //
    public void ValidateActivation(
        out string activationData,
        out string errorString,
        string csConnectionString,
        string dbmsServer,
        string databaseName)
    {
        // The out values are reset so that a call with no warnings returns empty strings and
        // LastErrorCode reads Success.
        activationData = String.Empty;
        errorString = String.Empty;
        LastErrorCode = ActivationErrorCode.Success;

        // These queries are joined into one batch. The report loop below labels the n-th result
        // set with diagnosticQueries[n], so each entry must yield exactly one result set, in this
        // order. One resource id appears twice and so gives two result sets. Several ids are
        // reused by RecordActivation and ValidateCachedActivation as stand-alone single-value
        // queries.
        string[] diagnosticQueries = {
            ResourceStrings.Get(-1792905208),
            ResourceStrings.Get(-1792905146),
            ResourceStrings.Get(-1792905071),
            ResourceStrings.Get(-1792904982),
            ResourceStrings.Get(-1792904889),
            ResourceStrings.Get(-1792904815),
            ResourceStrings.Get(-1792904744),
            ResourceStrings.Get(-1792901606),
            ResourceStrings.Get(-1792901552),
            ResourceStrings.Get(-1792901490),
            ResourceStrings.Get(-1792901432),
            ResourceStrings.Get(-1792901355),
            ResourceStrings.Get(-1792901273),
            ResourceStrings.Get(-1792901232),
            ResourceStrings.Get(-1792901173),
            ResourceStrings.Get(-1792902135),
            ResourceStrings.Get(-1792902032),
            ResourceStrings.Get(-1792901976),
            ResourceStrings.Get(-1792901906),
            ResourceStrings.Get(-1792901490),
            ResourceStrings.Get(-1792901837),
            ResourceStrings.Get(-1792901773),
            ResourceStrings.Get(-1792901719),
            ResourceStrings.Get(-1792901641),
            ResourceStrings.Get(-1792902532),
            ResourceStrings.Get(-1792902389),
            ResourceStrings.Get(-1792902340) };

        // The system query's first row must give at least three columns: a GUID in text form, the
        // system name and the stored activation text.
        string systemQuery = ResourceStrings.Get(-1792902308);
        string diagnosticQuery = string.Join(ResourceStrings.Get(-1792902215), diagnosticQueries);
        // A single snapshot feeds both header timestamps, so the UTC and local times in the report
        // describe the same instant.
        DateTime now = DateTime.Now;

        // report header: times, machine and user
        string line = string.Format(
            ResourceStrings.Get(-1792902207),
            now.ToUniversalTime().ToString(ResourceStrings.Get(-1792903135)),
            now.ToLocalTime().ToString(ResourceStrings.Get(-1792903135)),
            Environment.MachineName,
            Environment.UserDomainName,
            Environment.UserName);

        // The header is formatted before the culture switch further down, so its number and date
        // text follows the caller's culture.
        StringBuilder report = new StringBuilder(line);
        report.AppendLine();

        // running process
        Process process = Process.GetCurrentProcess();
        // Records the process name, id, executable path and bitness so the report identifies the
        // host program.
        line = string.Format(ResourceStrings.Get(-1792903101), process.ProcessName, process.Id, process.MainModule.FileName, Environment.Is64BitProcess);
        report.AppendLine(line);

        FileVersionInfo processVersion = FileVersionInfo.GetVersionInfo(process.MainModule.FileName);
        line = string.Format(ResourceStrings.Get(-1792903039), process.MainModule.FileName, processVersion.FileVersion, processVersion.LegalCopyright, processVersion.ProductName);
        report.AppendLine(line);

        // core library next to this assembly
        Assembly executingAssembly = Assembly.GetExecutingAssembly();
        // The core library's path is the directory of this assembly with the resource text
        // appended directly, not through Path.Combine. The same expression is used for the version
        // checks in RecordActivation and ValidateCachedActivation.
        string corePath = Path.GetDirectoryName(executingAssembly.Location) + ResourceStrings.Get(-1792902946);
        // GetVersionInfo throws FileNotFoundException when no file exists at that path, and this
        // happens before the try block, so the exception is not wrapped.
        FileVersionInfo coreVersion = FileVersionInfo.GetVersionInfo(corePath);
        line = string.Format(ResourceStrings.Get(-1792902933), corePath, coreVersion.FileVersion, coreVersion.LegalCopyright, coreVersion.ProductName);
        report.AppendLine(line);

        // this assembly
        string assemblyPath = Path.GetFullPath(executingAssembly.Location);
        FileVersionInfo assemblyVersion = FileVersionInfo.GetVersionInfo(assemblyPath);
        line = string.Format(ResourceStrings.Get(-1792902841), assemblyPath, assemblyVersion.FileVersion, assemblyVersion.LegalCopyright, assemblyVersion.ProductName);
        report.AppendLine(line);

        // operating system
        FileVersionInfo osVersion = FileVersionInfo.GetVersionInfo(Path.Combine(Environment.SystemDirectory, ResourceStrings.Get(-1792902767)));
        // Combines the OS version string with the version data of a file in the system directory.
        line = string.Format(ResourceStrings.Get(-1792902740), Environment.OSVersion.VersionString, osVersion.FileVersion, osVersion.ProductVersion, osVersion.ProductName);
        report.AppendLine(line);

        string storedActivation = string.Empty;
        Guid systemId = Guid.Empty;
        string systemName = string.Empty;
        SqlCommand command = null;
        SqlDataReader reader = null;
        // The thread culture is switched to invariant for the database part, so that numbers,
        // dates and GUIDs formatted into the report are the same on every machine. The finally
        // block restores the saved culture even when a query fails.
        CultureInfo previousCulture = Thread.CurrentThread.CurrentCulture;
        Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;

        try
        {
            SqlConnection connection = new SqlConnection(csConnectionString);
            // DataSource and Database come from the connection string itself, so they appear in
            // the report even when Open fails.
            line = string.Format(ResourceStrings.Get(-1792907756), connection.DataSource, connection.Database);
            report.AppendLine(line);

            connection.Open();

            // dump all diagnostic result sets into the report
            command = new SqlCommand(diagnosticQuery, connection);
            // Runs the whole diagnostic batch at once. The outer loop then moves through its
            // result sets with NextResult.
            reader = command.ExecuteReader();

            // The loop runs at least once, matching the first result set that ExecuteReader
            // already points at.
            bool hasResult = true;
            int resultIndex = 0;
            while (hasResult)
            {
                // Labels each result set with its position and query text, for example index 2
                // with diagnosticQueries[2]. resultIndex is incremented right after so the next
                // set gets the next label.
                line = string.Format(ResourceStrings.Get(-1792907673), resultIndex, diagnosticQueries[resultIndex]);
                report.AppendLine(line);
                resultIndex++;

                StringBuilder row = new StringBuilder();
                // The column-name header row is tab-separated, in the same way as the data rows
                // below.
                int fieldCount = reader.FieldCount;
                for (int i = 0; i < fieldCount; i++)
                {
                    if (i > 0)
                        row.Append('\t');
                    row.Append(reader.GetName(i));
                }

                report.AppendLine(row.ToString());
                // The builder is cleared so the same buffer can be reused for each data row.
                row.Clear();

                // Sized for the current result set, because each query in the batch may return a
                // different number of columns.
                object[] values = new object[reader.FieldCount];
                int rowIndex = 0;
                while (reader.Read())
                {
                    // GetValues returns how many values it copied, and only those are formatted.
                    fieldCount = reader.GetValues(values);
                    for (int i = 0; i < fieldCount; i++)
                    {
                        string text;
                        // Only DateTime values get the fixed format. Anything else, including
                        // DBNull, goes through ToString under the invariant culture set above.
                        if (Type.GetTypeCode(values[i].GetType()) == TypeCode.DateTime)
                            text = ((DateTime)values[i]).ToString(ResourceStrings.Get(-1792907663));
                        else
                            text = values[i].ToString();

                        if (i > 0)
                            row.Append('\t');
                        row.Append(text);
                    }

                    // Each row is written with its zero-based row index ahead of the tab-joined
                    // values.
                    line = string.Format(ResourceStrings.Get(-1792907625), rowIndex, row.ToString());
                    row.Clear();
                    report.AppendLine(line);
                    rowIndex++;
                }

                // NextResult returns false after the last set, which ends the loop.
                hasResult = reader.NextResult();
            }

            // The reader is closed before the next command runs, because a SqlConnection without
            // multiple active result sets allows only one open reader.
            reader.Close();
            command.Dispose();
            command = null;

            // read system identity and stored activation
            command = new SqlCommand(systemQuery, connection);
            reader = command.ExecuteReader();
            object[] systemValues = new object[3];
            // The result of Read is not checked. With no row, GetValues throws, and the catch
            // below wraps that failure.
            reader.Read();
            reader.GetValues(systemValues);
            // The first column is read as text and parsed into a GUID. Text that is not a GUID
            // throws FormatException, which is also wrapped below.
            systemId = new Guid(systemValues[0].ToString());
            systemName = systemValues[1].ToString();
            // The stored activation is the third column. It is parsed further down, after the
            // connection has been closed.
            storedActivation = systemValues[2].ToString();
            reader.Close();
            command.Dispose();
            command = null;

            connection.Close();
            connection.Dispose();
            connection = null;
        }
        catch (Exception exc)
        {
            // Every database failure becomes one InvalidOperationException with the original kept
            // as the inner exception. LastErrorCode still reads Success in this case.
            throw new InvalidOperationException(ResourceStrings.Get(-1792907613), exc);
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = previousCulture;
        }

        // The finished report is base64-encoded for the envelope, and separately hashed together
        // with a fixed suffix.
        string diagnosticReport = report.ToString();
        string diagnosticReportB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(diagnosticReport));
        string toHash = diagnosticReport + ResourceStrings.Get(-1792907535);
        string reportHash = ComputeSha256Hex(toHash);
        // The report hash is RSA-encrypted with the Test key and then base64-encoded again. Worked
        // through: a 64-character hex hash gives 512 cipher bytes, which is 684 base64 characters,
        // which in turn is 912 characters after the second encoding.
        reportHash = RsaEncrypt(reportHash, KeyType.Test);
        string reportHashB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(reportHash));

        string dataB64 = string.Empty;
        string dataSignature = string.Empty;
        string recordSignature = string.Empty;

        // These eight markers must appear in this order in the stored activation. The payload text
        // comes right before markers 2, 4 and 7: the data, its signature and the record checksum.
        // ParseActivationData uses the same list when includesRecordSignature is true.
        string[] toDecode = {
            ResourceStrings.Get(-1792907502),
            ResourceStrings.Get(-1792907456),
            ResourceStrings.Get(-1792907414),
            ResourceStrings.Get(-1792907370),
            ResourceStrings.Get(-1792907322),
            ResourceStrings.Get(-1792907288),
            ResourceStrings.Get(-1792908264),
            ResourceStrings.Get(-1792908224) };

        // Strips the same text that ParseActivationData removes as line breaks, so marker searches
        // work on one continuous string.
        storedActivation = storedActivation.Replace(ResourceStrings.Get(-1792908182), string.Empty);

        // The stored value is compared with the disabled sentinel after stripping.
        // RecordActivation requires this same sentinel before a first activation.
        if (storedActivation == ResourceStrings.Get(-1792908173))
        {
            LastErrorCode = ActivationErrorCode.ActivationDisabled;
            throw new InvalidOperationException(ResourceStrings.Get(-1792908128));
        }

        // Each pass finds marker i and removes everything up to and including it. Since earlier
        // text is already gone, a marker must start at index 0 unless a payload precedes it.
        // Trace: "M0M1dataM2M3sigM4M5M6recM7" — M0 and M1 sit at 0; "data" sits before M2, so i ==
        // 2 captures it; "sig" is taken at i == 4 and "rec" at i == 7, and the string ends up
        // empty.
        for (int i = 0; i < 8; i++)
        {
            int index = storedActivation.IndexOf(toDecode[i], 0);

            // A missing marker ends parsing with a ChecksumError.
            if (index < 0)
            {
                LastErrorCode = ActivationErrorCode.ChecksumError;
                throw new InvalidOperationException(ResourceStrings.Get(-1792908076));
            }

            // shave off previous snippet
            if (index > 0)
            {
                if (i == 2)
                    dataB64 = storedActivation.Substring(0, index);
                else if (i == 4)
                    dataSignature = storedActivation.Substring(0, index);
                else if (i == 7)
                    recordSignature = storedActivation.Substring(0, index);
                else
                {
                    // Text before any other marker means the layout is broken, so it is also a
                    // ChecksumError.
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792908076));
                }

                storedActivation = storedActivation.Remove(0, index);
            }

            // shave off current token
            storedActivation = storedActivation.Remove(0, toDecode[i].Length);
        }

        // Any text left after the last marker, or a payload that is missing, fails here.
        // LastErrorCode is not changed by this check.
        if ((storedActivation != string.Empty) || (dataB64 == string.Empty) || (dataSignature == string.Empty) || (recordSignature == string.Empty))
        {
            throw new InvalidOperationException(ResourceStrings.Get(-1792908045));
        }

        string errorMessage = string.Empty;
        byte[] decoded = null;

        try
        {
            // The data block is base64 of UTF-8 XML. Bad base64 is reported as a ChecksumError
            // instead of a FormatException.
            decoded = Convert.FromBase64String(dataB64);
        }
        catch (FormatException)
        {
            errorMessage = ResourceStrings.Get(-1792907967);
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(errorMessage);
        }

        // convert byte array to string
        string dataXml = Encoding.UTF8.GetString(decoded);
        // The signed value is the SHA-256 hex of the XML text plus a fixed suffix. The signer must
        // have hashed exactly this concatenation.
        toHash = dataXml + ResourceStrings.Get(-1792907876);

        try
        {
            // This checks only that the signature is valid base64, so that VerifySignature cannot
            // throw FormatException later. VerifySignature decodes the text again itself.
            decoded = Convert.FromBase64String(dataSignature);
        }
        catch (FormatException)
        {
            errorMessage = ResourceStrings.Get(-1792907855);
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(errorMessage);
        }

        string dataHash = ComputeSha256Hex(toHash);
        // The signature has to match the Production public key over the hex hash. Otherwise the
        // XML is never deserialized.
        if (!VerifySignature(dataHash, dataSignature, KeyType.Production))
            throw new InvalidOperationException(ResourceStrings.Get(-1792908788));

        // now the data can be trusted: de-serialize it
        PELVOVANActivationData activationRecord = new PELVOVANActivationData();
        // The nested types of the record type are passed as extra types so the serializer can
        // handle members declared as those types.
        var serializer = new XmlSerializer(typeof(PELVOVANActivationData), typeof(PELVOVANActivationData).GetNestedTypes());
        using (StringReader dataReader = new StringReader(dataXml))
        {
            activationRecord = (PELVOVANActivationData)serializer.Deserialize(dataReader);
        }

        // Passes the assembly of whoever called this method. IsActivationDataValid first checks
        // that assembly's code base through CheckAssemblyLocation, which throws on a mismatch.
        if (!IsActivationDataValid(Assembly.GetCallingAssembly(), activationRecord))
            throw new InvalidOperationException(ResourceStrings.Get(-1792908715));

        // sign the whole envelope including the diagnostic report
        string envelope = BuildActivationEnvelope(dataB64, dataSignature, recordSignature, diagnosticReportB64, reportHashB64, null);
        string envelopeHash = ComputeSha256Hex(envelope + ResourceStrings.Get(-1792908298));
        string envelopeHashB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(envelopeHash));

        activationData = BuildActivationEnvelope(dataB64, dataSignature, recordSignature, diagnosticReportB64, reportHashB64, envelopeHashB64);

        // pre-activations with unknown fields are not compared against the dbms
        bool warnOnly = (activationRecord.databaseName == ResourceStrings.Get(-1792909275)) ||
            (activationRecord.dbmsServer == ResourceStrings.Get(-1792909275)) ||
            (activationRecord.systemName == ResourceStrings.Get(-1792909275));
        // Comparisons with the database are skipped only for a pre-activation that has never been
        // activated. Example: a placeholder databaseName with activations 0 skips them, while the
        // same record with activations 1 is compared.
        bool checkSystem = !warnOnly || (activationRecord.activations > 0);

        if (checkSystem && (systemId != activationRecord.systemId))
        {
            // A system id mismatch is fatal. The message shows the database value first and the
            // record value second.
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909230), systemId, activationRecord.systemId);
            LastErrorCode = ActivationErrorCode.SystemIdMismatch;
            throw new InvalidOperationException(errorMessage);
        }

        if (checkSystem && (systemName != activationRecord.systemName))
        {
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909184), systemName, activationRecord.systemName);
            LastErrorCode = ActivationErrorCode.SystemNameMismatch;
            throw new InvalidOperationException(errorMessage);
        }

        // check dbmsServer, case-insensitive
        String configDbms = dbmsServer.ToLower();
        // Lowercasing both sides makes the server comparison case-insensitive. It uses the current
        // culture, because ToLower is called without arguments.
        String recordDbms = activationRecord.dbmsServer.ToLower();
        if (checkSystem && (configDbms != recordDbms))
        {
            errorMessage = ResourceStrings.Get(-1792909126) + string.Format(ResourceStrings.Get(-1792909083),
                dbmsServer, configDbms, databaseName, activationRecord.dbmsServer, recordDbms, activationRecord.databaseName);
            // A server mismatch only appends a warning to errorString and sets
            // MachineConstraintsNotMet. The method goes on, so a normal return can still carry
            // that code.
            LastErrorCode = ActivationErrorCode.MachineConstraintsNotMet;
            errorString = errorString + ResourceStrings.Get(-1792908917) + errorMessage;
        }

        // check databaseName
        if (checkSystem && (databaseName != activationRecord.databaseName))
        {
            errorMessage = ResourceStrings.Get(-1792909126) + string.Format(ResourceStrings.Get(-1792908912),
                dbmsServer, databaseName, activationRecord.dbmsServer, activationRecord.databaseName);
            LastErrorCode = ActivationErrorCode.MachineConstraintsNotMet;
            errorString = errorString + ResourceStrings.Get(-1792908917) + errorMessage;
            throw new InvalidOperationException(errorMessage);
        }
    }

    //
    ///<summary>Checks the given activation against the dbms and stores it together with
    /// a checksum binding it to the system.</summary>
    ///<param name="errorString">Collects warnings about non-fatal differences.</param>
    ///<param name="csConnectionString">The connection string for accessing the database.</param>
    ///<param name="activationData">The activation data to store.</param>
    ///<param name="insideLicenseManager">The decoded activation data.</param>
    //
    public void RecordActivation(
        out string errorString,
        string csConnectionString,
        string activationData,
        PELVOVANActivationData insideLicenseManager)
    {
        errorString = string.Empty;
        LastErrorCode = ActivationErrorCode.Success;

        // The incoming record's counter decides the mode: 0 means a first activation on an unused
        // database, and anything else means a re-activation checked against the stored record.
        bool firstActivation = insideLicenseManager.activations == 0;
        SqlConnection connection = new SqlConnection(csConnectionString);
        // Placeholder values that are replaced by the live connection's DataSource and Database
        // right after Open. The record must carry exactly these strings, because the comparisons
        // below are case-sensitive.
        string dbmsServer = ResourceStrings.Get(-1792908816);
        string databaseName = ResourceStrings.Get(-1792908816);
        SqlCommand command = null;
        SqlDataReader reader = null;

        try
        {
            connection.Open();
            dbmsServer = connection.DataSource;
            databaseName = connection.Database;

            // number of authors
            int authorCount = QuerySingleInt(
                new SqlCommand(ResourceStrings.Get(-1792905071), connection),
                ResourceStrings.Get(-1792905726),
                ResourceStrings.Get(-1792905648),
                ActivationErrorCode.Success);

            // number of nodes, only if limited
            int nodeCount = -1;
            if (insideLicenseManager.maxNodes != 0)
            {
                nodeCount = QuerySingleInt(
                    new SqlCommand(ResourceStrings.Get(-1792901552), connection),
                    ResourceStrings.Get(-1792905554),
                    ResourceStrings.Get(-1792905476),
                    ActivationErrorCode.Success);
            }

            if (firstActivation)
            {
                // a first activation requires an unused database
                if (authorCount != 0)
                    throw new InvalidOperationException(ResourceStrings.Get(-1792908076) + string.Format(ResourceStrings.Get(-1792905398), firstActivation, authorCount));

                // Each further count in this branch must also be zero, otherwise the database is
                // already in use and activation stops.
                int count = QuerySingleInt(
                    new SqlCommand(ResourceStrings.Get(-1792904815), connection),
                    ResourceStrings.Get(-1792905303),
                    ResourceStrings.Get(-1792906233),
                    ActivationErrorCode.Success);
                if (count != 0)
                    throw new InvalidOperationException(ResourceStrings.Get(-1792906155));

                count = QuerySingleInt(
                    new SqlCommand(ResourceStrings.Get(-1792904744), connection),
                    ResourceStrings.Get(-1792908076),
                    ResourceStrings.Get(-1792906077),
                    ActivationErrorCode.Success);
                if (count != 0)
                    throw new InvalidOperationException(ResourceStrings.Get(-1792905999));

                count = QuerySingleInt(
                    new SqlCommand(ResourceStrings.Get(-1792901606), connection),
                    ResourceStrings.Get(-1792905905),
                    ResourceStrings.Get(-1792905827),
                    ActivationErrorCode.Success);
                if (count != 0)
                    throw new InvalidOperationException(ResourceStrings.Get(-1792905749));
            }
            else
            {
                // The author limit is inclusive. With maxAuthors 10, ten authors pass and eleven
                // fail.
                if (authorCount > insideLicenseManager.maxAuthors)
                {
                    LastErrorCode = ActivationErrorCode.MaxAuthorsExceeded;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792906695));
                }

                // The node limit is enforced only when it is non-zero. Equal counts pass.
                if ((insideLicenseManager.maxNodes != 0) && (nodeCount > insideLicenseManager.maxNodes))
                {
                    LastErrorCode = ActivationErrorCode.MaxNodesExceeded;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792906626));
                }
            }

            // read system identity and stored activation
            command = new SqlCommand(ResourceStrings.Get(-1792906574), connection);
            // The first row must give at least four values: system id, system name, install date
            // and stored activation. GetValues returns at most four here, so a fifth column would
            // also pass.
            reader = command.ExecuteReader();
            object[] values = new object[4];
            reader.Read();
            if (reader.GetValues(values) != 4)
                throw new InvalidOperationException(ResourceStrings.Get(-1792906455));

            // A direct cast, so the column must hold a GUID value. Any other type throws
            // InvalidCastException, which the generic catch below wraps.
            Guid systemId = (Guid)values[0];
            string systemName = values[1].ToString();
            // SpecifyKind relabels the value as UTC without converting it, so the stored date must
            // already be UTC.
            DateTime systemInstallDateUtc = DateTime.SpecifyKind((DateTime)values[2], DateTimeKind.Utc);
            string storedActivation = values[3].ToString();

            // Exactly one result set is allowed, and a second one is treated as a malformed system
            // query.
            if (reader.NextResult())
                throw new InvalidOperationException(ResourceStrings.Get(-1792906361));

            // The reader is closed before the later commands run on the same connection.
            reader.Close();
            command.Dispose();
            command = null;

            // An install date in the future rejects the activation outright.
            if (systemInstallDateUtc > DateTime.UtcNow)
                throw new InvalidOperationException(ResourceStrings.Get(-1792906283));

            if (firstActivation)
            {
                // Before the first activation, the stored slot must hold the sentinel text that
                // ValidateActivation treats as disabled.
                if (storedActivation != ResourceStrings.Get(-1792908173))
                    throw new InvalidOperationException(ResourceStrings.Get(-1792907229));
            }
            else
            {
                // The stored text includes the record checksum block written by a previous call of
                // this method, so all eight markers are expected. Its signature is checked in
                // ParseActivationData.
                PELVOVANActivationData storedRecord = ParseActivationData(storedActivation, true);
                IsActivationDataValid(Assembly.GetCallingAssembly(), storedRecord);

                bool warnOnly = (storedRecord.databaseName == ResourceStrings.Get(-1792909275)) ||
                    (storedRecord.dbmsServer == ResourceStrings.Get(-1792909275)) ||
                    (storedRecord.systemName == ResourceStrings.Get(-1792909275));

                // A stored record with an empty system id is not compared. Otherwise it has to
                // match the database.
                if ((storedRecord.systemId != default(Guid)) && (systemId != storedRecord.systemId))
                    throw new InvalidOperationException(ResourceStrings.Get(-1792907151));

                // The new record must name this database's system id, and this check holds even
                // for pre-activations.
                if (systemId != insideLicenseManager.systemId)
                {
                    LastErrorCode = ActivationErrorCode.SystemIdMismatch;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792907057));
                }

                // The stored name is compared only for records that are not pre-activations, but
                // the new record's name is always compared.
                if (!warnOnly && (systemName != storedRecord.systemName))
                    throw new InvalidOperationException(ResourceStrings.Get(-1792906979));

                if (systemName != insideLicenseManager.systemName)
                {
                    LastErrorCode = ActivationErrorCode.SystemNameMismatch;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792906901));
                }

                // allow maximum time difference of one minute
                double diffStored = (systemInstallDateUtc - storedRecord.systemInstallDateUtc).TotalSeconds;
                if (diffStored < 0)
                    diffStored = -diffStored;

                if (!warnOnly && (diffStored > 60))
                    throw new InvalidOperationException(ResourceStrings.Get(-1792906823));

                // The new record's install date must be within sixty seconds of the database value
                // in every re-activation.
                double diffConfig = (systemInstallDateUtc - insideLicenseManager.systemInstallDateUtc).TotalSeconds;
                if (diffConfig < 0)
                    diffConfig = -diffConfig;

                if (diffConfig > 60)
                {
                    LastErrorCode = ActivationErrorCode.SystemTimeMismatch;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792911849));
                }

                // The server name must match the new record exactly, case included.
                if (dbmsServer != insideLicenseManager.dbmsServer)
                {
                    LastErrorCode = ActivationErrorCode.ProviderMismatch;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792911771));
                }

                // A difference from the stored record is only a warning, so a move of the server
                // is reported without blocking.
                if (!warnOnly && (dbmsServer != storedRecord.dbmsServer))
                    errorString = errorString + string.Format(ResourceStrings.Get(-1792911693), dbmsServer, storedRecord.dbmsServer);

                if (databaseName != insideLicenseManager.databaseName)
                {
                    LastErrorCode = ActivationErrorCode.DatabaseNameMismatch;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792911603));
                }

                if (!warnOnly && (databaseName != storedRecord.databaseName))
                    errorString = errorString + string.Format(ResourceStrings.Get(-1792911525), databaseName, storedRecord.databaseName);

                // check orderId
                if (!warnOnly && (insideLicenseManager.orderId != storedRecord.orderId))
                    errorString = errorString + string.Format(ResourceStrings.Get(-1792911425), insideLicenseManager.orderId, storedRecord.orderId);

                // check partnerId
                if (!warnOnly && (insideLicenseManager.partnerId != storedRecord.partnerId))
                    errorString = errorString + string.Format(ResourceStrings.Get(-1792912346), insideLicenseManager.partnerId, storedRecord.partnerId);

                // check activation count
                if (storedRecord.activations + 1 != insideLicenseManager.activations)
                {
                    LastErrorCode = ActivationErrorCode.ActivationCounterMismatch;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792912245));
                }
            }

            // check if we use a compatible PELVOVANCore.dll version
            FileVersionInfo coreVersion = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + ResourceStrings.Get(-1792902946));
            // The pattern from the new record is used without anchors, so any substring match
            // counts. For example, 1\.2 also matches 11.2.0.0.
            Regex regexPELVOVANCoreDll = new Regex(insideLicenseManager.versionCheckPELVOVANCoreDllRegex, RegexOptions.None);
            string gotVer = coreVersion.FileVersion;

            // A missing file, or one without version data, fails before or during this match, and
            // the generic catch wraps it.
            if (!regexPELVOVANCoreDll.IsMatch(gotVer))
            {
                string diffs = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912167), insideLicenseManager.versionCheckPELVOVANCoreDllRegex, gotVer);
                LastErrorCode = ActivationErrorCode.VersionMismatch;
                throw new InvalidOperationException(diffs);
            }

            // bind the activation to this system
            string recordHash = ComputeSha256Hex(activationData + systemId.ToString() + systemName + ResourceStrings.Get(-1792907535));
            string recordHashB64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(recordHash));

            // The stored layout is the activation text, the start marker, the base64 hash and the
            // end marker, each ending in a newline. ValidateCachedActivation recovers the
            // activation text by cutting two characters before the start marker, so it relies on
            // AppendLine writing a two-character newline.
            StringBuilder sb = new StringBuilder(string.Empty);
            sb.AppendLine(activationData);
            sb.AppendLine(ResourceStrings.Get(-1792908264));
            sb.AppendLine(recordHashB64);
            sb.AppendLine(ResourceStrings.Get(-1792908224));
            string recordToStore = sb.ToString();

            // The stored text is formatted straight into the resource query, and the update must
            // change exactly one row.
            command = new SqlCommand(string.Format(ResourceStrings.Get(-1792912096), recordToStore), connection);
            int rowsAffected = command.ExecuteNonQuery();
            command.Dispose();
            command = null;

            connection.Close();
            connection.Dispose();
            connection = null;

            // The row count is checked after the connection has been closed, so a failed write
            // leaves no open connection behind.
            if (rowsAffected != 1)
                throw new InvalidOperationException(ResourceStrings.Get(-1792912017));
        }
        catch (InvalidOperationException)
        {
            // InvalidOperationException passes through unchanged, so the LastErrorCode set at the
            // failing check survives.
            throw;
        }
        catch (Exception exc)
        {
            // Any other failure, such as a cast, SQL or file error, is wrapped with the original
            // as its inner exception.
            throw new InvalidOperationException(ResourceStrings.Get(-1792911939), exc);
        }
    }

    //
    ///<summary>Validates the stored activation against the dbms. Dbms values are cached
    /// in the given state for 30 minutes.</summary>
    ///<param name="errorString">Collects warnings about non-fatal differences.</param>
    ///<param name="csConnectionString">The connection string for accessing the database.</param>
    ///<param name="isCompactEdition">True for a SQL Server Compact database.</param>
    ///<param name="dbmsServer">The expected dbms server.</param>
    ///<param name="databaseName">The expected database name.</param>
    ///<param name="useCachedData">True if recently queried values may be used.</param>
    ///<param name="state">Cached dbms values.</param>
    ///<param name="checkAuthors">True if the number of authors shall be checked.</param>
    ///<param name="reserveAuthor">True if one more author has to fit into the license.</param>
    ///<param name="throwOnMismatch">True if dbms differences shall fail instead of warn.</param>
    ///<param name="coreFileVersion">Will be set to the verified version of PELVOVANCore.dll if empty.</param>
    //
    public void ValidateCachedActivation(
        out string errorString,
        string csConnectionString,
        bool isCompactEdition,
        string dbmsServer,
        string databaseName,
        bool useCachedData,
        ref ActivationState state,
        bool checkAuthors,
        bool reserveAuthor,
        bool throwOnMismatch,
        ref string coreFileVersion)
    {
        // Only the outputs and LastErrorCode are reset here. The state keeps its values unless the
        // reload below runs.
        LastErrorCode = ActivationErrorCode.Success;
        string errorMessage = string.Empty;
        errorString = string.Empty;
        // Cached values are reused when useCachedData is set and the last load is less than thirty
        // minutes old. Both sides use local DateTime.Now. Example: loaded at 10:00, a call at
        // 10:20 reuses the values and a call at 10:31 reloads them.
        TimeSpan maxSpan = new TimeSpan(0, 30, 0);

        // consider cached values valid when available and recently queried
        if (!useCachedData || (state.LastCheckUtc < DateTime.Now - maxSpan))
        {
            // invalidate old data
            state.SessionId = default(Guid);
            // The state is cleared before the queries run. If any step throws, LastCheckUtc stays
            // at MinValue and the next call reloads even when cached data is allowed.
            state.SessionToken = ResourceStrings.Get(-1792908816);
            state.ExpiryUtc = DateTime.MaxValue;
            state.ActivationData = null;
            state.RetryCount = int.MaxValue;
            state.LastCheckUtc = DateTime.MinValue;

            SqlCeConnection compactConnection = null;
            SqlConnection sqlConnection = null;
            DbConnection connection = null;

            // The connection type decides which provider runs the queries, and CreateCommand uses
            // the same flag so each command matches its connection.
            if (isCompactEdition)
            {
                compactConnection = new SqlCeConnection(csConnectionString);
                connection = compactConnection;
            }
            else
            {
                sqlConnection = new SqlConnection(csConnectionString);
                connection = sqlConnection;
            }

            DbCommand command = null;

            try
            {
                connection.Open();

                // system identity and stored activation
                command = CreateCommand(isCompactEdition, ResourceStrings.Get(-1792906574), compactConnection, sqlConnection);
                DbDataReader reader = command.ExecuteReader();
                object[] values = new object[4];
                reader.Read();
                if (reader.GetValues(values) != 4)
                {
                    LastErrorCode = ActivationErrorCode.DataGenerationError;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792908076));
                }

                // SessionId, SessionToken and ExpiryUtc receive the first three columns, in the
                // same order that RecordActivation reads as system id, system name and install
                // date. The later checks compare them against those fields of the record.
                state.SessionId = (Guid)values[0];
                state.SessionToken = values[1].ToString();
                state.ExpiryUtc = DateTime.SpecifyKind((DateTime)values[2], DateTimeKind.Utc);
                string storedActivation = values[3].ToString();

                if (reader.NextResult())
                {
                    LastErrorCode = ActivationErrorCode.DataGenerationError;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792908076));
                }

                reader.Close();
                command.Dispose();
                command = null;

                // number of authors
                state.RetryCount = QuerySingleInt(
                    CreateCommand(isCompactEdition, ResourceStrings.Get(-1792905071), compactConnection, sqlConnection),
                    ResourceStrings.Get(-1792908076),
                    ResourceStrings.Get(-1792908076),
                    ActivationErrorCode.DataGenerationError);

                // number of nodes
                state.StatusCode = QuerySingleInt(
                    CreateCommand(isCompactEdition, ResourceStrings.Get(-1792901552), compactConnection, sqlConnection),
                    ResourceStrings.Get(-1792908076),
                    ResourceStrings.Get(-1792908076),
                    ActivationErrorCode.DataGenerationError);

                // The connection is closed before the parsing and hashing, which need no database
                // access.
                connection.Close();
                connection.Dispose();
                connection = null;

                if (storedActivation == ResourceStrings.Get(-1792908173))
                {
                    LastErrorCode = ActivationErrorCode.ActivationDisabled;
                    throw new InvalidOperationException(ResourceStrings.Get(-1792908128));
                }

                // isolate the record checksum
                string startMarker = ResourceStrings.Get(-1792908264);
                int startIndex = storedActivation.IndexOf(startMarker, 0);
                if (startIndex < 0)
                {
                    errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912885), startIndex);
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(errorMessage);
                }

                string endMarker = ResourceStrings.Get(-1792908224);
                int endIndex = storedActivation.IndexOf(endMarker, startIndex);
                if (endIndex < 0)
                {
                    errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912826), endIndex);
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(errorMessage);
                }

                // Example: the start marker is found at 100 and has length 10, and the end marker
                // is at 130. Then hashStart is 110 and the hash text is the 20 characters from 110
                // to 129.
                int hashStart = startIndex + startMarker.Length;
                string recordHashB64 = storedActivation.Substring(hashStart, endIndex - hashStart);
                byte[] recordHashBytes = null;

                try
                {
                    recordHashBytes = Convert.FromBase64String(recordHashB64);
                }
                catch (FormatException)
                {
                    // A checksum that is not valid base64 counts as a ChecksumError.
                    errorMessage = ResourceStrings.Get(-1792912777);
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(errorMessage);
                }

                string storedHash = Encoding.UTF8.GetString(recordHashBytes);
                // This drops the two newline characters RecordActivation wrote after the
                // activation text, so the hash input here matches the one written there. With the
                // start marker at 500, characters 0 to 497 are kept.
                string activationPart = storedActivation.Substring(0, startIndex - 2);

                // the connected server must match or be listed as allowed alternative
                if (state.StatusMessage != dbmsServer)
                {
                    string allowedServer = ResourceStrings.Get(-1792912702) + dbmsServer + ResourceStrings.Get(-1792902215);
                    if (!state.LogDetails.Contains(allowedServer))
                    {
                        errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912687), state.StatusMessage, state.LogDetails);
                        LastErrorCode = ActivationErrorCode.ProviderMismatch;
                        throw new InvalidOperationException(errorMessage);
                    }
                }

                // the connected database must match or be listed as allowed alternative
                if (state.ErrorDetails != databaseName)
                {
                    string allowedDatabase = ResourceStrings.Get(-1792912630) + databaseName + ResourceStrings.Get(-1792902215);
                    if (!state.LogDetails.Contains(allowedDatabase))
                    {
                        errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912606), state.ErrorDetails, state.LogDetails);
                        LastErrorCode = ActivationErrorCode.DatabaseNameMismatch;
                        throw new InvalidOperationException(errorMessage);
                    }
                }

                // verify the record is bound to this system
                string computedHash = ComputeSha256Hex(activationPart + state.SessionId.ToString() + state.SessionToken + ResourceStrings.Get(-1792907535));
                if (computedHash != storedHash)
                {
                    errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912547), computedHash, storedHash);
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(errorMessage);
                }

                // ParseActivationData checks the marker layout and the signature before the record
                // is cached. It also resets LastErrorCode itself.
                state.ActivationData = ParseActivationData(storedActivation, true);
                IsActivationDataValid(Assembly.GetCallingAssembly(), state.ActivationData);
            }
            catch (InvalidOperationException)
            {
                // Specific failures keep their own message and LastErrorCode. Everything else is
                // wrapped below.
                throw;
            }
            catch (Exception exc)
            {
                throw new InvalidOperationException(ResourceStrings.Get(-1792912486), exc);
            }

            // The timestamp is set only after a complete successful load, so a partial load is
            // never treated as fresh.
            state.LastCheckUtc = DateTime.Now;
        }

        // Everything from here on runs on both fresh and cached state, so cached data is still
        // checked against the current time.
        DateTime nowUtc = DateTime.UtcNow;

        // time of installation must not be in the future
        if (state.ExpiryUtc > nowUtc)
        {
            // A value of ExpiryUtc later than the current UTC time is reported as
            // SystemTimeMismatch.
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912408), state.ExpiryUtc, nowUtc);
            LastErrorCode = ActivationErrorCode.SystemTimeMismatch;
            throw new InvalidOperationException(errorMessage);
        }

        // pre-activations with unknown fields are not compared against the dbms
        bool warnOnly = (state.ActivationData.databaseName == ResourceStrings.Get(-1792909275)) ||
            (state.ActivationData.dbmsServer == ResourceStrings.Get(-1792909275)) ||
            (state.ActivationData.systemName == ResourceStrings.Get(-1792909275));
        // The same pre-activation relaxation as in ValidateActivation. Comparisons with the
        // database are skipped only when placeholders are present and nothing has been activated
        // yet.
        bool checkSystem = !warnOnly || (state.ActivationData.activations > 0);

        if (checkSystem && (state.SessionId != state.ActivationData.systemId))
        {
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909230), state.SessionId, state.ActivationData.systemId);
            LastErrorCode = ActivationErrorCode.SystemIdMismatch;
            throw new InvalidOperationException(errorMessage);
        }

        if (checkSystem && (state.SessionToken != state.ActivationData.systemName))
        {
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909184), state.SessionToken, state.ActivationData.systemName);
            LastErrorCode = ActivationErrorCode.SystemNameMismatch;
            throw new InvalidOperationException(errorMessage);
        }

        // check dbmsServer, case-insensitive
        String configDbms = dbmsServer.ToLower();
        // The server comparison is case-insensitive through current-culture lowercasing, while the
        // database name below is compared exactly.
        String recordDbms = state.ActivationData.dbmsServer.ToLower();
        if (checkSystem && (configDbms != recordDbms))
        {
            errorMessage = ResourceStrings.Get(-1792909126) + string.Format(ResourceStrings.Get(-1792909083),
                dbmsServer, configDbms, databaseName, state.ActivationData.dbmsServer, recordDbms, state.ActivationData.databaseName);
            LastErrorCode = ActivationErrorCode.MachineConstraintsNotMet;
            // throwOnMismatch selects between failing and warning. In both cases LastErrorCode
            // becomes MachineConstraintsNotMet, so a normal return can still carry that code.
            if (throwOnMismatch)
                throw new InvalidOperationException(errorMessage);

            errorString = errorString + ResourceStrings.Get(-1792908917) + errorMessage;
        }

        // check databaseName
        if (checkSystem && (databaseName != state.ActivationData.databaseName))
        {
            errorMessage = ResourceStrings.Get(-1792909126) + string.Format(ResourceStrings.Get(-1792908912),
                dbmsServer, databaseName, state.ActivationData.dbmsServer, state.ActivationData.databaseName);
            LastErrorCode = ActivationErrorCode.MachineConstraintsNotMet;
            if (throwOnMismatch)
                throw new InvalidOperationException(errorMessage);

            errorString = errorString + ResourceStrings.Get(-1792908917) + errorMessage;
        }

        // allow maximum time difference of one minute
        double diffRecord = (state.ExpiryUtc - state.ActivationData.systemInstallDateUtc).TotalSeconds;
        if (diffRecord < 0)
            diffRecord = -diffRecord;

        if (!warnOnly && (diffRecord > 60))
        {
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792913324), state.ExpiryUtc, state.ActivationData.systemInstallDateUtc);
            LastErrorCode = ActivationErrorCode.SystemTimeMismatch;
            throw new InvalidOperationException(errorMessage);
        }

        // generation time has to be in the past
        if (state.ActivationData.generationTimeUtc > nowUtc)
        {
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792913216), state.ActivationData.generationTimeUtc, nowUtc);
            LastErrorCode = ActivationErrorCode.DataGenerationError;
            throw new InvalidOperationException(errorMessage);
        }

        // check expiry
        if (state.ActivationData.activationValidTillUtc <= nowUtc)
        {
            LastErrorCode = ActivationErrorCode.ActivationExpired;
            throw new InvalidOperationException(ResourceStrings.Get(-1792913098));
        }

        // check number of nodes
        if ((state.ActivationData.maxNodes != 0) && (state.StatusCode > state.ActivationData.maxNodes))
        {
            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792913068), state.StatusCode, state.ActivationData.maxNodes);
            LastErrorCode = ActivationErrorCode.MaxNodesExceeded;
            throw new InvalidOperationException(errorMessage);
        }

        // check number of authors
        if (checkAuthors)
        {
            int allowedAuthors = state.ActivationData.maxAuthors;
            // Reserving a place for one more author lowers the allowance by one. With maxAuthors 5
            // and five authors, the check passes without reservation and fails with it, since 5 >
            // 4.
            if (reserveAuthor)
                allowedAuthors--;

            if (state.RetryCount > allowedAuthors)
            {
                errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792913017), state.RetryCount, state.ActivationData.maxAuthors, reserveAuthor);
                LastErrorCode = ActivationErrorCode.MaxAuthorsExceeded;
                throw new InvalidOperationException(errorMessage);
            }
        }

        // check if we use a compatible PELVOVANCore.dll version
        if (string.IsNullOrEmpty(coreFileVersion))
        {
            string gotVer = FileVersionInfo.GetVersionInfo(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + ResourceStrings.Get(-1792902946)).FileVersion;
            Regex regexPELVOVANCoreDll = new Regex(state.ActivationData.versionCheckPELVOVANCoreDllRegex, RegexOptions.None);

            // The same unanchored substring match as in RecordActivation, here using the pattern
            // from the cached record.
            if (regexPELVOVANCoreDll.IsMatch(gotVer))
            {
                coreFileVersion = gotVer;
                return;
            }

            errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912167), state.ActivationData.versionCheckPELVOVANCoreDllRegex, gotVer);
            LastErrorCode = ActivationErrorCode.VersionMismatch;
            throw new InvalidOperationException(errorMessage);
        }
    }

    //
    ///<summary>Isolates, verifies and de-serializes the signed activation data.</summary>
    ///<param name="activationData">The activation data.</param>
    ///<param name="includesRecordSignature">True if the data is followed by the record checksum block.</param>
    //
    public PELVOVANActivationData ParseActivationData(string activationData, bool includesRecordSignature)
    {
        // Resetting here also overwrites any code a calling method had set before this call.
        LastErrorCode = ActivationErrorCode.Success;

        string[] toDecode;
        // The eight-marker form is the stored record that RecordActivation wrote, with its
        // checksum block. The six-marker form is plain activation data without it.
        if (includesRecordSignature)
        {
            toDecode = new string[] {
                ResourceStrings.Get(-1792907502),
                ResourceStrings.Get(-1792907456),
                ResourceStrings.Get(-1792907414),
                ResourceStrings.Get(-1792907370),
                ResourceStrings.Get(-1792907322),
                ResourceStrings.Get(-1792907288),
                ResourceStrings.Get(-1792908264),
                ResourceStrings.Get(-1792908224) };
        }
        else
        {
            toDecode = new string[] {
                ResourceStrings.Get(-1792907502),
                ResourceStrings.Get(-1792907456),
                ResourceStrings.Get(-1792907414),
                ResourceStrings.Get(-1792907370),
                ResourceStrings.Get(-1792907322),
                ResourceStrings.Get(-1792907288) };
        }

        string dataB64 = string.Empty;
        string dataSignature = string.Empty;

        // ignore line breaks
        activationData = activationData.Replace(ResourceStrings.Get(-1792908182), string.Empty);

        // The same consume-in-order parsing as in ValidateActivation. Text before markers 2 and 4
        // is captured as data and signature, and text before marker 7 (the record checksum) is
        // accepted but discarded, since ValidateCachedActivation checks it.
        for (int i = 0; i < toDecode.Length; i++)
        {
            int index = activationData.IndexOf(toDecode[i], 0);

            if (index < 0)
            {
                // The error message includes the remaining activation text, to help diagnose
                // layout problems.
                string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792912950), i, toDecode[i], index, activationData);
                LastErrorCode = ActivationErrorCode.ChecksumError;
                throw new InvalidOperationException(errorMessage);
            }

            // shave off previous snippet
            if (index > 0)
            {
                if (i == 2)
                    dataB64 = activationData.Substring(0, index);
                else if (i == 4)
                    dataSignature = activationData.Substring(0, index);
                else if (i != 7)
                {
                    string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909747), i, toDecode[i], index);
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(errorMessage);
                }

                activationData = activationData.Remove(0, index);
            }

            // shave off current token
            activationData = activationData.Remove(0, toDecode[i].Length);
        }

        // Both payloads must be present, and nothing may follow the last marker.
        bool incomplete = (dataB64 == string.Empty) || (dataSignature == string.Empty) || (activationData != string.Empty);
        if (incomplete)
        {
            string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909653), incomplete);
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(errorMessage);
        }

        byte[] decoded = null;
        try
        {
            decoded = Convert.FromBase64String(dataB64);
        }
        catch (FormatException)
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909593));
        }

        // convert byte array to string
        string dataXml = Encoding.UTF8.GetString(decoded);
        string toHash = dataXml + ResourceStrings.Get(-1792907876);
        // LastErrorCode is set to ChecksumError before hashing and verification, so an unexpected
        // exception from those steps leaves that code. It is reset to Success only after the
        // signature has been verified.
        LastErrorCode = ActivationErrorCode.ChecksumError;
        string dataHash = ComputeSha256Hex(toHash);

        try
        {
            // A format check only, so that VerifySignature cannot throw FormatException for this
            // input.
            Convert.FromBase64String(dataSignature);
        }
        catch (FormatException)
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909540));
        }

        // The data hash must be signed with the Production key, the same rule ValidateActivation
        // applies.
        if (!VerifySignature(dataHash, dataSignature, KeyType.Production))
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909478));
        }

        LastErrorCode = ActivationErrorCode.Success;

        // de-serialize the authenticated data
        PELVOVANActivationData deserializedActivationRecord = new PELVOVANActivationData();
        var serializer = new XmlSerializer(typeof(PELVOVANActivationData), typeof(PELVOVANActivationData).GetNestedTypes());

        using (var reader = new StringReader(dataXml))
        {
            deserializedActivationRecord = (PELVOVANActivationData)serializer.Deserialize(reader);
        }

        // When RecordActivation or ValidateCachedActivation calls this method, the calling
        // assembly is this class's own assembly, so CheckAssemblyLocation inspects it rather than
        // the outer caller.
        if (!IsActivationDataValid(Assembly.GetCallingAssembly(), deserializedActivationRecord))
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909478));
        }

        return deserializedActivationRecord;
    }

    //
    ///<summary>Isolates and verifies all parts of an activation including the diagnostic report.</summary>
    ///<param name="activationData">The activation data with diagnostic report.</param>
    ///<param name="deserializedActivationRecord">Will be set to the decoded activation data.</param>
    ///<param name="diagnosticReport">Will be set to the decoded diagnostic report.</param>
    //
    public void DecodeActivationPayload(
        string activationData,
        ref PELVOVANActivationData deserializedActivationRecord,
        ref string diagnosticReport)
    {
        LastErrorCode = ActivationErrorCode.Success;
        // The unmodified text is kept because the envelope hash was computed over the text with
        // its line breaks, as BuildActivationEnvelope produced it.
        string originalActivationData = activationData;

        // ignore line breaks
        activationData = activationData.Replace(ResourceStrings.Get(-1792908182), string.Empty);

        string dataB64 = string.Empty;
        string dataSignature = string.Empty;
        string recordSignature = string.Empty;
        string reportB64 = string.Empty;
        string reportHashB64 = string.Empty;
        string envelopeHashB64 = string.Empty;

        // These fourteen markers follow the order written by BuildActivationEnvelope. The payloads
        // sit before markers 2, 4, 6, 8, 10 and 12: the data, its signature, the record checksum,
        // the report, the report hash and the envelope hash. The first marker differs from the one
        // that starts ParseActivationData's list.
        string[] toDecode = {
            ResourceStrings.Get(-1792908658),
            ResourceStrings.Get(-1792907456),
            ResourceStrings.Get(-1792907414),
            ResourceStrings.Get(-1792907370),
            ResourceStrings.Get(-1792907322),
            ResourceStrings.Get(-1792908264),
            ResourceStrings.Get(-1792908224),
            ResourceStrings.Get(-1792908624),
            ResourceStrings.Get(-1792908583),
            ResourceStrings.Get(-1792908544),
            ResourceStrings.Get(-1792908481),
            ResourceStrings.Get(-1792908436),
            ResourceStrings.Get(-1792908386),
            ResourceStrings.Get(-1792908350) };

        // The same consume-in-order scheme as in ParseActivationData. Text before a marker is only
        // allowed at the six payload positions.
        for (int i = 0; i < 14; i++)
        {
            int index = activationData.IndexOf(toDecode[i], 0);

            if (index < 0)
            {
                string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909432), i, toDecode[i], index);
                LastErrorCode = ActivationErrorCode.ChecksumError;
                throw new InvalidOperationException(errorMessage);
            }

            // shave off previous snippet
            if (index > 0)
            {
                if (i == 2)
                    dataB64 = activationData.Substring(0, index);
                else if (i == 4)
                    dataSignature = activationData.Substring(0, index);
                else if (i == 6)
                    recordSignature = activationData.Substring(0, index);
                else if (i == 8)
                    reportB64 = activationData.Substring(0, index);
                else if (i == 10)
                    reportHashB64 = activationData.Substring(0, index);
                else if (i == 12)
                    envelopeHashB64 = activationData.Substring(0, index);
                else
                {
                    string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909432), i, toDecode[i], index);
                    LastErrorCode = ActivationErrorCode.ChecksumError;
                    throw new InvalidOperationException(errorMessage);
                }

                activationData = activationData.Remove(0, index);
            }

            // shave off current token
            activationData = activationData.Remove(0, toDecode[i].Length);
        }

        // All six payloads are required, and no text may be left after the last marker.
        bool incomplete = (dataB64 == string.Empty) || (dataSignature == string.Empty) || (recordSignature == string.Empty) ||
            (reportB64 == string.Empty) || (reportHashB64 == string.Empty) || (envelopeHashB64 == string.Empty) ||
            (activationData != string.Empty);
        if (incomplete)
        {
            string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792909330), incomplete);
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(errorMessage);
        }

        byte[] decoded = null;
        try
        {
            decoded = Convert.FromBase64String(dataB64);
        }
        catch (FormatException)
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909593));
        }

        // convert byte array to string
        string dataXml = Encoding.UTF8.GetString(decoded);
        string toHash = dataXml + ResourceStrings.Get(-1792907876);
        // ChecksumError is held until the signature verifies, as in ParseActivationData. On
        // success, LastErrorCode is left at ChecksumError here and is not reset.
        LastErrorCode = ActivationErrorCode.ChecksumError;
        string dataHash = ComputeSha256Hex(toHash);

        try
        {
            Convert.FromBase64String(dataSignature);
        }
        catch (FormatException)
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909540));
        }

        if (!VerifySignature(dataHash, dataSignature, KeyType.Production))
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792909478));
        }

        // diagnostic report
        try
        {
            // The diagnostic report comes back as UTF-8 text through the ref parameter, even when
            // the envelope check below then fails.
            decoded = Convert.FromBase64String(reportB64);
        }
        catch (FormatException)
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792910306));
        }

        diagnosticReport = Encoding.UTF8.GetString(decoded);

        // checksum over the whole envelope
        try
        {
            decoded = Convert.FromBase64String(envelopeHashB64);
        }
        catch (FormatException)
        {
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(ResourceStrings.Get(-1792910254));
        }

        // The envelope hash was stored as base64 of the hex text, so decoding gives back the
        // 64-character hex string.
        string storedEnvelopeHash = Encoding.UTF8.GetString(decoded);

        // remove the checksum itself from the envelope before hashing
        StringBuilder withHash = new StringBuilder(string.Empty);
        withHash.AppendLine(ResourceStrings.Get(-1792908436));
        withHash.AppendLine(envelopeHashB64);
        withHash.AppendLine(ResourceStrings.Get(-1792908386));

        StringBuilder withoutHash = new StringBuilder(string.Empty);
        withoutHash.AppendLine(ResourceStrings.Get(-1792908436));
        withoutHash.AppendLine(ResourceStrings.Get(-1792908386));

        originalActivationData = originalActivationData.Replace(withHash.ToString(), withoutHash.ToString());
        // The same fixed suffix as in ValidateActivation is appended before hashing.
        string computedEnvelopeHash = ComputeSha256Hex(originalActivationData + ResourceStrings.Get(-1792908298));

        if (storedEnvelopeHash != computedEnvelopeHash)
        {
            string errorMessage = ResourceStrings.Get(-1792909257) + string.Format(ResourceStrings.Get(-1792910190), storedEnvelopeHash, computedEnvelopeHash);
            LastErrorCode = ActivationErrorCode.ChecksumError;
            throw new InvalidOperationException(errorMessage);
        }

        // de-serialize the authenticated data
        var serializer = new XmlSerializer(typeof(PELVOVANActivationData), typeof(PELVOVANActivationData).GetNestedTypes());
        using (var reader = new StringReader(dataXml))
        {
            deserializedActivationRecord = (PELVOVANActivationData)serializer.Deserialize(reader);
        }
    }

    /// <summary>
    /// Evaluates every rule and combines the results with AND, so it returns false if any rule
    /// fails instead of stopping at the first one. It throws only through CheckAssemblyLocation or
    /// when building its reference values. A record with activations &gt; 0 gets stricter rules;
    /// activations == 0 is the pre-activation case, where placeholders are allowed.
    /// </summary>
    public static bool IsActivationDataValid(Assembly insideAssembly, PELVOVANActivationData insideLicenseManager)
    {
        CheckAssemblyLocation(insideAssembly);

        // default to valid token
        bool result = true;
        bool product = false;

        // an unset GUID
        Guid guidtestmode = default(Guid);

        // Fixed reference values: the Unix epoch, a release time, and three partner ids from
        // resources that select the author limit and the validity rules below.
        var epochTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        var releaseTime = new DateTime(2017, 3, 28, 0, 0, 0, DateTimeKind.Utc);
        var transportRuleId = new Guid(ResourceStrings.Get(-1792910073));
        var guidCustomer = new Guid(ResourceStrings.Get(-1792910038));
        var guidMachine = new Guid(ResourceStrings.Get(-1792909999));

        // Once a record has been activated it must carry a non-empty system id.
        if (insideLicenseManager.activations > 0)
        {
            // 1: systemId
            product = (insideLicenseManager.systemId != guidtestmode);
            result = result && product;
        }

        // systemName is known
        product = (insideLicenseManager.systemName != string.Empty);

        // check if we have unknown fields inside of pre-activation license, relax some checks for that case
        bool warnOnly = (insideLicenseManager.databaseName == ResourceStrings.Get(-1792909275)) ||
            (insideLicenseManager.dbmsServer == ResourceStrings.Get(-1792909275)) ||
            (insideLicenseManager.systemName == ResourceStrings.Get(-1792909275));

        // An empty system name fails in every case. Once activated, the placeholder is no longer
        // accepted either.
        result = result && product;

        if (insideLicenseManager.activations > 0)
        {
            // 2: systemName is known
            product = product && !warnOnly;
            result = result && product;
        }

        // Activated records need an install date at or after the release time, while
        // pre-activations must use exactly the Unix epoch.
        if (insideLicenseManager.activations > 0)
        {
            // 4: system install date not before release
            product = insideLicenseManager.systemInstallDateUtc >= releaseTime;
        }
        else
        {
            // 4: pre-activation case
            product = (insideLicenseManager.systemInstallDateUtc == epochTime);
        }

        result = result && product;

        // 5: dbms server is something
        product = (insideLicenseManager.dbmsServer != string.Empty);
        // The server must not be empty, and once activated it must not be the placeholder.
        result = result && product;

        if (insideLicenseManager.activations > 0)
        {
            // 6: dbms server is known
            product = product && !warnOnly;
            result = result && product;
        }

        // 7: database name is something
        product = (insideLicenseManager.databaseName != string.Empty);
        // The same two-step rule applies to the database name.
        result = result && product;

        if (insideLicenseManager.activations > 0)
        {
            // 8: database name is known
            product = product && !warnOnly;
            result = result && product;
        }

        // 10: number of authors falls into the reasonable interval
        int maxAuthorsLimit = 5000;

        // Authors must lie between 0 and 5000, or between 0 and 100000 when the partner id equals
        // guidMachine. Example: 6000 fails for other partners and passes for that one.
        if (insideLicenseManager.partnerId == guidMachine)
            maxAuthorsLimit = 100000;

        product = (insideLicenseManager.maxAuthors >= 0) && (insideLicenseManager.maxAuthors <= maxAuthorsLimit);
        result = result && product;

        // 11: max number of nodes are not weird
        product = (insideLicenseManager.maxNodes >= 0);
        // Nodes must not be negative, and 0 stands for unlimited elsewhere.
        result = result && product;

        // 19: versionCheck is non-empty!
        product = (insideLicenseManager.versionCheckPELVOVANCoreDllRegex != string.Empty);

        // The version pattern must not be empty, must compile, and must not match the resource
        // version string. Any exception from building or running the regex counts as a failure. An
        // empty pattern would fail anyway, because it matches every string.
        try
        {
            var regex = new Regex(insideLicenseManager.versionCheckPELVOVANCoreDllRegex, RegexOptions.None);

            // a pattern matching the development version is not allowed
            if (regex.IsMatch(ResourceStrings.Get(-1792909948)))
            {
                // invalidate result
                product = false;
            }
        }
        catch
        {
            // invalidate result on exception
            product = false;
        }

        result = result && product;

        // Order id and partner id must be set once the record is activated.
        if (insideLicenseManager.activations > 0)
        {
            // order Id is known
            product = (insideLicenseManager.orderId != guidtestmode);
            result = result && product;
        }

        if (insideLicenseManager.activations > 0)
        {
            // partner Id is known
            product = (insideLicenseManager.partnerId != guidtestmode);
            result = result && product;
        }

        // activation count number is not negative
        product = (insideLicenseManager.activations >= 0);
        result = result && product;

        // validity period depends on the partner
        product = (insideLicenseManager.activationValidTillUtc >= releaseTime);

        if (insideLicenseManager.partnerId == transportRuleId)
        {
            DateTime upperValidityLimit = DateTime.UtcNow.AddYears(5);
            DateTime periodLimitToken = new DateTime(2100, 12, 31, 0, 0, 0, DateTimeKind.Utc);

            product = product && (
                (insideLicenseManager.activationValidTillUtc < upperValidityLimit) || (insideLicenseManager.activationValidTillUtc == periodLimitToken));
        }
        else if (insideLicenseManager.partnerId == guidCustomer)
        {
            DateTime upperValidityLimit = DateTime.UtcNow.AddYears(10);

            product = product && (insideLicenseManager.activationValidTillUtc < upperValidityLimit);
        }
        else if (insideLicenseManager.partnerId == guidMachine)
        {
            DateTime periodLimitToken = new DateTime(2100, 12, 31, 0, 0, 0, DateTimeKind.Utc);

            product = product && (insideLicenseManager.activationValidTillUtc == periodLimitToken);
        }
        else
        {
            DateTime upperValidityLimit = DateTime.UtcNow.AddYears(2);
            product = product && (insideLicenseManager.activationValidTillUtc < upperValidityLimit);
        }

        result = result && product;

        // Both generation times must lie strictly in the past, and the first one cannot come after
        // the latest one.
        product = (insideLicenseManager.generationTimeUtc < DateTime.UtcNow);
        result = result && product;

        // The person and machine codes for both generations must lie between 0 and 6, inclusive.
        product = (insideLicenseManager.generationPerson >= 0) && (insideLicenseManager.generationPerson <= 6);
        result = result && product;

        product = (insideLicenseManager.generationMachine >= 0) && (insideLicenseManager.generationMachine <= 6);
        result = result && product;

        product = (insideLicenseManager.generation1stTimeUtc < DateTime.UtcNow);
        product = product && (insideLicenseManager.generation1stTimeUtc <= insideLicenseManager.generationTimeUtc);
        result = result && product;

        product = (insideLicenseManager.generation1stPerson >= 0) && (insideLicenseManager.generation1stPerson <= 6);
        result = result && product;

        product = (insideLicenseManager.generation1stMachine >= 0) && (insideLicenseManager.generation1stMachine <= 6);
        result = result && product;

        // End-customer name, department and address must not be empty, and once activated they
        // must not be placeholders. The customer id must also be set in that case.
        product = (insideLicenseManager.endCustomerName != string.Empty);
        result = result && product;

        if (insideLicenseManager.activations > 0)
        {
            product = product && !warnOnly;
            result = result && product;
        }

        if (insideLicenseManager.activations > 0)
        {
            product = (insideLicenseManager.endCustomerId != guidtestmode);
            result = result && product;
        }

        product = (insideLicenseManager.endCustomerDepartment != string.Empty);
        result = result && product;

        if (insideLicenseManager.activations > 0)
        {
            product = product && !warnOnly;
            result = result && product;
        }

        product = (insideLicenseManager.endCustomerAddress != string.Empty);
        result = result && product;

        if (insideLicenseManager.activations > 0)
        {
            product = product && !warnOnly;
            result = result && product;
        }

        // Both issuer fields must equal their resource strings exactly, case included.
        product = (insideLicenseManager.licenseIssuerCompany == ResourceStrings.Get(-1792909930));
        result = result && product;

        product = (insideLicenseManager.licenseIssuerAddress == ResourceStrings.Get(-1792909920));
        result = result && product;

        return result;
    }

    //
    ///<summary>Asserts the activation count, expiry and generation time of the given activation data.</summary>
    ///<param name="expectFirstActivation">True if the data must not have been activated yet.</param>
    ///<param name="activationData">Check these activation data.</param>
    //
    public void AssertActivationState(bool expectFirstActivation, PELVOVANActivationData activationData)
    {
        // Runs all three checks and collects every failure into one message before throwing.
        // LastErrorCode ends up as the code of the last check that failed.
        LastErrorCode = ActivationErrorCode.Success;
        string errorString = ResourceStrings.Get(-1792909850);
        bool result = true;
        bool product;

        // activation count
        if (expectFirstActivation)
            product = activationData.activations == 0;
        else
            product = activationData.activations > 0;

        // Example: when both the counter check and the expiry check fail, the message lists both
        // and LastErrorCode ends as ActivationDateInvalid.
        result = result && product;

        if (!product)
        {
            errorString += string.Format(ResourceStrings.Get(-1792909847), activationData.activations);
            LastErrorCode = ActivationErrorCode.ActivationCounterMismatch;
        }

        // expiry
        product = activationData.activationValidTillUtc >= DateTime.UtcNow;
        result = result && product;

        if (!product)
        {
            errorString += string.Format(ResourceStrings.Get(-1792910834), activationData.activationValidTillUtc);
            LastErrorCode = ActivationErrorCode.ActivationDateInvalid;
        }

        // generation time has to be in the past
        product = activationData.generationTimeUtc < DateTime.UtcNow;
        result = result && product;

        if (!product)
        {
            errorString += string.Format(ResourceStrings.Get(-1792910801), activationData.generationTimeUtc);
            LastErrorCode = ActivationErrorCode.DataGenerationError;
        }

        if (!result)
            throw new InvalidOperationException(errorString);
    }

    public static void CheckAssemblyLocation(Assembly insideAssembly)
    {
        // CodeBase is the assembly's location as a URI string. It must end with one of three
        // resource suffixes, compared with the default EndsWith, which is case-sensitive and
        // culture-sensitive.
        string codeBase = insideAssembly.CodeBase;

        if (!(codeBase.EndsWith(ResourceStrings.Get(-1792910781)) ||
            codeBase.EndsWith(ResourceStrings.Get(-1792910753)) ||
            codeBase.EndsWith(ResourceStrings.Get(-1792910737))))
        {
            throw new InvalidOperationException(ResourceStrings.Get(-1792910724));
        }
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Writes the fourteen-marker layout that DecodeActivationPayload parses. Each part ends in
    /// Environment.NewLine, except the final marker. When the envelope hash is null its line is
    /// left out entirely, not written empty, so removing the hash line from the final envelope
    /// gives back exactly the hashed first version.
    /// </summary>
    private static string BuildActivationEnvelope(
        string dataB64,
        string dataSignature,
        string recordSignature,
        string reportB64,
        string reportHashB64,
        string envelopeHashB64)
    {
        StringBuilder sb = new StringBuilder(string.Empty);
        sb.AppendLine(ResourceStrings.Get(-1792908658));
        sb.AppendLine(ResourceStrings.Get(-1792907456));
        sb.AppendLine(dataB64);
        sb.AppendLine(ResourceStrings.Get(-1792907414));
        sb.AppendLine(ResourceStrings.Get(-1792907370));
        sb.AppendLine(dataSignature);
        sb.AppendLine(ResourceStrings.Get(-1792907322));
        sb.AppendLine(ResourceStrings.Get(-1792908264));
        sb.AppendLine(recordSignature);
        sb.AppendLine(ResourceStrings.Get(-1792908224));
        sb.AppendLine(ResourceStrings.Get(-1792908624));
        sb.AppendLine(reportB64);
        sb.AppendLine(ResourceStrings.Get(-1792908583));
        sb.AppendLine(ResourceStrings.Get(-1792908544));
        sb.AppendLine(reportHashB64);
        sb.AppendLine(ResourceStrings.Get(-1792908481));
        sb.AppendLine(ResourceStrings.Get(-1792908436));

        // the envelope checksum is only present in the final envelope
        if (envelopeHashB64 != null)
            sb.AppendLine(envelopeHashB64);

        sb.AppendLine(ResourceStrings.Get(-1792908386));
        sb.Append(ResourceStrings.Get(-1792908350));
        return sb.ToString();
    }

    /// <summary>
    /// Returns a command for whichever provider the flag selects. Only the connection that matches
    /// the flag is used, so the other may be null.
    /// </summary>
    private static DbCommand CreateCommand(
        bool isCompactEdition,
        string query,
        SqlCeConnection compactConnection,
        SqlConnection sqlConnection)
    {
        if (isCompactEdition)
            return new SqlCeCommand(query, compactConnection);

        return new SqlCommand(query, sqlConnection);
    }

    /// <summary>
    /// Runs a query that must return one value in a single result set, and disposes both the
    /// command and the reader. GetValues copies at most one value here, so the count check only
    /// rejects a row without columns. The unboxing cast requires an Int32 column, and a wider type
    /// throws InvalidCastException.
    /// </summary>
    private int QuerySingleInt(
        DbCommand command,
        string missingValueMessage,
        string extraResultMessage,
        ActivationErrorCode failureCode)
    {
        using (command)
        using (DbDataReader reader = command.ExecuteReader())
        {
            object[] values = new object[1];
            reader.Read();
            if (reader.GetValues(values) != 1)
            {
                // The caller chooses which code to record: RecordActivation passes Success and
                // ValidateCachedActivation passes DataGenerationError.
                LastErrorCode = failureCode;
                throw new InvalidOperationException(missingValueMessage);
            }

            int value = (int)values[0];

            // A second result set means the query text is not the expected single scalar query, so
            // it is rejected.
            if (reader.NextResult())
            {
                LastErrorCode = failureCode;
                throw new InvalidOperationException(extraResultMessage);
            }

            return value;
        }
    }

    #endregion
}
