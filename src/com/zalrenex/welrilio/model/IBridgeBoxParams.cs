/*
 * Extends the device parameter contract with loading from memory files, US capabilities, RF power
 * and a single config file.
 */
using com.zalrenex.parser;
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model
{
  public interface IBridgeBoxParams : IDeviceParams
  {
    void clearFiles();

    void fromFiles(IEnumerable<MemoryFile> files);
    void fromFiles(IEnumerable<MemoryFile> files, IBridgeBoxParams cloneFrom, bool doToFiles);

    IUsCapabilities[] getUsCapabilities();

    void init();

    void setRfPower(int value);

    /// <summary>
    /// toConfigFile and fromConfigFile form a matched pair that converts the parameters to and from
    /// one file.
    /// </summary>
    MemoryFile toConfigFile();

    void fromConfigFile(MemoryFile file);

    IContext getDefaultMathContext();

  }
}
