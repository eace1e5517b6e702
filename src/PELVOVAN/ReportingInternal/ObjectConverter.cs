using System;
using System.Linq;
using System.Reflection;
using PELVOVAN.Exceptions;

namespace PELVOVAN.Internal
{
    /// <summary>
    /// Converts the exceptions of the internal layers into the public exceptions of the API
    /// (namespace PELVOVAN.Exceptions) at the API boundary.
    /// </summary>
    internal static class ObjectConverter
    {
        private const string PublicExceptionNamespace = "PELVOVAN.Exceptions";

        /// <summary>
        /// An internal exception becomes the public exception of the same name (or of the nearest
        /// base type that has one), built from its message, its reason and its other properties
        /// matched by name; the internal exception is kept as inner exception where the public
        /// one takes one. Anything without a public counterpart becomes a
        /// PELVOVANInternalErrorException. Public exceptions are returned as they are.
        /// </summary>
        public static Exception ConvertInternalExceptionToPublic(Exception exception)
        {
            if (exception == null || exception is PELVOVANException)
            {
                return exception;
            }

            for (Type type = exception.GetType(); type != null && type != typeof(Exception); type = type.BaseType)
            {
                Type publicType = typeof(PELVOVANException).Assembly.GetType(PublicExceptionNamespace + "." + type.Name, false);
                if (publicType != null && typeof(PELVOVANException).IsAssignableFrom(publicType))
                {
                    Exception converted = CreatePublicException(publicType, exception);
                    if (converted != null)
                    {
                        return converted;
                    }
                }
            }

            return new PELVOVANInternalErrorException(exception.Message, exception);
        }

        /// <summary>
        /// Uses the public constructor with the most parameters that can all be filled from the
        /// internal exception; null when there is none.
        /// </summary>
        private static Exception CreatePublicException(Type publicType, Exception exception)
        {
            var constructors = publicType.GetConstructors(BindingFlags.Instance | BindingFlags.Public)
                .OrderByDescending(c => c.GetParameters().Length);
            foreach (ConstructorInfo constructor in constructors)
            {
                ParameterInfo[] parameters = constructor.GetParameters();
                var arguments = new object[parameters.Length];
                bool messageUsed = false;
                bool complete = true;
                for (int i = 0; i < parameters.Length && complete; i++)
                {
                    complete = TryGetArgument(parameters[i], exception, ref messageUsed, out arguments[i]);
                }

                if (complete)
                {
                    return (Exception)constructor.Invoke(arguments);
                }
            }

            return null;
        }

        private static bool TryGetArgument(ParameterInfo parameter, Exception exception, ref bool messageUsed, out object argument)
        {
            Type parameterType = parameter.ParameterType;
            argument = null;

            if (typeof(Exception).IsAssignableFrom(parameterType))
            {
                argument = exception;
                return parameterType.IsInstanceOfType(exception);
            }

            if (parameterType == typeof(string) && string.Equals(parameter.Name, "message", StringComparison.OrdinalIgnoreCase))
            {
                argument = exception.Message;
                messageUsed = true;
                return true;
            }

            PropertyInfo property = FindProperty(exception.GetType(), parameter);
            if (property != null && TryConvert(property.GetValue(exception, null), parameterType, out argument))
            {
                return true;
            }

            // A text parameter without a property of its name (an argument or object name) gets
            // the message, once.
            if (parameterType == typeof(string) && !messageUsed)
            {
                argument = exception.Message;
                messageUsed = true;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The property of the parameter's name; for an enum parameter also the property whose
        /// enum type has the same name (the reason enums stand in both layers under one name).
        /// </summary>
        private static PropertyInfo FindProperty(Type exceptionType, ParameterInfo parameter)
        {
            var properties = exceptionType.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0 && p.DeclaringType != typeof(Exception))
                .ToList();

            PropertyInfo byName = properties.FirstOrDefault(p => string.Equals(p.Name, parameter.Name, StringComparison.OrdinalIgnoreCase));
            if (byName != null)
            {
                return byName;
            }

            if (parameter.ParameterType.IsEnum)
            {
                return properties.FirstOrDefault(p => p.PropertyType.IsEnum && p.PropertyType.Name == parameter.ParameterType.Name)
                    ?? properties.FirstOrDefault(p => p.PropertyType.IsEnum && p.Name == "Reason");
            }

            return null;
        }

        private static bool TryConvert(object value, Type targetType, out object converted)
        {
            converted = null;
            if (value == null)
            {
                return !targetType.IsValueType;
            }

            if (targetType.IsInstanceOfType(value))
            {
                converted = value;
                return true;
            }

            // Enums of the two layers are matched by member name.
            if (targetType.IsEnum && value.GetType().IsEnum && Enum.IsDefined(targetType, value.ToString()))
            {
                converted = Enum.Parse(targetType, value.ToString());
                return true;
            }

            if (targetType == typeof(string))
            {
                converted = value.ToString();
                return true;
            }

            return false;
        }
    }
}
