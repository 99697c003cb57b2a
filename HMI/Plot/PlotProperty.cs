/*
 * Static helpers adjust the first Y and first X axis of an Iocomp plot: the Y range through its
 * span and minimum, the X window through its minimum and span, plus the Y limits and clearing
 * data.
 */
using System;
namespace Plot
{
    using Iocomp.Instrumentation.Plotting;

    class PlotProperty
    {
        public static void SetScaleMax(ref Plot plot, double dScaleMax)
        {        
            double dScaleMin = plot.YAxes[0].ScaleRange.Min;
            // The span is the new maximum minus the current minimum, e.g. minimum 10 and maximum
            // 110 give span 100.
            plot.YAxes[0].Span = dScaleMax - dScaleMin;
        }

        public static void SetScaleMin(ref Plot plot, double dScaleMin)
        {
            
            double dScaleMax = plot.YAxes[0].ScaleRange.Max;
            // The maximum is read before the minimum changes, so maximum 100 and new minimum 20
            // give span 80.
            plot.YAxes[0].Span = dScaleMax - dScaleMin;
            plot.YAxes[0].ScaleRange.Min = dScaleMin;
        }

        public static void SetTimeSpan(ref Plot plot, double dSpan)
        {
            plot.XAxes[0].ScaleRange.Span = dSpan;
        }

        public static void SetCurrentTime(ref Plot plot, double dCurrentTime)
        {
            plot.XAxes[0].ScaleRange.Min = dCurrentTime;
        }

        public static void SetScaleLowerLimit(ref Plot plot, double dLowerLimit)
        {
            plot.YAxes[0].ScaleRange.LimitMinLowerValue = dLowerLimit;
        }

        public static void SetScaleUpperLimit(ref Plot plot, double dUpperLimit)
        {
            plot.YAxes[0].ScaleRange.LimitMaxUpperValue = dUpperLimit;
        }

        public static void Reset(ref Plot plot)
        {
            plot.ClearAllData();
        }
    }
}
