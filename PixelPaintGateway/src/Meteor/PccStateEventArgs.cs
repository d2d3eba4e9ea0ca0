/*
 * Event data for one polling cycle: the shared PrinterStatus object, the printer state it
 * reported, and any error text from that read.
 */
using System;
using Nordetia.Meteor;

namespace PixelPaintGateway.Meteor
{
        
    class PccStateEventArgs : EventArgs
    {
        internal PrinterStatus Status { get; set; }
        internal ePRINTERSTATE PccState { get; set; }
        internal string? ErrorText { get; set; }

        internal PccStateEventArgs(PrinterStatus status, ePRINTERSTATE pccState, string? errorText)
        {
            PccState = pccState;
            Status = status;
            ErrorText = errorText;
        }
    }
}
