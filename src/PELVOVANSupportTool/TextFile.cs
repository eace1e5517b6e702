using System.IO;

/// <summary>
/// A source which dumps a fixed piece of text.
/// </summary>
sealed class TextFile : StreamSource
{
    private string content;

    public TextFile(string content, string identifier, string dataTypeName)
        : base(identifier, dataTypeName, content)
    {
        this.content = content;
    }

    protected override void WriteContent(Stream stream)
    {
        // Disposing the writer also closes the stream it was given.
        using (StreamWriter writer = new StreamWriter(stream))
        {
            writer.Write(content);
        }
    }
}
