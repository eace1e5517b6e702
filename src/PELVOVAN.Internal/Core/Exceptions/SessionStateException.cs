/*
 * Exception for a state change that is not allowed in the current session state. It holds the
 * current state and an action string, and writes both to serialization data under the keys
 * "CurrentState" and "Action". No constructor sets CurrentAction except the deserializing one, so
 * it stays null unless a caller sets it. ToString reports the action and the state instead of the
 * base message.
 */
using PELVOVAN.Internal.Common;
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class SessionStateException : PELVOVANExceptionBase
    {
        private SessionStates currentState;
        private String action;

        /// <summary>
        /// Passes false for logging and records no state, so CurrentSessionState keeps its default
        /// value.
        /// </summary>
        public SessionStateException(string message) : base(message, null, false)
        {

        }

        /// <summary>
        /// The message gets "\nDetails: In state=..." appended. The state is also logged at info
        /// level from this constructor.
        /// </summary>
        internal SessionStateException(string message, SessionStates currentState)
            : base(String.Format("{0}.\nDetails: In state={1}", message, currentState))
        {
            this.CurrentSessionState = currentState;

            PELVOVANContainer.CurrentLog.Info(string.Format("Exception with message={0} was thrown by the SessionState with state={1}", message, currentState));
        }

        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected SessionStateException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The keys must match those written in GetObjectData.
            this.CurrentSessionState = (SessionStates)info.GetValue("CurrentState", typeof(SessionStates));
            this.CurrentAction = (string)info.GetValue("Action", typeof(string));
        }

        public SessionStates CurrentSessionState
        {
            get { return currentState; }
            set { currentState = value; }
        }

        public string CurrentAction
        {
            get { return action; }
            set { action = value; }
        }

        public override string ToString()
        {
            // The base message, including the details added in the constructor, is not part of
            // this text.
            return String.Format("State change not allowed with action {0} while in state: {1}", CurrentAction, CurrentSessionState);
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CurrentState", this.CurrentSessionState);
            info.AddValue("Action", this.CurrentAction);
        }
    }
}
