/*
 * Turns formula text into a tree of MathElement nodes and can print a tree back as reverse Polish
 * notation. The parser's _operators list of MathInfo entries (operators, blocks, a separator,
 * variable patterns) drives everything: getNextToken cuts the next token from the text by trying
 * to extend known names, getMathElementFromToken maps that token to a new element, and parseInfix
 * assembles elements with shunting-yard stacks, one pair per open block, while parseRpn uses a
 * single stack. Each entry built by getDefaultInfixOperators or getDefaultRpnOperators carries
 * operand limits, a priority and a delegate that computes the value later, when the tree is
 * evaluated against an IContext. The per-parse fields (_variables, _curIndex, _prevIndex, _moment)
 * are overwritten by every parse call, and cloneForConcurrent gives a separate instance that
 * shares only the operator list and two flags. The remaining public methods walk finished trees to
 * collect variables, operators or elements of a given type.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace com.zalrenex.parser
{
    // MathParser: analyseur de formules
    public class MathParser
    {
        /// <summary>
        /// Creates a parser whose operator list comes from getDefaultInfixOperators; the RPN list
        /// already built by the _operators field initializer is replaced before the object is
        /// returned.
        /// </summary>
        public static MathParser createDefaultInfixParser()
        {
            return new MathParser() { _operators = getDefaultInfixOperators() };
        }
        /// <summary>
        /// Creates a parser with a fresh RPN operator list, the same content the _operators field
        /// initializer gives a plain new MathParser().
        /// </summary>
        public static MathParser createDefaultRpnParser()
        {
            return new MathParser() { _operators = getDefaultRpnOperators() };
        }
        /// <summary>
        /// Lexer states used by getNextToken while it scans one token. The state it ends in is
        /// handed to getMathElementFromToken, where Number and String turn the text straight into a
        /// ValueElement and anything else is looked up as an operator, block, separator or variable
        /// name. Minus marks a '-' not yet known to start a number or an operator, and StringEscape
        /// marks the character right after a backslash inside quotes.
        /// </summary>
        public enum ParsingMoment
        {
            None,
            Minus,
            Number,
            String,
            StringEscape,
            Operator,
            POST_EXECUTION
        };
        /// <summary>
        /// When false, throwParseException returns null instead of throwing, and parseInfix then
        /// returns null for malformed input rather than raising ParsingException.
        /// </summary>
        public bool throwParseErrors = true;
        /// <summary>
        /// Variable elements met during the current parse, keyed by real variable name; parseInfix
        /// and parseRpn replace it with the dictionary the caller passes, so new variables are
        /// added to that caller-owned object.
        /// </summary>
        protected Dictionary<String, MathElement> _variables = new Dictionary<String, MathElement>();
        /// <summary>
        /// End and start positions of the token being handled; parseInfix updates them for each
        /// token and TreatOperator reports them in its ParsingException.
        /// </summary>
        public int _curIndex = 0;
        public int _prevIndex = 0;
        /// <summary>
        /// State reported by getNextToken for the last token handled by parseInfix.
        /// </summary>
        public ParsingMoment _moment = ParsingMoment.None;
        /// <summary>
        /// Lets a token that matches the UnknownOperatorInfo.Default pattern become an operator
        /// when no listed name matches, both while getNextToken scans and in
        /// getMathElementFromToken.
        /// </summary>
        public bool _allowUnknownOperators = false;
        /// <summary>
        /// Makes each created element record its source range through setPosition; it also turns
        /// off variable reuse, so every occurrence of a name gets its own element.
        /// </summary>
        public bool _addPositionToMathInfo = false;

        /// <summary>
        /// Copies the operator list reference and two flags only: the list object itself is shared,
        /// _addPositionToMathInfo stays false, and the variable dictionary and index fields start
        /// fresh, so the copy's parse state is separate from this instance's.
        /// </summary>
        public MathParser cloneForConcurrent()
        {
            MathParser p = new MathParser();
            p._operators = this._operators;
            p._allowUnknownOperators = this._allowUnknownOperators;
            p.throwParseErrors = this.throwParseErrors;
            // pas quelques autres
            return p;
        }

        /// <summary>
        /// An instance built with new MathParser() parses with the RPN table unless a factory or
        /// caller replaces the list.
        /// </summary>
        public List<MathInfo> _operators = getDefaultRpnOperators();

        /// <summary>
        /// Returns the first BlockInfo entry whose isBegin() is true, in list order, or null when
        /// the list is null or has none; for the default infix list that is the parenthesis opener,
        /// placed first.
        /// </summary>
        public BlockInfo getDefaultBlockOperator()
        {
            if (_operators == null)
            {
                return null;
            }
            for(int i=0;i< _operators.Count; i++)
            {
                if(_operators[i] is BlockInfo)
                {
                    if(((BlockInfo)_operators[i]).isBegin())
                    {
                        return (BlockInfo)_operators[i];
                    }
                }
            }
            return null;
        }

        // Bloc de parenthèse pour InFix
        private static BlockInfo _parenthesisBlockInfo = null;
        /// <summary>
        /// Builds a new infix operator list on each call; only the parenthesis BlockInfo is shared,
        /// since it comes from the static getParenthesisBlockInfo. Priority decides binding in
        /// parseInfix: a higher number binds tighter and equal numbers group to the left, from =
        /// (5) through ||, &amp;&amp;, |, &amp;, equality, comparisons, shifts, + and -, * / %, ^
        /// and ! up to functions (20), the $ block (30) and the comma (40). List order also
        /// matters, because getMathElementFromToken takes the first entry whose name matches.
        /// </summary>
        public static List<MathInfo> getDefaultInfixOperators()
        {
            List<MathInfo> formulas = new List<MathInfo>();
            BlockInfo blockInfo = MathParser.getParenthesisBlockInfo();
            // The opener and its matching end entry are added first, so getDefaultBlockOperator
            // finds '(' at the head of the list.
            formulas.Add(blockInfo);
            formulas.Add(blockInfo.getEndBlockInfo());

            // Addition that tolerates a missing side: a null operand value returns the other one,
            // two numbers add, and any other mix concatenates the string values, so 1 + 2 gives 3
            // and "a" + "b" gives "ab".
            formulas.Add(new OperatorInfo("+", 2, 14, delegate (MathElement[] op, IContext context)
            {
                ValueElement v1 = op[0].getValue(context), v2 = op[1].getValue(context);
                if (v1 == null) return v2;
                if (v2 == null) return v1;
                if (v1.hasDoubleValue(context) && v2.hasDoubleValue(context))
                {
                    return new ValueElement(v1.getDoubleValue(context) + v2.getDoubleValue(context));
                }
                return new ValueElement(v1.getStringValue(context) + v2.getStringValue(context));
            }));
            // Always concatenates, reading a null operand value or a null string as empty, so
            // numeric operands are joined as text instead of being added.
            formulas.Add(new OperatorInfo("s+", 2, 14, delegate (MathElement[] op, IContext context)
            {
                ValueElement v1 = op[0].getValue(context), v2 = op[1].getValue(context);
                String s1 = v1 == null ? "" : v1.getStringValue(context), s2 = v2 == null ? "" : v2.getStringValue(context);
                if (s1 == null) s1 = "";
                if (s2 == null) s2 = "";
                return new ValueElement(s1+s2);
            }));
            // Ordering tests read both sides as doubles and yield 1 or 0; at priority 12 they sit
            // between equality (11) and the shifts (13).
            formulas.Add(new OperatorInfo(">", 2, 12, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) > op[1].getDoubleValue(context) ? 1 : 0); }));
            formulas.Add(new OperatorInfo(">=", 2, 12, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) >= op[1].getDoubleValue(context) ? 1 : 0); }));
            formulas.Add(new OperatorInfo("<", 2, 12, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) < op[1].getDoubleValue(context) ? 1 : 0); }));
            formulas.Add(new OperatorInfo("<=", 2, 12, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) <= op[1].getDoubleValue(context) ? 1 : 0); }));
            // %, * and / share priority 15, so 7 % 4 * 2 groups to the left: (7 % 4) * 2 gives 6.
            formulas.Add(new OperatorInfo("%", 2, 15, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) % op[1].getDoubleValue(context)); }));
            // Binary minus is listed before the unary entry; getMathElementFromToken only picks
            // the unary one where an operand is expected. Equal priorities group to the left, so
            // 10 - 3 - 2 gives 5.
            formulas.Add(new OperatorInfo("-", 2, 14, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) - op[1].getDoubleValue(context)); }));
            formulas.Add(new OperatorInfo("*", 2, 15, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) * op[1].getDoubleValue(context)); }));
            formulas.Add(new OperatorInfo("/", 2, 15, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) / op[1].getDoubleValue(context)); }));
            // The power binds tighter than "*", "/" and "%" (2*3^2 is 18); the unary "!" stays above
            // every binary operator, so that "2^!1" still reads its operand.
            formulas.Add(new OperatorInfo("^", 2, 16, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Pow(op[0].getDoubleValue(context), op[1].getDoubleValue(context))); }));
            // Equality: when the left value holds a number both sides compare as doubles,
            // otherwise as strings with an ordinal comparison that ignores case, so "abc" == "ABC"
            // gives 1. The left operand alone picks the mode.
            formulas.Add(new OperatorInfo("==", 2, 11, delegate (MathElement[] op, IContext context) { ValueElement val = op[0].getValue(context); if (val.hasDoubleValue(context)) return new ValueElement(val.getDoubleValue(context) == op[1].getDoubleValue(context) ? 1 : 0); else return new ValueElement(String.Equals(val.getStringValue(context), op[1].getStringValue(context), StringComparison.OrdinalIgnoreCase) ? 1 : 0); }));
            // Same test as ==, with 1 and 0 swapped.
            formulas.Add(new OperatorInfo("!=", 2, 11, delegate (MathElement[] op, IContext context) { ValueElement val = op[0].getValue(context); if (val.hasDoubleValue(context)) return new ValueElement(val.getDoubleValue(context) == op[1].getDoubleValue(context) ? 0 : 1); else return new ValueElement(String.Equals(val.getStringValue(context), op[1].getStringValue(context), StringComparison.OrdinalIgnoreCase) ? 0 : 1); }));
            // Logical or through C# short-circuit &&: the right operand is evaluated only when the
            // left one is false, and the result is always 1 or 0.
            formulas.Add(new OperatorInfo("||", 2, 6, delegate (MathElement[] op, IContext context) { return new ValueElement(!op[0].getBoolValue(context) && !op[1].getBoolValue(context) ? 0 : 1); }));
            // Bitwise operators cast each side to int first, truncating toward zero, so 5.9 | 2
            // becomes 5 | 2 and gives 7.
            formulas.Add(new OperatorInfo("|", 2, 8, delegate (MathElement[] op, IContext context) { return new ValueElement((int)op[0].getDoubleValue(context) | (int)op[1].getDoubleValue(context)); }));
            formulas.Add(new OperatorInfo("&", 2, 10, delegate (MathElement[] op, IContext context) { return new ValueElement((int)op[0].getDoubleValue(context) & (int)op[1].getDoubleValue(context)); }));
            // Shifts also truncate both sides to int; C# uses only the low five bits of an int
            // shift count, so a count of 33 acts as 1.
            formulas.Add(new OperatorInfo(">>", 2, 13, delegate (MathElement[] op, IContext context) { return new ValueElement((int)op[0].getDoubleValue(context) >> (int)op[1].getDoubleValue(context)); }));
            formulas.Add(new OperatorInfo("<<", 2, 13, delegate (MathElement[] op, IContext context) { return new ValueElement((int)op[0].getDoubleValue(context) << (int)op[1].getDoubleValue(context)); }));
            // Logical and through C# short-circuit ||: the right operand is evaluated only when
            // the left one is true.
            formulas.Add(new OperatorInfo("&&", 2, 7, delegate (MathElement[] op, IContext context) { return new ValueElement(!op[0].getBoolValue(context) || !op[1].getBoolValue(context) ? 0 : 1); }));
            // Logical not yields 1 for a false operand and 0 otherwise.
            formulas.Add(new OperatorInfo("!", 1, 17, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getBoolValue(context) ? 0 : 1); }));
            // Unary minus, chosen only where an operand is expected. Its priority 14 is below ^,
            // so -sqrt(9)^2 gives -(3^2) = -9; a literal such as -2^2 gives 4 instead, because
            // getNextToken reads -2 as one number token.
            formulas.Add(new OperatorInfo("-", 1, 14, delegate (MathElement[] op, IContext context) { return new ValueElement(-op[0].getDoubleValue(context)); }));
            // One-argument functions wrapping System.Math: minimum and maximum operand counts are
            // both 1, priority 20, and the shared parenthesis block must follow the name, which
            // parseInfix checks through GetOperatorBlock.
            formulas.Add(new OperatorInfo("sqrt", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Sqrt(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("sin", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Sin(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("cos", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Cos(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("tan", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Tan(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("asin", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Asin(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("acos", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Acos(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("atan", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Atan(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("abs", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Abs(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("ceil", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Ceiling(op[0].getDoubleValue(context))); }));
            formulas.Add(new OperatorInfo("floor", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Floor(op[0].getDoubleValue(context))); }));
            // round(x[, decimals]) with decimals defaulting to 0 and truncated to int; Math.Round
            // rounds halves to even by default, so round(2.5) gives 2 and round(3.5) gives 4.
            formulas.Add(new OperatorInfo("round", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                int nbdec = 0;
                if (op.Length > 1) nbdec = (int)op[1].getDoubleValue(context);
                return new ValueElement(System.Math.Round(op[0].getDoubleValue(context), nbdec));
            }));
            // if(cond1, value1, cond2, value2, ..., default): conditions are tested in order and
            // only the chosen value is evaluated. An odd operand count makes the last operand the
            // default, which the loop never tests as a condition. Example: if(0, "a", 1, "b", "c")
            // skips the pair at 0, matches at index 2 and returns "b"; with an even count and no
            // true condition the result is NullElement.
            formulas.Add(new OperatorInfo("if", 3, 50, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                MathElement defElement = null;
                if ((op.Length % 2) == 1)
                {
                    defElement = op[op.Length - 1];
                }
                int i = 0;
                do
                {
                    if(op[i].getBoolValue(context))
                    { 
                        return op[i+1].getValue(context);
                    }
                    i += 2;
                } while (i + 1 < op.Length);
                if(defElement != null)
                {
                    return defElement.getValue(context);
                }
                return ValueElement.NullElement;
            }));
            // switch(subject, case1, value1, ..., default): here an even operand count supplies
            // the default. A case matches when subject and case are both numeric and equal, or
            // when their string values are equal under case-sensitive ==; switch(2, 1, "a", 2,
            // "b", "z") returns "b" at index 3, and would return "z" had nothing matched.
            formulas.Add(new OperatorInfo("switch", 3, 50, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                MathElement defElement = null;
                if ((op.Length % 2) == 0)
                {
                    defElement = op[op.Length - 1];
                }
                int i = 1;
                double comparedDouble = op[0].getDoubleValue(context);
                bool double_cmp = !double.IsNaN(comparedDouble);

                String comparedString = op[0].getStringValue(context);

                do
                {
                    if (double_cmp && op[i].hasDoubleValue(context) && op[i].getDoubleValue(context) == comparedDouble)
                    {
                        return op[i + 1].getValue(context);
                    }
                    if (comparedString == op[i].getStringValue(context))
                    {
                        return op[i + 1].getValue(context);
                    }
                    i += 2;
                } while (i + 1 < op.Length);
                if (defElement != null)
                {
                    return defElement.getValue(context);
                }
                return ValueElement.NullElement;
            }));
            // $_(name[, value]) reads a context value by name; with a value it first stores it, as
            // a double when the value holds a number and as a string otherwise, then returns what
            // the context gives back for that name.
            formulas.Add(new OperatorInfo("$_", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context) {
                if (op.Length > 1) // set
                { 
                    ValueElement v = op[1].getValue(context);
                    if (v.hasDoubleValue(context))
                    {
                        context.setValue(op[0].getStringValue(context), v.getDoubleValue(context));
                    }
                    else
                    {
                        context.setValue(op[0].getStringValue(context), v.getStringValue(context));
                    }
                }
                return context.getValue(op[0].getStringValue(context));
            }));
            // Same read-or-store behaviour as $_, under another name.
            formulas.Add(new OperatorInfo("__", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                if (op.Length > 1) // set
                {
                    ValueElement v = op[1].getValue(context);
                    if (v.hasDoubleValue(context))
                    {
                        context.setValue(op[0].getStringValue(context), v.getDoubleValue(context));
                    }
                    else
                    {
                        context.setValue(op[0].getStringValue(context), v.getStringValue(context));
                    }
                }
                return context.getValue(op[0].getStringValue(context));
            }));
            // getA(source, index) with negative indexes counting from the end. An
            // ArrayValueElement is indexed directly; any other value is split on tabs, or on
            // newlines when it holds no tab, so getA("a\tb\tc", -1) turns -1 into 2 and returns
            // "c". Out-of-range indexes and a null string give NullElement.
            formulas.Add(new OperatorInfo("getA", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                ValueElement v0 = op[0].getValue(context);
                int index = (int)op[1].getDoubleValue(context);
                if (!(v0 is ArrayValueElement))
                {
                    String tsvLine = v0.getStringValue(context);
                    if (tsvLine != null)
                    {
                        String[] parts = tsvLine.Split('\t');
                        if (parts.Length == 1)
                        {
                            parts = tsvLine.Split('\n');
                        }
                        if (index < 0)
                        {
                            index = parts.Length + index; // index est négatif
                        }
                        if (index >= 0 && index < parts.Length)
                        {
                            return new ValueElement(parts[index]);
                        }
                    }
                    return ValueElement.NullElement;
                }
                MathElement[] elements = ((ArrayValueElement)v0).getElements(context);
                if (index < 0)
                {
                    index = elements.Length + index; // index est négatif
                }
                // For arrays, an index still negative after the adjustment, an index past the end
                // or an empty array gives NullElement.
                if ((index > 0 && index >= elements.Length) || elements.Length == 0 || index < 0)
                {
                    return ValueElement.NullElement;
                }
                return elements[index].getValue(context);
            }));            
            // indexOf has two modes chosen by the second operand. With an array it returns the
            // position of the first element equal to the first operand, compared as doubles when
            // that operand is numeric and by exact string == otherwise, or -1. Otherwise the first
            // operand is the text and each later operand a substring searched ignoring case; the
            // first one found gives its position, so indexOf("Hello", "x", "LL") returns 2, and a
            // null text or needle returns NullElement.
            formulas.Add(new OperatorInfo("indexOf", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                if ((op[1].getValue(context) is ArrayValueElement))
                {
                    ArrayValueElement tab = (op[1].getValue(context) as ArrayValueElement);
                    if (tab == null) return new ValueElement(-1);
                    MathElement[] elemtab = tab.getElements(context);
                    ValueElement v1 = op[0].getValue(context);
                    if (v1.hasDoubleValue(context))
                    {
                        double valdouble = v1.getDoubleValue(context);
                        for (int i = 0; i < elemtab.Length; i++)
                        {
                            if (elemtab[i].getDoubleValue(context) == valdouble) return new ValueElement(i);
                        }
                        return new ValueElement(-1);
                    }
                    String valstring = v1.getStringValue(context);
                    for (int i = 0; i < elemtab.Length; i++)
                    {
                        if (elemtab[i].getStringValue(context) == valstring) return new ValueElement(i);
                    }
                    return new ValueElement(-1);
                }
                String toFind = op[0].getStringValue(context);
                int j = 1;
                while (j < op.Length)
                {
                    String toSearch = op[j++].getStringValue(context);
                    if(toFind == null || toSearch == null)
                    {
                        return ValueElement.NullElement;
                    }
                    int idx = toFind.IndexOf(toSearch, StringComparison.OrdinalIgnoreCase);
                    if (idx >= 0) return new ValueElement(idx);
                }
                return new ValueElement(-1);
            }));
            // max over any number of operands, starting from double.MinValue; a NaN operand never
            // wins the > test, so it is passed over, and when nothing exceeds the start value the
            // result is NaN.
            formulas.Add(new OperatorInfo("max", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double max = double.MinValue;
                for (int i = 0; i < op.Length; i++)
                {
                    double val = op[i].getDoubleValue(context);
                    if (val > max) max = val;
                }
                if (max == double.MinValue) return new ValueElement(double.NaN);
                return new ValueElement(max);
            }));
            // min mirrors max, starting from double.MaxValue and returning NaN when nothing falls
            // below it.
            formulas.Add(new OperatorInfo("min", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double max = double.MaxValue;
                for (int i = 0; i < op.Length; i++)
                {
                    double val = op[i].getDoubleValue(context);
                    if (val < max) max = val;
                }
                if (max == double.MaxValue) return new ValueElement(double.NaN);
                return new ValueElement(max);
            }));
            // Returns the first operand whose string value is not null or blank, evaluated again
            // as a value; NullElement when none qualifies.
            formulas.Add(new OperatorInfo("fne", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                for (int i = 0; i < op.Length; i++)
                {
                    String v = op[i].getStringValue(context);
                    if (v != null && v.Trim().Length > 0)
                    {
                        return op[i].getValue(context);
                    }
                }
                return ValueElement.NullElement;
            }));
            // Returns the first operand whose numeric value is neither NaN nor 0, or NullElement.
            formulas.Add(new OperatorInfo("fn0", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                for (int i = 0; i < op.Length; i++)
                {
                    double v = op[i].getDoubleValue(context);
                    if (!double.IsNaN(v) && v !=0)
                    {
                        return op[i].getValue(context);
                    }
                }
                return ValueElement.NullElement;
            }));
            // rep(value, pattern1, result1, ...) returns the result of the first matching pattern,
            // or the value itself. A star at both ends matches by Contains, a leading star alone
            // means the value starts with the rest, a trailing star alone means it ends with the
            // rest, and no star means equality, so rep("report.txt", "*rep", "R") returns "R".
            // Each result up to the match is evaluated, and a lone last operand after the pairs is
            // ignored.
            formulas.Add(new OperatorInfo("rep", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                for (int i = 1; i < op.Length - 1; i += 2)
                {
                    String toFind = op[i].getStringValue(context);
                    ValueElement res = op[i + 1].getValue(context);

                    if (toFind[0] == '*' && toFind.EndsWith("*"))
                    {
                        if (val.Contains(toFind.Substring(1, toFind.Length - 2)))
                        {
                            return res;
                        }
                    }
                    else if (toFind[0] == '*')
                    {
                        if (val.StartsWith(toFind.Substring(1)))
                        {
                            return res;
                        }
                    }
                    else if (toFind.EndsWith("*"))
                    {
                        if (val.EndsWith(toFind.Substring(0, toFind.Length-1)))
                        {
                            return res;
                        }
                    }
                    else if (val == toFind)
                    {
                        return res;
                    }
                }
                return op[0].getValue(context);
            }));
            // Same matching as rep, with the value and each pattern lowered by ToLowerInvariant so
            // case is ignored; results keep their own case.
            formulas.Add(new OperatorInfo("repi", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context).ToLowerInvariant();
                for (int i = 1; i < op.Length - 1; i += 2)
                {
                    String toFind = op[i].getStringValue(context).ToLowerInvariant();
                    ValueElement res = op[i + 1].getValue(context);

                    if (toFind[0] == '*' && toFind.EndsWith("*"))
                    {
                        if (val.Contains(toFind.Substring(1, toFind.Length - 2)))
                        {
                            return res;
                        }
                    }
                    else if (toFind[0] == '*')
                    {
                        if (val.StartsWith(toFind.Substring(1)))
                        {
                            return res;
                        }
                    }
                    else if (toFind.EndsWith("*"))
                    {
                        if (val.EndsWith(toFind.Substring(0, toFind.Length - 1)))
                        {
                            return res;
                        }
                    }
                    else if (val == toFind)
                    {
                        return res;
                    }
                }
                return op[0].getValue(context);
            }));
            
            // in(value, candidates...) gives TrueElement when a candidate equals the value,
            // compared as doubles when the value is numeric and by case-sensitive string ==
            // otherwise.
            formulas.Add(new OperatorInfo("in", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double val = op[0].getDoubleValue(context);
                if (!double.IsNaN(val))
                { 
                    for (int i = 1; i < op.Length; i ++)
                    {
                        if (op[i].getDoubleValue(context) == val)
                        {
                            return ValueElement.TrueElement;
                        }
                    }
                }
                else
                {
                    String val2 = op[0].getStringValue(context);
                    for (int i = 1; i < op.Length; i++)
                    {
                        if (op[i].getStringValue(context) == val2)
                        {
                            return ValueElement.TrueElement;
                        }
                    }
                }
                return ValueElement.FalseElement;
            }));
            // Membership test on string values ignoring case, with no numeric mode.
            formulas.Add(new OperatorInfo("inIC", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                for (int i = 1; i < op.Length; i++)
                {
                    if (String.Equals(op[i].getStringValue(context), val, StringComparison.OrdinalIgnoreCase))
                    {
                        return ValueElement.TrueElement;
                    }
                }
                return ValueElement.FalseElement;
            }));
            // tsv_find(table, column, value[, output]) scans newline-separated rows of
            // tab-separated cells and stops at the first row whose cell at column equals value.
            // Output -1, the default, returns the whole row, -2 returns "1", and any other number
            // that row's cell, or "" when the row is too short. tsv_find("a\t1\nb\t2", 0, "b", 1)
            // gives "2"; with no match the result is FalseElement for -2 and NullElement
            // otherwise.
            formulas.Add(new OperatorInfo("tsv_find", 3, 4, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String tab = op[0].getStringValue(context);
                if (tab == null) tab = "";
                int index = (int)op[1].getDoubleValue(context);
                
                String toFind = op[2].getStringValue(context);
                int index2 = op.Length > 3 ? (int)op[3].getDoubleValue(context) : -1;
                String[] lines = tab.Split('\n');

                for (int i=0;i < lines.Length; i ++)
                {
                    String[] cells = lines[i].Split('\t');
                    if (index >= 0 && cells.Length > index && cells[index] == toFind)
                    {
                        return new ValueElement(index2 == -1 ? lines[i] : (index2 == -2 ? "1" : (cells.Length > index2 ? cells[index2] : "")));
                    }
                }
                if (index2 == -2) return ValueElement.FalseElement;
                return ValueElement.NullElement;

            }));
            // Sorts the lines and keeps only those that occur exactly once: for sorted lines a, a,
            // a, b the inner loop walks i across the run of a's and sets found, so the result is
            // "b" alone. uniq, by contrast, keeps one copy of each repeated line.
            formulas.Add(new OperatorInfo("nodup", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                StringBuilder sb = new StringBuilder();
                String tab = op[0].getStringValue(context);
                if (tab == null) tab = "";
                String[] lines = tab.Split('\n');
                Array.Sort(lines);

                for (int i=0;i < lines.Length; i++)
                {
                    bool found = false;
                    for (int z = i + 1; z < lines.Length; z ++)
                    {
                        if (lines[i] != lines[z]) break;
                        i++;
                        found = true;
                    }
                    if (!found)
                    { 
                        if (sb.Length > 0) sb.Append('\n');
                        sb.Append(lines[i]);
                    }
                }
                return new ValueElement(sb.ToString());
            }));
            // tsv_join(left, right, leftColumn, rightColumn) pairs every left row with every right
            // row whose cells at the given columns are equal, writing left row, a tab, right row
            // and a newline for each pair; left "a\t1" and right "1\tx" with columns 1 and 0 give
            // "a\t1\t1\tx\n". Rows too short for their column are skipped, and output follows the
            // order of the left rows.
            formulas.Add(new OperatorInfo("tsv_join", 4, 5, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                StringBuilder sb = new StringBuilder();
                String tab = op[0].getStringValue(context);
                if (tab == null) tab = "";
                String[] lines = tab.Split('\n');
                tab = op[1].getStringValue(context);
                if (tab == null) tab = "";
                String[] rlines = tab.Split('\n');

                String[][] rdata = new String[rlines.Length][];
                for (int i=0;i<rlines.Length; i ++)
                {
                    rdata[i] = rlines[i].Split('\t');
                }

                int index1 = (int)op[2].getDoubleValue(context);
                int index2 = (int)op[3].getDoubleValue(context);

                for (int i=0;i < lines.Length; i ++)
                {
                    String[] cells = lines[i].Split('\t');
                    if (cells.Length > index1)
                    {
                        for (int z=0;z < rdata.Length; z ++)
                        { 
                            if (rdata[z].Length > index2 && cells[index1] == rdata[z][index2])
                            {
                                sb.Append(lines[i]).Append('\t').Append(rlines[z]).Append('\n');
                            }
                        }
                    }
                }

                return new ValueElement(sb.ToString());
            }));
            // filter(text[, condition[, output]]) splits on both \n and \r, so CRLF text yields
            // empty pieces, and always drops blank pieces. With a condition each remaining line is
            // tested in a child DictionaryContext that exposes the trimmed line as "_", its
            // untrimmed cells as "_.0", "_.1" and so on, plus the counters set below; kept lines
            // are replaced by the output operand when given, otherwise kept as they were. Without
            // a condition only blank lines are removed.
            formulas.Add(new OperatorInfo("filter", 1, 3, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null) val = "";
                String[] lines = val.Split('\n', '\r');
                List<String> newLines = new List<String>();
                DictionaryContext cc = new DictionaryContext(context);
                // "_.%%" holds the number of pieces, blank ones included, and stays fixed for the
                // whole run.
                cc.setValue("_.%%", lines.Length);
                int nonBlankCount = 0;
                int keptCount = 0;
                // construction d'un "_" contextuel
                for (int i=0;i < lines.Length; i ++)
                {
                    String ln = lines[i].Trim();
                    if (ln.Length == 0) continue;
                    if (op.Length > 1)
                    {
                        cc.setValue("_", ln);
                        // "_.%" counts non-blank lines before this one, "_.%o" the lines kept so
                        // far, "_.%0" the raw piece index and "_.%%%" the cell count set just
                        // below.
                        cc.setValue("_.%", nonBlankCount ++);
                        cc.setValue("_.%o", keptCount);
                        cc.setValue("_.%0", i);
                        String[] cells = lines[i].Split('\t');
                        cc.setValue("_.%%%", cells.Length);
                        for (int j=0;j < cells.Length; j ++)
                        {
                            cc.setValue("_."+j, cells[j]);
                        }
                        // The condition and output operands are element trees, evaluated again for
                        // each line against cc, so they see that line's values.
                        if (!op[1].getBoolValue(cc)) continue;
                        keptCount ++;
                        if (op.Length > 2)
                        {
                            newLines.Add(op[2].getStringValue(cc));
                        }
                        else
                        {
                            newLines.Add(lines[i]);
                        }
                    }
                    else
                    {
                        newLines.Add(lines[i]);
                    }
                }
                return new ValueElement(String.Join("\n", newLines.ToArray()));
                
            }));
            // afor(init, condition, step, body) runs a loop in a child context and returns an
            // ArrayValueElement of the body values. Each turn evaluates the condition, then the
            // body, then the step; init runs once, before setCanCreateValues(false) is applied to
            // the child context.
            formulas.Add(new OperatorInfo("afor", 4, 4, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                DictionaryContext cc = new DictionaryContext(context);
                List<MathElement> objects = new List<MathElement>();
                op[0].getStringValue(cc); // initialisation
                cc.setCanCreateValues(false);
                while (op[1].getBoolValue(cc))
                {
                    objects.Add(op[3].getValue(cc));
                    op[2].getValue(cc);
                }
                return new ArrayValueElement(objects.ToArray());
            }));
            // Same loop as afor, but the body's string values are collected, null ones skipped,
            // and joined with newlines.
            formulas.Add(new OperatorInfo("tsvfor", 4, 4, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                DictionaryContext cc = new DictionaryContext(context);
                List<String> objects = new List<String>();
                op[0].getStringValue(cc); // initialisation
                cc.setCanCreateValues(false);
                while (op[1].getBoolValue(cc))
                {
                    String val = op[3].getStringValue(cc);
                    if (val != null)
                        objects.Add(val);
                    op[2].getValue(cc);
                }
                return new ValueElement(String.Join("\n", objects));
            }));
            // Same loop, returning only the last body value, or NullElement when the condition is
            // false from the start.
            formulas.Add(new OperatorInfo("for", 4, 4, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                DictionaryContext cc = new DictionaryContext(context);
                ValueElement val = ValueElement.NullElement;
                op[0].getStringValue(cc); // initialisation
                cc.setCanCreateValues(false);
                while (op[1].getBoolValue(cc))
                {
                    val = op[3].getValue(cc);
                    op[2].getValue(cc);
                }
                return val;
            }));
            // ctx(init, expressions...) evaluates init in a child context, then each later operand
            // in order against it, and returns the last value.
            formulas.Add(new OperatorInfo("ctx", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                DictionaryContext cc = new DictionaryContext(context);
                op[0].getStringValue(cc); // initialisation
                cc.setCanCreateValues(false);
                ValueElement val = ValueElement.NullElement;
                for (int i = 1; i < op.Length;i ++) {
                    val = op[i].getValue(cc);
                }
                return val;
            }));

            // Names beginning with $ become context variables; the entry's own { } block at
            // priority 30 lets getNextToken finish a braced name as one token through its
            // VariableInfo check.
            formulas.Add(new ContextVariableInfo("$", new BlockInfo("{", "}", 30)));
            // The comma outranks every operator, so in parseInfix it completes all pending
            // operators back to the enclosing opener before being pushed, and closing the block
            // turns the comma count into an argument count.
            formulas.Add(new SeparatorInfo(",", 40));
            // Assignment has the lowest operator priority, so the whole right side is built first.
            // With a variable on the left the right value is stored through setValue and the
            // variable is read back; for any other left operand the right value is simply
            // returned. The null block means no parentheses follow the name.
            formulas.Add(new OperatorInfo("=", 2, 2, 5, null, delegate (MathElement[] op, IContext context)
            {
                if (!(op[0] is MathElementVariable))
                {
                    return op[1].getValue(context);
                }
                ((MathElementVariable)op[0]).setValue(op[1].getValue(context), context);
                return op[0].getValue(context);
            }));
            // Suffix test ignoring case; a null side gives FalseElement.
            formulas.Add(new OperatorInfo("ends", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String v1 = op[0].getStringValue(context);
                String v2 = op[1].getStringValue(context);
                if (v1 == null || v2 == null) return ValueElement.FalseElement;
                return new ValueElement(v1.EndsWith(v2, StringComparison.OrdinalIgnoreCase) ? 1 : 0);
            }));
            // ini2tab(iniText, keys...) turns each section of the parsed INI text into one
            // tab-separated row holding the listed keys in order, where the key "[]" stands for
            // the section name. Each row is trimmed, which removes leading and trailing tabs, so
            // empty cells at either end vanish; rows left empty are dropped and the rest joined
            // with newlines.
            formulas.Add(new OperatorInfo("ini2tab", 2, 30, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null) return ValueElement.NullElement;

                List<String> keys = new List<String>();
                for(int i=1;i< op.Length;i++)
                {
                    keys.Add(op[i].getStringValue(context));
                }
                String res = "";
                IniParser ip = IniParser.ReadIniFileFromString(val);
                foreach(IniSection s in ip.Sections.Values)
                {
                    String row = "";
                    foreach(String rs in keys)
                    {
                        String cell = "";
                        if(rs == "[]") // nom section
                        {
                            cell = s.Name;
                        }
                        else
                        {
                            cell = s.getStringValue(rs);
                        }
                        if(!String.IsNullOrEmpty(cell))
                        {
                            row += cell;
                        }
                        row += "\t";
                    }
                    row = row.Trim();
                    if (row.Length > 0)
                    { 
                        if(res.Length > 0)
                        {
                            res += "\n";
                        }
                        res += row;
                    }
                }
                return new ValueElement(res);
            }));
            // len evaluates its operand: an array value gives its element count, anything else the
            // length of its string value, and a null string 0.
            formulas.Add(new OperatorInfo("len", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                ValueElement v = op[0].getValue(context);
                if (v is ArrayValueElement)
                {
                    return new ValueElement((v as ArrayValueElement).getLength(context));
                }
                String val = v.getStringValue(context);
                if (val == null)
                {
                    return new ValueElement(0);
                }
                return new ValueElement(val.Length);
            }));

            // length inspects the operand element itself: an array literal, or an operator whose
            // value is an array, gives the element count, and any other element, a variable
            // included, falls through to the string length.
            formulas.Add(new OperatorInfo("length", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                if(op[0] is ArrayValueElement)
                {
                    return new ValueElement((op[0] as ArrayValueElement).getLength(context));
                }
                if(op[0] is Operator)
                {
                    ValueElement v = (op[0] as Operator).getValue(context);
                    if (v is ArrayValueElement)
                    {
                        return new ValueElement((v as ArrayValueElement).getLength(context));
                    }
                }
                String val = op[0].getStringValue(context);
                if (val == null)
                {
                    return new ValueElement(0);
                }
                return new ValueElement(val.Length);
            }));
            // adiff([mode,] first, second) compares two arrays item by item with List.Contains on
            // ValueElement objects. Mode "d" keeps items of first missing from second, "a" items
            // of second missing from first, and no mode both, first's items then second's;
            // adiff("d", A, B) with A = [1, 2] and B = [2] gives [1]. When first is not an array
            // the result is second in modes that include "a", else an empty array, and the reverse
            // holds when second is not an array.
            formulas.Add(new OperatorInfo("adiff", 2, 3, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String valtype = "";
                if (op.Length == 3) valtype = op[0].getStringValue(context);
                bool d = valtype == "d" || valtype == String.Empty;
                bool a = valtype == "a" || valtype == String.Empty;
                ArrayValueElement arr1 = op[op.Length - 2].getValue(context) as ArrayValueElement;
                ArrayValueElement arr2 = op[op.Length - 1].getValue(context) as ArrayValueElement;
                if (arr1 == null) {
                    if (a) return arr2;
                    return new ArrayValueElement(new MathElement[0]);
                }
                if (arr2 == null) {
                    if (d) return arr1;
                    return new ArrayValueElement(new MathElement[0]);
                }

                List<MathElement> res = new List<MathElement>();
                List<ValueElement> arr1list = arr1.getValueElements(context, true);
                List<ValueElement> arr2list = arr2.getValueElements(context, true);

                if (d)
                {
                    foreach (ValueElement ar1 in arr1list)
                    {
                        if (!arr2list.Contains(ar1))
                        {
                            res.Add(ar1);
                        }
                    }
                }
                if (a)
                {
                    foreach (ValueElement ar2 in arr2list)
                    {
                        if (!arr1list.Contains(ar2))
                        {
                            res.Add(ar2);
                        }
                    }
                }
                return new ArrayValueElement(res.ToArray());
            }));

            // Counts lines holding at least one character other than space, tab or carriage
            // return; "a\n \nb" gives 2 because the middle line holds only a space.
            formulas.Add(new OperatorInfo("countl", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                int n = 0;
                String val = op[0].getStringValue(context);
                bool needCount = false;
                if (!String.IsNullOrEmpty(val))
                {
                    for (int i = 0; i < val.Length; i++)
                    {
                        if (val[i] == '\n')
                        {
                            if (needCount)
                            {
                                n++;
                            }
                            needCount = false;
                        }
                        else if( val[i]!=' ' && val[i]!='\t' && val[i]!='\r')
                        {
                            needCount = true;
                        }
                    }
                    if(needCount)
                    {
                        n++;
                    }
                }
                return new ValueElement(n);
            }));

            // split(text, separator) cuts text at each separator located by
            // StringUtilities.indexOfWithQuotes and trims each piece. An empty piece becomes a NaN
            // value, a piece starting with a double quote goes through StringUtilities.unescape
            // with bounds 1 and its length minus 1, and any other piece stays a string, so a
            // trailing separator adds a final NaN piece. A null text or separator returns an empty
            // array.
            formulas.Add(new OperatorInfo("split", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                List<ValueElement> values = new List<ValueElement>();
                String val = op[0].getStringValue(context);
                String separator = op[1].getStringValue(context);
                int idx = 0;
                int idx2 = -1;

                if (val == null || separator == null) return new ArrayValueElement(new MathElement[0]);
                while (idx2 < val.Length)
                {
                    idx2 = StringUtilities.indexOfWithQuotes(val, separator, idx);
                    if (idx2 < 0)
                    {
                        idx2 = val.Length;
                    }
                    String substr = val.Substring(idx, (idx2 - idx)).Trim();
                    if (substr.Length == 0)
                    {
                        values.Add(new ValueElement(Double.NaN));
                    }
                    else if (substr[0] == '\"')
                    {
                        values.Add(new ValueElement(StringUtilities.unescape(substr, 1, substr.Length-1)));
                    }
                    else
                    {
                        values.Add(new ValueElement(substr));
                    }
                    idx = idx2 + separator.Length;
                }
                MathElement[] res = values.ToArray();
                return new ArrayValueElement(res);
            }));

            // join([mode,] separator, items...) writes the items with the separator between them.
            // A mode is read only when there are more than two operands and the first is numeric;
            // array items are expanded by the static join helper with the same mode and separator.
            // Numbers go through printFloatString, and strings are quoted and escaped in mode 0
            // but, from mode 1 up, copied trimmed and skipped when blank, so join(1, "|", "a", " b
            // ") gives "a|b".
            formulas.Add(new OperatorInfo("join", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                bool jsonmode = op.Length > 2 && op[0].hasDoubleValue(context);
                double type = jsonmode ? op[0].getDoubleValue(context) : 0; // 1 : pour tsv on enleve les " 2 : on enleve les vides \t\t\t\t
                String separator = op[jsonmode?1:0].getStringValue(context);
                String[] multiSeps = null;
                // A separator containing character 0xC is split into a list: each gap takes the
                // next entry and the last one repeats, so entries "-" and "+" over items a, b, c,
                // d give a-b+c+d.
                if (separator.IndexOf((char)0xC) >= 0)
                {
                    multiSeps = separator.Split((char)0xC);
                }
                int multiSepIdx = 0;
                StringBuilder sb = new StringBuilder();
                int offset = (jsonmode ? 1 : 0) + 1;
                int beforeSepSz = 0;
                String currentSep = null;

                for (int i=offset;i<op.Length;i++)
                {
                    if (i > offset)
                    {
                        if (multiSeps != null)
                        {
                            sb.Append(currentSep = multiSeps[multiSepIdx]);
                            if ((multiSepIdx + 1) < multiSeps.Length)
                            {
                                multiSepIdx++;
                            }
                        }
                        else
                        {
                            sb.Append(currentSep = separator);
                        }
                    }
                    beforeSepSz = sb.Length;
                    if (op[i].getValue(context) is ArrayValueElement)
                    {
                        MathParser.join(type, separator, (ArrayValueElement)op[i].getValue(context), context, sb);
                    }
                    else
                    {
                        ValueElement v = op[i].getValue(context);
                        if (v.hasDoubleValue(context))
                        {
                            StringUtilities.printFloatString(sb, v.getDoubleValue(context), CultureInfo.InvariantCulture, "", "", "");
                        }
                        else if (v.hasStringValue(context))
                        {
                            if ((type >= 1) && v.getStringValue(context).Trim().Length > 0)
                            {
                                // json element copié au mot près.
                                sb.Append(v.getStringValue(context).Trim());
                            }
                            else if (type == 0)
                            {
                                sb.Append('\"').Append(StringUtilities.escape(v.getStringValue(context))).Append('\"');
                            }
                        }
                    }
                    // mode = 4 on enleve liste si rien insere mais insere quand meme le separateur derrière
                    if ((((int)type & 2) == 2) && currentSep != null && beforeSepSz == sb.Length)
                    {
                        // With bit 2 of the mode set, an item that wrote nothing takes back the
                        // separator written just before it: mode 3 with items "a", "", "b" gives
                        // "a|b" where mode 1 gives "a||b". The first item has no separator to
                        // remove.
                        sb.Remove(beforeSepSz - currentSep.Length, currentSep.Length);
                    }

                }
                return new ValueElement(sb.ToString());
            }));
            // distinct(items...) gathers values in first-seen order, flattening array operands
            // through addRecursiveElements and adding other values only when List.Contains does
            // not already find them.
            formulas.Add(new OperatorInfo("distinct", 1, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                List<ValueElement> values = new List<ValueElement>();

                for (int i=0;i < op.Length; i ++)
                { 
                    if(op[i].getValue(context) is ArrayValueElement)
                    {
                        ((ArrayValueElement)op[i].getValue(context)).addRecursiveElements(context, values, true);
                    }
                    else
                    {
                        ValueElement v = op[i].getValue(context);
                        if (!values.Contains(v))
                        {
                            values.Add(v);
                        }
                    }
                }

                MathElement[] res = values.ToArray();
                return new ArrayValueElement(res);
            }));

            // tsvSort orders lines with Array.Sort's default string comparer, which is
            // culture-sensitive; null or text without a newline comes back unchanged.
            formulas.Add(new OperatorInfo("tsvSort", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null || val.IndexOf('\n') < 0)
                {
                    return new ValueElement(val);
                }
                String[] lines = val.Split('\n');
                Array.Sort(lines);
                return new ValueElement(String.Join("\n", lines));
            }));
			// Same as tsvSort, ordered with the comparer returned by NumComparer.get().
			formulas.Add(new OperatorInfo("tsvSortN", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
				String val = op[0].getStringValue(context);
                if (val == null || val.IndexOf('\n') < 0)
                {
                    return new ValueElement(val);
                }
                String[] lines = val.Split('\n');
                Array.Sort(lines, NumComparer.get());
                return new ValueElement(String.Join("\n", lines));
            }));
			// tsvEl(spec, text) selects rows and optionally columns. The spec is split on '/': its
			// first part is a row range read by StringUtilities.parseBeginEnd against the last row
			// index, and each further part a column range tested with isInBeginEnds. Empty lines
			// are removed before rows are counted; without column parts the chosen rows are joined
			// by newlines, and with them the chosen cells of each row are joined by tabs, a row
			// with no chosen cell adding nothing.
			formulas.Add(new OperatorInfo("tsvEl", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
			{
				StringBuilder res = new StringBuilder();
				String indexes = op[0].getStringValue(context);
				String val = op[1].getStringValue(context);
				if (indexes != null && val != null) { 

					String[] indexessplit = indexes.Split('/');
					String[] lines = val.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
					if (lines.Length == 0) return new ValueElement ("");
					int[] beginEnd = StringUtilities.parseBeginEnd (indexessplit [0], lines.Length - 1);
					int[][] beginEndRow = null;
					if(indexessplit.Length > 1)
					{
						beginEndRow = new int[indexessplit.Length-1][];
					}
					// An unreadable row range gives an empty string.
					if (beginEnd == null) return new ValueElement ("");
					for(int i=1;i< indexessplit.Length; i++)
						{
							beginEndRow[i-1] = StringUtilities.parseBeginEnd (indexessplit [i]);
						}
					bool begin = false;
					for(int i=beginEnd[0]; i< (beginEnd[1]+1); i ++)
					{
						if (i >= lines.Length)
							break; 
							if (beginEndRow == null) {
							
								if (begin)
									res.Append ('\n');
								
								res.Append (lines [i]);
								begin = true;
							
							} else {
							
								bool beginrow = false;
								String[] row = lines [i].Split ('\t');
								for (int j = 0; j < row.Length; j++) {

								if (StringUtilities.isInBeginEnds (beginEndRow, j, row.Length - 1)) {
									    if (!beginrow && begin)
										    res.Append ('\n');
									    if (beginrow)
										    res.Append ('\t');
									    res.Append (row [j]);
									    beginrow = true;
									    begin = true;
									}
								}
							}
						}
				}
				return new ValueElement (res.ToString ()); 
			}));
            // rpn_add(operator, items...) chains items into an RPN expression: the first piece is
            // written alone and every later one as " piece operator". Items are split on newlines
            // and tabs with blank pieces dropped, and arrays contribute their string elements, so
            // rpn_add("+", "a\tb", "c") gives "a b + c +".
            formulas.Add(new OperatorInfo("rpn_add", 1, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                // cette fonction sert a additionner du rpn pour faire du x+y en rpn.
                // pour les matheditor adhoc notamment
                StringBuilder sb = new StringBuilder();
                String operatorname = op[0].getStringValue(context);
                for(int i=1;i<op.Length;i ++)
                {
                    ValueElement v = op[i].getValue(context);
                    if(v is ArrayValueElement)
                    {
                        List<String> elements = (v as ArrayValueElement).getStringElements(context,false,true,false);
                        for(int z = 0; z < elements.Count; z ++)
                        {
                            String[] sp = elements[z].Split('\n', '\t');
                            foreach(String spi0 in sp)
                            {
                                String spi = spi0.Trim();
                                if (spi.Length == 0) continue;
                                if(sb.Length > 0)
                                {
                                    sb.Append(" ").Append(spi).Append(" ").Append(operatorname);
                                }
                                else
                                {
                                    sb.Append(spi);
                                }
                            }
                        }
                    }
                    else
                    {
                       String s = op[i].getStringValue(context);
                        if (s != null)
                        {
                            String[] sp = s.Split('\n', '\t');
                            foreach (String spi0 in sp)
                            {
                                String spi = spi0.Trim();
                                if (spi.Length == 0) continue;
                                if (sb.Length > 0)
                                {
                                    sb.Append(" ").Append(spi).Append(" ").Append(operatorname);
                                }
                                else
                                {
                                    sb.Append(spi);
                                }
                            }
                        }
                    }
                }
                return new ValueElement(sb.ToString());
            }));
            // uniq splits on StringUtilities.CRLN with empty entries removed and keeps the first
            // copy of each line in its original order; a line whose first IndexOf position lies
            // before i is a repeat, and i-- keeps the loop on the item that moves into the freed
            // slot.
            formulas.Add(new OperatorInfo("uniq", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                List<String> lines = new List<string>(op[0].getStringValue(context).Split(StringUtilities.CRLN, StringSplitOptions.RemoveEmptyEntries));
                for(int i=0;i< lines.Count; i ++)
                {
                    if(lines.IndexOf (lines [i]) < i) {
                        
                        lines.RemoveAt(i--);
                    }
                }
                return new ValueElement(String.Join("\n", lines.ToArray()));
            }));
            // format(pattern, args...) passes numeric operands as doubles and the rest as strings
            // to String.Format, which uses the current culture; format("{0}-{1}", "a", "b") gives
            // "a-b". An empty or null pattern gives NullElement, and a placeholder beyond the
            // given arguments makes String.Format throw FormatException.
            formulas.Add(new OperatorInfo("format", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String format = op[0].getStringValue(context);
                if (String.IsNullOrEmpty(format)) return ValueElement.NullElement;
                Object[] elements = new Object[op.Length-1];
                for (int i=0;i < elements.Length; i++)
                {
                    if (op[i+1].hasDoubleValue(context))
                    {
                        elements[i] = op[i + 1].getDoubleValue(context);
                    }
                    else
                    {
                        elements[i] = op[i + 1].getStringValue(context);
                    }
                }
                return new ValueElement(String.Format(format, elements));
            }));
            // empty inspects the operand element: an array literal is empty when it has no
            // elements, anything else when its string value is null or only whitespace; the result
            // is 1 or 0.
            formulas.Add(new OperatorInfo("empty", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                if(op[0] is ArrayValueElement)
                {
                    return new ValueElement((op[0] as ArrayValueElement).getLength(context) == 0 ? 1 : 0);
                }
                String val = op[0].getStringValue(context);
                return new ValueElement( (val == null || val.Length == 0 || val.Trim().Length == 0) ? 1 : 0);
            }));
            formulas.Add(new OperatorInfo("trim", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null)
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(val.Trim());
            }));
            // bool turns getBoolValue into 1 or 0.
            formulas.Add(new OperatorInfo("bool", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                return new ValueElement(op[0].getBoolValue(context) ? 1 : 0);
            }));
            // int truncates toward zero, so int(-2.7) gives -2; a NaN value gives 0.
            formulas.Add(new OperatorInfo("int", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double val = op[0].getDoubleValue(context);
                if (double.IsNaN(val))
                {
                    return new ValueElement(0d);
                }
                return new ValueElement((int)val);
            }));
            formulas.Add(new OperatorInfo("double", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                return new ValueElement(op[0].getDoubleValue(context));
            }));
            formulas.Add(new OperatorInfo("string", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                return new ValueElement(double.NaN, val);
            }));
            // noop evaluates every operand for its side effects, assignments for instance, and
            // returns an empty string.
            formulas.Add(new OperatorInfo("noop", 1, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                foreach(MathElement stri in op)
                {
                    stri.getValue(context);
                }
                return new ValueElement("");
            }));
            // eval parses its string operand with the parser supplied by an IWithMathParser
            // context and evaluates the result in the same context; that parser instance's
            // per-parse fields are overwritten by the call. Any exception, a parse error included,
            // yields NullElement, as does a context without a parser.
            formulas.Add(new OperatorInfo("eval", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String s = op[0].getStringValue(context);
                if (context is IWithMathParser)
                {
                    try
                    {
                        return ((IWithMathParser)context).getMathParser().parseInfix(s, 0).getValue(context);
                    }
                    catch(Exception ) { }
                }
                return ValueElement.NullElement;
            }));

            // Prefix test ignoring case; a null side gives FalseElement.
            formulas.Add(new OperatorInfo("starts", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String str = op[0].getStringValue(context);
                String op1 = op[1].getStringValue(context);
                if (str == null || op1 == null)
                {
                    return ValueElement.FalseElement;
                }
                return new ValueElement(str.StartsWith(op1, StringComparison.OrdinalIgnoreCase) ? 1 : 0);
            }));
            // contains(text, needles...) is true when any needle occurs in the text ignoring case;
            // a null text, or a null needle reached before a match, gives FalseElement.
            formulas.Add(new OperatorInfo("contains", 2, -1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String str = op[0].getStringValue(context);
                int i=1;
                while(i<op.Length)
                {
                    String toFind = op[i++].getStringValue(context);
                    if (str == null || toFind == null)
                    {
                        return ValueElement.FalseElement;
                    }
                    if (str.IndexOf(toFind, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        return ValueElement.TrueElement;
                    }
                }
                return ValueElement.FalseElement;
            }));
            // replace(text, old, new) uses String.Replace, which replaces every occurrence with an
            // ordinal match; an empty or null old returns the text unchanged, and a null new
            // removes the occurrences.
            formulas.Add(new OperatorInfo("replace", 3, 3, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String str = op[0].getStringValue(context);
                String s1 = op[1].getStringValue(context);
                String s2 = op[2].getStringValue(context);
                if (str == null)
                {
                    return ValueElement.NullElement;
                }
                if (String.IsNullOrEmpty(s1)) return new ValueElement(str); // pas de chaine à remplacer => identique
                if (s2 == null) s2 = ""; // replace par "" ?
                return new ValueElement(str.Replace(s1, s2));
            }));
            // value : format renders the number with a .NET numeric format string under the
            // invariant culture, so 3.14159 : "0.00" gives "3.14"; a null format becomes empty and
            // gives the default rendering. Its priority 5 equals that of =, and no parentheses
            // follow.
            formulas.Add(new OperatorInfo(":", 2, 2, 5, null, delegate (MathElement[] op, IContext context)
            {
                String format= op[1].getStringValue(context);
                if (format == null) format = String.Empty;
                return new ValueElement(op[0].getDoubleValue(context).ToString(format, CultureInfo.InvariantCulture));
            }));
            // normalizeDir(path[, leading[, trailing[, separator]]]) rewrites both slash kinds to
            // the separator ("/" by default or when empty), collapses repeats, then adds or strips
            // one separator at each end. With the defaults, a\b//c/ becomes a/b//c/, then a/b/c/,
            // then /a/b/c/ and finally /a/b/c.
            formulas.Add(new OperatorInfo("normalizeDir", 1, 4, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                bool slashBegin = true;
                bool slashEnd = false;
                String sep = "/";
                if(op.Length>1)
                {
                    slashBegin = op[1].getBoolValue(context);
                }
                if (op.Length > 2)
                {
                    slashEnd = op[2].getBoolValue(context);
                }
                if(op.Length>3)
                { 
                    sep = op[3].getStringValue(context);
                }
                if (String.IsNullOrEmpty(sep))
                {
                    sep = "/";
                }
                if (val == null)
                {
                    return ValueElement.NullElement;
                }
                val = val.Trim();
                if (val.Length == 0) return new ValueElement("");

                // normalisation
                // si / : remplace par "sep"
                val = val.Replace("/", sep).Replace("\\", sep);
                //  remplace les doubles barres
                while (val.Contains(sep+sep))
                {
                    val = val.Replace(sep+sep, sep);
                }
                //  commence par une barre ?
                if (slashBegin && !val.StartsWith(sep))
                {
                    val = sep + val;
                }
                //  ne commence pas par une barre
                if (!slashBegin && val.StartsWith(sep))
                {
                    val = val.Substring(sep.Length);
                }
                //   finit par une barre
                if (slashEnd && !val.EndsWith(sep))
                {
                    val = val + sep;
                }
                //   ne finit pas par une barre
                if (!slashEnd && val.EndsWith(sep))
                {
                    val = val.Substring(0, val.Length - sep.Length);
                }

                return new ValueElement(val);
            }));
            // pathDir returns Path.GetDirectoryName, which is null for a root path.
            formulas.Add(new OperatorInfo("pathDir", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null)
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(Path.GetDirectoryName(val));
            }));
            // pathFile returns the file name with its extension unless the second operand is
            // false.
            formulas.Add(new OperatorInfo("pathFile", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                bool extension = true;
                if(op.Length > 1)
                {
                    extension = op[1].getBoolValue(context);
                }
                if (val == null)
                {
                    return ValueElement.NullElement;
                }
                if(!extension)
                {
                    return new ValueElement(Path.GetFileNameWithoutExtension(val));
                }
                return new ValueElement(Path.GetFileName(val));
            }));
            formulas.Add(new OperatorInfo("pathExt", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null)
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(Path.GetExtension(val));
            }));

            // pathReplaceExt replaces everything after the last dot with the new extension, so
            // "a.tar.gz" with "zip" gives "a.tar.zip"; when the last dot is at index 0 or there is
            // none, the extension is appended, turning ".rc" into ".rc.zip".
            formulas.Add(new OperatorInfo("pathReplaceExt", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                String ext = op[1].getStringValue(context);
                if (val == null || ext == null)
                {
                    return ValueElement.NullElement;
                }
                int idx = val.LastIndexOf('.');
                if (idx > 0)
                {
                    return new ValueElement(val.Substring(0, idx) + "." + ext);
                }
                return new ValueElement(val+"." + ext);
            }));


            // isComplexCron: blank text is FalseElement and text with a line break TrueElement
            // without parsing; otherwise the single line goes through CronLine.parseLine, giving
            // NullElement when that returns null and the line's isComplex() result otherwise.
            formulas.Add(new OperatorInfo("isComplexCron", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if(val == null || val.Trim().Length == 0)
                {
                    return ValueElement.FalseElement;
                }
                if(val.IndexOf('\r')>=0 || val.IndexOf('\n')>=0)
                { 
                    return ValueElement.TrueElement; // multiple avec \n
                }
                CronLine cron = CronLine.parseLine(val);
                if(cron == null)
                {
                    return ValueElement.NullElement;
                }
                if(!cron.isComplex())
                {
                    return ValueElement.FalseElement;
                }
                return ValueElement.TrueElement;
            }));

            // cron2s(text[, mode]) gives a period in seconds from CronLine.getSecondPeriod. A
            // single line is parsed directly; with several lines unparsable ones are skipped and
            // the periods combined by mode: avg, the default, sums and divides by the count, so 60
            // and 120 give 90, while min, max, first and last pick one period. An unknown mode, or
            // no parsable line, gives NullElement because the count s stays 0.
            formulas.Add(new OperatorInfo("cron2s", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                String calcmode = "avg";
                if(val == null)
                {
                    return ValueElement.NullElement;
                }
                if (op.Length > 1)
                {
                    calcmode = op[1].getStringValue(context);
                }

                String[] values = val.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                if(values.Length>1)
                {
                    // on va avoir besoin du mode de calcul
                    int prow = 0;
                    // The min and max starting values ensure the first parsed period replaces
                    // them.
                    if(calcmode == "min")
                    {
                        prow = int.MaxValue;
                    }
                    if(calcmode == "max")
                    {
                        prow = int.MinValue;
                    }
                    double s = 0;
                    foreach(String v in values)
                    {
                        CronLine line = CronLine.parseLine(v);
                        if(line == null)
                        {
                            continue;
                        }
                        if(calcmode == "avg")
                        {
                            prow = prow + line.getSecondPeriod();
                            s = s + 1;
                        }
                        else if(calcmode == "min")
                        {
                            int period = line.getSecondPeriod();
                            if(period < prow)
                            {
                                prow = period;
                                s = 1;
                            }
                        }
                        else if(calcmode == "max")
                        {
                            int period = line.getSecondPeriod();
                            if (period > prow)
                            {
                                prow = period;
                                s = 1;
                            }
                        }
                        else if(calcmode == "first")
                        {
                            if (prow == 0)
                            {
                                prow = line.getSecondPeriod();
                                s = 1;
                            }
                        }
                        else if(calcmode == "last")
                        {
                            prow = line.getSecondPeriod();
                            s = 1;
                        }
                    }
                    if (s == 0) // nbren trouve == 0?
                    {
                        return ValueElement.NullElement;
                    }
                    // prow is divided by the double s, so an average keeps its fraction.
                    return new ValueElement(prow / s);
                }
                else if(values == null || values.Length == 0)
                {
                    return ValueElement.NullElement;
                }
                CronLine cron = CronLine.parseLine(values[0]);
                if (cron == null)
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(cron.getSecondPeriod());
            }));
            // s2cron builds a cron line from a period truncated to whole seconds with
            // CronLine.createFromSeconds and returns its ToString text; NaN gives NullElement.
            formulas.Add(new OperatorInfo("s2cron", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double v = op[0].getDoubleValue(context);
                if(double.IsNaN(v))
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(CronLine.createFromSeconds("", (int)v).ToString());
            }));
            // sec2text passes whole seconds to StringUtilities.secondsToSmallText with a second
            // flag defaulting to true and a third defaulting to false.
            formulas.Add(new OperatorInfo("sec2text", 1, 3, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double v = op[0].getDoubleValue(context);
                if (double.IsNaN(v))
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(StringUtilities.secondsToSmallText((int)v, (op.Length < 2 || op[1].getBoolValue(context)), op.Length < 3 ? false : op[2].getBoolValue(context)));
            }));
            // time2string renders a TimeSpan of the given whole seconds through
            // StringUtilities.getTimeSpanString.
            formulas.Add(new OperatorInfo("time2string", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double v = op[0].getDoubleValue(context);
                if (double.IsNaN(v))
                {
                    return ValueElement.NullElement;
                }
                return new ValueElement(StringUtilities.getTimeSpanString(new TimeSpan(0, 0, (int)v), null, true, true));
             
            }));
            // date2string converts the number, truncated to long, with ETCU.getTimeFromEpoch and
            // formats it, by default as yyyy/MM/dd HH:mm:ss; a format string that
            // DateTime.ToString rejects yields an empty string instead of an error.
            formulas.Add(new OperatorInfo("date2string", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                double v = op[0].getDoubleValue(context);
                if (double.IsNaN(v))
                {
                    return ValueElement.NullElement;
                }
                DateTime d = ETCU.getTimeFromEpoch((long)v);
                String format = op.Length == 2 ? op[1].getStringValue(context) : "yyyy/MM/dd HH:mm:ss";
                String resu = "";
                try { 
                    resu = d.ToString(format); 
                } catch 
                {

                }
                return new ValueElement(resu);

            }));
            // parseDate(text[, format]) reads text with DateTime.TryParseExact, format
            // yyyyMMddHHmmss by default, the current culture and local time, and returns
            // ETCU.getEpochFromTime of the result. Text shorter than 8 characters gives
            // NullElement, while a failed parse gives 0.
            formulas.Add(new OperatorInfo("parseDate", 1, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                String format = op.Length > 1 ? op[1].getStringValue(context) : "yyyyMMddHHmmss";
                if (String.IsNullOrEmpty(val) || val.Length < 8)
                {
                    return ValueElement.NullElement;
                }
                DateTime d;
                if( DateTime.TryParseExact(val, format, null, System.Globalization.DateTimeStyles.AssumeLocal, out d))
                { 
                    return new ValueElement(ETCU.getEpochFromTime(d));
                }
                return new ValueElement(0);
            }));
            // tsv_simplify merges runs of consecutive lines, each trimmed and split on tabs, blank
            // lines skipped. Each column takes a letter from the format, "#,f,c" by default: lines
            // stay in one run while every # column equals the run's first line, l columns take the
            // latest line's cell, c columns become the run length, and other columns keep the
            // first line's cell. With the default, a\tx\t0, a\ty\t0, b\tz\t0 give a\tx\t2 and
            // b\tz\t0: a run of one line keeps its own c cell.
            formulas.Add(new OperatorInfo("tsv_simplify", 2, 2, 20, blockInfo, delegate (MathElement[] op, IContext context)
            {
                String val = op[0].getStringValue(context);
                if (val == null) val = "";
                String[] lines = val.Split('\r', '\n');
                String format = op.Length > 2 ? op[2].getStringValue(context) : null;
                if (format == null) format = "#,f,c";
                String[] formats = format.Split('\t', ',');
                List<String> lresults = new List<String>();
                String[] baseline = null;
                int nbrow = 1;
                for(int i=0;i < lines.Length; i ++)
                {
                    if (lines[i].Trim().Length == 0) { continue; }
                    String[] snscolumns = lines[i].Trim().Split('\t');
                    if (baseline == null)
                    {
                        baseline = snscolumns;
                        continue;
                    }
                    bool found = true;
                    for (int z = 0; z < snscolumns.Length && z < baseline.Length && found; z++)
                    {
                        if (z < formats.Length && formats[z] == "#")
                        {
                            if (snscolumns[z] != baseline[z])
                            {
                                found = false;
                            }
                        }
                    }
                    if(found)
                    { 
                        nbrow ++;
                        for (int z = 0; z < snscolumns.Length && z < baseline.Length; z ++)
                        {
                            if (z >= formats.Length) break;
                            if (formats[z] == "l")
                            {
                                baseline[z] = snscolumns[z];
                            }
                            if (formats[z] == "c")
                            {
                                baseline[z] = nbrow.ToString()??"";
                            }
                        }
                    }
                    else
                    {
                        lresults.Add(String.Join("\t", baseline));
                        baseline = snscolumns;
                        nbrow = 1;
                    }
                }
                if(baseline != null) {
                    lresults.Add(String.Join("\t", baseline));
                }
                return new ValueElement(String.Join("\n", lresults.ToArray()));
            }));

            // Constants take no operands; NaN returns the same NullElement as null.
            formulas.Add(new OperatorInfo("null", 0, 0, 20, blockInfo, delegate (MathElement[] op, IContext context) { return ValueElement.NullElement; }));
            formulas.Add(new OperatorInfo("true", 0, 0, 20, blockInfo, delegate (MathElement[] op, IContext context) { return ValueElement.TrueElement; }));
            formulas.Add(new OperatorInfo("false", 0, 0, 20, blockInfo, delegate (MathElement[] op, IContext context) { return ValueElement.FalseElement; }));
            formulas.Add(new OperatorInfo("NaN", 0, 0, 20, blockInfo, delegate (MathElement[] op, IContext context) { return ValueElement.NullElement; }));
            formulas.Add(new OperatorInfo("PI", 0, 0, 20, blockInfo, delegate (MathElement[] op, IContext context) { return new ValueElement(Math.PI); }));
            // isNaN gives TrueElement when the operand's numeric value is NaN.
            formulas.Add(new OperatorInfo("isNaN", 1, 1, 20, blockInfo, delegate (MathElement[] op, IContext context) { return double.IsNaN(op[0].getDoubleValue(context)) ? ValueElement.TrueElement : ValueElement.FalseElement; })); // non standard

            return formulas;
        }
        /// <summary>
        /// RPN operator table for parseRpn, which takes operands from the stack by count and never
        /// reads priorities. Fixed-count entries pop their minimum count, while variable-operand
        /// entries such as arr first pop their count, so "1 2 3 3 arr" builds an array of 1, 2 and
        /// 3. Unlike the infix table, == compares strings case-sensitively, the ordering tests give
        /// 0 when the left operand is not numeric, if evaluates only the chosen branch, and cbrt
        /// restores the sign itself because Math.Pow returns NaN for a negative base with a
        /// fractional exponent.
        /// </summary>
        public static List<MathInfo> getDefaultRpnOperators()
        {
            return new List<MathInfo>
		    {
			    new OperatorInfo("+" , 2, 2, delegate (MathElement[] op, IContext context) { return (op[0].hasDoubleValue(context)) ? (new ValueElement(op[0].getDoubleValue(context) + op[1].getDoubleValue(context))) : (new ValueElement(op[0].getStringValue(context) + op[1].getStringValue(context))); })		    ,
			    new OperatorInfo("%" , 2, 2, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) % op[1].getDoubleValue(context)); })	,
			    new OperatorInfo("-" , 2, 2, delegate (MathElement[] op, IContext context) {return new ValueElement(op[0].getDoubleValue(context) - op[1].getDoubleValue(context)); })	,
				new OperatorInfo("*" , 2, 4, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) * op[1].getDoubleValue(context)); }) ,
			    new OperatorInfo("/" , 2, 4, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getDoubleValue(context) / op[1].getDoubleValue(context)); }) ,
			    new OperatorInfo("pow" , 2, 8, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Pow(op[0].getDoubleValue(context),op[1].getDoubleValue(context))); }) ,
			    new OperatorInfo("opp" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(- op[0].getDoubleValue(context)); })		    ,
			    new OperatorInfo("inv" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(1 / op[0].getDoubleValue(context)); })		    ,
			    new OperatorInfo("cbrt" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement((op[0].getDoubleValue(context)<0) ? -System.Math.Pow(-op[0].getDoubleValue(context),0.3333333333333333) : System.Math.Pow(op[0].getDoubleValue(context),0.3333333333333333)); })		    ,
			    new OperatorInfo("sqrt" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Sqrt(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("sin" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Sin(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("cos" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Cos(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("tan" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Tan(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("asin" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Asin(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("acos" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Acos(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("atan" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Atan(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("abs" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Abs(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("ceil" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Ceiling(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("floor" , 1, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(System.Math.Floor(op[0].getDoubleValue(context))); })	,
			    new OperatorInfo("||" , 2, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(!op[0].getBoolValue(context) && !op[1].getBoolValue(context) ? 0 : 1); })	,
			    new OperatorInfo("&&" , 2, 10, delegate (MathElement[] op, IContext context) { return new ValueElement(!op[0].getBoolValue(context) || !op[1].getBoolValue(context) ? 0 : 1); })	,
			    new OperatorInfo("!" , 1, 6, delegate (MathElement[] op, IContext context) { return new ValueElement(op[0].getBoolValue(context) ? 0 : 1); })	,
			    new OperatorInfo("arr" , 1, -1, 10, null, delegate (MathElement[] op, IContext context) { return new ArrayValueElement(op); })	,
			    new OperatorInfo("if" , 3, 3, 10, null, delegate (MathElement[] op, IContext context) { return op[0].getBoolValue(context) ? op[1].getValue(context) : op[2].getValue(context);    })		,
			    new OperatorInfo("==" , 2, 10, delegate (MathElement[] op, IContext context) { return new ValueElement((op[0].hasDoubleValue(context))? ((op[0].getDoubleValue(context) == op[1].getDoubleValue(context)) ? 1:0):((op[0].getStringValue(context) == op[1].getStringValue(context))?1:0)); })  ,
			    new OperatorInfo(">" , 2, 10, delegate (MathElement[] op, IContext context) { return op[0].hasDoubleValue(context) ? new ValueElement((op[0].getDoubleValue(context) > op[1].getDoubleValue(context)) ? 1 : 0) : new ValueElement(0); })		,
			    new OperatorInfo(">=" , 2, 10, delegate (MathElement[] op, IContext context) { return op[0].hasDoubleValue(context) ? new ValueElement((op[0].getDoubleValue(context) >= op[1].getDoubleValue(context)) ? 1 : 0) : new ValueElement(0); })		,
			    new OperatorInfo("<" , 2, 10, delegate (MathElement[] op, IContext context) { return op[0].hasDoubleValue(context) ? new ValueElement((op[0].getDoubleValue(context) < op[1].getDoubleValue(context)) ? 1 : 0) : new ValueElement(0); })		,
			    new OperatorInfo("<=" , 2, 10, delegate (MathElement[] op, IContext context) { return op[0].hasDoubleValue(context) ? new ValueElement((op[0].getDoubleValue(context) <= op[1].getDoubleValue(context)) ? 1 : 0) : new ValueElement(0); })		,
			    new VariableInfo("$" , null),
			    new OperatorInfo("=" , 2, 2, 10, null, delegate (MathElement[] op, IContext context) { ((MathElementVariable)op[0]).setValue(op[1].getValue(context), context); return op[0].getValue(context); })		,
			    new OperatorInfo("T2Search" , 5, 5, 10, null, delegate (MathElement[] op, IContext context) { // dist / 2D Array (x,t) / p_x / p_t / type ==> time for distance
				    double res = double.NaN;
				    double dist = op[0].getDoubleValue(context);
				    // op[1] is taken as an element, not evaluated, so only an element that is
				    // itself an ArrayValueElement qualifies; anything else gives NaN.
				    ArrayValueElement arr = op[1] as ArrayValueElement;
				    int p_x = (int)op[2].getDoubleValue(context);
				    int p_t = (int)op[3].getDoubleValue(context);
				    int type = (int)op[4].getDoubleValue(context);
				    // NaN unless the array has two dimensions, both column indexes pass the check
				    // against the second dimension, and type is 0.
				    if(arr == null || arr.getDimensions().Length != 2 || arr.getDimensions()[1]< p_x || arr.getDimensions()[1] < p_t || type != 0)
				    {
					    res = double.NaN;
				    }
				    else
				    {
					    // Rows are scanned in order: res takes each row's t value, and the scan
					    // stops at the first row whose x value reaches dist. With rows (0, 0),
					    // (10, 5), (20, 9), p_x 0, p_t 1 and dist 12, rows 0 and 1 fall short and
					    // row 2 stops the scan with 9; when no row reaches dist the last row's t
					    // is returned.
					    for(int i=0;i<arr.getDimensions()[0]; i ++)
					    {
						    // A negative getIndex result for either cell ends the scan with NaN.
						    if(arr.getIndex(new int[2] { i, p_x})<0)
						    {
							    res = double.NaN;
								    break;
						    }
						    int idx = arr.getIndex(new int[2] {i, p_t});
						    if ( idx < 0 )
						    {
								    res = double.NaN;
								    break;
						    }
						    res = arr.getElementAt(idx, context).getDoubleValue(context);

						    if (arr.getElementAt(arr.getIndex(new int[2] { i, p_x}), context).getDoubleValue(context) >= dist)
							    break;
					    }

				    }
				    return new ValueElement(res);
			    })		};
        }
        /// <summary>
        /// Maps one token to a new element, using the previous element to tell whether an operand
        /// or an operator is expected. Number and String tokens become ValueElement values; other
        /// text is matched against _operators, trying one-operand entries and variable patterns
        /// only where an operand is expected, then the first entry whose name equals the token,
        /// then the unknown-operator pattern. Returns null for unmatched text, which parseInfix
        /// reports as UnknowOperator; index may be moved back, so the caller must use the updated
        /// value.
        /// </summary>
        protected MathElement getMathElementFromToken(String s, ref int index, ref ParsingMoment moment, MathElement previous, int previousIndex)
        {
            MathElement me = null;
            bool espace = true;
            // espace stays true when the previous element is an operand: a value, a variable or a
            // closing block. At the start, after an operator, after an opening block or after a
            // comma an operand is expected and it becomes false.
            if(previous == null || previous is Operator || (previous.getMathInfo() is BlockInfo && ((BlockInfo)previous.getMathInfo()).getBeginElement() == previous) || previous.getMathInfo() is SeparatorInfo)
            {
                espace = false;
            }

			// After an operand, a number token with a leading minus is a binary minus: index goes
			// back to just after the '-' so the digits are read again as the next token. For an
			// operand at 0, a space, then -2, the token ends at index 4 and index is reset to 3,
			// pointing at the 2.
			if (espace && moment == MathParser.ParsingMoment.Number && s [0] == '-') {
				index = index - s.Length + 1;
				s = "-";
				moment = MathParser.ParsingMoment.Operator;
			}
            if (moment == ParsingMoment.Number)
            {
                // StringUtilities.getDoubleValue reads the numeric text, a leading minus included.
                me = new ValueElement(StringUtilities.getDoubleValue(s));
                if (me != null && this._addPositionToMathInfo)
                {
                    ((_MathElementWithPosition)me).setPosition(previousIndex, index);
                }
            }
            else if (moment == ParsingMoment.String)
            {
                me = new ValueElement(s);
                if (me != null && _addPositionToMathInfo) ((_MathElementWithPosition)me).setPosition(previousIndex, index);
            }
            else
            {
                if (!espace)
                {
                    // Where an operand is expected, an entry with this name taking at most one
                    // operand wins, so - here is unary negation even though binary - comes first
                    // in the list.
                    for (int i = 0; i < _operators.Count; i++)
                    {
                        if (_operators[i].getName() == s && (_operators[i] is OperatorInfo) && ((OperatorInfo)_operators[i]).getMaxOperandsCount()==1) // opérateur simple ( - devant ) avant Variable... en priorité
                        {
                            me = _operators[i].getNewElement();
                            if (me != null && _addPositionToMathInfo)
                            {
                                ((_MathElementWithPosition)me).setPosition(previousIndex, index);
                            }
                            break;
                        }
                    }

                    if (me == null)
                    {
                        // Next come variable patterns: the first VariableInfo that accepts the
                        // token gives its real name, and an element already stored under that name
                        // in _variables is reused, so one name maps to one element across the
                        // expression; with positions on, a new element is created and replaces the
                        // stored one.
                        for (int i = 0; i < _operators.Count; i++)
                        {
                            if (_operators[i] is VariableInfo)
                            {
                                VariableInfo opi = (VariableInfo)_operators[i];
                                if (opi.isValidVariableName(s, 0, s.Length))
                                {
                                    String varname = opi.getRealVariableName(s);
                                    if (_addPositionToMathInfo || (!_variables.TryGetValue(varname, out me)))
                                    {
                                        _variables[varname] = me = opi.getNewElement(s);

                                        if (me != null && _addPositionToMathInfo)
                                        {
                                            ((_MathElementWithPosition)me).setPosition(previousIndex, index);
                                        }
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                // Otherwise the first entry whose isNameEquals accepts the token is used; after an
                // operand this is the only lookup, so two-operand forms are chosen by list order.
                if (me == null)
                {
                    for (int i = 0; i < _operators.Count; i++)
                    {
                        if (_operators[i].isNameEquals(s) && me == null)
                        {
                            me = _operators[i].getNewElement();
                            if (me != null && _addPositionToMathInfo)
                            {
                                ((_MathElementWithPosition)me).setPosition(previousIndex, index);
                            }
                            break;
                        }
                    }
                    // unknown operator pattern
                    if (me == null && _allowUnknownOperators)
                    {
                        if (UnknownOperatorInfo.Default.isNameEquals(s))
                        {
                            me = new UnknownOperatorInfo(s).getNewElement();
                            if (me != null && _addPositionToMathInfo)
                            {
                                ((_MathElementWithPosition)me).setPosition(previousIndex, index);
                            }
                        }
                    }
                }
            }
            return me;
        }

        /// <summary>
        /// Returns the opening-block element an operator must be followed by when it takes operands
        /// (a minimum above 0 or a variable count). parseInfix compares it with the next element,
        /// and on a closing block uses it to find the operator that owns the block; values, blocks
        /// and separators give null.
        /// </summary>
        protected MathElement GetOperatorBlock(MathElement me)
        {
            if (me != null && (me.getMathInfo() is OperatorInfo))
            {
                if (me.getMathInfo().isVariableOperands() || me.getMathInfo().getMinOperandsCount() > 0)
                {
                    return ((OperatorInfo)me.getMathInfo()).getBeginBlockElement();
                }
            }
            return null;
        }

        /// <summary>
        /// Central error path: with throwParseErrors off it returns null, and every caller passes
        /// that null out of parseInfix.
        /// </summary>
        protected MathElement throwParseException(String token, int beginIndex, int endIndex, ParsingMoment moment, ParsingException.ParsingErrorType type, MathInfo info)
        {
            if (!throwParseErrors) return null;
            throw new ParsingException(token, beginIndex, endIndex, moment, type, info);
        }

        /*
        Transfert vers la pile 'operator' a l'aide de la pile declarative, les operateurs de plus forte
        priorité que ceux dans la pile 'declared'
        Retourne null si erreur
        */
        protected MathElement TreatOperator(Stack<MathElement> stack, Stack<MathElement> stackOut, int max)
        {
            // Only the top of the declared stack is handled; an Operator is popped and completed,
            // anything else is left in place.
            MathElement me = stack.Peek();
            if (me is Operator)
            {
                stack.Pop();
                Operator ope = (Operator)me;
                // max is the argument count found when a block closes, or -1 when an operator is
                // completed by priority; a known count below the minimum is a MissingParameters
                // error.
                if (max >= 0 && max < ope.getMathInfo().getMinOperandsCount())
                {
                    return throwParseException(ope.getMathInfo().getName(), _prevIndex, _curIndex, ParsingMoment.None, ParsingException.ParsingErrorType.MissingParameters, ope.getMathInfo());
                }

                int count = ope.getMathInfo().getMinOperandsCount();

                // Variable-count operators need a closing block: they fail on a priority
                // completion (max -1), fail when max exceeds a bounded maximum, and otherwise take
                // exactly max operands, an unbounded maximum being -1.
                if (ope.getMathInfo().isVariableOperands())
                {
                    if (max < 0)
                    {
                        return throwParseException(ope.getMathInfo().getName(), _prevIndex, _curIndex, ParsingMoment.None, ParsingException.ParsingErrorType.MissingParameters, ope.getMathInfo());
                    }
                    if (ope.getMathInfo().getMaxOperandsCount() == -1)
                    {
                        count = max;
                    }
                    else if (ope.getMathInfo().getMaxOperandsCount() < max)
                    {
                        return throwParseException(ope.getMathInfo().getName(), _prevIndex, _curIndex, ParsingMoment.None, ParsingException.ParsingErrorType.MissingParameters, ope.getMathInfo());
                    }

                    count = max;
                }
                // An operator whose operands are already set goes back to the output stack
                // unchanged.
                if (ope.getOperands() == null)
                {
                    // A zero-minimum operator whose block gave one argument slot but left nothing
                    // on the output stack gets an empty operand array instead of a
                    // MissingParameters error.
                    if(ope.getMathInfo().getMinOperandsCount()==0 && count==1 && max==1 && stackOut.Count==0)
                    {
                        ope.setOperands(new MathElement[0]);
                    }
                    else
                    {
                        MathElement[] meo = new MathElement[count];

                        // Operands are popped right to left so meo[0] is the leftmost; for 2 - 1
                        // the stack holds 2 under 1 and the operands become [2, 1]. Running out of
                        // operands is a MissingParameters error.
                        for (int k = count - 1; k >= 0; k--)
                        {
                            if (stackOut.Count == 0)
                            {
                                return throwParseException(ope.getMathInfo().getName(), _prevIndex, _curIndex, ParsingMoment.None, ParsingException.ParsingErrorType.MissingParameters, ope.getMathInfo());
                            }
                            meo[k] = stackOut.Pop();
                        }
                        ope.setOperands(meo);
                    }
                }
                // The completed operator becomes one operand on the output stack, ready for an
                // enclosing operator.
                stackOut.Push(ope);
                return me;
            }
            if (me.getMathInfo() is SeparatorInfo)
            {
                return me;
            }
            // An opener still declared here was never closed, so the error is BeginBlock.
            if (me.getMathInfo() is BlockInfo)
            {
                return throwParseException(me.getMathInfo().getName(), _prevIndex, _curIndex, ParsingMoment.None, ParsingException.ParsingErrorType.BeginBlock, me.getMathInfo());
            }
            return throwParseException(me.getMathInfo().getName(), _prevIndex, _curIndex, ParsingMoment.None, ParsingException.ParsingErrorType.MissingParameters, me.getMathInfo());
        }
        /// <summary>
        /// Parses infix text from index with a new, empty variable dictionary.
        /// </summary>
        public MathElement parseInfix(String str, int index)
        {
            return parseInfix(str, index, new Dictionary<String, MathElement>());
        }
        /// <summary>
        /// Seeds the variable dictionary with existing VariableElement objects, keyed by the real
        /// name their VariableInfo derives, so matching names in the text reuse them instead of
        /// creating new elements, unless positions are recorded.
        /// </summary>
        public MathElement parseInfix(String str, int index, IEnumerable<VariableElement> variables)
        {
            Dictionary<String, MathElement> vars = new Dictionary<string, MathElement>();
            foreach(VariableElement ve in variables)
            {
                vars[((VariableInfo)ve.getMathInfo()).getRealVariableName(ve.getName())] = ve;
            }
            return parseInfix(str, index, vars);
        }
        /// <summary>
        /// Shunting-yard parse returning one tree, an ArrayValueElement when several top-level
        /// results remain, or null for null text or a suppressed error. Each open block gets its
        /// own pair of stacks: stackOut holds finished operands and stackDeclared pending
        /// operators, commas and the opener. For 1+2*3 the * outranks + and is pushed above it, so
        /// the final pass builds +(1, *(2, 3)), worth 7.
        /// </summary>
        public MathElement parseInfix(String str, int index, Dictionary<String, MathElement> variables)
        {
            if (str == null)
            {
                return null;
            }
            // The given dictionary is kept and filled, so variables created by this parse end up
            // in the caller's object.
            _variables = variables;
            if (_variables == null)
            {
                _variables = new Dictionary<String, MathElement>();
            }
            // Stacks of stacks: the top pair always belongs to the innermost open block.
            Stack<Stack<MathElement>> stackOutStack = new Stack<Stack<MathElement>>();
            Stack<Stack<MathElement>> stackDeclaredStack = new Stack<Stack<MathElement>>();

            Stack<MathElement> stackOut = new Stack<MathElement>();
            Stack<MathElement> stackDeclared = new Stack<MathElement>();
            stackOutStack.Push(stackOut);
            stackDeclaredStack.Push(stackDeclared);

            String token = null;
            MathElement me = null;
            MathElement previousME = null;
            int previousIndex = 0;

            ParsingMoment moment;

            while ((token = getNextToken(str, ref index, out moment)) != null)
            {
                me = getMathElementFromToken(token, ref index, ref moment, previousME, previousIndex);
                _curIndex = index;
                _prevIndex = previousIndex;
                _moment = moment;
                // An operator that needs a block must be followed directly by that block's opener:
                // sqrt 4 fails with BeginBlock while sqrt(4) parses.
                if (GetOperatorBlock(previousME) != null && (GetOperatorBlock(previousME) != me))
                {
                    return throwParseException(token, previousIndex, index, moment, ParsingException.ParsingErrorType.BeginBlock, previousME.getMathInfo());
                }
                // Values and variables are finished operands.
                if (me is ValueElement || me is MathElementVariable)
                {
                    stackOut.Push(me);
                }
                else if (me is NoValueElement)
                {
                    if (me.getMathInfo() is BlockInfo)
                    {
                        BlockInfo bi = (BlockInfo)me.getMathInfo();
                        MathElement topDeclaredOutStack = null;
                        // Opening a block: when the declared top is the operator owning this
                        // block, as max in max(1, 2), it moves into the new level beneath the
                        // opener, so the closing token finds it right after the opener.
                        if (bi.getBeginElement() == me)
                        {
                            if (stackDeclared.Count > 0)
                            {
                                topDeclaredOutStack = stackDeclared.Peek();
                                if (topDeclaredOutStack.getMathInfo() is OperatorInfo && ((OperatorInfo)topDeclaredOutStack.getMathInfo()).getBeginBlockElement() == me)
                                {
                                    stackDeclared.Pop();
                                }
                                else
                                {
                                    topDeclaredOutStack = null;
                                }
                            }
                            stackDeclaredStack.Push(stackDeclared = new Stack<MathElement>());
                            stackOutStack.Push(stackOut = new Stack<MathElement>());

                            if (topDeclaredOutStack != null)
                            {
                                stackDeclared.Push(topDeclaredOutStack);
                            }
                            stackDeclared.Push(me);
                        }
                        else
                        {
                            // Closing a block: pending operators are completed and commas counted
                            // until the opener is on top. For max(1, 2) one comma is counted, and
                            // the owning max is then completed with countComma + 1 = 2 operands.
                            int countComma = 0;
                            while (stackDeclared.Count == 0 || stackDeclared.Peek() != bi.getBeginElement())
                            {
                                if (stackDeclared.Count == 0)
                                {
                                    return throwParseException(token, previousIndex, index, moment, ParsingException.ParsingErrorType.BeginBlock, bi);
                                }
                                if (stackDeclared.Peek().getMathInfo() is SeparatorInfo)
                                {
                                    stackDeclared.Pop();
                                    countComma++;
                                }
                                else
                                {
                                    if (TreatOperator(stackDeclared, stackOut, -1) == null)
                                    {
                                        return null;
                                    }
                                }
                                if (stackDeclared.Count == 0)
                                {
                                    return throwParseException(token, previousIndex, index, moment, ParsingException.ParsingErrorType.BeginBlock, bi);
                                }
                            }
                            stackDeclared.Pop();

                            if(stackDeclared.Count>0 && GetOperatorBlock(stackDeclared.Peek()) == bi.getBeginElement())
                            {
                                // A closing token right after the opener means no arguments:
                                // countComma -1 hands TreatOperator a count of 0.
                                if (countComma == 0 && previousME == bi.getBeginElement())
                                {
                                    countComma = -1; // no element
                                }
                                if (TreatOperator(stackDeclared, stackOut, countComma+1) == null)
                                {
                                    return null;
                                }
                            }
                            else if(countComma>0)
                            {
                                MathElement[] arrmi = new MathElement[countComma + 1];
                                for(int i=0;i< countComma+1; i ++)
                                {
                                    arrmi[arrmi.Length - i- 1] = stackOut.Pop();
                                }
                                ArrayValueElement av = new ArrayValueElement(arrmi);
                                stackOut.Push(av);
                            }

                            // What is left on the inner level moves to the outer stacks;
                            // Stack.ToArray lists the top item first and the items are pushed in
                            // that order, and a closed block normally leaves one result.
                            MathElement[] vals = stackOutStack.Pop().ToArray();
                            stackOut = stackOutStack.Peek();
                            for (int i = 0; i < vals.Length; i++)
                            {
                                stackOut.Push(vals[i]);
                            }
                            MathElement[] vals2 = stackDeclaredStack.Pop().ToArray();
                            stackDeclared = stackDeclaredStack.Peek();
                            for (int i = 0; i < vals2.Length; i++)
                            {
                                stackDeclared.Push(vals2[i]);
                            }
                        }
                    }
                    else if (me.getMathInfo() is SeparatorInfo)
                    {
                        // A comma first completes pending operators back to the previous comma or
                        // the enclosing opener, then is pushed as the marker the closing block
                        // counts.
                        while ((stackDeclared.Count > 0) && me.getMathInfo().getPriority() > stackDeclared.Peek().getMathInfo().getPriority() && (!(stackDeclared.Peek().getMathInfo() is SeparatorInfo)) && (!(stackDeclared.Peek().getMathInfo() is BlockInfo)))
                        {
                            if (TreatOperator(stackDeclared, stackOut, -1) == null)
                            {
                                return null;
                            }
                        }
                        stackDeclared.Push(me);
                    }
                }
                else if (me is Operator)
                {
                    // Pending operators of equal or higher priority are completed before this one
                    // is pushed, which groups equal priorities to the left; a comma stops the
                    // loop.
                    while ((stackDeclared.Count > 0) && me.getMathInfo().getPriority() <= stackDeclared.Peek().getMathInfo().getPriority() && (!(stackDeclared.Peek().getMathInfo() is SeparatorInfo)))
                    {
                        if (TreatOperator(stackDeclared, stackOut, -1) == null)
                        {
                            return null;
                        }
                    }
                    stackDeclared.Push(me);
                }
                else if (me == null)
                {
                    // A token that no entry recognised.
                    return throwParseException(token, previousIndex, index, moment, ParsingException.ParsingErrorType.UnknowOperator, null);
                }
                previousME = me;
                previousIndex = index;
            }

            // End of text: remaining operators are completed and leftover commas dropped; an
            // unclosed opener makes TreatOperator raise BeginBlock.
            while (stackDeclared.Count > 0)
            {
                if (stackDeclared.Peek().getMathInfo() is SeparatorInfo)
                {
                    stackDeclared.Pop();
                }
                else if (TreatOperator(stackDeclared, stackOut, -1) == null)
                {
                    return null;
                }
            }
            // Several top-level results, as from 1, 2, come back as an array in source order,
            // because res is filled from its last slot down while the stack is popped.
            if (stackOut.Count == 1)
            {
                return stackOut.Pop();
            }
            MathElement[] res = new MathElement[stackOut.Count];
            while (stackOut.Count > 0)
            {
                res[stackOut.Count - 1] = stackOut.Peek();
                stackOut.Pop();
            }
            return new ArrayValueElement(res);
        }

        /// <summary>
        /// Parses RPN text from index 0 with a new variable dictionary and no context.
        /// </summary>
        public MathElement parseRpn(String str)
        {
            return parseRpn(str, 0, null, null);
        }
        /// <summary>
        /// Single-stack RPN parse: values and variables are pushed, and each operator pops its
        /// operands, a variable-operand operator first popping its count, read with the given
        /// context. For "3 4 +" the result is the + operator over [3, 4]. Unrecognised tokens are
        /// skipped, popping an empty stack throws InvalidOperationException rather than a
        /// ParsingException, and several leftover items come back as an array in order.
        /// </summary>
        public MathElement parseRpn(String str, int index, Dictionary<String, MathElement> variables, IContext context)
        {
            Stack<MathElement> stackOut = new Stack<MathElement>();
            _variables = variables;
            if(_variables == null)
            {
                _variables = new Dictionary<String, MathElement>();
            }

            String token = null;
            MathElement me = null;
            ParsingMoment moment;

            while ((token = getNextToken(str, ref index, out moment)) != null)
            {
                // No previous element is passed, so every token is looked up as if an operand were
                // expected, trying one-operand entries and variable patterns first.
                me = getMathElementFromToken(token, ref index, ref moment, null, -1);
                if (me is ValueElement || me is MathElementVariable)
                {
                    stackOut.Push(me);
                }
                else if (me is Operator)
                {
                    Operator ope = (Operator)me;
                    int count = 0;
                    if (ope.getMathInfo().isVariableOperands())
                    {
                        count = (int)stackOut.Pop().getDoubleValue(context);
                    }
                    else
                    {
                        count = ope.getMathInfo().getMinOperandsCount();
                    }
                    MathElement[] elms = new MathElement[count];
                    for (int i = 0; i < count; i++)
                    {
                        elms[count - i - 1] = stackOut.Pop();
                    }
                    ope.setOperands(elms);
                    stackOut.Push(ope);
                }
            }

            if (stackOut.Count == 1)
            {
                return stackOut.Pop();
            }
            MathElement[] res = new MathElement[stackOut.Count];
            while(stackOut.Count>0)
            {
                res[stackOut.Count - 1] = stackOut.Peek();
                stackOut.Pop();
            }
            return new ArrayValueElement(res);
        }
        /// <summary>
        /// Prints with no translations, "arr" as the array operator and no context.
        /// </summary>
        public String printRpn(MathElement me)
        {
            return printRpn(me, null, "arr", null);
        }
        /// <summary>
        /// Writes the tree in the form parseRpn reads: operands first, then the count for a
        /// variable-operand operator, then the name, so max(1, 2, 3) becomes "1 2 3 3 max". Arrays
        /// print their elements, their length and arrayoperator. A trad entry replaces the text of
        /// the element passed in; nested calls use the one-argument overload, so trad,
        /// arrayoperator and context apply at the top level only.
        /// </summary>
        public String printRpn(MathElement me, Dictionary <MathInfo, String> trad, String arrayoperator, IContext context)
        {
            String res = null;
            if (trad != null)
            {
                if(me.getMathInfo() != null && trad.TryGetValue(me.getMathInfo(), out res))
                {
                    return res;
                }
            }
            if (me is ArrayValueElement)
            {
                res = String.Empty;
                foreach(MathElement ma in ((ArrayValueElement)me).getElements(context))
                {
                    res += printRpn(ma) + " ";
                }


                // Each element ends with a space and so does the array suffix, so array output
                // carries a trailing space.
                return res + ((ArrayValueElement)me).getLength(context) + " " + arrayoperator+" ";
            }
            else if (me is MathElementVariable)
            {
                return ((MathElementVariable)me).getName();
            }
            else if (me is ValueElement)
            {
                if (me.hasDoubleValue(context))
                {
                    // Numbers use the invariant culture so the decimal point is always '.'.
                    return me.getDoubleValue(context).ToString(CultureInfo.InvariantCulture.NumberFormat);
                }
                else
                {
                    return me.getStringValue(context).ToString();
                }
            }
            else if (me is Operator)
            {
                 res = String.Empty;
                foreach (MathElement arg in ((Operator)me).getOperands())
                {
                    res += printRpn(arg) + " ";
                }
                
                if (me.getMathInfo().isVariableOperands()) // RPN_OPERATOR
                {
                    res = res + ((Operator)me).getOperands().Length + " ";
                }
                res += me.getMathInfo().getName();
                return res;
            }

            return String.Empty;
        }
        /// <summary>
        /// Used by findOperator: a VariableInfo decides through operatorCanBeginWith, and any other
        /// entry matches only when its name is strictly longer than the prefix and starts with it.
        /// </summary>
        protected bool operatorBeginsWith(MathInfo me, String str, int index, int length)
        {
            if (me is VariableInfo)
            {
                VariableInfo vi = me as VariableInfo;
                if (vi.operatorCanBeginWith(str, index, length))
                {
                    return true;
                }
            }
            // on teste pas l'égalité, sinon exec <infile.pl  => getNextToken exec et < car exec trouvé et il n'y a pas plus long
            else if (me.getName().Length > length && me.isNameStartsWith(str, index, length))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns the first entry that could still extend the text of the given length at index,
        /// or null.
        /// </summary>
        protected MathInfo findOperator(String str, int index, int length)
        {
            for (int i = 0; i < _operators.Count; i++)
            {
                if (operatorBeginsWith(_operators[i], str, index, length))
                {
                    return _operators[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Characters that separate tokens outside strings.
        /// </summary>
        protected bool isBlank(char c)
        {
            return (c == ' ' || c == '\t' || c == '\r' || c == '\n');
        }

        /**
         * retourne le prochain token à utiliser
         * fixe en sortie index au debut du nouveau token
         * 
         * caractère $ : on récupère les caractere suivant si operateur on récupère tout le nom de l'opérateur dans le token
         * caractere $, hors operateur donne un $ en retour
         * caractère " ou ' on récupère jusqu'à caractère " ou ' avec échappement qui enleve le \
         * @param str
         * @param index fixe l'index en sortie sur l'index du token retourné
         * @return null si pas de token trouvé
         */
        protected string getNextToken(string str, ref int index, out ParsingMoment moment)
        {
            String token = null;
            // atGuillemet remembers which quote opened the string.
            char atGuillemet = ' ';
            moment = ParsingMoment.None;

            int sz = str.Length;
            int i = index;
            // Scanning starts at index, and index itself only moves past leading blanks, so when
            // the loop ends the token spans from index up to i.
            for (; i < sz; i++)
            {
                char c = str[i];
                // The character after a backslash stays in the string whatever it is.
                if (moment == ParsingMoment.StringEscape)
                {
                    moment = ParsingMoment.String;
                    continue;
                }
                // A quote opens a string only from the None state.
                // Inside a string, only the same quote character that opened it closes it, so
                // "it's" keeps its apostrophe. A quote met inside a number or operator ends that
                // token.
                if (c == '\"' || c == '\'')
                {
                    // A character right after a backslash, a quote included, is kept in the
                    // string and the escape flag goes back to String before reaching here.
                    if (moment == ParsingMoment.StringEscape || moment == ParsingMoment.None)
                    {
                        moment = ParsingMoment.String;
                        atGuillemet = c;
                        continue;
                    }
                    else if (moment == ParsingMoment.String)
                    {
                        if (c == atGuillemet)
                        {
                            break;
                        }
                        continue;
                    }
                    break;
                }
                else if (moment != ParsingMoment.String && moment!=ParsingMoment.Operator && isBlank(c))
                {
                    // Leading blanks are skipped by moving index, and a blank after a number or a
                    // pending minus ends the token; blanks met while reading an operator name are
                    // left to the name-extension test below.
                    if (moment == ParsingMoment.None)
                    {
                        index = i + 1; //on avance 
                        continue;
                    }
                    break;
                }
                else if (moment == ParsingMoment.String && c == '\\') // caractère d'echappement
                {
                    moment = ParsingMoment.StringEscape;
                    continue;
                }
                else if (moment != ParsingMoment.String && moment != ParsingMoment.Operator && c == '-')
                {
					// A first '-' may start a negative number; a second '-' in a row makes it an
					// operator.
					if(moment == ParsingMoment.Minus) {
						moment = ParsingMoment.Operator;
					} else {
						moment = ParsingMoment.Minus;
					}
					continue;
                }
                else if (moment == ParsingMoment.None || moment == ParsingMoment.Number || moment== ParsingMoment.Minus)
                {
                    // Digits and '.' start or extend a number, also right after a single '-', so
                    // -2.5 is one Number token.
                    if (c >= '0' && c <= '9' || c == '.')
                    {
                        moment = ParsingMoment.Number;
                        continue;
                    }
                }
                // Any other character starts an operator name, ends a number, or turns a pending
                // '-' into the first character of an operator.
                if (moment == ParsingMoment.None)
                {
                    moment = ParsingMoment.Operator;
                }
                else if (moment == ParsingMoment.Number)
                {
                    break;
                }
                else if (moment == ParsingMoment.Minus)
                {
                    moment = ParsingMoment.Operator;
                }

                // Operator names are read greedily: the scan goes on while some entry has a
                // strictly longer name beginning with the text read so far. When none does, i
                // moves past this character and the loop ends; the resolution below trims back to
                // a real name.
                if (moment == ParsingMoment.Operator)
                { // operateurs simples ( -x + x-x : si 
                    bool isok = true;
                    bool isVariable = false;
                    for (int j = 0; j < _operators.Count; j++)
                    {
                        // A variable pattern that can begin with the text keeps the scan going
                        // until the text contains that variable's block opener and ends with its
                        // closer, which completes the token.
                        if (_operators[j] is VariableInfo)
                        {
                            VariableInfo vi = ((_operators[j] as VariableInfo));
                            if (!vi.operatorCanBeginWith(str, index, i + 1 - index))
                            {
                                continue;
                            }
                            isok = false; // on vérifie pas la priorité s'il s'agit d'variable
                            if (vi.getBlockInfo() != null && 
                                str.IndexOf(vi.getBlockInfo().getBegin(), index, i + 1-index, StringComparison.OrdinalIgnoreCase)>=0 &&
                                str.IndexOf(vi.getBlockInfo().getEnd(), i - vi.getBlockInfo().getEnd().Length + 1, vi.getBlockInfo().getEnd().Length)>=0)
                            {
                                isok = true;
                                isVariable = true;
                                break;
                            }
                            continue;
                        }
                        if (_operators[j].getName().Length > (i + 1 - index) && _operators[j].isNameStartsWith(str, index, (i + 1 - index)))
                        {
                            isok = false;
                        }
                    }
                    // test unknown operator
                    if(isok && !isVariable && _allowUnknownOperators && UnknownOperatorInfo.Default.isNameStartsWith(str, index, i + 1 - index))
                    {
                        // An unknown-operator pattern that could still grow also keeps the scan
                        // going.
                        isok = false;
                    }

                    if (isok)
                    {
                        i++;
                        break;
                    }
                }
            }
            if (i >= index)
            {
                // For names, the candidate text is shortened one character at a time until it
                // equals an entry's name, is accepted by a VariableInfo, or matches the
                // unknown-operator pattern. For 1>2 the scan from '>' reaches ">2", no name
                // matches, and one step back gives ">" with i at 2, so the digit is read next.
                if (moment == ParsingMoment.Minus || moment == ParsingMoment.Operator)
                {
                    int old_i = i;
                    while (token == null && i >= index)
                    {
                        String sub = str.Substring(index, i - index);
                        for (int j = 0; j < _operators.Count; j++)
                        {
                            if (_operators[j] is VariableInfo)
                            {
                                if (!(_operators[j] as VariableInfo).isValidVariableName(sub, 0, sub.Length))
                                {
                                    continue;
                                }
                                token = sub;
                                break;
                            }
                            if (_operators[j].isNameEquals(sub))
                            {
                                token = sub;
                                break;
                            }
                        }
                        // operator unknown
                        if(token == null && _allowUnknownOperators && UnknownOperatorInfo.Default.isNameEquals(sub))
                        {
                            token = sub;
                            break;
                        }
                        if(token == null) {
                            i --;
                        }
                    }
                    // ${a} est accepté $$a=3: $$a retourné,
                    // donc on vérifie
                    if (token == null)
                    {
                        // When no prefix names anything, the text after its first character, up to
                        // where the scan stopped, is returned and index is left at that stop.
                        token = str.Substring(index + 1, (old_i - index) - 1);
                        i = old_i;
                    }
                }
                else if (moment == ParsingMoment.String)
                {
                    // ""  "abcd"
                    token = str.Substring(index + 1, (i - index) - 1);
                    // A string token is the text between the quotes as it stands, and i moves past
                    // the closing quote; an unterminated string runs to the end of the text.
                    i++;
                }
                else if (moment == ParsingMoment.Number)
                {
                    // Number tokens include a leading minus when one was read.
                    token = str.Substring(index, i - index);
                }
            }
            // index now points just past the token, where the next call starts; null means only
            // blanks or nothing were left.
            index = i;
            return token;
        }

        /**
 * Récupère les variables utilisées dans une operation donnée
 *
 * @param me
 * @return
 */
        public bool hasVariable(MathElement me, IContext context)
        {
            // No dictionary is passed, so the search stops at the first variable found.
            return getVariables(me, context, null); // dans  cette version les dictionnaires de resultats sont une hash simple...
        }
        /// <summary>
        /// Searches a tree for operators whose MathInfo is of type TT, descending into array
        /// elements and operator operands. With a null list it returns true at the first hit; with
        /// a list it adds every hit, children before their parent, and returns whether any was
        /// found.
        /// </summary>
        public bool getByOperatorType<TT>(MathElement me, IContext context, List<Operator> list) where TT : MathInfo
        {
            bool find = false;

            MathElement[] operands = null;
            if ((me is ArrayValueElement))
            {
                operands = (me as ArrayValueElement).getElements(context);
            }
            if ((me is Operator))
            {
                if (null == list && me.getMathInfo() is TT) return true;
                operands = (me as Operator).getOperands();
            }
            if (operands != null)
            {
                for (int j = 0; j < operands.Length; j++)
                {
                    if (getByOperatorType<TT>(operands[j], context ,list))
                    {
                        find = true;
                        if (list == null)
                        {
                            break;
                        }
                    }
                }
            }

            if ((me is Operator) && ((me as Operator).getMathInfo() is TT))
            {
                if (list != null) list.Add(me as Operator);
                return true;
            }
            return find;
        }

        /// <summary>
        /// True when any operator in the tree, arrays included, has the given name compared with
        /// case-sensitive ==; the search returns at the first hit.
        /// </summary>
        public bool hasOperator(MathElement me, IContext context, String toFind)
        {
            bool find = false;

            MathElement[] operands = null;
            if ((me is ArrayValueElement))
            {
                operands = (me as ArrayValueElement).getElements(context);
            }
            if ((me is Operator))
            {
                if (me.getMathInfo().getName()==toFind) return true;
                operands = (me as Operator).getOperands();
            }
            if (operands != null)
            {
                for (int j = 0; j < operands.Length; j++)
                {
                    if (hasOperator(operands[j], context, toFind))
                    {
                        return true;
                    }
                }
            }

            if ((me is Operator) && ((me as Operator).getMathInfo().getName()==toFind))
            {
                return true;
            }
            return find;
        }

        /// <summary>
        /// Collects every node of type T, arrays and operators included, children first and then
        /// the node itself; with a null list it only reports whether one exists.
        /// </summary>
        public bool getElements<T>(MathElement me, IContext context, List<T>  list)
        {
            bool find = false;

            MathElement[] operands = null;
            if ((me is ArrayValueElement))
            {
                operands = (me as ArrayValueElement).getElements(context);
            }
            if ((me is Operator))
            {
                operands = (me as Operator).getOperands();
            }
            if (operands != null)
            {
                for (int j = 0; j < operands.Length; j++)
                {
                    if (getElements<T>(operands[j], context, list))
                    {
                        find = true;
                        if (list == null)
                        {
                            break;
                        }
                    }
                }
            }

            if (me is T)
            {
                if (list != null) list.Add((T)(object)me);
                return true;
            }
            return find;
        }
        /// <summary>
        /// Collects variables by real name; a variable is a leaf and its value is not searched, and
        /// when several elements share a real name the last one visited stays in the dictionary.
        /// </summary>
        public bool getVariables(MathElement me, IContext context, Dictionary<String, MathElementVariable> dic)
        {
            bool find = false;
            if (me is MathElementVariable)
            {
                if (dic != null) dic[(me as MathElementVariable).getRealName()] = (MathElementVariable)me;
                return true;
            }
            MathElement[] operands = null;
            if ((me is ArrayValueElement))
            {
                operands = (me as ArrayValueElement).getElements(context);
            }
            if ((me is Operator))
            {
                operands = (me as Operator).getOperands();
            }
            if (operands != null)
            {
                for (int j = 0; j < operands.Length; j++)
                {
                    if (getVariables(operands[j], context, dic))
                    {
                        find = true;
                        if (dic == null)
                        {
                            break;
                        }
                    }
                }
            }
            return find;
        }

        /// <summary>
        /// Creates the parenthesis pair once, keeps it in a static field and returns the same
        /// opener on every later call, so every default infix list shares it. The closing block is
        /// built with pi as its opener and not kept here; the infix list reaches it through
        /// getEndBlockInfo.
        /// </summary>
        public static BlockInfo getParenthesisBlockInfo()
        {
            if (_parenthesisBlockInfo == null)
            { 
                BlockInfo pi = new BlockInfo("(");
                new BlockInfo(")", pi);
                _parenthesisBlockInfo = pi;
            }
            return _parenthesisBlockInfo;
        }

        // ArrayValueElement.join_mode = 0 is JSON, 1=TSV, 2=NO_EMPTY 
        protected static bool join(double type, String separator, ArrayValueElement array, IContext context, StringBuilder sb)
        {
            // Appends array elements to sb under the same rules as the infix join operator: nested
            // arrays recurse with the same separator, numbers go through printFloatString, strings
            // are quoted and escaped in mode 0 or trimmed and copied from mode 1 up, and with bit
            // 2 set an element that wrote nothing takes back its separator. A null or empty array
            // writes nothing and returns false, and the separator list starts over for each nested
            // array.
            String[] multiSeps = null;
            if (separator.IndexOf((char)0xC) >= 0)
            {
                multiSeps = separator.Split((char)0xC);
            }
            int multiSepIdx = 0;
            MathElement[] elements = array.getElements(context);
            if(elements == null || elements.Length == 0)
            {
                return false;
            }

            String currentSep = null;
            int beforeSepSz = 0;
            for (int j = 0; j < elements.Length; j++)
            {
                if(j>0)
                {
                    if(multiSeps != null)
                    {
                        sb.Append(currentSep = multiSeps[multiSepIdx]);
                        if((multiSepIdx + 1) < multiSeps.Length)
                        {
                            multiSepIdx ++;
                        }
                    }
                    else
                    {
                        sb.Append(currentSep = separator);
                    }

                }
                beforeSepSz = sb.Length;
                if (elements[j].getValue(context) is ArrayValueElement)
                {
                    join(type, separator, elements[j].getValue(context) as ArrayValueElement, context, sb);
                }
                else if (elements[j].hasDoubleValue(context))
                {
                    StringUtilities.printFloatString(sb, elements[j].getDoubleValue(context), CultureInfo.InvariantCulture, "", "", "");
                }
                else if (elements[j].hasStringValue(context))
                {
                    if ((type >= 1) && elements[j].getStringValue(context).Trim().Length>0)
                    {
                        // json element copié au mot près.
                        sb.Append(elements[j].getStringValue(context).Trim());
                    }
                    else if(type == 0)
                    { 
                        sb.Append('\"').Append(StringUtilities.escape(elements[j].getStringValue(context))).Append('\"');
                    }

                }
                // mode = 4 on enleve liste si rien insere mais insere quand meme le separateur derrière
                if( (((int)type & 2) == 2) && currentSep != null && beforeSepSz == sb.Length)
                {
                    // With mode 3, separator "," and elements 1, "", 2, the blank string writes
                    // nothing, its comma is taken out again, and only one comma remains between
                    // the two numbers.
                    sb.Remove(beforeSepSz - currentSep.Length, currentSep.Length);
                }

                  
            }
            return  true;
        }
    }
}
