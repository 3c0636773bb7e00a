/*
 * Common contract for a device's parameter set, covering dictionary and file conversion, config
 * naming, device state, the test-read flag and template lookups.
 */
using System.Collections.Generic;

namespace com.zalrenex.welrilio.model
{
  public interface IDeviceParams
  {
    void fromDictionary(IDictionary<string, object> datas);

    string getConfigName();

    IJIDeviceState getDeviceState();

    bool getDoTestRead();

    string getFirstTemplateWithUs();

    string getName();

    ITemplatedParams getTemplatedParams();

    string[] getTemplatesWithControl(string controlName, bool returnFirst);

    bool IsLoadedFromFrame();

    /// <summary>
    /// Returns two flags, and the second one is nullable, so it may be left undetermined.
    /// </summary>
    KeyValuePair<bool, bool?> isRecordingSending();

    bool isTemplated();

    void setConfigName(string name);

    void setDeviceStateToUse(IJIDeviceState state);

    void setDoTestRead(bool value);

    IDictionary<string, object> toDictionary();

    MemoryFile[] toFiles();

    void clearConfiguration(bool reinit);

    /// <summary>
    /// Setter that pairs with isFromPartialSend below.
    /// </summary>
    void setIsFromPartialSend(bool fromPartial);

    bool isFromPartialSend();

  }
}
