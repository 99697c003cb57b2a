/*
 * Wraps the native library SharedMemoryCE6.dll through P/Invoke so that managed code can read and
 * write digital bits and analog Int16, Int32 and float registers, each addressed by a register
 * type and an offset. Each public read or write method hands its arguments unchanged to a private
 * static extern entry point and returns the native uint result as is. The class has no instance
 * fields, so any state lives on the native side. Two pairs of conversion methods map between
 * engineering values in mA or V and the raw 16-bit analog output code by linear scaling chosen
 * from a type code.
 */
using System;

namespace SharedMemory
{
    /// <summary>
    /// The numeric values, not the names, are marshaled to the native entry points, so renumbering
    /// a member changes what those calls receive; the value 2 is not used.
    /// </summary>
    public enum _RegType
    {
        tDO = 0,
        tDI = 1,
        tAI = 3,
        tAO = 4
    }

    /// <summary>
    /// Holds only the library name constant, so separate instances differ in nothing on the managed
    /// side and all of them call the same static entry points.
    /// </summary>
    public class SharedMemOperator
    {
        //           Dll library file name
        private const string lib = "SharedMemoryCE6.dll";

        /// <summary>
        /// 获取动态库版本号
        /// Get Version of Dynamic Library 
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_GetVersion")]
        private static extern short sm_GetVersion();

        /// <summary>
        /// 获取动态库实例化数量
        /// Return the count of className instanced.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_GetInstanseCount")]
        private static extern short sm_GetInstanseCount();

        /// <summary>
        /// 数字量,快速读取
        /// read continuous bits quickly.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_ReadBits")]
        private static extern uint sm_ReadBits(_RegType regType, int regOffset, int bitCounts, byte[] bitArray);

        /// <summary>
        /// 数字量，写入指定的1位
        /// write one bit.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteOneBit")]
        private static extern uint sm_WriteOneBit(_RegType regType, int regOffset, byte bitValue);

        /// <summary>
        /// 数字量，快速写入
        /// write continuous bits.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteBits")]
        private static extern uint sm_WriteBits(_RegType regType, int regOffset, int bitCounts, byte[] bitArray);


        /// <summary>
        /// 模拟量， 读取Int16寄存器
        /// read continuous int16 registers.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_ReadInt16Regs")]
        private static extern uint sm_ReadInt16Regs(_RegType regType, int regOffset, int regCounts, Int16[] int16Array);

        /// <summary>
        /// 模拟量，写 一个Int16寄存器值
        /// write one int16 register.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteOneInt16Reg")]
        private static extern uint sm_WriteOneInt16Reg(_RegType regType, int regOffset, Int16 int16Value);
        /// <summary>
        /// 模拟量，快速写 Int16寄存器
        /// write continuous int16 registers.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteInt16Regs")]
        private static extern uint sm_WriteInt16Regs(_RegType regType, int regOffset, int regCounts, Int16[] int16Array);

        /// <summary>
        /// 模拟量， 读取Int32寄存器
        /// read continuous int32 registers.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_ReadInt32Regs")]
        private static extern uint sm_ReadInt32Regs(_RegType regType, int regOffset, int regCounts, Int32[] int32Array);

        /// <summary>
        /// 模拟量，写1个Int32寄存器值
        /// write one int32 register.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteOneInt32Reg")]
        private static extern uint sm_WriteOneInt32Reg(_RegType regType, int regOffset, Int32 int32Value);

        /// <summary>
        /// 模拟量，快速写 Int32寄存器
        /// write continuous int32 registers.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteInt32Regs")]
        private static extern uint sm_WriteInt32Regs(_RegType regType, int regOffset, int regCounts, Int32[] int32Array);
        /// <summary>
        /// 浮点数，快速读取
        /// read continuous float registers.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_ReadFloatRegs")]
        private static extern uint sm_ReadFloatRegs(_RegType regType, int regOffset, int regCounts, float[] floatArray);

