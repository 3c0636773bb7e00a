using System.Collections.Generic;
using System.Text;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Metadata of a template file: naming, encoding, lifecycle hooks and write rules.
    /// </summary>
    public interface IFileInfos : IInfos
    {
        string getRealOutputName(int num);
        /// <summary>
        /// Gets if output file stay unrenamed for process template
        /// </summary>
        bool getIsProcess();
		string[] getCreate();
        string[] getOnAdd(IContext context);
        string[] getOnChange(IContext context);
        string[] getOnDelete(IContext context);
        IBlockInfo getTemplate();
        IBlockFileInfo getTemplateFile();
        /// <summary>
        /// Gets the encoding or ASCII (original encoding for files is stored before)
        /// </summary>
        /// <returns></returns>
        System.Text.Encoding getEncoding();
        string getExists();
        /// <summary>
        /// If true, tells that the file is optional
        /// </summary>
        bool getOptional();
        /// <summary>
        /// If true, tellt that the file can be there multiple times
        /// </summary>
        bool? getMultiple();
        /// <summary>
        /// A null nullable flag means unset, which is different from false.
        /// </summary>
        bool? getPart();
        bool? getOld();
        /// <summary>
        /// If true, will renum the files (sorted by id), does not affect the templates files name,
        /// may not work if a file is optional and not present
        /// </summary>
        bool getRenumber();
        bool? getForceRenumber();
        bool? getParse();
        bool hasForceSend();
        bool getForceSend(IContext context);
        string[] getExtraInfos();
        Dictionary<string, string> getIniExists();
        int getWriteOnlyOnOtherChange();
        void setWriteOnlyOnOtherChange(int value);
        bool getIsOutOnly();
        byte[] getContent(IContext context);
        bool getNoRenumFileName();
    }
}
