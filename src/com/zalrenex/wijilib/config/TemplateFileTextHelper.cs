/*
 * Handles text templates. Parse builds an AdvancedFormatter from the template text and keeps it as
 * the inner file's tag. Match then uses it to pull values out of a file's text, and getFileContent
 * uses it to render values back into text. Without a formatter, both fall back to the literal
 * template text.
 */
using System;
using System.Collections.Generic;
using System.Text;

using com.zalrenex;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public class TemplateFileTextHelper : TemplateFileHelper
    {
        private ConfigTextFile _innerFile;
        /// <summary>
        /// Either TYPE_SPECIAL or TYPE_NORMAL, chosen by Parse from the template path;
        /// getFileContent forces UTF-8 when it is positive.
        /// </summary>
        private int _parsingType;
        public TemplateFileTextHelper(TemplateFile templateFile, ConfigTextFile innerFile)
        {
            _templateFile = templateFile;
            _innerFile = innerFile;
        }
        /// <summary>
        /// Special parsing applies when the template path contains any of three markers. Returns
        /// whether a formatter was created. Match and getFileContent read the formatter from the
        /// inner file's tag, so Parse must run first.
        /// </summary>
        public override bool Parse()
        {
            _parsingType = _templateFile.getPath().Contains(StringLiteral.MsgTxtSlashSpecialMsgTxt) ||
                _templateFile.getPath().Contains(StringLiteral.IniTxtSlashSpecialIniTxt) ||
                _templateFile.getPath().Contains(StringLiteral.TextSlashSpecialText) ? AdvancedFormatter.TYPE_SPECIAL : AdvancedFormatter.TYPE_NORMAL;

            _innerFile.setTag(AdvancedFormatter.getFormatter(_innerFile.getOriginalStringContent(), _parsingType));

            _hasFormatting = _innerFile.getTag() != null;

            return _hasFormatting;
        }
        public override void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, List<object> lo, IContext context)
        {
            toUpdate.setContent(new byte[0]);
        }
        /// <summary>
        /// Returns a one-item list with the file's text and copies the extracted values into dic.
        /// It returns null when the text does not fit the formatter, or, without a formatter,
        /// differs at all from the template text. Values are collected in a local dictionary, so a
        /// failed match leaves dic unchanged.
        /// </summary>
        public override List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context)
        {
            List<object> _subs = new List<object>();
            SimpleDicImpl _si = new SimpleDicImpl();

            ConfigTextFile _cf = (ConfigTextFile)file;
            AdvancedFormatter _af = _innerFile.getTag() as AdvancedFormatter;
            if (_af != null)
            {
                if (_af.UnFormat(_si, _cf.getOriginalStringContent()))
                {
                    _subs.Add(_cf.getOriginalStringContent());
                }
                else
                    return null;
            }
            else
            {
                if (_innerFile.getOriginalStringContent() == _cf.getOriginalStringContent())
                {
                    _subs.Add(_cf.getOriginalStringContent());
                }
                else
                    return null;
            }

            if (_subs.Count > 0)
            {
                _si.copyTo(dic);
            }
            return _subs;
        }

        public override void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew)
        {
            if (_innerFile.getTag() is AdvancedFormatter)
            {
                ((AdvancedFormatter)_innerFile.getTag()).updateConfigInfos(l, forceNew, getTemplate());
            }
        }

        /// <summary>
        /// Renders dic through the formatter, or returns the template text unchanged when there is
        /// none.
        /// </summary>
        public override byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context, Encoding enc)
        {
            AdvancedFormatter af = _innerFile.getTag() as AdvancedFormatter;

            string content;
            if (af != null)
            {
                content = af.Format(dic);
            }
            else
                content = _innerFile.getOriginalStringContent();

            // Positive parsing types ignore enc and always encode as UTF-8.
            if (_parsingType > 0)
                enc = Encoding.UTF8;
            return StringUtilities.string2Bytes(content, enc);
        }
    }
}
