/*
 * Reads the print engine's status for the polling thread: GetStatus returns the printer state and
 * keeps the whole record in LastAppStatus. A status that cannot be read is an empty record, whose
 * state is DISCONNECTED, with the return code as error text.
 */
using Nordetia.Meteor;

namespace PixelPaintGateway.Meteor
{
    class PrinterStatus
    {
        public TAppStatus? LastAppStatus { get; private set; }

        /// <summary>
        /// True while the last status read succeeded, until Disconnect closes the printer.
        /// </summary>
        public bool Connected { get; private set; } = false;

        public bool HeadPowerEnabled =>
            LastAppStatus.HasValue && LastAppStatus.Value.HeadPowerState == eHEADPOWERSTATE.ON;

        public ePRINTERSTATE GetStatus(out string error)
        {
            eRET ret = PrinterInterfaceCLS.PiGetPrnStatus(out TAppStatus status);
            LastAppStatus = status;
            Connected = ret == eRET.PI_OK;
            error = Connected ? null : ret.ToString();
            return status.PrinterState;
        }

        public void Disconnect()
        {
            PrinterInterfaceCLS.PiClosePrinter();
            Connected = false;
        }
    }
}
