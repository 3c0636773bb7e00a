using com.zalrenex.parser;
using com.zalrenex.wijilib;
using com.zalrenex.wijilib.config;
using System.Collections.Generic;
using System.Resources;

namespace com.zalrenex.welrilio.model
{
  /// <summary>
  /// Configuration whose parameters are defined by templates. Values are read and written by
  /// parameter name, and templates decide which names exist.
  /// </summary>
  public interface ITemplatedParams
  {
    //########################################################################
    //#                                                                      #
    //#  ACCESSORS                                                           #
    //#                                                                      #
    //########################################################################


    //**********************************************************************
    //*  getName
    //**********************************************************************
    /// <summary>
    /// Gets the Name of this configuration.
    /// Usually it's just the device's serial number,
    /// but for configurations based on <c>BridgeBox</c>, it's more complex.
    /// Only describe the datas, not the instrument itself.
    /// </summary>
    /// <returns> the name</returns>
    string getName();


    //**********************************************************************
    //*  getParamConfigId
    //**********************************************************************
    /// <summary>
    /// Gets the identifier of this parameter configuration.
    /// </summary>
    /// <returns> the id</returns>
    string getParamConfigId();


    //**********************************************************************
    //*  getBaseResourceManager
    //**********************************************************************
    /// <summary>
    /// Gets the resource manager of the base strings.
    /// </summary>
    /// <returns>the <c>ResourceManager</c>, or <c>null</c></returns>
    ResourceManager getBaseResourceManager();


    //**********************************************************************
    //*  getDefaultMathContext
    //**********************************************************************
    /// <summary>
    /// Gets the default <c>IContext</c> for this configuration.
    /// </summary>
    /// <returns>the default context</returns>
    IContext getDefaultMathContext();


    //**********************************************************************
    //*  getMathParser
    //**********************************************************************
    /// <summary>
    /// Gets the <c>MathParser</c> to use for formulas in the templates.
    /// </summary>
    /// <returns>the parser</returns>
    MathParser getMathParser();


    //**********************************************************************
    //*  getBoardInfosReader
    //**********************************************************************
    /// <summary>
    /// Gets a reader for the BoardInfos file.
    /// </summary>
    /// <returns>the reader</returns>
    IBoardInfosReader getBoardInfosReader();


    //########################################################################
    //#                                                                      #
    //#  TEMPLATED VALUES                                                    #
    //#                                                                      #
    //########################################################################


    //**********************************************************************
    //*  getValue                                          [ITemplatedParams]
    //**********************************************************************
    /// <summary>
    /// Gets the current value of a named parameter.
    /// </summary>
    /// <param name="name">name of the parameter</param>
    /// <param name="returnDefault">
    /// return the default value if actual value is null
    /// </param>
    /// <returns>the value</returns>
    object getValue(string name, bool returnDefault);


    //**********************************************************************
    //*  setValue                                          [ITemplatedParams]
    //**********************************************************************
    /// <summary>
    /// Sets a value for a named parameter.
    /// </summary>
    /// <param name="name">
    /// name of the parameter (must be defined in an available template)
    /// </param>
    /// <param name="value">the value to set</param>
    /// <param name="validate">
    /// should the value be validated (via the definition)
    /// </param>
    /// <returns>whether the value could be set</returns>
    bool setValue(string name, object value, bool validate);


    //**********************************************************************
    //*  toFiles
    //**********************************************************************
    /// <summary>
    /// Fills the configuration files from the actual values (used for sending
    /// configuration).
    /// </summary>
    /// <returns>the associated files, with creation information</returns>
    MemoryFile[] toFiles();


    //########################################################################
    //#  CONFIGURATION                                                       #
    //########################################################################


    //**********************************************************************
    //*  getInfos
    //**********************************************************************
    /// <summary>
    /// Gets the internal info holder.
    /// </summary>
    /// <returns> the info holder</returns>
    TemplatedParamsInfos getInfos();


    //**********************************************************************
    //*  clearConfiguration                                [ITemplatedParams]
    //**********************************************************************
    /// <summary>
    /// Clears the configuration.
    /// WARNING: THIS METHOD SHOULD ONLY BE CALLED AFTER
    /// DISCONNECTING FROM THE DEVICE. 
    /// </summary>
    /// <param name="reinit">whether to also re-initialize the configuration</param>
    void clearConfiguration(bool reinit);


    //**********************************************************************
    //*  clearFiles                                        [ITemplatedParams]
    //**********************************************************************
    /// <summary>
    /// Clears this instance.
    /// </summary>
    void clearFiles();


