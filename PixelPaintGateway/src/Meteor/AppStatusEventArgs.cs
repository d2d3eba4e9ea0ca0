/*
 * Wraps a possibly null TAppStatus value so it can be passed as EventHandler event data.
 */
using System;
using Nordetia.Meteor;
using System.Diagnostics.CodeAnalysis;

namespace PixelPaintGateway.Meteor
{
    public class AppStatusEventArgs : EventArgs
    {
        public TAppStatus? AppStatus { get; set; }
        public AppStatusEventArgs(TAppStatus? appStatus)
        {
            this.AppStatus = appStatus;
        }
    }
}
