using System;
using Nordetia.Meteor.UtilityClasses;

// ReSharper disable InconsistentNaming
// ReSharper disable MergeIntoPattern

namespace Nordetia.Meteor
{
    #region Hot Standby Status STH_* C2Pe

    // Status Register BIT MASKS (bmStatusBits) and VALUES
    // Note: these need to be updated in BmControl in J/L too
    [IncludeInScope("Firmware")]
    public static class Bmhs
    {
        // BMHS_CFGEND MUST BE FIRST BIT USED IN THIS REGISTER! APPS DEPEND ON IT.
        public const int BMHS_CFGEND = unchecked((int) 0x80000000);       //* 1

        public const int BMHS_OVERCURRENT = 0x40000000;       //* 1
        public const int BMHS_BADPIXELVAL = 0x20000000;       //* 1 of HDRCFG D1
        public const int BMHS_AMP_TEMP_ALARM = 0x04000000;       //* 326572
        /// <summary>
        /// BMHS_LOW shares 0x01000000 with BMHS_HEAD_REQUIRED, so the meaning depends on where the
        /// bit is read.
        /// </summary>
        public const int BMHS_HIGH = 0x02000000;       //* 1 voltage is too high as determined by head
        public const int BMHS_LOW = 0x01000000;       //* 1 voltage is too low as determined by head
        /// <summary>
        /// This four-bit field overlaps BMHS_OVERTEMP at 0x00800000.
        /// </summary>
        public const int BMHS_IO = 0x00F00000;       //* 4 (0 to F) the additional IO1-IO4 returned from a Trillium head, which we don't care about and will throw in the status anyway
        public const int BMHS_OVERTEMP = 0x00800000;       //* 1  head temperature has exceeded safe limit
        public const int BMHS_VAAEN = 0x00080000;       //* 1  The head's VAA is connected.
        public const int BMHS_VCCEN = 0x00040000;       //* 1  The head's VCC is connected.
        public const int BMHS_CFDNO = 0x00020000;       //* 1  The head's CFD is no longer connected.

        public const int BMHS_xxxxxxxx = 0x00010000;       //* 1
        /// <summary>
        /// Two 8-bit fields; shift by 8 for ADC1 and by 0 for ADC0 after masking.
        /// </summary>
        public const int BMHS_ADC1 = 0x0000FF00;       //* 8
        public const int BMHS_ADC0 = 0x000000FF;       //* 8

        //----------
        // the following bits indicate certain behaviours in Bytemark
        public const int BMHS_HEAD_REQUIRED = 0x01000000;

        // 8 bits, masked with BMHS_HEAD_REQUIRED must be set in order for MmPowerState
        //     to include this head as a requirement for controlling Head Power on from
        //     PowerSupply to head. Also used to control the run of CalculateAveragePower().
    }

    [Flags]
    public enum eHSbmStatusBits3AndFault
    {
        // Low word bits tied to ePCCFault ( the Pcc's equal head FAULTS until we need more PCC specific bits )
        PCCFAULT_BADERASECOMMAND = 0x01,
        PCCFAULT_BADWRITECOMMAND = 0x02,
        PCCFAULT_BADREADCOMMAND = 0x04,
        PCCFAULT_WRITETOOBIG = 0x08,
        PCCFAULT_DATAFIFOOVERRUN = 0x10,
        PCCFAULT_LOGICFIFOOVERRUN = 0x20,
        PCCFAULT_USBDISCONNECTED = 0x40,
        PCCFAULT_FLEXLM = 0x80,
        PCCFAULT_DDRAMERROR = 0x100,
        PCCFAULT_LOADCOMMANDERROR = 0x200,
        PCCFAULT_FIFOERASEERROR = 0x400,
        PCCFAULT_NOPCCCONFIGAVAILABLE = 0x800,
        PCCFAULT_FIRMWAREALREADYRUNNING = 0x1000,
        PCCFAULT_MICROBLAZEMEMORYOVERRUN = 0x2000,
        PCCFAULT_PCCREBOOTED = 0x4000,
        PCCFAULT_LASTEXCEPTIONTYPE = 0x8000,

        // High word bits tied to eHSbmStatusBits3
        BMHS3_HDC_LICENCE_MISSING = 0x10000,
        BMHS3_HDC_ORIENTATION = 0x20000,
    }

    public static class Bmhs3
    {
        public const int BMHS3_HDC_LICENCE_MISSING = 0x01;

        public const int BMHS3_HDC_ORIENTATION = 0x02;
    }

    #endregion Hot Standby Status STH_* C2Pe

    #region Bm Control Mask

    public static class Bmcontrol
    {
        /// <summary>
        /// Each value is one bit, as the trailing shift counts show.
        /// </summary>
        public const int BM_spare0 = 0x0000001;       // 1<<0
        public const int BM_INT_PD = 0x0000002;       // 1<<1
        public const int BM_Spare8 = 0x0000004;       // 1<<2
        public const int BM_Spare6 = 0x0000008;       // 1<<3
        public const int BM_INT_SE = 0x0000010;       // 1<<4
        public const int BM_spare1 = 0x0000020;       // 1<<5
        public const int BM_spare2 = 0x0000040;       // 1<<6
        public const int BM_spare5 = 0x0000080;       // 1<<7
        public const int BM_RTOL = 0x0000100;       // 1<<8
        public const int BM_SCANNING = 0x0000200;       // 1<<9
        public const int BM_PD_OFF = 0x0000400;       // 1<<10
        public const int BM_UNIDIR = 0x0000800;       // 1<<11
        public const int BM_PDLOCKOUT = 0x0001000;       // 1<<12
        public const int BM_FORCESORT = 0x0002000;       // 1<<13
        public const int BM_RESERVED = 0x0004000;       // 1<<14
        public const int BM_Spare7 = 0x0008000;       // 1<<15
        public const int BM_spare4 = 0x0010000;       // 1<<16
        public const int BM_STR_UNDER = 0x0020000;       // 1<<17
        public const int BM_INT_PD_AUX = 0x0040000;       // 1<<18
        public const int BM_PD_OFF_AUX = 0x0080000;       // 1<<19
        public const int BM_CONTINUOUS = 0x0100000;        // 1<<20
    }

