namespace PELVOVAN.CentralRepository.Interfaces
{
    using System;
    using System.Collections.Generic;
    using PELVOVAN.Reporting;

    /// <summary>
    /// Builds an interface for data collection.
    /// </summary>
    public interface IDataCollection
    {
        /// <summary>
        /// Gets or sets which data collection is enabled.
        /// </summary>
        /// <value>
        /// <c>true</c> if [is data collection enabled]; otherwise, <c>false</c>.
        /// </value>
        bool IsDataCollectionEnabled { get; set; }

        /// <summary>
        /// Gets the items.
        /// </summary>
        /// <returns>An instance of a list of guids.</returns>
        List<Guid> GetItems();

        /// <summary>
        /// Retrieves the specified profiling data.
        /// </summary>
        /// <param name="speechDocumentId">The speech document id.</param>
        /// <returns> Return the speech document</returns>
        SpeechDocument Retrieve(Guid speechDocumentId);

        /// <summary>
        /// Deletes the specified profiling data.
        /// </summary>
        /// <param name="speechDocumentId">The speech document id.</param>
        void Delete(Guid speechDocumentId);
    }
}