        /// <summary>
        /// 浮点数， 写1个浮点数寄存器值
        /// write  one float register.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteOneFloatReg")]
        private static extern uint sm_WriteOneFloatReg(_RegType regType, int regOffset, float floatValue);

        /// <summary>
        /// 浮点数，快速写浮点数寄存器
        /// write continuous float registers.
        /// </summary>
        [System.Runtime.InteropServices.DllImportAttribute(lib, EntryPoint = "sm_WriteFloatRegs")]
        private static extern uint sm_WriteFloatRegs(_RegType regType, int regOffset, int regCounts, float[] floatArray);



        /// <summary>
        /// Returns the native version number unchanged; nothing is cached, so each call goes to the
        /// library.
        /// </summary>
        public short GetVersion()
        {
            return sm_GetVersion();
        }

        /// <summary>
        /// return the instance count of this object.
        /// 返回该对象已实例化的个数.
        /// </summary>
        public short GetInstanseCount()
        {
            // The count comes from the library itself, not from a managed counter, since
            // constructing this class touches no field or native call.
            return sm_GetInstanseCount();
        }

        /// <summary>
        /// byte[] is blittable, so P/Invoke pins it and passes a pointer, and whatever the native
        /// call writes shows up in the caller's array. Nothing here compares bitArray.Length with
        /// bitCounts, so the caller sizes the array for the count it passes.
        /// </summary>
        public uint ReadBits(_RegType regType,
                                int regOffset,
                                int bitCounts,
                                byte[] bitArray)
        {
            return sm_ReadBits(regType, regOffset, bitCounts, bitArray);
        }

        /// <summary>
        /// bitValue goes through as a raw byte; this wrapper does not limit it to 0 or 1.
        /// </summary>
        public uint WriteOneBit(_RegType regType,
                                int regOffset,
                                byte bitValue)
        {
            return sm_WriteOneBit(regType, regOffset, bitValue);
        }

        /// <summary>
        /// Same pinned-array passing as ReadBits, with the caller's bytes as the source; bitCounts
        /// is passed as given, not taken from the array length.
        /// </summary>
        public uint WriteBits(_RegType regType,
                                int regOffset,
                                int bitCounts,
                                byte[] bitArray)
        {
            return sm_WriteBits(regType, regOffset, bitCounts, bitArray);
        }


        /// <summary>
        /// Int16[] is blittable and pinned for the call, so values read land directly in
        /// int16Array; the caller allocates at least regCounts elements.
        /// </summary>
        public uint ReadInt16Regs(_RegType regType,
                                int regOffset,
                                int regCounts,
                                Int16[] int16Array)
        {
            return sm_ReadInt16Regs(regType, regOffset, regCounts, int16Array);
        }

        /// <summary>
        /// Forwards a single value by copy; the return code is the native result, not a value read
        /// back.
        /// </summary>
        public uint WriteOneInt16Reg(_RegType regType,
                                int regOffset,
                                Int16 int16Value)
        {
            return sm_WriteOneInt16Reg(regType, regOffset, int16Value);
        }

        /// <summary>
        /// The array length is not used; regCounts alone tells the native call how many registers
        /// to take from int16Array.
        /// </summary>
        public uint WriteInt16Regs(_RegType regType,
                                int regOffset,
                                int regCounts,
                                Int16[] int16Array)
        {
            return sm_WriteInt16Regs(regType, regOffset, regCounts, int16Array);
        }

        /// <summary>
        /// Same pattern as ReadInt16Regs with 32-bit elements; the array is filled in place during
        /// the call.
        /// </summary>
        public uint ReadInt32Regs(_RegType regType,
                                int regOffset,
                                int regCounts,
                                Int32[] int32Array)
        {
            return sm_ReadInt32Regs(regType, regOffset, regCounts, int32Array);
        }

        /// <summary>
        /// Writes one Int32 at regOffset of the given register type and passes the native status
        /// through.
        /// </summary>
        public uint WriteOneInt32Reg(_RegType regType,
                                int regOffset,
                                Int32 int32Value)
        {
            return sm_WriteOneInt32Reg(regType, regOffset, int32Value);
        }

