/*
 * Adds a version, which starts at 1, and a translated name, which stays null until set, to the
 * named base infos; both getters just return the protected fields.
 */
using System;
using com.zalrenex.binary;

namespace com.zalrenex.wijilib.config
{
    public class Infos :BaseInfos, IInfos
    {

        public Infos(string fullName):base(fullName){}

        protected TranslatedValue<String> _translated;
		
        protected double _version=1;
        
        public double getVersion()
        {
            return _version;
        }

        public virtual TranslatedValue<string> getTranslatedName()
        {
            return _translated;
        }
    }
}
