/*
 * Enumerates the messages a remote configuration flow can report: connection tests, device lookup,
 * config sending, server-side config comparisons, data and log discovery, and generic Info,
 * Warning and Error.
 */
namespace com.zalrenex.welrilio.view
{
    public enum RemoteConfigMessageType
    {
        /// <summary>
        /// Values are implicit and count up from zero here, so inserting a member shifts every
        /// later number; anything storing these as ints would then read them as different members.
        /// </summary>
        ConnectionTesting,
        ConnectionSuccessful,
        ConnectionFailed,
        DeviceFound,
        DeviceNotFound,
        LastConfigPresent,
        LastConfigMissing,
        LastLogFound,
        LastActivity,
        ConfigHash,
        OnlineStatus,
        LostConnection,
        ConfigSending,
        ConfigSentSuccessfully,
        ConfigSendFailed,
        ConfigCannotCreateArchive,
        NoProtocolInitialized,
        ProtocolNotSupported,
        CannotCreateConfig,
        ProtocolInitError,
        UnexpectedInitError,
        ProtocolErrorRetrievingInfo,
        UnexpectedErrorRetrievingInfo,
        ProtocolErrorTest,
        ProtocolErrorSend,
        UnexpectedErrorSend,
        /// <summary>
        /// ConsistencyCheckError and TypeInconsistency are separate members, so callers can tell
        /// the two cases apart.
        /// </summary>
        ConsistencyCheckError,
        TypeInconsistency,
        DeviceNoSend,
        DeviceNoRec,
        DeviceOff,
        DeviceNeedMaster,
        SameConfigExists,
        OtherConfigExists,
        SlaveConfigExists,
        MasterConfigExists,
        NoConfigOnServer,
        ConfigFileInterpretError,
        LastData,
        DataFilesFound,
        OldConnect,
        LastLog,
        NoDeviceConnection,
        DiagMasterConfig,
        DiagSlavesConfig,
        SentInfo,
        SentState,
        ModemChange,
        PendingStatus,
        /// <summary>
        /// Info, Warning and Error close the list, after all the specific cases.
        /// </summary>
        Info,
        Warning,
        Error
    }
}
