/*
 * Wraps a native shared-memory library through P/Invoke. The register and Tag methods forward each
 * call to a native export and return the native result unchanged; a _RegType and an offset choose
 * what is accessed, and callers allocate the arrays that native code fills or reads. On top of
 * these pass-through calls, the class converts analog output values between engineering units and
 * a 16-bit device code by linear scaling. It also moves strings to and from fixed 256-byte UTF-8
 * slots, padding with zeros on write and stripping them on read.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SharedMemory
{
    /// <summary>
    /// Members cross the native boundary as their underlying int values, so renumbering one changes
    /// what the library receives in every call that takes a _RegType, the Tag functions included.
    /// </summary>
    public enum _RegType
    {
        tDO = 0, //操作DO, AO, STR時使用
        tDI = 1, //獲取DI時使用
        tAI = 2, //獲取AI時使用
        tAO = 3, //操作DO, AO, STR時使用
        tSTR = 4 //操作STR時使用
    };

    public class SharedMemOperator
    {
        Encoding unicode = Encoding.Unicode;
        /// <summary>
        /// Each DllImport below looks up this file name when its function is first called; if the
        /// library cannot be loaded, that call throws DllNotFoundException instead of returning a
        /// status code.
        /// </summary>
        private const string lib = "SharedMemory.dll";

        //獲取函數庫版本
        [DllImport(lib)]
        static extern short sm_GetVersion();

        //取得目前已建立客戶端連結數目
        [DllImport(lib)]
        static extern short sm_GetInstanseCount();

        //讀取DI, AI, DO, AO區Bit資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, DO=32768~65535, AO=32768~65535 STR=256位元
        [DllImport(lib)]
        static extern uint sm_ReadBitsExt(_RegType regType, int regOffset, int bitCounts, byte[] bitArray);

        //操作DO區Bit資料
        //regOffset:DO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteOneBitExt(_RegType regType, int regOffset, byte bitValue);

        //操作DO區Bit資料
        //regOffset:DO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteBitsExt(_RegType regType, int regOffset, int bitCounts, byte[] bitArray);

        //讀取DI, AI, AO區Int16資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, STR=32768~65535
        [DllImport(lib)]
        static extern uint sm_ReadInt16RegsExt(_RegType regType, int regOffset, int regCounts, short[] int16Array);

        //操作AO區Int16資料
        //regOffset:AO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteOneInt16RegExt(_RegType regType, int regOffset, short int16Value);

        //操作AO區Int16資料
        //regOffset:AO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteInt16RegsExt(_RegType regType, int regOffset, int regCounts, short[] int16Array);

        //讀取DI, AI, AO區Int32資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, STR=32768~65535
        [DllImport(lib)]
        static extern uint sm_ReadInt32RegsExt(_RegType regType, int regOffset, int regCounts, int[] int32Array);

        //操作AO區Int32資料
        //regOffset:AO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteOneInt32RegExt(_RegType regType, int regOffset, int int32Value);

        //操作AO區Int32資料
        //regOffset:AO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteInt32RegsExt(_RegType regType, int regOffset, int regCounts, int[] int32Array);

        //讀取DI, AI, AO區Floats資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, STR=32768~65535
        [DllImport(lib)]
        static extern uint sm_ReadFloatRegsExt(_RegType regType, int regOffset, int regCounts, float[] floatArray);

        //操作AO區Floats資料
        //regOffset:AO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteOneFloatRegExt(_RegType regType, int regOffset, float floatValue);

        //操作AO區Floats資料
        //regOffset:AO=32768~65535 
        [DllImport(lib)]
        static extern uint sm_WriteFloatRegsExt(_RegType regType, int regOffset, int regCounts, float[] floatArray);
       
        //讀取STR區資料
        //index:STR=0~127, length:STR=256位元
        [DllImport(lib)]
        static extern uint sm_ReadStrRegsExt(int index, int length, byte[] byteArray);

        //操作STR區資料
        //index:STR=0~127, length:STR=256
        [DllImport(lib)]
        static extern uint sm_WriteStrRegsExt(int index, int length, byte[] byteArray);

        //取得廠商代號
        [DllImport(lib)]
        static extern uint sm_GetPCIDCode(byte[] byteArray);

        //開啟開發元件
        [DllImport(lib)]
        static extern uint sm_SetLicenseCode(byte[] byteArray);

        //設定Tag的記憶體位址
        //index : 0~511, regOffset : 記憶體位置0~65535
        //Ex:Tag的索引為120時,它的記憶體位址將被設定為1200
        [DllImport(lib)]
        static extern bool sm_SetTagAddress(int index, int regOffset);

        //取得Tag的記憶體位址
        //index : 0~511, Return : -1表示失敗
        [DllImport(lib)]
        static extern int sm_GetTagAddress(int index);

        //設定Tag的資料型別
        [DllImport(lib)]
        static extern bool sm_SetTagType(int index, _RegType type);

        //取得Tag的資料型別
        //index : 0~511, Return : -1表示失敗
        [DllImport(lib)]
        static extern _RegType sm_GetTagType(int index);

        //獲取函數庫版本
        public short GetVersion()
        {
            return sm_GetVersion();
        }

        //取得目前已建立客戶端連結數目
        //返回客戶端連結數目
        public short GetInstanseCount()
        {
            return sm_GetInstanseCount();
        }

        //讀取DI, AI, DO, AO區Bit資料
        //byteArray為引用型態陣列, regType:參考_RegType
        //regOffset:DI=0~32767, AI=0~32767, DO=32768~65535, AO=32768~65535 STR=256
        public uint ReadBits(_RegType regType, int regOffset, int bitCounts, byte[] bitArray)
        {
            // A byte array is blittable, so the marshaller pins it and the native side writes
            // straight into the caller's array. Nothing here checks bitArray.Length against
            // bitCounts, so the caller must allocate at least bitCounts elements before calling.
            return sm_ReadBitsExt(regType, regOffset, bitCounts, bitArray);
        }

        //操作DO區Bit資料
        //regOffset:DO=32768~65535
        public uint WriteOneBit(_RegType regType, int regOffset, byte bitValue)
        {
            // bitValue is passed on as a raw byte; this wrapper does not restrict it to 0 or 1.
            return sm_WriteOneBitExt(regType, regOffset, bitValue);
        }

        //操作DO區Bit資料
        //byteArray為引用型態陣列, regOffset:DO=32768~65535
        public uint WriteBits(_RegType regType, int regOffset, int bitCounts, byte[] bitArray)
        {
            // bitCounts and the array are passed separately, so the caller must keep the count
            // within the array's length.
            return sm_WriteBitsExt(regType, regOffset, bitCounts, bitArray);
        }

        //讀取DI, AI, AO區Int16資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, AO=32768~65535
        public uint ReadInt16Regs(_RegType regType, int regOffset, int regCounts, short[] int16Array)
        {
            // short, int and float arrays are blittable like byte arrays, so this read and the
            // other multi-register reads fill the caller's array in place. regCounts counts
            // registers, not bytes.
            return sm_ReadInt16RegsExt(regType, regOffset, regCounts, int16Array);
        }

        //操作AO區Int16資料
        //regOffset:AO=32768~65535 
        public uint WriteOneInt16Reg(_RegType regType, int regOffset, short int16Value)
        {
            return sm_WriteOneInt16RegExt(regType, regOffset, int16Value);
        }

        //操作AO區Int16資料
        //regOffset:AO=32768~65535 
        public uint WriteInt16Regs(_RegType regType, int regOffset, int regCounts, short[] int16Array)
        {
            return sm_WriteInt16RegsExt(regType, regOffset, regCounts, int16Array);
        }

        //讀取DI, AI, AO區Int32資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, AO=32768~65535
        public uint ReadInt32Regs(_RegType regType, int regOffset, int regCounts, int[] int32Array)
        {
            return sm_ReadInt32RegsExt(regType, regOffset, regCounts, int32Array);
        }

        //操作AO區Int32資料
        //regOffset:AO=32768~65535 
        public uint WriteOneInt32Reg(_RegType regType, int regOffset, int int32Value)
        {
            return sm_WriteOneInt32RegExt(regType, regOffset, int32Value);
        }

        //操作AO區Int32資料
        //regOffset:AO=32768~65535 
        public uint WriteInt32Regs(_RegType regType, int regOffset, int regCounts, int[] int32Array)
        {
            return sm_WriteInt32RegsExt(regType, regOffset, regCounts, int32Array);
        }

        //讀取DI, AI, AO區Floats資料
        //rType:參考_RegType, regOffset:DI=0~32767, AI=0~32767, AO=32768~65535
        public uint ReadFloatRegs(_RegType regType, int regOffset, int regCounts, float[] floatArray)
        {
            return sm_ReadFloatRegsExt(regType, regOffset, regCounts, floatArray);
        }

        //操作AO區Floats資料
        //regOffset:AO=32768~65535 
        public uint WriteOneFloatReg(_RegType regType, int regOffset, float floatValue)
        {
            return sm_WriteOneFloatRegExt(regType, regOffset, floatValue);
        }

        //操作AO區Floats資料
        //regOffset:AO=32768~65535 
        public uint WriteFloatRegs(_RegType regType, int regOffset, int regCounts, float[] floatArray)
        {
            return sm_WriteFloatRegsExt(regType, regOffset, regCounts, floatArray);
        }

        /////////////////////////////////////////////////////
        //關於Tag(標籤)的操作, 適用於擁有Tag Engine的記憶體    //
        /////////////////////////////////////////////////////

        //設定Tag的記憶體位址
        //index : 0~511, regOffset : 記憶體位置0~65535
        //Ex:Tag的索引為120時,它的記憶體位址將被設定為1200
        public bool SetTagAddress(int index, int regOffset)
        {
            // The native bool is marshalled with the default four-byte Win32 BOOL layout, so any
            // nonzero native result becomes true.
            return sm_SetTagAddress(index, regOffset);
        }

        //取得Tag的記憶體位址
        //index : 0~511, Return : -1表示失敗
        public int GetTagAddress(int index)
        {
            return sm_GetTagAddress(index);
        }

        //設定Tag的資料型別
        public bool SetTagType(int index, _RegType type)
        {
            return sm_SetTagType(index, type);
        }

        //取得Tag的資料型別
        //index : 0~511, Return : -1表示失敗
        public _RegType GetTagType(int index)
        {
            // A native failure value of -1 comes back as (_RegType)(-1), which matches none of the
            // named members, so callers should check the result against the defined values before
            // using it.
            return sm_GetTagType(index);
        }

        //AO Type change
        //iType : 0x00, 0x01, 0x02, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35
        //rData : Float Raw Data
        //由類比AO浮點數轉換為裝置十六進位碼, 範圍0 ~ 0x7FFF
        public short ToAOHex(short typeCode, float rawData)
        {
            // Because this starts at 0, a typeCode outside the listed cases falls through the
            // switch and returns 0, which is also the code for the bottom of every unipolar range.
            short AOHexData = 0;
            // Codes 0x00 to 0x02 use the same ranges as 0x30 to 0x32. Unipolar ranges map onto
            // 0..32767 and bipolar ones onto -32768..32767.
            switch (typeCode)
            {
                case 0x00:   //0~20mA
                    // aoFloatToHex scales linearly and clamps to the target range, so out-of-range
                    // input saturates. For example, 25 mA gives 32767 - 32767 * (-5 / 20) =
                    // 40958.75, which is clamped to 32767, and -1 mA clamps to 0.
                    aoFloatToHex(rawData, 0, 20, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x01:   //4~20mA
                    // Example: 12 mA gives 32767 - 32767 * (8 / 16) = 16383.5, and the cast to
                    // short truncates this to 16383.
                    aoFloatToHex(rawData, 4, 20, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x02:   //0~10V
                    aoFloatToHex(rawData, 0, 10, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x30:   //0~20mA
                    aoFloatToHex(rawData, 0, 20, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x31:   //4~20mA
                    aoFloatToHex(rawData, 4, 20, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x32:   //0~10V
                    aoFloatToHex(rawData, 0, 10, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x33:   //-10~10V
                    // The span here is 65535, so 0 V gives 32767 - 65535 * (10 / 20) = -0.5, which
                    // the short cast truncates toward zero to 0. -10 V gives exactly -32768.
                    aoFloatToHex(rawData, -10, 10, short.MinValue, short.MaxValue, ref AOHexData);
                    break;
                case 0x34:   //0~5V
                    aoFloatToHex(rawData, 0, 5, 0, short.MaxValue, ref AOHexData);
                    break;
                case 0x35:   //-5~5V
                    aoFloatToHex(rawData, -5, 5, short.MinValue, short.MaxValue, ref AOHexData);
                    break;
            }

            return AOHexData;
        }

        //AO判斷轉換 Float to Hex
        private void aoFloatToHex(float rawData, float refBegin, float refEnd, short targetBegin, short targetEnd, ref short ResultData)
        {
            //t = tR - (tR - tL) * ((rR - r) / (rR - rL)), kept inside tL..tR
            ResultData = (short)Math.Max(targetBegin, Math.Min(targetEnd, targetEnd - (targetEnd - targetBegin) * ((refEnd - rawData) / (refEnd - refBegin))));
        }

        //由裝置十六進位碼轉換為類比AO浮點數
        //iType : 0x00, 0x01, 0x02, 0x30, 0x31, 0x32, 0x33, 0x34, 0x35
        public float ToAOFloat(short typeCode, short rawData)
        {
            // As in ToAOHex, a typeCode that is not listed leaves this at 0, and 0 is returned.
            float FloatData = 0f;

            switch (typeCode)
            {
                case 0x00:   //0~20mA
                    // aoHexToFloat does not clamp, so a negative code on a unipolar range gives a
                    // value below the start of the range: -32768 here gives about -20.0.
                    aoHexToFloat(rawData, 0, short.MaxValue, 0, 20, ref FloatData);
                    break;
                case 0x01:   //4~20mA
                    // Example: code 16383 gives 20 - 16 * (16384 / 32767), about 12.0 mA. This is
                    // the inverse of 12 mA in ToAOHex, apart from the truncation done there.
                    aoHexToFloat(rawData, 0, short.MaxValue, 4, 20, ref FloatData);
                    break;
                case 0x02:   //0~10V
                    aoHexToFloat(rawData, 0, short.MaxValue, 0, 10, ref FloatData);
                    break;
                case 0x30:   //0~20mA
                    aoHexToFloat(rawData, 0, short.MaxValue, 0, 20, ref FloatData);
                    break;
                case 0x31:   //4~20mA
                    aoHexToFloat(rawData, 0, short.MaxValue, 4, 20, ref FloatData);
                    break;
                case 0x32:   //0~10V
                    aoHexToFloat(rawData, 0, short.MaxValue, 0, 10, ref FloatData);
                    break;
                case 0x33:   //-10~10V
                    aoHexToFloat(rawData, short.MinValue, short.MaxValue, -10, 10, ref FloatData);
                    break;
                case 0x34:   //0~5V
                    aoHexToFloat(rawData, 0, short.MaxValue, 0, 5, ref FloatData);
                    break;
                case 0x35:   //-5~5V
                    aoHexToFloat(rawData, short.MinValue, short.MaxValue, -5, 5, ref FloatData);
                    break;
            }

            return FloatData;
        }

        //AO判斷轉換 Hex to Float
        private void aoHexToFloat(short rawData, short refBegin, short refEnd, float targetBegin, float targetEnd, ref float ResultData)
        {
            // refEnd - rawData is computed in int before the float cast, so the bipolar span of
            // 65535 does not overflow short. With refBegin -32768 and rawData 0, the -10..10 range
            // gives 10 - 20 * (32767 / 65535), about 0.00015.
            ResultData = targetEnd - (targetEnd - targetBegin) * ((float)(refEnd - rawData) / (refEnd - refBegin));
        }

        //操作STR區字串資料
        //index:STR=0~127, text:小於256的字串
        public uint WriteString(int index, string s)
        {
            //轉為適合C++的字元陣列
            byte[] data = Encoding.UTF8.GetBytes(s);
            // The limit counts UTF-8 bytes, not characters. A CJK character takes three bytes, so
            // 86 of them (258 bytes) are rejected with 999 before any native call is made. A null
            // s makes GetBytes throw ArgumentNullException.
            if (data.Length > 256)
                return 999;

            //寫入的陣列長度必須固定為256位元,如果少於255位元還必須把後面補零
            byte[] zeroData = new byte[256];
            // new byte[256] starts all zero, so copying only data.Length bytes leaves the rest
            // zero-padded. A string of exactly 256 bytes fills the block and leaves no trailing
            // zero.
            Buffer.BlockCopy(data, 0, zeroData, 0, data.Length);

            // The length passed is the fixed 256, not data.Length, which matches the block size
            // ReadString reads back.
            return sm_WriteStrRegsExt(index, 256, zeroData);//STR=256
        }

        //讀取STR區字串資料
        //index:STR=0~127
        public string ReadString(int index)
        {
            //讀取的陣列長度必須固定為256位元
            byte[] bytes = new byte[256];
            // The native status is not kept. The string is decoded from whatever the buffer holds
            // after the call, and the buffer starts as 256 zero bytes.
            sm_ReadStrRegsExt(index, 256, bytes);//STR=256

            //轉換回字串並且去掉末端多餘的零
            string s = Encoding.UTF8.GetString(bytes, 0, 256);
            // Replace removes every NUL, not only the trailing ones, so the bytes "ab\0cd" read
            // back as "abcd". A multi-byte character cut off at byte 256 decodes as U+FFFD.
            s = s.Replace("\0", string.Empty);
            return s;
        }

        //取得廠商代號
        public string GetPCIDCode()
        {
            // The code is read as exactly six bytes. ASCII decoding turns bytes above 0x7F into
            // '?', and any zero bytes stay in the result as '\0' characters, since nothing trims
            // them.
            byte[] array = new byte[6];
            sm_GetPCIDCode(array);

            string code = Encoding.ASCII.GetString(array, 0, 6);
            return code;
        }

        //開啟開發元件
        public uint SetLicenseCode(string s)
        {
            uint ret = 0;
            byte[] sArray = Encoding.ASCII.GetBytes(s);
            // A string under ten ASCII bytes skips the native call, and the method returns 0.
            // Non-ASCII characters become '?' during encoding, and the array is passed to native
            // code with no length argument.
            if (sArray.Length >= 10)
                ret = sm_SetLicenseCode(sArray);

            return ret;
        }
    }
}
