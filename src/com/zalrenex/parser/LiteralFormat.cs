/*
 * A fixed piece of template text: when formatting it yields its text unchanged, and when parsing
 * it is located by plain substring search without touching the dictionary.
 */
namespace com.zalrenex.parser
{
    public class LiteralFormat : ITextExpression
    {
        private string _literalText;

        public LiteralFormat(string literalText)
        {
            this.LiteralText = literalText;
        }

        public string LiteralText
        {
            get
            {
                return this._literalText;
            }
            private set
            {
                this._literalText = value;
            }
        }

        public string Eval(ISimpleDic o, System.IFormatProvider formatProvider)
        {
            return this._literalText;
        }

        /// <summary>
        /// Returns the index of the first occurrence at or after begin, or -1 if there is none;
        /// length is ignored, so the search can run past the caller's window.
        /// </summary>
        public int UnEval(ISimpleDic o, System.IFormatProvider formatProvider, string entry, int begin, int length)
        {
            int index = entry.IndexOf(this._literalText, begin);
            if (index >= begin)
            {
                return index;
            }
            return -1;
        }
    }
}
