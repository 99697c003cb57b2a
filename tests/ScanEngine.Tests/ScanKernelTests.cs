using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using ScanKey;
using SharedMemory;
using Tests;
using Xunit;

/// <summary>
/// The engine through ScanKernel on the sample config (with a second interface on port 5 that is
/// not started), the remote modules answered by the ScanDevice stand-in on a pty. Compiled for 013
/// and, with DCON defined, for 014 on its DCON sample config.
/// </summary>
public class ScanKernelTests : IDisposable
{
#if DCON
    const string SampleConfig = "ConfigDcon.ini";
    const string FrequencyModule = "8084";
    // where the sample config puts AI and counter values
    const _RegType AnalogArea = _RegType.tAI;
#else
    const string SampleConfig = "Config.ini";
    const string FrequencyModule = "8084W";
    const _RegType AnalogArea = _RegType.tAO;
#endif
    readonly SharedMemOperator memory = new SharedMemOperator();
    readonly string dir = Programs.TempFolder();
    readonly string previousFolder = Environment.CurrentDirectory;
    readonly SerialPair pair;
    readonly Process device;
    ScanKernel kernel;

    public ScanKernelTests()
    {
        string config = File.ReadAllText(Path.Combine(Programs.Bin, SampleConfig))
            .Replace("InterfaceCount=1", "InterfaceCount=2") + "\n[Interface_(1)]\nInterfaceType=0\nPort=5\nDeviceCount=0\n";
        File.WriteAllText(Path.Combine(dir, "Config.ini"), config);
        File.WriteAllText(Path.Combine(dir, "pac8017H.signal"), "-1234");
        File.WriteAllText(Path.Combine(dir, "pac8084W.signal"), "70000");
        memory.WriteBits(_RegType.tDI, 100, 8, new byte[8]);
        memory.WriteBits(_RegType.tDI, 200, 8, new byte[8]);
        memory.WriteInt16Regs(AnalogArea, 100, 12, new short[12]);
        memory.WriteOneInt16Reg(_RegType.tAO, 120, 0);
        pair = new SerialPair(dir, "COM1");
        device = Programs.Start("ScanDevice", dir, pair.Device, "01:dio", "02:ai", "03:counter:2", "04:ao:2");
        foreach (string set in new[] { "di 01 129", "ai 02 1 -300", "counter 03 0 65537" })
            device.StandardInput.WriteLine(set);
        // COM1 and the signal files are opened relative to the working folder
        Environment.CurrentDirectory = dir;
    }

    public void Dispose()
    {
        if (kernel != null)
        {
            kernel.sk_StopScan(0);
            kernel.sk_ShutDown();
        }
        Environment.CurrentDirectory = previousFolder;
        Programs.Stop(device);
        pair.Dispose();
    }

    void Start()
    {
        kernel = new ScanKernel();
        Assert.True(kernel.sk_Init(Path.Combine(dir, "Config.ini").Replace('/', '\\'), false));
        Assert.True(kernel.sk_StartScan(0));
    }

    short ReadStatus(short deviceIndex, short serviceIndex)
    {
        short writeStatus = 0, readStatus = 0;
        kernel.sk_GetServiceInfo(0, deviceIndex, serviceIndex, ref writeStatus, ref readStatus);
        return readStatus;
    }

    string NextLine(int milliseconds)
    {
        var read = device.StandardOutput.ReadLineAsync();
        return read.Wait(milliseconds) ? read.Result : null;
    }

