/*
 * Results of setting a PIN code, covering modem and SIM errors, PIN/PUK states, APN setup and
 * technology selection.
 */
namespace com.zalrenex.wijilib.actions
{
    public enum SetPinCodeResult { MODEM_ERROR, SIM_ERROR, READY, PIN, PUK, PIN2, PUK2, OTHER, SEEMS_OK, OTHER_ERROR, MODEM_RESET, APN_SET, OTHER_APN_SET, APN_TEST_OK, APN_TEST_ERROR, TECHNO_OK, TECHNO_FALLBACK, TECHNO_NONE, TECHNO_OTHER, APN_AND_PIN_SET }
}
