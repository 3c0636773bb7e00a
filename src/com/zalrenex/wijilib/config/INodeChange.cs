/*
 * Contract for one recorded change: the node, its old and new values, the change type and the
 * transaction.
 */
using com.zalrenex.wijilib.Objects.config;
using com.zalrenex.wijilib.config.paramsHolder;

namespace com.zalrenex.wijilib.config
{
	public interface INodeChange
	{
		INodeBlock getNode();
		object getOldValue();
		object getNewValue();
		NodeChangeType getChangeType();
		ITransaction getTransaction();
	}
}
