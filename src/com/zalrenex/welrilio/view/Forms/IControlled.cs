/*
 * Lets a view hand out its controller, typed only as object, so callers must cast it.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface IControlled
    {
        object getIController();
    }
}
