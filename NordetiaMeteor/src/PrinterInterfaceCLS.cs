/*
 * Exposes the native PrinterInterface.dll entry points as static C# methods, plus managed helpers
 * that carry data across the native boundary. Where an entry point takes or returns raw memory, a
 * private extern is paired with a public overload. That overload pins arrays or structs with
 * fixed, or copies structs into HGlobal blocks, then calls the DLL, copies results back and frees
 * the memory before returning. Status getters copy a DLL-returned pointer into a managed struct
 * and, when the pointer is null, ask PiGetLastStatusError for the reason. The helpers at the end
 * pack a decimal and an integer scale into one 64-bit value for PiSetParamEx and unpack it after
 * PiGetParamEx; the scale comes from a CfgExAttribute on each eCFGPARAMEx member.
 */
using System;
using System.Runtime.InteropServices;

namespace Nordetia.Meteor
{
    /// <summary>
    /// Public class with imported DLL functions.  Since these are static functions
    /// in the DLL, they can be static functions in this class. This is a one-to-one
    /// mapping of the DLL built in C++.
    /// </summary>
    public static class PrinterInterfaceCLS
    {
        // Accessor function to determine whether logging is enabled or not in the underlying printer framework.
        public static bool Logging
        {
            // Write-only: there is no getter, so the current logging state cannot be read back
            // through this property.
            set
            {
                // No state is kept here, so every assignment reaches PILog; setting true twice
                // calls LogOpen twice.
                if (value)
                {
                    PILog.LogOpen();
                }
                else
                {
                    PILog.LogClose();
                }
            }
        }

