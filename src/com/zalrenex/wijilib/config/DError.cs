/*
 * Exposes one shared instance through a static property; the private constructor prevents any
 * other instance.
 */
namespace com.zalrenex.wijilib.config
{
    public class DError
    {

        public static DError Instance
        {
            get { return _instance; }
        }
        private DError() { }

        private static DError _instance = new DError();
    }
}
