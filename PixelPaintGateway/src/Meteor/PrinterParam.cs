/*
 * Sets single print-engine parameters through PiSetParam; each method pairs a parameter id with a
 * value and returns the library's eRET. Most ids are plain numbers, but SetXOFFSET and SetDEFAULTS
 * build theirs from four bytes.
 */
using System;
using Nordetia.Meteor;

namespace PixelPaintGateway.Meteor
{
    public static class PrinterParam
    {
        public static eRET SetBpp(int bpp)
        {
            return PrinterInterfaceCLS.PiSetParam(38, bpp);
        }
        public static eRET SetXOFFSET(int value)
        {
            byte c0 = 0;
            byte c1 = 1;
            byte c2 = 1;
            byte c3 = (byte)'!';
            // The bytes are stored in reverse of c0..c3 and then read by BitConverter.ToInt32,
            // which follows the machine's byte order, so the id depends on that order.
            byte[] bytes = new byte[4];
            bytes[0] = c3;
            bytes[1] = c2;
            bytes[2] = c1;
            bytes[3] = c0;
            int intValue = BitConverter.ToInt32(bytes, 0);
            return PrinterInterfaceCLS.PiSetParam(intValue, value);
        }

        public static eRET SetUseExternalEncoder()
        {
            return PrinterInterfaceCLS.PiSetParam(27, 0);
        }

        public static eRET SetDEFAULTS()
        {
            byte c0 = 1;
            byte c1 = 0;
            byte c2 = 0;
            byte c3 = 0;
            byte[] bytes = new byte[4];
            bytes[0] = c3;
            bytes[1] = c2;
            bytes[2] = c1;
            bytes[3] = c0;
            int intValue = BitConverter.ToInt32(bytes, 0);
            return PrinterInterfaceCLS.PiSetParam(intValue, 0);
        }
    }
}