        /// <summary>
        /// regCounts, not int32Array.Length, sets how many values are written.
        /// </summary>
        public uint WriteInt32Regs(_RegType regType,
                                int regOffset,
                                int regCounts,
                                Int32[] int32Array)
        {
            return sm_WriteInt32Regs(regType, regOffset, regCounts, int32Array);
        }

        /// <summary>
        /// float[] is blittable, so values are written straight into floatArray during the call.
        /// </summary>
        public uint ReadFloatRegs(_RegType regType,
                                int regOffset,
                                int regCounts,
                                float[] floatArray)
        {
            return sm_ReadFloatRegs(regType, regOffset, regCounts, floatArray);
        }

        /// <summary>
        /// The float is passed by value; no conversion to a raw code happens here, which is what
        /// ToAOHex is for.
        /// </summary>
        public uint WriteOneFloatReg(_RegType regType,
                                int regOffset,
                                float floatValue)
        {
            return sm_WriteOneFloatReg(regType, regOffset, floatValue);
        }

        /// <summary>
        /// Like the other bulk writes, the caller keeps regCounts and the array length consistent.
        /// </summary>
        public uint WriteFloatRegs(_RegType regType,
                                int regOffset,
                                int regCounts,
                                float[] floatArray)
        {
            return sm_WriteFloatRegs(regType, regOffset, regCounts, floatArray);
        }


        /// <summary>
        /// 将模拟量浮点数 转换为 AO模拟量输出 的原始16位 数
        /// </summary>
        public Int16 ToAOHex(short typeCode, float rawData)
        {
            // Any typeCode without a case leaves this at 0, so an unknown code returns raw 0
            // rather than failing.
            Int16 resultData = 0;

            // Codes 0 and 48, 1 and 49, and 2 and 50 use identical ranges. Unipolar ranges map
            // onto 0..32767, while the bipolar codes 51 and 53 map onto the full -32768..32767.
            switch (typeCode)
            {
                # region 00:0 - 20mA
                case 0:
                    aoFloatToHex(rawData, 0, 20, 0, 32767, out resultData);
                    break;
                #endregion


                # region 01:4 to 20mA
                case 1:
                    aoFloatToHex(rawData, 4, 20, 0, 32767, out resultData);
                    break;
                #endregion


                # region 02:0 to 10V
                case 2:
                    aoFloatToHex(rawData, 0, 10, 0, 32767, out resultData);
                    break;
                #endregion

                # region 48:0 to 20mA
                case 48:
                    aoFloatToHex(rawData, 0, 20, 0, 32767, out resultData);
                    break;
                #endregion

                # region 49:4 to 20mA
                case 49:
                    aoFloatToHex(rawData, 4, 20, 0, 32767, out resultData);
                    break;
                #endregion


                # region 50:0 to 10V
                case 50:
                    aoFloatToHex(rawData, 0, 10, 0, 32767, out resultData);
                    break;
                #endregion


                # region 51:-10 to 10V
                case 51:
                    // Example: -10 V gives a ratio of 1, so 32767 - 65535 = -32768; 0 V gives
                    // 32767 - 32767.5 = -0.5, truncated to 0.
                    aoFloatToHex(rawData, -10, 10, -32768, 32767, out resultData);
                    break;
                #endregion


                # region 52:0 to 5V
                case 52:
                    aoFloatToHex(rawData, 0, 5, 0, 32767, out resultData);
                    break;
                #endregion

                # region 53:-5 to 5V
                case 53:
                    // Same full-range mapping as 51 with half the span: 2.5 V gives 32767 -
                    // 65535*0.25 = 16383.25, stored as 16383.
                    aoFloatToHex(rawData, -5, 5, -32768, 32767, out resultData);
                    break;
                #endregion
                default:
                    break;
            }
            return resultData;
        }
        /// <summary>
        /// Int16 operands are promoted to int before subtracting, so targetEnd - targetBegin =
        /// 65535 for the bipolar case does not overflow; Math.Min and Math.Max resolve to their
        /// float overloads because one argument is float.
        /// </summary>
        private void aoFloatToHex(float rawData, float refBegin, float refEnd,
            Int16 targetBegin, Int16 targetEnd, out Int16 ResultData)
        {
            // The float-to-Int16 cast truncates toward zero. Example for 0-20 mA: 10 mA gives
            // 32767 - 32767*0.5 = 16383.5, stored as 16383; 4-20 mA at 4 mA gives 0. A value
            // outside refBegin..refEnd is kept inside the target range: 25 mA on 0-20 mA gives 32767.
            ResultData = (Int16)Math.Max(targetBegin, Math.Min(targetEnd, targetEnd -
                ((targetEnd - targetBegin) * ((refEnd - rawData) / (refEnd - refBegin)))));
        }


