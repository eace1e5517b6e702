using PELVOVAN.Internal.Common.Configuration;
using System;

#pragma warning disable 1591
namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Represents a reporting group.
    /// </summary>
    public sealed class ReportingGroup : IEquatable<ReportingGroup>, IComparable<ReportingGroup>
    {
        private PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup reportingGroup;

        /// <summary>
        /// Creates a new reporting group.
        /// </summary>
        /// <param name="name">
        /// The name of the reporting group.
        /// </param>
        /// <param name="description">
        /// The meaning of the reporting group.
        /// </param>
        /// <param name="package">
        /// The topic package used with the reporting group.
        /// </param>
        /// <example>
        /// This example shows how to create a reporting group.
        /// <code>
        /// string name = "reporting group name";
        /// string description = "reporting group description";
        /// TopicPackage packageInstance = topicPackageAdmin.GetTopicPackage(topicPackageAdmin.GetTopicPackageIds,0);
        /// ReportingGroup group = new ReportingGroup(name, description, packageInstance);
        /// </code>
        /// </example>
        public ReportingGroup(String name, String description, TopicPackage package)
            : this(new PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup(name, description, package.InternalTopicPackage))
        {
        }

        internal ReportingGroup(String name, String description, Guid topicGuid, SpeechRecognitionLanguage language)
            : this(new PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup(name, description, topicGuid, (PELVOVAN.Internal.Common.SRLanguage)language))
        {
        }

        /// <summary>
        /// Wraps the internal reporting group without copying, so Name and Description setters
        /// change the wrapped object.
        /// </summary>
        internal ReportingGroup(PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup reportingGroup)
        {
            Initialize(reportingGroup);
        }

        /// <summary>
        /// Returns the id of the reporting group.
        /// </summary>
        public long Id
        {
            get { return reportingGroup.Id; }
        }

        /// <summary>
        /// Returns or sets the name of the reporting group.
        /// </summary>
        public string Name
        {
            get { return reportingGroup.Name; }
            set { reportingGroup.Name = value; }
        }

        /// <summary>
        /// Returns or sets description of the reporting group.
        /// </summary>
        public string Description
        {
            get { return reportingGroup.Description; }
            set { reportingGroup.Description = value; }
        }

        /// <summary>
        /// Returns the creation time of the objet.
        /// </summary>
        public DateTime CreationTime
        {
            get { return reportingGroup.InstallationDate; }
        }

        /// <summary>
        /// Returns the language the reporting group uses.
        /// All objects depending on the reporting group object must use the same language.
        /// </summary>
        public SpeechRecognitionLanguage Language
        {
            get { return (SpeechRecognitionLanguage)reportingGroup.Language; }
        }

        /// <summary>
        /// Returns the GUID of the associated topic package.
        /// Every reporting group is based on exactly one topic package.
        /// </summary>
        public Guid TopicPackageId
        {
            get { return reportingGroup.TopicPackageId; }
        }

        /// <summary>
        /// Returns the count of the unhandled(user was not informed yet) items located in the mCache.
        /// </summary>
        public int UnhandledUnknownWordCount
        {
            // Counts items in the mCache that the user has not been told about yet.
            get { return reportingGroup.UnhandledUnknownWordCount; }
        }

        /// <summary>
        /// Returns the count characters for reportingGroup adaptations.
        /// </summary>
        public int ReportingGroupAdaptationChars
        {
            get { return reportingGroup.ReportingGroupAdaptationChars; }
        }

        internal PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup InternalReportingGroup
        {
            get { return reportingGroup; }
        }

        private void Initialize(PELVOVAN.Internal.DataManagement.SharedClasses.ReportingGroup reportingGroup)
        {
            this.reportingGroup = reportingGroup;
        }

        internal int AddedUnknownWordCount
        {
            get { return reportingGroup.AddedUnknownWordCount; }
        }

        /// <summary>
        /// Tests if two reporting group objects are the same.
        /// </summary>
        /// <param name="other">
        /// The reporting group that should be checked for equality with this object.
        /// </param>
        /// <returns>
        /// Returns if the two reporting group objects are the same.
        /// </returns>
        public bool Equals(ReportingGroup other)
        {
            if (Name.Equals(other.Name) && Description.Equals(other.Description))
            {
                return TopicPackageId.Equals(other.TopicPackageId);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Compares two reporting group instances.
        /// </summary>
        /// <param name="other">
        /// The reporting group that should be compared with this object.
        /// </param>
        /// <returns>
        /// Returns -1 for 'less', 0 for 'equal' and 1 for 'greater'.
        /// </returns>
        public int CompareTo(ReportingGroup other)
        {
            // Orders by name only, with culture-sensitive string comparison, so groups that differ
            // only in description compare as 0 even when Equals is false.
            return Name.CompareTo(other.Name);
        }

        /// <summary>
        /// Same value as Id, for internal callers.
        /// </summary>
        internal long GetId()
        {
            return reportingGroup.Id;
        }

        internal Guid GetGuid()
        {
            // Internal Guid, separate from the numeric Id.
            return reportingGroup.Guid;
        }
    }
}
#pragma warning restore 1591
