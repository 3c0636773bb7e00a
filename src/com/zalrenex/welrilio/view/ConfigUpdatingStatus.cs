/*
 * Configuration update stages from sending to completion, or an abort.
 */
namespace com.zalrenex.welrilio.view
{
    public enum ConfigUpdatingStatus
    { 
		Sent,
        Downloaded,
        Started,
        Completed,
        Aborted

    }

}
