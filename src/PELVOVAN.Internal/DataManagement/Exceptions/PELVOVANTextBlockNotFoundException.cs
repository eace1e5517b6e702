/*
 * Reports that a text block does not exist, and carries the text block that was looked for. Unlike
 * the already-exists case, the message identifies the block by its Id, not by its name and
 * language. The internal constructor takes a ready message and leaves TextBlock null.
 * Serialization stores the block under "TextBlock".
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANTextBlockNotFoundException : PELVOVANExceptionBase
    {
        private TextBlock _TextBlock;
        public TextBlock TextBlock
        {
            get { return _TextBlock; }
            set { _TextBlock = value; }
        }

        /// <summary>
        /// Only the text block's Id goes into the message; a null block throws
        /// NullReferenceException.
        /// </summary>
        public PELVOVANTextBlockNotFoundException(TextBlock textBlock)
            : base(string.Format("TextBlock {0} does not exist.", textBlock.Id))
        {
            TextBlock = textBlock;
        }

        internal PELVOVANTextBlockNotFoundException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANTextBlockNotFoundException(SerializationInfo info, StreamingContext context)
           : base(info, context)
        {
            TextBlock = (TextBlock)info.GetValue("TextBlock", typeof(TextBlock));
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("TextBlock", TextBlock);
        }
    }
}
