namespace Nordetia.Meteor
{
    public static class Hdws
    {
        // HDWS.bmHstat bits
        /// <summary> waveform file loaded without error </summary>
        public const int HDWS_OK = 0;
        /// <summary> file specified doesn't exist or is bad </summary>
        public const int HDWS_FILE_NOT_FOUND = 1;
        /// <summary> file type or data formatting error </summary>
        public const int HDWS_FILE_INVALID = 2;
        /// <summary> too many new or re-calibrated waveforms </summary>
        public const int HDWS_WFILE_INDEX_UNUSED = 3;
        /// <summary> vertical scale does not match calculated value from hscale and freqmulddv </summary>
        public const int HDWS_VSCALE_INVALID = 4;
        /// <summary> new hfreqdivdiv requires excessive clock changes </summary>
        public const int HDWS_PULSE_COUNT_MISMATCH = 5;
        /// <summary> Unspecified reason. It may or may not be documented. </summary>
        public const int HDWS_GENERIC_ERR = 6;

        /// <summary> Driver/Xilinx reasons fro reaching idle state. See HDWS_ERR_MASK </summary>
        public const int HDWS_ERR_MASK = 0xFF;
        /// <summary> signal for refreshing </summary>
        public const int HDWS_FLG_TICKLE_WF = 0x100;
    }
}
