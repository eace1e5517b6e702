/// <summary>
/// The details of a support report, written by <see cref="MetadataXmlSource"/> into the package.
/// </summary>
internal sealed class TraceRecord
{
    /// <summary>The description of the problem.</summary>
    public string Source { get; set; }

    /// <summary>The e-mail address to answer to.</summary>
    public string Category { get; set; }

    /// <summary>The sync GUID.</summary>
    public string Note { get; set; }

    /// <summary>The sync reason.</summary>
    public string Code { get; set; }

    /// <summary>The version of the product.</summary>
    public string Reference { get; set; }

    /// <summary>The identifier of the report.</summary>
    public string Identifier { get; set; }
}
