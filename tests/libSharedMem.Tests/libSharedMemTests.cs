/*
 * Covers the shared-memory library from another angle. It checks a separate SharedMemory program's
 * effect on DO bits and round trips of registers, UTF-8 strings and tag entries between two
 * operators. It also checks the 256-byte limit on stored strings and the AO type-code conversions.
 */
using System.Text;
using SharedMemory;
using Tests;
using Xunit;

public class libSharedMemTests
{
    readonly SharedMemOperator op = new SharedMemOperator();

    [Fact]
    public void SharedMemoryProgramWritesBitsAnotherProcessReads()
    {
        // The bits are zeroed so the expected pattern can only come from the program run next.
        op.WriteBits(_RegType.tDO, 600000, 8, new byte[8]);
        string printed = Programs.Run("SharedMemory", null);
        Assert.Equal("0\n0\n", printed.Replace("\r", ""));
        var bits = new byte[8];
        op.ReadBits(_RegType.tDO, 600000, 8, bits);
        Assert.Equal(new byte[] { 0, 1, 1, 1, 1, 1, 1, 1 }, bits);
    }

    [Fact]
    public void RegistersStringsAndTagsRoundTrip()
    {
        var other = new SharedMemOperator();
        op.WriteInt16Regs(_RegType.tAO, 8000, 2, new short[] { 11, -12 });
        op.WriteOneInt32Reg(_RegType.tAO, 8002, 123456);
        op.WriteFloatRegs(_RegType.tAI, 8000, 1, new[] { -1.25f });
        op.WriteOneBit(_RegType.tDI, 8000, 1);
        var shorts = new short[2];
        var ints = new int[1];
        var floats = new float[1];
        var bits = new byte[1];
        other.ReadInt16Regs(_RegType.tAO, 8000, 2, shorts);
        other.ReadInt32Regs(_RegType.tAO, 8002, 1, ints);
        other.ReadFloatRegs(_RegType.tAI, 8000, 1, floats);
        other.ReadBits(_RegType.tDI, 8000, 1, bits);
        Assert.Equal(new short[] { 11, -12 }, shorts);
        Assert.Equal(123456, ints[0]);
        Assert.Equal(-1.25f, floats[0]);
        Assert.Equal(1, bits[0]);

        // Strings are stored by slot number, here slot 5, and survive multi-byte characters.
        Assert.Equal(0u, op.WriteString(5, "溫度 Tag"));
        Assert.Equal("溫度 Tag", other.ReadString(5));

        // Tag 120 gets an address and a register type that a different operator reads back.
        Assert.True(op.SetTagAddress(120, 1200));
        Assert.True(op.SetTagType(120, _RegType.tAO));
        Assert.Equal(1200, other.GetTagAddress(120));
        Assert.Equal(_RegType.tAO, other.GetTagType(120));
    }

    [Fact]
    public void WriteStringRefusesTextOver256Bytes()
    {
        op.WriteString(6, "kept");
        // 86 three-byte characters are 258 UTF-8 bytes
        Assert.Equal(999u, op.WriteString(6, new string('溫', 86)));
        // Exactly 256 single-byte characters is still accepted, and the refused write above left
        // slot 6 untouched.
        Assert.Equal(0u, op.WriteString(7, new string('a', 256)));
        Assert.Equal("kept", op.ReadString(6));
    }

    [Fact]
    public void AOConversionsFollowTheRangeOfTheTypeCode()
    {
        Assert.Equal(16383, op.ToAOHex(0x00, 10f));
        // Code 0x32 maps the top count to 10, and 0x35 maps the bottom count to -5. Code 0x10 is
        // treated as unknown, giving 0 both ways.
        Assert.Equal(10f, op.ToAOFloat(0x32, short.MaxValue), 3);
        Assert.Equal(short.MinValue, op.ToAOHex(0x33, -10f));
        // a value a little past either end of the range gives that end
        Assert.Equal(short.MaxValue, op.ToAOHex(0x00, 20.5f));
        Assert.Equal(short.MinValue, op.ToAOHex(0x33, -10.5f));
        Assert.Equal(-5f, op.ToAOFloat(0x35, short.MinValue), 3);
        Assert.Equal(0, op.ToAOHex(0x10, 5f));
        Assert.Equal(0f, op.ToAOFloat(0x10, 1000));
    }
}
