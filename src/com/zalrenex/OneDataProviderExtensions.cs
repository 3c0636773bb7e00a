namespace com.zalrenex
{
    public static class OneDataProviderExtensions
    {
        /// <summary>
        /// A copy of the provider that can be renamed or wrapped without touching the original: a
        /// proxy holding the current name and device infos and reading the same values.
        /// </summary>
        public static IOneDataProvider createClone(this IOneDataProvider dp)
        {
            return new OneDataProviderProxy(dp, dp.getName(), dp.getDevice(), dp.getDeviceSn(), dp.getDeviceName());
        }
    }
}
