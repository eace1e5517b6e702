using PELVOVAN.Internal.Common.Exceptions;
using PELVOVAN.Internal.Common.Utils;
using Xunit;

namespace PELVOVAN.Tests.Common
{
    public class ExpressionTests
    {
        private class Block
        {
            [Expression.Variable("name")]
            public string Name { get; set; }

            [Expression.Variable("size")]
            public int Size { get; set; }
        }

        [Fact]
        public void FilterPredicateIsEvaluatedAgainstTheContextVariables()
        {
            var expression = new Expression("STARTSWITH(name, \"Lung\") && size * 2 > 7");

            Assert.Equal(true, expression.Evaluate(new Block { Name = "Lunge", Size = 4 }));
            Assert.Equal(false, expression.Evaluate(new Block { Name = "Lunge", Size = 3 }));
            Assert.Equal(false, expression.Evaluate(new Block { Name = "Herz", Size = 9 }));
        }

        [Fact]
        public void OperatorPrecedenceAndBracketsAreKept()
        {
            Assert.Equal(7, System.Convert.ToInt32(new Expression("1 + 2 * 3").Evaluate(null)));
            Assert.Equal(9, System.Convert.ToInt32(new Expression("(1 + 2) * 3").Evaluate(null)));
        }

        [Fact]
        public void UnknownVariableAndUnbalancedBracketsAreReported()
        {
            Assert.Throws<PELVOVANEvaluationException>(() => new Expression("unknown = 1").Evaluate(new Block()));
            Assert.ThrowsAny<PELVOVANExceptionBase>(() => new Expression("(1 + 2").Evaluate(null));
        }

        [Fact]
        public void AnUnrecognisedCharacterIsReportedNotIgnored()
        {
            Assert.Throws<PELVOVANParserException>(() => new Expression("size > 1.5").Evaluate(new Block { Size = 1 }));
        }
    }
}