    [Fact]
    public void ScansInputsIntoSharedMemoryAndSendsChangedOutputsOnce()
    {
        Start();
        short count = 0;
        kernel.sk_GetInterfaceCount(ref count);
        Assert.Equal(2, count);
        short[] ports = null;
        new ScanEngine.StatusManager(false).GetInterfaceCount(ref ports, ref count);
        Assert.Equal(new short[] { 1, 5 }, ports);
        short devices = 0;
        string[] ids = new string[7];
        kernel.GetInterfaceDeviceList(0, ref devices, ref ids);
        Assert.Equal(new[] { "DIO", "AI", "Counter", "AO", "8055", "8017H", FrequencyModule }, ids);

        var di = new byte[8];
        var ai = new short[4];
        var counter = new short[2];
        var slotAI = new short[1];
        var frequency = new short[2];
        Assert.True(Programs.WaitFor(() =>
        {
            memory.ReadBits(_RegType.tDI, 100, 8, di);
            memory.ReadInt16Regs(AnalogArea, 100, 4, ai);
            memory.ReadInt16Regs(AnalogArea, 110, 2, counter);
            memory.ReadInt16Regs(_RegType.tAI, 300, 1, slotAI);
            memory.ReadInt16Regs(_RegType.tAI, 310, 2, frequency);
            // counter 65537 and frequency 70000 span two registers, the high word second
            return di[0] == 1 && di[7] == 1 && di[1] == 0 && ai[1] == -300 && counter[1] == 1 && counter[0] == 1 &&
                slotAI[0] == -1234 && frequency[1] == 1 && frequency[0] == 70000 - 65536;
        }));

        // DO from DI memory 200 to module 01, AO 16384 (5 V on 0-10 V) from AO memory 120 to module 04
        memory.WriteBits(_RegType.tDI, 200, 8, new byte[] { 0, 1, 0, 0, 0, 0, 0, 1 });
        memory.WriteOneInt16Reg(_RegType.tAO, 120, 16384);
        var writes = new System.Collections.Generic.List<string>();
        string line;
        while (writes.Count < 2 && (line = NextLine(5000)) != null)
            if (line.StartsWith("write")) writes.Add(line);
        while ((line = NextLine(1000)) != null)
            if (line.StartsWith("write")) writes.Add(line);
        writes.Sort();
        Assert.Equal(new[] { "write ao 04 0 5", "write do 01 130" }, writes);
    }

    [Fact]
    public void ALocalCounterInPulseModeFillsBothRegisters()
    {
        string file = Path.Combine(dir, "Config.ini");
        File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), @"(cmdStr=0P40[^\[]*readTypeCode=)2", "${1}0"));
        Start();
        // 70000 pulses a second: the count soon passes 65535, into the high word
        var count = new short[2];
        Assert.True(Programs.WaitFor(() =>
        {
            memory.ReadInt16Regs(_RegType.tAI, 310, 2, count);
            return count[1] > 0;
        }));
    }

#if DCON
    [Fact]
    public void AWatchdogInitRequestIsSentAndCleared()
    {
        // module 04 gets a watchdog-init command, requested by DO bit 130
        string file = Path.Combine(dir, "Config.ini");
        File.WriteAllText(file, Regex.Replace(File.ReadAllText(file), @"(\[Device_\(0\)_\(3\)\][^\[]*CmdCnt=)1", "${1}2") +
            "\n[Command_(0)_(3)_(1)]\ncmdStr=~04\nserviceType=9\nregType=0\nregOffset=0\nrequestCount=1\ndataSize=1\nmemoryType=0\n" +
            "memoryOffset=130\neffectCount=1\nslotIndex=-1\nreadTypeCode=0\nwriteTypeCode=0\ntimeOut=200\nupdateInterval=0\nuseProtocol=0\n");
        memory.WriteOneBit(_RegType.tDO, 130, 1);
        Start();
        var request = new byte[1];
        Assert.True(Programs.WaitFor(() =>
        {
            memory.ReadBits(_RegType.tDO, 130, 1, request);
            return request[0] == 0;
        }));
    }
#endif

    [Fact]
    public void AnErrorReplyAndATimeoutSetTheCommandStatus()
    {
        Start();
        device.StandardInput.WriteLine("silent 02 1");
        Assert.True(Programs.WaitFor(() => ReadStatus(1, 0) == 15));
        // the modules after the silent one are still scanned
        device.StandardInput.WriteLine("counter 03 0 5");
        var counter = new short[2];
        Assert.True(Programs.WaitFor(() =>
        {
            memory.ReadInt16Regs(AnalogArea, 110, 2, counter);
            return counter[0] == 5 && counter[1] == 0;
        }));

        device.StandardInput.WriteLine("silent 02 0");
        device.StandardInput.WriteLine("error 02 1");
        Assert.True(Programs.WaitFor(() => ReadStatus(1, 0) == 12));
    }
}
