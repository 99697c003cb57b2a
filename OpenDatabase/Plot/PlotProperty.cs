/*
 * Static helpers that adjust the first Y axis and first X axis of an Iocomp plot; each amplitude
 * bound is set as a span measured from the other end's current value.
 */
using System;
using System.Data.SqlServerCe;
using Iocomp.Instrumentation.Plotting;
using Iocomp.Classes;

namespace Plot
{
    class PlotProperty
    {

        #region Scaling

        #region Amplitude Scaling

        /// <summary>
        /// Keeps the current minimum and sets the span to reach the new maximum, e.g. min 0 and
        /// dScaleMax 50 give span 50.
        /// </summary>
        public static void SetScaleMax(ref Iocomp.Instrumentation.Plotting.Plot plot, double dScaleMax)
        {
            double dScaleMin = plot.YAxes[0].ScaleRange.Min;
            plot.YAxes[0].Span = dScaleMax - dScaleMin;
        }

        public static void SetScaleMin(ref Iocomp.Instrumentation.Plotting.Plot plot, double dScaleMin)
        {
            // Max is read before Min changes, so the span uses the old top: max 10 and dScaleMin 2
            // give span 8.
            double dScaleMax = plot.YAxes[0].ScaleRange.Max;
            plot.YAxes[0].Span = dScaleMax - dScaleMin;
            plot.YAxes[0].ScaleRange.Min = dScaleMin;
        }

        #endregion
        #region Time Domain Scaling
        
        public static void SetTimeSpan(ref Iocomp.Instrumentation.Plotting.Plot plot, double dSpan)
        {
            plot.XAxes[0].ScaleRange.Span = dSpan;
        }

        public static void SetCurrentTime(ref Iocomp.Instrumentation.Plotting.Plot plot, double dCurrentTime)
        {
            // The window's width comes separately from SetTimeSpan.
            plot.XAxes[0].ScaleRange.Min = dCurrentTime;
        }

        #endregion

        #endregion
        #region Upper and Lower Limit

        public static void SetScaleLowerLimit(ref Iocomp.Instrumentation.Plotting.Plot plot, double dLowerLimit)
        {
            // Only the first Y axis is affected.
            plot.YAxes[0].ScaleRange.LimitMinLowerValue = dLowerLimit;
        }

        public static void SetScaleUpperLimit(ref Iocomp.Instrumentation.Plotting.Plot plot, double dUpperLimit)
        {
            plot.YAxes[0].ScaleRange.LimitMaxUpperValue = dUpperLimit;
        }

        #endregion
    }
}
