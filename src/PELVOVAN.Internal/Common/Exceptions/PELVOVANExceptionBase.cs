using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Permissions;

using log4net.Core;

using PELVOVAN.Internal.Common.Configuration;

namespace PELVOVAN.Internal.Common.Exceptions
{
    /// <summary>
    /// The base implementation of all exceptions raised via PELVOVAN.
    /// </summary>
    /// 
    [Serializable]
    public class PELVOVANExceptionBase : Exception, IEquatable<IRSDKExceptionBase>, IComparable<IRSDKExceptionBase>, IRSDKExceptionBase
    {
        #region Fields

        /// <summary>
        /// Local repository path where subdirectory log resides.
        /// </summary>
        /// 
        private static string _localRepository;

        #endregion Fields

        #region Construction

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExceptionBase"/> class; the exception is written to the log.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        public PELVOVANExceptionBase(string message)
            : this(message, null, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExceptionBase"/> class; the exception is written to the log.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="innerException">
        /// The exception that is the cause of the current exception.
        /// </param>
        /// 
        public PELVOVANExceptionBase(string message, Exception innerException)
            : this(message, innerException, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExceptionBase"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter is not null reference,
        /// the current exception is raised in a catch block that handles the inner exception..
        /// </param>
        /// 
        /// <param name="writeToLog">
        /// The write to log.
        /// </param>
        /// 
        public PELVOVANExceptionBase(string message, Exception innerException, bool writeToLog)
            : this(message, innerException, writeToLog ? Level.Error : null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExceptionBase"/> class.
        /// </summary>
        /// 
        /// <param name="message">
        /// The message that describes the error.
        /// </param>
        /// 
        /// <param name="innerException">
        /// The exception that is the cause of the current exception. If the innerException parameter is not null reference,
        /// the current exception is raised in a catch block that handles the inner exception..
        /// </param>
        /// 
        /// <param name="level">
        /// Logging level.
        /// </param>
        /// 
        public PELVOVANExceptionBase(string message, Exception innerException, Level level)
            : base(message, innerException)
        {
            this.Guid = System.Guid.NewGuid();
            this.CreationTime = DateTime.Now;
            // A null level turns logging off; the bool constructor passes null when writeToLog is
            // false.
            if (level != null)
            {
                // Logging happens at construction, so an exception that is created but never
                // thrown is still logged.
                PELVOVANContainer.CurrentLog.Log(level, GetType().Name + @": " + message, innerException);
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PELVOVANExceptionBase"/> class.
        /// </summary>
        /// 
        /// <param name="info">
        /// The object that holds the serialized object data.
        /// </param>
        /// 
        /// <param name="context">
        /// The contextual information about the source or destination.
        /// </param>
        /// 
        [SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors", Justification = "All PELVOVAN exception must log.")]
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANExceptionBase(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Key names must match those written in GetObjectData; a missing key throws
            // SerializationException here.
            this.ErrorId = (PELVOVANErrorID)info.GetValue("ErrorId", typeof(PELVOVANErrorID));
            this.Guid = (Guid)info.GetValue("Id", typeof(Guid));
            this.CreationTime = (DateTime)info.GetValue("CreationTime", typeof(DateTime));
            // Deserialized exceptions are logged as errors again in the receiving process,
            // whatever level they were first logged with.
            PELVOVANContainer.CurrentLog.Error(this.Message, this.InnerException);
        }

        #endregion Construction

        #region Props

        /// <summary>
        /// The error identifier enumerator.
        /// </summary>
        ///
        public PELVOVANErrorID ErrorId { get; protected set; }

        /// <summary>
        /// Represents a localized message that describes the current exception.
        /// </summary>
        ///
        public virtual string LocalizedMessage
        {
            get
            {
                return this.Message;
            }
        }

        /// <summary>
        /// Represents the time at which the exception was created.
        /// </summary>
        ///
        public DateTime CreationTime { get; private set; }

        /// <summary>
        /// Represents global unique identifier.
        /// </summary>
        ///
        public Guid Guid { get; private set; }

        /// <summary>
        /// Gets a <see cref="Version" /> containing the version of the project in which <see cref="PELVOVANExceptionBase"/>
        /// was instantiated.
        /// </summary>
        ///
        public Version AssemblyVersion
        {
            get
            {
                // Reports the version of the assembly holding this code, not of the derived
                // exception's assembly.
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }

        /// <summary>
        /// Gets base location where logged can be stored.
        /// </summary>
        ///
        protected static string Location
        {
            get
            {
                // The container's log folder takes precedence; the repository folder is used only
                // when it is empty.
                string mailOrTempDir = PELVOVANContainer.CurrentLogFolder;

                if (string.IsNullOrEmpty(mailOrTempDir))
                {
                    if (string.IsNullOrEmpty(_localRepository))
                    {
                        // The repository path is read once and cached for all later calls.
                        _localRepository = ConfigFramework.LocalFileRepository;
                    }

                    mailOrTempDir = Path.Combine(_localRepository, @"Log");
                }

                if (!Directory.Exists(mailOrTempDir))
                {
                    // Creates the folder on first use, so reading Location has a file-system side
                    // effect.
                    Directory.CreateDirectory(mailOrTempDir);
                }

                return mailOrTempDir;
            }
        }

        #endregion Props

        #region Methods

        /// <summary>
        /// Sets the <see cref="SerializationInfo" /> with information about the exception.
        /// </summary>
        ///
        /// <param name="info">
        /// The <see cref="SerializationInfo" /> that holds the serialized object data about the exception being thrown.
        /// </param>
        ///
        /// <param name="context">
        /// The <see cref="StreamingContext" /> that contains contextual information about the source or destination.
        /// </param>
        ///
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Serializing
            base.GetObjectData(info, context);
            info.AddValue("ErrorId", this.ErrorId);
            info.AddValue("Id", this.Guid);
            info.AddValue("CreationTime", this.CreationTime);
            // Written for the receiving side only; the deserializing constructor does not read it
            // back.
            info.AddValue("AssemblyVersion", this.AssemblyVersion);
        }

        /// <summary>
        /// Indicates whether the current exception is equal to another exception.
        /// </summary>
        /// 
        /// <param name="other">
        /// An exception to compare with this exception.
        /// </param>
        /// 
        /// <returns>
        /// True if the current exception is equal to the other parameter; otherwise, false.
        /// </returns>
        /// 
        public bool Equals(IRSDKExceptionBase other)
        {
            if (other == null)
            {
                return false;
            }

            if (this.ErrorId == other.ErrorId)
            {
                if (this.Guid.Equals(other.Guid))
                {
                    // The subtraction is signed, so a negative difference always passes; only a
                    // positive gap of one second or more fails.
                    return (this.CreationTime - other.CreationTime).TotalSeconds < 1;
                }

                return false;
            }

            return false;
        }

        /// <summary>
        /// Compares the current instance with another exception.
        /// </summary>
        /// 
        /// <param name="other">
        /// An exception to compare with this exception.
        /// </param>
        /// 
        /// <returns>
        /// The return value has the following meanings:
        /// <list type="table">
        /// <listheader>
        /// <term> Value </term>
        /// <description> Meaning </description>
        /// </listheader>
        /// <item>
        /// <term> Less than zero </term>
        /// <description>
        /// This exception occurred before the <paramref name="other" /> parameter.
        /// </description>
        /// </item>
        /// <item>
        /// <term> Zero </term>
        /// <description>
        /// This exception occurred at the same time as the <paramref name="other" /> parameter.
        /// </description>
        /// </item>
        /// <item>
        /// <term> Greater than zero </term>
        /// <description>
        /// This exception occurred after the <paramref name="other" /> parameter.
        /// </description>
        /// </item>
        /// </list>
        /// </returns>
        /// 
        public int CompareTo(IRSDKExceptionBase other)
        {
            // Throws NullReferenceException for a null argument, unlike Equals, which returns
            // false.
            return this.CreationTime.CompareTo(other.CreationTime);
        }

        /// <summary>
        /// Gets the hash function.
        /// </summary>
        /// 
        public override int GetHashCode()
        {
            // Not derived from the fields Equals compares, so equal exceptions may have different
            // hash codes.
            return base.GetHashCode();
        }

        #endregion Methods
    }
}
