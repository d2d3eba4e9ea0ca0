using System;
using System.Runtime.InteropServices;
using Nordetia.Meteor.UtilityClasses;


namespace Nordetia.Meteor
{
    public enum CfMaskModes
    {
        CFMASK_BOTH,
        CFMASK_START,
        CFMASK_END,
        CFMASK_NEITHER,
        CFMASK_REVERSE,
    }

    public enum FilePixelDecodeMode
    {
        REVERSE_BYTES_32 = 0,
    }

    public enum CtrlCmdIds
    {
        /// <summary>
        /// Only the first code and PCMD_CF_WRITE are pinned; every other code is one above the
        /// member before it, so inserting or removing a member shifts all later codes sent to the
        /// firmware.
        /// </summary>
        PCMD_NONE = 0x7A5535A0,
        PCMD_STARTJOB,
        PCMD_STARTFDOC,
        PCMD_STARTPDOC,
        PCMD_IMAGE,
        PCMD_HDIMAGE,
        PCMD_ENDDOC,
        PCMD_ENDJOB,
        PCMD_TEST,
        PCMD_STARTSCAN,
        PCMD_TIFFIMAGE,
        PCMD_SORT,
        PCMD_REPEAT,
        PCMD_RESERVED4,
        PCMD_CFIMAGE,
        PCMD_CF_WRITEFILE,
        PCMD_RESERVED5,
        /// <summary>
        /// Pinned so the codes after it keep their values whatever happens to the members above.
        /// </summary>
        PCMD_CF_WRITE = 0x7A5535B2,
        PCMD_CF_HDIMAGE,
        PCMD_BIGIMAGE,
        PCMD_REVERSE_PRINT,
        PCMD_CFWRITE_RES,
        PCMD_CF_HDIMAGE_BLK,
        PCMD_RESERVED3,
        PCMD_RESERVED2,
        PCMD_PRINT_RAM_IMAGE,
        PCMD_WRITE_RAM_IMAGE,
        PCMD_IMAGE_BUFFER,
        PCMD_RESERVED,
        PCMD_WRITE_RAM_IMAGE_EX,
        PCMD_CF_TRANSLATEIMAGE,
        PCMD_CF_STOREIMAGE,
        PCMD_CF_MASKOFFSET,
        PCMD_SET_CONTINUOUS_PRINT,
        PCMD_TRACER,
        PCMD_RESERVED6,
        PCMD_RIPIMAGE,
        PCMD_ROTATE,
        PCMD_NOZZLECOMP,
        PCMD_NOZZLECOMP_OVERRIDE,
        PCMD_CONTINUOUS_DOWNLOAD,
        PCMD_START_CMD_LOOP,
        PCMD_END_CMD_LOOP,
        PCMD_SET_COPIES_PER_PCC,
        PCMD_FASTMASK,
        PCMD_UPDATE_TRANSLATOR_PARAMS,
    }

    [IncludeInScope("Firmware")]
    public static class DocEventFlags
    {
        /// <summary>
        /// Top bit of a 32-bit word; unchecked is needed because 0x80000000 does not fit in a
        /// signed int.
        /// </summary>
        public const int DocIdEventFlag = unchecked((int) 0x80000000);
        public const int DocEventPdStopReached = 1;
    }

    [IncludeInScope("Firmware")]
    public enum SigTypes
    {
        /// <summary>
        /// Values run from 0 in declaration order, so new signals must go just before SIGTYPE_COUNT
        /// to keep existing codes stable.
        /// </summary>
        SIG_OUT1 = 0,
        SIG_OUT2,
        SIG_OUT3,
        SIG_OUT4,
        SIG_OEN1,
        SIG_OEN2,
        SIG_OEN3,
        SIG_OEN4,
        SIG_HDPOWER,
        SIG_PCLOCK,
        SIG_PDINTERVAL,
        SIG_SPIT,
        SIG_TTEST,
        SIG_VREG,
        SIG_FORCEPD,
        SIG_ENABLEPD,
        SIG_ENABLESCAN,
        SIG_ENABLETICKLE,
        SIG_START_FEEDBACK,
        SIG_UART,
        SIG_DEBUG_CONTROL,
        SIG_RUN_PCC_TEST,
        SIG_STEPPER,
        SIG_PDSKIP,
        SIG_LENGTH_ADJUST,
        SIG_SET_TICKLE_FREQ,
        SIG_FORCEWHITE,
        SIG_ADVANCE,
        SIG_CONFIG_HEAD_SCANDIR,
        SIG_UPDATEINTERNALENCODER,
        SIG_TOGGLE_MENISCUS,
        SIG_HDPWR_SET_WDT,
        SIG_RESERVED1,
        SIG_RESERVED2,
        SIG_RESERVED3,
        SIG_RESERVED4,
        SIG_RESERVED5,
        SIG_UPDATE_SORT_TIMING,
        SIG_FIREOUT_CONTROL,
        SIG_FORCE_HEAD_VOLTAGE,
        SIG_SKIP_DOC,
        SIG_DLASE_CTRL,
        SIG_PD_REPEAT,
        SIG_CLEAR_PD_COUNT,
        SIG_INT_PD_COUNT_MAX,
        SIG_SET_HOME_OFFSET_PX,
        SIG_PCC_DATACAP_CONTROL,
        SIG_STATUS_UPDATE_MS,

