namespace com.zalrenex
{
    /// <summary>
    /// Why a device password is asked for.
    /// </summary>
    public enum RequestType
    {
        Connection,
        Invite,
        Retry,
        Activate,
        Change,
        SdCard,
        Unlock,
        UnlockCfg,
        UnlockRemoteCfg
    }
}
