using Nordetia.Meteor.UtilityClasses;

namespace Nordetia.Meteor
{
    /// <summary>
    /// These constants are tagged for unsigned formatting and for the Firmware scope.
    /// </summary>
    [NumberFormat(NumberFormat.Unsigned)]
    [IncludeInScope("Firmware")]
    public static class MeteorConsts
    {
        /// <summary> Print Command Control Flags </summary>
        /// <remarks> Must be kept in sync with JT_FLAG_BLOCK_CONCURRENT_PRINT_CACHE_FEED in the Jetlocker! </remarks>
        public const uint JT_FLAG_CONTINUE = 0x80000000;
        /// <summary>
        /// The JT_FLAG values each take one of the top four bits, so they can be ORed into a single
        /// command word.
        /// </summary>
        public const uint JT_FLAG_RIGHTALIGN = 0x40000000;
        public const uint JT_FLAG_ROTATEENABLE = 0x20000000;
        public const uint JT_FLAG_FASTMASKENABLE = 0x10000000;

        /// <summary>
        /// Same bit as JT_FLAG_CONTINUE; the two are used in different command words.
        /// </summary>
        public const uint PCMD_BLOCK_FLAG = 0x80000000;

        /// <summary> STRUCTURE VERSIONS </summary>
        public const int APP_STATUS_VERSION = 8;

        [System.Obsolete]
        public const int APP_PCC_STATUS_VERSION = 4;

        public const int APP_HEAD_STATUS_VERSION = 10;

        /// <summary>
        /// Low byte holds progress, 0 to 255; bit 8 says a write is in progress.
        /// </summary>
        public const uint CFWRITE_PROGRESS_MASK = 0x000000ff;
        public const uint CFWRITE_IN_PROGRESS = 0x00000100;

        /// <summary>
        /// CFPRESENT and CFFAULT share bits with DATAPATH_OVERRIDE and CF_HDIMAGE_NOT_LAST_CMD, so
        /// each mask only means something in the word it belongs to.
        /// </summary>
        public const uint CFPRESENT = 0x80000000;
        // The CF media is being written.
        public const uint CFFAULT = 0x40000000;

        public const uint DATAPATH_OVERRIDE = 0x40000000;
        public const uint DATAPATH_SELECT = 0x20000000;
        public const uint CF_HDIMAGE_FIRST_CMD = 0x10000000;
        public const uint CF_HDIMAGE_NOT_LAST_CMD = 0x80000000;

        public const int DROPTUNER_STATUS_VERSION = 5;

        /// <summary> Printing system parameters </summary>
        public const int MAX_PCCS = 255;

        public const int MAX_HDCS_PER_PCC = 8;
        public const int MAX_HEADS_PER_HDC = 4;
        public const int MAX_JAS_PER_HEAD = 16;
        public const int MAX_NOZZLE_ROWS_PER_HDC = 8;

        /// <summary> Printing system parameters </summary>
        public const int MAX_PLANES = 32;  //(RSF2160)

        public const int MAX_Y_INTERLACE = 12;
        public const int MAX_X_INTERLACE = 8;
        public const int MAX_HEADS_PER_PLANE = 64;
        public const int MAX_TICK_PERIOD = 800000;

        // maximum file len of any given file including full path
        public const int MAX_FNAME_LEN = 256;

        public const int MAX_WAVEFORM_FNAMES = 100;

        /// <summary> PCC I/O parameters </summary>
        public const int MAX_PCC_OUTPUTS = 4;
        public const int MAX_PCC_INPUTS = 4;

        /// <summary> Max Printing Documents under Meteor_DocPrint control </summary>
        public const int MAX_DOC_IDS = 64;

        /// <summary> Max Software Subsystems in Bm </summary>
        public const int MAX_SUBSYS = 5;

        /// <summary> Maximum number of entries in WatermarkSequenceEntries </summary>
        public const int MAX_WATERMARKS = 16;

        /// <summary> PeStatus.CPrintState[] bit masks </summary>
        public const int CPS_PRINTING = 1;         // set if printing is happening
        public const int CPS_STARTED = 2;          // set if printing has started
        public const int CPS_NO_MONITORED_HEADS = 4; // no monitored heads on configured PCC

        public const int MAX_LICENCE_KEYS = 10;

        public const int SORT_USE_MASK = 0x05;

        // The reload bits are BIT MASKS
        public const int BM_CFG_RELOAD_XOFFSETS = 0x0001;
        public const int BM_CFG_RELOAD_YOFFSETS = 0x0002;
        public const int BM_CFG_RELOAD_WFMS = 0x0004;
        public const int BM_CFG_RELOAD_DISABLED_NOZZLES = 0x0008;
        public const int BM_CFG_RELOAD_IMAGE_STORE_PARAMS = 0x0010;
        public const int BM_CFG_RELOAD_ADJUST_COLOUR_BALANCE = 0x0020;
        public const int BM_CFG_RELOAD_SCREEN_MODES = 0x0040;
        public const int BM_CFG_RELOAD_NOZZLE_COMPENSATION = 0x0080;
        public const int BM_CFG_RELOAD_WATERMARK = 0x0100;
        public const int BM_CFG_RELOAD_TEMPERATURE_CONTRACTION = 0x0200;

        public const int MAX_MULTICHANNEL_FILE_BUFFERS = 32;

        // for Meteor_AllocImageBuffer, AllocRangeCheck
        public const uint IMG_BUF_UNSET = 0xFFFFFFFF;

        /// <summary> Datapath Features bit field (PeStatus.Datapath)
        ///  some of this info can be determined from PeControl and MultiPassAvailable
        /// </summary>
        public const int DATAPATH_FEATURE_FIFO = 0x01;        // available if we are in MPM... some day sw may be expecting this.

        public const int DATAPATH_FEATURE_PRELOAD = 0x02;        // available if we are in MPM...
        public const int DATAPATH_FEATURE_CFIMAGE = 0x04;        // supports image stored on CF
        public const int DATAPATH_FEATURE_SCREENPRO = 0x08;
        public const int DATAPATH_FEATURE_RIP = 0x10;        // FW support for meteor_LoadDefaultRip

        // NOTE: We will that SCREENPRO is on if we are in MultiPassMode(Control)
        public const int DATAPATH_FEATURE_PRINTFLAT = 0x20;        //30524 print flat only available if we support Preload or FIFO datapath.
        public const int DATAPATH_FEATURE_LOGPICOMMANDS = 0x40;    // supports the new PlaceJob Diagnostics.
    }
}
