/*
 * Records one delimited span found while parsing a string: its opening and closing characters, its
 * start index, an end index that is -1 until set, and the span that encloses it.
 */
namespace com.zalrenex
{
    public class StringParseResultElement
    {
        public char beginChar;
        public char endChar;
        public int begin;
        public int end;
        public StringParseResultElement inGroup;
        public StringParseResultElement(char beginChar, char endChar, int begin, StringParseResultElement group)
        {
            this.beginChar = beginChar;
            this.endChar = endChar;
            this.begin = begin;
            this.end = -1;
            this.inGroup = group;
        }
    }
}
