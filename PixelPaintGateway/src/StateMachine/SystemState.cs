/*
 * Names the states of the gateway's control sequence, from setup and connection through image
 * transfer and printing to error handling and exit, plus the triggers that request moves between
 * them.
 */
namespace PixelPaintGateway.StateMachine
{
    public enum SystemState
    {
        Init,
        InitConfiguration,
        InitRobApiConnection,
        InitConnectToPrintEngine,
        WaitForStartUpReady,
        WaitForJob,
        GetImages,
        PutImages,
        AckImagesLoaded,
        WaitForPccReady,
        WaitForPccPrinting,
        WaitForJobComplete,
        Abort,
        LoadConfig,
        Running,
        Error,
        WaitAckError,
        RobApiLost,
        Exit
    }

    /// <summary>
    /// Most triggers mirror a state name, such as TriggerWaitForJob for WaitForJob.
    /// TriggerRequestImages, TriggerAckError and TriggerAckRobApiLost have no same-named state.
    /// </summary>
    public enum TriggerEvent
    {
        TriggerInitConfiguration,
        TriggerInitRobApiConnection,
        TriggerInitConnectToPrintEngine,
        TriggerWaitForStartUpReady,
        TriggerWaitForJob,
        TriggerRequestImages,
        TriggerGetImages,
        TriggerPutImages,
        TriggerAckImagesLoaded,
        TriggerWaitForReady,
        TriggerWaitForPccPrinting,
        TriggerWaitForJobComplete,
        TriggerAbort,
        TriggerWaitAckError,
        TriggerError,
        TriggerAckError,
        TriggerAckRobApiLost,
        TriggerExit
    }
}
