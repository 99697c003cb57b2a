/*
 * Exposes the WinPacSDK.dll native library to managed code as static members of a single class
 * that keeps no state between calls. Most members are extern declarations whose arguments the
 * runtime marshals straight through to the native export. The rest are managed wrappers. The text
 * getters fill a fixed-size byte buffer through a same-named private import in the nested class,
 * decode it with WideString and, for some, rebuild the text by character position. uart_Open
 * encodes its argument with AnsiString first, and the memory functions pin the caller's array for
 * the length of the native call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace WinPacNet
{
    /// <summary>
    /// Every import names WinPacSDK.dll, and the runtime binds each function on its first call, so
    /// a missing library or export surfaces only when that particular function is first used.
    /// </summary>
    public class WinPAC
    {  
        #region Declarations of Backplane Functions

        /// <summary>
        /// Arguments use default marshaling unless an attribute overrides it: int passes as a
        /// 32-bit signed value, and bool passes as a 4-byte Win32 BOOL.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetModuleType(int slot);

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetRotaryID();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableLED(bool bFlag);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableRetrigger();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_DisableRetrigger();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_ResetSystemToDefault();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_Reboot();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_ChangeSlot(byte slotNo);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_BackwardCompatible();

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetSlotCom();

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetMapCom(int index);

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetDIPSwitch();

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetSlotCount();

        /// <summary>
        /// Both the window handle and the message ID pass as 32-bit unsigned values, so the handle
        /// a caller supplies must fit in 32 bits.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern void pac_RegistryHotPlug(UInt32 hWnd, UInt32 msgID);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_UnregistryHotPlug(UInt32 hWnd1);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableHotPlug(bool bEnable);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_GetHotPlugStatus();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_ClearHotPlug(bool bEnable);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_GetHotPlugIRQState();
        
        [DllImport("WinPacSDK.dll")]
        public static extern byte pac_GetRisingEdgeIRQStatus();

        [DllImport("WinPacSDK.dll")]
        public static extern byte pac_GetRisingEdgeEnableStatus();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_ClearRisingEdgeIRQ(byte slots);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableRisingEdgeIRQ(byte slots, bool bEnable);
        
        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EOI();

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableRetrigger(byte iValue);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_ResetBackplane();
        
        #endregion

        #region Declarations of System Function

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetBatteryLevel(int nBattery);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableWatchDog(int wdt, UInt32 msecond);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_DisableWatchDog(int wdt);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_RefreshWatchDog(int wdt);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_GetWatchDogState(int wdt);

        [DllImport("WinPacSDK.dll")]
        public static extern int pac_GetWatchDogTime(int wdt);

        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 pac_GetMemorySize(int mem_type);

        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableEEPROM(bool bEnable);


        #endregion

        #region Declarations of Registry Function

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegSave(string KeyName);

        /// <summary>
        /// dwLenth passes through unchanged and is not derived from assignStr here, so the caller
        /// supplies a length that matches the string.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegSetString(string KeyName, string assignStr, UInt32 dwLenth);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegSetDWORD(string KeyName, UInt32 assignVal);
        
        /// <summary>
        /// The native code writes the text into lpData, at most dwLength characters.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegGetString(string KeyName, StringBuilder lpData, UInt32 dwLength);

        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 pac_RegGetDWORD(string KeyName);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegKeyExist(string KeyName);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegDeleteKey(string KeyName);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegDeleteValue(string KeyName);
        
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegCreateKey(string KeyName);

        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 pac_RegCountKey(string KeyName);

        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 pac_RegCountValue(string KeyName);

        /// <summary>
        /// No length is passed, so the capacity of lpName is the only bound on the buffer the
        /// native side receives; create the StringBuilder with enough capacity before calling.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegGetKeyByIndex(string KeyName, UInt32 dwIndex, StringBuilder lpName);

        /// <summary>
        /// As with pac_RegGetKeyByIndex, the capacity of lpName alone bounds what the native side
        /// can write.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegGetValueByIndex(string KeyName, UInt32 dwIndex, StringBuilder lpName);

        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 pac_RegGetKeyInfo(string KeyName);

        #endregion

        #region Declarations of SD Card Function
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_SDExists();

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_SDMount(string szPartitionName);

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_SDUnmount();

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_SDOnside();
        
        #endregion
        
        #region Declarations of UART COM Function
        /// <summary>
        /// Takes the handle returned by uart_Open; nothing in this class tracks or releases that
        /// handle, so closing it is the caller's job.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_Close(IntPtr hPort);
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_Send(IntPtr hPort, byte[] buf);
        /// <summary>
        /// [In, Out] copies what the native side wrote back into buf, and buf's length is not
        /// passed, so the array must already be large enough for a full reply.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_Recv(IntPtr hPort, [In, Out] byte[] buf);
        /// <summary>
        /// szResult receives the reply the same way, so size it for the longest expected answer;
        /// cmd is sent as the raw bytes given.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_SendCmd(IntPtr hPort, byte[] cmd, [In, Out] byte[] szResult);
        [DllImport("WinPacSDK.dll")]
        public static extern void uart_SetTimeOut(IntPtr hPort, UInt32 msec, int ctoType);
        [DllImport("WinPacSDK.dll")]
        public static extern void uart_EnableCheckSum(IntPtr hPort, bool bEnable);
        [DllImport("WinPacSDK.dll")]
        public static extern void uart_SetTerminator(IntPtr hPort, byte[] szTerm);
        /// <summary>
        /// in_Len is passed separately from buf, and the native side sees only a pointer, so in_Len
        /// must not exceed buf.Length.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_BinRecv(IntPtr hPort, byte[] buf, UInt32 in_Len);
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_BinSend(IntPtr hPort, byte[] buf, UInt32 in_Len);
        /// <summary>
        /// Each length travels separately from its array, so in_Len must stay within ByteCmd.Length
        /// and out_Len within ByteResult.Length.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_BinSendCmd(IntPtr hPort, byte[] ByteCmd, UInt32 in_Len, byte[] ByteResult, UInt32 out_Len);
        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 uart_GetDataSize(IntPtr hPort, [MarshalAs(UnmanagedType.I4)] int data_type);
        [DllImport("WinPacSDK.dll")]
        public static extern bool uart_GetLineStatus(IntPtr hPort, int pin);

        #endregion

        #region Declarations of PAC Slot Interrupt
        /// <summary>
        /// Signature of the managed callback handed to pac_RegisterSlotInterrupt; it takes no
        /// arguments and returns an int to the native caller.
        /// </summary>
        public delegate int PAC_CALLBACK_FUNC();
        /// <summary>
        /// The runtime turns f into a native function pointer. If the native side keeps that
        /// pointer after this call returns, the caller must hold its own reference to the delegate
        /// so the garbage collector does not reclaim it.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_RegisterSlotInterrupt(Byte slot, PAC_CALLBACK_FUNC f);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_UnregisterSlotInterrupt(Byte slot);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_SetSlotInterruptPriority(Byte slot, int nPriority);
        [DllImport("WinPacSDK.dll")]
        public static extern void pac_EnableSlotInterrupt(Byte slot, bool bEnable);       
        #endregion

        #region Declarations of Error Handling Function
        [DllImport("WinPacSDK.dll")]
        public static extern UInt32 pac_GetLastError();
        [DllImport("WinPacSDK.dll")]
        public static extern void pac_SetLastError(UInt32 errno);
        [DllImport("WinPacSDK.dll")]
        public static extern void pac_ClearLastError(UInt32 errno);
        /// <summary>
        /// lpBuffer has no length argument, so its capacity bounds the message text the native side
        /// can write.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern void pac_GetErrorMessage(UInt32 dwMessageID, StringBuilder lpBuffer);
        #endregion

        #region IO Function: Digital I/O(DO and DI)

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_WriteDO(IntPtr hPort, int slot, [MarshalAs(UnmanagedType.I4)] int iDO_TotalCh, [MarshalAs(UnmanagedType.U4)] UInt32 lDO_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_WriteDOBit(IntPtr hPort, int slot, int iDO_TotalCh, int iChannel, int iBitValue);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadDO(IntPtr hPort, int slot, int iDO_TotalCh, ref UInt32 IDO_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadDI(IntPtr hPort, int slot, [MarshalAs(UnmanagedType.I4)] int iDI_TotalCh, [MarshalAs(UnmanagedType.U4)] ref UInt32 lDI_Value);
        /// <summary>
        /// Reads the DI and DO values in one native call through two ref parameters, so the caller
        /// gives both channel counts.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadDIO(IntPtr hPort, int slot, [MarshalAs(UnmanagedType.I4)] int iDI_TotalCh, [MarshalAs(UnmanagedType.I4)] int iDO_TotalCh, [MarshalAs(UnmanagedType.U4)] ref UInt32 lDI_Value, [MarshalAs(UnmanagedType.U4)] ref UInt32 lDO_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadDILatch(IntPtr hPort, int slot, int iDI_TotalCh, int iLatchType, [MarshalAs(UnmanagedType.U4)] ref UInt32 lDI_Latch_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ClearDILatch(IntPtr hPort, int slot);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadDIOLatch(IntPtr hPort, int slot, int iDI_TotalCh, [MarshalAs(UnmanagedType.I4)] int iDO_TotalCh, int iLatchType, [MarshalAs(UnmanagedType.U4)] ref UInt32 lDI_Latch_Value, [MarshalAs(UnmanagedType.U4)] ref UInt32 lDO_Latch_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ClearDIOLatch(IntPtr hPort, int slot);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadDICNT(IntPtr hPort, int slot, int iChannel, int iDI_TotalCh, [MarshalAs(UnmanagedType.U4)] ref UInt32 lCounter_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ClearDICNT(IntPtr hPort, int slot, int iChannel, int iDI_TotalCh);

        #endregion

        #region IO Function: Analog I/O(AO and AI)

        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_WriteAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, float fValue);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadAO(IntPtr hPort, int slot, int iChannel, int iAO_TotalCh, ref float fValue);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadAI(IntPtr hPort, int slot, int iChannel, int iAI_TotalCh, ref float fValue);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadAIHex(IntPtr hPort, int slot, int iChannel, int iAI_TotalCh, ref int iValue);
        /// <summary>
        /// Neither the array length nor a channel count is passed, so fValue must already hold a
        /// slot for every value the module returns. A float[] is blittable, so the native writes
        /// land directly in the caller's array.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadAIAll(IntPtr hPort, int slot, float[] fValue);
        /// <summary>
        /// Same sizing rule as pac_ReadAIAll: iValue needs room for every channel the module
        /// reports.
        /// </summary>
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadAIAllHex(IntPtr hPort, int slot, int[] iValue);

        #endregion

        #region Declarations of 8080 Hardware Depend Function
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadCNT(IntPtr hPort, int slot, int iChannel, ref UInt32 lCounter_Value);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ClearCNT(IntPtr hPort, int slot, int iChannel);
        [DllImport("WinPacSDK.dll")]
        public static extern bool pac_ReadCNTOverflow(IntPtr hPort, int slot, int iChannel, ref int iOverflow);

        #endregion

        #region Declarations of System Function
        /// <summary>
        /// WideString decodes the whole 32-byte buffer, so the result is always 32 characters and
        /// keeps any zero bytes after the native text as '\0' characters.
        /// </summary>
        public static string pac_GetCPUVersion()
        {
            Byte[] CPUString = new Byte[32];
            LANNOTRA._pac_GetCPUVersion(CPUString);
            string name = WideString(CPUString);
            return name;
        }

        public static string pac_GetOSVersion()
        {
            Byte[] DataBuf = new Byte[32];
            LANNOTRA._pac_GetOSVersion(DataBuf);
            string name = WideString(DataBuf);

            return name.Substring(1, 1) + "." + name.Substring(3, 1) + "." + name.Substring(5, 1) + "." + name.Substring(7, 1);

        }

        public static string pac_GetEbootVersion()
        {
            Byte[] DataBuf = new Byte[32];
            LANNOTRA._pac_GetEbootVersion(DataBuf);
            string name = WideString(DataBuf);
            string tmpstr;

            tmpstr = name.Substring(6, 1);
            if (tmpstr == ".")
            {
                tmpstr = name.Substring(7, 1);
            }
            else
            {
                tmpstr = name.Substring(6, 2);
            }

            return name.Substring(1, 1) + "." + name.Substring(3, 1) + "." + name.Substring(5, 1) + "." + tmpstr;
        }

        public static string pac_GetWinPacSDKVersion()
        {
            Byte[] sdkstring = new Byte[32];
            LANNOTRA._pac_GetSDKVersion(sdkstring);
            string name = WideString(sdkstring);
            return name;
        }

        public static string pac_GetWinPacNetVersion()
        {
            // Returns a constant held in managed code; unlike the other version getters it makes
            // no native call.
            return "1.0.3";
        }

        public static string pac_GetMacAddress(byte LAN)
        {
            Byte[] mac = new Byte[32];
            // LAN is passed through unchanged to pick the interface whose address the native side
            // writes.
            LANNOTRA._pac_GetMacAddress(LAN, mac);
            string name = WideString(mac);
            // Splits the first 12 decoded characters into six two-character groups joined by
            // colons, so "0011AABBCCDD" becomes "00:11:AA:BB:CC:DD"; characters after the twelfth
            // are dropped.
            return name.Substring(0, 2) + ":" + name.Substring(2, 2) + ":" + name.Substring(4, 2) + ":" + name.Substring(6, 2) + ":" + name.Substring(8, 2) + ":" + name.Substring(10, 2);
        }

        /// <summary>
        /// Returns the serial number as a string.
        /// </summary>
        public static string pac_GetSerialNumber()
        {
            Byte[] SerialNumber = new Byte[32];
            LANNOTRA._pac_GetSerialNumber(SerialNumber);
            string name = WideString(SerialNumber);
            // Uses the same pairing as the MAC getter but over the first 16 characters, giving
            // eight groups: "0123456789ABCDEF" becomes "01:23:45:67:89:AB:CD:EF".
            return name.Substring(0, 2) + ":" + name.Substring(2, 2) + ":" + name.Substring(4, 2) + ":" + name.Substring(6, 2) + ":" + name.Substring(8, 2) + ":" + name.Substring(10, 2) + ":" + name.Substring(12, 2) + ":" + name.Substring(14, 2);
        }

        #endregion

        /// <summary>
        /// Opens a port.
        /// </summary>
        public static IntPtr uart_Open(string ConnectionString)
        {
            // AnsiString turns the connection string into ASCII bytes ending in a zero byte, so
            // the native side gets a zero-terminated byte string rather than a runtime-marshaled
            // string. The IntPtr returned is the handle later passed to the uart_ and pac_ I/O
            // functions and to uart_Close.
            return LANNOTRA._uart_Open(AnsiString(ConnectionString));
        }

        #region System Function

        public static string pac_GetBackplaneID()
        {
            Byte[] BKID = new Byte[32];
            LANNOTRA._pac_GetBackplaneID(BKID);
            // As with the other text getters, the result is the full 32-character decode,
            // including any '\0' padding.
            string name = WideString(BKID);
            return name;
        }
        /// <summary>
        /// Retrieves the name of I-8000 module
        /// </summary>
        /// <param name="strName">[OUT] The specific module name.</param>
        public static int pac_GetModuleName(byte slot, ref string strName)
        {            
            int iDataLength;
            byte[] Data = new byte[128];
            // The native return value becomes this method's result unchanged, while strName
            // receives all 128 decoded characters, including the '\0' padding after the name.
            iDataLength = LANNOTRA._pac_GetModuleName(slot, Data);
            strName = WideString(Data);
            return iDataLength;
        }
        /// <summary>
        /// Makes the same native call but discards its return value, for callers that need only the
        /// text.
        /// </summary>
        public static string pac_GetModuleName(byte slot)
        {
            byte[] Data = new byte[128];
            LANNOTRA._pac_GetModuleName(slot, Data);
            return WideString(Data);
        }
        #endregion
        #region Memory Function
        public static void pac_ReadMemory(UInt32 index, byte[] Buffer, UInt32 Length, int mem_type)
        {
            // unsafe code compiles only when the project allows unsafe code.
            unsafe
            {
                // fixed pins Buffer so the garbage collector cannot move it while the native
                // function uses lpBuffer. The pin ends when the block exits, so the native side
                // must not keep the pointer. Length is not checked against Buffer.Length, so the
                // caller keeps it within the array.
                fixed (byte* lpBuffer = Buffer)
                {
                    LANNOTRA.pac_ReadMemory(index, lpBuffer, Length, mem_type);
                }
            }
        }
        public static void pac_WriteMemory(UInt32 index, byte[] Buffer, UInt32 Length, int mem_type)
        {
            unsafe
            {
                // Same pinning and length rule as pac_ReadMemory, with the bytes flowing from
                // Buffer to the native side.
                fixed (byte* lpBuffer = Buffer)
                {
                    LANNOTRA.pac_WriteMemory(index, lpBuffer, Length, mem_type);
                }
            }
        }
        #endregion

        #region Remote I/O Function
        public static int PAC_REMOTE_IO(int iAddress)
        {
            // Adds 4096 with no range check: address 1 becomes 4097, and 0 becomes 4096.
            return (iAddress + 4096);
        }

        public static bool pac_GetBit(int value, int index)
        {
            // Masks a single bit: value 5 (binary 101) with index 2 gives 5 & 4 = 4, so true; with
            // index 1 it gives 0, so false. C# uses only the low five bits of an int shift count,
            // so index 32 tests the same bit as index 0.
            int test = value & (0x01 << index);
            if (test == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }


        #endregion
        /// <summary>
        /// Holds the imports behind the public wrappers. EntryPoint maps each underscore-prefixed
        /// name to the native export, which lets WinPAC declare public methods with the export's
        /// own name without a clash.
        /// </summary>
        private class LANNOTRA
        {
            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetOSVersion")]
            public static extern void _pac_GetOSVersion(Byte[] os_version);

            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetEbootVersion")]
            public static extern void _pac_GetEbootVersion(Byte[] eboot_version);

            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetSDKVersion")]
            public static extern void _pac_GetSDKVersion(Byte[] SDKVersion);

            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetMacAddress")]
            public static extern void _pac_GetMacAddress(byte LAN, Byte[] MacAddr);

            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetSerialNumber")]
            public static extern void _pac_GetSerialNumber(Byte[] SerialNumber);

            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetCPUVersion")]
            public static extern void _pac_GetCPUVersion(Byte[] CPU);

            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetBackplaneID")]
            public static extern void _pac_GetBackplaneID(Byte[] BKID);

            /// <summary>
            /// These imports take raw byte pointers, so they are unsafe; the public wrappers supply
            /// pointers that stay pinned for the whole call.
            /// </summary>
            [DllImport("WinPacSDK.dll")]
            public static unsafe extern bool pac_ReadMemory(UInt32 address, byte* lpBuffer, UInt32 dwLength, int mem_type);

            [DllImport("WinPacSDK.dll")]
            public static unsafe extern bool pac_WriteMemory(UInt32 address, byte* lpBuffer, UInt32 dwLength, int mem_type);

            [DllImport("WinPacSDK.dll", EntryPoint = "uart_Open")]
            public static extern IntPtr _uart_Open(byte[] ConnectionString);

            /// <summary>
            /// [In, Out] copies the bytes the native side wrote back into strName; both public
            /// wrappers pass a 128-byte array.
            /// </summary>
            [DllImport("WinPacSDK.dll", EntryPoint = "pac_GetModuleName")]
            public static extern int _pac_GetModuleName(byte slot, [In, Out] Byte[] strName);
        }
        #region Declarations of Function for Converting String
        /// <summary>
        /// Converts unicode strings to a ANSI encoded byte sequence
        /// </summary>
        /// <param name="str">String to convert.</param>
        /// <returns></returns>
        public static byte[] AnsiString([In] string str)
        {
            Encoding ascii = Encoding.ASCII;
            Encoding unicode = Encoding.Unicode;
            byte[] unicodeBytes = unicode.GetBytes(str);
            // Encoding.ASCII replaces every character outside 7-bit ASCII with '?', so "COM1,é"
            // arrives at the native side as "COM1,?".
            byte[] ansiBytes = Encoding.Convert(unicode, ascii, unicodeBytes);
            // One extra element is allocated and left zero, so the result always ends in a zero
            // byte: "COM1" yields five bytes, the last of them 0.
            byte[] bytes = new byte[ansiBytes.Length + 1];
            ansiBytes.CopyTo(bytes, 0);
            return bytes;
        }

        /// <summary>        
        /// Converts a ANSI encoded bytes into unicode strings.
        /// </summary>
        /// <param name="CharStr">Byte array to convert.</param>
        /// <returns></returns>
        public static string WideString(Byte[] CharStr)
        {
            Encoding ascii = Encoding.ASCII;
            // For ASCII, GetCharCount over the whole array gives one character per byte, so the
            // result always has CharStr.Length characters. Decoding does not stop at the first
            // zero; zero bytes become '\0' and bytes above 127 become '?'.
            char[] buf = new char[ascii.GetCharCount(CharStr, 0, CharStr.Length)];
            ascii.GetChars(CharStr, 0, CharStr.Length, buf, 0);
            string str = new string(buf);
            return str;
        }

        #endregion
    }
}