    #endregion Bm Control Mask

    #region Meteor Software Status

    public static class Bmms   // Meteor Software Status
    {
        public const int BMMS_DUPLICATE_PCC_ID = 0x01;
        public const int BMMS_UNEXPECTED_PCC_ID = 0x02;
        public const int BMMS_PCC_TYPE_MISMATCH = 0x04;
        public const int BMMS_ETHERNET = 0x10;
        public const int BMMS_MIXED_SUBSYSTEMS = 0x20;
    }

    #endregion Meteor Software Status

    #region Meteor PCC (SDP) Status

    [NumberFormat(NumberFormat.Hex), IncludeInScope("Firmware")]
    public static class Bmps
    {
        // Bit field in Bmps
        // PCC States
        public const int BMPS_PLLBAD = 0x00000001;           // Configuring HDPWR clock/ECP3 / Ethernet error
        public const int BMPS_DDNEARLYFULL = 0x00000002;           // Low Speed printing more than 50% of the time
        public const int BMPS_CPBADSYNC = 0x00000004;           // Tock without a tick or loss of other input subsystem
        public const int BMPS_HDPWR_WDT_EXPIRED = 0x00000008;           // Watchdog Timer Expired shutting down HDPower on this PCC
        public const int BMPS_IPBUSY = 0x00000010;
        public const int BMPS_DDFULL_obsolete = 0x00000020;
        public const int BMPS_SPURIOUSPD = 0x00000040;
        public const int BMPS_CLEARACK = 0x00000100;
        public const int BMPS_ENC_ACTIVE = 0x00000200;
        public const int BMPS_PD_ACTIVE = 0x00000400;
        public const int BMPS_MASTER = 0x00000800;          // 0=ME, 1=MS
        public const int BMPS_PRINTING = 0x00001000;          // Set any time that a PULSE clock is received
        public const int BMPS_SSREADY = 0x00002000;
        public const int BMPS_HDCPWR = 0x00004000;           // Reflects State of HDC Power
        public const int BMPS_HEADPWR = 0x00008000;           // Reflects State of Head Power

        //---------------------------------------------
        // 2009-12-08 IO_SIGNAL insertes ( FW 2.1.21)
        public const int BMPS_IO_SIGNALS = 0x00FF0000;           // Reflects State of IO signals from PCC (BMPS_IO_SIGNALS, BMPS_FPGA_STATE, & BMPS_PCC_STATE)
        public const int BMPS_FPGA_STATE = 0x07000000;           // Reflects State of lasttime FPGA State reported by PCC
        public const int BMPS_CFG_REQ = 0x08000000;           // Attached Head(s) request different config than current PCC config.
        /// <summary>
        /// Top nibble needs unchecked; after the mask use an unsigned or masked shift by 28,
        /// because a signed shift keeps the sign bit.
        /// </summary>
        public const int BMPS_PCC_STATE = unchecked((int) 0xF0000000);           // Reflects State of PCC
        //---------------------------------------------

        // Shift Counts determine HS status signal offsets to their shared resourse
        public const int SH_IO_SIGNALS = 16;
        public const int SH_IO_OUT_SIGNALS = 16;
        public const int SH_IO_IN_SIGNALS = 20;
        public const int SH_FPGA_STATE = 24;
        public const int SH_PCC_STATE = 28;

        // bit field in Bmps2
        public const int BMPS2_DATA_XFER_ERROR = 0x0001;     // Data Tx/Rx Packet Error
        public const int BMPS2_PD_FAULT = 0x0002;     // PD fault
        public const int BMPS2_TICKLE_EN = 0x0004;     // tickle refresh enable

        // BMPS3 bit field definition
        public const int BMPS2_DOC_NUM_ERR_HDC1 = 0x0010;
        public const int BMPS2_DOC_NUM_ERR_HDC2 = 0x0020;
        public const int BMPS2_DOC_NUM_ERR_HDC3 = 0x0040;
        public const int BMPS2_DOC_NUM_ERR_HDC4 = 0x0080;
        public const int BMPS2_DOC_NUM_ERR_HDC5 = 0x0100;
        public const int BMPS2_DOC_NUM_ERR_HDC6 = 0x0200;
        public const int BMPS2_DOC_NUM_ERR_HDC7 = 0x0400;
        public const int BMPS2_DOC_NUM_ERR_HDC8 = 0x0800;
        public const int BMPS2_HEAD_POWER_IN_PROGRESS = 0x1000;        // HDPower power-on or power-off in progress.
        public const int BMPS2_EEPROM_DATA_READY = 0x2000;        // EEPROM data format from head retrieved successfully.
    }

    #endregion Meteor PCC (SDP) Status
}
