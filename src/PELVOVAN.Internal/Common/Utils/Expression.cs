using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using PELVOVAN.Internal.Common.Exceptions;

namespace PELVOVAN.Internal.Common.Utils
{
    partial class Expression
    {
        #region Variables and properties

        /// <summary>
        /// Anchored with \A because Tokenize always matches against the unread rest of the input,
        /// never a later position. Identifiers start with a letter or underscore, so "3abc" reads
        /// as the number 3 followed by the identifier abc.
        /// </summary>
        private static Regex identifierRegex = new Regex(@"\A[a-zA-Z_][a-zA-Z0-9_]*");
        /// <summary>
        /// A double-quoted literal in which a backslash escapes any one character, so "a\"b" is
        /// read as a single token. The quote characters stay in the match and are stripped by
        /// StringLiteral.
        /// </summary>
        private static Regex stringRegex = new Regex("\\A\"[^\"\\\\]*(?:\\\\.[^\"\\\\]*)*\"");
        /// <summary>
        /// Only unsigned runs of digits are read. "-5" becomes the operator "-" followed by 5, and
        /// "2.5" stops at the ".".
        /// </summary>
        private static Regex numericRegex = new Regex("\\A[0-9]{1,}");

        /// <summary>
        /// Tokenize returns the first entry that is a prefix of the input. "&lt;=" and "&gt;=" must
        /// therefore stay ahead of "&lt;" and "&gt;", or "&lt;=" would be read as "&lt;" followed
        /// by "=".
        /// </summary>
        private static string[] reconizedOperators = new string[]{PELVOVAN.Internal.Common.Resources.ListSeparator, "[", "||", "&&", "<=", ">=", ">", "<", "=", "!=", "+", "-", "*", "/", "%", "^"};

        private string expressionString;
        private IDictionary<string, object> variables;

        /// <summary>
        /// The bracket tree produced by Tokenize. Closing brackets are not kept, because each
        /// BracketContent holds its own content.
        /// </summary>
        private LanguageElement[] languageElements;
        /// <summary>
        /// The same tree reordered so that each binary operator sits just before a bracket holding
        /// its two operands.
        /// </summary>
        private LanguageElement[] polishNotation;
        /// <summary>
        /// A flat list in which every operand group is wrapped in synthetic brackets and followed
        /// by its operator or function name. Evaluate walks only this list.
        /// </summary>
        private LanguageElement[] postfixNotation;

        /// <summary>
        /// The variables available when evaluating the expression.
        /// </summary>
        public IDictionary<string, object> Variables
        {
            get
            {
                return variables;
            }
            private set
            {
                variables = value;
            }
        }

        /// <summary>
        /// Includes all language elements what makes up the expression.
        /// </summary>
        public LanguageElement[] LanguageElements
        {
            get
            {
                return this.languageElements;
            }
            private set
            {
                languageElements = value;
            }
        }

        /// <summary>
        /// All language elements in what order they are meant to be evaluated in order to correctly 
        /// evaluate the expression following the Reverse Polish Notation.
        /// </summary>
        public LanguageElement[] PolishNotation
        {
            get
            {
                return polishNotation;
            }
            private set
            {
                polishNotation = value;
            }
        }

        /// <summary>
        /// All language elements in what order they are meant to be evaluated in order to correctly 
        /// evaluate the expression using a stack.
        /// </summary>
        public LanguageElement[] PostfixNotation
        {
            get
            {
                return postfixNotation;
            }
            private set
            {
                postfixNotation = value;
            }
        }

        #endregion


        #region Constructor

        /// <summary>
        /// Initializes a new instance of the Expression class.
        /// </summary>
        /// <param name="expression">The expression to evaluate.</param>
        public Expression(string expression)
        {
            variables = new Dictionary<string, object>();

            SetExpressionString(expression);
        }

        #endregion

        #region Methods Evaluate

        /// <summary>
        /// Evaluate the expression.
        /// </summary>
        /// <param name="context">The "this" context.</param>
        /// <returns>The evaluated expression.</returns>
        public object Evaluate(object context)
        {
            // Variables is cleared and refilled from the context on every call. Concurrent calls
            // on one instance share and overwrite that one dictionary.
            SetVariables(context);

