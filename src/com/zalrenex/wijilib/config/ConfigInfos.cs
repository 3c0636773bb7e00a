/*
 * Base field info that also holds a link to its parent in/out infos, set and read through a plain
 * setter and getter.
 */
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public class ConfigInfos : BaseFieldInfo, IConfigInfos
    {

        protected IInOutInfos _parent;
		
        public ConfigInfos(string name):base(name){}

        public void setParent(IInOutInfos value)
        {
            _parent = value;
        }

        public IInOutInfos getParent()
        {
            return _parent;
        }
    }
}
