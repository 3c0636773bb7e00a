
namespace com.zalrenex.wijilib.config.paramsHolder
{
    // Node whose params are field param nodes
    public interface INodeWithParam : INodeWithParam0<IFieldParamNode>
    {
    }
}
