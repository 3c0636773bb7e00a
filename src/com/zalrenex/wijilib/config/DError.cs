namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Singleton sentinel with no state; compare it by reference.
    /// </summary>
    public class DError
    {

        public static DError Instance
        {
            get { return _i; }
        }
        private DError() { }

        private static DError _i = new DError();
    }
}
