/*
 * Orders block templates by UI weight through PHU.Compare; negative weights sort as 100.
 */
using System.Collections;
using System.Collections.Generic;

namespace com.zalrenex.wijilib.config
{
    public class ConfigTemplatesSorter : IComparer<IBlockInfo>
    {
        public int Compare(IBlockInfo x, IBlockInfo y)
        {
            return PHU.Compare(x, y);
        }
    }
}
