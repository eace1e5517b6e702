using System;
using PELVOVAN.Internal.DataManagement.Core;
using System.Data.Linq;
using System.Data.Linq.Mapping;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    ///  DB version of <see cref="SpeechRecognitionPackage"/>. Only one row. Handles %S package information such as ASR Version, AM and LM versions, Language ID, etc.
    /// </summary>
    [Table(Name ="PELVOVAN_SpeechRecognitionPackage")]
    internal sealed class SpeechRecognitionPackage : Package<Internal.DataManagement.Core.SpeechRecognitionPackageInfo>
    {
         #region Constructor and Fields
        /// <summary>
        /// Starts with an empty package info, so PackageInfo is not null after this constructor.
        /// </summary>
        public SpeechRecognitionPackage()                                           : this (new SpeechRecognitionPackageInfo())  {}
        internal SpeechRecognitionPackage(SpeechRecognitionPackageInfo packageInfo) : base(packageInfo)                     {}
        #endregion

        /// <summary>
        /// Compares the package information.
        /// </summary>
        public bool Equals( SpeechRecognitionPackage other)  => PackageInfo.Equals(other.PackageInfo);
        /// <summary>
        /// other must be a SpeechRecognitionPackage or the cast throws. Content equality is left to
        /// PackageInfo.Equals.
        /// </summary>
        internal override bool CompareByValue(UniqueObject<long> other) => 
            base.CompareByValue(other) &&
            Equals((SpeechRecognitionPackage)other);
    }
}
