/*
 * Base contract for controllers served over web sockets. It gives translations as dictionary
 * enumerators or per key; one overload takes a fallback value and a CultureInfo. It also exposes
 * DeviceBoards, an infos id, a loading flag and a UI-replace check, and takes the BaseWebService
 * to use.
 */
using com.zalrenex.wijilib.config;
using System.Collections;
using System.Globalization;

namespace com.zalrenex.welrilio.view
{
    public interface ICWsController
    {
        IDictionaryEnumerator getBaseTranslations();

        IDictionaryEnumerator getBaseInvariantTranslations();

        string getBaseTranslation(string key);

        string getBaseTranslation(string key, string noValue, CultureInfo culture);

        DeviceBoards getBoards();

        string getInfosId();

        bool getIsLoading();

        bool doUIReplace(string ack);

        void setWebService(BaseWebService service);
    }

    /// <summary>
    /// LoadingStatus sits beside the interface; Unknown is its zero value, so a default
    /// LoadingStatus is Unknown.
    /// </summary>
    public enum LoadingStatus
    {
        Unknown,
        Loading,
        Loaded,
        NotFound,
        Error
    }


}