            Stack<LanguageElement> rpnStack = new Stack<LanguageElement>();
            foreach (LanguageElement element in PostfixNotation)
            {
                // An Identifier counts as a function call only when the element just below it on
                // the stack is a ClosingBracket. Otherwise it is looked up as a variable.
                IFunction evaluatableOperator = null;
                if (element is Operator)
                {
                    evaluatableOperator = GetEvaluatableOperator((Operator)element);
                }
                else if (element is Identifier && rpnStack.Count > 0 && rpnStack.Peek() is ClosingBracket)
                {
                    evaluatableOperator = GetEvaluatableFunction((Identifier)element);
                }

                if (evaluatableOperator != null)
                {
                    // Pops back to the matching opening bracket. A ClosingBracket raises the
                    // nesting count and an OpeningBracket lowers it, so the loop stops right after
                    // the matching "(" has been removed. Literals inside nested brackets that no
                    // operator consumed are flattened into this call's parameters.
                    int bracketNesting = 0;
                    List<object> parameter = new List<object>();
                    while (rpnStack.Count > 0)
                    {
                        LanguageElement stackedElement = rpnStack.Pop();
                        if (stackedElement is OpeningBracket) bracketNesting--;
                        if (stackedElement is ClosingBracket) bracketNesting++;
                        if (bracketNesting == 0) break;
                        // Any operator inside the group has already been replaced by its result
                        // Literal, so only Literals carry values here.
                        if (stackedElement is Literal) parameter.Add(((Literal)stackedElement).Value);
                    }
                    // Values were popped last-first; reversing restores source order. For example,
                    // "7 - 2" gives [7, 2] and not [2, 7].
                    parameter.Reverse();

                    object[] input = parameter.ToArray();
                    object result;
                    try
                    {
                        result = evaluatableOperator.Evaluate(input);
                    }
                    catch (Exception e)
                    {
                        // Any failure in an evaluator is wrapped together with the element and the
                        // input values it received.
                        throw new PELVOVANEvaluationException(element, input, e);
                    }
                    // The result keeps the operator's text and position, so an outer failure can
                    // be traced back to this spot in the source.
                    rpnStack.Push(new Literal(element.RecognizedAs, element.Position, result));
                }
                else if (element is Identifier)
                {
                    // The lookup is case-sensitive. "true" and "false" resolve here because
                    // SetVariables seeds them.
                    if (Variables.ContainsKey(element.RecognizedAs))
                    {
                        rpnStack.Push(new Literal(element.RecognizedAs, element.Position, Variables[element.RecognizedAs]));
                    }
                    else
                    {
                        throw new PELVOVANEvaluationException(string.Format(PELVOVAN.Internal.Common.Resources.ExcInvalidVariableIdentifier, element.Position, element.RecognizedAs), element);
                    }
                }
                else
                {
                    rpnStack.Push(element);
                }
            }

            // Only the top of the stack is the result. For the top-level list "1, 2" the postfix
            // is [1, 2], and 2 is returned. With an empty expression the stack is empty and Peek
            // throws InvalidOperationException.
            LanguageElement result2 = rpnStack.Peek();
            if (result2 is Literal)
            {
                return ((Literal)result2).Value;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fetches all variables from the context and stores them in the list the variables.
        /// </summary>
        /// <param name="context"></param>
        protected void SetVariables(object context)
        {
            // "true" and "false" are added before any context property. A property whose attribute
            // is named "true" or "false" therefore collides and throws.
            Variables.Clear();
            Variables.Add("true", true);
            Variables.Add("false", false);
            // With no context, only the two boolean constants are available.
            if (context == null)
            {
                return;
            }

            // for all public properties of the context, look for the attributes
            foreach (PropertyInfo info in context.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetProperty))
            {
                bool contextObtained = false;
                object contextValue = null;

                // A property without a VariableAttribute is never read.
                foreach (object attribute in info.GetCustomAttributes(typeof(VariableAttribute), true))
                {
                    VariableAttribute attr = attribute as VariableAttribute;

                    // Attributes with blank names are skipped. Names are trimmed, so " x " and "x"
                    // are the same variable.
                    if (!string.IsNullOrWhiteSpace(attr.Name))
                    {
                        // The getter runs at most once per property, and only if at least one
                        // attribute on it has a usable name.
                        if (!contextObtained)
                        {
                            contextValue = info.GetValue(context, null);
                            contextObtained = true;
                        }

                        try
                        {
                            Variables.Add(attr.Name.Trim(), contextValue);
                        }
                        catch (ArgumentException e)
                        {
                            string s = string.Format(PELVOVAN.Internal.Common.Resources.ErrDuplicateVariableName, attr.Name.Trim());
                            PELVOVANContainer.CurrentLog.Error(s);
                            throw new ArgumentException(Resources.ExcVariableAttributeConflict, s);
                        }
                    }
                }
            }
        }

        #endregion

        #region Methods Parse

        /// <summary>
        /// Initializes the expression.
        /// </summary>
        /// <param name="expression">The string representing the expression to be evaluated.</param>
        protected void SetExpressionString(string expression)
        {
            // All parsing happens here, so syntax errors surface from the constructor. Each stage
            // consumes the output of the previous one, which fixes the order.
            expressionString = expression;
            LanguageElements = Tokenize(expressionString);
            PolishNotation = MakePolish(LanguageElements);
            PostfixNotation = MakePostfix(PolishNotation);
        }

