namespace PELVOVAN.CentralRepository.Interfaces
{
    using System.Collections.Generic;

    /// <summary>
    /// Builds an interface for node administration.
    /// </summary>
    public interface INodeAdministration
    {
        /// <summary>
        /// Modifies a node.
        /// </summary>
        /// <param name="computerName">The computer name.</param>
        /// <param name="performDeferredRecognitionActivity">if set to <c>true</c> deferred recognition is performed.</param>
        /// <param name="numberDeferredRecognitionActivities">The number of deferred recognition activities.</param>
        /// <param name="performAcousticAdaptationActivity">if set to <c>true</c> acoustic adaption is performed.</param>
        /// <param name="numberAcousticAdaptationActivities">The number of acousting adaption activities.</param>
        /// <param name="performReportingGroupAdaptationActivity">if set to <c>true</c> reporting group adaption is performend.</param>
        /// <param name="numberReportingGroupActivities">The number of reporting group adaption activities.</param>
        /// <param name="performFrontendRemote">if set to <c>true</c> frontend remote is performed.</param>
        /// <param name="numberFrontendRemoteConnections">The number of frontend remote connections.</param>
        void ModifyNode(
            string computerName,
            bool performDeferredRecognitionActivity,
            int numberDeferredRecognitionActivities,
            bool performAcousticAdaptationActivity,
            int numberAcousticAdaptationActivities,
            bool performReportingGroupAdaptationActivity,
            int numberReportingGroupActivities,
            bool performFrontendRemote,
            int numberFrontendRemoteConnections);

        /// <summary>
        /// Removes a node.
        /// </summary>
        /// <param name="computerName">The computer name.</param>
        void RemoveNode(string computerName);

        /// <summary>
        /// Gets the nodes.
        /// </summary>
        /// <returns>An instance of a list of nodes.</returns>
        List<Node> GetNodes();
    }
}