        /// <summary>
        /// Entry points in this group use StdCall with ANSI strings. The image-buffer, RIP and
        /// related functions further down use Cdecl and Unicode strings. Each declaration's
        /// convention has to match how the DLL exports that function.
        /// </summary>
        [DllImport("PrinterInterface.dll", EntryPoint = "PiOpenPrinter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiOpenPrinter();

        /// <summary>
        /// The one-byte U1 return marshalling is needed because the default bool return marshalling
        /// expects a four-byte Win32 BOOL.
        /// </summary>
        [DllImport("PrinterInterface.dll", EntryPoint = "PiIsProcessConnected", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PiIsProcessConnected();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSendCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiSendCommand(IntPtr pCommand);
        /// <summary>
        /// Command stays pinned only for the length of the call, so the GC cannot move it while the
        /// DLL reads it. The DLL gets a bare pointer with no length alongside it.
        /// </summary>
        public static eRET PiSendCommand(int[] Command)
        {
            unsafe
            {
                // Pinning a null array yields a null pointer rather than an exception, so a null
                // Command reaches the DLL as IntPtr.Zero.
                fixed (int* cmd = Command)
                {
                    return PiSendCommand((IntPtr)(cmd));
                }
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSendCommandEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiSendCommandEx(IntPtr pCommand, IntPtr pParams);
        /// <summary>
        /// cmdParams arrives by value, so it is a stack copy that needs no pinning. Setting
        /// StructureSizeBytes here never changes the caller's struct, and anything the DLL writes
        /// into it is lost on return.
        /// </summary>
        public static eRET PiSendCommandEx(int[] command, CommandExParams cmdParams)
        {
            unsafe
            {
                // Overwritten with the unmanaged size of CommandExParams on every call, so callers
                // never need to set it themselves.
                cmdParams.StructureSizeBytes = sizeof(CommandExParams);
                // Taking the address of a local struct needs no fixed statement, because locals do
                // not move during the call.
                var pParams = &cmdParams;
                fixed (int* cmd = command)
                {
                    return PiSendCommandEx((IntPtr)cmd, (IntPtr)pParams);
                }
            }
        }

        /// <summary>
        /// Embeds the address of filePath into a PCMD_TIFFIMAGE command, then sends it through
        /// PiSendCommandEx when cmdExParams has a value, otherwise through PiSendCommand. The array
        /// needs at least seven entries, the PCMD_TIFFIMAGE id in cmd[0] and cmd[1] of at least 5.
        /// A null array or path also returns PI_ERR_PARAM, before anything is allocated.
        /// </summary>
        public static eRET PiSendTiffImageCommandHelper(int[] cmd, string filePath, CommandExParams? cmdExParams = null)
        {
            if (cmd == null || filePath == null || cmd.Length < 7 || cmd[0] != (int)CtrlCmdIds.PCMD_TIFFIMAGE || cmd[1] < 5)
            {
                return eRET.PI_ERR_PARAM;
            }

            // The path is copied as UTF-16 into unmanaged memory, which the GC never moves, so the
            // address stays fixed for the DLL.
            IntPtr iPtr = Marshal.StringToHGlobalUni(filePath);
            // The 64-bit address is split over two int slots: the low 32 bits go into cmd[5] and
            // the high 32 bits into cmd[6]. For address 0x0000000210000040, cmd[5] becomes
            // 0x10000040 and cmd[6] becomes 2. These writes change the caller's array.
            cmd[5] = (int)iPtr.ToInt64();
            cmd[6] = (int)(iPtr.ToInt64() >> 32);

            eRET retVal;

            if (cmdExParams != null)
            {
                retVal = PiSendCommandEx(cmd, cmdExParams.Value);
            }
            else
            {
                retVal = PiSendCommand(cmd);
            }

            // The string is released as soon as the send returns, so the address left in cmd[5]
            // and cmd[6] no longer points at valid memory. Resending the same array needs a fresh
            // call to this helper.
            Marshal.FreeHGlobal(iPtr);

            return retVal;
        }

        /// <summary>
        /// Same pattern as the TIFF helper, with two strings. The path goes into cmd[2]/cmd[3] and
        /// the RIP configuration name into cmd[4]/cmd[5], each as low then high 32 bits. The array
        /// needs at least seven entries and PCMD_RIPIMAGE in cmd[0]; cmd[1] is not checked here.
        /// </summary>
        public static eRET PiSendRipImageCommandHelper(int[] cmd, string filePath, string ripConfigName, CommandExParams? cmdExParams = null)
        {
            if (cmd == null || filePath == null || ripConfigName == null || cmd.Length <= 6 || cmd[0] != (int)CtrlCmdIds.PCMD_RIPIMAGE)
            {
                return eRET.PI_ERR_PARAM;
            }

            // Both strings are allocated before the send and both freed after it, so each address
            // is valid exactly for the duration of the native call.
            IntPtr pathPtr = Marshal.StringToHGlobalUni(filePath);
            IntPtr ripConfigNamePtr = Marshal.StringToHGlobalUni(ripConfigName);

            cmd[2] = (int)pathPtr.ToInt64();
            cmd[3] = (int)(pathPtr.ToInt64() >> 32);

            cmd[4] = (int)ripConfigNamePtr.ToInt64();
            cmd[5] = (int)(ripConfigNamePtr.ToInt64() >> 32);

            eRET retVal;

            if (cmdExParams != null)
            {
                retVal = PiSendCommandEx(cmd, cmdExParams.Value);
            }
            else
            {
                retVal = PiSendCommand(cmd);
            }

            Marshal.FreeHGlobal(pathPtr);
            Marshal.FreeHGlobal(ripConfigNamePtr);

            return retVal;
        }

        /// <summary>
        /// The lane number passes straight to the DLL; no range check is done on the managed side.
        /// </summary>
        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetCommandSpaceDwords", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PiGetCommandSpaceDwords(UInt32 lane);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiIsCommandQueueEmpty", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PiIsCommandQueueEmpty(UInt32 lane);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetSignal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetSignal(Int32 SignalId, Int32 State);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetAndValidateSignal", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetAndValidateSignal(Int32 SignalId, Int32 State);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetSignalEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiSetSignalEx(IntPtr signalData, UInt32 dataDwords);
        /// <summary>
        /// dataDwords may be smaller than the array, letting callers send only a prefix of a larger
        /// buffer. A count larger than the array returns PI_ERR_PARAM before the DLL is called; for
        /// example, an eight-entry array with dataDwords 10 is rejected.
        /// </summary>
        public static eRET PiSetSignalEx(UInt32[] signalData, UInt32 dataDwords)
        {
            if (dataDwords > signalData.Length)
            {
                return eRET.PI_ERR_PARAM;
            }

            unsafe
            {
                fixed (UInt32* data = signalData)
                {
                    return PiSetSignalEx((IntPtr)(data), dataDwords);
                }
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetParam", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetParam(Int32 ParamId, Int32 Value);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetAndValidateParam", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetAndValidateParam(Int32 ParamId, Int32 Value);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetParamEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetParamEx(Int32 PrintEngineAddress, eCFGPARAMEx ParamId, Int64 Value);
        /// <summary>
        /// Encodes Value using the scale declared for ParamId, then calls the Int64 extern
        /// overload. With a scale of 100, 12.34m is sent as 1234 in the low 32 bits and 100 in the
        /// high 32 bits.
        /// </summary>
        public static eRET PiSetParamEx(Int32 PrintEngineAddress, eCFGPARAMEx ParamId, decimal Value)
        {
            return PiSetParamEx(PrintEngineAddress, ParamId, MakePEParam(Value, ParamId));
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetParamEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        internal static extern eRET PiGetParamEx(Int32 PrintEngineAddress, eCFGPARAMEx ParamId, IntPtr Value);
        /// <summary>
        /// Allocates an eight-byte unmanaged slot for the DLL to write into. Value is read from
        /// that slot whatever ret is, so it is meaningful only when ret is PI_OK.
        /// </summary>
        public static eRET PiGetParamEx(Int32 PrintEngineAddress, eCFGPARAMEx ParamId, out UInt64 Value)
        {
            IntPtr outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(UInt64)));
            eRET ret = PiGetParamEx(PrintEngineAddress, ParamId, outPtr);
            Value = (UInt64)Marshal.PtrToStructure(outPtr, typeof(UInt64));
            Marshal.FreeHGlobal(outPtr);
            return ret;
        }
        /// <summary>
        /// Decodes the raw value with FromPEParam. Any failure returns decimal.Zero, which callers
        /// cannot tell apart from a real zero; the out UInt64 overload keeps the return code.
        /// </summary>
        public static decimal PiGetParamEx(Int32 PrintEngineAddress, eCFGPARAMEx ParamId)
        {
            if (PiGetParamEx(PrintEngineAddress, ParamId, out UInt64 value) == eRET.PI_OK)
            {
                return FromPEParam(value);
            }
            else
            {
                return decimal.Zero;
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiReloadParamEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiReloadParamEx(eCFGPARAMEx ParamId, UInt32 Flags);

        /// <summary>
        /// Under CharSet.Ansi, Str is marshalled as a zero-terminated ANSI string.
        /// </summary>
        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetStringEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetStringEx(UInt32 StrPoolId, UInt32 StrIdx, string Str, UInt64 Reserved);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetStringEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiGetStringEx(UInt32 StrPoolId, UInt32 StrIdx, IntPtr pOutBuf, UInt32 BufSize, IntPtr Reserved);
        /// <summary>
        /// Uses a fixed 1000-byte buffer and passes its size so the DLL knows the limit. The text
        /// is read as ANSI up to the first zero byte; on any non-OK result Str is the empty string.
        /// </summary>
        public static eRET PiGetStringEx(UInt32 StrPoolId, UInt32 StrIdx, out string Str)
        {
            int byteLen = 1000;
            IntPtr outStr = Marshal.AllocHGlobal(byteLen);
            eRET ret = PiGetStringEx(StrPoolId, StrIdx, outStr, (UInt32)byteLen, IntPtr.Zero);
            Str = (ret == eRET.PI_OK) ? Marshal.PtrToStringAnsi(outStr) : "";
            Marshal.FreeHGlobal(outStr);
            return ret;
        }
        /// <summary>
        /// Typed overload that casts the pool enum to its UInt32 value and defers to the overload
        /// above.
        /// </summary>
        public static eRET PiGetStringEx(eCfgStringPool StrPoolId, UInt32 StrIdx, out string Str)
        {
            return PiGetStringEx((UInt32)StrPoolId, StrIdx, out Str);
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetHeadPower", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetHeadPower(Int32 State);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetHome", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetHome();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiUpdateEncoderResolution", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiUpdateEncoderResolution();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiUpdateXoffsets", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiUpdateXoffsets();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiReSendPCCConfiguration", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiReSendPCCConfiguration();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiStepperMotor", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiStepperMotor(Int32 pccnum, Int32 hnum, Int32 StepReg);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetPrnStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetPrnStatus();
        /// <summary>
        /// The DLL returns a pointer to a status structure instead of filling a caller buffer. A
        /// non-null pointer is copied into a managed TAppStatus. A null pointer means no status is
        /// available: the reason comes from PiGetLastStatusError and status is a default struct, so
        /// the out value is assigned on both paths. The returned pointer is not freed here.
        /// </summary>
        public static eRET PiGetPrnStatus(out TAppStatus status)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetPrnStatus");
            IntPtr statusPointer = PiGetPrnStatus();

            if (IntPtr.Zero != statusPointer)
            {
                retVal = eRET.PI_OK;
                status = (TAppStatus)(Marshal.PtrToStructure(statusPointer, typeof(TAppStatus)));
            }
            else
            {
                // Only the null-pointer path asks the DLL for its last status error; a successful
                // copy always reports PI_OK.
                retVal = PiGetLastStatusError();
                status = new TAppStatus();
                PILog.Log("PiGetPrnStatus called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetPrnStatus");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetEepromData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetEepromData(UInt32 pccnum, UInt32 hnum);
        /// <summary>
        /// Copies the zero-terminated ANSI text at the returned pointer into JSONString. On a null
        /// pointer JSONString is null rather than the empty string the log getters return, so
        /// callers check for null.
        /// </summary>
        public static eRET PiGetEepromData(UInt32 pccnum, UInt32 hdcnum, out string JSONString)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;

            PILog.LogVerbose("Enter PiGetEepromData");

            IntPtr dataPointer = PiGetEepromData(pccnum, hdcnum);
            if (IntPtr.Zero != dataPointer)
            {
                retVal = eRET.PI_OK;
                JSONString = Marshal.PtrToStringAnsi(dataPointer);
            }
            else
            {
                retVal = PiGetLastStatusError();
                PILog.Log("PiGetEeprom called out of sequence");

                JSONString = null;
            }
            PILog.LogVerbose("Exit PiGetEepromData");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetPccStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetPccStatus(Int32 pccnum);
        /// <summary>
        /// Same null-pointer convention as PiGetPrnStatus, for the status of one PCC number.
        /// </summary>
        public static eRET PiGetPccStatus(Int32 pccnum, out TAppPccStatus PccStatus)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetPccStatus");

            IntPtr pccStatusPointer = PiGetPccStatus(pccnum);
            if (IntPtr.Zero != pccStatusPointer)
            {
                retVal = eRET.PI_OK;
                PccStatus = (TAppPccStatus)(Marshal.PtrToStructure(pccStatusPointer, typeof(TAppPccStatus)));
            }
            else
            {
                retVal = PiGetLastStatusError();
                PccStatus = new TAppPccStatus();
                PILog.Log("PiGetPccStatus called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetPccStatus");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetHeadStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetHeadStatus(Int32 pccnum, Int32 headnum);
        /// <summary>
        /// Also catches DllNotFoundException raised by the first call into the DLL. In that case
        /// the result stays PI_ERR_STATUS_INVALID and HeadStatus is a default struct, so a missing
        /// DLL shows up here as an error code. No other method in this class catches that
        /// exception.
        /// </summary>
        public static eRET PiGetHeadStatus(Int32 pccnum, Int32 hnum, out TAppHeadStatus HeadStatus)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;

            PILog.LogVerbose("Enter PiGetHeadStatus");
            try
            {
                IntPtr headStatusPointer = PiGetHeadStatus(pccnum, hnum);
                if (IntPtr.Zero != headStatusPointer)
                {
                    retVal = eRET.PI_OK;
                    HeadStatus = (TAppHeadStatus)(Marshal.PtrToStructure(headStatusPointer, typeof(TAppHeadStatus)));
                }
                else
                {
                    retVal = PiGetLastStatusError();
                    HeadStatus = new TAppHeadStatus();
                    PILog.Log("PiGetHeadStatus called out of sequence");
                }
            }
            catch (DllNotFoundException e)
            {
                HeadStatus = new TAppHeadStatus();
                PILog.Log(e.Message);
            }

            PILog.LogVerbose("Exit PiGetHeadStatus");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetCurrentCfgDesc", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetCurrentCfgDesc();
        /// <summary>
        /// Same null-pointer convention, returning a copy of the current configuration description.
        /// </summary>
        public static eRET PiGetCurrentCfgDesc(out TCurrentCfgDesc cfg)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetCurrentCfgDesc");
            IntPtr cfgPointer = PiGetCurrentCfgDesc();

            if (IntPtr.Zero != cfgPointer)
            {
                retVal = eRET.PI_OK;
                cfg = (TCurrentCfgDesc)(Marshal.PtrToStructure(cfgPointer, typeof(TCurrentCfgDesc)));
            }
            else
            {
                retVal = PiGetLastStatusError();
                cfg = new TCurrentCfgDesc();
                PILog.Log("PiGetCurrentCfgDesc called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetCurrentCfgDesc");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetCompactFlashStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetCompactFlashStatus();
        /// <summary>
        /// Same null-pointer convention for the compact flash status structure.
        /// </summary>
        public static eRET PiGetCompactFlashStatus(out TCompactFlashStatus CompactFlashStatus)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetCompactFlashStatus");
            IntPtr flashPointer = PiGetCompactFlashStatus();

            if (IntPtr.Zero != flashPointer)
            {
                retVal = eRET.PI_OK;
                CompactFlashStatus = (TCompactFlashStatus)(Marshal.PtrToStructure(flashPointer, typeof(TCompactFlashStatus)));
            }
            else
            {
                retVal = PiGetLastStatusError();
                CompactFlashStatus = new TCompactFlashStatus();
                PILog.Log("PiGetCompactFlashStatus called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetCompactFlashStatus");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetContinuousPrintStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetContinuousPrintStatus();
        /// <summary>
        /// Same null-pointer convention for the continuous print status structure.
        /// </summary>
        public static eRET PiGetContinuousPrintStatus(out TContinuousPrintStatus ContinuousPrintStatus)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetContinuousPrintStatus");
            IntPtr contPrintStatus = PiGetContinuousPrintStatus();

            if (IntPtr.Zero != contPrintStatus)
            {
                retVal = eRET.PI_OK;
                ContinuousPrintStatus = (TContinuousPrintStatus)(Marshal.PtrToStructure(contPrintStatus, typeof(TContinuousPrintStatus)));
            }
            else
            {
                retVal = PiGetLastStatusError();
                ContinuousPrintStatus = new TContinuousPrintStatus();
                PILog.Log("PiGetContinuousPrintStatus called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetContinuousPrintStatus");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetStatusEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe eRET PiGetStatusEx(UInt32 aPEAddr, eSTATUSTYPE aStatreq, void* apOutBuf, UInt32 aBufSize);
        /// <summary>
        /// Sizes a managed byte buffer from the marshalled size of T, pins it and lets the DLL fill
        /// it for the given address and status type. It then converts the bytes to T.
        /// </summary>
        public static unsafe eRET PiGetStatusEx<T>(int peAddress, eSTATUSTYPE statusReq, out T status) where T : struct
        {
            var count = (UInt32)Marshal.SizeOf(typeof(T));
            var buffer = new byte[count];

            fixed (byte* bPtr = buffer)
            {
                var result = PiGetStatusEx((UInt32)peAddress, statusReq, bPtr, count);
                // The conversion runs even when result is not PI_OK. status then holds whatever
                // the buffer contains, which is zeros unless the DLL wrote to it.
                status = (T)Marshal.PtrToStructure((IntPtr)bPtr, typeof(T));

                return result;
            }
        }

        /// <summary>
        /// Rejects pccNum at or above MeteorConsts.MAX_PCCS with PI_ERR_PARAM and a default struct.
        /// Otherwise it pins the caller's out variable and lets the DLL write the setup straight
        /// into it. sizeof requires TPccFpgaSetup to be an unmanaged struct.
        /// </summary>
        public static unsafe eRET PiGetPccFpgaSetup(Int32 pccNum, out TPccFpgaSetup currentFpgaSetup)
        {
            if (pccNum >= MeteorConsts.MAX_PCCS)
            {
                currentFpgaSetup = new TPccFpgaSetup();
                return eRET.PI_ERR_PARAM;
            }
            fixed (TPccFpgaSetup* fpPtr = &currentFpgaSetup)
            {
                // MakePEAddress(pccNum, 0, 0, 0) puts the PCC number in the top byte with the
                // other fields zero; PCC 2 gives 0x02000000.
                return PiGetStatusEx((UInt32)MakePEAddress(pccNum, 0, 0, 0), eSTATUSTYPE.TAPP_CHECK_FIFO_FPGA_SETUP, fpPtr, (UInt32)sizeof(TPccFpgaSetup));
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetLastStatusError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiGetLastStatusError();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiAbort", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiAbort();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiHaltPrintLane", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiHaltPrintLane(Int32 lane);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiClosePrinter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiClosePrinter();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiClearPalette", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PiClearPalette(UInt32 id, UInt32 p);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetLogMessage", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe eRET PiGetLogMessage(byte* pMsg, Int32 buffSize);
        /// <summary>
        /// Passes the buffer length so the DLL knows the 256-byte limit. logMessage stays the empty
        /// string unless the call returns PI_OK.
        /// </summary>
        public static unsafe eRET PiGetLogMessage(out string logMessage)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;
            logMessage = "";

            byte[] buff = new byte[256];

            fixed (byte* bPtr = buff)
            {
                retVal = PiGetLogMessage(bPtr, buff.Length);

                if (retVal == eRET.PI_OK)
                {
                    logMessage = Marshal.PtrToStringAnsi((IntPtr)bPtr);
                }
            }

            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiCreateStatusReport", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiCreateStatusReport(IntPtr apParams);
        /// <summary>
        /// Copies the struct by value into a fresh HGlobal block and passes its address. fDeleteOld
        /// is false because the new block holds no earlier structure to clean up. The block is
        /// freed afterwards and nothing the DLL writes is copied back.
        /// </summary>
        public static eRET PiCreateStatusReport(TStatusReportParams reportParameters)
        {
            IntPtr iPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TStatusReportParams)));
            Marshal.StructureToPtr(reportParameters, iPtr, false);
            eRET retVal = PiCreateStatusReport(iPtr);
            Marshal.FreeHGlobal(iPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiCanClosePrinter", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PiCanClosePrinter();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiIsBusy", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool PiIsBusy();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetWaveform", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetWaveform(Int32 PccNum, Int32 HeadNum, Int32 Index, String WaveformFile, Int32 Row);

        /// <summary>
        /// Sends one waveform file to six rows, numbered i + 1 for i from 0 to 5. A row is included
        /// when HeadHalfIndex equals Wfm_StarFire0All, or when i / 3 equals HeadHalfIndex - 1, so 1
        /// selects rows 1 to 3 and 2 selects rows 4 to 6. The loop stops at the first non-OK
        /// result, leaving earlier rows already set.
        /// </summary>
        public static eRET PiSetWaveformSG600Helper(Int32 PccNum, Int32 HeadNum, Int32 WfmIndex, String WaveformFile, Int32 HeadHalfIndex)
        {
            // Values above Wfm_StarFire0Half1 + 1 are rejected. Lower values that match neither
            // Wfm_StarFire0All nor 1 or 2 select no rows and return PI_OK without calling the DLL.
            if (HeadHalfIndex > (int)eSetWfmHeadIdx.Wfm_StarFire0Half1 + 1)
                return eRET.PI_ERR_PARAM;

            for (int i = 0; i < 6; i++)
            {
                if ((HeadHalfIndex == (int)eSetWfmHeadIdx.Wfm_StarFire0All)
                 || (i / 3 == HeadHalfIndex - 1))
                {
                    // The row number goes in the low bits, and bit 0x80 is added to every row
                    // except row 6 and, when HeadHalfIndex equals Wfm_StarFire0Half1, row 3. For
                    // HeadHalfIndex 2 the calls send 0x84, 0x85 and then 6.
                    int modParams = (i + 1);
                    if (!((HeadHalfIndex == (int)eSetWfmHeadIdx.Wfm_StarFire0Half1 && i == 2) || (i == 5)))
                        modParams |= 0x80;
                    eRET retVal = PiSetWaveform(PccNum, HeadNum, WfmIndex, WaveformFile, modParams);
                    if (retVal != eRET.PI_OK)
                        return retVal;
                }
            }
            return eRET.PI_OK;
        }

        /// <summary>
        /// Uses the same row selection as PiSetWaveformSG600Helper, but for each row it sets
        /// CMD_PCC_SEL_WFM to WfmIndex with validation, instead of sending a file. It stops at the
        /// first non-OK result.
        /// </summary>
        public static eRET PiSetWaveformFileIndexSG600Helper(Int32 PccNum, Int32 HdcNum, Int32 HeadHalfIndex, Int32 WfmIndex)
        {
            if (HeadHalfIndex > (int)eSetWfmHeadIdx.Wfm_StarFire0Half1 + 1)
                return eRET.PI_ERR_PARAM;

            for (int i = 0; i < 6; i++)
            {
                if ((HeadHalfIndex == (int)eSetWfmHeadIdx.Wfm_StarFire0All)
                 || (i / 3 == HeadHalfIndex - 1))
                {
                    // The parameter id ORs HdcNum into bits 8 to 15, PccNum into bits 16 to 23 and
                    // the row into bits 24 to 31 over the base id. For PCC 1, HDC 2 and row 4 the
                    // added bits are 0x04010200. Shifts bind tighter than |, so no parentheses are
                    // needed.
                    eRET retVal = PiSetAndValidateParam(((int)eCFGPARAM.CMD_PCC_SEL_WFM | HdcNum << 8 | PccNum << 16 | ((i + 1) << 24)), WfmIndex);
                    if (retVal != eRET.PI_OK)
                        return retVal;
                }
            }
            return eRET.PI_OK;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetUnitDelays", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetUnitDelays(Int32 PccNum, Int32 HeadNum, String DelayFile, Int32 Unit);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetUnitDelays", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiGetUnitDelays(Int32 PccNum, Int32 HeadNum, String DelayFilePath, Int32 Unit);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiDownloadWaveforms", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiDownloadWaveforms(Int32 PccNum);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetDropTunerStatus", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetDropTunerStatus(Int32 pccnum, Int32 headnum);
        /// <summary>
        /// Internal to the assembly; follows the same null-pointer convention for one PCC and head.
        /// </summary>
        internal static eRET PiGetDropTunerStatus(int PccNum, int HeadNum, out TDropTunerStatus status)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetDropTunerStatus");
            IntPtr statusPointer = PiGetDropTunerStatus(PccNum, HeadNum);

            if (IntPtr.Zero != statusPointer)
            {
                retVal = eRET.PI_OK;
                status = (TDropTunerStatus)(Marshal.PtrToStructure(statusPointer, typeof(TDropTunerStatus)));
            }
            else
            {
                retVal = PiGetLastStatusError();
                status = new TDropTunerStatus();
                PILog.Log("PiGetDropTunerStatus called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetDropTunerStatus");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetPlaneConfig", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetPlaneConfig();
        /// <summary>
        /// Same null-pointer convention, returning a copy of the plane configuration.
        /// </summary>
        public static eRET PiGetPlaneConfig(out MeteorPlaneConfig config)
        {
            eRET retVal;

            PILog.LogVerbose("Enter PiGetPlaneConfig");
            IntPtr statusPointer = PiGetPlaneConfig();

            if (IntPtr.Zero != statusPointer)
            {
                retVal = eRET.PI_OK;
                config = (MeteorPlaneConfig)(Marshal.PtrToStructure(statusPointer, typeof(MeteorPlaneConfig)));
            }
            else
            {
                retVal = PiGetLastStatusError();
                config = new MeteorPlaneConfig();
                PILog.Log("PiGetPlaneConfig called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetPlaneConfig");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiWriteHeadMemory", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiWriteHeadMemory(Int32 pccnum, Int32 headnum, Int32 memSize, byte[] eeprom);
        /// <summary>
        /// The size passed to the DLL always comes from memory.Length, and the byte array is
        /// marshalled as a pointer to its data. Any non-OK result is reported as
        /// PI_ERR_STATUS_INVALID, so the DLL's specific code is not passed on.
        /// </summary>
        public static eRET PiWriteHeadMemory(Int32 PccNum, Int32 HeadNum, byte[] memory)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;

            PILog.LogVerbose("Enter PiWriteHeadMemory");
            if (PiWriteHeadMemory(PccNum, HeadNum, memory.Length, memory) == eRET.PI_OK)
            {
                retVal = eRET.PI_OK;
            }
            else
            {
                PILog.Log("PiWriteHeadMemory called out of sequence");
            }

            PILog.LogVerbose("Exit PiWriteHeadMemory");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSendMonitorCommand", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSendMonitorCommand(eMONITORCMD cmd);

        /// <summary>
        /// The configuration path is marshalled as ANSI under this declaration's CharSet.
        /// </summary>
        [DllImport("PrinterInterface.dll", EntryPoint = "PiStartPrintEngine", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiStartPrintEngine(String configFile);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiStopPrintEngine", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiStopPrintEngine(Int32 force);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetPrintEngineLog", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe eRET PiGetPrintEngineLog(byte* pMsg, Int32 buffSize);
        /// <summary>
        /// Same 256-byte buffer pattern as PiGetLogMessage, reading the print engine's log text.
        /// </summary>
        public static unsafe eRET PiGetPrintEngineLog(out string logMessage)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;
            logMessage = "";

            byte[] buff = new byte[256];

            fixed (byte* bPtr = buff)
            {
                retVal = PiGetPrintEngineLog(bPtr, buff.Length);

                if (retVal == eRET.PI_OK)
                {
                    logMessage = Marshal.PtrToStringAnsi((IntPtr)bPtr);
                }
            }

            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetPrintEngineError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe eRET PiGetPrintEngineError(byte* pMsg, Int32 buffSize);
        /// <summary>
        /// Same 256-byte buffer pattern, reading the print engine's error text; errorMessage stays
        /// empty unless the call returns PI_OK.
        /// </summary>
        public static unsafe eRET PiGetPrintEngineError(out string errorMessage)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;
            errorMessage = "";

            byte[] buff = new byte[256];

            fixed (byte* bPtr = buff)
            {
                retVal = PiGetPrintEngineError(bPtr, buff.Length);

                if (retVal == eRET.PI_OK)
                {
                    errorMessage = Marshal.PtrToStringAnsi((IntPtr)bPtr);
                }
            }

            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetUartData", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe eRET PiGetUartData(Int32 PccNum, Int32 HeadNum, byte* pMsg, Int32 buffSize);
        public static eRET PiGetUartData(Int32 PccNum, Int32 HeadNum, out string uartData)
        {
            uartData = "";
            return eRET.PI_ERR_NOT_IMPLEMENTED;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetVersion", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PiGetVersion();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetBuildNumber", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PiGetBuildNumber();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetPrintEngineLogPath", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetPrintEngineLogPath(String LogFilePath);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSetSimFileFolder", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSetSimFileFolder(String SimFileFolder);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSendParametersFromConfig", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSendParametersFromConfig();

        [DllImport("PrinterInterface.dll", EntryPoint = "PiReloadConfigValues", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiReloadConfigValues(UInt32 Flags);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetHDCSerialNum", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetHDCSerialNum(Int32 pccnum, Int32 headnum);
        /// <summary>
        /// Returns PI_OK only when the copied struct's DataReady is above zero, otherwise
        /// PI_ERR_NO_DATA, so a valid pointer can still mean no data. A null pointer leaves
        /// PI_ERR_STATUS_INVALID and does not consult PiGetLastStatusError, unlike the PDC variant
        /// below.
        /// </summary>
        public static eRET PiGetHDCSerialNum(Int32 PccNum, Int32 HeadNum, out SerialNumberStatus status)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;

            PILog.LogVerbose("Enter PiGetHDCSerialNum");
            IntPtr statusPointer = PiGetHDCSerialNum(PccNum, HeadNum);

            if (IntPtr.Zero != statusPointer)
            {
                status = (SerialNumberStatus)(Marshal.PtrToStructure(statusPointer, typeof(SerialNumberStatus)));
                retVal = status.DataReady > 0 ? eRET.PI_OK : eRET.PI_ERR_NO_DATA;
            }
            else
            {
                status = new SerialNumberStatus();
                PILog.Log("PiGetHDCSerialNum called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetHDCSerialNum");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetPDCSerialNum", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr PiGetPDCSerialNum(Int32 pccnum);
        /// <summary>
        /// Reports PI_OK for any non-null pointer without looking at DataReady, so callers read
        /// that field themselves if it matters.
        /// </summary>
        public static eRET PiGetPDCSerialNum(Int32 PccNum, out SerialNumberStatus status)
        {
            eRET retVal = eRET.PI_ERR_STATUS_INVALID;

            PILog.LogVerbose("Enter PiGetPDCSerialNum");
            IntPtr statusPointer = PiGetPDCSerialNum(PccNum);

            if (IntPtr.Zero != statusPointer)
            {
                status = (SerialNumberStatus)(Marshal.PtrToStructure(statusPointer, typeof(SerialNumberStatus)));
                retVal = eRET.PI_OK;
            }
            else
            {
                retVal = PiGetLastStatusError();
                status = new SerialNumberStatus();
                PILog.Log("PiGetPDCSerialNum called out of sequence");
            }

            PILog.LogVerbose("Exit PiGetPDCSerialNum");
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiAllocateImageBuffer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern UInt32 PiAllocateImageBuffer(UInt32 sizeDwords);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiAllocateImageBufferEx", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern unsafe eRET PiAllocateImageBufferEx(ImageBufferAllocParams* allocParams);
        /// <summary>
        /// Pins the caller's struct so the DLL can read the request and write its results back into
        /// the same variable during the call.
        /// </summary>
        public static unsafe eRET PiAllocateImageBufferEx(ref ImageBufferAllocParams allocParams)
        {
            fixed (ImageBufferAllocParams* ptr = &allocParams)
            {
                return PiAllocateImageBufferEx(ptr);
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSynchronousImageBufferFree", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiSynchronousImageBufferFree(UInt32 imgBufId);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiFillImageBuffer", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiFillImageBuffer(UInt32 bufferID, UInt32 offsetDWORDs, UInt32 sizeDWORDs, IntPtr pData);
        /// <summary>
        /// The wrapper does not compare offsetDWORDs or sizeDWORDs with imageData.Length, so
        /// callers keep sizeDWORDs within the array they pass. This entry point uses Cdecl, unlike
        /// the StdCall group above.
        /// </summary>
        public static unsafe eRET PiFillImageBuffer(UInt32 bufferID, UInt32 offsetDWORDs, UInt32 sizeDWORDs, UInt32[] imageData)
        {
            fixed (UInt32* ptr = imageData)
            {
                return PiFillImageBuffer(bufferID, offsetDWORDs, sizeDWORDs, (IntPtr)ptr);
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiAllocateTiffImageBuffer", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe eRET PiAllocateTiffImageBuffer(String tiffPath, UInt32 flags, TIFFImageDetails* bufferDetails, ImageLoadDetails* loadDetails);
        /// <summary>
        /// CharSet.Unicode marshals tiffPath as UTF-16. Both ref structs stay pinned for the whole
        /// call, so the DLL can fill them in place.
        /// </summary>
        public static unsafe eRET PiAllocateTiffImageBuffer(String tiffPath, UInt32 flags, ref TIFFImageDetails bufferDetails, ref ImageLoadDetails imgLoadDetails)
        {
            fixed (TIFFImageDetails* ptr = &bufferDetails)
            {
                fixed (ImageLoadDetails* loadDetailsPtr = &imgLoadDetails)
                {
                    return PiAllocateTiffImageBuffer(tiffPath, flags, ptr, loadDetailsPtr);
                }
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiAllocateMultichannelFileBuffers", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe eRET PiAllocateMultichannelFileBuffers(String filePath, MultichannelFileDetails* pDetails, UInt32 planes, UInt32* bufferIndexes, ImageLoadDetails* loadDetails);
        /// <summary>
        /// The three fixed blocks are nested so all pointers stay valid together for the call.
        /// BufferIndexes goes over as a bare pointer, and Planes is the only count passed with it.
        /// </summary>
        public static unsafe eRET PiAllocateMultichannelFileBuffers(String FilePath, ref MultichannelFileDetails FileDetails, UInt32 Planes, UInt32[] BufferIndexes, ref ImageLoadDetails LoadDetails)
        {
            fixed (MultichannelFileDetails* ptr1 = &FileDetails)
            {
                fixed (UInt32* ptr2 = BufferIndexes)
                {
                    fixed (ImageLoadDetails* ptr3 = &LoadDetails)
                    {
                        return PiAllocateMultichannelFileBuffers(FilePath, ptr1, Planes, ptr2, ptr3);
                    }
                }
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiRipFile", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiRipFile(String filePath, IntPtr pRipDetails);
        /// <summary>
        /// Copies ripDetails into an HGlobal block through its marshalling layout and lets the DLL
        /// update it. The block is then copied back into the caller's variable, even when retVal is
        /// not PI_OK. RipPreviewDetails, WatermarkDetails, ImagePixelDetails and TEepromCtrl below
        /// use the same copy-in/copy-out pattern.
        /// </summary>
        public static eRET PiRipFile(String filePath, ref RipDetails ripDetails)
        {
            IntPtr ripPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RipDetails)));
            Marshal.StructureToPtr(ripDetails, ripPtr, false);

            eRET retVal = PiRipFile(filePath, ripPtr);

            ripDetails = (RipDetails)Marshal.PtrToStructure(ripPtr, typeof(RipDetails));
            Marshal.FreeHGlobal(ripPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiCopyImageBuffers", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe eRET PiCopyImageBuffers(UInt32* bufferIndexes, ImageLoadDetails* loadDetails);
        /// <summary>
        /// bufferIndexes is passed as a bare pointer with no count, and loadDetails is pinned so
        /// the DLL can update it in place.
        /// </summary>
        public static unsafe eRET PiCopyImageBuffers(UInt32[] bufferIndexes, ref ImageLoadDetails loadDetails)
        {
            fixed (UInt32* ptr1 = bufferIndexes)
            {
                fixed (ImageLoadDetails* ptr2 = &loadDetails)
                {
                    return PiCopyImageBuffers(ptr1, ptr2);
                }
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiRipPreview", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiRipPreview(String filePath, IntPtr pPreviewDetails);
        /// <summary>
        /// Same copy-in/copy-out pattern as PiRipFile, applied to the preview details.
        /// </summary>
        public static eRET PiRipPreview(String filePath, ref RipPreviewDetails previewDetails)
        {
            IntPtr ripPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(RipPreviewDetails)));
            Marshal.StructureToPtr(previewDetails, ripPtr, false);

            eRET retVal = PiRipPreview(filePath, ripPtr);

            previewDetails = (RipPreviewDetails)Marshal.PtrToStructure(ripPtr, typeof(RipPreviewDetails));
            Marshal.FreeHGlobal(ripPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiInstallPrintFlatCalibration", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern eRET PiInstallPrintFlatCalibration(String filePath, UInt32 screenModeIndex);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiCreatePrintFlatSubscription", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern eRET PiCreatePrintFlatSubscription(String filePath);

        [DllImport("PrinterInterface.dll", EntryPoint = "PiCreateQrCode", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern unsafe eRET PiCreateQrCode(String text, QrCodeDetails* pDetails);
        /// <summary>
        /// Pins qrDetails so the DLL can read and update it directly; text is marshalled as UTF-16.
        /// </summary>
        public static unsafe eRET PiCreateQrCode(String text, ref QrCodeDetails qrDetails)
        {
            fixed (QrCodeDetails* ptr = &qrDetails)
            {
                return PiCreateQrCode(text, ptr);
            }
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGenerateWatermark", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiGenerateWatermark(IntPtr pDetails);
        /// <summary>
        /// Copies the watermark details in, lets the DLL generate the watermark, then copies the
        /// block back to the caller.
        /// </summary>
        public static eRET PiGenerateWatermark(ref WatermarkDetails watermarkDetails)
        {
            IntPtr ripPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(WatermarkDetails)));
            Marshal.StructureToPtr(watermarkDetails, ripPtr, false);

            eRET retVal = PiGenerateWatermark(ripPtr);

            watermarkDetails = (WatermarkDetails)Marshal.PtrToStructure(ripPtr, typeof(WatermarkDetails));
            Marshal.FreeHGlobal(ripPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiGetImageFileDetails", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiGetImageFileDetails(String filePath, IntPtr pDetails);
        /// <summary>
        /// The block is not initialised before the call, and bufferDetails is read from it whatever
        /// retVal is. Its contents are meaningful only on PI_OK.
        /// </summary>
        public static eRET PiGetImageFileDetails(String filePath, out GenericImageFileDetails bufferDetails)
        {
            IntPtr ripPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(GenericImageFileDetails)));
            eRET retVal = PiGetImageFileDetails(filePath, ripPtr);
            bufferDetails = (GenericImageFileDetails)Marshal.PtrToStructure(ripPtr, typeof(GenericImageFileDetails));

            Marshal.FreeHGlobal(ripPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiCalculateImageBufferPixelCounts", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiCalculateImageBufferPixelCounts(UInt32 bufferId, IntPtr pDetails);
        /// <summary>
        /// Copies the pixel details in and back out, so counts written by the DLL reach the
        /// caller's struct.
        /// </summary>
        public static eRET PiCalculateImageBufferPixelCounts(UInt32 bufferId, ref ImagePixelDetails details)
        {
            IntPtr ripPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(ImagePixelDetails)));
            Marshal.StructureToPtr(details, ripPtr, false);

            eRET retVal = PiCalculateImageBufferPixelCounts(bufferId, ripPtr);

            details = (ImagePixelDetails)Marshal.PtrToStructure(ripPtr, typeof(ImagePixelDetails));
            Marshal.FreeHGlobal(ripPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiAttachSpitBar", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern eRET PiAttachSpitBar(UInt32 bufferId, IntPtr pDetails);
        /// <summary>
        /// Copy-in only: details is passed by value and nothing is read back after the call.
        /// </summary>
        public static eRET PiAttachSpitBar(UInt32 bufferId, AttachSpitBarDetails details)
        {
            IntPtr ripPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AttachSpitBarDetails)));
            Marshal.StructureToPtr(details, ripPtr, false);

            eRET retVal = PiAttachSpitBar(bufferId, ripPtr);

            Marshal.FreeHGlobal(ripPtr);
            return retVal;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiEepromControl", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiEepromControl(Int32 PrintEngineAddress, IntPtr pCtlStruct);
        /// <summary>
        /// Copies the control struct in and back out so the DLL's results reach the caller. This
        /// declaration combines StdCall with a Unicode CharSet.
        /// </summary>
        public static eRET PiEepromControl(Int32 PrintEngineAddress, ref TEepromCtrl CtlStruct)
        {
            IntPtr outPtr = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(TEepromCtrl)));
            Marshal.StructureToPtr(CtlStruct, outPtr, false);

            eRET ret = PiEepromControl(PrintEngineAddress, outPtr);
            CtlStruct = (TEepromCtrl)Marshal.PtrToStructure(outPtr, typeof(TEepromCtrl));
            Marshal.FreeHGlobal(outPtr);
            return ret;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiSystemControl", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern eRET PiSystemControl(String request, IntPtr response, UInt32 respBufSize, UInt32 timeoutMs);
        /// <summary>
        /// Uses a 32768-byte response buffer and passes its size to the DLL. response is the ANSI
        /// text on PI_OK and the empty string otherwise.
        /// </summary>
        public static eRET PiSystemControl(String request, out String response, UInt32 timeoutMs)
        {
            int max_response_buff_size = 32768;
            IntPtr outStr = Marshal.AllocHGlobal(max_response_buff_size);
            eRET ret = PiSystemControl(request, outStr, (UInt32)max_response_buff_size, timeoutMs);
            response = (ret == eRET.PI_OK) ? Marshal.PtrToStringAnsi(outStr) : "";
            Marshal.FreeHGlobal(outStr);
            return ret;
        }

        [DllImport("PrinterInterface.dll", EntryPoint = "PiDiskLogPurge", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        public static extern eRET PiDiskLogPurge();

        #region Parameter Helper Functions
        /// <summary>
        /// Splits the raw value into an unsigned scale in the high 32 bits and a signed integer in
        /// the low 32 bits. With scale 100 and low word 0xFFFFFF9C, which is -100, the result is
        /// -1. A zero scale returns the integer unchanged.
        /// </summary>
        public static decimal FromPEParam(UInt64 valIn)
        {
            decimal scale = (decimal)(valIn >> 32);
            // Casting through Int32 restores the sign that MakePEParam folded into the low word
            // when it masked the value.
            decimal value = (decimal)(Int32)(valIn & 0xFFFFFFFF);
            return (scale != decimal.Zero) ? value / scale : value;
        }

        /// <summary>
        /// Packs four indices one byte each, with PCC highest: (1, 2, 3, 4) gives 0x01020304.
        /// Nothing masks the inputs, so a value above 255 spills into the next field up.
        /// </summary>
        public static Int32 MakePEAddress(int pccNum, int hdcNum, int headNum, int jaNum)
        {
            return ((int)pccNum << 24) | ((int)hdcNum << 16) | ((int)headNum << 8) | ((int)jaNum);
        }
        /// <summary>
        /// Multiplies by scale and rounds; Math.Round on a decimal rounds halves to even, so 12.5
        /// becomes 12. It keeps the low 32 bits and places scale in the high 32 bits, because &amp;
        /// binds tighter than |. For example, 1.5m with scale 100 gives 150 | (100 &lt;&lt; 32). A
        /// product beyond the Int32 range keeps only its low 32 bits, and a scale of zero encodes
        /// zero.
        /// </summary>
        public static Int64 MakePEParam(decimal value, int scale)
        {
            return ((Int64)Math.Round(value * scale)) & 0xFFFFFFFF | ((Int64)scale) << 32;
        }

        /// <summary>
        /// Same encoding, with the scale looked up from the parameter's attribute instead of passed
        /// in.
        /// </summary>
        public static Int64 MakePEParam(decimal value, eCFGPARAMEx Param)
        {
            int scale = LookupParameterScaling(Param);
            return MakePEParam(value, scale);
        }

        /// <summary>
        /// Uses reflection to read Scale from the CfgExAttribute on the enum member named by Param.
        /// A value with no declared name, or a member without the attribute, ends in an exception
        /// rather than a default scale. Each parameter passed to the decimal overloads therefore
        /// needs that attribute.
        /// </summary>
        public static int LookupParameterScaling(eCFGPARAMEx Param)
        {
            var memInfo = typeof(eCFGPARAMEx).GetField(Enum.GetName(typeof(eCFGPARAMEx), Param));
            UtilityClasses.CfgExAttribute CfgExAttr = Attribute.GetCustomAttribute(memInfo, typeof(UtilityClasses.CfgExAttribute)) as UtilityClasses.CfgExAttribute;
            return CfgExAttr.Scale;
        }

        #endregion

    }
}
