
/*
 * Describes an action to run, and getNewAction creates it. setTag and setName return the
 * interface, so calls can be chained.
 */
namespace com.zalrenex.wijilib.actions
{
    public interface IActionParameters
    {
        IExtendedAction getNewAction();
        object getTag();
        IActionParameters setTag(object tag);
        string getName();
        IActionParameters setName(string tag);
        bool getRetreiveState();
        void setRetreiveState(bool updateState);
    }
}
