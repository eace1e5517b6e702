/*
 * Turns a source's load failure into an output entry. The name is the source name, and the title
 * is a decoded prefix followed by the source name. The description fills a resource template with
 * the source name, the exception's assembly-qualified type name, its message and its stack trace.
 */
using System;
using System.IO;

/// <summary>
/// The result of a source which failed to load, holding the details of the failure.
/// </summary>
sealed class ErrorResult : ObservableSource
{
    private string identifier;
    private string title;
    private string description;

    public ErrorResult(DataSourceBase source, Exception exception)
    {
        identifier = source.GetSourceName();
        title = StringDecoder.DecodeString(-1755024851) + source.GetSourceName();
        description = string.Format(ResourceStrings.ResourceTextAvl(),
            source.GetSourceName(),
            exception.GetType().AssemblyQualifiedName,
            exception.Message,
            exception.StackTrace);
    }

    public override string GetName()
    {
        return identifier;
    }

    public override string GetTitle()
    {
        return title;
    }

    public override string GetPath()
    {
        return description;
    }

    public override void SetPath(string directory)
    {
        // The path is built by plain string concatenation rather than Path.Combine, so any
        // separator has to come from the decoded suffix.
        File.WriteAllText(directory + StringDecoder.DecodeString(-1755024824), description);
    }
}
