/*
 * Reports that executing a named SQL command changed no rows, and keeps the command's unique name
 * and text. Both values are embedded in the message and written under the UniqueName and
 * CommandText keys for serialization.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    internal class PELVOVANNoRowAffectedException : PELVOVANExceptionBase
    {
        private string thatUniqueName;

        private string commandText;

        /// <summary>
        /// For uniqueName UpdateJob and commandText UPDATE Jobs SET State = 1, the message reads
        /// Unique Name: UpdateJob execution led to no rows being affected. Check if the SQL
        /// statement is valid: UPDATE Jobs SET State = 1.
        /// </summary>
        public PELVOVANNoRowAffectedException(string uniqueName, string commandText)
            : base(String.Format("Unique Name: {0} execution led to no rows being affected. Check if the SQL statement is valid: {1}",uniqueName,commandText), null, true)
        {
            UniqueName = uniqueName;
            CommandText = commandText;
        }

        internal PELVOVANNoRowAffectedException(string message)
            : base(message, null, true)
        {
        }

#pragma warning disable 0628
        [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANNoRowAffectedException(SerializationInfo info, StreamingContext context)
#pragma warning restore 628 
            : base(info, context)
        {
            UniqueName = (string)info.GetValue("UniqueName", typeof(string));
            CommandText = (string)info.GetValue("CommandText", typeof(string));
        }

        /// <summary>
        /// The setter is public, so the value can change after the message is built. GetObjectData
        /// writes the current value, which can then differ from the text in Message.
        /// </summary>
        public string UniqueName
        {
            get { return thatUniqueName; }
            set { thatUniqueName = value; }

        }
        public string CommandText
        {
            get { return commandText; }
            set { commandText = value; }

        }
        
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("UniqueName", UniqueName);
            info.AddValue("CommandText", CommandText);
        }
    }
}
