namespace PELVOVAN.Internal.DataManagement.Tables
{
    using System;

    /// <summary>
    /// Used on properties to identify that they should be ignored on a given command type
    /// </summary>
    internal class DbIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DbIgnoreAttribute"/> class.
        /// </summary>
        /// <param name="ignoredOperations">The ignored operations.</param>
        public DbIgnoreAttribute(DatabaseOperations ignoredOperations)
        {
            // The value holds the operations for which the marked property is left out of
            // generated commands.
            IgnoredOperations = ignoredOperations;
        }

        /// <summary>
        /// Gets or sets the ignored operations.
        /// </summary>
        /// <value>The ignored operations.</value>
        public DatabaseOperations IgnoredOperations { get; set; }
    }
}
