/*
 * Reports a failed template parse, carrying the offending token, its character range in the parsed
 * text, the parsing moment, an error kind and optional math info, all read-only after
 * construction. IncludeProvider.IncludeFile.parse throws it for unclosed tags and bad logical
 * blocks.
 */
using System;

namespace com.zalrenex.parser
{
    public class ParsingException : Exception
    {


        public enum ParsingErrorType
        {
            /// <summary>
            /// In parse, EndBlock means an unclosed [% %], [&amp; &amp;] or [$ $] tag or an
            /// unterminated if; UnknowOperator means a logical tag other than if, elif or else;
            /// MissingParameters means the enclosing block refused the new one.
            /// </summary>
            BeginBlock,EndBlock,MissingParameters,UnknowOperator,SYNTAX_ERROR

        }


        protected string _token;
        protected int _beginIndex;
        protected int _endIndex;
        protected MathParser.ParsingMoment _moment;
        protected ParsingErrorType _type;
        protected MathInfo _info;

        /// <summary>
        /// The message is built here, e.g. type EndBlock, token VALUE, range 5 to 12 gives "Parsing
        /// error EndBlock : VALUE at 5 to 12".
        /// </summary>
        public ParsingException(string token, int beginIndex, int endIndex, MathParser.ParsingMoment moment, ParsingErrorType type,MathInfo info) : base("Parsing error " + type + " : "+token+ " at "+beginIndex+" to "+endIndex)
        {
            _token = token;
            _type = type;
            _beginIndex = beginIndex;
            _endIndex = endIndex;
            _moment = moment;
            _type = type;
            _info = info;
        }

        public string Token
        {
            get { return _token; }
        }
        public int BeginIndex
        {
            get { return _beginIndex; }
        }
        public int EndIndex
        {
            get { return _endIndex; }
        }
        public MathParser.ParsingMoment Moment
        {
            get { return _moment; }
        }

        public ParsingErrorType Type { get => _type; }
        public MathInfo ElementInfo { get => _info; }
    }
}
