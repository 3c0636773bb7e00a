/*
 * Contract for a block template. A block has an id, a name and a family, plus inputs, outputs and
 * schedule data, named fields and template files. It also has several conditions, each available
 * as a parsed MathElement and as its source string: for, test, canAdd, valid and onLoad. The test
 * methods check these conditions against a context or against device boards. A block can link to
 * the block that replaces it and to the older blocks it replaces. It can also match existing files
 * back to field values.
 */
using System;
using System.Collections.Generic;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.parser;
using System.Globalization;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// IComparable lets block lists be ordered with List.Sort or LINQ's default ordering, which
    /// call CompareTo.
    /// </summary>
    public interface IBlockInfo: IComparable<IBlockInfo>
    {
        int id();
        string name();
        string getDirectory();
        DateTime getLastFileChanged();
        /// <summary>
        /// Gets a For.
        /// </summary>
        MathElement getFor();
        string getForString();
        string getBlockFamily();
        int[] getInputs();
        string[] getOutputs();
        /// <summary>
        /// Gets weight of the block for UI display
        /// </summary>
        double getUiWeight();
        string getCron();
        int getMaxCron();
        string getCronCommand();
        string[] getOldCronCommands();
        IAuxCron getAuxCron();
        List<IFieldInfo> getOtherCrons();
        Dictionary<string, IFieldInfo> getFields();
        IFieldInfo getField(string name);
        List<IBlockFileInfo> getFiles();
        System.Resources.ResourceManager getResourceManager();
        System.Resources.ResourceManager getGlobalResourceManager();
        string[] getUse();
        bool getForce();
        MathElement getTest();
        string getTestString();
        MathElement getCanAdd();
        string getCanAddString();
        double getVersion();
        String getBlockVariant();
        string getValidString();
        MathElement getValid();
        bool testForDevice(DeviceBoards boards, IContext deviceContext);
        bool testFor(IContext context);
        bool testTest(IContext context);
        bool testUses(DeviceBoards boards);
        bool testUses(DeviceBoards boards, IContext context);
        bool testInputs(DeviceBoards boards);
        string[] getOnLoadString();
        MathElement getOnLoad();
        string getImagePath();
        object getImageObject();
        String getDefaultActionName();
        IFieldInfo getDefaultAction();
        /// <summary>
        /// Old and new blocks are linked in both directions: the old block points to its
        /// replacement, and the replacement collects its old blocks through addOldBlockInfos.
        /// </summary>
        IBlockInfo getNewBlockForOld();
        void addOldBlockInfos(IBlockInfo child);
        List<IBlockInfo> getOldBlocksInfos();
        MathParser getMathParser();
        IFieldInfo createList(String name, double min, double max);
        // Gets a list of match results, using getFields. Files are still needed to get encoding
        List<TemplateMatchResult> Match(IEnumerable<ConfigFile> files, ISimpleDic dic, bool exactMatch, IContext context);
        string getTranslatedName(CultureInfo culture);
        string getTranslation(string name, string ifNoValue, CultureInfo culture = null);
        string getUserText(IContext ctx, IParamsHolder paramsHolder);
        bool isBlockTemplate();
        Dictionary<string, IBlockOverrideInfo> getContainedBlocksOverrides();
        bool getNoRenumFileNames();
        bool isUniqueBlock();
    }
    /// <summary>
    /// A block that overrides another. Its BaseBlock can be set after it is created, and it also
    /// points to the template that contains it.
    /// </summary>
    public interface IBlockOverrideInfo : IBlockInfo
    {
        IBlockInfo BaseBlock { get; set; }
        IBlockInfo getParentTemplate();
    }

}
