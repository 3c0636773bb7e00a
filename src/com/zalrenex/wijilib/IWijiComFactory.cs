using com.zalrenex.comport;

namespace com.zalrenex.wijilib
{
    public interface IWijiComFactory
    {
        WijiCom getWijiCom(ICom com);
    }
}
