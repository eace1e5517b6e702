using System;

namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        /// <summary>
        /// Attribute reporesenting an expression variable.
        /// </summary>
        internal class VariableAttribute : Attribute
        {
            #region Variables and properties

            /// <summary>
            /// Used trimmed and must not be blank, or SetVariables ignores the attribute. It must
            /// be unique across the context type's properties, or evaluation throws.
            /// </summary>
            private string name;

            /// <summary>
            /// Returns the unique name for a variable within an expression.
            /// </summary>
            public string Name
            {
                get
                {
                    return name;
                }
                private set
                {
                    name = value;
                }
            }
            #endregion

            #region Constructor

            /// <summary>
            /// Initializes a new instance of the VariableAttribute class.
            /// </summary>
            /// <param name="name">The unique name name of the variable.</param>
            public VariableAttribute(string name)
            {
                Name = name;
            }

            #endregion
        }
    }
}
