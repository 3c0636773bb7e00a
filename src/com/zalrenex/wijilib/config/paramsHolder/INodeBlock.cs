/*
 * IComparable<INodeBlock> lets block nodes be sorted among themselves by an integer id.
 */
using System;

namespace com.zalrenex.wijilib.config.paramsHolder
{
    public interface INodeBlock : IBaseNodeBlock, INode, IComparable<INodeBlock>
    {
        int id();
    }
}
