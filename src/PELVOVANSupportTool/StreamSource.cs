using System;
using System.IO;

/// <summary>
/// Implements the useful base functionality for <see cref="DataSourceBase"/>s which represent a single source dumping
/// to a single output data type.
/// </summary>
abstract class StreamSource : DataSourceBase
{
    private string identifier;
    private string dataTypeName;
    private string subPath;

    /// <summary>
    /// Creates an instance.
    /// </summary>
    /// <param name="identifier">The source name.</param>
    /// <param name="dataTypeName">The type name string for the output data type.</param>
    /// <param name="subPath">The optional subpath directory under which the output will be saved.</param>
    public StreamSource(string identifier, string dataTypeName, string subPath = null)
    {
        this.identifier = identifier;
        SetPath(dataTypeName);
        SetEntry(subPath);
    }

    /// <summary>
    /// Gets the source name.
    /// </summary>
    public override string GetSourceName()
    {
        return identifier;
    }

    /// <summary>
    /// Gets the type name string for the output data type.
    /// </summary>
    protected string GetPath()
    {
        return dataTypeName;
    }

    /// <summary>
    /// Sets the type name string for the output data type.
    /// </summary>
    protected void SetPath(string value)
    {
        dataTypeName = value;
    }

    /// <summary>
    /// Gets the optional subpath directory under which the output will be saved.
    /// </summary>
    protected string GetEntry()
    {
        return subPath;
    }

    /// <summary>
    /// Sets the optional subpath directory under which the output will be saved.
    /// </summary>
    protected void SetEntry(string value)
    {
        subPath = value;
    }

    /// <summary>
    /// Dumps the data to a temporary file and returns it.
    /// </summary>
    public override ObservableSource Load()
    {
        // The segment is disposed if writing fails, so a partly written temporary file is not left
        // behind; the exception is logged and then thrown again.
        var segment = new EncryptedTempFile(GetSourceName(), GetPath(), GetEntry());
        try
        {
            using (var stream = segment.OpenEncryptStream())
            {
                WriteContent(stream);
            }
            return segment;
        }
        catch (Exception ex)
        {
            segment.Dispose();
            Program.GetLogger().Log(string.Format(Resources.ResourceGetFailMsg), ex);
            throw;
        }
    }

    /// <summary>
    /// Performs the work of dumping the data to the stream.
    /// </summary>
    /// <param name="stream">The stream to write the dump to.</param>
    protected abstract void WriteContent(Stream stream);
}
