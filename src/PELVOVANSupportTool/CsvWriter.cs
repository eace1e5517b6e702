using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;

/// <summary>
/// Writes rows of comma-separated values to an underlying text writer.
/// </summary>
sealed class CsvWriter : IDisposable
{
    private TextWriter writer;

    /// <summary>
    /// Convenience constructor which init's this class to write to a new file as given by the path.
    /// </summary>
    /// <param name="filepath">The path of the file to create and eventually write to.</param>
    public CsvWriter(string filepath) : this(CreateFile(filepath)) { }

    /// <summary>
    /// Convenience constructor which init's this class to write to the given stream.
    /// </summary>
    /// <param name="stream">The stream to write CSV data to.</param>
    public CsvWriter(Stream stream) : this(new StreamWriter(stream)) { }

    /// <summary>
    /// Constructor which init's this class to write to the given writer.
    /// </summary>
    /// <param name="writer">The writer to serialize CSV data to.</param>
    public CsvWriter(StreamWriter writer)
    {
        this.writer = writer;
    }

    #region Static Create Methods
    /// <summary>
    /// A convenience method to create a new file stream at the specified path.
    /// </summary>
    /// <param name="filepath">The path to create a file for.</param>
    /// <returns>Returns a newly created stream.</returns>
    public static Stream CreateFile(string filepath)
    {
        return File.Create(filepath);
    }
    #endregion

    #region Write Methods
    /// <summary>
    /// Writes the items of a string array to the stream, comma-deliniating the items.
    /// </summary>
    /// <param name="row">A string array containing the items of the row.</param>
    public void WriteStrings(string[] row)
    {
        this.WriteStringSequence((IEnumerable<string>)row);
    }

    /// <summary>
    /// Writes the items of a collection/enumerable of strings to the stream, comma-deliniating the items.
    /// </summary>
    /// <param name="row">The items of the row.</param>
    public void WriteStringSequence(IEnumerable<string> row)
    {
        foreach (var column in row)
        {
            // Every field, including the last one, is followed by a comma, so each line ends with
            // a trailing comma.
            writer.Write(FixupCsv(column) + ',');
        }
    }

    /// <summary>
    /// Writes the property names of a CustomTypeDescriptor to the stream, to be used as a header.
    /// </summary>
    /// <param name="row">A CustomTypeDescriptor instance</param>
    public void WriteHeader(CustomTypeDescriptor row)
    {
        PropertyDescriptorCollection columns = row.GetProperties();
        foreach (PropertyDescriptor column in columns)
        {
            writer.Write(FixupCsv(column.Name) + ',');
        }
    }

    /// <summary>
    /// Writes a single row to the stream given an object array, comma-deliniating the items.
    /// </summary>
    /// <param name="row">An object array containing the items of the row.</param>
    public void WriteObjects(object[] row)
    {
        this.WriteRow((IEnumerable)row);
    }

    /// <summary>
    /// Writes a single row to the stream given an enumerable of objects, comma-deliniating the items.
    /// </summary>
    /// <param name="row">A enumerable (IEnumerable) containing the items of the row.</param>
    /// <remarks>
    /// A line break is written before the row.
    /// </remarks>
    public void WriteRow(IEnumerable row)
    {
        // A line break is written before each row instead of after it, which keeps the header on
        // the first line and leaves no newline at the end of the file.
        writer.WriteLine();
        foreach (object column in row)
        {
            writer.Write(FixupCsv(column) + ',');
        }
    }

    /// <summary>
    /// Writes a CustomTypeDescriptor (similar to a dictionary) as a row.
    /// </summary>
    /// <param name="row">A CustomTypeDescriptor (like a map or dictionary) of values to write</param>
    /// <remarks>
    /// The property names are ignored, only the values are written.
    /// 
    /// Internally calls: FixupCsv on each item, prior to writing it to the stream.
    /// </remarks>
    public void WriteRecord(CustomTypeDescriptor row)
    {
        writer.WriteLine();
        PropertyDescriptorCollection columns = row.GetProperties();
        foreach (PropertyDescriptor column in columns)
        {
            writer.Write(FixupCsv(column.GetValue(row)) + ',');
        }
    }
    #endregion

    #region IDisposable Members
    public void Dispose()
    {
        if (writer != null)
        {
            writer.Dispose();
            writer = null;
        }
    }
    #endregion

    #region Member Methods
    /// <summary>
    /// Converts an object to a CSV string, quoting those which have commas or double quotes in them.
    /// </summary>
    /// <param name="item">The object to convert to a CSV string, uses ToString() internally for conversion.</param>
    /// <returns>A CSV human-readable string of the item.</returns>
    /// <remarks>
    /// Arrays of strings, UInt16 and bytes are joined into a single field.
    /// Types which are not known to serialize in an expected manner are logged.
    /// </remarks>
    private static string FixupCsv(object item)
    {
        if (item == null)
        {
            return string.Empty;
        }

        if (item is string)
        {
            return FixupCsv((string)item);
        }
        else if (item is DateTime)
        {
            return FixupCsv((DateTime)item);
        }
        else if (item is string[])
        {
            // A joined array is quoted when an element holds a comma.
            string joined = string.Join(";", (string[])item);
            return joined.IndexOf(',') >= 0 ? FixupCsv(joined) : joined;
        }
        else if (item is ushort[])
        {
            return FixupCsv(string.Join(", ", ((ushort[])item).Select(v => v.ToString()).ToArray())); 
        }
        else if (item is byte[])
        {
            return FixupCsv(string.Join(", ", ((byte[])item).Select(v => v.ToString()).ToArray()));
        }
        else if (!(item is ushort
            || item is uint
            || item is ulong
            || item is byte
            || item is short
            || item is int
            || item is long
            || item is bool
            || item is Guid
            || item is DBNull
            || item is System.Reflection.ProcessorArchitecture))
        {
            Program.GetLogger().LogWarning("Fixing unknown type for CSV encoding: {0}", item.GetType());
        }
        string itemStr = item.ToString();
        // The test is "> 0", so a comma or quote that is the very first character does not cause
        // quoting.
        if (itemStr.IndexOfAny(new char[] { ',', '"' }) > 0)
        {
            // This calls the string overload, which wraps the text in quotes and turns each double
            // quote into a single quote.
            return FixupCsv(itemStr);
        }
        return itemStr;
    }

    /// <summary>
    /// Quotes a string for CSV, replacing the double quotes in it.
    /// </summary>
    /// <param name="value">The string to convert to a CSV string.</param>
    /// <returns>A CSV human-readable string.</returns>
    private static string FixupCsv(string value)
    {
        if (value == null)
        {
            return string.Empty;
        }

        // Replacing double quotes instead of doubling them means the original text cannot be
        // recovered exactly; for example a"b is written as "a'b".
        return '"' + value.Replace('"', '\'') + '"';
    }

    /// <summary>
    /// Converts a date to a CSV string.
    /// </summary>
    /// <param name="value">The date to convert to a CSV string.</param>
    /// <returns>A CSV human-readable string.</returns>
    private static string FixupCsv(DateTime value)
    {
        // The seven fraction digits keep the full tick precision, for example
        // 2020-01-02T03:04:05.0000000.
        return value.ToString("yyyy-MM-ddTHH\\:mm\\:ss.fffffff");
    }
    #endregion
}
