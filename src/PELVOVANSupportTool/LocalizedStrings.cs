/// <summary>
/// Progress texts of the sources.
/// </summary>
internal static class LocalizedStrings
{
    /// <summary>{0} is the entry being zipped.</summary>
    public static string LocalizedMessage01()
    {
        return "Zipping {0}";
    }

    /// <summary>{0} is the assembly file.</summary>
    public static string LocalizedMessage02()
    {
        return "Reading the assembly {0}";
    }

    /// <summary>{0} is the query name.</summary>
    public static string LocalizedMessage03()
    {
        return "Running the query {0}";
    }

    /// <summary>{0} is the folder.</summary>
    public static string LocalizedMessage04()
    {
        return "Listing the files of {0}";
    }

    /// <summary>{0} is the number of the source, {1} the count, {2} the source name.</summary>
    public static string LocalizedMessage16()
    {
        return "Collecting {0} of {1}: {2}";
    }

    /// <summary>{0} is the folder.</summary>
    public static string LocalizedMessage19()
    {
        return "Writing the assembly versions of {0}";
    }

    /// <summary>{0} is the table.</summary>
    public static string LocalizedMessage20()
    {
        return "Writing the table {0}";
    }

    /// <summary>{0} is the file.</summary>
    public static string LocalizedMessage21()
    {
        return "Writing the details of {0}";
    }

    /// <summary>{0} is what is written.</summary>
    public static string LocalizedMessage29()
    {
        return "Writing {0}";
    }
}
