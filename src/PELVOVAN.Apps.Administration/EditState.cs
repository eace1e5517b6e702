/// <summary>
/// The edit mode of a details page.
/// </summary>
public enum EditState
{
    IDLE,
    CREATE,
    MODIFY,
    DELETE
}
