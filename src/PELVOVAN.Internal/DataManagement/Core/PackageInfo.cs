using System;
using PELVOVAN.Internal.Common;

namespace PELVOVAN.Internal.DataManagement.Core
{
    /// <summary>
    /// The description of an installable package, as its package descriptor file (XML) gives it.
    /// </summary>
    [Serializable]
    public abstract class PackageInfo : IEquatable<PackageInfo>
    {
        public Guid ProductId { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public SRLanguage Language { get; set; }

        public string Version { get; set; }

        public bool Equals(PackageInfo other)
        {
            return other != null && GetType() == other.GetType() && ProductId == other.ProductId && Name == other.Name &&
                   Description == other.Description && Language == other.Language && Version == other.Version;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as PackageInfo);
        }

        public override int GetHashCode()
        {
            return ProductId.GetHashCode();
        }

        public override string ToString()
        {
            return string.Format("{0} {1} ({2}, {3})", Name, Version, Language, ProductId);
        }
    }

    /// <summary>
    /// The description of a speech recognition package (the language resources of one language).
    /// </summary>
    [Serializable]
    public sealed class SpeechRecognitionPackageInfo : PackageInfo
    {
    }

    /// <summary>
    /// The description of a topic package, which builds on one speech recognition package.
    /// </summary>
    [Serializable]
    public sealed class TopicPackageInfo : PackageInfo, IEquatable<TopicPackageInfo>
    {
        public Guid SpeechRecognitionPackageId { get; set; }

        public bool Equals(TopicPackageInfo other)
        {
            return base.Equals(other) && SpeechRecognitionPackageId == other.SpeechRecognitionPackageId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as TopicPackageInfo);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
