using System;
using System.Threading;
using PELVOVAN.Remote;
using PELVOVAN.Reporting;
using PELVOVAN.Reporting.Interfaces;
using Xunit;

namespace PELVOVAN.Tests.FrontendRemote
{
    /// <summary>
    /// The callback processors on their own, without a server.
    /// </summary>
    public class CallbackEventsProcessorTests
    {
        [Fact]
        public void TheThreadBasedProcessorGoesOnAfterACallbackThrowsInvalidOperation()
        {
            var processor = new ThreadBasedSerializedCallbackEventsProcessor();
            var secondRan = new ManualResetEventSlim();
            Action<EventArgs> closedChannel = a => { throw new ObjectDisposedException("callback channel"); };
            Action<EventArgs> recognition = a => secondRan.Set();
            processor.Start(new RemoteRecognizerEvents());
            try
            {
                processor.Enqueue(new TaskWithParameter { TaskAction = closedChannel, TaskArgs = EventArgs.Empty });
                processor.Enqueue(new TaskWithParameter { TaskAction = recognition, TaskArgs = EventArgs.Empty });
                Assert.True(secondRan.Wait(TimeSpan.FromSeconds(5)), "the next callback still runs");
            }
            finally
            {
                processor.Stop();
            }
        }
    }
}
