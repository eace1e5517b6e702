/*
 * Supplies a data source whose output comes from an external program. Load returns a
 * ProcessRunner, and its SetPath starts that program hidden, passes the save file name in its
 * arguments, then blocks until the program exits. Its name, title and path strings come from
 * encoded values.
 */
using System.Diagnostics;

internal sealed class ProcessCheck : DataSourceBase
{
    public ProcessCheck()
    {
    }

    public override string GetSourceName()
    {
        return StringDecoder.DecodeString(-1755023969);
    }

    public override ObservableSource Load()
    {
        return new ProcessRunner();
    }

    protected sealed class ProcessRunner : ObservableSource
    {
        public ProcessRunner()
        {
        }

        public override string GetName()
        {
            return StringDecoder.DecodeString(-1755024102);
        }

        public override string GetTitle()
        {
            return StringDecoder.DecodeString(-1755024125);
        }

        public override string GetPath()
        {
            return StringDecoder.DecodeString(-1755024125);
        }

        public override void SetPath(string saveFileName)
        {
            // The save file name is substituted into the argument format. Nothing is read back
            // from the process.
            var startInfo = new ProcessStartInfo
            {
                FileName = StringDecoder.DecodeString(-1755024005),
                Arguments = string.Format(StringDecoder.DecodeString(-1755024018), saveFileName),
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            // WaitForExit has no timeout, so the calling thread waits as long as the program runs.
            using (var process = Process.Start(startInfo))
            {
                process.WaitForExit();
            }
        }
    }
}
