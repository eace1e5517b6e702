/*
 * Holds the decoded content of an activation record as a plain serializable data bag. It covers
 * the target database server and name, the system's identity and install date, an activation count
 * and validity end, a version regular expression, author and node limits, order and party
 * identifiers, end-customer and issuer text, and generation times with person and machine numbers
 * for both the latest and the first generation. Each property reads and writes its private field
 * directly with no validation, so nulls, negative counts and default dates are stored as given.
 */
using System;
namespace PELVOVAN.Internal.Activation {
    /// <summary>
    /// Serializable lets field-based formatters such as BinaryFormatter persist the private fields,
    /// so renaming a field breaks reading data written before the rename. XmlSerializer would
    /// instead use the public property names, so those names are also part of any XML form.
    /// </summary>
    [Serializable]
    public class PELVOVANActivationData {
        /// <summary>
        /// Each private field is reached only through its matching property below.
        /// </summary>
        private string _dbmsServer;
        private string _databaseName;
        private Guid _systemId;
        private string _systemName;
        /// <summary>
        /// DateTime fields start as DateTime.MinValue until set; the Utc suffix is only a name,
        /// since no Kind is checked or converted here.
        /// </summary>
        private DateTime _systemInstallDateUtc;
        /// <summary>
        /// Int counts and limits start at 0 and accept negative values; nothing in this class
        /// enforces a range.
        /// </summary>
        private int _activations;
        private DateTime _activationValidTillUtc;
        /// <summary>
        /// Kept as text only; no Regex is built or checked here, so an invalid pattern is accepted.
        /// </summary>
        private string _versionCheckPELVOVANCoreDllRegex;
        private int _maxAuthors;
        private int _maxNodes;
        /// <summary>
        /// Guid identifiers stay Guid.Empty when they are not set.
        /// </summary>
        private Guid _orderId;
        private Guid _partnerId;
        private Guid _resellerId;
        private Guid _endCustomerId;
        private string _endCustomerName;
        private string _endCustomerDepartment;
        private string _endCustomerAddress;
        private string _endCustomerMisc;
        private string _licenseIssuerCompany;
        private string _licenseIssuerAddress;
        private string _licenseIssuerMisc;
        /// <summary>
        /// The latest-generation values and the 1st-generation values are independent fields, so
        /// setting one set never changes the other.
        /// </summary>
        private DateTime _generationTimeUtc;
        private int _generationPerson;
        private int _generationMachine;
        private DateTime _generation1stTimeUtc;
        private int _generation1stPerson;
        private int _generation1stMachine;

        /// <summary>
        /// Properties keep the field names without the underscore, and each get or set passes
        /// straight through to its field.
        /// </summary>
        public string dbmsServer {
            get { return this._dbmsServer; }
            set { this._dbmsServer = value; }
        }

        public string databaseName {
            get { return this._databaseName; }
            set { this._databaseName = value; }
        }

        public Guid systemId {
            get { return this._systemId; }
            set { this._systemId = value; }
        }

        public string systemName {
            get { return this._systemName; }
            set { this._systemName = value; }
        }

        public DateTime systemInstallDateUtc {
            get { return this._systemInstallDateUtc; }
            set { this._systemInstallDateUtc = value; }
        }

        public int activations {
            get { return this._activations; }
            set { this._activations = value; }
        }

        public DateTime activationValidTillUtc {
            get { return this._activationValidTillUtc; }
            set { this._activationValidTillUtc = value; }
        }

        /// <summary>
        /// A caller that compiles this value as a Regex must handle a null or malformed pattern,
        /// because the setter accepts any string.
        /// </summary>
        public string versionCheckPELVOVANCoreDllRegex {
            get { return this._versionCheckPELVOVANCoreDllRegex; }
            set { this._versionCheckPELVOVANCoreDllRegex = value; }
        }

        public int maxAuthors {
            get { return this._maxAuthors; }
            set { this._maxAuthors = value; }
        }

        public int maxNodes {
            get { return this._maxNodes; }
            set { this._maxNodes = value; }
        }

        public Guid orderId {
            get { return this._orderId; }
            set { this._orderId = value; }
        }

        public Guid partnerId {
            get { return this._partnerId; }
            set { this._partnerId = value; }
        }

        public Guid resellerId {
            get { return this._resellerId; }
            set { this._resellerId = value; }
        }

        public Guid endCustomerId {
            get { return this._endCustomerId; }
            set { this._endCustomerId = value; }
        }

        public string endCustomerName {
            get { return this._endCustomerName; }
            set { this._endCustomerName = value; }
        }

        public string endCustomerDepartment {
            get { return this._endCustomerDepartment; }
            set { this._endCustomerDepartment = value; }
        }

        public string endCustomerAddress {
            get { return this._endCustomerAddress; }
            set { this._endCustomerAddress = value; }
        }

        public string endCustomerMisc {
            get { return this._endCustomerMisc; }
            set { this._endCustomerMisc = value; }
        }

        public string licenseIssuerCompany {
            get { return this._licenseIssuerCompany; }
            set { this._licenseIssuerCompany = value; }
        }

        public string licenseIssuerAddress {
            get { return this._licenseIssuerAddress; }
            set { this._licenseIssuerAddress = value; }
        }

        public string licenseIssuerMisc {
            get { return this._licenseIssuerMisc; }
            set { this._licenseIssuerMisc = value; }
        }

        public DateTime generationTimeUtc {
            get { return this._generationTimeUtc; }
            set { this._generationTimeUtc = value; }
        }

        public int generationPerson {
            get { return this._generationPerson; }
            set { this._generationPerson = value; }
        }

        public int generationMachine {
            get { return this._generationMachine; }
            set { this._generationMachine = value; }
        }

        /// <summary>
        /// The 1st-generation values have no link to the generation fields above; keeping them
        /// consistent is up to the caller.
        /// </summary>
        public DateTime generation1stTimeUtc {
            get { return this._generation1stTimeUtc; }
            set { this._generation1stTimeUtc = value; }
        }

        public int generation1stPerson {
            get { return this._generation1stPerson; }
            set { this._generation1stPerson = value; }
        }

        public int generation1stMachine {
            get { return this._generation1stMachine; }
            set { this._generation1stMachine = value; }
        }
    }
}
