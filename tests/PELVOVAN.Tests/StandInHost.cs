using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using PELVOVAN.Internal.Common.Configuration;
using Xunit;

namespace PELVOVAN.Tests
{
    /// <summary>
    /// A stand-in server program of stubs/ in its own process, as the README starts it, on the test's
    /// settings beside it: started once it has printed "Press Enter to stop." (within a minute), stopped
    /// with Enter (killed if it does not end within ten seconds).
    /// </summary>
    public sealed class StandInHost : IDisposable
    {
        private readonly Process host;

        public StandInHost(string program)
        {
            // The settings file names the test's repository; the host reads it beside itself.
            string hostFolder = AppDomain.CurrentDomain.BaseDirectory;
            File.Copy(Path.Combine(Path.GetDirectoryName(typeof(ConfigFramework).Assembly.Location), "1367469402"), Path.Combine(hostFolder, "1367469402"), true);
            host = Process.Start(new ProcessStartInfo(Process.GetCurrentProcess().MainModule.FileName, program)
            {
                WorkingDirectory = hostFolder,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            });
            try
            {
                var started = Task.Run(() =>
                {
                    string line;
                    while ((line = host.StandardOutput.ReadLine()) != "Press Enter to stop.")
                    {
                        Assert.NotNull(line);
                    }
                });
                Assert.True(started.Wait(TimeSpan.FromSeconds(60)), "the server starts in time");
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            if (!host.HasExited)
            {
                host.StandardInput.WriteLine();
            }
            if (!host.WaitForExit(10000))
            {
                host.Kill();
            }
            host.Dispose();
        }
    }
}
