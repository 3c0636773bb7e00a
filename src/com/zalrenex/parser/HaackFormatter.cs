/*
 * Converts between template strings and values in both directions. SplitFormat breaks a template
 * into an ordered list of LiteralFormat and FormatExpression pieces, using one of three marker
 * pairs, where a doubled marker stands for the marker itself. HaackFormat then joins each piece's
 * Eval result against an ISimpleDic. HaackUnFormat goes the other way: it anchors the literal
 * pieces inside an input string and passes the text between them to the neighbouring expressions'
 * UnEval, which receives the destination dictionary. getFormatDictionary and
 * updateFormatDictionary collect the expression keys a template uses.
 */
using System.Collections.Generic;

namespace com.zalrenex.parser
{
    public static class HaackFormatter
    {
        private static char defaultStartMarker = '{';
        private static char defaultEndMarker = '}';
        private static char jsonStartMarker = '<';
        private static char jsonEndMarker = '>';
        /// <summary>
        /// The backtick pair uses one character for both ends, so a doubled backtick is always
        /// taken as an escape by IndexOfExpressionStart before any end is searched for.
        /// </summary>
        private static char specialStartMarker = '`';
        private static char specialEndMarker = '`';

        public static string HaackFormat(string format, ISimpleDic source, System.IFormatProvider formatProvider)
        {
            return HaackFormat(format, source, formatProvider, defaultStartMarker, defaultEndMarker);
        }

        public static string HaackFormatJson(string format, ISimpleDic source, System.IFormatProvider formatProvider)
        {
            return HaackFormat(format, source, formatProvider, jsonStartMarker, jsonEndMarker);
        }

        public static string HaackFormatSpecial(string format, ISimpleDic source, System.IFormatProvider formatProvider)
        {
            return HaackFormat(format, source, formatProvider, specialStartMarker, specialEndMarker);
        }

        public static string HaackFormat(string format, ISimpleDic source, System.IFormatProvider formatProvider,
																			char startMarker, char endMarker)
        {
            // Unlike SplitFormat, which returns null for a null template, this overload throws.
            if (format == null)
            {
                throw new System.ArgumentNullException("format");
            }
            return HaackFormat(SplitFormat(format, startMarker, endMarker), source, formatProvider);
        }

        /// <summary>
        /// Returns null for null input; otherwise returns a new dictionary whose keys are the
        /// Expression of each FormatExpression, each mapped to null.
        /// </summary>
        public static ISimpleDic getFormatDictionary(IEnumerable<ITextExpression> tes)
        {
            if (tes == null)
            {
                return null;
            }
            ISimpleDic retval = new SimpleDicImpl();
            updateFormatDictionary(tes, retval);

            return retval;
        }

        /// <summary>
        /// Sets each FormatExpression's key to null in dic, replacing any value already stored
        /// there. Returns true if at least one expression was seen, and false for a list that is
        /// empty or holds only literals.
        /// </summary>
        public static bool updateFormatDictionary(IEnumerable<ITextExpression> tes, ISimpleDic dic)
        {
            bool retval = false;
            foreach (ITextExpression te in tes)
            {
                FormatExpression fe = te as FormatExpression;
                if (fe != null)
                {
                    dic.set(fe.Expression, null);
                    retval = true;
                }
            }
            return retval;
        }

        /// <summary>
        /// Evaluates the pieces in list order and joins them, so an empty list gives the empty
        /// string.
        /// </summary>
        public static string HaackFormat(List<ITextExpression> tes, ISimpleDic source, System.IFormatProvider formatProvider)
        {
            string[] parts = new string[tes.Count];

            for (int index = 0; index < parts.Length; ++index)
            {
                parts[index] = tes[index].Eval(source, formatProvider);
            }
            return string.Concat(parts);
        }

        /// <summary>
        /// Returns the index where the run of non-literal entries ending just before begin starts,
        /// or -1 if that run is empty. For [L, F, F, L] and begin 3, the walk passes 2 and 1, stops
        /// at literal 0 and returns 1. With begin 1 the literal sits directly before it, so the
        /// result is -1.
        /// </summary>
        private static int findPreviousExpression(List<ITextExpression> tes, int begin)
        {
            if (begin <= 0 || tes.Count <= 0)
            {
                return -1;
            }
            for (int index = begin - 1; index >= 0; --index)
            {
                LiteralFormat lf = tes[index] as LiteralFormat;
                if (lf != null)
                {
                    if (index + 1 == begin)
                    {
                        return -1;
                    }
                    return index + 1;
                }
            }
            // No literal lies before begin, so the run reaches the start of the list; it counts
            // only if entry 0 is a FormatExpression.
            if (tes[0] is FormatExpression)
            {
                return 0;
            }
            return -1;
        }

