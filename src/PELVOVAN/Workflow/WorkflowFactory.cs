using System;
using PELVOVAN.Internal.Common;
using PELVOVAN.Workflow.Interfaces;

namespace PELVOVAN.Workflow
{
    /// <summary>
    /// Factory class to create implementations of IDeferredRecognition, IAdaptation and IRemoteAdaptation interfaces.
    /// 
    /// Implements the singleton pattern using double checked locking algorithm.
    /// </summary>
    public static class WorkflowFactory
    {
        /// <summary>
        /// Lock for synchronization of instantiation
        /// </summary>
        private static readonly object SyncRoot = new Object();

        /// <summary>
        /// Deferred recognition implementation
        /// </summary>
        private static volatile IDeferredRecognition _deferredRecognition = null;
        /// <summary>
        /// Adaptation implementation
        /// </summary>
        private static volatile IAdaptation _adaptation = null;
        /// <summary>
        /// Remote adaptation implementation
        /// </summary>
        private static volatile IRemoteAdaptation _remoteAdaptation = null;


        /// <summary>
        /// Returns an implementation of the IDeferredRecognition interface
        /// </summary>
        public static IDeferredRecognition DeferredRecognition
        {
            get
            {
                // Double-checked creation: the volatile field makes the unlocked read see a fully
                // constructed instance, and the second check under the lock makes sure only one
                // instance is created.
                if (_deferredRecognition == null)
                {
                    lock (SyncRoot)
                    {
                        if (_deferredRecognition == null)
                        {
                            _deferredRecognition = new DeferredRecognition();
                        }
                    }
                }
                return _deferredRecognition;
            }
        }

        /// <summary>
        /// Returns an implementation of the IAdaptation interface
        /// </summary>
        public static IAdaptation Adaptation
        {
            get
            {
                // This uses the same shared lock and double-checked creation as the deferred
                // recognition instance.
                if (_adaptation == null)
                {
                    lock (SyncRoot)
                    {
                        if (_adaptation == null)
                        {
                            _adaptation = new Adaptation();
                        }
                    }
                }
                return _adaptation;
            }
        }
        /// <summary>
        /// Returns an implementation of the IRemoteAdaptation interface
        /// </summary>
        public static IRemoteAdaptation RemoteAdaptation
        {
            get
            {
                // This uses the same double-checked pattern; this instance has no Close step and
                // is never cleared by Dispose.
                if (_remoteAdaptation == null)
                {
                    lock (SyncRoot)
                    {
                        if (_remoteAdaptation == null)
                        {
                            _remoteAdaptation = new RemoteAdaptation();
                        }
                    }
                }
                return _remoteAdaptation;
            }
        }
        /// <summary>
        /// disposes all implementations of the IDeferredRecognition and IAdaptation interfaces
        /// </summary>
        public static void Dispose()
        {
            PELVOVANContainer.CurrentLog.PelvovanApiTraceActivity("Dispose workflow API");
            // The fields are cleared under the same lock that guards creation, so a later getter
            // call builds a fresh instance.
            lock (SyncRoot)
            {
                // The cast depends on the getter having created the concrete DeferredRecognition
                // type.
                if (_deferredRecognition != null)
                {
                    ((DeferredRecognition)_deferredRecognition).Close();
                    _deferredRecognition = null;
                }
                // The cast depends on the getter having created the concrete Adaptation type.
                if (_adaptation != null)
                {
                    ((Adaptation)_adaptation).Close();
                    _adaptation = null;
                }
            }
        }
    }
}
