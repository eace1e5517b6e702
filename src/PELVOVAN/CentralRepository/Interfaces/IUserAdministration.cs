using System.Collections.Generic;

namespace PELVOVAN.CentralRepository.Interfaces
{
    /// <summary>
    /// Builds an interface for anything related to user administration.
    /// </summary>
	public interface IUserAdministration
	{
        /// <summary>
        /// Create users.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        void CreateUser(User user, string password);

        /// <summary>
        /// Creates the user.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="passwordShadow">The password shadow.</param>
		void CreateUser(User user, byte[] passwordShadow);
        
        /// <summary>
        /// Gets the user.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <returns> Returns the logon name of the user. </returns>
        User GetUser(string logonName);

        /// <summary>
        /// Updates the user.
        /// </summary>
        /// <param name="user">The user.</param>
		void UpdateUser(User user);

        /// <summary>
        /// Changes the password.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="newPassword">The new password.</param>
		void ChangePassword(string logonName, string newPassword);

        /// <summary>
        /// Removes the user.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
		void RemoveUser(string logonName);

        /// <summary>
        /// Gets the users.
        /// </summary>
        /// <returns>An instance of a list of user entries.</returns>
        List<User> GetUsers();

        /// <summary>
        /// Assigns the acoustic model.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="am">The Acoustic Model.</param>
        void AssignAcousticModel(string logonName, AcousticModel am);

        /// <summary>
        /// Unassigns the acoustic model.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="am">The Acoustic Model.</param>
		void UnassignAcousticModel(string logonName, AcousticModel am);

        /// <summary>
        /// Gets the assigned acoustic models.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <returns>An instance of a list of acoustic models.</returns>
		List<AcousticModel> GetAssignedAcousticModels(string logonName);

        /// <summary>
        /// Exports the acoustic model.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="am"> The Acoustic Model.</param>
        /// <returns>A byte array.</returns>
		byte[] ExportAcousticModel(string logonName, AcousticModel am);

        /// <summary>
        /// Imports the acoustic model.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="exportedAM"> The exported Acoustic Model.</param>
        void ImportAcousticModel(string logonName, byte[] exportedAM);

        /// <summary>
        /// Queries the exported acoustic model.
        /// </summary>
        /// <param name="exportedAM">A byte array.</param>
        /// <param name="user">The user.</param>
        /// <param name="am">The Acoustic Model.</param>
		void QueryExportedAcousticModel(
            byte[] exportedAM,
			out User user,
            out AcousticModel am); 

        /// <summary>
        /// Assigns the reporting group.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="reportingGroupName">Name of the reporting group.</param>		
        /// <exception cref="Exceptions.SpeechResourceException">the specified reporting group does not exists</exception>
        void AssignReportingGroup(
            string logonName,
            string reportingGroupName);
        
        /// <summary>
        /// Unassigns the reporting group.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <param name="reportingGroupName">Name of the reporting group.</param>
        /// <exception cref="Exceptions.SpeechResourceException">the user does not have at least one other assigned reporting group</exception>
		void UnassignReportingGroup(
            string logonName,
            string reportingGroupName);

        /// <summary>
        /// Gets the assigned reporting groups.
        /// </summary>
        /// <param name="logonName">Name of the logon.</param>
        /// <returns>An instance of a list of reporting groups.</returns>
		List<ReportingGroup> GetAssignedReportingGroups(string logonName);
    }
}
