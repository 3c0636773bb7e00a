/*
 * Describes binary record layouts in a small text format, then uses them to decode files into
 * named values and to encode named values back into bytes. Parse reads the inner file line by line
 * into a list of StructPart blocks. Each block is a sequence of StructElement fields, each with a
 * type letter and a bit length, plus optional in and out condition expressions. Match tries the
 * blocks in declared order against a file and copies the fields of the first block that decodes
 * fully into the caller's dictionary. getFileContent walks the blocks from last to first and
 * encodes the first one whose out condition allows it. Parse must run before the other methods,
 * since they all read the shared _parts list.
 */
using System;
using System.Collections.Generic;
using System.Text;

using com.zalrenex;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public class TemplateFileStructHelper : TemplateFileHelper
    {
        /// <summary>
        /// Parse reads this file's content as UTF-8 layout text; Match uses only its path, in log
        /// messages.
        /// </summary>
        private ConfigFile _innerFile;
        /// <summary>
        /// One field from a layout line "name#&lt;type&gt;&lt;bits&gt;", optionally followed by "="
        /// to mark a size field or ":&lt;n&gt;" for a fixed value. Match and getFileContent handle
        /// the letters 'u', 'i', 'b' and 'f', and Parse stores 's' as 'i'. A length that is not a
        /// multiple of 8 is packed inside bytes.
        /// </summary>
        public class StructElement
        {
            public char _type;
            public string _name;
            public int _length;
            public bool _hasFixedValue;
            /// <summary>
            /// The value the field must decode to in Match and always encodes to in getFileContent;
            /// it is meaningful only when _hasFixedValue is true.
            /// </summary>
            public int _fixedValue;
            /// <summary>
            /// Marks a field holding the count of bytes left after it: Match checks it against the
            /// data, and getFileContent computes it instead of reading the dictionary.
            /// </summary>
            public bool _isSize;
            public string[] _extra;
        }
        /// <summary>
        /// One "{ ... }" block of the layout. It holds its fields in file order, optional
        /// conditions from "[in=...]" and "[out=...]" on the opening line, and a header
        /// "name=value". When the block matches, the header name (_type) receives _value as an
        /// extra dictionary entry.
        /// </summary>
        public class StructPart
        {
            public List<StructElement> _elements = new List<StructElement>();

            /// <summary>
            /// _in gates Match and _out gates getFileContent; each is ignored when the caller
            /// passes no context.
            /// </summary>
            public MathElement _in;
            public MathElement _out;

            public string _type;
            public double _value;

            /// <summary>
            /// Returns the block's size in bits, not bytes, rounded up to whole bytes, so callers
            /// divide by 8. Sub-byte fields are packed together, a byte-multiple field first pads
            /// out any partly used byte, and the total is rounded up at the end. Example: u3, u4,
            /// u16 gives 3, then 7, then 7 + 1 padding = 8, plus 16 = 24 bits, i.e. 3 bytes. Match
            /// and getFileContent follow the same offset rules, so all three must change together.
            /// </summary>
            public int getElementsSize()
            {
                int _innerSize = 0;
                // The bit offset inside the current byte, from 0 to 7.
                int markRest = 0;
                for (int i = 0; i < this._elements.Count; i++)
                {
                    int num = this._elements[i]._length % 8;
                    if (num != 0)
                    {
                        markRest += this._elements[i]._length;
                        _innerSize += this._elements[i]._length;
                        // Reduces markRest modulo 8, so packed fields that fill a byte leave the
                        // offset inside the next byte: u5 then u5 gives 10, reduced to 2.
                        for (; markRest >= 8; markRest -= 8)
                        { }
                    }
                    else
                    {
                        if (markRest > 0)
                        {
                            _innerSize += 8 - markRest;
                            markRest = 0;
                        }
                        _innerSize += this._elements[i]._length;
                    }
                }
                if (_innerSize % 8 != 0)
                    _innerSize += 8 - _innerSize % 8;
                return _innerSize;
            }
        }
        /// <summary>
        /// Blocks in layout order, filled by Parse; Match tries them first to last, getFileContent
        /// last to first.
        /// </summary>
        private List<StructPart> _parts = new List<StructPart>();

        public TemplateFileStructHelper(TemplateFile templateFile, ConfigFile innerFile)
        {
            _templateFile = templateFile;
            _innerFile = innerFile;
        }

        /// <summary>
        /// Reads consecutive "[name=expr]" groups starting at the '[' at firstSub and returns how
        /// many it read. It returns 0 when firstSub is negative or the first group has no '='
        /// before its ']'. Each expression goes through the template's infix math parser. A name
        /// starting with "in" sets _in and one ending with "out" sets _out, so "inout" sets both,
        /// and a later group with the same role replaces an earlier one. Example:
        /// "[in=a&gt;1][out=b]" sets both conditions and returns 2.
        /// </summary>
        public int parseInOut(int firstSub, StructPart part, string trimmed)
        {
            if (firstSub < 0)
                return 0;
            int secondBr = trimmed.IndexOf(']', firstSub);
            int equalPos = trimmed.IndexOf('=', firstSub);
            if (secondBr > firstSub && equalPos > firstSub && equalPos < secondBr)
            {
                string _type = trimmed.Substring(firstSub + 1, equalPos - firstSub - 1).Trim();
                string expr = trimmed.Substring(equalPos + 1, secondBr - equalPos - 1).Trim();

                MathElement formula = _templateFile.getTemplate().getMathParser().parseInfix(expr, 0);
                if (_type.StartsWith("in"))
                    part._in = formula;
                if (_type.EndsWith("out"))
                    part._out = formula;

                // Recursion continues only when another '[' follows; text after the last group,
                // such as the trailing '{', is ignored.
                if (trimmed.Length > secondBr + 1)
                {
                    firstSub = trimmed.IndexOf('[', secondBr + 1);
                    if (firstSub > 0)
                    {
                        return 1 + parseInOut(firstSub, part, trimmed);
                    }
                }
                return 1;
            }
            return 0;
        }

        public override bool Parse()
        {
            string[] _lines = Encoding.UTF8.GetString(_innerFile.getContent()).Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            StructPart _ms = null;
            string line;
            foreach (string l in _lines)
            {
                line = l.Trim();

                if (line.StartsWith("/*"))
                {
                    continue;
                }
                if (line.Length == 0)
                    continue;
                if (line.EndsWith("{"))
                {
                    // Opening a block replaces any block still open, which is then not added to
                    // _parts.
                    _ms = new StructPart();
                    int firstBrPos = line.IndexOf('[');
                    // A '[' at index 0 means there is no header; otherwise the header is the text
                    // before the first '[' or, when there is none, before the '{'. A header
                    // "name=value" sets the name and a numeric value, and a bare name gets value
                    // 1: "hdr=2 [in=x] {" gives type "hdr" with value 2.
                    if (firstBrPos != 0)
                    {
                        string _ns;
                        if (firstBrPos > 0)
                            _ns = line.Substring(0, firstBrPos);
                        else
                            _ns = line.Substring(0, line.IndexOf('{'));
                        _ns = _ns.Trim();
                        double value = 1;
                        int eqPos = _ns.IndexOf('=');
                        if (eqPos >= 0)
                        {
                            int posOut;
                            value = StringUtilities.getDoubleValue(_ns, eqPos + 1, _ns.Length, out posOut);
                            _ns = _ns.Substring(0, eqPos).Trim();
                        }
                        _ms._type = _ns;
                        _ms._value = value;
                    }
                    parseInOut(firstBrPos, _ms, line);
                    continue;
                }
                if (line.StartsWith("}"))
                {
                    if (_ms != null)
                        _parts.Add(_ms);
                    _ms = null;
                    continue;
                }
                // The field name is the text before '#'. An '=' marks a size field and anything
                // after it is ignored; otherwise ':' introduces an integer fixed value. Example:
                // "len#u16=" is a 16-bit unsigned size field, and "ver#u8:3" is an 8-bit field
                // that must equal 3.
                int hashPos = line.IndexOf('#');
                StructElement el = new StructElement();
                el._name = line.Substring(0, hashPos);
                line = line.Substring(hashPos + 1);
                int eqPosl = line.IndexOf('=');
                if (eqPosl >= 0)
                    el._isSize = true;
                else
                {
                    eqPosl = line.IndexOf(':');
                    if (eqPosl >= 0)
                    {
                        el._fixedValue = int.Parse(line.Substring(eqPosl + 1));
                        el._hasFixedValue = true;
                    }
                }
                if (eqPosl >= 0)
                {
                    line = line.Substring(0, eqPosl);
                }
                el._type = line[0];
                // 's' is stored as 'i', so both letters mean signed.
                if (el._type == 's')
                    el._type = 'i';
                el._length = int.Parse(line.Substring(1));
                // A field before any '{' starts a headerless block.
                if (_ms == null)
                    _ms = new StructPart();
                _ms._elements.Add(el);
            }
            // Adds the last block when the text ends without '}'; a block closed by '}' has
            // already set _ms to null.
            if (_ms != null)
            {
                if (!_parts.Contains(_ms))
                    _parts.Add(_ms);
            }
            _hasFormatting = true;
            return _hasFormatting;
        }

        /// <summary>
        /// Removes the data by replacing the target's content with an empty array; the dictionary,
        /// list and context are not read.
        /// </summary>
        public override void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, List<object> lo, IContext context)
        {
            toUpdate.setContent(new byte[0]);
        }
        /// <summary>
        /// Decodes a binary file with the first block that fits and returns a two-item list: the
        /// matching StructPart and the file's byte array. Decoded values are copied into dic only
        /// then. It returns null for a missing or empty file, or when no block matches. Values go
        /// into a local dictionary first, so a block that fails midway leaves dic untouched. Data
        /// longer than the block is accepted; only shorter data is rejected.
        /// </summary>
        public override List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context)
        {
            List<object> _subs = new List<object>();
            SimpleDicImpl _si = new SimpleDicImpl();

            byte[] _content;
            if (file == null || file.getContent() == null || file.getContent().Length == 0)
            {
                string msg = string.Format(StringLiteral.Template0File1FileEmptyCheckForError, getTemplate().name(), _innerFile.getPath());
                TemplateReadingInfo.AddVerbose(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                return null;
            }
            else
                _content = file.getContent();

            foreach (StructPart _l in _parts)
            {
                // Skips blocks larger than the data; getElementsSize is in bits, hence the
                // division by 8.
                if (_content.Length < _l.getElementsSize() / 8)
                {
                    string msg = string.Format(StringLiteral.Template0File1PartHasSize2Expecting003, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]HasSize[" + _content.Length.ToString() + "]Expecting[" + (_l.getElementsSize() / 8).ToString() + ']');
                    TemplateReadingInfo.AddVerbose(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                    continue;
                }

                // The in condition is evaluated only when a context is given. A false result or an
                // exception during evaluation skips the block; an exception is logged as an error.
                if (_l._in != null && context != null)
                {
                    try
                    {
                        if (!_l._in.getBoolValue(context))
                        {
                            string msg = string.Format(StringLiteral.Template0File1PartPartHasAFalseInValue012, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]In[" + _l._in?.ToString() + ']');
                            TemplateReadingInfo.AddVerbose(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                            continue;
                        }
                    }
                    catch
                    {
                        string msg = string.Format(StringLiteral.Template0File1PartTheInValueGivesEvaluationErroOn012012, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString());
                        TemplateReadingInfo.AddError(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg, -1, -1, null);
                        continue;
                    }
                }

                // _innerSize is the bit position of the next field and markRest its offset inside
                // the current byte, kept in step as in getElementsSize.
                int _innerSize = 0;
                int markRest = 0;

                bool _hasMatch = false;
                for (int i = 0; i < _l._elements.Count; i++)
                {
                    // Byte-multiple fields start on a byte boundary, so a partly used byte is
                    // padded out first. Only u8, i8, u16, i16, u32, i32, any 'b' and any 'f' are
                    // decoded. 'b' reads one byte as a flag and 'f' reads a float widened to
                    // double, yet both advance by their full declared length. Any other type ends
                    // the block with a warning and no match.
                    if (_l._elements[i]._length % 8 == 0)
                    {
                        object o = null;
                        if (markRest > 0)
                        {
                            _innerSize += 8 - markRest;
                            markRest = 0;
                        }
                        if (_l._elements[i]._type == 'u' && _l._elements[i]._length == 8)
                        {
                            _si.set(_l._elements[i]._name, o = (int)_content[_innerSize / 8]);
                        }
                        else if (_l._elements[i]._type == 'i' && _l._elements[i]._length == 8)
                        {
                            // The sbyte cast makes the byte signed, so 0xFF reads as -1.
                            _si.set(_l._elements[i]._name, o = (int)(sbyte)_content[_innerSize / 8]);
                        }
                        else if (_l._elements[i]._type == 'b')
                        {
                            _si.set(_l._elements[i]._name, o = _content[_innerSize / 8] != 0);
                        }
                        else if (_l._elements[i]._type == 'u' && _l._elements[i]._length == 16)
                        {
                            // Masking with 0xffff reads the 16 bits as unsigned, so a stored -1
                            // becomes 65535.
                            _si.set(_l._elements[i]._name, o = Utilities.getInt16(_content, _innerSize / 8) & 0xffff);
                        }
                        else if (_l._elements[i]._type == 'i' && _l._elements[i]._length == 16)
                        {
                            _si.set(_l._elements[i]._name, o = (int)Utilities.getInt16(_content, _innerSize / 8));
                        }
                        else if (_l._elements[i]._type == 'u' && _l._elements[i]._length == 32)
                        {
                            // u32 values are stored as uint, so their dictionary type differs from
                            // the int used by the other integer fields.
                            _si.set(_l._elements[i]._name, o = (uint)(Utilities.getInt32(_content, _innerSize / 8) & 0xffffffff));
                        }
                        else if (_l._elements[i]._type == 'i' && _l._elements[i]._length == 32)
                        {
                            _si.set(_l._elements[i]._name, o = Utilities.getInt32(_content, _innerSize / 8));
                        }
                        else if (_l._elements[i]._type == 'f')
                        {
                            _si.set(_l._elements[i]._name, o = (double)Utilities.getFloat(_content, _innerSize / 8));
                        }
                        else
                        {
                            string msg = string.Format(StringLiteral.Template0File1NotASupportedTypeIn2Field3TypeLength4016, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Type[" + _l._elements[i]._name + "] '" + _l._elements[i]._type.ToString() + _l._elements[i]._length.ToString() + ']');
                            TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
                            break;
                        }
                        // Fixed and size checks compare the value as an int: int and uint are
                        // converted, a double is truncated, and a flag gives -1.
                        if (_l._elements[i]._hasFixedValue || _l._elements[i]._isSize)
                        {
                            if (o == null)
                            {
                                string msg = string.Format(StringLiteral.Template0File1TheField2InPartIsNotOfFoundAsANumber01234, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Field[" + _l._elements[i]._name + ']');
                                TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
                                break;
                            }
                            int _value = o is int ? (int)o : o is uint ? (int)(uint)o : o is double ? (int)(double)o : -1;
                            if (_l._elements[i]._hasFixedValue && _value != _l._elements[i]._fixedValue)
                            {
                                string msg = string.Format(StringLiteral.Template0File1TheField2InPartHasForCauseOfFixedValue012345, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Field[" + _l._elements[i]._name + "]Expecting=" + _l._elements[i]._fixedValue.ToString() + ']');
                                TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                                break;
                            }
                            // A size field must not exceed the bytes left after it. With 10 bytes
                            // of data and a u16 size field at bit 16, (16 + 16) / 8 = 4 bytes are
                            // used, so the value may be at most 6.
                            if (_l._elements[i]._isSize && _value > _content.Length - (_innerSize + _l._elements[i]._length) / 8)
                            {
                                string msg = string.Format(StringLiteral.Template0File1TheField2InPartHasForCauseOfFileNotRemainingSpaceEnoughEvenDae01LeEvn45678, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Field[" + _l._elements[i]._name + ']', _value, _content.Length - (_innerSize + _l._elements[i]._length) / 8);
                                TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                                break;
                            }
                        }
                        _innerSize += _l._elements[i]._length;
                    }
                    else
                    {
                        // Sub-byte fields take their bits from the byte at _innerSize / 8,
                        // starting at bit offset markRest.
                        int _theValue = -1;

                        byte content = Utilities.getByteBits2(_content[_innerSize / 8], markRest, _l._elements[i]._length);
                        if (_l._elements[i]._type == 'u')
                        {
                            _si.set(_l._elements[i]._name, _theValue = content);
                        }
                        else if (_l._elements[i]._type == 'b')
                        {
                            _si.set(_l._elements[i]._name, content != 0);
                            _theValue = content == 0 ? 0 : 1;
                        }
                        else if (_l._elements[i]._type == 'i')
                        {
                            // A signed sub-byte field is sign-extended when its top bit is set.
                            // For i3 with bits 101 (5), 0xff << 3 ORed with 5 and cast to sbyte
                            // gives 0xFD, i.e. -3.
                            byte d = 0xff;
                            if ((content & (1 << (_l._elements[i]._length - 1))) == 0)
                            {
                                _si.set(_l._elements[i]._name, _theValue = content);
                            }
                            else
                            {
                                _si.set(_l._elements[i]._name, _theValue = (sbyte)((content) | (d << _l._elements[i]._length)));
                            }
                        }
                        else
                        {
                            string msg = string.Format(StringLiteral.Template0File1NotASupportedTypeIn2Field3TypeLength4016, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Type[" + _l._elements[i]._name + "] '" + _l._elements[i]._type.ToString() + _l._elements[i]._length.ToString() + ']');
                            TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                            ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, msg);
                            break;
                        }
                        if (_l._elements[i]._hasFixedValue || _l._elements[i]._isSize)
                        {
                            if (_l._elements[i]._hasFixedValue && _theValue != _l._elements[i]._fixedValue)
                            {
                                string msg = string.Format(StringLiteral.Template0File1TheField2InPartHasForCauseOfFixedValue012345, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Field[" + _l._elements[i]._name + "]Expecting=" + _l._elements[i]._fixedValue.ToString() + ']');
                                TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                                break;
                            }
                            // Unlike the byte-aligned branch, a sub-byte size field must equal the
                            // remaining byte count exactly.
                            if (_l._elements[i]._isSize && _theValue != _content.Length - (_innerSize + _l._elements[i]._length) / 8)
                            {
                                string msg = string.Format(StringLiteral.Template0File1TheField2InPartHasForCauseOfFileNotRemainingSpaceEnoughEvenDae01LeEvn45678, getTemplate().name(), _innerFile.getPath(), _l._type + '=' + _l._value.ToString() + "]Field[" + _l._elements[i]._name + ']', _theValue, _content.Length - (_innerSize + _l._elements[i]._length) / 8);
                                TemplateReadingInfo.AddWarning(getExtraInfos().getTemplate().name() + StringLiteral.SpaceDash2Space + _innerFile.getPath(), _innerFile.getPath(), msg);
                                ConfigFile.LOG.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, msg);
                                break;
                            }
                        }
                        markRest += _l._elements[i]._length;
                        _innerSize += _l._elements[i]._length;
                        for (; markRest >= 8; markRest -= 8)
                        { }
                    }

                    // Only reaching the last field counts as a match, so a block with no fields
                    // never matches. On a match, the header name gets the header value, stored
                    // alongside the fields.
                    if (i == _l._elements.Count - 1)
                    {
                        if (_l._type != null)
                        {
                            _si[_l._type] = _l._value;
                        }
                        _hasMatch = true;
                        break;
                    }
                }

                // The first matching block wins and later blocks are not tried; a block that
                // failed partway has its values cleared before the next one is tried.
                if (_hasMatch)
                {
                    _subs.Add(_l);
                    _subs.Add(file.getContent());
                    _si.copyTo(dic);
                    return _subs;
                }
                else
                    _si.Clear();
            }
            return null;
        }

        /// <summary>
        /// Registers a FieldInfo in l for every field name and for each block header name. An
        /// existing entry is reused unless forceNew is set; with forceNew every occurrence makes a
        /// new entry, so the last block using a name wins. A field's type name is set only while it
        /// is still null, so without forceNew the first block defining a name decides it. 'b' and
        /// 'f' use fixed type names, and other fields join letter and bit length, such as "u16" or
        /// "i3".
        /// </summary>
        public override void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew)
        {
            FieldInfo b;
            foreach (StructPart _sp in _parts)
            {
                for (int i = 0; i < _sp._elements.Count; i++)
                {
                    b = null;
                    if (forceNew || !l.TryGetValue(_sp._elements[i]._name, out IFieldInfo _f))
                    {
                        b = new FieldInfo(_sp._elements[i]._name);
                        b.setTemplate(getTemplate());
                        l[_sp._elements[i]._name] = b;
                    }
                    else
                    {
                        if (_f is FieldInfo)
                            b = (FieldInfo)_f;
                    }
                    if (b != null && b.getTypeName() == null)
                    {
                        if (_sp._elements[i]._type == 'b')
                            b.setTypeName(StringLiteral.TypeName001);
                        else if (_sp._elements[i]._type == 'f')
                            b.setTypeName(StringLiteral.TypeName002);
                        else
                            b.setTypeName(_sp._elements[i]._type.ToString() + _sp._elements[i]._length.ToString());
                    }
                }

                // Header names get the type name used for 'f' fields, overwriting any earlier one;
                // Match stores a double under that name.
                if (_sp._type != null)
                {
                    b = null;
                    if (forceNew || !l.TryGetValue(_sp._type, out IFieldInfo _f))
                    {
                        b = new FieldInfo(_sp._type);
                        b.setTemplate(getTemplate());
                        l[_sp._type] = b;
                    }
                    else
                    {
                        if (_f is FieldInfo)
                            b = (FieldInfo)_f;
                    }
                    if (b == null)
                        continue;
                    b.setTypeName(StringLiteral.TypeName002);
                }
            }
        }
        /// <summary>
        /// Encodes dic into bytes with one block, checking blocks from last to first. A block
        /// without an out condition is taken at once, as is any block when context is null; a false
        /// or failing out condition skips the block. Returns null when no block qualifies or a
        /// field has an unsupported type and length. toUpdate and enc are not read.
        /// </summary>
        public override byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context, Encoding enc)
        {
            for (int v = _parts.Count - 1; v >= 0; v--)
            {
                StructPart _l = _parts[v];
                if (_l._out != null)
                {
                    if (context != null)
                    {
                        try
                        {
                            if (!_l._out.getBoolValue(context))
                                continue;
                        }
                        catch { continue; }
                    }
                }
                // The buffer is the block's full size in bytes, and bits not written stay zero.
                byte[] _content = new byte[_l.getElementsSize() / 8];

                int _innerSize = 0;
                int markRest = 0;

                for (int i = 0; i < _l._elements.Count; i++)
                {
                    // A missing value is written as 0, with a console message.
                    object _value = dic.get(_l._elements[i]._name);
                    if (_value == null)
                    {
                        System.Console.WriteLine(StringLiteral.ValueForStructHelperByNameIsNotFoundSettingTo0 + _l._elements[i]._name + ", set to 0");
                        _value = 0;
                    }

                    // Each handled value type is turned into a double first, so every writer below
                    // can cast from double; a TimeSpan becomes whole seconds, truncated.
                    if (_value is bool)
                        _value = (bool)_value ? 1.0 : 0.0;
                    if (_value is int)
                        _value = (double)(int)_value;
                    if (_value is uint)
                        _value = (double)(uint)_value;
                    if (_value is float)
                        _value = (double)(float)_value;
                    if (_value is long)
                        _value = (double)(long)_value;
                    if (_value is TimeSpan)
                        _value = (double)(int)((TimeSpan)_value).TotalSeconds;
                    if (_l._elements[i]._length % 8 == 0)
                    {
                        // Fixed values and size fields override dic. A size field gets the bytes
                        // left after it: in a 6-byte buffer, a u8 size at bit 8 gets 6 - (8 + 8) /
                        // 8 = 4.
                        if (_l._elements[i]._hasFixedValue)
                            _value = (double)_l._elements[i]._fixedValue;
                        if (_l._elements[i]._isSize)
                            _value = (double)(_content.Length - (_innerSize + _l._elements[i]._length) / 8);
                        if (markRest > 0)
                        {
                            _innerSize += 8 - markRest;
                            markRest = 0;
                        }
                        if (_l._elements[i]._type == 'u' && _l._elements[i]._length == 8)
                        {
                            _content[_innerSize / 8] = (byte)((double)_value);
                        }
                        else if (_l._elements[i]._type == 'i' && _l._elements[i]._length == 8)
                        {
                            // Casting to sbyte first keeps the low 8 bits, so -1 is stored as
                            // 0xFF.
                            _content[_innerSize / 8] = (byte)(((sbyte)(double)_value) & 0xff);
                        }
                        else if (_l._elements[i]._type == 'b')
                        {
                            // A flag writes 1 for any nonzero number into one byte, although the
                            // position then advances by the full declared length.
                            bool _bresult = false;
                            if (_value is double)
                                _bresult = ((double)_value == 0 ? 0 : 1) != 0;
                            _content[_innerSize / 8] = (byte)(_bresult ? 1 : 0);
                        }
                        else if (_l._elements[i]._type == 'u' && _l._elements[i]._length == 16)
                        {
                            Utilities.writeInt16(_content, _innerSize / 8, (short)((int)(double)_value & 0xffff));
                        }
                        else if (_l._elements[i]._type == 'i' && _l._elements[i]._length == 16)
                        {
                            Utilities.writeInt16(_content, _innerSize / 8, (short)(double)_value);
                        }
                        else if (_l._elements[i]._type == 'u' && _l._elements[i]._length == 32)
                        {
                            // The long step lets values above int.MaxValue reach uint before being
                            // stored as int bits: 4294967295 becomes -1.
                            Utilities.writeInt32(_content, _innerSize / 8, (int)(uint)(long)(double)_value);
                        }
                        else if (_l._elements[i]._type == 'i' && _l._elements[i]._length == 32)
                        {
                            Utilities.writeInt32(_content, _innerSize / 8, (int)(double)_value);
                        }
                        else if (_l._elements[i]._type == 'f')
                        {
                            Utilities.writeFloat(_content, _innerSize / 8, (float)(double)_value);
                        }
                        else
                            return null;

                        _innerSize += _l._elements[i]._length;
                    }
                    else
                    {
                        // Sub-byte values are truncated to int, then the fixed and size rules
                        // apply as above and flags become 0 or 1. Utilities.setByteBits places the
                        // value at the current byte and bit offset.
                        int _value2 = (int)(double)_value;
                        if (_l._elements[i]._hasFixedValue)
                            _value2 = _l._elements[i]._fixedValue;
                        if (_l._elements[i]._isSize)
                            _value2 = _content.Length - (_innerSize + _l._elements[i]._length) / 8;
                        if (_l._elements[i]._type == 'b')
                            _value2 = _value2 == 0 ? 0 : 1;
                        Utilities.setByteBits(_content, _innerSize / 8, markRest, _l._elements[i]._length, _value2);
                        markRest += _l._elements[i]._length;
                        _innerSize += _l._elements[i]._length;

                        for (; markRest >= 8; markRest -= 8)
                        { }
                    }
                }
                // Returns after the first usable block, so earlier blocks are not tried.
                return _content;
            }
            return null;
        }
    }
}
