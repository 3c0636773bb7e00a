/*
 * Configuration status: ready, sent, in progress, completed, or error.
 */
namespace com.zalrenex.welrilio.view
{
    public enum ConfigStatus
    { 
		Ready,
		Sent,
		InProgress,
        Completed,
		Error

    }

}
