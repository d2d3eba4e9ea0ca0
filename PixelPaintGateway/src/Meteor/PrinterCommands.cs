/*
 * Sends fixed print-engine commands as integer arrays to PiSendCommand; each array begins with a
 * command code followed by its values. It also exposes direct library calls for aborting and for
 * updating Xoffsets, and every method returns the library's eRET.
 */
using Nordetia.Meteor;

namespace PixelPaintGateway.Meteor
{

    public static class PrinterCommands
    {
        public static eRET STARTJOB(int jobId, int width = 0)
        {
            // Element order matters: the code, then the fixed values, then jobId and finally
            // width, which defaults to 0.
            int[] values = { (int)CtrlCmdIds.PCMD_STARTJOB, 4, jobId, 2, 1, width };
            return PrinterInterfaceCLS.PiSendCommand(values);
        }
        public static eRET ENDJOB()
        {
            int[] values = { (int)CtrlCmdIds.PCMD_ENDJOB, 0 };
            return PrinterInterfaceCLS.PiSendCommand(values);
        }
        public static eRET STARTFDOC(int docid)
        {
            int[] values = { (int)CtrlCmdIds.PCMD_STARTFDOC, 1, docid};
            return PrinterInterfaceCLS.PiSendCommand(values);
        }   
        public static eRET ENDDOC()
        {
            int[] values = { (int)CtrlCmdIds.PCMD_ENDDOC, 0 };
            return PrinterInterfaceCLS.PiSendCommand(values);
        }
        internal static eRET IMAGE(IMeteorImageData image, int yTop, int bpp, int plane, int xLeft)
        {
            return PrinterInterfaceCLS.PiSendCommand(image.GetBigImageCommand(yTop, bpp, plane, xLeft));
        }

        /// <summary>
        /// Calls PiAbort directly instead of sending a command array, and returns its eRET
        /// unchanged.
        /// </summary>
        public static eRET Abort()
        {
            return PrinterInterfaceCLS.PiAbort();
        }

        /// <summary>
        /// When reading a .JET image file from storage, values for Xoffsets have not yet been computed 
        /// and stored in the element. This function iterates through all elements, and computes the 
        /// oValidationOutputData.m_[First,Second]NozzleXoffset values. These values are hardware specific and also specific 
        /// to the message signaling and skew configured for the printer channel the job is targeted at.
        /// </summary>
        public static eRET UpdateXoffsets()
        {
            return PrinterInterfaceCLS.PiUpdateXoffsets();
          
        }

    }
    
}
