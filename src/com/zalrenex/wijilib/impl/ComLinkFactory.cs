/*
 * A single shared instance picks a link implementation by protocol version and returns it wrapped
 * with the com and wijicom objects.
 */
using com.zalrenex.comport;

namespace com.zalrenex.wijilib.impl
{
    public class ComLinkFactory
    {
        private static ComLinkFactory _instance = new ComLinkFactory();

        private ComLinkFactory()
        {
        }

        public static ComLinkFactory Instance
        {
            get
            {
                return _instance;
            }
        }

        public IAdvancedComLink getComLink(ICom com, WijiCom wijicom, int protocolVersion)
        {
            ComLink link = null;
            // Only version 1 selects ComLink; any other value, including 0 or negative, gets
            // ComLink_V2.
            if (protocolVersion == 1)
            {
                link = new ComLink(com, wijicom);
            }
            else
            {
                link = new ComLink_V2(com, wijicom);
            }
            return new ComLinkWrapper(com, wijicom, link);
        }
    }
}
