using System;
using PELVOVAN.CentralRepository.Interfaces;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// The class holds relevant information about a user in the system.
    /// </summary>
    public sealed class User : IEquatable<User>, IComparable<User>
    {
        /// <summary>
        /// Every public property reads and writes this internal object directly, so the public User
        /// is a live view of it, not a copy.
        /// </summary>
        private PELVOVAN.Internal.DataManagement.SharedClasses.User m_user;

        /// <summary>
        /// Creates an empty internal user. LogonName has to be set before the user is saved.
        /// </summary>
        public User()
            : this(new PELVOVAN.Internal.DataManagement.SharedClasses.User())
        {
        }

        public User(string logonName)
            : this(new PELVOVAN.Internal.DataManagement.SharedClasses.User(logonName))
        {
        }

        /// <summary>
        /// A null internal user is rejected here, so InternalUser is never null on any instance.
        /// </summary>
        internal User(PELVOVAN.Internal.DataManagement.SharedClasses.User user)
        {
            if (user == null)
            {
                throw new ArgumentNullException("user", "user must not be null or an empty string.");
            }
            Init(user);
        }

        /// <summary>
        /// Gets or sets the user logon name. This is a unique identifier for the user on a particular system.
        /// </summary>
        /// <remarks>A non empty name must be assigned or an PELVOVANNoLogonNameException is thrown when saving.</remarks>
        public string LogonName
        {
            get { return InternalUser.LogonName; }
            set { InternalUser.LogonName = value; }
        }

        /// <summary>
        /// Gets or sets the full name of the user. The full name of the user is where the user's first and last name is defined.
        /// </summary>
        public string FullName
        {
            get { return InternalUser.FullName; }
            set { InternalUser.FullName = value; }
        }

        /// <summary>
        /// Gets or sets the gender of the user. This value is used to construct a role dependent salutaion.
        /// </summary>
        public UserGender Gender
        {
            get { return InternalUser.Gender; }
            set { InternalUser.Gender = value; }
        }

        /// <summary>
        /// Gets or sets the user description. This can contain any additional user information e.g. e-mail address, phone number and any other comments.
        /// </summary>
        public string Description
        {
            get { return InternalUser.Description; }
            set { InternalUser.Description = value; }
        }

        /// <summary>
        /// Gets the user password shadow. A password shadow is a hashed/salted representation of a password.
        /// </summary>
        /// <remarks>The password shadow can only be modified by calling IUserAdministration.SetPassword</remarks>
        public byte[] PasswordShadow
        {
            // There is no setter. The shadow changes only through the administration API.
            get { return InternalUser.PasswordShadow; }
        }

        /// <summary>
        /// Gets or sets the user roles.
        /// </summary>
        /// <seealso cref="PELVOVAN.CentralRepository.UserRoles"/>
        public UserRoles Roles
        {
            get { return InternalUser.Roles; }
            set { InternalUser.Roles = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is a PELVOVAN author.
        /// </summary>
        public bool IsAuthor
        {
            get { return InternalUser.IsAuthor; }
            set { InternalUser.IsAuthor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is a PELVOVAN editor.
        /// </summary>
        public bool IsEditor
        {
            get { return InternalUser.IsEditor; }
            set { InternalUser.IsEditor = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is a PELVOVAN system administrator.
        /// </summary>
        public bool IsSystemAdministrator
        {
            get { return InternalUser.IsSystemAdministrator; }
            set { InternalUser.IsSystemAdministrator = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the user is a PELVOVAN reporting group administrator.
        /// </summary>
        public bool IsReportingGroupAdministrator
        {
            get { return InternalUser.IsReportingGroupAdministrator; }
            set { InternalUser.IsReportingGroupAdministrator = value; }
        }

        /// <summary>
        /// Gets or sets the unique custom user identifier.
        /// </summary>
        /// <remarks>Part of the custom integration reserved fields.</remarks>
        public Guid CustomGuid
        {
            get { return InternalUser.IntegrationGuid; }
            set { InternalUser.IntegrationGuid = value; }
        }

        /// <summary>
        /// Gets or sets an user defined custom number. This can hold any 64 bit signed integer. No constraints are set by PELVOVAN.
        /// </summary>
        /// <remarks>Part of the custom integration reserved fields.</remarks>
        public long CustomNumericField
        {
            get { return InternalUser.CustomNumericField; }
            set { InternalUser.CustomNumericField = value; }
        }

        /// <summary>
        /// Gets or sets an user defined custom string. No constraints are set by PELVOVAN.
        /// </summary>
        /// <remarks>Part of the custom integration reserved fields.</remarks>
        public string CustomStringField
        {
            get { return InternalUser.CustomStringField; }
            set { InternalUser.CustomStringField = value; }
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.User InternalUser
        {
            get { return m_user; }
        }

        private void Init(PELVOVAN.Internal.DataManagement.SharedClasses.User user)
        {
            m_user = user;
        }

        /// <summary>
        /// Tests whether the current <see cref="PELVOVAN.CentralRepository.Interfaces.User"/>  is equal to another <see cref="PELVOVAN.CentralRepository.Interfaces.User"/>.
        /// </summary>
        public bool Equals(User other)
        {
            // A null other throws NullReferenceException here, because other.InternalUser is
            // dereferenced without a check.
            return InternalUser.Equals(other.InternalUser);
        }

        /// <summary>
        /// Get the hash code associated with the object "this".
        /// </summary>
        /// <remarks>The hashing algorithm is based on the string representation of the <see cref="PELVOVAN.CentralRepository.Interfaces.User"/></remarks>
        public override int GetHashCode()
        {
            // The hash is taken from ToString, not from the fields that InternalUser.Equals
            // compares. It stays consistent with Equals only while equal users produce equal
            // strings.
            return ToString().GetHashCode();
        }

        /// <summary>
        /// Tests whether the current <see cref="PELVOVAN.CentralRepository.Interfaces.User"/>  is equal to another object.
        /// </summary>
        public override bool Equals(Object other)
        {
            try
            {
                // A null or non-User argument makes the cast or the dereference throw. The catch
                // turns that into false.
                return InternalUser.Equals(((User)other).InternalUser);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Comparesthe <see cref="PELVOVAN.CentralRepository.Interfaces.User"/> to another  <see cref="PELVOVAN.CentralRepository.Interfaces.User"/>
        /// </summary>
        public int CompareTo(User userB)
        {
            // A null userB throws instead of sorting first.
            return InternalUser.CompareTo(userB.InternalUser);
        }

        internal long GetId()
        {
            // The cast requires the internal user to derive from UniqueObject<long>. If it does
            // not, this throws InvalidCastException.
            return ((PELVOVAN.Internal.DataManagement.Core.UniqueObject<long>)InternalUser).Id;
        }

        internal Guid GetGuid()
        {
            return InternalUser.Guid;
        }
    }
}