        /// <summary>
        /// Returns the function for the specified language element.
        /// </summary>
        /// <param name="elem">The abstract language element.</param>
        /// <returns>The function to be invoked with the elements parameters.</returns>
        /// <exception cref="Exceptions.PELVOVANParserException">The function is not reconized by the parser.</exception>
        private static IFunction GetEvaluatableFunction(Identifier elem)
        {
            // A fresh evaluator is created for each call. Names are matched case-sensitively in
            // upper case. An unknown name throws only when Evaluate reaches it, not during
            // parsing.
            switch (elem.RecognizedAs)
            {
                case "SUM":
                    return new RuleFunction_Sum();
                case "PRODUCT":
                    return new RuleFunction_Product();
                // DIFFERENCE uses the two-operand subtraction, so it takes exactly two operands.
                case "DIFFERENCE":
                    return new RuleFunction_Subtract();
                case "EQUAL":
                    return new ChainedComparison((int comparisonResult) => { return comparisonResult == 0; });
                case "NOTEQUAL":
                    return new ChainedComparison((int comparisonResult) => { return comparisonResult != 0; });
                case "LESSTHAN":
                    return new ChainedComparison((int comparisonResult) => { return comparisonResult < 0; });
                case "GREATERTHAN":
                    return new ChainedComparison((int comparisonResult) => { return comparisonResult > 0; });
                case "LESSOREQUAL":
                    return new ChainedComparison((int comparisonResult) => { return comparisonResult <= 0; });
                case "GREATEROREQUAL":
                    return new ChainedComparison((int comparisonResult) => { return comparisonResult >= 0; });
                case "BETWEENINCLUSIVE":
                    return new RuleFunction_BetweenInclusive();
                case "MIN":
                    return new RuleFunction_Min();
                case "MAX":
                    return new RuleFunction_Max();
                case "INDEXOF":
                    return new RuleFunction_IndexOf();
                case "IF":
                    return new RuleFunction_IfThen();
                case "UPPERCASE":
                    return new RuleFunction_StringManipulation(s => s.ToUpper());
                case "LOWERCASE":
                    return new RuleFunction_StringManipulation(s => s.ToLower());
                case "TRIM":
                    return new RuleFunction_StringManipulation(s => s.Trim());
                case "LENGTH":
                    return new RuleFunction_StringManipulation(s => s.Length);
                case "ISNULLOREMPTY":
                    // IsNullOrWhiteSpace is applied to the operand's text, so a whitespace-only
                    // string also counts as empty.
                    return new RuleFunction_StringManipulation(s => string.IsNullOrWhiteSpace(s));
                case "STARTSWITH":
                    // The string overloads of StartsWith and EndsWith compare using the current
                    // culture, while Contains compares ordinally.
                    return new RuleFunction_StringCompare((x, y) => x.StartsWith(y));
                case "ENDSWITH":
                    return new RuleFunction_StringCompare((x, y) => x.EndsWith(y));
                case "CONTAINS":
                    return new RuleFunction_StringCompare((x, y) => x.Contains(y));
                case "MATCHES":
                    // The second operand is the pattern and the first is the input. The Regex is
                    // built anew on every evaluation.
                    return new RuleFunction_StringCompare((x, y) => new Regex(y).IsMatch(x));
                case "CONCAT":
                    return new RuleFunction_Concat();
                case "POWER":
                    return new RuleFunction_Power();
                case "AND":
                    return new RuleFunction_And();
                case "OR":
                    return new RuleFunction_Or();
                case "NOT":
                    return new RuleFunction_Not();
                case "ADD":
                    return new RuleFunction_Add();
                case "MULTIPLY":
                    return new RuleFunction_Multiply();
                case "DIVIDE":
                    return new RuleFunction_Divide();
                case "MODULO":
                    return new RuleFunction_Modulo();
                case "CHOOSE":
                    return new RuleFunction_Choose();
            }

            throw new PELVOVAN.Internal.Common.Exceptions.PELVOVANParserException(string.Format(PELVOVAN.Internal.Common.Resources.ExcInvalidRuleIdentifier, elem.Position, elem.RecognizedAs), elem);
        }

        /// <summary>
        /// Returns the function for an operator.
        /// </summary>
        /// <param name="elem">The abstract language element.</param>
        /// <returns>The operation resulting from an operator and it's operands.</returns>
        /// <exception cref="PELVOVANParserException">The operator is not reconized by the parser.</exception>
        private static IFunction GetEvaluatableOperator(Operator elem)
        {
            // Both operands of "&&" and "||" are already evaluated before these run, so the right
            // side is always computed, including its side effects and exceptions.
            switch (elem.RecognizedAs)
            {
                case "&&":
                    return new LogicalExpression(
                        (x, y) => (x ? y : false));
                case "||":
                    return new LogicalExpression((x, y) => (x ? true : y));
                case "=":
                    return new ChainedComparison(y => y == 0);
                case "!=":
                    return new ChainedComparison(y => y != 0);
                case "<":
                    return new ChainedComparison(y => y < 0);
                case ">":
                    return new ChainedComparison(x => x > 0);
                case "<=":
                    return new ChainedComparison(x => x <= 0);
                case ">=":
                    return new ChainedComparison(x => x >= 0);
                case "+":
                    return new RuleFunction_Add();
                case "-":
                    return new RuleFunction_Subtract();
                case "*":
                    return new RuleFunction_Multiply();
                case "/":
                    return new RuleFunction_Divide();
                case "%":
                    return new RuleFunction_Modulo();
                case "^":
                    return new RuleFunction_Power();
            }

            throw new PELVOVAN.Internal.Common.Exceptions.PELVOVANParserException(string.Format(PELVOVAN.Internal.Common.Resources.ExcInvalidOperatorIdentifier, elem.Position, elem.RecognizedAs), elem);
        }

        /// <summary>
        /// Returns an array of abstract language elements representing what the string arrgument is meant to express.
        /// </summary>
        /// <param name="input">String containing the code to be interpreted.</param>
        /// <returns>The abstract language elements that the input represents.</returns>
        private LanguageElement[] Tokenize(string input)
        {
            // The text is read one token at a time. tokenizerPosition is the absolute offset of
            // the unread rest. The loop ends at the end of the input. A character no rule
            // recognizes throws a PELVOVANParserException.
            List<LanguageElement> elementList = new List<LanguageElement>();
            LanguageElement next = null;
            int tokenizerPosition = 0;

            do
            {
                int bytes;
                next = Tokenize(input, tokenizerPosition, out bytes);
                tokenizerPosition += bytes;
                // Dropping the consumed characters keeps the next token at index 0, which the
                // \A-anchored regexes rely on.
                input = input.Substring(bytes);

                if (next != null)
                {
                    elementList.Add(next);
                }
            }
            while (next != null);

            // The flat token list becomes a bracket tree. An unbalanced "(" or ")" throws a
            // PELVOVANParserException here.
            return MakeMap(elementList).Elements;
        }

