/// <summary>
/// What the main window hands to each page it hosts.
/// </summary>
public sealed class AppContext
{
}
