/*
 * Evaluates expressions for one block of the configuration. Names are cleaned, looked up in the
 * block first and then among the parent's options. Context operations go to the parent's helper
 * together with the block's template. The block's renumbered file names are exposed for
 * replacement.
 */
using System.Collections.Generic;
using com.zalrenex.parser;
using com.zalrenex.wijilib.config.paramsHolder;

// context name prefixed with the block name

namespace com.zalrenex.wijilib.config
{
    public class BlockMathContext : MathContext, IContextWithReplaceFiles
    {
        protected BlockNode _block;

        public BlockMathContext(BlockNode block)
            : base(block.getParent())
        {
            _block = block;
            // The cleaned block name becomes the prefix that the inherited context applies to
            // names.
            _prefix = _parent.cleanDefinitionName(block.blockName()); ;
        }

        public override IFieldNode findNode(string name)
        {
            name = _parent.cleanDefinitionName(name);
            IFieldNode ret = null;
            ret = _block.findNode(name, null);
            if (ret != null)
                return ret;
            // Falls back to a parent option only when the block has no node of that name.
            return _parentNew.getOptionNode(name);
        }

        public override ValueElement DoContextOperation(ContextOperatorInfo operatorInfo, MathElement[] ops, IContext context)
        {
            // Without a parent or a helper no operation can run, so null is returned.
            if (_parent == null || _parent.getHelper() == null)
                return null;
            return _parent.getHelper().DoContextOperation(operatorInfo, ops, context, _block.getTemplate());
        }

        public com.zalrenex.wijilib.config.paramsHolder.BlockNode getBlock()
        {
            return _block;
        }

        public SortedList<string, string> getFileNamesToReplace()
        {
            return _block.getFilesRenumbered();
        }
    }
}