        /// <summary>
        /// Builds a logical map of syntax elements without bracket map.
        /// </summary>
        /// <param name="elements">An array of syntax elements.</param>
        /// <returns>A root bracket map containing all syntax elements as logical map.</returns>
        private BracketContent MakeMap(IEnumerable<LanguageElement> elements)
        {
            Stack<BracketContent> bracketMapStack = new Stack<BracketContent>();
            // The root is a synthetic bracket at position -1 and has no source text.
            BracketContent root = new BracketContent(new OpeningBracket(string.Empty, -1));
            BracketContent active = root;
            foreach (LanguageElement element in elements)
            {
                LanguageElement e;

                if (element is OpeningBracket)
                {
                    // Each "(" becomes a container that receives the following elements until its
                    // ")".
                    e = new BracketContent((OpeningBracket)element);
                }
                else
                {
                    e = element;
                }

                // PushElement returns false only for a ClosingBracket, which closes the active
                // container and returns to its parent. An extra ")" at root level finds the stack
                // empty.
                if (!active.PushElement(e))
                {
                    try
                    {
                        active = bracketMapStack.Pop();
                    }
                    catch
                    {
                        throw new PELVOVAN.Internal.Common.Exceptions.PELVOVANParserException(string.Format(PELVOVAN.Internal.Common.Resources.ExcParenthesesNestingError, element.Position), element);
                    }
                }

                if (e is BracketContent)
                {
                    BracketContent child = (BracketContent)e;
                    bracketMapStack.Push(active);
                    active = child;
                }
            }

            // Ending anywhere other than the root means some "(" was never closed. The error
            // reports that bracket's position.
            if (root != active)
            {
                throw new PELVOVAN.Internal.Common.Exceptions.PELVOVANParserException(string.Format(PELVOVAN.Internal.Common.Resources.ExcParenthesesNestingError, active.Position), active);
            }
            return root;
        }

        /// <summary>
        /// Converts an array of syntax elements into Polish notation.
        /// </summary>
        /// <param name="elements">Array of syntax elements to convert into Polish notation.</param>
        /// <returns>Polish notation of syntax elements.</returns>
        private LanguageElement[] MakePolish(LanguageElement[] elements)
        {
            // If this level has an operator to split on, MakeBackPolish builds the result.
            // Otherwise the elements are copied as they are, recursing into bracket contents. For
            // example, "1 + 2 * 3" becomes [+, (1, sep, *, (2, sep, 3))].
            List<LanguageElement> polishNotationList = new List<LanguageElement>();

            // backfill priority brackets and operator list elements
            if (!MakeBackPolish(elements, polishNotationList))
            {
                foreach (LanguageElement e in elements)
                {
                    BracketContent content = e as BracketContent;
                    if (content != null)
                    {
                        BracketContent polishedBracket = new BracketContent(content.OpeningBracket);
                        polishedBracket.PushElements(MakePolish(content.Elements));
                        polishNotationList.Add(polishedBracket);
                    }
                    else
                    {
                        polishNotationList.Add(e);
                    }
                }
            }

            return polishNotationList.ToArray();
        }

        /// <summary>
        /// Converts an array of syntax elements into postfix notation.
        /// </summary>
        /// <param name="elements">Array of syntax elements to convert into postfix notation.</param>
        /// <returns>Postfix notation of syntax elements.</returns>
        private LanguageElement[] MakePostfix(LanguageElement[] elements)
        {
            List<LanguageElement> postfix = new List<LanguageElement>();
            // For example, the polish form of "1 + 2 * 3" becomes ( 1 ( 2 3 ) * ) +, which
            // Evaluate reduces to 6 and then to 7.
            RecursiveBackfill(elements, postfix);
            return postfix.ToArray();
        }

        /// <summary>
        /// Reads a syntax element from the beginning of the input string.
        /// </summary>
        /// <param name="input">The string to read from.</param>
        /// <param name="position">The absolute position of the input within the expression.</param>
        /// <param name="readBytes">The number of readed bytes.</param>
        /// <returns>Readed syntax element or null if the whole string was consumed.</returns>
        private LanguageElement Tokenize(string input, int position, out int readBytes)
        {
            // Null or whitespace-only remaining input ends tokenizing, with nothing consumed.
            if (string.IsNullOrWhiteSpace(input))
            {
                readBytes = 0;
                return null;
            }

            // Leading whitespace counts toward readBytes so the caller skips it. The position is
            // moved forward so the token reports where it actually starts.
            readBytes = 0;
            while (readBytes < input.Length && Char.IsWhiteSpace(input[readBytes]))
            {
                readBytes++;
            }
            if (readBytes > 0)
            {
                input = input.Substring(readBytes);
                position += readBytes;
            }

            // brackets
            if (input[0] == '(')
            {
                // Brackets are recognized before anything else. The stored text comes from the
                // resources, not from the input.
                readBytes++;
                return new OpeningBracket(PELVOVAN.Internal.Common.Resources.BracketOpening, position);
            }
            if (input[0] == ')')
            {
                readBytes++;
                return new ClosingBracket(PELVOVAN.Internal.Common.Resources.BracketClosing, position);
            }

            // string values
            Match match = stringRegex.Match(input);
            // Strings are tried before numbers, numbers before identifiers, and operators last.
            if (match.Success)
            {
                readBytes += match.Value.Length;
                return new StringLiteral(match.Value, position);
            }

            // numeric values
            match = numericRegex.Match(input);
            if (match.Success)
            {
                readBytes += match.Value.Length;
                // A run of digits beyond the Int32 range makes int.Parse throw an
                // OverflowException while the expression is being constructed.
                return new Literal<int>(match.Value, position, int.Parse(match.Value));
            }

            // reserved strings
            match = identifierRegex.Match(input);
            if (match.Success)
            {
                readBytes += match.Value.Length;
                return new Identifier(match.Value, position);
            }

            // The first listed operator that prefixes the input wins, so the order of
            // reconizedOperators matters.
            foreach (string reservedOperator in reconizedOperators)
            {
                if (input.StartsWith(reservedOperator))
                {
                    readBytes += reservedOperator.Length;
                    return new Operator(reservedOperator, position);
                }
            }

            // nothing found
            throw new PELVOVAN.Internal.Common.Exceptions.PELVOVANParserException(string.Format(PELVOVAN.Internal.Common.Resources.ExcInvalidOperatorIdentifier, position, input[0]), expressionString, position);
        }

