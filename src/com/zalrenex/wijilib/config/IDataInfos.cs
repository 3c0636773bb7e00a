/*
 * Contract for a data entry whose type, channel and name all depend on the context it is read in.
 */
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public interface IDataInfos
    {
        int getDatatype(IContext context);
        int getChannel(IContext context);
        string getName(IContext context);
        string getTranslation(IContext context, bool channel, IBlockInfo template, System.Globalization.CultureInfo culture);
        string ToString(IContext context);
        string[] getLinks();
    }
}
