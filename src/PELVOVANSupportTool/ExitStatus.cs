/// <summary>
/// Remembers whether an error was logged during the run; the auto-collect then ends with -5.
/// </summary>
internal static class ExitStatus
{
    private static volatile bool hasErrors;

    public static bool HasErrors()
    {
        return hasErrors;
    }

    public static void SetHasErrors()
    {
        hasErrors = true;
    }

    public static void Reset()
    {
        hasErrors = false;
    }
}