        /// <summary>
        /// Constructs polish notation from an array of syntax elements.
        /// </summary>
        /// <param name="elements">An array of syntax elements.</param>
        /// <param name="polish">The polish notation this method builds.</param>
        private void RecursiveBackfill(LanguageElement[] elements, List<LanguageElement> polish)
        {
            for (int i = 0; i < elements.Length; i++)
            {
                LanguageElement element = elements[i];

                // Separators do no work in postfix form. List items simply lie side by side
                // between the brackets.
                if (element is Operator && ((Operator)element).IsListSeparator) continue;

                // An operator followed by a plain element gets that single element as its
                // bracketed operand. The polish step leaves this shape only where it made no
                // split.
                bool hasSimpleTrailingOperator = i < elements.Length - 1 && element is Operator && !(elements[i + 1] is BracketContent);
                if (hasSimpleTrailingOperator)
                {
                    polish.Add(new OpeningBracket(PELVOVAN.Internal.Common.Resources.BracketOpening, element.Position));
                    polish.Add(elements[i + 1]);
                    polish.Add(new ClosingBracket(PELVOVAN.Internal.Common.Resources.BracketClosing, element.Position));
                    polish.Add(element);
                    i++;
                    continue;
                }

                // An operator or function name followed by a bracket gets that bracket's flattened
                // content as its operands. For example, MAX(1, 2) becomes ( 1 2 ) MAX.
                bool hasSimpleLeadingOperator = i < elements.Length - 1 && elements[i + 1] is BracketContent && (element is Operator || element is Identifier);
                if (hasSimpleLeadingOperator)
                {
                    BracketContent right = elements[i + 1] as BracketContent;
                    polish.Add(new OpeningBracket(PELVOVAN.Internal.Common.Resources.BracketOpening, right.Position));
                    RecursiveBackfill(right.Elements, polish);
                    polish.Add(new ClosingBracket(PELVOVAN.Internal.Common.Resources.BracketClosing, right.Position));
                    polish.Add(element);
                    i++;
                    continue;
                }

                // A bracket with nothing applied to it only groups, and its content is inlined
                // without brackets. For example, "(1+2)*3" becomes ( ( 1 2 ) + 3 ) *.
                if (element is BracketContent)
                {
                    BracketContent bracket = element as BracketContent;
                    RecursiveBackfill(bracket.Elements, polish);
                    continue;
                }

                polish.Add(element);
                continue;
            }
        }

        /// <summary>
        /// Builds polish notation from an array of syntax elements.
        /// </summary>
        /// <param name="elements">An array of syntax elements.</param>
        /// <param name="polish">The polish notation this method builds.</param>
        /// <returns>True if a priority operator was found.</returns>
        private bool MakeBackPolish(LanguageElement[] elements, List<LanguageElement> polish)
        {
            const string s = PELVOVAN.Internal.Common.Resources.BracketOpening;
            Operator priorityOp = null;
            int priorityIndex = -1;

            // scan priority operator
            for (int i = 1; i < elements.Length - 1; i++)
            {
                if (elements[i - 1] is Operator) continue;
                Operator o = elements[i] as Operator;
                // Using "<=" makes the rightmost of equal-priority operators win. So "8 - 4 - 2"
                // splits at the second "-" and groups as (8 - 4) - 2 = 2, and "2 ^ 3 ^ 2" gives
                // (2^3)^2 = 64.
                if (o != null && (priorityOp == null || o.Priority <= priorityOp.Priority))
                {
                    priorityOp = o;
                    priorityIndex = i;
                }
            }
            // The scan starts at 1, so -1 is the only value meaning no operator was found.
            if (priorityIndex <= 0) return false; // no priority operator found

            // build new operands array
            LanguageElement[] left = new LanguageElement[priorityIndex];
            LanguageElement[] right = new LanguageElement[elements.Length - 1 - priorityIndex];
            Array.Copy(elements, 0, left, 0, left.Length);
            Array.Copy(elements, priorityIndex + 1, right, 0, right.Length);

            // enclose operator with it's parameters
            BracketContent operands = new BracketContent(new OpeningBracket(s, priorityOp.Position));
            operands.PushElements(MakePolish(left));
            // A fresh separator keeps the left and right parts as two distinct list items.
            operands.PushElement(new Operator(PELVOVAN.Internal.Common.Resources.ListSeparator, priorityOp.Position));
            operands.PushElements(MakePolish(right));

            // A list separator has no operator of its own. Its operands are spliced inline, so "a,
            // b, c" stays a flat [a, sep, b, sep, c].
            if (priorityOp.IsListSeparator)
            {
                foreach (LanguageElement element in operands.Elements) polish.Add(element);
            }
            else
            {
                polish.Add(priorityOp);
                polish.Add(operands);
            }

            return true;
        }

