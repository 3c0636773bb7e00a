/*
 * Outcome of a modem configuration: OK, or the kind of failure.
 */
namespace com.zalrenex.wijilib.actions
{
    public enum ModemConfigResult { OK, COM_ERROR, SIM_ERROR, BAND_ERROR, RAT_ERROR, OTHER_ERROR }
}
