/// <summary>
/// Texts of the tool's controls.
/// </summary>
internal sealed class AppResourceManager
{
    private static readonly AppResourceManager defaultInstance = new AppResourceManager();

    public static AppResourceManager Default
    {
        get { return defaultInstance; }
    }

    /// <summary>The text of the browse button inside a path box.</summary>
    public string HelpButton
    {
        get { return "..."; }
    }

    /// <summary>{0} is the path.</summary>
    public string TemplateErrorNoAccess
    {
        get { return "The path {0} cannot be used."; }
    }
}
