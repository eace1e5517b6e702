using System;
using System.Security.Principal;
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Configuration;
using PELVOVAN.Internal.DataManagement.Collections;
using PELVOVAN.Internal.DataManagement.Core;
using PELVOVAN.Internal.DataManagement.SharedClasses;

namespace PELVOVAN.CentralRepository
{
    /// <summary>
    /// Represents a node within the PELVOVAN.
    /// </summary>
    public sealed class Node
    {
        private BackendNode node;

        internal Node(BackendNode node)
        {
            Initialize(node);
        }

        /// <summary>
        /// Returns the name of the computer
        /// </summary>
        public string ComputerName
        {
            // All getters go through InternalNode, which is assigned only in the constructor. A
            // null backend node makes them throw NullReferenceException.
            get { return InternalNode.ComputerName; }
        }

        /// <summary>
        /// Returns the operating system running on the node
        /// </summary>
        public string OperatingSystem
        {
            get { return InternalNode.OperatingSystem; }
        }

        /// <summary>
        /// Returns the operating system version running on the node
        /// </summary>
        public Version OperatingSystemVersion
        {
            get { return InternalNode.OsVersion; }
        }

        /// <summary>
        /// Returns the number of cores of the cpu installed.
        /// </summary>
        public int CpuCoreCount
        {
            get { return InternalNode.CpuCoreCount; }
        }

        /// <summary>
        /// Returns the size of physical memory [MByte].
        /// </summary>
        public int PhysicalMemory
        {
            get { return InternalNode.PhysicalMemory; }
        }

        /// <summary>
        /// Returns the amount of free disk space [MByte].
        /// </summary>
        public int FreeDiskSpace
        {
            get { return InternalNode.FreeDiskSpace; }
        }

        /// <summary>
        /// Returns the timestamp the node was lastly discovered [UTC].
        /// </summary>
        public DateTime LastHeartBeat
        {
            get { return InternalNode.LastHeartBeat; }
        }

        /// <summary>
        /// Security Identifier of the node which is used by the node manager to check if the caller is authorized to access a certain action.
        /// E.g., Only the node with the Node is authorized to report its status or obtain the current configuration.
        /// </summary>
        public SecurityIdentifier SecurityIdentifier
        {
            get { return InternalNode.ComputerSid; }
        }

        /// <summary>
        /// Gets or sets if the deferred recognition activity should be assigned to node.
        /// </summary>
        public bool IsAssignedDeferredRecognitionActivity
        {
            get
            {
                // Activities are bit flags. A flag counts as assigned only when all of its bits
                // are set.
                return (InternalNode.AssignedActivities & BackendActivity.DeferredRecognition) == BackendActivity.DeferredRecognition;
            }
            set
            {
                SetAssignedActivity(BackendActivity.DeferredRecognition, value);
            }
        }

        /// <summary>
        /// Gets or sets the number of instances of deferred recognition activities. The number represents the numbers of deferred recognition jobs, that can concurrently be handled by the node.
        /// If assigned activities is set to false this number has no meaning.
        /// </summary>
        public int NumberDeferredRecognitionActivities
        {
            get
            {
                return InternalNode.DeferredRecognitionInstances;
            }
            set
            {
                // No range check here. ModifyNode validates counts before assigning them, but
                // direct setters accept any value.
                InternalNode.DeferredRecognitionInstances = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of instances of accoustic adaptation activities. The number represents the numbers of speaker que and final utterance jobs,
        /// that can concurrently be handled by the node.
        /// If assigned activities is set to false this number has no meaning.
        /// </summary>
        public int NumberAcousticAdaptationActivities
        {
            get
            {
                return InternalNode.AcousticAdaptationInstances;
            }
            set
            {
                InternalNode.AcousticAdaptationInstances = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of instances of reporting group adaptation activities. The number represents the numbers of reporting group adaptation jobs,
        /// that can concurrently be handled by the node.
        /// If assigned activities is set to false this number has no meaning.
        /// </summary>
        public int NumberReportingGroupActivities
        {
            get
            {
                return InternalNode.ReportingGroupAdaptationInstances;
            }
            set
            {
                InternalNode.ReportingGroupAdaptationInstances = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of concurrently handled frontend remote connections. The number represents the numbers of frontend remote connections,
        /// that can concurrently be handled by the node.
        /// If assigned activities is set to false this number has no meaning.
        /// </summary>
        public int NumberFrontendRemoteConnections
        {
            get
            {
                return InternalNode.FrontendRemoteConnections;
            }
            set
            {
                InternalNode.FrontendRemoteConnections = value;
            }
        }

        /// <summary>
        /// Gets or sets if the acosutic adaptation activity should be assigned to node.
        /// </summary>
        public bool IsAssignedAcousticAdaptationActivity
        {
            get
            {
                return (InternalNode.AssignedActivities & BackendActivity.AcousticAdaptation) == BackendActivity.AcousticAdaptation;
            }
            set
            {
                SetAssignedActivity(BackendActivity.AcousticAdaptation, value);
            }
        }

        /// <summary>
        /// Gets or sets if the reporting group adaptation activity should be assigned to node.
        /// </summary>
        public bool IsAssignedReportingGroupAdaptationActivity
        {
            get
            {
                return (InternalNode.AssignedActivities & BackendActivity.ReportingGroupAdaptation) == BackendActivity.ReportingGroupAdaptation;
            }
            set
            {
                SetAssignedActivity(BackendActivity.ReportingGroupAdaptation, value);
            }
        }

        /// <summary>
        /// Gets or sets if the frontend remote activity should be assigned to node.
        /// </summary>
        public bool IsAssignedFrontendRemote
        {
            get
            {
                return (InternalNode.AssignedActivities & BackendActivity.FrontendRemote) == BackendActivity.FrontendRemote;
            }
            set
            {
                SetAssignedActivity(BackendActivity.FrontendRemote, value);
            }
        }


        internal BackendNode InternalNode
        {
            get { return node; }
        }

        private void Initialize(BackendNode node)
        {
            this.node = node;
        }

        /// <summary>
        /// Sets or clears only this activity's bits and leaves other assigned activities untouched.
        /// For example, clearing DeferredRecognition keeps FrontendRemote set.
        /// </summary>
        private void SetAssignedActivity(BackendActivity activity, bool setValue)
        {
            if (setValue)
            {
                InternalNode.AssignedActivities |= activity;
            }
            else
            {
                InternalNode.AssignedActivities &= ~activity;
            }
        }
    }
}
