using System.Globalization;

namespace com.zalrenex {
    /// <summary>
    /// Something that gives the translation of a key for a culture, or null when it has none.
    /// </summary>
    public interface ITranslationProvider {
        string getTranslation(string key, CultureInfo culture);
    }
}
