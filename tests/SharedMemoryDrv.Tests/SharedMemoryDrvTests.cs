/*
 * Checks the shared-memory driver. Values written by one SharedMemOperator are read by another for
 * bits and for 16-bit, 32-bit and float registers. AO type codes convert between engineering
 * values and raw counts, clamping at the range ends. The Counter8084W program copies a signal file
 * into AI register 0 and clears DI bit 0 once it is set.
 */
using System.IO;
using SharedMemory;
using Tests;
using Xunit;

public class SharedMemoryDrvTests
{
    readonly SharedMemOperator writer = new SharedMemOperator();
    readonly SharedMemOperator reader = new SharedMemOperator();

    [Fact]
    public void EachRegisterKindRoundTripsBetweenOperators()
    {
        // A return value of 0 is taken as success.
        Assert.Equal(0u, writer.WriteBits(_RegType.tDO, 7000, 3, new byte[] { 1, 0, 1 }));
        writer.WriteOneBit(_RegType.tDO, 7003, 1);
        var bits = new byte[4];
        Assert.Equal(0u, reader.ReadBits(_RegType.tDO, 7000, 4, bits));
        Assert.Equal(new byte[] { 1, 0, 1, 1 }, bits);

        writer.WriteInt16Regs(_RegType.tAO, 7000, 2, new short[] { -5, 300 });
        writer.WriteOneInt16Reg(_RegType.tAO, 7002, 12);
        var shorts = new short[3];
        reader.ReadInt16Regs(_RegType.tAO, 7000, 3, shorts);
        Assert.Equal(new short[] { -5, 300, 12 }, shorts);

        // an int32 at register n takes the 16-bit registers n and n+1
        writer.WriteInt32Regs(_RegType.tAI, 7100, 2, new[] { 70000, -2 });
        var ints = new int[2];
        reader.ReadInt32Regs(_RegType.tAI, 7100, 2, ints);
        Assert.Equal(new[] { 70000, -2 }, ints);
        // Register 7102 holds the low half of -2 (0xFFFFFFFE), which reads back as -2, so the low
        // word sits at the lower register.
        reader.ReadInt16Regs(_RegType.tAI, 7102, 1, shorts);
        Assert.Equal(-2, shorts[0]);

        writer.WriteOneFloatReg(_RegType.tDI, 7200, 2.5f);
        var floats = new float[1];
        reader.ReadFloatRegs(_RegType.tDI, 7200, 1, floats);
        Assert.Equal(2.5f, floats[0]);
    }

    [Fact]
    public void AOConversionsFollowTheRangeOfTheTypeCode()
    {
        var op = new SharedMemOperator();
        // unipolar 0-20 mA
        Assert.Equal(16383, op.ToAOHex(0, 10f));
        Assert.Equal(0, op.ToAOHex(1, 4f));
        Assert.Equal(20f, op.ToAOFloat(0, 32767), 3);
        // bipolar -10..10 V
        Assert.Equal(short.MinValue, op.ToAOHex(51, -10f));
        Assert.Equal(0, op.ToAOHex(51, 0f));
        Assert.Equal(-10f, op.ToAOFloat(51, short.MinValue), 3);
        // a value a little past either end of the range gives that end
        Assert.Equal(short.MaxValue, op.ToAOHex(0, 20.5f));
        Assert.Equal(short.MinValue, op.ToAOHex(51, -10.5f));
        // an unknown type code gives 0 both ways
        Assert.Equal(0, op.ToAOHex(7, 5f));
        Assert.Equal(0f, op.ToAOFloat(7, 1000));
    }

    [Fact]
    public void Counter8084WPutsTheFrequencyInAI0AndClearsOnDIBit0()
    {
        string dir = Programs.TempFolder();
        // The program is started in this folder, where it reads the file. AI 0 and DI 0 are zeroed
        // first so the waits can only pass on its writes.
        File.WriteAllText(Path.Combine(dir, "pac8084W.signal"), "1234");
        reader.WriteOneInt16Reg(_RegType.tAI, 0, 0);
        reader.WriteOneBit(_RegType.tDI, 0, 0);
        var counter = Programs.Start("Counter8084W", dir);
        try
        {
            var ai = new short[1];
            Assert.True(Programs.WaitFor(() => { reader.ReadInt16Regs(_RegType.tAI, 0, 1, ai); return ai[0] == 1234; }));
            File.WriteAllText(Path.Combine(dir, "pac8084W.signal"), "2000");
            Assert.True(Programs.WaitFor(() => { reader.ReadInt16Regs(_RegType.tAI, 0, 1, ai); return ai[0] == 2000; }));

            // Setting DI bit 0 requests a clear, and the program answers by resetting the bit to
            // 0.
            reader.WriteOneBit(_RegType.tDI, 0, 1);
            var di = new byte[1];
            Assert.True(Programs.WaitFor(() => { reader.ReadBits(_RegType.tDI, 0, 1, di); return di[0] == 0; }));
        }
        finally
        {
            Programs.Stop(counter);
        }
    }
}