        /// <summary>
        /// Tries to split source[begin, begin+length) among the expressions from expressionsBegin
        /// up to, but not including, expressionsEnd, each taking one contiguous slice in order. A
        /// -1 index or an empty range needs no text and succeeds.
        /// </summary>
        private static bool HaackUnFormatExpressions(List<ITextExpression> tes,
                                                        int expressionsBegin, int expressionsEnd,
                                                        ISimpleDic dest, System.IFormatProvider formatProvider,
                                                        string source, int begin, int length)
        {
            if (expressionsBegin < 0 || expressionsEnd < 0)
            {
                return true;
            }
            if (expressionsEnd - expressionsBegin == 0)
            {
                return true;
            }
            // Slice lengths are tried from longest down to zero, so earlier expressions take as
            // much as they can and shorter slices are tried only when the rest cannot be fitted.
            for (int i = length; i >= 0; --i)
            {
                int matchBegin = tes[expressionsBegin].UnEval(dest, formatProvider, source, begin, i);
                // The last expression in the range must take all the remaining text: the loop
                // returns during its first pass, with i equal to length.
                if (expressionsEnd - expressionsBegin <= 1)
                {
                    return matchBegin >= 0;
                }
                else
                {
                    if (matchBegin >= 0) //Match, recurse
                    {
                        if (HaackUnFormatExpressions(tes, expressionsBegin + 1, expressionsEnd,
                                                        dest, formatProvider, source,
                                                        begin + i, length - i))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Fills dest by matching source against the pieces, returning true when the literals can
        /// be placed so that every expression run fits its gap. For "{a}-{b}" and "x-y-z", "-" is
        /// first found at 1, so a gets "x" and b gets "y-z", provided each expression accepts its
        /// slice.
        /// </summary>
        public static bool HaackUnFormat(List<ITextExpression> tes, ISimpleDic dest, System.IFormatProvider formatProvider, string source)
        {
            // matchChars is passed as the length for the edge literals; LiteralFormat.UnEval
            // ignores the length.
            int matchBegin = 0;
            int matchChars = -1;
            int srcBegin = 0;
            int srcEnd = source.Length;
            int teBegin = 0;
            int teEnd = tes.Count - 1;

            // A leading literal must be found at position 0; any text before it makes the parse
            // fail.
            if (tes[0] is LiteralFormat) //handle first literal
            {
                int matchLength = ((LiteralFormat)tes[0]).LiteralText.Length;
                matchBegin = tes[0].UnEval(dest, formatProvider, source, srcBegin, matchChars);
                if (matchBegin != 0)
                {
                    return false;
                }
                srcBegin = matchLength;
                teBegin = 1;
            }


            // The Count check keeps a lone literal from being anchored as both first and last
            // piece.
            if (tes[tes.Count - 1] is LiteralFormat && tes.Count > 1) //handle last literal
            {
                int matchLength = ((LiteralFormat)tes[tes.Count - 1]).LiteralText.Length;
                // The trailing literal must fit after the text the leading literal already
                // consumed.
                if (source.Length - matchLength - srcBegin < 0) //Not enough room for all the literal fields
                {
                    return false;
                }
                else
                {
                    // Searching from source.Length - matchLength leaves exactly matchLength
                    // characters, so the literal is found only if the source ends with it.
                    matchBegin = tes[tes.Count - 1].UnEval(dest, formatProvider, source, source.Length - matchLength, matchChars);
                    if (matchBegin < 0)
                    {
                        return false;
                    }
                    // Later matching is confined to text before the trailing literal, and teEnd
                    // excludes that literal.
                    srcEnd = source.Length - matchLength;
                    --teEnd;
                }
            }


            // Middle literals are placed from left to right; once one is placed, srcBegin moves
            // past it and that choice is never revisited.
            for (int teIndex = teBegin; teIndex <= teEnd; ++teIndex)
            {
                LiteralFormat lf = tes[teIndex] as LiteralFormat;

                if (lf != null)
                {
                    int matchLength = lf.LiteralText.Length;
                    // The expressions lying between the previous literal and this one must fill
                    // the gap before this literal's match.
                    int searchFromTEIndex = findPreviousExpression(tes, teIndex);
                    int srcBeginSnapshot = srcBegin;

                    matchBegin = tes[teIndex].UnEval(dest, formatProvider, source, srcBeginSnapshot, srcEnd - srcBeginSnapshot);
                    if (matchBegin < 0)
                    {
                        return false;
                    }
                    if (searchFromTEIndex >= 0)
                    {
                        int matchBeginFallback = -1;
                        // A match right at srcBegin leaves a zero-width gap; it is kept as a last
                        // resort for when no later occurrence gives the expressions a non-empty
                        // slice.
                        if (matchBegin - srcBeginSnapshot == 0)
                        {
                            matchBeginFallback = matchBegin;
                        }
                        while (matchBegin >= 0)
                        {
                            // Accepts the first occurrence whose gap is non-empty and can be
                            // divided among the preceding expressions.
                            if (HaackUnFormatExpressions(tes, searchFromTEIndex, teIndex, dest, formatProvider,
                                                            source, srcBeginSnapshot, matchBegin - srcBeginSnapshot) &&
                                    matchBegin - srcBeginSnapshot > 0)
                            {
                                break;
                            }
                            // Looks for the next occurrence, starting one character after the
                            // rejected one.
                            matchBegin = tes[teIndex].UnEval(dest, formatProvider, source, matchBegin + 1, srcEnd - matchBegin - 1);
                            if (matchBegin < 0)
                            {
                                if (matchBeginFallback >= 0)
                                {
                                    matchBegin = matchBeginFallback;
                                    if (HaackUnFormatExpressions(tes, searchFromTEIndex, teIndex, dest, formatProvider,
                                                                    source, srcBeginSnapshot, matchBegin - srcBeginSnapshot))
                                    {
                                        break;
                                    }
                                }
                                // No later occurrence fitted, and the zero-width fallback either
                                // did not exist or failed.
                                return false;
                            }
                        }
                    }
                    srcBegin = matchBegin + matchLength;

                }
            }

            // The expressions after the last middle literal fill [srcBegin, srcEnd). When there
            // are none, findPreviousExpression gives -1 and this check succeeds.
            if (HaackUnFormatExpressions(tes, findPreviousExpression(tes, teEnd + 1), teEnd + 1,
                                            dest, formatProvider, source, srcBegin, srcEnd - srcBegin))
            {
                return true;
            }
            return false;
        }



        public static List<ITextExpression> SplitFormat(string format)
        {
            return SplitFormat(format, defaultStartMarker, defaultEndMarker);
        }

        public static List<ITextExpression> SplitFormatJson(string format)
        {
            return SplitFormat(format, jsonStartMarker, jsonEndMarker);
        }

        public static List<ITextExpression> SplitFormatSpecial(string format)
        {
            return SplitFormat(format, specialStartMarker, specialEndMarker);
        }

        /// <summary>
        /// Example with braces: "a{{b{x}c" gives a literal "a{b", an expression "{x}" and a literal
        /// "c". A start marker with no end turns the rest of the string into a literal.
        /// </summary>
        public static List<ITextExpression> SplitFormat(string format, char startMarker, char endMarker)
        {
            if (format == null)
            {
                return null;
            }
            List<ITextExpression> ret = new List<ITextExpression>();
            // uscore is the index of the last character consumed, meaning the previous
            // expression's end marker; it starts at -1, before the string.
            int uscore = -1;
            int pos;
            do
            {
                pos = IndexOfExpressionStart(format, uscore + 1, startMarker);
                if (pos < 0)
                {
                    if (uscore + 1 < format.Length)
                    {
                        ret.Add(new LiteralFormat(format.Substring(uscore + 1).
                                                        Replace(startMarker.ToString() + startMarker, startMarker.ToString()).
                                                        Replace(endMarker.ToString() + endMarker, endMarker.ToString())));
                    }
                    break;
                }
                // Adds the text between expressions only if it is non-empty, with each doubled
                // marker reduced to one.
                if (pos - uscore - 1 > 0) ret.Add(new LiteralFormat(format.Substring(uscore + 1, pos - uscore - 1).
                                                                        Replace(startMarker.ToString() + startMarker, startMarker.ToString()).
                                                                        Replace(endMarker.ToString() + endMarker, endMarker.ToString())));

                int uscore2 = IndexOfExpressionEnd(format, pos + 1, endMarker);

                if (uscore2 < 0)
                {
                    ret.Add(new LiteralFormat(format.Substring(pos).
                                                Replace(startMarker.ToString() + startMarker, startMarker.ToString()).
                                                Replace(endMarker.ToString() + endMarker, endMarker.ToString())));
                    break;
                }
                uscore = uscore2;
                ret.Add(new FormatExpression(format.Substring(pos, uscore - pos + 1),
                                                startMarker, endMarker));

            } while (pos > -1);

            return ret;
        }
        /// <summary>
        /// Returns the first start marker that is not doubled; a doubled pair is skipped two
        /// characters at a time.
        /// </summary>
        private static int IndexOfExpressionStart(string format, int startIndex, char startMarker)
        {
            int startPos = format.IndexOf(startMarker, startIndex);
            if (startPos == -1)
            {
                return startPos;
            }

            if (startPos + 1 < format.Length && format[startPos + 1] == startMarker) //Doubled marker = escape
            {
                return IndexOfExpressionStart(format, startPos + 2, startMarker);
            }

            return startPos;
        }

        /// <summary>
        /// Measures the run of end markers that begins at the first one found. If the run's length
        /// is even, all of it is escapes and the search goes on after it; if odd, the first marker
        /// closes the expression. So "{a}}}" closes at index 2, while "{a}}b}" closes at 5.
        /// </summary>
        private static int IndexOfExpressionEnd(string format, int startIndex, char endMarker)
        {
            int endPos = format.IndexOf(endMarker, startIndex);
            if (endPos == -1)
            {
                return endPos;
            }
            int extra = 0;
            for (int i = endPos + 1; i < format.Length; ++i)
            {
                if (format[i] != endMarker)
                {
                    break;
                }
                ++extra;
            }
            if (extra % 2 == 1)
            {
                return IndexOfExpressionEnd(format, endPos + extra + 1, endMarker);
            }
            return endPos;
        }

    }
}
