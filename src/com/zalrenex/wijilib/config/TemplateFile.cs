/*
 * Represents one template file on disk and turns it into output or matches it against existing
 * config files. Parse reads the bytes, peels marker extensions such as .part, .tt or a numeric
 * index off the name to set flags, rebuilds a "/"-rooted relative path, and creates an inner
 * ConfigFile plus a TemplateFileHelper. Most matching, rendering and removal calls are passed on
 * to that helper. The flag getters let an attached IFileInfos override the extension-derived
 * values whenever it supplies a non-null setting. The constructor runs Parse, so _innerFile and
 * _helper exist before any Match or getFileContent call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using com.zalrenex;
using com.zalrenex.wijilib.config;
using com.zalrenex.wijilib.objects;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    /**
     * 模板文件
     */
    public class TemplateFile : IBlockFileInfo
    {
        // Mark of the comment lines of an ini template that hold a block condition.
        public const string BEGIN_WITH_REGEXP = "#!";

        // 需要处理的信息集合
        protected IFileInfos _fileExtraInfos = null;
        // 该folder携带的内部文件
        protected ConfigFile _innerFile = null;
        // 该folder携带的内部文件路径, 因为有些文件名处理过
        protected string _path = null;
        // 是否该内容属于某部分
        protected bool _isPart = false;
        // 该folder的index
        protected string _indice = null;
        // 是否旧文件
        protected bool _isOld = false;
        // 从属同id任何文件均产生输出
        protected bool _isMulti = false;
        // 属于输出文件, 不需要任何配置
        protected bool _dontUseTemplate = false;
        // 内部文件内容
        protected byte[] _content;
        // 结构中需要的元素
        protected IBlockInfo _template;
        // 匹配帮助器
        protected TemplateFileHelper _helper;
        // 专门设置的文本: 同时完成 模板配置插入值和`文件名替换值
        protected string _fileSpecial = null;
        // 专门设置的文本: 同时完成 模板配置插入值和`文件名替换值
        protected string _filePrefix = null;
        // 专门设置的文本: 同时完成 模板配置插入值和`文件名替换值
        protected string _fileNameId = null;
        // 专门设置的文本: 同时完成 模板配置插入值和`文件名替换值
        protected string _filePostfix = null;

        // 强制重新编号
        protected bool? _forceRenumber = null;

        // 是否含模板
        public bool _hasFormatting;
        
        // 构造函数
        public TemplateFile(IBlockInfo parent,string path,IncludeProvider includeProvider)
        {
            // Parse fills _content, _path, _innerFile and _helper, which nearly every other method
            // dereferences.
            _template = parent;
            Parse(path, includeProvider);
        }
        
        // 获取信息设置
        public IFileInfos getExtraInfos()
        {
            return _fileExtraInfos;
        }

        // 获取信息设置
        public void setExtraInfos(IFileInfos value)
        {
            _fileExtraInfos = value;
            // Only the FileInfos implementation is given a back-reference to this template; other
            // IFileInfos implementations are stored as they are.
            if(_fileExtraInfos is FileInfos)
            {
                ((FileInfos)_fileExtraInfos).setTemplateFile(this);
            }
        }

        // 判断是否结构文件
        public bool isSubTemplateFile()
        {
            // Either a special text or a file-name id makes this a structured template; prefix and
            // postfix alone do not.
            return !String.IsNullOrEmpty(_fileSpecial) || !String.IsNullOrEmpty(_fileNameId);
        }

        // 获取强制重新编号
        public bool? getForceRenumber()
        {
            return _forceRenumber;
        }

        // 获取是否需要重编号
        public bool getRenumber()
        {
            // Priority order: a forced value from the extra infos, then this file's own
            // .renum/.norenum marker, then the extra infos' plain renumber setting, and finally
            // false.
            if(_fileExtraInfos != null && _fileExtraInfos.getForceRenumber() != null)
                return _fileExtraInfos.getForceRenumber().Value;

            if(_forceRenumber != null)
                return _forceRenumber.Value;

            if(_fileExtraInfos != null)
                return _fileExtraInfos.getRenumber();

            return false;
        }

        // 获取可能的特殊内容匹配值
        public string getFileSpecial()
        {
            return _fileSpecial;
        }

        // 获取专属文件名前缀, 如果非专属, 返回null
        public string getFilePrefix()
        {
            return _filePrefix;
        }

        // 获取专属文件名ID, 如果非专属, 返回null
        public string getFileNameId()
        {
            return _fileNameId;
        }

        // 获取专属文件名后缀, 如果非专属, 返回null
        public string getFilePostfix()
        {
            return _filePostfix;
        }
        
        public string getRealOutputPath(int num)
        {
            // A negative number means no numbering, so the path is returned unchanged.
            if (num < 0)
                return _path;
            if (_fileExtraInfos != null && _fileExtraInfos.getNoRenumFileName())
                return _path;
            // Parts, multi files, struct config files, unique blocks and blocks that forbid
            // renumbered names all keep the plain path.
            if (getIsPart() || getIsMulti() || _innerFile is ConfigStructFile || _template.isUniqueBlock() || _template.getNoRenumFileNames())
                return _path;
            int idx = _path.LastIndexOf('.');
            // The number goes before the last dot, e.g. "/a/b.lua" with num 3 gives "/a/b3.lua".
            if (idx > 0)
                return _path.Substring(0, idx) + num + _path.Substring(idx);

            // 不允许单纯数字编号做后缀
            if (num < 10)
                return _path + "_0" + num;

            // Without a dot, "/a/b" with num 3 gives "/a/b_03" and with num 12 gives "/a/b12".
            return _path + num;
        }

        // 文件
        public string getPath()
        {
            return _path;
        }

        // index
        public int getIndice()
        {
            // _indice is only set in Parse from an extension that passed the digit check, e.g.
            // ".2" gives 2; with no index the result is -1.
            if (_indice != null)
                return int.Parse(_indice);
            return -1;
        }

        // 取名字
        public string getPathWithIndice()
        {
            // E.g. "/a/b.lua" with index 2 becomes "/a/b.lua:2".
            return _path + (_indice == null ? "" : ":" + _indice);
        }

        // 是否部分
        public bool getIsPart()
        {
            // A non-null part setting in the extra infos wins over the .part or numeric-index
            // marker from the file name.
            if(_fileExtraInfos != null && _fileExtraInfos.getPart() != null)
                return _fileExtraInfos.getPart().Value;
            return _isPart;
        }

        // 是否多个
        public bool getIsMulti()
        {
            // A non-null multiple setting in the extra infos wins over the .multi marker.
            if(_fileExtraInfos != null && _fileExtraInfos.getMultiple() != null)
                return _fileExtraInfos.getMultiple().Value;
            return _isMulti;
        }

        // 是否可能过期文件
        public bool getIsOld()
        {
            // A non-null old setting in the extra infos wins over the .old marker.
            if(_fileExtraInfos != null && _fileExtraInfos.getOld() != null)
                return _fileExtraInfos.getOld().Value;
            return _isOld;
        }

        // 所属的结构文件
        public IBlockInfo getTemplate()
        {
            return _template;
        }

        // 是否不变
        public bool getDontUseTemplate()
        {
            // An explicit parse setting decides first, then a .tt marker or a non-template file
            // from Parse, and otherwise the file is left unchanged when the helper found no
            // formatting in it.
            if(_fileExtraInfos != null && _fileExtraInfos.getParse() != null)
                return !_fileExtraInfos.getParse().Value;
            if(_dontUseTemplate)
                return true;
            return !_hasFormatting;
        }

        // 私有内部类的获取
        public byte[] getContent()
        {
            // This is an empty array when the source file did not exist.
            return _content;
        }

        // 获取可能的id-number元素对
        public Doublet<string, int> getFileElements(ConfigFile file)
        {
            // The name must read prefix, "-", special, "-", id, digits, postfix; e.g. prefix
            // "/cfg", id "item", postfix ".ini" and path "/cfg-red-item12.ini" give ("red", 12).
            if (!string.IsNullOrEmpty(_fileNameId))
            {
                string path = file.getPath();
                if (path.StartsWith(_filePrefix + "-", StringComparison.OrdinalIgnoreCase))
                {
                    if (path.EndsWith(_filePostfix, StringComparison.OrdinalIgnoreCase))
                    {
                        path = path.Substring(_filePrefix.Length + 1);
                        path = path.Substring(0, path.Length - _filePostfix.Length);
                        // The special part ends at the first "-", so it can never itself contain a
                        // "-".
                        int idx = path.IndexOf('-');
                        if (idx >= 0)
                        {
                            string special = path.Substring(0, idx);
                            path = path.Substring(idx + 1);
                            if (path.StartsWith(_fileNameId, StringComparison.OrdinalIgnoreCase))
                            {
                                path = path.Substring(_fileNameId.Length);
                                // idx is reused here to receive the parsed number.
                                if (int.TryParse(path, out idx))
                                {
                                    return new Doublet<string, int>(special, idx);
                                }
                            }
                        }
                    }
                }
                return null;
            }

            return null;
        }

        // 是否文件配置和传入文件一致
        public bool isFileConcord(ConfigFile file, bool exactMatch,IContext context)
        {
            // A null file never matches, and neither does a file whose runtime type differs from
            // the inner file's.
            if (file == null)
                return false;
            if (getInnerFile() != null && getInnerFile().GetType() != file.GetType())
                return false;
            // With an id pattern, an exact match only needs the file name to decode through
            // getFileElements.
            if (exactMatch && !String.IsNullOrEmpty(_fileNameId))
            {
                var dblt = getFileElements(file);
                return dblt != null;
            }
            // Paths are compared case-insensitively, and the template path may also carry a
            // leading "@"; non-exact matching skips the path test.
            if (exactMatch && !String.Equals(file.getPath(), getPath(), StringComparison.InvariantCultureIgnoreCase)
                && !String.Equals("@" + file.getPath(), getPath(), StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        // 移除被相关匹配过滤的内容
        public void removeFileContent(ISimpleDic dic, ConfigFile toUpdate,IContext context)
        {
            // Whole files, multi files and old files are emptied completely; only single part
            // files reach the selective removal below.
            if (!getIsPart())
            {
                toUpdate.setContent(new byte[0]);
                return;
            }

            if (getIsMulti())
            {
                toUpdate.setContent(new byte[0]);
                return;
            }

            if (getIsOld())
            {
                // 该文件内容准确匹配应当更新文件
                // 则完全移除
                toUpdate.setContent(new byte[0]);
                return;
            }

            List<Object> dics = null;
            // With no values, this template is matched directly and the new empty dictionary is
            // filled by the match; otherwise the template is first rendered with those values into
            // a temporary file at toUpdate's path, and that rendered file is matched instead.
            if (dic == null || dic.count() == 0)
            {
                dic = new SimpleDicImpl();
                dics = Match(toUpdate, dic, true, context);
            }
            else
            {
                byte[] contentOfFileTemplate = getFileContent(dic, null, context);
                ConfigFile tempFileCfg = ConfigFile.getConfigFile(toUpdate.getPath(), contentOfFileTemplate);

                dics = TemplateFileHelper.getTemplateFileHelper(this, tempFileCfg).Match(toUpdate, dic, true, context);
            }

            // Removal uses this template's own helper together with the match results, and nothing
            // changes when nothing matched.
            if(dics != null && dics.Count > 0) {
                // 文件匹配, 可挖去相通的数据
                _helper.removeFileContent(dic, toUpdate, dics, context);
            }
        }

        // 更新配置期间的数据
        public void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew)
        {
            // Passed straight to the helper built in Parse.
            _helper.updateConfigInfos(l, forceNew);
        }

        // 获取文件内容
        public byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate ,IContext context)
        {
            if(_fileExtraInfos != null && _fileExtraInfos.getExists() != null)
            {
                // The exists condition is evaluated against the current values.
                bool exists = TemplateFileHelper.getBoolValue(dic, _fileExtraInfos.getExists(), context);
                if (!exists)
                {
                    // A part that should not exist leaves the content of toUpdate as it is; a
                    // whole file becomes empty.
                    if (getIsPart() && toUpdate != null && toUpdate.getContent() != null)
                    {
                        return toUpdate.getContent();
                    }
                    else
                        return new byte[0];
                }
            }
            // Old templates always render to nothing.
            if (getIsOld())
                return new byte[0];

            Encoding encoding = _fileExtraInfos == null ? null : _fileExtraInfos.getEncoding();
            // Out-only templates use the content supplied by the extra infos, falling back to
            // normal rendering when that is null.
            if(_fileExtraInfos != null && _fileExtraInfos.getIsOutOnly())
            {
                byte[] result = _fileExtraInfos.getContent(context);
                if(result != null)
                    return result;
            }

            try
            {
                // These flags are written into the caller's dictionary and stay there after the
                // call.
                dic[JSMinimumNames.IN_FILE_TEMPLATE] = true;
                dic[ICSharpNames.IN_QUOTOP_PROT] = true;
                dic[JSMinimumNames.IS_STR_BLOCK] = false;
                dic[ICSharpNames.REPLACE_VARIABLES] = false;
                 
                // The encoding is null when no extra infos are attached.
                return _helper.getFileContent(dic, toUpdate, context,encoding);
            }
            catch (Exception)
            {
                // A rendering failure goes to the caller: an empty content would be written as the file.
                throw;
            }
        }

        // 是否匹配配置
        public List<Object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch,IContext context)
        {
            // The type and path check comes first; MatchContent alone compares types but not
            // paths.
            if (!isFileConcord(file, exactMatch, context))
                return null;

            return MatchContent(file, dic, exactMatch, context);
        }

        // 是否匹配配置
        public List<Object> MatchContent(ConfigFile file, ISimpleDic dic, bool exactMatch,IContext context)
        {
            // Files of a different ConfigFile type never match.
            if (file.GetType() != _innerFile.GetType())
            {
                return null;
            }
            // Out-only templates accept whatever match parts the file already reports, copied into
            // a new list.
            if (getExtraInfos() != null && getExtraInfos().getIsOutOnly())
            {
                List<Object> parts = new List<object>();
                parts.AddRange(file.getMatchParts());
                return parts;
            }
            
            return _helper.Match(file, dic, exactMatch, context);
        }

        // 解析文件
        public bool Parse(string path, IncludeProvider includeProvider)
        {
            // Existing files with a provider are read raw if binary and otherwise through the
            // provider's text processing; existing files without a provider are read raw; a
            // missing file gives empty content.
            bool exists = File.Exists(path);
            if (exists && includeProvider != null)
            {
                Utilities.FILE_TYPE ftype = Utilities.getFileType(path, 40);
                switch (ftype)
                {
                    // 二进制文件直接读取
                    case Utilities.FILE_TYPE.FILE_BINARY:
                        _content = File.ReadAllBytes(path);
                        break;

                    default:
                        _content = StringUtilities.string2Bytes(includeProvider.treatFile(path));
                        break;
                }
            }
            else if (exists)
                _content = File.ReadAllBytes(path);
            else
                _content = new byte[0];
            bool hasFormat = false;
            string extension = String.Empty;

            // Marker extensions are stripped from the right until an unknown one is reached, e.g.
            // "b.lua.part.2" sets index 2 and part, then stops at ".lua" with path "b.lua". When
            // markers conflict, the leftmost one is handled last and wins.
            while (true)
            {
                extension = Path.GetExtension(path);
                if (String.IsNullOrEmpty(extension))
                    break;

                if (extension.Equals(".part", StringComparison.InvariantCultureIgnoreCase))
                    _isPart = true;
                else if (extension.Equals(".ext", StringComparison.InvariantCultureIgnoreCase))
                {
                    hasFormat = true;
                    _dontUseTemplate = false;
                }
                else if (extension.Equals(".old", StringComparison.InvariantCultureIgnoreCase))
                {
                    _isOld = true;
                }
                else if (extension.Equals(".tt", StringComparison.InvariantCultureIgnoreCase))
                {
                    hasFormat = true;
                    _dontUseTemplate = true;
                }
                else if (extension.Equals(".multi", StringComparison.InvariantCultureIgnoreCase))
                {
                    hasFormat = true;
                    _dontUseTemplate = false;
                    _isMulti = true;
                }
                else if (extension.Equals(".renum", StringComparison.InvariantCultureIgnoreCase))
                {
                    hasFormat = true;
                    _dontUseTemplate = false;
                    _forceRenumber = true;
                }
                else if (extension.Equals(".norenum", StringComparison.InvariantCultureIgnoreCase))
                {
                    hasFormat = true;
                    _forceRenumber = false;
                }
                else if (extension.Length > 1 && StringUtilities.isAllDigit(extension, 1, 10) >= 0)
                {
                    // An all-digit extension is an index and also makes the file a part.
                    _indice = extension.Substring(1);
                    _isPart = true;
                }
                else
                    break;
                path = path.Substring(0, path.Length - extension.Length);
            }
            string configFilePath = Path.GetFileName(path);
            // This climbs the directories up to the one named "templates" (the readers' "Templates"
            // folder), or until the remaining path is 5 characters or shorter, and joins the names
            // with "/" as the device names its files. For example ".../Templates/a/b.lua" becomes
            // "/a/b.lua".
            for (string p = Path.GetDirectoryName(path); p.Length > 5 && !string.Equals(Path.GetFileName(p), "templates", StringComparison.OrdinalIgnoreCase); p = Path.GetDirectoryName(p))
            {
                configFilePath = Path.GetFileName(p) + "/" + configFilePath;
            }
            // The leading "/" is always added, so a file directly under the stop folder becomes
            // "/b.lua".
            configFilePath = "/" + configFilePath;
            _path = configFilePath;
            // The inner file is built from the rebuilt path, not the disk path, and the helper is
            // created from it.
            _innerFile = ConfigFile.getConfigFile(configFilePath, _content, true);
            _helper = TemplateFileHelper.getTemplateFileHelper(this, _innerFile);

            // Without a marker, only names ending in .lua, .cs or .java (case-sensitive) are
            // treated as templates, and all others are copied unchanged.
            if (!hasFormat)
            {
                _dontUseTemplate = !(configFilePath.EndsWith(".lua") || configFilePath.EndsWith(".cs") || configFilePath.EndsWith(".java"));
            }

            // _hasFormatting is only set when the template is used, so for copied files it keeps
            // its earlier value, false on a new object.
            if (!_dontUseTemplate)
            {
                _hasFormatting = _helper.Parse();
            }

            // The returned value is whether the helper found formatting, not whether a marker
            // extension was seen.
            return _hasFormatting;
        }

        // 内部文件
        public ConfigFile getInnerFile()
        {
            return _innerFile;
        }
        
        // 描述
        public override string ToString()
        {
            // Uses the rebuilt relative path, not the disk path.
            return "TemplateFile->" + _path;
        }
    }
}