        private static bool IsEqual(object value1, object value2)
        {
            return CompareObjects(value1, value2) == 0;
        }

        private static bool IsLess(object value1, object value2)
        {
            return CompareObjects(value1, value2) < 0;
        }

        private static bool IsLessOrEqual(object value1, object value2)
        {
            return CompareObjects(value1, value2) <= 0;
        }

        private static bool IsGreater(object value1, object value2)
        {
            return CompareObjects(value1, value2) > 0;
        }

        private static bool IsGreaterOrEqual(object value1, object value2)
        {
            return CompareObjects(value1, value2) >= 0;
        }

        /// <summary>
        /// Compares two objects and returns a System.Int value indicating their realtionship.  Negative values indicate that 
        /// value1 is less than value2.  A return value of 0 indicates that value1 and value2 are equal.  And a positive value 
        /// indicates that value1 is greater than value2.
        /// </summary>
        /// <param name="value1">The first object to compare.</param>
        /// <param name="value2">The second object to compare.</param>
        /// <returns>A System.Int value indicating the relationship between the two objects. </returns>
        /// <exception cref="ArgumentException">comparable is not a valid argument for the compare.</exception>
        private static int CompareObjects(object value1, object value2)
        {
            #region Null check
            // Both values must be non-null. Callers such as MIN hit this when a null follows a
            // non-null value.
            if (value1 == null)
            {
                throw new ArgumentNullException(Resources.ComparedValue1);
            }

            if (value2 == null)
            {
                throw new ArgumentNullException(Resources.ComparedValue2);
            }
            #endregion

            TypeCode t1 = Type.GetTypeCode(value1.GetType());
            TypeCode t2 = Type.GetTypeCode(value2.GetType());

            // If the first argument is a string then always do a string comparison.
            TypeCode ct = t1 == TypeCode.String ? TypeCode.String : GetTypeCode(new object[] { value1, value2 });
            if ((t1 == TypeCode.Single || t2 == TypeCode.Single) && ct != TypeCode.String && ct != TypeCode.Decimal)
            {
                ct = TypeCode.Double;
            }

            switch (ct)
            {
                // Booleans fall into the unsigned branch and compare as 0 and 1.
                case TypeCode.SByte:
                case TypeCode.Int16:
                case TypeCode.Int32:
                case TypeCode.Int64:
                    {
                        long v1 = CalcInt64(value1, t1);
                        long v2 = CalcInt64(value2, t2);
                        return v1.CompareTo(v2);
                    }

                case TypeCode.Boolean:
                case TypeCode.Byte:
                case TypeCode.UInt16:
                case TypeCode.UInt32:
                case TypeCode.UInt64:
                    {
                        ulong v1 = CalcUInt64(value1, t1);
                        ulong v2 = CalcUInt64(value2, t2);
                        return v1.CompareTo(v2);
                    }

                case TypeCode.Single:
                case TypeCode.Double:
                    {
                        double v1 = CalcDouble(value1, t1);
                        double v2 = CalcDouble(value2, t2);
                        return v1.CompareTo(v2);
                    }

                case TypeCode.Decimal:
                    {
                        decimal v1 = CalcDecimal(value1, t1);
                        decimal v2 = CalcDecimal(value2, t2);
                        return v1.CompareTo(v2);
                    }

                case TypeCode.String:
                    {
                        string v1 = value1.ToString();
                        string v2 = value2.ToString();
                        return v1.CompareTo(v2);
                    }
                default:
                    {
                        // Reached for non-numeric types that unified without error, in practice
                        // two values of the same type. The second value is passed on unconverted.
                        IComparable comparable = value1 as IComparable;
                        if (comparable == null)
                        {
                            throw new ArgumentException(Resources.ErrInvalidComparedValue + value1.GetType(), Resources.ComparedValue1);
                        }

                        return comparable.CompareTo(value2);
                    }
            }
        }

        /// <summary>
        /// Returns the type code by unifying the specified types.
        /// </summary>
        /// <param name="types">The types to parse and unify.</param>
        /// <returns>The unified type code.</returns>
        private static TypeCode GetTypeCode(object[] types)
        {
            return UnifyTypeCodes(types);
        }

        /// <summary>
        /// Returns the type code by unifying the specified types.
        /// </summary>
        /// <param name="types">The types to parse and unify.</param>
        /// <returns>The unified type code.</returns>
        private static TypeCode UnifyTypeCodes(System.Collections.IEnumerable types)
        {
            // Null values give Empty and never change the result. The outcome can depend on
            // operand order: for Single and Int32 neither supersedes the other, so the first
            // operand's code wins.
            TypeCode code = TypeCode.Empty;
            foreach (object obj in types)
            {
                TypeCode currentCode = GetObjectTypeCode(obj);

                if (Supersedes(currentCode, code))
                {
                    code = currentCode;
                }
            }

            return code;
        }

        /// <summary>
        /// Returns the type code of the specified object.
        /// </summary>
        /// <param name="o">The object whose type is to coerse.</param>
        /// <returns>The type code.</returns>
        private static TypeCode GetObjectTypeCode(object o)
        {
            if (o == null)
            {
                return TypeCode.Empty;
            }
            return Type.GetTypeCode(o.GetType());
        }

