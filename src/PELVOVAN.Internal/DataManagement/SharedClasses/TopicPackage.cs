/*
 * Maps a topic package row whose values live in its TopicPackageInfo; the speech recognition
 * package id column reads and writes straight through to that info object. Equals compares only
 * the two infos, while CompareByValue adds the base check and an explicit id comparison.
 */
using System.Diagnostics.CodeAnalysis;
using System.Data.Linq.Mapping;
using PELVOVAN.Internal.DataManagement.Core;
using System.ComponentModel.DataAnnotations;
using System;

namespace PELVOVAN.Internal.DataManagement.SharedClasses
{
    /// <summary>
    /// Topic package database entity, forwarding calls to its own <see cref="TopicPackageInfo"/> package contents.
    /// </summary>
    [Table(Name = "PELVOVAN_TopicPackage")]
    public sealed class  TopicPackage : Package<TopicPackageInfo>
    {
        #region Constructor
        /// <summary>
        /// Wraps a new, empty TopicPackageInfo, so the forwarding property has an info object to
        /// use.
        /// </summary>
        internal TopicPackage(): this (new TopicPackageInfo())                      {}
        internal TopicPackage(TopicPackageInfo packageInfo) : base(packageInfo)     {}
        #endregion

        #region Properties
        [Column(Name = "speechRecognitionPackageId")]
        [Required]
        public Guid SpeechRecognitionPackageProductionId { get => PackageInfo.SpeechRecognitionPackageId;  set => PackageInfo.SpeechRecognitionPackageId = value; }
        #endregion

        #region Equality and Comparison
        [SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters", Justification = "inherited")]
        public bool Equals(TopicPackage other) => PackageInfo.Equals(other.PackageInfo);
        
        /// <summary>
        /// The &amp;&amp; short-circuits, so the casts run only after the base check passes.
        /// </summary>
        internal override bool CompareByValue(UniqueObject<long> other) =>
            base.CompareByValue(other) &&
            SpeechRecognitionPackageProductionId==((TopicPackage)other).SpeechRecognitionPackageProductionId &&
            PackageInfo.Equals(((TopicPackage)other).PackageInfo);
        #endregion
    }
}
