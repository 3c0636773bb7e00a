/*
 * Caches and hands out the command language object that matches a device, chosen from its device
 * type, firmware software type and firmware revision. Callers reach it only through the static
 * instance. Both getLanguage overloads end in the IFirmwareState one, which runs a chain of device
 * type checks and then a revision or software type check inside one lock. Each language class is
 * built once and then kept in a dictionary keyed by that class, so every device that maps to the
 * same class gets the same object back, along with any state that object holds.
 */
using System.Collections.Generic;

namespace com.zalrenex.wijilib.Languages
{
    /// <summary>
    /// One shared language object per class; getLanguage builds each one the first time it is
    /// needed and hands back the same object after that.
    /// </summary>
    public class LanguageFactory
    {
        /// <summary>
        /// The constructor is private, so this field holds the only factory and therefore the only
        /// cache.
        /// </summary>
        public static readonly LanguageFactory instance = new LanguageFactory();

        /// <summary>
        /// Keyed by the concrete language class rather than by device, so a bridge box and a V3 box
        /// with revision 5 share one T0203. Nothing in this class removes entries, so each cached
        /// language lives as long as the factory.
        /// </summary>
        private Dictionary<System.Type, ILanguage> _languages = new Dictionary<System.Type, ILanguage>();

        /// <summary>
        /// Guards the cache so two threads cannot both add the same type, which would throw in
        /// Dictionary.Add.
        /// </summary>
        private object _languagesLock = new object();

        /// <summary>
        /// Private so that no second cache can be created outside this class.
        /// </summary>
        private LanguageFactory()
        {
        }

