/*
 * Runs queued callback actions one at a time on a single background task, so remote client code is
 * never called concurrently. Callers add work with Enqueue, possibly before Start; Start launches
 * the polling loop, Stop closes the queue, and Dispose stops, waits briefly and releases the
 * queue. Failures inside an action are logged and the loop continues with the next item.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using PELVOVAN.Reporting.FrontendRemote.Interfaces;
using PELVOVAN.Reporting.Interfaces;
using static PELVOVAN.Internal.Common.PELVOVANContainer;
using System.Collections.Concurrent;

namespace PELVOVAN.Remote
{
    /// <summary>
    /// Serializes F&F calls will protect the SDK from concurrent calls to remote client code.
    /// </summary>
    /// <remarks>
    /// This intentionally serializes all notifications, even if they per se do not impact each other.
    /// The rational is that the remote client may itself be single-threaded.
    /// </remarks> 
    class TaskBasedSerializedCallbackEventsProcessor : ICallbackEventsProcessor, IDisposable
    {
        /// <summary>
        /// Many producers add through Enqueue, but only the loop in CallbackTaskProcessor takes
        /// from it, so a Count above zero there means Take will not block.
        /// </summary>
        private readonly BlockingCollection<TaskWithParameter> _processorQueue = new BlockingCollection<TaskWithParameter>();
        private bool disposed;
        /// <summary>
        /// Holds the OnlyOnFaulted continuation, not the loop task itself, so Dispose waits on the
        /// continuation.
        /// </summary>
        private Task _thisTask;

        public void Start(IRemoteRecognizerEvents remoteRecognizerEvents)
        {
            TaskScheduler.UnobservedTaskException += TaskSchedulerOnUnobservedTaskException;

            // The continuation only logs; if the loop ends normally the continuation is cancelled
            // instead of run.
            _thisTask = Task.Factory.StartNew(CallbackTaskProcessor).ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        CurrentLog.Error(string.Format("Callback processor task has terminated. {0} ({1})", t, t.Exception));
                        return;
                    }
                    CurrentLog.Error(string.Format("Callback processor task has terminated. {0}", t));
                }, TaskContinuationOptions.OnlyOnFaulted);

            if(_processorQueue.Count>0)
            {
                CurrentLog.Debug("Initial remote events queue content:");
            }
            // Enumerating a BlockingCollection reads a snapshot and removes nothing, so these
            // early items are still dispatched by the loop.
            foreach (TaskWithParameter taskWithParameter in _processorQueue)
            {
                CurrentLog.Debug(string.Format("  method in queue: {0}", taskWithParameter.TaskAction.Method));
            }
        }

        public void Enqueue(TaskWithParameter taskWithParameter)
        {
            _processorQueue.Add(taskWithParameter);
        }

        public void Stop()
        {
            // The loop checks IsAddingCompleted before each item, so anything still queued after
            // this call is not run.
            _processorQueue.CompleteAdding(); //Notifies the task that it should terminate
        }

        public void Dispose()
        {
           Dispose(true);
           GC.SuppressFinalize(this);
        }
        
        protected virtual void Dispose(bool disposing)
        {
           if (!disposed)
           {             
              //here deallocate managed stuff
              if (disposing)
              {
                 if (_thisTask != null)
                 {

                     try
                     {
                         Stop();
                         // Waits at most 2000 ms; a loop busy in a long callback can outlast this
                         // and Dispose carries on regardless.
                         if (_thisTask.Wait(2000)) //milliseconds
                         {
                            CurrentLog.Error("CTaskBasedSerializedCallbackEventsProcessor::TERMINATED");
                        }

                     }
                     catch (AggregateException aggregateException)
                     {
                         // A normal loop exit cancels the OnlyOnFaulted continuation, so Wait
                         // throws a TaskCanceledException that is expected and not logged.
                         if (!(aggregateException.InnerException is TaskCanceledException))
                             CurrentLog.Error("Exception waiting for Task to self terminate.", aggregateException);
                     }
                 }

                 if (_processorQueue != null)
                    _processorQueue.Dispose();
               
              }
              disposed = true;
           }
        }

        private static void TaskSchedulerOnUnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // Marking the exception observed and returning true for every inner exception means
            // nothing is rethrown; each one is only logged.
            e.SetObserved();
            e.Exception.Handle(ae =>
            {
                CurrentLog.Error(string.Format("Task processor throwing exception ({0})", ae.GetType()), ae);
                return true;
            });
        }

        private void CallbackTaskProcessor()
        {
            // Polls instead of blocking in Take, so a CompleteAdding call is noticed within about
            // one 10 ms sleep.
            while (!_processorQueue.IsAddingCompleted)
            {
                TaskWithParameter taskWithParameterToProcess = null;

                if (_processorQueue.Count > 0)
                {
                    taskWithParameterToProcess = _processorQueue.Take();
                }
                else
                {
                    Thread.Sleep(10);
                }
                // Any exception from a callback is caught here, so one failing action does not end
                // processing of later items.
                try
                {
                    // Can take long...
                    if (taskWithParameterToProcess != null)
                    {
                        CurrentLog.Debug(string.Format("SyncDispatch for {0}", taskWithParameterToProcess.TaskAction.Method.DeclaringType.FullName));
                        // Stamps the creation time just before dispatch, so it records when the
                        // callback actually ran, not when it was queued.
                        if (taskWithParameterToProcess.TaskArgs is PELVOVAN.Internal.Core.RecognitionEventArgs)
                        {
                            (taskWithParameterToProcess.TaskArgs as PELVOVAN.Internal.Core.RecognitionEventArgs).CommunicationTimeStamps.N0_CreationTimeInitiatorSide = DateTime.UtcNow;
                        }
                        taskWithParameterToProcess.TaskAction(taskWithParameterToProcess.TaskArgs);
                    }
                }
                catch (Exception e)
                {
                    CurrentLog.Error(string.Format("Callback action threw exception '{0}'", e.Message), e);
                }
            }
        }
    }
}
