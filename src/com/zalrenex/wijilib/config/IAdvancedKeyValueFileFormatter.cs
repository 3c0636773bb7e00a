/*
 * Supplies one AdvancedFormatter for the keys and one for the values of a key-value file.
 */
namespace com.zalrenex.wijilib.config
{
    public interface IAdvancedKeyValueFileFormatter
    {

        AdvancedFormatter getKeyFormatter();
        AdvancedFormatter getValueFormatter();
    }
}
