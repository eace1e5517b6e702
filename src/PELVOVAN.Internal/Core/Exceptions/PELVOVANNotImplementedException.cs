/*
 * Exception for a method that is not implemented. Its message joins the given text, assembly and
 * method names with the full name of the assembly this class is compiled into. It keeps the
 * assembly and method names in read-only properties.
 */
using PELVOVAN.Internal.Common.Exceptions;
using System;
using System.Reflection;

namespace PELVOVAN.Internal.Core.Exceptions
{
    [Serializable]
    internal class PELVOVANNotImplementedException : PELVOVANExceptionBase
    {
        private string assemblyName;
        private string methodName;

        public PELVOVANNotImplementedException(string message, string assemblyName, string methodName)
            : base(String.Format("Called method is not currently implemented: {0}:{1} with {2}:{3}.", message, assemblyName, methodName, Assembly.GetExecutingAssembly().FullName))
        {
            this.SetAssemblyName(assemblyName);
            this.SetMethodName(methodName);
        }

        /// <summary>
        /// With only a message, AssemblyName and MethodName stay null, and the message is used
        /// unchanged.
        /// </summary>
        internal PELVOVANNotImplementedException(string message) : base(message) { }

        public string AssemblyName
        {
            get { return this.assemblyName; }
        } private void SetAssemblyName(string value) { assemblyName = value; }

        public string MethodName
        {
            get { return this.methodName; }
        } private void SetMethodName(string value) { methodName = value; }
    }
}
