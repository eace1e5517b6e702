using System;
using System.Collections.Generic;
using System.Threading;
using PELVOVAN.Reporting.FrontendRemote.Interfaces;
using PELVOVAN.Reporting.Interfaces;

namespace PELVOVAN.Remote
{
    class ThreadBasedSerializedCallbackEventsProcessor : ICallbackEventsProcessor
    {
        private Thread _thread;
        private readonly Queue<TaskWithParameter> _taskQueue = new Queue<TaskWithParameter>();
        private volatile bool _stopRequested;

       

        public void Start(IRemoteRecognizerEvents remoteRecognizerEvents)
        {
            _stopRequested = false;
            _thread = new Thread(() => {
                // The captured parameter is never reassigned in this code, so a non-null argument
                // keeps the loop running until Stop is called.
                while(remoteRecognizerEvents != null && !_stopRequested)
               {
                  try
                  {
                     var runTask = false;
                     var currentTask = default(TaskWithParameter);
                     lock (_taskQueue)
                     {
                        if (_taskQueue.Count > 0)
                        {
                           currentTask = _taskQueue.Dequeue();
                           runTask = _taskQueue.Count == 0 || !_taskQueue.Peek().TaskAction.Method.Equals(currentTask.TaskAction.Method);
                        }
                     }
                     if (runTask)
                     {
                        currentTask.TaskAction(currentTask.TaskArgs);
                     }

                     // The queue should remain small if everything works as intended. In that case the remote code access is single threaded.

                     // Maximize performance.
                     Thread.Sleep(_taskQueue.Count > 2 ? 0 : _taskQueue.Count > 0 ? 100 : 300);
                  }
                  catch(InvalidOperationException)
                  {
                     // Tolerated like every other error below: a throw out of the thread body
                     // would end the process.
                  }
                  catch
                  {
                  }
            }
        });

            // As a background thread it does not keep the process alive at shutdown.
            _thread.IsBackground = true;
            // ManagedThreadId is assigned when the Thread object is created, so the name carries
            // the new thread's id before it starts.
            _thread.Name = "SerializedCallbackEventsProcessor-" + _thread.ManagedThreadId;
            _thread.Start();
        }

        public void Enqueue(TaskWithParameter taskWithParameter)
        {
            lock (_taskQueue)
            {
                _taskQueue.Enqueue(taskWithParameter);
            }
        }

        public void Stop()
        {
            _stopRequested = true;
            // Join returns after at most one second, whether or not the thread has ended.
            _thread.Join(TimeSpan.FromSeconds(1));
        }
    }
}
