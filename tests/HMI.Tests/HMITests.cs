/*
 * Checks the HMI example's printed output and the PlotProperty helpers on a bare plot that has one
 * X and one Y axis. One test runs the example under mono in a folder without its native library.
 * There, the five-character licence code is still answered, while the ten-character one never
 * prints because its call fails with DllNotFoundException.
 */
using System.Diagnostics;
using System.IO;
using Iocomp.Classes;
using Tests;
using Xunit;
using PlotControl = Iocomp.Instrumentation.Plotting.Plot;

public class HMITests
{
    /// <summary>
    /// The helpers read XAxes[0] and YAxes[0], so a fresh plot needs both axes added.
    /// </summary>
    static PlotControl NewPlot()
    {
        var plot = new PlotControl();
        plot.XAxes.Add(new PlotXAxis());
        plot.YAxes.Add(new PlotYAxis());
        return plot;
    }

    [Fact]
    public void ExamplePrintsWhatItDid()
    {
        string printed = Programs.Run("HMIExample", null);
        // The PCID is six uppercase letters or digits followed by a newline.
        Assert.Matches("PCID code: [0-9A-Z]{6}\n", printed);
        Assert.Contains("SetLicenseCode(\"0123456789\") = 0", printed);
        Assert.Contains("SetLicenseCode(\"01234\") = 0", printed);
        Assert.Contains("SetScaleMax(100) with min 20: min 20, max 100, span 80", printed);
        Assert.Contains("points after Reset: 0", printed);
    }

    [Fact]
    public void ALicenceCodeOfTheWrongLengthIsRefusedWithoutReachingTheLibrary()
    {
        // the example in a folder without the native library: only a call that reaches it fails
        string dir = Programs.TempFolder();
        // Only the managed files are copied, leaving out the native library.
        foreach (string file in new[] { "HMIExample.exe", "HMI.dll", "Iocomp.dll" })
            File.Copy(Path.Combine(Programs.Bin, file), Path.Combine(dir, file));
        var info = new ProcessStartInfo("mono", "\"" + Path.Combine(dir, "HMIExample.exe") + "\"")
        {
            WorkingDirectory = dir,
            UseShellExecute = false,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using (var example = Process.Start(info))
        {
            // The exception text may go to standard error, so both streams are joined before
            // checking.
            string printed = example.StandardOutput.ReadToEnd() + example.StandardError.ReadToEnd();
            example.WaitForExit();
            Assert.Contains("SetLicenseCode(\"01234\") = 0", printed);
            Assert.Contains("DllNotFoundException", printed);
            Assert.DoesNotContain("SetLicenseCode(\"0123456789\")", printed);
        }
    }

    [Fact]
    public void ScaleMaxKeepsTheMinimumAndScaleMinKeepsTheTop()
    {
        var plot = NewPlot();
        plot.YAxes[0].ScaleRange.Min = 20;
        // With Min at 20, setting the top to 100 leaves Min in place, and the span becomes 100 -
        // 20 = 80.
        Plot.PlotProperty.SetScaleMax(ref plot, 100);
        Assert.Equal(20, plot.YAxes[0].ScaleRange.Min);
        Assert.Equal(80, plot.YAxes[0].Span);

        // Lowering Min to -10 leaves the top at 100.
        Plot.PlotProperty.SetScaleMin(ref plot, -10);
        Assert.Equal(-10, plot.YAxes[0].ScaleRange.Min);
        Assert.Equal(100, plot.YAxes[0].ScaleRange.Max);
    }

    [Fact]
    public void TimeSpanAndCurrentTimeMoveTheXAxis()
    {
        var plot = NewPlot();
        Plot.PlotProperty.SetTimeSpan(ref plot, 30);
        Plot.PlotProperty.SetCurrentTime(ref plot, 500);
        // A span of 30 from a current time of 500 gives an X range of 500 to 530, while the Y span
        // still reads 100.
        Assert.Equal(500, plot.XAxes[0].ScaleRange.Min);
        Assert.Equal(530, plot.XAxes[0].ScaleRange.Max);
        Assert.Equal(100, plot.YAxes[0].Span);
    }
}
