/*
 * Wraps a possibly null eHEADPOWERSTATE head power state so it can be passed as EventHandler event
 * data.
 */
using System;
using Nordetia.Meteor;
using System.Diagnostics.CodeAnalysis;

namespace PixelPaintGateway.Meteor
{
    public class HeadPowerStateEventArgs : EventArgs
    {
        public eHEADPOWERSTATE? HeadPowerState { get; set; }
        public HeadPowerStateEventArgs(eHEADPOWERSTATE? state)
        {
            this.HeadPowerState = state;
        }
    }
}
