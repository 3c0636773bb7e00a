/*
 * Contract for one file of a block template. It gives the file's path, its multi/part/old status
 * and its content. It can also build or remove that content for a ConfigFile, parse the template
 * with an include provider, and match existing files against it.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config.paramsHolder;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public interface IBlockFileInfo
    {
        string getPath();
        string getRealOutputPath(int num);
        string getPathWithIndice();
        bool getIsPart();
        bool getIsMulti();
        bool getIsOld();
        int getIndice();
        bool getDontUseTemplate();
        byte[] getContent();
        void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context);
        byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context);
        IBlockInfo getTemplate();
        bool Parse(string path, IncludeProvider includeProvider);
        /// <summary>
        /// Returns the matched values as an untyped list; exactMatch is passed through by the
        /// caller.
        /// </summary>
        List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context);
        ConfigFile getInnerFile();
        bool isFileConcord(ConfigFile file, bool exactMatch, IContext context);
        IFileInfos getExtraInfos();
    }
}
