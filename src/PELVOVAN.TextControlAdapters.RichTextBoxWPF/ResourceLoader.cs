using System.Globalization;
using System.Resources;

namespace PELVOVAN.TextControlAdapters.RichTextBoxWPF
{
    /// <summary>
    /// The plain-key strings of this assembly (ResourceLoader.resx), in the current UI culture.
    /// </summary>
    internal static class ResourceLoader
    {
        private static ResourceManager resourceManager;

        internal static string GetString(string key)
        {
            if (resourceManager == null)
            {
                resourceManager = new ResourceManager("PELVOVAN.TextControlAdapters.RichTextBoxWPF.ResourceLoader", typeof(ResourceLoader).Assembly);
            }

            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
