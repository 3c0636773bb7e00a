/*
 * View contract for a single question whose answer comes back as a bool.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public interface IVAskDeleteOnParams
    {
        bool AskDeleteOnParams();
    }
}
