namespace com.zalrenex
{
    /// <summary>
    /// Why a device password is asked for: connecting, activating or changing the password,
    /// an invitation, a retry, reading an SD card, or unlocking a device, a saved config or a
    /// remote config.
    /// </summary>
    public enum RequestType
    {
        Connection,
        Activate,
        Change,
        Invite,
        Retry,
        SdCard,
        Unlock,
        UnlockCfg,
        UnlockRemoteCfg
    }
}
