/*
 * Action states; after None and Waiting, values are numbered explicitly with gaps.
 */
namespace com.zalrenex.welrilio.view
{
    public enum ActionState
    {
        None,
        Waiting,
        Connecting = 10,
        Running = 15,
        Aborted = 20,
        TimedOut = 30,
        ErrorOccured = 40,
        ComErrorOccured=41,
        Finished = 50
              
    }
}
