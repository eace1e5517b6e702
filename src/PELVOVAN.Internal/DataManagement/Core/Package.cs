using System;
using System.ComponentModel.DataAnnotations;
using System.Data.Linq.Mapping;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.DataManagement.Tables;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// Any installed package, whatever its kind (see Package{TInfo}).
    /// </summary>
    [Serializable]
    public abstract class Package : InstalledObjectWithInt
    {
    }

    /// <summary>
    /// An installed package (one row of its package table); the values are those of its
    /// PackageInfo.
    /// </summary>
    [Serializable]
    public abstract class Package<TInfo> : Package where TInfo : PackageInfo
    {
        private readonly TInfo _packageInfo;

        protected Package(TInfo packageInfo)
        {
            _packageInfo = packageInfo;
        }

        public TInfo PackageInfo
        {
            get { return _packageInfo; }
        }

        [Required]
        [Column(Name = Columns.ProductId)]
        public Guid ProductId { get => PackageInfo.ProductId; set => PackageInfo.ProductId = value; }

        [Required]
        [StringLength(128)]
        [Column(Name = Columns.Name)]
        public string Name { get => PackageInfo.Name; set => PackageInfo.Name = value; }

        [StringLength(256)]
        [Column(Name = Columns.Description)]
        public string Description { get => PackageInfo.Description; set => PackageInfo.Description = value; }

        [Column(Name = Columns.Language)]
        public SRLanguage Language { get => PackageInfo.Language; set => PackageInfo.Language = value; }

        [StringLength(64)]
        [Column(Name = Columns.Version)]
        public string Version { get => PackageInfo.Version; set => PackageInfo.Version = value; }

        public override string ToString()
        {
            return string.Format("{0} (id={1})", PackageInfo, Id);
        }

        internal override bool CompareByValue(UniqueObject<long> other)
        {
            var package = other as Package<TInfo>;
            return base.CompareByValue(other) && package != null && PackageInfo.Equals(package.PackageInfo);
        }

        /// <summary>
        /// Column names of the package tables.
        /// </summary>
        internal static class Columns
        {
            internal const string Id = "id";
            internal const string Valid = "valid";
            internal const string InstallationDate = "installDate";
            internal const string ProductId = "productId";
            internal const string Name = "name";
            internal const string Description = "description";
            internal const string Language = "languageId";
            internal const string Version = "version";
            internal const string SpeechRecognitionPackageProductionId = "speechRecognitionPackageId";
        }
    }
}
