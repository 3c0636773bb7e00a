using System;

namespace com.zalrenex.parser
{
    /// <summary>
    /// A placeholder of a template, e.g. "{name}" or "{name:format}": Expression is the name read
    /// from the dictionary, Format the optional format given to the format provider.
    /// </summary>
    public class FormatExpression : ITextExpression
    {
        public FormatExpression(string expression, char startMarker, char endMarker)
        {
            if (expression.Length < 2 || expression[0] != startMarker || expression[expression.Length - 1] != endMarker)
            {
                Expression = expression;
                return;
            }
            string inner = expression.Substring(1, expression.Length - 2);
            int colon = inner.IndexOf(':');
            if (colon < 0)
            {
                Expression = inner;
            }
            else
            {
                Expression = inner.Substring(0, colon);
                Format = inner.Substring(colon + 1);
            }
        }

        public string Expression { get; set; }

        public string Format { get; set; }

        /// <summary>
        /// The value of Expression in o, written through the provider's custom formatter when it has
        /// one. A missing value gives an empty string.
        /// </summary>
        public string Eval(ISimpleDic o, IFormatProvider formatProvider)
        {
            object value = o == null ? null : o.get(Expression);
            ICustomFormatter cf = formatProvider == null ? null : formatProvider.GetFormat(typeof(ICustomFormatter)) as ICustomFormatter;
            if (cf != null)
            {
                return cf.Format(Format, value, formatProvider) ?? string.Empty;
            }
            if (value is IFormattable)
            {
                return ((IFormattable)value).ToString(Format, formatProvider);
            }
            return value == null ? string.Empty : value.ToString();
        }

        /// <summary>
        /// Takes the length characters from begin as the text of this placeholder and stores its
        /// value in o. With an unformatter in the provider the text is read back through Format;
        /// text it cannot read does not match (-1).
        /// </summary>
        public int UnEval(ISimpleDic o, IFormatProvider formatProvider, string entry, int begin, int length)
        {
            if (entry == null || begin < 0 || length < 0 || begin + length > entry.Length)
            {
                return -1;
            }
            string text = entry.Substring(begin, length);
            object value = text;
            ICustomUnformatter uf = formatProvider as ICustomUnformatter;
            if (uf != null)
            {
                value = uf.UnFormat(Format, text);
                if (value == null && text.Length > 0)
                {
                    return -1;
                }
            }
            if (o != null)
            {
                o.set(Expression, value);
            }
            return begin;
        }
    }
}