    //**********************************************************************
    //*  hasConfigChanged                                  [ITemplatedParams]
    //**********************************************************************
    /// <summary>
    /// Determines whether configuration has changed.
    /// </summary>
    /// <returns> a boolean indicating that the config has changed</returns>
    bool hasConfigChanged();

    /// <summary>
    /// Initializes the architecture for the configuration.
    /// </summary>
    /// <returns> boolean whether data layout changed</returns>
    bool initConfig();


    //**********************************************************************
    //*  fromDictionary                                    [ITemplatedParams]
    //**********************************************************************
    /// <summary>
    /// Resets this device configuration from the dictionary.
    /// </summary>
    /// <param name="datas">data dictionary</param>
    void fromDictionary(IDictionary<string, object> datas);


    //**********************************************************************
    //*  toDictionary
    //**********************************************************************
    /// <summary>
    /// Saves this device configuration as dictionary.
    /// </summary>
    /// <returns> a dictionary</returns>
    IDictionary<string, object> toDictionary();


    //**********************************************************************
    //*  getUsedFileInfos
    //**********************************************************************
    /// <summary>
    /// Gets the list of file definitions with their associated context
    /// (used when the configuration must be sent). 
    /// </summary>
    /// <returns>the list</returns>
    List<KeyValuePair<IContext, IFileInfos>> getUsedFileInfos();


    //**********************************************************************
    //*  getUsedTemplates
    //**********************************************************************
    /// <summary>
    /// Gets the templates having been used to compute this parameters.
    /// </summary>
    /// <returns>the list</returns>
    /// <seealso cref="ITemplatedParams.getUsedFileInfos" />
    Dictionary<string, IBlockInfo> getUsedTemplates();


    //########################################################################
    //#                                                                      #
    //#  DEFINITIONS                                                         #
    //#                                                                      #
    //########################################################################


    //**********************************************************************
    //*  getDefinition                                     [IDefinitionHolder]
    //**********************************************************************
    /// <summary>
    /// Gets the IFieldInfo definition for the named parameter.
    /// </summary>
    /// <param name="name">name of the parameter</param>
    /// <returns>the field info, or <c>null</c></returns>
    IFieldInfoWithContext getDefinition(string name);


    //########################################################################
    //#                                                                      #
    //#  DEVICE TEST                                                         #
    //#                                                                      #
    //########################################################################

    /// <summary>
    /// Returns whether to test the device when retrieving the configuration. This
    /// allows for some configuration elements to be hidden until a device is
    /// connected.
    /// </summary>
    /// <returns>a boolean indicating whether to test the device</returns>
    bool getDoTestRead();
    /// <summary>
    /// This setter pairs with getDoTestRead. It changes whether a test read is done when the
    /// configuration is next retrieved.
    /// </summary>
    void setDoTestRead(bool value);


    //**********************************************************************
    //*  getTestReadExtraFiles
    //**********************************************************************
    /// <summary>
    /// Gets the list of extra files names that are potentially needed.
    /// </summary>
    /// <returns>the list</returns>
    List<string> getTestReadExtraFiles();
    
    /// <summary>
    /// Gets the list of results of getDoMatch calls for extra files that
    /// were potentially needed during the test process.
    /// </summary>
    /// <returns>the list</returns>
    List<TemplateMatchResult> getTestReadExtraResult();
    /// <summary>
    /// Reports whether files prepared for sending the configuration are currently held.
    /// </summary>
    bool hasSendConfigFiles();
    /// <summary>
    /// Discards the prepared send configuration. The return value reports whether anything was
    /// removed.
    /// </summary>
    bool removeSendConfiguration();
    IParamsHolder getParamsHolder();

    /// <summary>
    /// configure power level...
    /// </summary>
    /// <param name="value"> value the power in %</param>
    void setRfPower(int value);

    /// <summary>
    /// The contexts are keyed by name, and the same IContext instances appear as keys in
    /// getUsedFileInfos.
    /// </summary>
    Dictionary<string, IContext> getContexts();
    /// <summary>
    /// The variant selects among template sets; the templates returned by getUsedTemplates depend
    /// on it.
    /// </summary>
    string getTemplatesVariant();

    /// <summary>
    /// The base template is the root from which the other used templates are derived.
    /// </summary>
    IBlockInfo getBaseTemplate();

    /// <summary>
    /// must return true if this configuration can be apply to device.
    /// It's usefull for config compatibility like JiWiOld vs default config...
    /// </summary>
    /// <param name="device"> device to checked</param>
    /// <returns> true if this setting can be applied to that device false in other cases</returns>
    bool canApplyTo(IJIDevice device);
  }
}
