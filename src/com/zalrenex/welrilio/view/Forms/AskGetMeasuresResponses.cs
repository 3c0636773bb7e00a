/*
 * Lists the four answers that IVAskGetMeasures.askGetMeasures can give back to its caller.
 */
namespace com.zalrenex.welrilio.view.Forms
{
    public enum AskGetMeasuresResponses
    {
        GetBackAndDelete,
        GetBack,
        Delete,
        Nothing
    }
}
