/*
 * Prints the PCID code and what SetLicenseCode returns for a five-character and a ten-character
 * code. It then builds an Iocomp plot with one X axis, one Y axis and one trace channel holding
 * one point, and runs PlotProperty's setters and Reset on that plot. After each step it prints the
 * first axis's range, span or limits, or the channel's point count, so the effect of each helper
 * can be read off the console.
 */
using System;
using HMI;
using Iocomp.Classes;
using PlotControl = Iocomp.Instrumentation.Plotting.Plot;

namespace HMIExample
{
    /// <summary>
    /// The host's part for HMI's helpers: reads the PCID code, tries two licence codes, and scales
    /// and resets a plot through PlotProperty.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Console.WriteLine("PCID code: " + License.GetPCIDCode());
            Console.WriteLine("SetLicenseCode(\"01234\") = " + License.SetLicenseCode("01234"));
            Console.WriteLine("SetLicenseCode(\"0123456789\") = " + License.SetLicenseCode("0123456789"));

            PlotControl plot = new PlotControl();
            plot.XAxes.Add(new PlotXAxis());
            plot.YAxes.Add(new PlotYAxis());
            plot.Channels.Add(new PlotChannelTrace());
            plot.Channels[0].AddXY(DateTime.Now, 42);

            // Min is set first so the next print shows whether SetScaleMax keeps an existing
            // minimum of 20.
            plot.YAxes[0].ScaleRange.Min = 20;
            global::Plot.PlotProperty.SetScaleMax(ref plot, 100);
            Print("SetScaleMax(100) with min 20", plot.YAxes[0]);
            global::Plot.PlotProperty.SetScaleMin(ref plot, 40);
            Print("SetScaleMin(40)", plot.YAxes[0]);
            global::Plot.PlotProperty.SetScaleLowerLimit(ref plot, 0);
            global::Plot.PlotProperty.SetScaleUpperLimit(ref plot, 150);
            Console.WriteLine("Y limits: lower " + plot.YAxes[0].ScaleRange.LimitMinLowerValue + ", upper " + plot.YAxes[0].ScaleRange.LimitMaxUpperValue);
            global::Plot.PlotProperty.SetTimeSpan(ref plot, 60);
            global::Plot.PlotProperty.SetCurrentTime(ref plot, 3600);
            Print("SetTimeSpan(60), SetCurrentTime(3600)", plot.XAxes[0]);

            // Only one AddXY call was made, so this compares Reset against a channel of one point.
            Console.WriteLine("points before Reset: " + plot.Channels[0].Points.Count);
            global::Plot.PlotProperty.Reset(ref plot);
            Console.WriteLine("points after Reset: " + plot.Channels[0].Points.Count);
        }

        static void Print(string what, PlotAxis axis)
        {
            Console.WriteLine(what + ": min " + axis.ScaleRange.Min + ", max " + axis.ScaleRange.Max + ", span " + axis.Span);
        }
    }
}
