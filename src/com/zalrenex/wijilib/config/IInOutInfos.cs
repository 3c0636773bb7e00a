using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;
using com.zalrenex.wijilib.Objects.config;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Metadata of a board input or output, with its config options and links.
    /// </summary>
    public interface IInOutInfos : IInfos
    {
        /// <summary>
        /// Gets the name of the block prefix.
        /// </summary>
        /// <returns></returns>
        string getBaseName();
        /// <summary>
        /// Linked in/outs; IsLinkOnly marks entries that exist only as links.
        /// </summary>
        IInOutInfos[] getLinks();
        bool IsLinkOnly();
        int[] getDataIds();
        int getAdvancedLevel();
		bool getNeedToEnable();
        IConfigInfos[] getConfigurationOptions();
        string getDefaultConfigFile();
        string getForcedConfigFile();
        string getTemplateConfigFile();
        string getUnique();
        bool getIsInput();
        bool getIsOutput();
        bool getIsExtern();
        string getPeriphCommand();
        string[] getInputs(bool externals);
        /// <summary>
        /// Gets the max volt for Us board
        /// </summary>
        int getUsMaxVolt();
        /// <summary>
        /// Gets the min volt for Us board
        /// </summary>
        int getUsMinVolt();
        /// <summary>
        /// Gets the hertz for Us board
        /// </summary>
        int getUsHertz();
        /// <summary>
        /// Gets the us power values
        /// </summary>
        int[][] getUsPowerValues();
        IInOutInfos getWithChildrenInfos();
    }
}
