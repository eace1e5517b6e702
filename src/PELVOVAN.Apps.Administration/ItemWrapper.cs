/// <summary>
/// Base of the objects a details page shows for its selected overview item (user, reporting
/// group, node, workflow ...).
/// </summary>
public abstract class ItemWrapper
{
}
