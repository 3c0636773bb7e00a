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
        public void UnsettingAVariableThroughACachedContextRemovesIt()
        {
            MathParser parser = MathParser.createDefaultInfixParser();
            CachedContext context = new CachedContext(new DictionaryContext());
            context.setValue("level", 3.5);

            MathElementVariable e = (MathElementVariable)parser.parseInfix("${level}", 0);
            Assert.True(e.hasValue(context));
            e.unsetValue(context);

            Assert.False(e.hasValue(context));
        }

        [Fact]
        public void FunctionWithoutItsParenthesisIsRejected()
        {
            MathParser parser = MathParser.createDefaultInfixParser();

            Assert.Throws<ParsingException>(() => parser.parseInfix("sqrt 4", 0));
        }

        [Fact]
        public void SubtractionWrittenWithABlankBeforeTheMinusSubtracts()
        {
            MathParser parser = MathParser.createDefaultInfixParser();
            DictionaryContext context = new DictionaryContext();
            context.setValue("level", 3.5);

            Assert.Equal(1.5, parser.parseInfix("${level} -2", 0).getDoubleValue(context));
            Assert.Equal(5.0, parser.parseInfix("10 -3 -2", 0).getDoubleValue(context));
        }

        [Fact]
        public void ModuloBindsTighterThanAdditionAndPowerTighterThanMultiplication()
        {
            MathParser parser = MathParser.createDefaultInfixParser();
            DictionaryContext context = new DictionaryContext();
            context.setValue("level", 2.0);

            Assert.Equal(2.0, parser.parseInfix("7 % 3 + 1", 0).getDoubleValue(context));
            Assert.Equal(18.0, parser.parseInfix("${level} * 3 ^ 2", 0).getDoubleValue(context));
            Assert.Equal(1.0, parser.parseInfix("4 / 2 ^ 2", 0).getDoubleValue(context));
            Assert.Equal(1.0, parser.parseInfix("2 ^ !1", 0).getDoubleValue(context));
        }

        [Fact]
        public void TemplateWithIfElifElsePrintsTheElseBranch()
        {
            string path = System.IO.Path.Combine(TestHost.Folder, "parser-elif-template.txt");
            System.IO.File.WriteAllText(path, "a[&if ${x}==1 &]one[&elif ${x}==2 &]two[&else &]three[&fi &]b");
            DictionaryContext context = new DictionaryContext();
            context.setValue("x", 3.0);

            IncludeProvider.IncludeFile template = new IncludeProvider.IncludeFile(path);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            template.print(sb, context);

            Assert.Equal("athreeb", sb.ToString().Trim());
        }
    }
}
