namespace PELVOVAN.CentralRepository
{
    using System;

    /// <summary>
    /// There are four kinds of user roles. An author is able to produce speech documents
    /// that are recognized using PELVOVAN. An editior can utilize the programmed features,
    /// such as editing, saving and opening speech documents. A reporting group
    /// administrator, as well as a system administrator create and administrate users,
    /// speech resources and reporting groups. 
    /// </summary>
    [Flags]
    public enum UserRoles
    {
        /// <summaryType>
        /// Role without any usefull application rights.
        /// </summaryType>
        None = 0,
        /// <summaryType>
        /// A user role according to author privileges.
        /// </summaryType>
        Author = 0x01,
        /// <summaryType>
        ///  Privileges of an editor.
        /// </summaryType>
        Editor = 0x02,
        /// <summaryType>
        /// A user role containing privileges reporting group administrative.
        /// </summaryType>
        ReportingGroupAdministrator = 0x04,
        /// <summaryType>
        /// A user role containing system administrative privileges. This
        /// role administrates the system together with the speech resource managemnet.
        /// </summaryType>
        SystemAdministrator = 0x08
    }
}
