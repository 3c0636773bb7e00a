/*
 * Every operation of the template helper contract does nothing useful here: nothing is parsed or
 * matched, no field infos are added, and content comes out empty whether generated or removed.
 */
using System.Collections.Generic;
using System.Text;

using com.zalrenex;
using com.zalrenex.parser;

namespace com.zalrenex.wijilib.config
{
    public class TemplateFileUnknowHelper : TemplateFileHelper
    {
        private ConfigFile _innerFile;
        public TemplateFileUnknowHelper(TemplateFile templateFile, ConfigFile innerFile)
        {
            _templateFile = templateFile;
            _innerFile = innerFile;
        }
        /// <summary>
        /// Returning false reports that no formatting is available for this file.
        /// </summary>
        public override bool Parse()
        {
            return false;
        }
        public override void removeFileContent(ISimpleDic dic, ConfigFile toUpdate, List<object> lo, IContext context)
        {
            toUpdate.setContent(new byte[0]);
        }

        public override List<object> Match(ConfigFile file, ISimpleDic dic, bool exactMatch, IContext context)
        {
            return null;
        }
        public override void updateConfigInfos(Dictionary<string, IFieldInfo> l, bool forceNew)
        {
        }
        public override byte[] getFileContent(ISimpleDic dic, ConfigFile toUpdate, IContext context, Encoding enc)
        {
            return new byte[0];
        }
    }
}