        /// <summary>
        /// Returns true if type1 supersedes type2.  Supersedes is defined as the ability for
        /// a type to contain all of the values of another type.
        /// </summary>
        /// <param name="type1">Type 1 to compare.</param>
        /// <param name="type2">Type 2 to compare.</param>
        /// <returns>True if type1 supersedes the values of type2.</returns>
        private static bool Supersedes(TypeCode type1, TypeCode type2)
        {
            // Anything supersedes Empty, and every type supersedes itself.
            if (type2 == TypeCode.Empty || type1 == type2)
            {
                return true;
            }

            switch (type1)
            {
                case TypeCode.Empty:
                case TypeCode.Boolean:
                    return type2 == TypeCode.Empty;
                case TypeCode.SByte:
                case TypeCode.Byte:
                    return type2 == TypeCode.Boolean;
                case TypeCode.Int16:
                case TypeCode.UInt16:
                    switch (type2)
                    {
                        case TypeCode.Boolean:
                        case TypeCode.SByte:
                        case TypeCode.Byte:
                            return true;

                        default:
                            return false;
                    }
                case TypeCode.Int32:
                case TypeCode.UInt32:
                    switch (type2)
                    {
                        case TypeCode.Boolean:
                        case TypeCode.SByte:
                        case TypeCode.Byte:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                            return true;

                        default:
                            return false;
                    }
                // The 64-bit integer types absorb booleans and every integral type of either sign,
                // but no floating or decimal type.
                case TypeCode.Int64:
                case TypeCode.UInt64:
                    switch (type2)
                    {
                        case TypeCode.Single:
                        case TypeCode.Double:
                        case TypeCode.Decimal:
                            return false;

                        default:
                            return true;
                    }
                case TypeCode.Single:
                    switch (type2)
                    {
                        case TypeCode.Boolean:
                        case TypeCode.SByte:
                        case TypeCode.Byte:
                        case TypeCode.Int16:
                        case TypeCode.UInt16:
                            return true;

                        default:
                            return false;
                    }
                // Double absorbs everything except the 64-bit integers and Decimal.
                case TypeCode.Double:
                    switch (type2)
                    {
                        case TypeCode.Int64:
                        case TypeCode.UInt64:
                        case TypeCode.Decimal:
                            return false;

                        default:
                            return true;
                    }
                case TypeCode.Decimal:
                    switch (type2)
                    {
                        case TypeCode.Single:
                        case TypeCode.Double:
                            return false;

                        default:
                            return true;
                    }
                // Any other type, such as String or DateTime, throws when it meets a different
                // type code.
                default:
                    throw new ArgumentException(Resources.ErrInvalidTypesForComparison + type1);
            }
        }

        /// <summary>
        /// Returns true if the specified object represents a type that is coerced to true.
        /// </summary>
        /// <param name="o">The object to evaluate.</param>
        /// <returns>True if the object evaluates to true.</returns>
        private static bool IsTrue(object o)
        {
            return IsTrue(o, GetObjectTypeCode(o));
        }

        /// <summary>
        /// Returns true if the specified object represents a type that is coerced to true.
        /// </summary>
        /// <param name="o">The object to evaluate.</param>
        /// <param name="co">The coersed type code of the object.</param>
        /// <returns>True if the object evaluates to true.</returns>
        private static bool IsTrue(object o, TypeCode co)
        {
            // Numbers count as true when non-zero and booleans as themselves. Null, strings and
            // every other type throw.
            switch (co)
            {
                case TypeCode.SByte:
                    return (((SByte)o) != 0);

                case TypeCode.Int16:
                    return (((Int16)o) != 0);

                case TypeCode.Int32:
                    return (((Int32)o) != 0);

                case TypeCode.Int64:
                    return (((Int64)o) != 0);

                case TypeCode.Boolean:
                    return ((Boolean)o);

                case TypeCode.Byte:
                    return (((Byte)o) != 0);

                case TypeCode.UInt16:
                    return (((UInt16)o) != 0);

                case TypeCode.UInt32:
                    return (((UInt32)o) != 0);

                case TypeCode.UInt64:
                    return (((UInt64)o) != 0);

                case TypeCode.Single:
                    return (((Single)o) != 0);

                case TypeCode.Double:
                    return (((Double)o) != 0);

                case TypeCode.Decimal:
                    return (((Decimal)o) != 0);

                default:
                    throw new ArgumentException(String.Format(PELVOVAN.Internal.Common.Resources.ErrUnsupportedTypeForCoersion, co));
            }
        }

        /// <summary>
        /// Calculates a new Int64 object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <returns>An Int64 representation of the value.</returns>
        private static long CalcInt64(object value)
        {
            return CalcInt64(value, GetObjectTypeCode(value));
        }

        /// <summary>
        /// Calculates a new Int64 object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <param name="typeCode">The type code to use when calculating.</param>
        /// <returns>An Int64 representation of the value.</returns>
        private static long CalcInt64(object value, TypeCode typeCode)
        {
            // Boolean maps to 1 or 0. Single, Double and Decimal are truncated toward zero, so 2.9
            // gives 2 and -2.9 gives -2.
            switch (typeCode)
            {
                case TypeCode.SByte:
                    return ((SByte)value);

                case TypeCode.Int16:
                    return ((Int16)value);

                case TypeCode.Int32:
                    return ((Int32)value);

                case TypeCode.Int64:
                    return ((Int64)value);

                case TypeCode.Boolean:
                    return ((bool)value) ? 1 : 0;

                case TypeCode.Byte:
                    return ((Byte)value);

                case TypeCode.UInt16:
                    return ((UInt16)value);

                case TypeCode.UInt32:
                    return ((UInt32)value);

                case TypeCode.UInt64:
                    return ((Int64)(UInt64)value);

                case TypeCode.Single:
                    return ((Int64)(Single)value);

                case TypeCode.Double:
                    return ((Int64)(Double)value);

                case TypeCode.Decimal:
                    return ((Int64)(Decimal)value);

                default:
                    throw new ArgumentException(string.Format(PELVOVAN.Internal.Common.Resources.ErrUnsupportedTypeForCoersion, typeCode));
            }
        }