        /// <summary>
        /// Returns null for a null state, an empty device type, or a type or revision with no
        /// match, for example an access point with software type 3.
        /// </summary>
        public ILanguage getLanguage(IFirmwareState state)
        {
            // The null check comes first so that DeviceType is never read from a null state.
            if (state == null || string.IsNullOrEmpty(state.DeviceType))
                return null;
            // Stays null when no branch below matches, and that null is what the method returns.
            ILanguage lang = null;
            // The lock covers the lookup, the construction and the Add together, so a language
            // constructor runs while the lock is held and other callers wait until it finishes.
            lock (_languagesLock)
            {
                // ************************************************
                // BOXES
                // ************************************************
                if (DeviceInformations.isBridgeBox(state.DeviceType) || DeviceInformations.isV3(state.DeviceType))
                {
                    // The revision is decimal and the tests are checked in order, so each range
                    // starts where the one before ends. 6.5 goes to T0203_2, 19.01 to T0203_19 and
                    // 19.02 to T0203_19_2.
                    if (state.FirmwareRevision <= 6)
                    {
                        // Each branch follows the same steps: look up the class, and build and
                        // store it only when it is missing. The object stored is the one returned,
                        // so the first call and later calls give the same instance.
                        if (!_languages.TryGetValue(typeof(Languages.T0203), out lang))
                        {
                            lang = new Languages.T0203();
                            _languages.Add(typeof(Languages.T0203), lang);
                        }
                    }
                    else if (state.FirmwareRevision < 17)
                    {
                        // A revision above 6 and below 17 lands here; 6.01 and 16.99 both map to
                        // T0203_2.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_2), out lang))
                        {
                            lang = new Languages.T0203_2();
                            _languages.Add(typeof(Languages.T0203_2), lang);
                        }
                    }
                    else if (state.FirmwareRevision < 18)
                    {
                        // Only revisions from 17 up to, but not including, 18 reach this branch;
                        // 17.5 maps to T0203_3.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_3), out lang))
                        {
                            lang = new Languages.T0203_3();
                            _languages.Add(typeof(Languages.T0203_3), lang);
                        }
                    }
                    else if (state.FirmwareRevision < 19)
                    {
                        // A revision of 18 to below 19 maps to T0203_18; 19 itself moves on to the
                        // next test.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_18), out lang))
                        {
                            lang = new Languages.T0203_18();
                            _languages.Add(typeof(Languages.T0203_18), lang);
                        }
                    }
                    else if (state.FirmwareRevision < 19.02m)
                    {
                        // Only the narrow range from 19 to below 19.02 uses T0203_19.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_19), out lang))
                        {
                            lang = new Languages.T0203_19();
                            _languages.Add(typeof(Languages.T0203_19), lang);
                        }
                    }
                    else if (state.FirmwareRevision < 20.03m)
                    {
                        // Revisions 19.02 through 20.02 use T0203_19_2; 20.03 is the first value
                        // that falls through to the next test.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_19_2), out lang))
                        {
                            lang = new Languages.T0203_19_2();
                            _languages.Add(typeof(Languages.T0203_19_2), lang);
                        }
                    }
                    else if (state.FirmwareRevision < 21)
                    {
                        // Covers 20.03 up to below 21; for example, 20.5 maps to T0203_20_2.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_20_2), out lang))
                        {
                            lang = new Languages.T0203_20_2();
                            _languages.Add(typeof(Languages.T0203_20_2), lang);
                        }
                    }
                    else
                    {
                        // Every revision of 21 or higher, with no upper limit, maps to T0203_21.
                        if (!_languages.TryGetValue(typeof(Languages.T0203_21), out lang))
                        {
                            lang = new Languages.T0203_21();
                            _languages.Add(typeof(Languages.T0203_21), lang);
                        }
                    }
                }
                // ************************************************
                // ACCESS_POINT
                // ************************************************
                else if (DeviceInformations.isAccessPoint(state.DeviceType))
                {
                    // Only software types 1 and 2 are handled here; any other value leaves lang
                    // null for an access point.
                    if (state.FirmwareSoftwareType == 1)
                    {
                        if (!_languages.TryGetValue(typeof(Languages.T200X_1), out lang))
                        {
                            lang = new Languages.T200X_1();
                            _languages.Add(typeof(Languages.T200X_1), lang);
                        }
                    }
                    else if (state.FirmwareSoftwareType == 2)
                    {
                        if (!_languages.TryGetValue(typeof(Languages.T200X_2), out lang))
                        {
                            lang = new Languages.T200X_2();
                            _languages.Add(typeof(Languages.T200X_2), lang);
                        }
                    }
                }
                // ************************************************
                // LEVEL_SENSOR
                // ************************************************
                else if (DeviceInformations.isLevelSensor(state.DeviceType))
                {
                    // A level sensor whose software type is neither 1 nor 2 gets null.
                    if (state.FirmwareSoftwareType == 1)
                    {
                        // Generation 1 level sensors use M01XX_1A; every other generation with
                        // software type 1 uses M01XX_1.
                        if (DeviceInformations.getDeviceGeneration(state.DeviceType, state) == 1)
                        {
                            // The generation test receives the whole state as well as the device
                            // type, so the device type alone may not settle the choice.
                            if (!_languages.TryGetValue(typeof(Languages.M01XX_1A), out lang))
                            {
                                lang = new Languages.M01XX_1A();
                                _languages.Add(typeof(Languages.M01XX_1A), lang);
                            }
                        }
                        else
                        {
                            if (!_languages.TryGetValue(typeof(Languages.M01XX_1), out lang))
                            {
                                lang = new Languages.M01XX_1();
                                _languages.Add(typeof(Languages.M01XX_1), lang);
                            }
                        }
                    }
                    else if (state.FirmwareSoftwareType == 2)
                    {
                        // For software type 2, revision 1 goes to M01XX_2, 8 and up to M01XX_3,
                        // and any other value below 8 to M01XX_2_2.
                        if (state.FirmwareRevision == 1)
                        {
                            // Only an exact revision of 1 selects M01XX_2; 1.5, for example, fails
                            // this test and, being below 8, goes to M01XX_2_2.
                            if (!_languages.TryGetValue(typeof(Languages.M01XX_2), out lang))
                            {
                                lang = new Languages.M01XX_2();
                                _languages.Add(typeof(Languages.M01XX_2), lang);
                            }
                        }
                        else if (state.FirmwareRevision >= 8)
                        {
                            // The test is inclusive, so revision 8 itself maps to M01XX_3.
                            if (!_languages.TryGetValue(typeof(Languages.M01XX_3), out lang))
                            {
                                lang = new Languages.M01XX_3();
                                _languages.Add(typeof(Languages.M01XX_3), lang);
                            }
                        }
                        else
                        {
                            if (!_languages.TryGetValue(typeof(Languages.M01XX_2_2), out lang))
                            {
                                lang = new Languages.M01XX_2_2();
                                _languages.Add(typeof(Languages.M01XX_2_2), lang);
                            }
                        }
                    }
                }
                // ************************************************
                // TEMP_SENSOR
                // ************************************************
                else if (DeviceInformations.isTempSensor(state.DeviceType))
                {
                    // Unlike the access point and level sensor branches, this one has a catch-all
                    // else, so a temp sensor always gets a language: software type 1 maps to T300X
                    // and any other value, 0 included, maps to T300X_2.
                    if (state.FirmwareSoftwareType == 1)
                    {
                        if (!_languages.TryGetValue(typeof(Languages.T300X), out lang))
                        {
                            lang = new Languages.T300X();
                            _languages.Add(typeof(Languages.T300X), lang);
                        }
                    }
                    else
                    {
                        if (!_languages.TryGetValue(typeof(Languages.T300X_2), out lang))
                        {
                            lang = new Languages.T300X_2();
                            _languages.Add(typeof(Languages.T300X_2), lang);
                        }
                    }
                }
                // ************************************************
                // DATA_LOGGER
                // ************************************************
                else if (DeviceInformations.isDataLogger(state.DeviceType))
                {
                    // A data logger gets T3020 whatever its revision or software type.
                    if (!_languages.TryGetValue(typeof(Languages.T3020), out lang))
                    {
                        lang = new Languages.T3020();
                        _languages.Add(typeof(Languages.T3020), lang);
                    }
                }
                // ************************************************
                // OVERFLOW
                // ************************************************
                else if (DeviceInformations.isStandAloneOverflow(state.DeviceType))
                {
                    // The stand-alone overflow device also has a single language whatever its
                    // firmware values.
                    if (!_languages.TryGetValue(typeof(Languages.M6102), out lang))
                    {
                        lang = new Languages.M6102();
                        _languages.Add(typeof(Languages.M6102), lang);
                    }
                }
                else if (DeviceInformations.isCentral(state.DeviceType))
                {
                    // The central check comes last, so a device type that also passes an earlier
                    // check never reaches it, because the first matching check wins.
                    if (!_languages.TryGetValue(typeof(Languages.T0202), out lang))
                    {
                        lang = new Languages.T0202();
                        _languages.Add(typeof(Languages.T0202), lang);
                    }
                }
            }
            // The return happens after the lock is released, so callers may use the same shared
            // object on several threads at once.
            return lang;
        }

        /// <summary>
        /// Callers that hold a DeviceState use this overload, which leads to the same cached
        /// objects as the IFirmwareState overload.
        /// </summary>
        public ILanguage getLanguage(DeviceState state)
        {
            // Returns early, before the cast, so a null DeviceState yields null just as a null
            // IFirmwareState does.
            if (state == null)
                return null;
            // Passes through to the IFirmwareState overload, which does the device type checks.
            return getLanguage((IFirmwareState)state);
        }
    }
}
