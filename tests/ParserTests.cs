using com.zalrenex.parser;
using Xunit;

namespace Avelour.Tests
{
    // The expression parser (MathParser) that templates, formulas and filters rest on.
    public class ParserTests
    {
        [Fact]
        public void InfixExpressionReadsAVariableFromTheContext()
        {
            MathParser parser = MathParser.createDefaultInfixParser();
            DictionaryContext context = new DictionaryContext();
            context.setValue("level", 3.5);

            MathElement e = parser.parseInfix("${level} * 2 + 1", 0);

            Assert.Equal(8.0, e.getDoubleValue(context));
            context.setValue("level", 10.0);
            Assert.Equal(21.0, e.getDoubleValue(context));
        }

        [Fact]
        public void InfixExpressionComparesTextFromTheContext()
        {
            MathParser parser = MathParser.createDefaultInfixParser();
            DictionaryContext context = new DictionaryContext();
            context.setValue("mode", "off");

            MathElement e = parser.parseInfix("if(${mode}==\"off\", 0, 1)", 0);

            Assert.Equal(0.0, e.getDoubleValue(context));
            context.setValue("mode", "on");
            Assert.Equal(1.0, e.getDoubleValue(context));
        }

        [Fact]
        public void FunctionWithoutItsParenthesisIsRejected()
        {
            MathParser parser = MathParser.createDefaultInfixParser();

            Assert.Throws<ParsingException>(() => parser.parseInfix("sqrt 4", 0));
        }
    }
}
