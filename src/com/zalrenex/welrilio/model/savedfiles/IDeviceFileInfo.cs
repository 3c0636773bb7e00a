using com.zalrenex.wijilib;
using System;

namespace com.zalrenex.welrilio.model.savedfiles
{
  /// <summary>
  /// Information about one saved device file on disk.
  /// </summary>
  public interface IDeviceFileInfo : ISavedInfos
  {
    string getFileName();

    string getFilePath();

    DateTime getFileLastWrite();

    /// <summary>
    /// When allowCalculate is false, the provider that is already defined is returned without being
    /// recomputed, even if it is out of date.
    /// </summary>
    IDataProvider getDataProvider(bool allowCalculate);

    /// <summary>
    /// gets the IJIDevice built from configuration file
    /// </summary>
    /// <param name="allowCalculate"> if true if the provider is not already defined or not
    /// up to date the method try to calculate it otherwise it return the already defined
    /// provider</param>
    /// <returns>the IJIDevice</returns>
    IJIDevice getDeviceConfig(bool allowCalculate);
  }
}
