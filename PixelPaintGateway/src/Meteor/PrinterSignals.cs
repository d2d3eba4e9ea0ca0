/*
 * Declares a class with only an empty constructor, so its instances carry no state.
 */
using ABB.Robotics.RobApi2.Paint;
using ABB.Robotics.RobApi2.Communication;

namespace PixelPaintGateway.Meteor
{
    class PrinterSignals
    {
        public PrinterSignals()
        {
        }
    }
}
