using System;
using System.Collections.Generic;
using PELVOVAN.CentralRepository;

/// <summary>
/// The installed topic packages as the reporting group page shows them: by their name.
/// </summary>
public static class TopicPackageRepository
{
    /// <summary>
    /// The names the topic package combo offers: an empty entry (no package) and every installed
    /// package.
    /// </summary>
    public static List<string> TopicPackageSelectNone
    {
        get
        {
            List<string> names = new List<string>();
            names.Add(string.Empty);
            foreach (TopicPackage package in CentralRepositoryFactory.TopicPackageAdministration.GetTopicPackages())
            {
                names.Add(package.Name);
            }
            return names;
        }
    }

    /// <summary>
    /// The package with this product id, or null.
    /// </summary>
    public static TopicPackage GetTopicPackage(Guid productId)
    {
        return CentralRepositoryFactory.TopicPackageAdministration.GetTopicPackages().Find(p => p.ProductId == productId);
    }

    /// <summary>
    /// The name of the package with this product id, or an empty string.
    /// </summary>
    public static string GetTopicPackageName(Guid productId)
    {
        TopicPackage package = GetTopicPackage(productId);
        return package == null ? string.Empty : package.Name;
    }

    /// <summary>
    /// The package shown under this name, or null.
    /// </summary>
    public static TopicPackage GetTopicPackageFromDisplayName(string displayName)
    {
        if (string.IsNullOrEmpty(displayName))
        {
            return null;
        }
        return CentralRepositoryFactory.TopicPackageAdministration.GetTopicPackages().Find(p => p.Name == displayName);
    }
}
