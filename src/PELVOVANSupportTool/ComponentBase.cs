/// <summary>
/// Common base of the tool's parts: the data sources, their results and the view model.
/// </summary>
internal abstract class ComponentBase
{
    protected ComponentBase()
    {
    }
}