        /// <summary>
        /// Calculates a new UInt64 object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <returns>A UInt64 representation of the value.</returns>
        private static ulong CalcUInt64(object value)
        {
            return CalcUInt64(value, GetObjectTypeCode(value));
        }

        /// <summary>
        /// Calculates a new UInt64 object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <param name="typeCode">The type code to use when calculating.</param>
        /// <returns>A UInt64 representation of the value.</returns>
        private static ulong CalcUInt64(object value, TypeCode typeCode)
        {
            // Boolean maps to 1 or 0.
            switch (typeCode)
            {
                case TypeCode.SByte:
                    return (UInt64)((SByte)value);

                case TypeCode.Int16:
                    return (UInt64)((Int16)value);

                case TypeCode.Int32:
                    return (UInt64)((Int32)value);

                case TypeCode.Int64:
                    return (UInt64)((Int64)value);

                case TypeCode.Boolean:
                    return (ulong)(((bool)value) ? 1 : 0);

                case TypeCode.Byte:
                    return (UInt64)((Byte)value);

                case TypeCode.UInt16:
                    return (UInt64)((UInt16)value);

                case TypeCode.UInt32:
                    return (UInt64)((UInt32)value);

                case TypeCode.UInt64:
                    return (UInt64)value;

                case TypeCode.Single:
                    return (UInt64)((Single)value);

                case TypeCode.Double:
                    return (UInt64)((Double)value);

                case TypeCode.Decimal:
                    return (UInt64)((Decimal)value);

                default:
                    throw new ArgumentException(string.Format(PELVOVAN.Internal.Common.Resources.ErrUnsupportedTypeForCalculation, typeCode));
            }
        }
        /// <summary>
        /// Calculates a new Decimal object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <returns>A Decimal representation of the value.</returns>
        private static decimal CalcDecimal(object value)
        {
            return CalcDecimal(value, GetObjectTypeCode(value));
        }

        /// <summary>
        /// Calculates a new Decimal object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <param name="typeCode">The type code to use when calculating.</param>
        /// <returns>A Decimal representation of the value.</returns>
        private static decimal CalcDecimal(object value, TypeCode typeCode)
        {
            // Converting a Single or Double to decimal throws an OverflowException for NaN,
            // infinity or values outside the decimal range.
            switch (typeCode)
            {
                case TypeCode.SByte:
                    return (decimal)(SByte)value;

                case TypeCode.Int16:
                    return (decimal)(Int16)value;

                case TypeCode.Int32:
                    return (decimal)(Int32)value;

                case TypeCode.Int64:
                    return (decimal)(Int64)value;

                case TypeCode.Boolean:
                    return ((bool)value) ? 1.0m : 0.0m;

                case TypeCode.Byte:
                    return (decimal)(Byte)value;

                case TypeCode.UInt16:
                    return (decimal)(UInt16)value;

                case TypeCode.UInt32:
                    return (decimal)(UInt32)value;

                case TypeCode.UInt64:
                    return (decimal)(UInt64)value;

                case TypeCode.Single:
                    return (decimal)(Single)value;

                case TypeCode.Double:
                    return (decimal)(Double)value;

                case TypeCode.Decimal:
                    return (decimal)value;

                default:
                    throw new ArgumentException(string.Format(PELVOVAN.Internal.Common.Resources.ErrUnsupportedTypeForCalculation, typeCode));
            }
        }

        /// <summary>
        /// Calculates a new Double object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <returns>A Double representation of the value.</returns>
        private static double CalcDouble(object value)
        {
            return CalcDouble(value, GetObjectTypeCode(value));
        }

        /// <summary>
        /// Calculates a new Double object based on the specified value and related type code.
        /// </summary>
        /// <param name="value">The value to calculate.</param>
        /// <param name="typeCode">The type code to use when calculating.</param>
        /// <returns>A Double representation of the value.</returns>
        private static double CalcDouble(object value, TypeCode typeCode)
        {
            // Int64, UInt64 and Decimal values above 2^53 may lose precision as a double.
            switch (typeCode)
            {
                case TypeCode.SByte:
                    return ((SByte)value);

                case TypeCode.Int16:
                    return ((Int16)value);

                case TypeCode.Int32:
                    return ((Int32)value);

                case TypeCode.Int64:
                    return ((Int64)value);

                case TypeCode.Boolean:
                    return ((bool)value) ? 1 : 0;

                case TypeCode.Byte:
                    return ((Byte)value);

                case TypeCode.UInt16:
                    return ((UInt16)value);

                case TypeCode.UInt32:
                    return ((UInt32)value);

                case TypeCode.UInt64:
                    return ((UInt64)value);

                case TypeCode.Single:
                    return ((Single)value);

                case TypeCode.Double:
                    return ((Double)value);

                case TypeCode.Decimal:
                    return (double)((Decimal)value);

                default:
                    throw new ArgumentException(string.Format(PELVOVAN.Internal.Common.Resources.ErrUnsupportedTypeForCalculation, typeCode));
            }
        }
        #endregion
    }
}
