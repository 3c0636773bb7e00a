/*
 * Contracts for reading board descriptions and block templates. A reader maps board names to board
 * infos and picks templates by config version, context, boards or variant. Boards expose their
 * peripherals, daughter boards and inputs.
 */
using System.Collections.Generic;
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public interface IBoardInfos: IInfos
    {
        IBoardPeriph[] getPeripherals();
        IBoardDaughterInfos[] getDaughterBoardsInfos();
        string[] getInputs(bool externals);
        TranslatedValue<int> getTranslatedName(int periph);
        int getDefaultMask();
        string getFirmwareSpecific();
    }
    public interface IBoardInfosReader
    {
        Dictionary<string, IBoardInfos> getBoardsInfos();
        IBoardInfos getBoardInfo(string boardName);
        List<IBlockInfo> getConfigTemplates(string configVersion);
        List<IBlockInfo> getConfigTemplates(IContext paramHolder, string configVersion);
        /// <summary>
        /// This is the overload that takes the device boards and a template variant string.
        /// </summary>
        List<IBlockInfo> getConfigTemplates(IContext context, DeviceBoards boards, string templatesVariant);
        
    }
    public interface IBoardPeriph : IBaseInfos
    {
        IInOutInfos getInOutInfos();
        int getInterrupt();
        bool hasInterrupt();
    }
}
