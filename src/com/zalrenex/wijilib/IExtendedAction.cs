using com.zalrenex.comport;
using com.zalrenex.wijilib.actions;

namespace com.zalrenex.wijilib
{
    /// <summary>
    /// An action run on a device through a WijiCom (see ExtendedAction).
    /// </summary>
    public interface IExtendedAction
    {
        WijiCom WijiCom { get; set; }
        ICom Com { get; set; }
        IAdvancedComLink ComLink { get; set; }
        void setParameters(IActionParameters parameters);
        object run(string sensor, bool connect, bool sleep);
        void CancelAction();
    }
}
