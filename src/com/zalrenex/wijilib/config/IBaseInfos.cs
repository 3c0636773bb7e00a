using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    /// <summary>
    /// Dotted full name and the short name that is its last part.
    /// </summary>
    public interface IBaseInfos
    {
        /// <summary>
        /// Gets the full name (dot separated)
        /// </summary>
        string fullName();
        /// <summary>
        /// Gets the short name.
        /// </summary>
        string name();
    }
    public interface IInfos : IBaseInfos
    {
        double getVersion();
        TranslatedValue<string> getTranslatedName();
    }
}
