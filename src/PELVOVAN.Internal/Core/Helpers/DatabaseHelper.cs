/*
 * Runs reader, non-query and scalar calls on a caller-supplied IDbCommand. On any exception it
 * builds diagnostic text with ProcessErrorMessage and rethrows it as
 * PELVOVANInternalErrorException, keeping the original as the inner exception. Only the reader
 * path logs that text as an error and passes true as the third constructor argument; the other two
 * pass false. Nothing here opens, closes or disposes the command.
 */
using System;
using System.Data;
using System.Text;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Core.Helpers
{
    /// <summary>
    /// Static wrappers around IDbCommand execution that turn any provider exception into a
    /// PELVOVANInternalErrorException whose message carries the SQL text and every parameter.
    /// </summary>
    internal class DatabaseHelper
    {
        public DatabaseHelper()
        {
        }

        /// <summary>
        /// The returned reader stays open and belongs to the caller, and behavior is passed through
        /// unchanged.
        /// </summary>
        public static IDataReader ExecuteReader(IDbCommand command, CommandBehavior behavior)
        {
            try
            {
                var r = command.ExecuteReader(behavior);

                // The SQL text is logged at debug level only when the provider reports exactly
                // zero affected records; other counts, including negative ones, log nothing.
                if (r.RecordsAffected == 0)
                {
                    PELVOVANContainer.CurrentLog.Debug(string.Format("Command: {0}, SQL: {1}", r.RecordsAffected, command.CommandText));
                }

                return r;
            }
            catch (Exception e)
            {
                var proccessedError = ProcessErrorMessage(command, e);
                PELVOVANContainer.CurrentLog.Error(proccessedError, e);
                // Because the catch takes any Exception, a failure in the debug logging above is
                // wrapped the same way as a provider error.
                throw new PELVOVANInternalErrorException(proccessedError, e, true);
            }
        }

        public static int ExecuteNonQuery(IDbCommand command)
        {
            try
            {
                return command.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                var proccessedError = ProcessErrorMessage(command, e);
                throw new PELVOVANInternalErrorException(proccessedError, e, false);
            }
        }

        public static object ExecuteScalar(IDbCommand command)
        {
            try
            {
                return command.ExecuteScalar();
            }
            catch (Exception e)
            {
                var proccessedError = ProcessErrorMessage(command, e);
                throw new PELVOVANInternalErrorException(proccessedError, e, false);
            }
        }

        /// <summary>
        /// Builds lines for the exception type, message and SQL, then the parameter count and one
        /// line per parameter; a null exception yields an empty string.
        /// </summary>
        private static string ProcessErrorMessage(IDbCommand command, Exception e)
        {
            var sb = new StringBuilder();
            var sp = false;
            if (e != null)
            {
                sb.Append("Exception Type: ");
                sb.Append(e.GetType().FullName);
                sb.Append(Environment.NewLine).Append("Exception Message: ").Append(e.Message);
                sb.Append(Environment.NewLine).Append("SQL: ").Append(command.CommandText);
            }
            if (e != null || sp)
            {
                sb.Append(Environment.NewLine).Append("Parameter Count: ").Append(command.Parameters.Count);
                foreach (IDbDataParameter p in command.Parameters)
                {
                    // A null value leaves out value type and size because GetType would fail on
                    // null; DBNull.Value is not null and takes the second branch.
                    if (p.Value == null)
                    {
                        sb.Append(Environment.NewLine).AppendFormat("Parameter Type: {0}, Parameter Name: {1}, Parameter Value: {2}", p.DbType, p.ParameterName, p.Value);
                    }
                    else
                    {
                        sb.Append(Environment.NewLine).AppendFormat("Parameter Type: {0}, Parameter Name: {1}, Parameter Value Type: {2}, Parameter Value: {3}, Parameter Size: {4}",
                                                                    p.DbType, p.ParameterName, p.Value.GetType(), p.Value, p.Size);
                    }
                }
            }
            return sb.ToString();
        }
    }
}
