/*
 * Runs ControlCenter's ModbusSerial driver against the ModbusSlave program over a pty pair, in RTU
 * and in ASCII. The test checks that the driver copies the slave's values into shared memory,
 * clears blocks the slave refuses or never answers, and writes shared-memory changes back to the
 * slave. The second test drives a Modbus master directly against hand-written answer frames, to
 * check that a bad CRC or LRC and an exception response are rejected.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using Modbus;
using Modbus.Device;
using SharedMemory;
using Tests;
using Xunit;

public class ModbusSerialTests
{
    readonly SharedMemOperator registers = new SharedMemOperator();

    /// <summary>
    /// All four offsets are 300, and each type's blocks follow one another from there. On device 1
    /// that gives DO 300-303, 304-307 and 308-311, DI 300-307 and 308-323, AI 300-302, and AO
    /// 300-301, 302-303 and 304-305. Device 2's AI block then takes AI 303-304.
    /// </summary>
    static string Project(string mode)
    {
        var xml = new StringBuilder("<Project><Driver Name=\"ModbusSerial\">");
        Action<string, object> value = (name, v) => xml.Append("<Value Name=\"" + name + "\">" + v + "</Value>");
        value("CoilStatusOffset", 300); value("InputStatusOffset", 300);
        value("InputRegisterOffset", 300); value("HoldingRegisterOffset", 300);
        value("ComPortNumber", 1); value("ComPort0", "COM1"); value("Mode0", mode); value("BaudRate0", 9600);
        value("DataBit0", 8); value("Parity0", "0(None)"); value("StopBit0", 1); value("TimeOut0", 200);
        value("DelayBetweenPoll0", 10); value("DeviceNum", 2);
        // device 1 answers: DO, DI, AI, AO blocks, a second DO and AO block, and refuses the blocks
        // at 40000 (past its points); device 2 does not answer: one AI block after device 1's
        string[][] devices = { new[] { "1", "DO", "2", "4", "DI", "0", "8", "AI", "10", "3", "AO", "5", "2", "DO", "20", "4", "AO", "30", "2",
            "DO", "40000", "4", "DI", "40000", "16", "AO", "40000", "2" }, new[] { "2", "AI", "0", "2" } };
        foreach (string[] d in devices)
        {
            xml.Append("<Device Name=\"ID" + d[0] + "\">");
            // Each device row is its ID followed by triples of type, start and length. Device 1
            // has 28 strings, so (28 - 1) / 3 = 9 blocks, and device 2 has 4 strings, so 1 block.
            value("ComPort", "COM1"); value("ID", d[0]); value("RegisterNumber", (d.Length - 1) / 3);
            for (int k = 0; k < (d.Length - 1) / 3; k++)
            {
                value("RegisterType" + k, d[1 + 3 * k]); value("StartAddress" + k, d[2 + 3 * k]); value("RegisterLength" + k, d[3 + 3 * k]);
            }
            xml.Append("</Device>");
        }
        return xml.Append("</Driver></Project>").ToString();
    }

    /// <summary>
    /// Lines that answer other commands are skipped until one begins with the question and " = ".
    /// For example, "coil 1 4 = 1" returns "1". The result is null if the output ends first.
    /// </summary>
    static string Ask(Process slave, string question)
    {
        slave.StandardInput.WriteLine(question);
        string line;
        while ((line = slave.StandardOutput.ReadLine()) != null)
            if (line.StartsWith(question + " = ")) return line.Substring(question.Length + 3);
        return null;
    }

    [Theory]
    [InlineData("RTU")]
    [InlineData("ASCII")]
    public void ControlCenterPollsTheSlaveBothWays(string mode)
    {
        string dir = Programs.TempFolder();
        File.WriteAllText(Path.Combine(dir, "Project.xml"), Project(mode));
        // The nonzero presets sit exactly in the blocks that should be cleared (AI 303-304, AO
        // 304-305, DO 308-311, DI 308-323), so the zero checks below prove that a clear happened.
        registers.WriteInt16Regs(_RegType.tAI, 300, 5, new short[] { 0, 0, 0, 9, 9 });
        registers.WriteInt16Regs(_RegType.tAO, 300, 6, new short[] { 0, 0, 0, 0, 7, 7 });
        registers.WriteBits(_RegType.tDO, 300, 12, new byte[] { 0, 0, 0, 0, 0, 0, 0, 0, 1, 1, 1, 1 });
        registers.WriteBits(_RegType.tDI, 308, 16, Enumerable.Repeat((byte)1, 16).ToArray());
        using (var pair = new SerialPair(dir, "COM1"))
        {
            var slave = Programs.Start("ModbusSlave", dir, pair.Device, mode, "1");
            var controlCenter = Programs.Start("ControlCenter", dir, Path.Combine(dir, "Project.xml"));
            try
            {
                // Each address maps through its block's start. For example, input register 11 lies
                // in the AI block that starts at 10, so it is ai[1] (AI 301). Coil 20 is the first
                // point of the second DO block, so it is dO[4].
                foreach (string set in new[] { "inputreg 1 11 1234", "input 1 7 1", "coil 1 3 1", "holding 1 6 -2", "coil 1 20 1", "holding 1 30 5" })
                    slave.StandardInput.WriteLine(set);

                var ai = new short[5];
                var di = new byte[24];
                var ao = new short[6];
                var dO = new byte[12];
                Assert.True(Programs.WaitFor(() =>
                {
                    registers.ReadInt16Regs(_RegType.tAI, 300, 5, ai);
                    registers.ReadBits(_RegType.tDI, 300, 24, di);
                    registers.ReadInt16Regs(_RegType.tAO, 300, 6, ao);
                    registers.ReadBits(_RegType.tDO, 300, 12, dO);
                    // device 2 answers nothing: its block (registers 303, 304) is cleared, and so
                    // are the refused blocks (DO 308-311, DI 308-323, AO 304-305)
                    return ai[1] == 1234 && di[7] == 1 && ao[1] == -2 && dO[1] == 1 && ai[3] == 0 && ai[4] == 0 &&
                        dO[4] == 1 && ao[2] == 5 && dO.Skip(8).All(b => b == 0) && di.Skip(8).All(b => b == 0) && ao[4] == 0 && ao[5] == 0;
                }));

                // set again while waiting: a poll that read the device just before a write puts
                // the device's old value back into shared memory
                Assert.True(Programs.WaitFor(() =>
                {
                    // DO 302 is coil 2 + 2 = 4 on the slave, and AO 300 is holding register 5.
                    registers.WriteOneBit(_RegType.tDO, 302, 1);
                    registers.WriteOneInt16Reg(_RegType.tAO, 300, 4321);
                    // the second blocks' points take the value the first blocks hold at that index
                    registers.WriteOneBit(_RegType.tDO, 305, 1);
                    // AO 303 is holding register 31, and -2 reads back from the slave as the
                    // unsigned 16-bit value 65534.
                    registers.WriteOneInt16Reg(_RegType.tAO, 303, -2);
                    // The pause lets a write cycle run before the slave is asked.
                    Thread.Sleep(100);
                    return Ask(slave, "coil 1 4") == "1" && Ask(slave, "holding 1 5") == "4321" &&
                        Ask(slave, "coil 1 21") == "1" && Ask(slave, "holding 1 31") == "65534";
                }));
            }
            finally
            {
                Programs.Stop(controlCenter);
                Programs.Stop(slave);
            }
        }
    }

    /// <summary>Opens the port as the driver does and answers each request from the device end with the given bytes.</summary>
    static Exception ReadWithAnswer(bool ascii, byte[] answer)
    {
        string dir = Programs.TempFolder();
        using (var pair = new SerialPair(dir, "COM9"))
        using (var port = new SerialPort(pair.Port, 9600))
        using (var device = new FileStream(pair.Device, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1))
        {
            port.Open();
            var master = ascii ? ModbusSerialMaster.CreateAscii(port) : ModbusSerialMaster.CreateRtu(port);
            // The timeout is 2 s, so a missing or broken answer fails instead of hanging.
            master.Transport.ReadTimeout = 2000;
            var responder = new Thread(() =>
            {
                // The request is consumed first. RTU takes 8 bytes (ID, function, two address
                // bytes, two count bytes, two CRC bytes). ASCII takes 17 (a colon, 12 hex
                // characters, 2 for the LRC, then CR LF).
                device.Read(new byte[ascii ? 17 : 8], 0, ascii ? 17 : 8);
                device.Write(answer, 0, answer.Length);
                device.Flush();
            });
            responder.Start();
            Exception error = Record.Exception(() => master.ReadHoldingRegisters(1, 0, 1));
            // The responder is joined before the ports are disposed under it.
            responder.Join();
            return error;
        }
    }

    [Fact]
    public void TheMasterRejectsABadCheckAndAnExceptionResponse()
    {
        // slave 1, function 3, 2 bytes, 0x1234: CRC 0x33B5 (low byte first)
        Assert.Null(ReadWithAnswer(false, new byte[] { 1, 3, 2, 0x12, 0x34, 0xB5, 0x33 }));
        // Only the last CRC byte differs from the good frame, and that is enough for an
        // IOException.
        Assert.IsType<IOException>(ReadWithAnswer(false, new byte[] { 1, 3, 2, 0x12, 0x34, 0xB5, 0x34 }));
        // Function 0x83 is 3 with the high bit set, which marks an exception response carrying
        // code 2.
        var slaveError = ReadWithAnswer(false, new byte[] { 1, 0x83, 2, 0xC0, 0xF1 });
        Assert.Equal(2, Assert.IsType<SlaveException>(slaveError).SlaveExceptionCode);

        // The LRC is the two's complement of the byte sum. Here 01 + 03 + 02 + 12 + 34 = 4C, so
        // the LRC is B4, and B5 below fails.
        Assert.Null(ReadWithAnswer(true, Encoding.ASCII.GetBytes(":0103021234B4\r\n")));
        Assert.IsType<IOException>(ReadWithAnswer(true, Encoding.ASCII.GetBytes(":0103021234B5\r\n")));
        // For the exception frame, 01 + 83 + 02 = 86, so the LRC is 7A.
        Assert.IsType<SlaveException>(ReadWithAnswer(true, Encoding.ASCII.GetBytes(":0183027A\r\n")));
    }
}