        // Must be last
        SIGTYPE_COUNT,
    }

    public enum SigExTypes
    {
        /// <summary>
        /// Extended signals start at 1000 so they can never collide with the SigTypes range.
        /// </summary>
        SIGEX_PRODUCT_DETECT_QUEUE = 1000,
        SIGEX_TEST1 = 1001,
        SIGEX_ENCODER_UPDATE = 1002,

        // Must be last
        SIGEXTYPE_COUNT,
    }

    [IncludeInScope("Firmware")]
    public enum TCompressionModes
    {
        Compression_None = 0,
        Compression_Run_Length_Encoding,
        Compression_Six_Grey_Levels,
    }

    [Flags]
    public enum PdQueueFlags
    {
        /// <summary>
        /// Single-bit values that can be ORed together into one request.
        /// </summary>
        bmSigExPd_ClearFifo = 1,
        bmSigExPd_StartInternalPdQueue = 2,
        bmSigExPd_StopInternalPdQueue = 4,
        bmSigExPd_StartExternalTrigger = 8,
    }

    /// <summary>
    /// Sequential layout keeps field order and size matching the native struct, so fields must not
    /// be reordered, added or removed.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageBufferAllocParams
    {
        /// <summary>
        /// Set to the marshalled size of the struct before passing it so the native side can tell
        /// which layout it received.
        /// </summary>
        public uint StructureSizeBytes;
        public uint ImageBufferID;
        public uint SizeDwords;
        public uint BitsPerPixel;
        public uint WidthPixels;
        public uint HeightPixels;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ImagePixelDetails
    {
        public const int PXCOUNT_MAX_GREYLEVELS = 16;

        public int StructureSizeBytes;

        /// <summary>
        /// Always marshalled as exactly 16 elements; the array must hold 16 entries when passed to
        /// native code.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = PXCOUNT_MAX_GREYLEVELS)]
        [CLSCompliant(false)]
        public ulong[] PixelCount;

        /// <summary>
        /// Marshalled as a single byte rather than the default 4-byte Windows BOOL, to match the
        /// native layout.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool FreeImageBuffer;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct ImageLoadDetails
    {
        public int StructureSizeBytes;
        public int Flags;

        public int CropXStart;
        public int CropYStart;
        public int CropWidth;
        public int CropHeight;
        public int OneBppMapMode;
        public int BufferWidth;

        public int BufferHeight;
        public int BufferXPos;
        public int BufferYPos;
        public int ImageXRepeat;
        public int ImageXRepeatGap;
        public int ColourPlaneIndex;
        public int PrinterYPos;
        public int FileChannelIndex;
        public int ScreenModeIndex;
        public int RotateDegrees;

        // A marker for x-mirroring/flip and rotation (FW with multidirectional capability < 3.6.20)
        public int Directory;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RipDetails
    {
        public int StructureSizeBytes;

        /// <summary>
        /// Fixed 256-character buffer inline in the struct; longer names are truncated on
        /// marshalling.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MeteorConsts.MAX_FNAME_LEN)]
        public string RipConfigName;

        public int PlaneMask;

        /// <summary>
        /// Always 32 entries inline; the managed array must be 32 long when the struct is passed
        /// out.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public uint[] ImgBufferIndexes;

        public int RasterWidthPx;
        public int RasterHeightPx;
        public int Mirror;
        public int Orientation;
        public int FirstPage;
        public int LastPage;

        public int ControlFlags;
        public int FirstAltPlane;
        public int OneBppMapMode;

        /// <summary>
        /// One byte on the native side, so the following int fields stay aligned as the native
        /// struct expects.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool UseLegacyMode;

        public int BufferCount;

        [MarshalAs(UnmanagedType.U1)]
        public bool ScalableRip;

        public uint ScalableThreads;
        public uint ScalableMemory;

        public uint ScreenModeIdx;
    };

    [StructLayout(LayoutKind.Sequential)]
    public struct RipPreviewDetails
    {
        public int StructureSizeBytes;

        /// <summary>
        /// Readonly, so it can only be filled in when native code marshals the struct back.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MeteorConsts.MAX_FNAME_LEN)]
        public readonly string PreviewFilename;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = MeteorConsts.MAX_FNAME_LEN)]
        public string PreviewConfig;

        public int Page;
        public int Dpi;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct GenericImageFileDetails
    {
        public uint Width;
        public uint Height;
        public uint BitsPerSample;
        public uint SamplesPerPixel;
        public uint XDpi;
        public uint YDpi;
        public uint Flags;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MultichannelFileDetails
    {
        public int StructureSizeBytes;
        public int WidthPixels;
        public int HeightPixels;
        public int BitPerPixel;
        public int FileDataOffset;
        public int FileBytesPerLine;
        public int FilePlaneCount;
        /// <summary>
        /// Marshalled as the enum's underlying int, so it takes the same 4 bytes as the fields
        /// around it.
        /// </summary>
        public FilePixelDecodeMode DecodeMode;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AttachSpitBarDetails
    {
        /// <summary>
        /// Every field here is a 32-bit signed value in pixels, apart from the size field and the
        /// plane id.
        /// </summary>
        public Int32 StructureSizeBytes;

        /// <summary> the actual width of the image in pixels without the spitbar (render + pad) </summary>
        public Int32 OriginalImageWidthPx;
        /// <summary> the maximum area that alignment lines can cover (pixels) </summary>
        public Int32 AlignmentEndWidthPx;
        /// <summary> the end of the area after which the image begins to translate across the image store.
        /// It's also the maximum scan length of the spitbar </summary>
        public Int32 TranslatorEndWidthPx;
        /// <summary> the distance from the end of the printed image to the spitbar start (if greater than 0) </summary>
        public Int32 AlternateEndingOffsetPx;
        /// <summary> the distance from the spitbar start to the spitbar start. </summary>
        public Int32 SpitBarOffsetPx;
        /// <summary> the size of the spitbar to print. </summary>
        public Int32 SpitBarWidthPx;
        /// <summary> specifies which particular colour plane is used for spitbar injection.
        /// If spitting is allowed to happen in any plane then only a single 1 bit per pixel
        /// should be used and injected into the bit-0 of the target colour plane. </summary>
        public Int32 ColourPlaneId;
    }

    public enum NozzleCompOverride
    {
        NozzleComp_NoOverride = 0,
        NozzleComp_FireAllNozzles,
        NozzleComp_NoFireMissingNozzles,
        NozzleComp_CompensateMissingNozzles,
    }

    public enum StitchOverride
    {
        Stitch_NoOverride = 0,
        Stitch_LowerHeadOnly,
        Stitch_UpperHeadOnly,
    }

    /// <summary>
    /// Sequential layout mirroring a native struct; fields must keep this order and type.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct QrCodeDetails
    {
        public uint StructureSizeBytes;
        public uint ImageBufferID;
        public uint BitsPerPixel;
        public uint GreyLevel;
        public uint WidthPixels;
        public uint HeightPixels;
        public uint BorderModules;
        public uint ErrorCorrectionLevel;
        public uint Flags;
        public int BufferXPos;
        public int BufferYPos;
    }

    // status block from head to Meteor application ( app )
    [StructLayout(LayoutKind.Sequential)]
    public struct TAppHeadStatus
    {
        /// <summary>
        /// Check this against APP_HEAD_STATUS_VERSION before trusting fields added in later
        /// versions.
        /// </summary>
        public int StructVersion;
        public int PccNumber;
        public int HeadNumber;

        public int bmStatusBits;

        public int PreloadDataUsed;
        public int FifoDataUsed;

        public int Temperature1;
        public int Temperature2;
        public int HeadVoltage;

        // Field has been reused/obsoleted (employed by JT and changes during a print job)
        public int Yposition_deprecated;

        // Field has been reused/obsoleted (employed by JT during a print job)
        public int SabreStep_deprecated;

        // Field has been reused/obsoleted (employed by JT during a print job)
        public int Xseparation_deprecated;

        public int bmStatusBits2;

        public int Temperature3;
        public int Temperature4;

        public int SerialNumber;
        public eVoltageState VoltageState;

        // This field is obsolete in status version 4 and above
        public eUartState UartState_deprecated;

        // Field has been reused/obsoleted (employed by JT during a print job)
        public int WaveformStatus_deprecated;

        public int bmStatusBits3;

        public int HeaterPwm;

        // Field has been reused/obsoleted (employed by JT during a print job)
        public int AbsHeadVoltage;

        public eWaveformState WaveformState;
        public eWaveformState WaveformStateB;

        public eHeadState HeadState;

        // Set to value of FPGA_TIME_MS when this record last updated.
        // Obsolete from status version 8
        public int StatusReadTime;        // obsolete status version 8

        #region ** Version 7 Enhancements

        /// <summary>
        /// These fields follow the version 7 layout and only mean something in records of version 7
        /// or above.
        /// </summary>
        public int DdramDwordsA;
        public int DdramDwordsB;

        public int HeadDwordsA;
        public int HeadDwordsB;

        public int Temperature5;
        public int Temperature6;
        public int Temperature7;
        public int Temperature8;

        /// <summary>
        /// Fixed 32-entry inline array; changing the size shifts every field after it.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public int[] Voltages;

        public eDelaySettingState DelaySettingStateU1;
        public eDelaySettingState DelaySettingStateU2;

        #endregion ** End of Version 7 Enhancements

        #region ** Newly Defined Diagnostic Reporting from Version 8

        /// <summary>
        /// Counters that follow the version 8 layout.
        /// </summary>
        public int BrokenHdcStatPcktCnt;
        public int BrokenPrintDataPcktCnt;
        public int ImagesQueuedA;
        public int DocsPrintedA;
        public int ImagesStartedA;
        public int ImagesPrintedA;

        #endregion

        #region ** For Miscellaneous used within JT and other areas, reply from fw version 3.6.22 (6.5.x)

        // For Miscellaneous used within JT and other areas.
        // The JT will place its known "Seed" and "Checksum" data items here if the head
        // command originating from the JT.
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
        public int[] MiscData;

        #endregion
    }

    // The User may access any member of this structure at any time
    // except those marked as Private.  Use this structure to determine
    // Printer Engine (Meteor) status.  It is important to access status only
    // after the structure version number has been checked and matches or
    // is less than APP_STATUS_VERSION.
    [StructLayout(LayoutKind.Sequential)]
    public struct TAppStatus
    {
        /// <summary>
        /// Check this against APP_STATUS_VERSION before reading the remaining fields.
        /// </summary>
        public int StructVersion;
        public int PeVersion;

        public eHEADTYPE HeadType;

        public int Control;

        public int NumPlanes;

        public int Yinterlace_deprecated;

        public int PccsRequired;
        public int PccsAttached;

        public ePRINTERSTATE PrinterState;

        public int PrintSpeed;

        /// <summary>
        /// Inline array sized by MAX_DOC_IDS, 64 entries.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_DOC_IDS)]
        public int[] DocIds;

        public int DocCount;

        public int PdCount;

        public int PrintCount;

        public int Xdpi_deprecated;
        public int Ydpi_deprecated;
        /// <summary>
        /// Nested structs are laid out inline, so their size counts toward the offsets of every
        /// field after them.
        /// </summary>
        public TPreloadPathInfo PreloadPath;
        public TFifoPathInfo FifoPath;
        public eHEADPOWERSTATE HeadPowerState;

        public int bmMeteorStatus;

        public int PeBuildNumber;
        public int SupportedBppBitmask;

        /// <summary> Current Bits Per Pixel setting from HS's PeStatus.  See <see cref="bmBPP"/> for valid values. </summary>
        /// <seealso cref="bmBPP"/>
        public int BitsPerPixel;

        /// <summary> value of PrintInterval, set as part of Meteor_Setup.  In 6.4 release, this is in tenths of simple print clock tics (2MHz +/-0.3%).  This value is updated when the Meteor_Setup is called.</summary>
        public int PrintInterval;

        /// <summary> filled in when available. as of 6.5.2 release, see usage in DocPrint before making assumptions on this value</summary>
        public int HeadPrintLineLengthDWORDS;

        /// <summary>
        /// One bit per PCC id packed in 32-bit words: (255 + 1) &gt;&gt; 5 = 8 words for ids 0 to
        /// 255.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = (MeteorConsts.MAX_PCCS + 1) >> 5)]
        public uint[] PCCsPresent;

        public int DocsQueuedLane1;
        public int DocsQueuedLane2;

        public int MixedModePreloadDocsQueuedLane1;
        public int MixedModePreloadDocsQueuedLane2;

        /// <summary>
        /// Bits match the DATAPATH_FEATURE_* masks in MeteorConsts.
        /// </summary>
        public int bmDatapathsAvailable;  //TAppStatusDatapaths

        public int DuplicatePccNumDetected;

        public int TracerCount;
        public int JobCount;
        public int JobCountLane2;
        public int InitCount;
        public int PdCount2;
        public int PrintCount2;
    }

    // The User may access any member of this structure at any time
    // except those marked as Private.  Use this structure to determine
    // PeCompactFlash status.  It is important to access status only
    // after the structure version number has been checked and matches or
    // is less than APP_STATUS_VERSION.
    [StructLayout(LayoutKind.Sequential)]
    public struct TCompactFlashStatus
    {
        public int MaxPccNum;

        /// <summary>
        /// Inline array of MAX_PCCS entries, 255, unlike the packed bitmap in TAppStatus.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PCCS)]
        public int[] Status;

        public int WritesQueued;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PCCS)]
        public int[] CfErrorReg;

        public uint MinSizeBlocks;
        public int SimFlash;
        public int DirectDdramAccess;
        public uint CfTranslateDocumentRxCount;
        public uint CfTranslateProcessedPercent;
        public uint CfStoreImageLoadedPercent;
    }

    // The User may access any member of this structure at any time
    // except those marked as Private.  Use this structure to determine
    // PE Controller (PCC) status.  It is important to access status only
    // after the structure version number has been checked and matches or
    // is less than APP_STATUS_VERSION.
    [StructLayout(LayoutKind.Sequential)]
    public struct TAppPccStatus
    {
        /// <summary>
        /// Versioned like the other status records; compare before reading the later fields.
        /// </summary>
        public int StructVersion;

        public int IoSignals;

        public int bmStatusBits;

        public int JobStatus_obsolete;

        public int FpgaVersion;

        public int FwVersion;

        public int PdCount;

        public int PrintCount;

        public int FaultRegister;

        public int AbsXCount;

        public int EncoderCount;

        public int bmStatusBits2;

        public int boardIdHigh;

        public int boardIdLow;

        public int InternalPrintClock;

        // Set to value of FpgaTimestamp_ms when this record last updated.
        public int StatusReadTime;

        public int IntegFailErr;

        public eHEADTYPE HeadType;

        public int BitsPerPixel;

        public int PdCount2;

        public int PrintCount2;

        /// <summary>
        /// Packed IPv4 address held in a signed int, so addresses with the top bit set read as
        /// negative.
        /// </summary>
        public int IpV4Addr;

        public int MaxHdcs;

        public int FpgaTimestamp_ms;

        public int TotalPrintRamDwordsPerHdc;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TSerialData
    {
        public int Length;
        public uint BaudHz;
        public uint ParityEven;
        public uint ConsecutiveMark;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TUartParams
    {
        public int Length;
        public uint BaudHz;
        public uint PrintClockDelayCycles;
        public uint MaxPrintDurationMs;
        public uint PrintDurationIntervalMs;
        public uint HeadPortType;
        public uint Reserved;
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)]
        public string Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct SerialNumberStatus
    {
        public int DataReady;
        public uint StatusBits;
        /// <summary>
        /// Always 9 inline bytes.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public byte[] SerialNumber;
    }

    /// <summary>
    /// No StructLayout attribute is given, so this struct takes the default sequential layout for
    /// structs.
    /// </summary>
    public struct TContinuousPrintStatus
    {
        public int MinBufferedDWORDs;
        public int MinBufferedPercent;
        public int StateFlags;
        public int HeadWidthDwords;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TCurrentCfgDesc
    {
        public eHEADTYPE HeadType;
        public int BaseXDpi;
        public int XResDividerHigh;
        public int XResDividerMed;
        public int XResDividerLow;
        public int YDpi;
        public int YSpanPixels;
        /// <summary>
        /// Each bool marshals as one byte, so the three flags take three bytes rather than twelve.
        /// </summary>
        [MarshalAs(UnmanagedType.U1)]
        public bool bSupports1BppPrintData;
        [MarshalAs(UnmanagedType.U1)]
        public bool bSupports2BppPrintData;
        [MarshalAs(UnmanagedType.U1)]
        public bool bSupports4BppPrintData;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TFifoPathInfo
    {
        public int DocsSent;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct CommandExParams
    {
        public int StructureSizeBytes;
        public int Lane;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MeteorPlaneConfig
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PLANES)]
        public int[] FirstNozzlePos;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PLANES)]
        public int[] LastNozzlePos;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PLANES)]
        public int[] BitsPerPixel;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PLANES)]
        public int[] HeadCount;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = MeteorConsts.MAX_PLANES)]
        public int[] PrintLaneIndex;

        public int UsedPlaneCount;
        public int UsedLaneCount;
    }

    /// <summary>
    /// CLEAR is 0 and FORCE is 1, so CLEAR can't be tested as a flag bit.
    /// </summary>
    [Flags]
    public enum eEepromCtrl
    {
        CLEAR,
        FORCE,
    }

    public enum TEepromCtrl_Cmd
    {
        EGetData,
        EForceRead,
        EWrite,
        EGetState,
    }


    public enum TEepromCtrl_Stat
    {
        EIdle,
        EBusy,
        EFailed,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TEepromCtrl
    {
        public int StructureSizeBytes;
        public TEepromCtrl_Cmd Cmd;
        public TEepromCtrl_Stat Status;
        public uint Addr;
        public uint NumDataItems;
        /// <summary>
        /// 8 * 4 * 4 = 128 bytes of inline data.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8 * 4 * 4)]
        public byte[] Data;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TDropTunerStatus
    {
        /// <summary>
        /// Compare against DROPTUNER_STATUS_VERSION, currently 5, before reading the later fields.
        /// </summary>
        public int StructVersion;

        // ASIC Voltage Config
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public int[] HssAsicCentiVolts;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)]
        public int[] HssAsicTrimCentiVolts;

        // ASIC Pre-pulse Drop-port Config (LEoPARD)
        public int LeopardVr;
        public int LeopardTr;
        public int LeopardG;

        // JA1 Drop-port Config (SPECTRA)
        public int SpectraJa1V1;
        public int SpectraJa1V2;
        public int SpectraJa1RampUp;
        public int SpectraJa1Pulse;
        public int SpectraJa1RampDown;

        // JA2 Drop-port Config (SPECTRA)
        public int SpectraJa2V1;
        public int SpectraJa2V2;
        public int SpectraJa2RampUp;
        public int SpectraJa2Pulse;
        public int SpectraJa2RampDown;

        // JA1 Default Drop-port Config (SPECTRA)
        public int DefSpectraJa1V1;
        public int DefSpectraJa1V2;
        public int DefSpectraJa1RampUp;
        public int DefSpectraJa1Pulse;
        public int DefSpectraJa1RampDown;

        // JA2 Default Drop-port Config (SPECTRA)
        public int DefSpectraJa2V1;
        public int DefSpectraJa2V2;
        public int DefSpectraJa2RampUp;
        public int DefSpectraJa2Pulse;
        public int DefSpectraJa2RampDown;

        public int QClassJA1OddPiezoVoltageAdjust;
        public int QClassJA1EvenPiezoVoltageAdjust;
        //
        // K" Class KM1024, KM1540
        //
        public int KClassHeadTemperature;
        public int KClassAuxTemperature;
        public int KClassHeadTempLimit;
        public int KClassAuxTempLimit;

        //
        // Class F / N
        //
        public int CF1_JA1_Vr;
        public int CF1_JA2_Vr;
        public int CF1_JA1_Tr;
        public int CF1_JA2_Tr;
        public int CF1_JA1_G;
        public int CF1_JA2_G;

        //
        // Class F / N  SPT TJA3
        //
        public int SptTemperatureReference;
        public int SptTemperatureGradient;
        public int SptTargetPztTemperature;     // target temperature
        public int SptCurrentPztTemperature;    // current temperature
        public int SptMaxPztTemperature;        // maximum temperature
        public int SptPalette;
        public int SptVdd2;
        public int SptCurrentDriverTemperature;
        public int SptMaxDriverTemperature;
        public int SptVdd2B;
        public int SptCurrentDriverTemperatureB;

        public int SptVdd2C;
        public int SptVdd2D;
        public int SptCurrentPztTemperatureCD;

        /// <summary>
        /// Four characters inline, including the terminator, so at most three readable characters.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 4)]
        public readonly string checkString;
    }
}
