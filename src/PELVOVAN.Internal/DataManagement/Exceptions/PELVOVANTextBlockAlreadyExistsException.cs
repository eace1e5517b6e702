/*
 * Reports that a text block with the same name already exists in a language, and carries that text
 * block. The public constructor puts the name and language in the message; the internal one takes
 * a ready message and leaves TextBlock null. The text block is serialized under "TextBlock" and
 * read back by the protected constructor.
 */
using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.DataManagement.SharedClasses;
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace PELVOVAN.Internal.DataManagement.Exceptions
{
    [Serializable]
    class PELVOVANTextBlockAlreadyExistsException : PELVOVANExceptionBase
    {
        private TextBlock _TextBlock;
        public TextBlock TextBlock
        {
            get { return _TextBlock; }
            set { _TextBlock = value; }
        }

        /// <summary>
        /// A null text block throws NullReferenceException while the message is formatted.
        /// </summary>
        public PELVOVANTextBlockAlreadyExistsException(TextBlock textBlock)
            : base(string.Format("TextBlock '{0}' already exists with language '{1}'.", textBlock.Name, textBlock.Language))
        {
            TextBlock = textBlock;
        }

        internal PELVOVANTextBlockAlreadyExistsException(string message)
            : base(message)
        {
        }

        [SecurityPermissionAttribute(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected PELVOVANTextBlockAlreadyExistsException(SerializationInfo info, StreamingContext context)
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
