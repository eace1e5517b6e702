using System;
using System.Text;

namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        #region Public Interface

        /// <summary>
        /// The interface describing a function within an expression.
        /// </summary>
        public interface IFunction
        {
            /// <summary>
            /// Evaluates a function.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            object Evaluate(object[] operands);
        }

        #endregion

        #region Private Runtime Functions

        /// <summary>
        /// Comparison operator evaluator.
        /// </summary>
        private sealed class ChainedComparison : IFunction
        {
            /// <summary>
            /// Callback-function to be called in the process of evaluation.
            /// </summary>
            private Func<int, bool> operation;

            /// <summary>
            /// Initializes a new instance of the ChainedComparison class.
            /// </summary>
            /// <param name="operation">Callback-function to be called in the process of evaluation.</param>
            public ChainedComparison(Func<int, bool> operation)
            {
                this.operation = operation;
            }

            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, must contain exactly two operands.</param>
            /// <returns>The result of the callback-function for the comparison of both operands.</returns>
            /// <exception cref="ArgumentException">The number of unresolved operands is less or greater than two.</exception>
            public object Evaluate(object[] operands)
            {
                // Both operands must be non-null. CompareObjects decides the type of the
                // comparison, and the callback maps its sign to a boolean.
                if (operands.Length != 2)
                {
                    throw new ArgumentException(Resources.InvalidNumberOfParameters, Resources.ParameterOperands);
                }

                object objectValue = operands[0];
                if (objectValue == null)
                {
                    throw new ArgumentNullException(Resources.ErrParameterNotSet1);
                }

                object parameter = operands[1];
                if (parameter == null)
                {
                    throw new ArgumentNullException(Resources.ErrParameterNotSet2);
                }

                int comparisonResult = CompareObjects(objectValue, parameter);

                return this.operation(comparisonResult);
            }
        }

        /// <summary>
        /// Operator "BETWEENINCLUSIVE()" evaluator.
        /// </summary>
        private sealed class RuleFunction_BetweenInclusive : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, must contain exactly three operands.</param>
            /// <returns>True if all objects are between.</returns>
            /// <exception cref="ArgumentException">The number of unresolved operands is not three.</exception>
            /// <exception cref="ArgumentNullException">At least one operand is null.</exception>
            public object Evaluate(object[] operands)
            {
                // Both bounds are inclusive, so BETWEENINCLUSIVE(5, 1, 5) is true. Each bound is
                // compared in its own unified type.
                if (operands.Length != 3)
                {
                    throw new ArgumentException(Resources.InvalidNumberOfParameters);
                }

                object objectValue = operands[0];
                if (objectValue == null)
                {
                    throw new ArgumentException(Resources.ErrParameterNotSet1);
                }

                object lowerBounds = operands[1];
                if (lowerBounds == null)
                {
                    throw new ArgumentException(Resources.ErrParameterNotSet2);
                }

                object upperBounds = operands[2];
                if (upperBounds == null)
                {
                    throw new ArgumentException(Resources.ErrParameterNotSet3);
                }

                return
                    CompareObjects(objectValue, lowerBounds) >= 0 &&
                    CompareObjects(objectValue, upperBounds) <= 0;
            }
        }

        /// <summary>
        /// Function "MIN()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Min : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, must contain minimal one operand.</param>
            /// <returns>The minimal number of all operands.</returns>
            public object Evaluate(object[] operands)
            {
                // With no operands the result is null. A null after a non-null operand throws from
                // CompareObjects. Ties keep the earlier operand, and the original object is
                // returned: MIN(3, 2.5) returns the double 2.5.
                object min = null;

                foreach (object o in operands)
                {
                    if (min == null || CompareObjects(min, o) > 0)
                    {
                        min = o;
                    }
                }

                return min;
            }
        }

        /// <summary>
        /// Function "MAX()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Max : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, must contain minimal one operand.</param>
            /// <returns>The maximal number of all operands.</returns>
            public object Evaluate(object[] operands)
            {
                // Same rules as MIN, with the comparison reversed. Ties keep the earlier operand.
                object max = null;

                foreach (object o in operands)
                {
                    if (max == null || CompareObjects(max, o) < 0)
                    {
                        max = o;
                    }
                }

                return max;
            }
        }

        /// <summary>
        /// Function "INDEXOF()" evaluator.
        /// </summary>
        private sealed class RuleFunction_IndexOf : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first operand is the search value and all subsequent operands are values interpreted positionally.</param>
            /// <returns>The zero-based position of the first matching value or -1.</returns>
            public object Evaluate(object[] operands)
            {
                // A first operand that is not IComparable, including null, gives -1. Null list
                // items are skipped. INDEXOF(7, 5, 7, 7) gives 1, counting from the first list
                // item.
                IComparable cmp = operands[0] as IComparable;
                if (cmp == null)
                {
                    return -1;
                }

                for (int i = 1; i < operands.Length; i++)
                {
                    object rhs = operands[i];
                    if (rhs != null && CompareObjects(cmp, rhs) == 0)
                    {
                        return i - 1;
                    }
                }

                return -1;
            }
        }

        /// <summary>
        /// Function "IF()" evaluator.
        /// </summary>
        private sealed class RuleFunction_IfThen : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first operand is the condition and the second and thrird are true or false values.</param>
            /// <returns>The second operand if the condition is true, otherwise the third operand.</returns>
            public object Evaluate(object[] operands)
            {
                // Both branches have already been evaluated before IF runs. The condition follows
                // IsTrue, so IF(0, "a", "b") gives "b", and at least three operands are required.
                bool cmp = IsTrue(operands[0]);
                return cmp ? operands[1] : operands[2];
            }
        }

        /// <summary>
        /// Operator "UpperCase()", "LowerCase()", "TRIM()" and "Length()" evaluator.
        /// </summary>
        private sealed class RuleFunction_StringManipulation : IFunction
        {
            /// <summary>
            /// Callback-function to be called in the process of evaluation.
            /// </summary>
            private Func<string, object> _operation;

            /// <summary>
            /// Initializes a new instance of the RuleFunction_StringManipulation class.
            /// </summary>
            /// <param name="operation">Callback-function to be called in the process of evaluation.</param>
            public RuleFunction_StringManipulation(Func<string, object> operation)
            {
                this._operation = operation;
            }

            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first operand is used.</param>
            /// <returns>The result of the string manipulation.</returns>
            public object Evaluate(object[] operands)
            {
                // Only the first operand is used, through its text. The case functions use the
                // current culture, and LENGTH returns an Int32.
                return this._operation(operands[0].ToString());
            }
        }

        /// <summary>
        /// Operator "STARTSWITH()" evaluator.
        /// </summary>
        private sealed class RuleFunction_StringCompare : IFunction
        {
            /// <summary>
            /// Callback-function to be called in the process of evaluation.
            /// </summary>
            private Func<string, string, bool> _operation;

            /// <summary>
            /// Initializes a new instance of the RuleFunction_StringCompare class.
            /// </summary>
            /// <param name="operation">Callback-function to be called in the process of evaluation.</param>
            public RuleFunction_StringCompare(Func<string, string, bool> operation)
            {
                this._operation = operation;
            }

            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first two operands are used.</param>
            /// <returns>The result of the string comparison.</returns>
            public object Evaluate(object[] operands)
            {
                // Both operands are used through their text. Any further operands are ignored.
                return this._operation(operands[0].ToString(), operands[1].ToString());
            }
        }

        /// <summary>
        /// Logical operator "&amp;&amp;" and "||" evaluator.
        /// </summary>
        private sealed class LogicalExpression : IFunction
        {
            /// <summary>
            /// Callback-function to be called in the process of evaluation.
            /// </summary>
            private Func<bool, bool, bool> onCalculate;

            /// <summary>
            /// Initializes a new instance of the LogicalExpression class.
            /// </summary>
            /// <param name="func">Callback-function to be called in the process of evaluation.</param>
            public LogicalExpression(Func<bool, bool, bool> func)
            {
                this.onCalculate = func;
            }

            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first two operands are used.</param>
            /// <returns>True if the operands evaluate to true.</returns>
            public object Evaluate(object[] operands)
            {
                // Operands are coerced by IsTrue, so 0 && true is false and 2 || false is true. A
                // string or null operand throws.
                bool a = IsTrue(operands[0]);
                bool b = IsTrue(operands[1]);
                return this.onCalculate(a, b);
            }
        }

        /// <summary>
        /// Base evaluator for arithmetic operators with two operands.
        /// </summary>
        private abstract class Strategy_AbstractOperatorResolver : IFunction
        {
            public abstract long CalculateInt64(long a, long b);

            public abstract ulong CalculateUInt64(ulong a, ulong b);

            public abstract double CalculateDouble(double a, double b);

            public abstract decimal CalculateDecimal(decimal a, decimal b);

            /// <summary>
            /// Initializes a new instance of the Strategy_AbstractOperatorResolver class.
            /// </summary>
            protected Strategy_AbstractOperatorResolver()
            {
            }

            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, must contain exactly two operands.</param>
            /// <returns>The result of the calculation.</returns>
            /// <exception cref="ArgumentException">The number of unresolved operands is not two or their type is unsupported.</exception>
            public object Evaluate(object[] operands)
            {
                if (operands.Length != 2)
                {
                    throw new ArgumentException(Resources.InvalidNumberOfParameters);
                }

                object a = operands[0];
                object b = operands[1];
                // Two null operands give Int32 0. With one null the type comes from the other
                // operand, and the null then throws during conversion. Results widen to long,
                // ulong, double or decimal, so 2 + 3 returns an Int64 5, and true + true returns a
                // UInt64 2.
                TypeCode code = GetTypeCode(new object[] { a, b });
                if ((a is float || b is float) && code != System.TypeCode.Decimal)
                {
                    code = System.TypeCode.Double;
                }

                switch (code)
                {
                    case System.TypeCode.Empty:
                        return 0;

                    case System.TypeCode.Boolean:
                    case System.TypeCode.Byte:
                    case System.TypeCode.UInt16:
                    case System.TypeCode.UInt32:
                    case System.TypeCode.UInt64:
                        return CalculateUInt64(CalcUInt64(a), CalcUInt64(b));

                    case System.TypeCode.SByte:
                    case System.TypeCode.Int16:
                    case System.TypeCode.Int32:
                    case System.TypeCode.Int64:
                        return CalculateInt64(CalcInt64(a), CalcInt64(b));

                    case System.TypeCode.Single:
                    case System.TypeCode.Double:
                        return CalculateDouble(CalcDouble(a), CalcDouble(b));

                    case System.TypeCode.Decimal:
                        return CalculateDecimal(CalcDecimal(a), CalcDecimal(b));

                    default:
                        throw new ArgumentException($"{Resources.ErrUnsupportedTypeForCalculation}{code}", Resources.ParameterOperands);
                }
            }
        }

        /// <summary>
        /// Operator "+" evaluator.
        /// </summary>
        private sealed class RuleFunction_Add : Strategy_AbstractOperatorResolver
        {
            public override long CalculateInt64(long a, long b)
            {
                return a + b;
            }

            public override ulong CalculateUInt64(ulong a, ulong b)
            {
                return a + b;
            }

            public override double CalculateDouble(double a, double b)
            {
                return a + b;
            }

            public override decimal CalculateDecimal(decimal a, decimal b)
            {
                return a + b;
            }
        }

        /// <summary>
        /// Operator "-" evaluator.
        /// </summary>
        private sealed class RuleFunction_Subtract : Strategy_AbstractOperatorResolver
        {
            public override long CalculateInt64(long a, long b)
            {
                return a - b;
            }

            public override ulong CalculateUInt64(ulong a, ulong b)
            {
                return a - b;
            }

            public override double CalculateDouble(double a, double b)
            {
                return a - b;
            }

            public override decimal CalculateDecimal(decimal a, decimal b)
            {
                return a - b;
            }
        }

        /// <summary>
        /// Operator "*" evaluator.
        /// </summary>
        private sealed class RuleFunction_Multiply : Strategy_AbstractOperatorResolver
        {
            public override long CalculateInt64(long a, long b)
            {
                return a * b;
            }

            public override ulong CalculateUInt64(ulong a, ulong b)
            {
                return a * b;
            }

            public override double CalculateDouble(double a, double b)
            {
                return a * b;
            }

            public override decimal CalculateDecimal(decimal a, decimal b)
            {
                return a * b;
            }
        }

        /// <summary>
        /// Operator "/" evaluator.
        /// </summary>
        private sealed class RuleFunction_Divide : Strategy_AbstractOperatorResolver
        {
            public override long CalculateInt64(long a, long b)
            {
                // Integer division truncates: 7 / 2 gives 3. A zero divisor throws
                // DivideByZeroException for integral and decimal types, while double yields
                // infinity or NaN.
                return a / b;
            }

            public override ulong CalculateUInt64(ulong a, ulong b)
            {
                return a / b;
            }

            public override double CalculateDouble(double a, double b)
            {
                return a / b;
            }

            public override decimal CalculateDecimal(decimal a, decimal b)
            {
                return a / b;
            }
        }

        /// <summary>
        /// Operator "%" evaluator.
        /// </summary>
        private sealed class RuleFunction_Modulo : Strategy_AbstractOperatorResolver
        {
            public override long CalculateInt64(long a, long b)
            {
                // The remainder takes the sign of the dividend: -7 % 3 gives -1.
                return a % b;
            }

            public override ulong CalculateUInt64(ulong a, ulong b)
            {
                return a % b;
            }

            public override double CalculateDouble(double a, double b)
            {
                return a % b;
            }

            public override decimal CalculateDecimal(decimal a, decimal b)
            {
                return a % b;
            }
        }

        /// <summary>
        /// Operator "SUM()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Sum : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            /// <returns>Sum of all operands.</returns>            
            public object Evaluate(object[] operands)
            {
                // With no operands the result is an Int32 0, not an Int64. Null operands do not
                // affect the type, but they throw when converted.
                if (operands.Length == 0)
                {
                    return 0;
                }

                TypeCode code = GetTypeCode(operands);

                switch (code)
                {
                    case System.TypeCode.Empty:
                        return 0;

                    case System.TypeCode.Boolean:
                    case System.TypeCode.Byte:
                    case System.TypeCode.UInt16:
                    case System.TypeCode.UInt32:
                    case System.TypeCode.UInt64:
                        return SumUInt64(operands);

                    case System.TypeCode.SByte:
                    case System.TypeCode.Int16:
                    case System.TypeCode.Int32:
                    case System.TypeCode.Int64:
                        return SumInt64(operands);

                    case System.TypeCode.Single:
                    case System.TypeCode.Double:
                        return SumDouble(operands);

                    case System.TypeCode.Decimal:
                        return SumDecimal(operands);

                    default:
                        throw new ArgumentException($"{Resources.ErrUnsupportedTypeForCalculation}{code}", Resources.ParameterOperands);
                }
            }

            /// <summary>
            /// Sums the items numerically.
            /// </summary>
            /// <param name="items">Items to sum.</param>
            /// <returns>Result of the summation.</returns>
            private static ulong SumUInt64(System.Collections.IEnumerable items)
            {
                UInt64 sum = 0;
                foreach (var i in items)
                {
                    // UInt64 addition is used for booleans, so SUM(true, true) gives 2.
                    sum += CalcUInt64(i);
                }
                return sum;
            }

            /// <summary>
            /// Sums the items numerically.
            /// </summary>
            /// <param name="items">Items to sum.</param>
            /// <returns>Result of the summation.</returns>
            private static long SumInt64(System.Collections.IEnumerable items)
            {
                Int64 sum = 0;
                foreach (var i in items)
                {
                    sum += CalcInt64(i);
                }
                return sum;
            }

            /// <summary>
            /// Sums the items numerically.
            /// </summary>
            /// <param name="items">Items to sum.</param>
            /// <returns>Result of the summation.</returns>
            private static double SumDouble(System.Collections.IEnumerable items)
            {
                double sum = 0;

                foreach (var i in items)
                {
                    sum += (double)CalcDouble(i);
                }

                return sum;
            }

            /// <summary>
            /// Sums the items numerically.
            /// </summary>
            /// <param name="items">Items to sum.</param>
            /// <returns>Result of the summation.</returns>
            private static decimal SumDecimal(System.Collections.IEnumerable items)
            {
                decimal sum = 0.0m;
                foreach (var i in items)
                {
                    sum += CalcDecimal(i);
                }
                return sum;
            }
        }

        /// <summary>
        /// Operator "PRODUCT()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Product : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            /// <returns>Product of all operands.</returns>            
            public object Evaluate(object[] operands)
            {
                // With no operands the result is an Int32 0. Otherwise PRODUCT(2, 3, 4) gives the
                // Int64 24.
                if (operands.Length == 0)
                {
                    return 0;
                }

                TypeCode code = GetTypeCode(operands);

                switch (code)
                {
                    case System.TypeCode.Empty:
                        return 0;

                    case System.TypeCode.Boolean:
                    case System.TypeCode.Byte:
                    case System.TypeCode.UInt16:
                    case System.TypeCode.UInt32:
                    case System.TypeCode.UInt64:
                        return MultiplyUInt64(operands);

                    case System.TypeCode.SByte:
                    case System.TypeCode.Int16:
                    case System.TypeCode.Int32:
                    case System.TypeCode.Int64:
                        return MultiplyInt64(operands);

                    case System.TypeCode.Single:
                    case System.TypeCode.Double:
                        return MultiplyDouble(operands);

                    case System.TypeCode.Decimal:
                        return MultiplyDecimal(operands);

                    default:
                        throw new ArgumentException($"{Resources.ErrUnsupportedTypeForCalculation}{code}", Resources.ParameterOperands);
                }
            }

            /// <summary>
            /// Multiplies the items numerically.
            /// </summary>
            /// <param name="items">Items to multiply.</param>
            /// <returns>Result of the multiplication.</returns>
            private static ulong MultiplyUInt64(System.Collections.IEnumerable items)
            {
                UInt64 sum = 1;

                foreach (var i in items)
                {
                    sum *= CalcUInt64(i);
                }

                return sum;
            }

            /// <summary>
            /// Multiplies the items numerically.
            /// </summary>
            /// <param name="items">Items to multiply.</param>
            /// <returns>Result of the multiplication.</returns>
            private static long MultiplyInt64(System.Collections.IEnumerable items)
            {
                Int64 sum = 1;

                foreach (var i in items)
                {
                    sum *= CalcInt64(i);
                }

                return sum;
            }

            /// <summary>
            /// Multiplies the items numerically.
            /// </summary>
            /// <param name="items">Items to multiply.</param>
            /// <returns>Result of the multiplication.</returns>
            private static double MultiplyDouble(System.Collections.IEnumerable items)
            {
                double sum = 1;

                foreach (var i in items)
                {
                    sum *= (double)CalcDouble(i);
                }

                return sum;
            }

            /// <summary>
            /// Multiplies the items numerically.
            /// </summary>
            /// <param name="items">Items to multiply.</param>
            /// <returns>Result of the multiplication.</returns>
            private static decimal MultiplyDecimal(System.Collections.IEnumerable items)
            {
                decimal sum = 1.0m;

                foreach (var i in items)
                {
                    sum *= CalcDecimal(i);
                }

                return sum;
            }
        }

        /// <summary>
        /// Function "CONCAT()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Concat : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            /// <returns>Concatenation of all operands.</returns>            
            public object Evaluate(object[] operands)
            {
                // Every operand must be non-null, because ToString is called on each one.
                StringBuilder sb = new StringBuilder();

                foreach (object o in operands)
                {
                    sb.Append(o.ToString());
                }

                return sb.ToString();
            }
        }

        /// <summary>
        /// Function "POWER()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Power : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            /// <returns>The first operand raised to the power of the second operand.</returns>            
            public object Evaluate(object[] operands)
            {
                if (operands.Length != 2)
                {
                    throw new ArgumentException(Resources.InvalidNumberOfParameters);
                }

                // Always computed in double, so POWER(2, 10) and 2 ^ 10 both give 1024.0.
                double x = CalcDouble(operands[0]);
                double y = CalcDouble(operands[1]);

                return Math.Pow(x, y);
            }
        }

        /// <summary>
        /// Function "AND()" evaluator.
        /// </summary>
        private sealed class RuleFunction_And : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            /// <returns>True if all operands are boolean values that are true.</returns>
            public object Evaluate(object[] operands)
            {
                foreach (object o in operands)
                {
                    // Only actual booleans count, unlike "&&". AND(1) is false, and AND() with no
                    // operands is true.
                    bool isTrue = o is bool && IsTrue(o);
                    if (!isTrue)
                    {
                        return false;
                    }
                }

                return true;
            }
        }

        /// <summary>
        /// Function "OR()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Or : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate.</param>
            /// <returns>True if at least one operand is a boolean value that is true.</returns>
            public object Evaluate(object[] operands)
            {
                foreach (object o in operands)
                {
                    // Only actual booleans count. OR(1) is false, and OR() with no operands is
                    // false.
                    bool isTrue = o is bool && IsTrue(o);
                    if (isTrue)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Function "NOT()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Not : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first operand is used.</param>
            /// <returns>The negation of the first operand.</returns>
            public object Evaluate(object[] operands)
            {
                // The operand follows IsTrue, so NOT(0) is true. A string operand throws.
                return !IsTrue(operands[0]);
            }
        }

        /// <summary>
        /// Function "CHOOSE()" evaluator.
        /// </summary>
        private sealed class RuleFunction_Choose : IFunction
        {
            /// <summary>
            /// Evaluates the operands.
            /// </summary>
            /// <param name="operands">Operands to evaluate, the first operand is the zero-based index into the subsequent operands.</param>
            /// <returns>The operand at the specified index.</returns>
            public object Evaluate(object[] operands)
            {
                // The index is zero-based over the operands after the first: CHOOSE(1, "a", "b")
                // gives "b". An index past the end throws IndexOutOfRangeException.
                ulong index = CalcUInt64(operands[0]);
                return operands[index + 1];
            }
        }
        #endregion
    }
}
