/*
 * Pairs a message with the time it was created and renders both as one line, using a 12-hour clock
 * with milliseconds and no AM/PM marker.
 */
using System;

namespace PixelPaintGateway.StateMachine
{
    public class LogItem
    {
        public DateTime Time { get; set; }
        public string Message { get; set; }

        public LogItem(string message)
        {
            this.Time = DateTime.Now;
            this.Message = message;
        }

        public override string ToString()
        {
            return string.Format("{0}  {1}", Time.ToString("hh:mm:ss.fff"), Message);
        }
    }
}
