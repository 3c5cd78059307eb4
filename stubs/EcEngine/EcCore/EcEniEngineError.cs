// Stand-in for the engine (EcCore): not the real engine.
// The errors the ENI engine reports through EcBaseEniEngine.ErrorEvent.
namespace EcCore
{
    public enum EcEniEngineError
    {
        CircularConnectionDetected,
        CommandFailed,
        Communication,
        CompoModuleConnectionDetected,
        DataReading,
        Failed,
        FailedToConvertFromFixedSizeToNormalSize,
        Fbus,
        FbusPValueCommInitParm,
        FbusRecvFrame,
        FbusTimeout,
        FbusTransFrame,
        FileRead,
        FileWriting,
        IdentificationFailed,
        InfoRequestRetryExceeded,
        InitCommandChangeFailed,
        InvalidObject,
        MasterSettingsChangeNotSupported,
        MaxSlaveChecked,
        Mewtocol,
        MewtocolCannotBeEmbedded,
        MewtocolFramingError,
        OnlineProhibited,
        PdoAssignChangeFailed,
        PdoAssignmentOperation,
        PdoCannotChange,
        PdoCannotDelete,
        PingRequestRetryExceeded,
        ProhibitedLoad,
        Read,
        SerializationFailed,
        UnserializationFailed,
    }
}
