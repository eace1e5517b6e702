using System.Collections.Generic;
using log4net;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.Internal.Core
{
    /// <summary>
    /// Informs who contributes and how much the impact of the contribution is
    /// 
    /// But it doesn't measure when a profile is eligible. Therefore the instance is eligible, 
    /// when it is not null.
    /// </summary>
    public class AcousticAdaptationEligibility
    {
        /// <summary>
        /// Whether the STL profile has more than one author
        /// </summary>
        private bool mIsMultiAuthor;
        
        /// <summary>
        /// Whether the STL profile has over dictations
        /// </summary>
        private bool mContainsOverDictation;

        /// <summary>
        /// Whether the STL profile is eligible
        /// </summary>
        private bool mEligible;

        /// <summary>
        /// The name of the first author
        /// </summary>
        private string mFirstAuthorName;

        /// <summary>
        /// The amount of sound files of the first author
        /// </summary>
        private long mFirstAuthorSoundAmount;

        /// <summary>
        /// The amount of sound files of the other authors
        /// </summary>
        private long mSubSeqAuthorsSoundAmount;

        
        /// <summary>
        /// Constructor
        /// </summary>
        public AcousticAdaptationEligibility()
        {
            // Starts eligible with an empty author list; callers must set the counts and author
            // flags, which default to false and zero.
            ContributingAuthors = new List<string>();
            ContainsOverDictation = false;
            // Eligible is true from the start, so an instance counts as eligible unless a caller
            // clears it.
            Eligible = true;
        }


        /// <summary>
        /// Gets or sets whether the STL profile has more than one author
        /// </summary>
        public bool IsMultiAuthor
        {
            get { return mIsMultiAuthor; }
            set { mIsMultiAuthor = value; }
        }

        /// <summary>
        /// Gets or sets whether the STL profile has over dictations
        /// </summary>
        public bool ContainsOverDictation
        {
            get { return mContainsOverDictation; }
            set { mContainsOverDictation = value; }
        }

        /// <summary>
        /// Gets or sets whether the STL profile is eligible
        /// </summary>
        public bool Eligible
        {
            get { return mEligible; }
            set { mEligible = value; }
        }

        /// <summary>
        /// Gets or sets the name of the first author
        /// </summary>
        public string FirstAuthorName
        {
            get { return mFirstAuthorName; }
            set { mFirstAuthorName = value; }
        }

        /// <summary>
        /// Gets or sets the total amount of sound files for the first author
        /// </summary>
        public long SoundAmountFirstAuthor
        {
            get { return mFirstAuthorSoundAmount; }
            set { mFirstAuthorSoundAmount = value; }
        }

        /// <summary>
        /// Gets or sets the total amount of sound files for all the other authors together
        /// </summary>
        public long SoundAmountSubSeqAuthors
        {
            get { return mSubSeqAuthorsSoundAmount; }
            set { mSubSeqAuthorsSoundAmount = value; }
        }

        /// <summary>
        /// Gets the list of contributing authors.
        /// </summary>
        public IList<string> ContributingAuthors
        {
            get;
            // The list itself is fixed at construction; callers add to it rather than replacing
            // it.
            private set;
        }
    }
}
