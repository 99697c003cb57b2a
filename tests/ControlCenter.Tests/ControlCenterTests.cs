/*
 * Starts ControlCenter on a project file in a temp folder and checks, through shared-memory input
 * registers, that its MathCurve driver writes the expected curves. It then pushes files over TCP
 * port 16001 in the length-prefixed framing that Send builds, and checks where they land and that
 * the program switches to a received project. MathCurveProject builds the XML that the tests both
 * write and send. MathCurveValuesAt recomputes the values expected at the current second. The
 * registers are zeroed before each start so values left by an earlier run can't satisfy a wait,
 * and each test stops the program and deletes what it wrote into the bin folder.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using SharedMemory;
using Tests;
using Xunit;

public class ControlCenterTests
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets its own operator on the same
    /// shared memory.
    /// </summary>
    readonly SharedMemOperator registers = new SharedMemOperator();

    /// <summary>
    /// Device A is a sine of the given amplitude and device B is a ramp, in the four input
    /// registers from offset. The amplitude is passed as text so it goes into the XML verbatim, and
    /// the received file can be compared with this exact string.
    /// </summary>
    static string MathCurveProject(int offset, string sineAmplitude)
    {
        return "<Project><Driver Name=\"MathCurve\"><Value Name=\"InputRegisterOffset\">" + offset + "</Value>" +
            "<Value Name=\"DeviceNum\">2</Value>" +
            "<Device Name=\"A\"><Value Name=\"Mode\">Sin</Value><Value Name=\"Amplitude\">" + sineAmplitude + "</Value></Device>" +
            "<Device Name=\"B\"><Value Name=\"Mode\">Ramp</Value></Device></Driver></Project>";
    }

    static string Send(params Tuple<string, byte[]>[] files)
    {
        // A pauseAfter of 0 sends the whole buffer in one write with no sleep.
        return Send(0, files);
    }

    /// <summary>
    /// Sends files as the PC does (count, then name length, name, length, bytes each) and returns the reply;
    /// with pauseAfter above 0 the sender stops for a second after that many bytes.
    /// </summary>
    static string Send(int pauseAfter, params Tuple<string, byte[]>[] files)
    {
        // BinaryWriter writes each int as 4 little-endian bytes and each name as ASCII with no
        // terminator. For example, one file "a.xml" of 3 bytes takes 4 + 4 + 5 + 4 + 3 = 20 bytes.
        var data = new MemoryStream();
        var writer = new BinaryWriter(data);
        writer.Write(files.Length);
        foreach (var file in files)
        {
            writer.Write(file.Item1.Length);
            writer.Write(Encoding.ASCII.GetBytes(file.Item1));
            writer.Write(file.Item2.Length);
            writer.Write(file.Item2);
        }
        TcpClient client = null;
        // The connection is retried until it succeeds, because the program may not be listening
        // yet right after its start, and a refused connect throws SocketException.
        Assert.True(Programs.WaitFor(() => { try { client = new TcpClient("127.0.0.1", 16001); return true; } catch (SocketException) { return false; } }));
        using (client)
        {
            // With pauseAfter 0 this writes nothing, and the next write sends the whole buffer.
            client.GetStream().Write(data.ToArray(), 0, pauseAfter);
            System.Threading.Thread.Sleep(pauseAfter > 0 ? 1000 : 0);
            client.GetStream().Write(data.ToArray(), pauseAfter, (int)data.Length - pauseAfter);
            // ReadToEnd returns only when the receiver closes the connection, so the reply is
            // everything it wrote before closing.
            return new StreamReader(client.GetStream(), Encoding.UTF8).ReadToEnd();
        }
    }

    /// <summary>True when the four registers from offset hold what the two MathCurve devices write at this second.</summary>
    bool MathCurveValuesAt(int offset, int amplitude)
    {
        // The second is read before and after the register read because it may tick in between,
        // and either second is accepted.
        var values = new short[4];
        int before = DateTime.Now.Second;
        registers.ReadInt16Regs(_RegType.tAI, offset, 4, values);
        int after = DateTime.Now.Second;
        // For the sine, second/60 of a turn is taken in radians, scaled and truncated. For
        // example, second 15 with amplitude 1000 gives sin(90°) × 1000 = 1000. For the ramp,
        // second 30 gives 30/60 × 10 = 5.
        Func<int, bool> matches = second =>
            values[0] == (short)(Math.Sin(second / 60d * 360d * Math.PI / 180d) * amplitude) &&
            values[2] == (short)(second / 60d * 10);
        bool random = values[1] >= 0 && values[1] < amplitude && values[3] >= 0 && values[3] < 10;
        // The last clause rejects a read of all zeros. At second 0 both expected values are 0, and
        // the random ranges include 0, so the registers zeroed by the test would otherwise pass.
        return random && (matches(before) || matches(after)) && (values[0] != 0 || values[2] != 0);
    }

    [Fact]
    public void RunsMathCurveOnItsProjectAndRestartsOnAReceivedOne()
    {
        string dir = Programs.TempFolder();
        File.WriteAllText(Path.Combine(dir, "Project.xml"), MathCurveProject(120, "1000"));
        // Both target blocks are cleared so that neither wait can pass on values left over from a
        // previous run.
        registers.WriteInt16Regs(_RegType.tAI, 120, 4, new short[4]);
        registers.WriteInt16Regs(_RegType.tAI, 140, 4, new short[4]);
        var controlCenter = Programs.Start("ControlCenter", dir, Path.Combine(dir, "Project.xml"));
        // A received project is written into the bin folder, not into the temp folder given to the
        // program.
        string received = Path.Combine(Programs.Bin, "ReceivedProject.xml");
        try
        {
            Assert.True(Programs.WaitFor(() => MathCurveValuesAt(120, 1000)));

            // The project lands in the bin folder, the .cht file there too, and the .ocx file
            // under Custom, as the asserts show. The 40000-byte file needs more than one
            // 32768-byte read.
            string reply = Send(Tuple.Create("ReceivedProject.xml", Encoding.UTF8.GetBytes(MathCurveProject(140, "500"))),
                Tuple.Create("font.cht", new byte[] { 1, 2, 3 }),
                Tuple.Create("Panel.ocx", new byte[40000]));
            Assert.Contains("ReceivedProject.xml", reply);
            Assert.Equal(MathCurveProject(140, "500"), File.ReadAllText(received));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Programs.Bin, "font.cht")));
            Assert.Equal(40000, new FileInfo(Path.Combine(Programs.Bin, "Custom", "Panel.ocx")).Length);
            // The values moving to offset 140 with amplitude 500 show that the program restarted
            // on the received project.
            Assert.True(Programs.WaitFor(() => MathCurveValuesAt(140, 500)));

            // A name that climbs out of the folder is refused in the reply, and nothing is written
            // one level above the bin folder.
            reply = Send(Tuple.Create("../Outside.xml", new byte[] { 1 }));
            Assert.Contains("Invalid file name", reply);
            Assert.False(File.Exists(Path.Combine(Programs.Bin, "..", "Outside.xml")));
        }
        finally
        {
            Programs.Stop(controlCenter);
            File.Delete(received);
            File.Delete(Path.Combine(Programs.Bin, "font.cht"));
            File.Delete(Path.Combine(Programs.Bin, "Custom", "Panel.ocx"));
        }
    }

    [Fact]
    public void ReceivesATransferThatPausesOrEndsAFileAtTheEndOfARead()
    {
        string dir = Programs.TempFolder();
        string project = MathCurveProject(160, "1000");
        File.WriteAllText(Path.Combine(dir, "Project.xml"), project);
        var controlCenter = Programs.Start("ControlCenter", dir, Path.Combine(dir, "Project.xml"));
        string received = Path.Combine(Programs.Bin, "ReceivedProject.xml");
        string font = Path.Combine(Programs.Bin, "font.cht");
        // Deleting first means the check below can't pass on a file left by the other test.
        File.Delete(received);
        try
        {
            // a pause in the project's contents, after its header
            Send(4 + 4 + "ReceivedProject.xml".Length + 4 + 10, Tuple.Create("ReceivedProject.xml", Encoding.UTF8.GetBytes(project)));
            // The split falls 41 bytes in (4 + 4 + 19 + 4 + 10). The file must still arrive whole
            // after the one-second pause.
            Assert.Equal(project, File.ReadAllText(received));

            // the receiver reads 32768 bytes at a time: Panel.ocx ends with the second read
            int headers = 4 + 4 + "ReceivedProject.xml".Length + 4 + project.Length + 4 + "Panel.ocx".Length + 4;
            // Panel.ocx is sized so that everything before font.cht's header is exactly 65536
            // bytes. The project is ASCII, so its string length equals its UTF-8 byte count.
            Send(Tuple.Create("ReceivedProject.xml", Encoding.UTF8.GetBytes(project)),
                Tuple.Create("Panel.ocx", new byte[65536 - headers]),
                Tuple.Create("font.cht", new byte[] { 1, 2, 3 }));
            // font.cht arriving intact shows that a header starting right at a read boundary is
            // parsed.
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(font));
        }
        finally
        {
            Programs.Stop(controlCenter);
            File.Delete(received);
            File.Delete(font);
            File.Delete(Path.Combine(Programs.Bin, "Custom", "Panel.ocx"));
        }
    }

    [Fact]
    public void WithWebItReceivesWebPagesIntoTheWebFolder()
    {
        string web = Path.Combine(Programs.Bin, "twincat", "plc", "Web");
        // With "web" in place of a project path, received files go under twincat/plc/Web in the
        // bin folder.
        var controlCenter = Programs.Start("ControlCenter", Programs.TempFolder(), "web");
        try
        {
            // Backslashes in a name become nested folders below the web folder.
            Send(Tuple.Create("index.html", Encoding.ASCII.GetBytes("<html></html>")),
                Tuple.Create("img\\logo.png", new byte[] { 137, 80 }),
                Tuple.Create("img\\icons\\home.png", new byte[] { 137, 81 }));
            Assert.Equal("<html></html>", File.ReadAllText(Path.Combine(web, "index.html")));
            Assert.Equal(new byte[] { 137, 80 }, File.ReadAllBytes(Path.Combine(web, "img", "logo.png")));
            Assert.Equal(new byte[] { 137, 81 }, File.ReadAllBytes(Path.Combine(web, "img", "icons", "home.png")));
        }
        finally
        {
            Programs.Stop(controlCenter);
            // The whole twincat tree is removed, because the program creates it.
            Directory.Delete(Path.Combine(Programs.Bin, "twincat"), true);
        }
    }
}
