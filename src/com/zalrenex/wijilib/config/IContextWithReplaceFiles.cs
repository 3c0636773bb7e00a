/*
 * Context that also keeps a sorted map of file names to replace.
 */
using System.Collections.Generic;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public interface IContextWithReplaceFiles:IContext
    {
        SortedList<string, string> getFileNamesToReplace();
    }
}
