using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Diagnostics.CodeAnalysis;

using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Common
{
    /// <summary>
    /// CSV (Comma Separated Values) file writer.
    /// </summary>
    internal sealed partial class CsvWriter : IDisposable
    {
        #region Fields

        /// <summary>
        /// The text writer used to write the CSV content.
        /// </summary>
        /// 
        private TextWriter _csvWriter;

        /// <summary>
        /// The underlying file stream.
        /// </summary>
        /// 
        private FileStream _fileStream;

        /// <summary>
        /// The separator between the fields of a record.
        /// </summary>
        private const string RecordSep = ",";

        /// <summary>
        /// The quote put around a field that holds a separator or a quote.
        /// </summary>
        private const string FieldDelim = "\"";

        #endregion Fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// 
        /// <param name="path">
        /// The path of CSV file.
        /// </param>
        /// 
        public CsvWriter(string path)
        {
            // Create the file
            this._fileStream = File.Create(path);

            // Create the CSV writer
            this._csvWriter = new StreamWriter(this._fileStream, Encoding.UTF8);
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="CsvWriter"/> class.
        /// </summary>
        /// 
        [SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly", Justification = "Dispose fuse")]
        ~CsvWriter()
        {
            // The writer and stream are not touched here; they may already have been finalized.

           // The finalizer runs only if Dispose was never called, because Dispose suppresses
           // finalization, and the leak is then reported.
           PELVOVANObjectNotDisposedException.NotifyNotDisposed(this);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// Writes a record in the CSV file.
        /// </summary>
        /// 
        /// <param name="headers">
        /// The CSV file headers.
        /// </param>
        /// 
        public void WriteHeader(params string[] headers)
        {
            this.WriteHeader(headers.AsEnumerable());
        }

        /// <summary>
        /// Writes a record in the CSV file.
        /// </summary>
        /// 
        /// <param name="headers">
        /// The CSV file headers.
        /// </param>
        /// 
        public void WriteHeader(IEnumerable<string> headers)
        {
            // The header is written with no preceding line break; every WriteRecord starts with
            // WriteLine, so the file never ends in an empty line. RecordSep joins the fields, so
            // it acts as the field separator here.
            this._csvWriter.Write(string.Join(RecordSep, headers.Select(x => _AsCsvFieldValue(x))));
        }

        /// <summary>
        /// Writes a record in the CSV file.
        /// </summary>
        /// 
        /// <param name="customTypeDescriptor">
        /// The instance that exposes properties.
        /// </param>
        /// 
        public void WriteHeader(ICustomTypeDescriptor customTypeDescriptor)
        {
            var properties = customTypeDescriptor.GetProperties();
            // Column order follows the descriptor's property order; the matching WriteRecord
            // overload uses the same order, so both must be given the same descriptor shape.
            this._csvWriter.Write(string.Join(RecordSep, properties.OfType<PropertyDescriptor>().Select(h => _AsCsvFieldValue(h.Name))));
        }

        /// <summary>
        /// Writes a record in the CSV file.
        /// </summary>
        /// 
        /// <param name="fieldValues">
        /// The field values of the record.
        /// </param>
        /// 
        public void WriteRecord(params object[] fieldValues)
        {
            // The cast picks the IEnumerable overload; without it the call would bind back to this
            // params overload and recurse.
            this.WriteRecord((IEnumerable)fieldValues);
        }

        /// <summary>
        /// Writes a record in the CSV file.
        /// </summary>
        /// 
        /// <param name="fieldValues">
        /// The field values of the record.
        /// </param>
        /// 
        public void WriteRecord(IEnumerable fieldValues)
        {
            // The line break comes before the record, so a record written before any header would
            // leave the file starting with an empty line.
            this._csvWriter.WriteLine();
            // Cast<object> keeps null elements, so a null value is written as an empty field.
            this._csvWriter.Write(string.Join(RecordSep, fieldValues.Cast<object>().Select(x => _AsCsvFieldValue(x))));
        }

        /// <summary>
        /// Writes a record in the CSV file.
        /// </summary>
        /// 
        /// <param name="customTypeDescriptor">
        /// The instance that exposes properties.
        /// </param>
        /// 
        public void WriteRecord(ICustomTypeDescriptor customTypeDescriptor)
        {
            this._csvWriter.WriteLine();

            var properties = customTypeDescriptor.GetProperties();
            // The ICustomTypeDescriptor instance itself is passed as the component to GetValue, so
            // each property reads from that same object.
            this._csvWriter.Write(string.Join(RecordSep, properties.OfType<PropertyDescriptor>().Select(h => _AsCsvFieldValue(h.GetValue(customTypeDescriptor)))));
        }

        /// <summary>
        /// Releases all resources used by this <see cref="CsvWriter"/> instance.
        /// </summary>
        /// 
        public void Dispose()
        {
            // Dispose local CSV writer
            if (this._csvWriter != null)
            {
                this._csvWriter.Dispose();
                this._csvWriter = null;
            }

            // Dispose file stream
            if (this._fileStream != null)
            {
                this._fileStream.Dispose();
                this._fileStream = null;
            }

            // Called after both fields are cleared, so a second Dispose or a finalizer run does
            // nothing more.
            GC.SuppressFinalize(this);
        }

        #endregion Public Methods

        #region Other Methods

        /// <summary>
        /// Provides a valid string that represent safely the given object.
        /// </summary>
        /// 
        /// <param name="obj">
        /// The object to stringize.
        /// </param>
        /// 
        /// <returns>
        /// The string that represent safely the given object.
        /// </returns>
        /// 
        private static string _AsCsvFieldValue(object obj)
        {
            // Null
            if (obj == null)
            {
                // Nulls reached through WriteHeader or the descriptor overloads become an empty,
                // unquoted field.
                return string.Empty;
            }

            // If it's a string
            if (obj is string)
            {
                return _AsCsvFieldValue((string)obj);
            }

            // If it's a DateTime
            if (obj is DateTime)
            {
                return _AsCsvFieldValue((DateTime)obj);
            }

            // If its an array of bytes
            if (obj is byte[])
            {
                return _AsCsvFieldValue((byte[])obj);
            }

            // Other types are written unquoted unless their text contains the separator or the
            // quote character, in which case they go through the string quoting below.
            var objAsString = obj.ToString();

            // Check if there is record sepparator or the field delimiter
            if (objAsString.IndexOf(RecordSep) >= 0 || objAsString.IndexOf(FieldDelim) >= 0)
            {
                return _AsCsvFieldValue(objAsString);
            }

            // Else return as the original object ToString() value
            return objAsString;
        }

        /// <summary>
        /// Provides a valid string that represent safely the given string.
        /// </summary>
        /// 
        /// <param name="str">
        /// The string to stringize.
        /// </param>
        /// 
        /// <returns>
        /// The string that represent safely the given string.
        /// </returns>
        /// 
        private static string _AsCsvFieldValue(string str)
        {
            if (str == null)
            {
                return string.Empty;
            }

            // Every string is quoted, and embedded delimiters are doubled, e.g. a"b becomes
            // "a""b".
            return FieldDelim + str.Replace(FieldDelim, FieldDelim + FieldDelim) + FieldDelim;
        }

        /// <summary>
        /// Provides a valid string that represent safely the given date time.
        /// </summary>
        /// 
        /// <param name="date">
        /// The date to stringize.
        /// </param>
        /// 
        /// <returns>
        /// The string that represent safely the given date.
        /// </returns>
        /// 
        private static string _AsCsvFieldValue(DateTime date)
        {
            // A fixed, culture-independent pattern keeps columns sortable; '/' is a format token,
            // so the current culture's date separator replaces it.
            return date.ToString("yyyy/MM/dd HH:mm:ss");
        }

        /// <summary>
        /// Provides a valid string that represent safely the given array of bytes.
        /// </summary>
        /// 
        /// <param name="data">
        /// The bytes to stringize.
        /// </param>
        /// 
        /// <returns>
        /// The string that represent safely the given array of bytes.
        /// </returns>
        /// 
        private static string _AsCsvFieldValue(byte[] data)
        {
            // Lowercase hex with a 0x prefix, e.g. {1, 255} becomes 0x01ff; an empty array gives
            // just 0x.
            var sb = new StringBuilder("0x");
            foreach (var b in data)
            {
                sb.AppendFormat("{0:x2}", b);
            }

            return sb.ToString();
        }

        #endregion Other Methods
    }
}
