using System.Runtime.InteropServices;

namespace Nordetia.Meteor
{
    /// <summary>
    /// Return codes of the PrinterInterface calls; zero is success, under either name.
    /// </summary>
    public enum eRET
    {
        PI_OK = 0,
        NO_ERROR = PI_OK,
        PI_ERR_PARAM = 1,
        PI_ERR_STATUS_INVALID = 2,
        PI_ERR_NO_DATA = 3,
        PI_ERR_NOT_IMPLEMENTED = 4,
    }

    /// <summary>
    /// Print engine states reported in TAppStatus.PrinterState; the integer values are what the
    /// gateway writes to the controller's giPrinterState.
    /// </summary>
    public enum ePRINTERSTATE
    {
        DISCONNECTED = 0,
        IDLE = 1,
        READY = 2,
        PRINTING = 3,
        ERROR = 4,
    }

    /// <summary>
    /// Head power states reported in TAppStatus.HeadPowerState and written to giHeadPowerState.
    /// </summary>
    public enum eHEADPOWERSTATE
    {
        OFF = 0,
        ON = 1,
    }

    public enum eSTATUSTYPE
    {
        TAPP_CHECK_FIFO_FPGA_SETUP = 1,
    }

    public enum eCFGPARAMEx { }

    /// <summary>
    /// Parameter commands; the command sits in the low byte of a PiSetParam id.
    /// </summary>
    public enum eCFGPARAM
    {
        CMD_PCC_SEL_WFM,
    }

    /// <summary>
    /// Which rows of a two-half head a waveform goes to: all of them, or one half (1 or 2).
    /// </summary>
    public enum eSetWfmHeadIdx
    {
        Wfm_StarFire0All = 0,
        Wfm_StarFire0Half1 = 1,
    }

    public enum eCfgStringPool { }

    public enum eMONITORCMD { }

    public enum eHEADTYPE { }

    public enum eWaveformState { }

    public enum eDelaySettingState { }

    public enum eVoltageState { }

    public enum eUartState { }

    public enum eHeadState { }

    [StructLayout(LayoutKind.Sequential)]
    public struct TPreloadPathInfo
    {
        public int DocsSent;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TIFFImageDetails { }

    [StructLayout(LayoutKind.Sequential)]
    public struct WatermarkDetails { }

    [StructLayout(LayoutKind.Sequential)]
    public struct TStatusReportParams { }

    [StructLayout(LayoutKind.Sequential)]
    public struct TPccFpgaSetup { }
}
