/*
 * Holds the per-file settings of a configuration. The content and the on-add, on-change and
 * on-delete strings are stored as pairs: the raw strings and the math expressions parsed from them
 * with the template's MathParser. computeStrings evaluates those expressions in a context. Parsing
 * needs _template, so strings set before setTemplate are stored unparsed. computeStrings and
 * getForceSend then retry parsing when they are read. The constructor marks names of the form
 * input*.csv as files to process.
 */
using com.zalrenex.parser;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace com.zalrenex.wijilib.config
{
    public class FileInfos : Infos, IFileInfos, IInfos, IBaseInfos
    {
        // is this a file to process by wijiFileProcess
        protected bool _isProcess;
        // force the step2 of processing renumbering to go through, must be used in wijifileprocess only
        protected bool? _forceRenumber;
        // is it a file to parse (for kv generally)
        protected bool? _parse;
        // is the file an output only, can not be sent, deleted, input, or control
        protected bool _isOutOnly;
        // does a file exists : string to be taken into account
        protected string _exists;
        // optional file
        protected bool _optional;
        // partly defined so ini are partly set instead of being entirely written
        protected bool? _part;
        // old is applying to process only, it forces the file to be done before (parallel to isOutOnly)
        protected bool? _old;
        // multiple is applying to file processing, it forces the file to accept two or more input files and control must be used
        protected bool? _multiple;
        // encoding of the text file
        protected string _encoding;
        // real encoding
        public Encoding _realEncoding;
        // only write if another file file write on total point
        protected int _writeOnlyOnOtherChange;
        /// <summary>
        /// When true, the file name is not renumbered.
        /// </summary>
        protected bool _noRenumFileName;
        // assigned content
        protected Doublet<string[], MathElement[]> _content;
        /// <summary>
        /// Same pairing as _content: raw strings plus, at each index, the parsed expression or
        /// null.
        /// </summary>
        protected Doublet<string[], MathElement[]> _onAdd;
        protected Doublet<string[], MathElement[]> _onChange;
        protected Doublet<string[], MathElement[]> _onDelete;
        // create file
        protected string[] _create;
        // store the extra infos for the file (usefull in Wijimanager)
        protected string[] _extraInfos;
        // template file matching
        protected IBlockFileInfo _templateFile;
        protected IBlockInfo _template;
        // force sent
        protected Doublet<string, MathElement> _forceSend;

        /// <summary>
        /// Starts empty and is replaced as a whole, never merged, by setIniExists.
        /// </summary>
        protected Dictionary<string, string> _iniPartExists = new Dictionary<string, string>();

        /// <summary>
        /// The match is case-insensitive, so "Input_01.CSV" counts as a process file; the flag can
        /// be changed later with setIsProcess.
        /// </summary>
        public FileInfos(string name):base(name)
        {
            if(!string.IsNullOrEmpty(name) && name.StartsWith("input", StringComparison.InvariantCultureIgnoreCase) && name.EndsWith(".csv", StringComparison.InvariantCultureIgnoreCase))
            {
                _isProcess = true;
            }
        }

        public IBlockFileInfo getTemplateFile()
        {
            return _templateFile;
        }

        public void setTemplateFile(IBlockFileInfo template)
        {
            _templateFile = template;
        }

        /// <summary>
        /// The number is used only through the template file; without one, the configured full name
        /// is returned unchanged.
        /// </summary>
        public string getRealOutputName(int num)
        {
            if (_templateFile != null)
            {
                return _templateFile.getRealOutputPath(num);
            }
            return _fullName;
        }
        public IBlockInfo getTemplate()
        {
            return _template;
        }

        public void setTemplate(IBlockInfo template)
        {
            _template = template;
        }

        public string[] getOnAdd(IContext context)
        {
            return computeStrings(context, _onAdd);
        }

        public void setOnAdd(string[] value)
        {
            _onAdd = new Doublet<string[], MathElement[]>(value, treatMath(value));
        }

        public string[] getOnChange(IContext context)
        {
            return computeStrings(context, _onChange);
        }

        public void setOnChange(string[] value)
        {
            _onChange = new Doublet<string[], MathElement[]>(value, treatMath(value));
        }

        public string[] getOnDelete(IContext context)
        {
            return computeStrings(context, _onDelete);
        }

        public void setOnDelete(string[] value)
        {
            _onDelete = new Doublet<string[], MathElement[]>(value, treatMath(value));
        }

        public string[] getCreate()
        {
            return _create;
        }

        public void setCreate(string[] value)
        {
            _create = value;
        }

        public int getWriteOnlyOnOtherChange()
        {
            return _writeOnlyOnOtherChange;
        }

        public void setWriteOnlyOnOtherChange(int value)
        {
            _writeOnlyOnOtherChange = value;
        }

        /// <summary>
        /// The encoding name is resolved once and cached. Encoding.GetEncoding throws for an
        /// unknown name, and that exception reaches the caller. Null means no encoding was
        /// configured.
        /// </summary>
        public Encoding getEncoding()
        {
            if(_encoding!=null)
            {
                if(_realEncoding==null)
                {
                    return _realEncoding = Encoding.GetEncoding(_encoding);
                }
                return _realEncoding;
            }
            return null;
        }

        public bool hasForceSend()
        {
            return _forceSend != null;
        }

        /// <summary>
        /// If setForceSend ran before a template with a parser was available, the expression is
        /// parsed now. The result is false while no parser exists.
        /// </summary>
        public bool getForceSend(IContext context)
        {
            if (hasForceSend())
            {
                if (_forceSend.Value == null)
                {
                    setForceSend(_forceSend.Key);
                }
                return _forceSend.Value == null ? false : _forceSend.Value.getBoolValue(context);
            }
            return false;
        }

        /// <summary>
        /// Without a template parser, only the raw string is stored. Even a null value makes
        /// hasForceSend true, but getForceSend then returns false.
        /// </summary>
        public void setForceSend(string value)
        {
            MathParser mp = null;
            if (value != null)
            {
                if (_template != null)
                {
                    if (_template.getMathParser() != null)
                    {
                        mp = _template.getMathParser();
                    }
                }
            }
            if (mp == null)
            {
                _forceSend = new Doublet<string, MathElement>(value, null);
                return;
            }
            _forceSend = new Doublet<string, MathElement>(value, mp.parseInfix(value, value.StartsWith("==") ? 1 : 0));
        }


        /// <summary>
        /// Returns the raw strings unchanged when there is nothing to evaluate. Otherwise it
        /// returns a copy where each index that has an expression is replaced by that expression's
        /// string value. Example: raw ["a", m], where only m starts with the math prefix and
        /// parsed, gives ["a", value of m].
        /// </summary>
        protected string[] computeStrings(IContext context, Doublet<string[], MathElement[]> value)
        {
            if (value == null)
            {
                return null;
            }
            if (value.Value == null)
            {
                // A null Value means parsing has not happened yet, usually because no template was
                // set. An empty array means parsing found no expressions and is not retried.
                value.Value = treatMath(value.Key);
            }
            if (value.Value == null || value.Value.Length == 0)
            {
                return value.Key;
            }

            var newV = new string[value.Key.Length];
            for (int i = 0; i < newV.Length; i++)
            {
                newV[i] = value.Key[i];
                if (value.Value.Length > i && value.Value[i] != null)
                {
                    newV[i] = value.Value[i].getStringValue(context);
                }
            }
            return newV;
        }
        /// <summary>
        /// Returns null when there is no input, template or parser, which callers treat as not
        /// parsed yet. Returns an empty array when no entry parses. Otherwise the array is aligned
        /// with the input, with null at plain entries and at entries whose parse threw.
        /// </summary>
        public MathElement[] treatMath(string[] original)
        {
            if (original != null)
            {
                if (_template != null)
                {
                    MathParser curmp = _template.getMathParser();
                    if (curmp != null)
                    {
                        MathElement[] mathEle = new MathElement[original.Length];
                        int count = 0;
                        for (int i = 0; i < original.Length; i++)
                        {
                            if (original[i].StartsWith(DataBase.MATH_SHORT_FORMAT))
                            {
                                try
                                {
                                    MathElement me=curmp.parseInfix(original[i], 1);
                                    mathEle[i] = me;
                                    count++;
                                }
                                catch (Exception)
                                {
                                    //parsing failed we forget about it
                                }
                            }
                        }
                        if (count == 0)
                        {
                            return new MathElement[0];
                        }
                        else
                        {
                            return mathEle;
                        }
                    }
                }
            }
            return null;
        }

        public string getExists()
        {
            return _exists;
        }

        public void setExists(string value)
        {
            _exists = value;
        }

        public void setEncoding(string value)
        {
            _encoding = value;
        }

        public bool getOptional()
        {
            return _optional;
        }

        public void setOptional(bool value)
        {
            _optional = value;
        }

        public bool? getMultiple()
        {
            return _multiple;
        }
        public void setMultiple(bool value)
        {
            _multiple = value;
        }
        public bool? getPart()
        {
            return _part;
        }

        public void setPart(bool value)
        {
            _part = value;
        }

        public bool? getOld()
        {
            return _old;
        }

        public void setOld(bool value)
        {
            _old = value;
        }

        public void setExtraInfos(string[] value)
        {
            _extraInfos = value;
        }
        public string[] getExtraInfos()
        {
            return _extraInfos;
        }

        public void setIniExists(Dictionary<string, string> value)
        {
            _iniPartExists = value;
        }

        public Dictionary<string, string> getIniExists()
        {
            return _iniPartExists;
        }

        public bool getIsProcess()
        {
            return _isProcess;
        }

        public void setIsProcess(bool value)
        {
            _isProcess = value;
        }
        public bool? getParse()
        {
            return _parse;
        }

        public void setParse(bool value)
        {
            _parse = value;
        }
        public bool? getForceRenumber()
        {
            return _forceRenumber;
        }

        public void setForceRenumber(bool value)
        {
            _forceRenumber = value;
        }

        /// <summary>
        /// An explicit setForceRenumber wins; otherwise files to process are renumbered and others
        /// are not.
        /// </summary>
        public bool getRenumber()
        {
            if (!_forceRenumber.HasValue)
            {
                return _isProcess;
            }
            return _forceRenumber.Value;
        }

        internal void setOut(bool v)
        {
            _isOutOnly = v;
        }

        public bool getIsOutOnly()
        {
            return _isOutOnly;
        }

        /// <summary>
        /// Setting content makes the file output-only. A null value is ignored and keeps any
        /// earlier content.
        /// </summary>
        internal void setContent(string content)
        {
            if (content != null)
            {
                setOut(true);
                string[] cs = new[] { content };
                _content = new Doublet<string[], MathElement[]>(cs, treatMath(cs));
            }
        }

        /// <summary>
        /// Returns null when no content is set. Otherwise the first string is decoded: "file:"
        /// reads that path, "base64:" decodes, and "txt:" or a bare string is encoded with the file
        /// encoding, or as ASCII when none is set.
        /// Failures give an empty array.
        /// </summary>
        public byte[] getContent(IContext context)
        {
            if (_content != null)
            {
                // Content goes through computeStrings first, so a math-prefixed content string is
                // evaluated before its prefix is checked.
                string[] ss = computeStrings(context, _content);
                if (ss != null)
                {
                    if (ss.Length >= 1 && ss[0] != null)
                    {
                        var s = ss[0];
                        if (s.StartsWith("file:"))
                        {
                            try
                            {
                                // A relative path is resolved against the process's current
                                // directory.
                                return File.ReadAllBytes(s.Substring(5));
                            }
                            catch
                            {
                            }
                            return new byte[0];
                        }
                        if (s.StartsWith("base64:"))
                        {
                            try
                            {
                                return Convert.FromBase64String(s.Substring(7));
                            }
                            catch
                            {
                            }
                            return new byte[0];
                        }
                        else if (s.StartsWith("txt:"))
                        {
                            s = s.Substring(4);
                        }
                        // Unlike the file and base64 branches, nothing here is caught, so an
                        // unknown encoding name throws from getEncoding.
                        return (getEncoding() ?? Encoding.ASCII).GetBytes(s);
                    }
                }
                return new byte[0];
            }
            return null;
        }

        public void setNoRenumFileName(bool v)
        {
            _noRenumFileName = v;
        }

        public bool getNoRenumFileName()
        {
            return _noRenumFileName;
        }
    }
}