        /// <summary>
        /// 将模拟量输出的原始16位 数转换为模拟量数据
        /// </summary>
        public float ToAOFloat(Int16 typeCode, Int16 rawData)
        {
            // An unmatched typeCode returns 0f. The parameter is Int16 here while ToAOHex takes
            // short, which is the same type.
            float resultData = 0;

            // Each case mirrors the matching ToAOHex case with the raw and engineering ranges
            // swapped, so a pair of calls round-trips apart from the truncation in ToAOHex.
            switch (typeCode)
            {
                # region 0 - 20mA
                case 0:
                    aoHexToFloat(rawData, 0, 32767, 0, 20, out resultData);
                    break;
                #endregion


                # region 01:4 to 20mA
                case 1:
                    aoHexToFloat(rawData, 0, 32767, 4, 20, out resultData);
                    break;
                #endregion


                # region 02:0 to 10V
                case 2:
                    aoHexToFloat(rawData, 0, 32767, 0, 10, out resultData);
                    break;
                #endregion



                # region 48:0 to 20mA
                case 48:
                    aoHexToFloat(rawData, 0, 32767, 0, 20, out resultData);
                    break;
                #endregion

                # region 49:4 to 20mA
                case 49:
                    aoHexToFloat(rawData, 0, 32767, 4, 20, out resultData);
                    break;
                #endregion


                # region 50:0 to 10V
                case 50:
                    aoHexToFloat(rawData, 0, 32767, 0, 10, out resultData);
                    break;
                #endregion


                # region 51:-10 to 10V
                case 51:
                    // Example: raw 0 gives 10 - 20*(32767/65535) = about 0.00015 V, not exactly 0,
                    // because the 65535-step span has no exact midpoint.
                    aoHexToFloat(rawData, -32768, 32767, -10, 10, out resultData);
                    break;
                #endregion


                # region 52:0 to 5V
                case 52:
                    aoHexToFloat(rawData, 0, 32767, 0, 5, out resultData);
                    break;
                #endregion


                # region 53:-5 to 5V
                case 53:
                    aoHexToFloat(rawData, -32768, 32767, -5, 5, out resultData);
                    break;
                #endregion
                default:
                    break;
            }
            return resultData;
        }
        /// <summary>
        /// Unlike aoFloatToHex, there is no clamping: on 4 to 20 mA a raw value of -100 gives 20 -
        /// 16*(32867/32767), about 3.95 mA, below the range start.
        /// </summary>
        private void aoHexToFloat(Int16 rawData, Int16 refBegin, Int16 refEnd,
            float targetBegin, float targetEnd, out float ResultData)
        {
            // refEnd - rawData is computed in int and then cast to float, so the division is
            // floating point. Example for 0 to 20 mA: raw 16383 gives 20 - 20*(16384/32767), about
            // 9.9997 mA, which shows the round-trip loss from 10 mA.
            ResultData = targetEnd -
                (((targetEnd - targetBegin) * ((float)(refEnd - rawData) / (refEnd - refBegin))));
        }
    }
}
