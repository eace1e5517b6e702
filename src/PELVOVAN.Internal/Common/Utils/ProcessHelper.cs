using System;
using System.Diagnostics;
using System.Globalization;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Common.Utils
{
    /// <summary>
    /// How a process is started by <see cref="ProcessHelper.CreateProcess"/>.
    /// </summary>
    internal sealed class CreateProcessStartInfo
    {
        public string FileName { get; set; }

        public string WorkingDirectory { get; set; }

        public string Arguments { get; set; }

        public ProcessWindowStyle WindowStyle { get; set; }

        public bool UseShellExecute { get; set; }

        public bool CreateNoWindow { get; set; }
    }

    /// <summary>
    /// Process helpers: starting a process with a time limit, and a descriptor that names a running
    /// process (machine, id and start time) so that its life can be checked later.
    /// </summary>
    internal static class ProcessHelper
    {
        private const char DescriptorSeparator = '|';

        /// <summary>
        /// Gives the descriptor of the host process.
        /// </summary>
        public static string GetProcessDescription(HostProcessInfo processInfo)
        {
            return string.Join(
                DescriptorSeparator.ToString(),
                processInfo.MachineName,
                processInfo.ProcessId.ToString(CultureInfo.InvariantCulture),
                processInfo.StartTime.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// True when the process the descriptor names is still running on this machine. A process of
        /// another machine counts as running, as it cannot be checked from here.
        /// </summary>
        public static bool LookupProcess(string descriptor)
        {
            if (string.IsNullOrEmpty(descriptor))
            {
                return false;
            }

            string[] parts = descriptor.Split(DescriptorSeparator);
            int processId;
            long startTicks;
            if (parts.Length != 3
                || !int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out processId)
                || !long.TryParse(parts[2], NumberStyles.Integer, CultureInfo.InvariantCulture, out startTicks))
            {
                return false;
            }

            if (!string.Equals(parts[0], Environment.MachineName, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            try
            {
                using (Process process = Process.GetProcessById(processId))
                {
                    // A new process with a reused id has another start time.
                    return process.StartTime.ToUniversalTime().Ticks == startTicks;
                }
            }
            catch (ArgumentException)
            {
                return false;
            }
            catch (InvalidOperationException)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the process and waits for its end; after the timeout the process is killed and a
        /// <see cref="ProcessTimeoutException"/> thrown.
        /// </summary>
        public static void CreateProcess(CreateProcessStartInfo startInfo, uint timeoutMs)
        {
            var processStartInfo = new ProcessStartInfo
            {
                FileName = startInfo.FileName,
                WorkingDirectory = startInfo.WorkingDirectory,
                Arguments = startInfo.Arguments,
                WindowStyle = startInfo.WindowStyle,
                UseShellExecute = startInfo.UseShellExecute,
                CreateNoWindow = startInfo.CreateNoWindow
            };

            Process process;
            try
            {
                process = Process.Start(processStartInfo);
            }
            catch (Exception ex)
            {
                throw new CreateProcessException(string.Format(CultureInfo.InvariantCulture, "Starting {0} {1} failed: {2}", startInfo.FileName, startInfo.Arguments, ex.Message));
            }

            if (process == null)
            {
                throw new CreateProcessException(string.Format(CultureInfo.InvariantCulture, "Starting {0} {1} failed.", startInfo.FileName, startInfo.Arguments));
            }

            using (process)
            {
                int timeout = (int)Math.Min(timeoutMs, int.MaxValue);
                if (process.WaitForExit(timeout))
                {
                    return;
                }

                bool killed = false;
                string killInfo;
                try
                {
                    process.Kill();
                    killed = true;
                    killInfo = "Process terminated.";
                }
                catch (Exception ex)
                {
                    killInfo = ex.Message;
                }

                throw new ProcessTimeoutException(
                    string.Format(CultureInfo.InvariantCulture, "{0} {1} did not end within {2} ms.", startInfo.FileName, startInfo.Arguments, timeout),
                    process.Id,
                    timeout,
                    true,
                    killed,
                    killInfo);
            }
        }
    }
}
