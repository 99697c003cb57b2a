// Stand-in for the Iocomp plotting control (a renderer, not served here): a plain control that
// keeps its channels and axes and draws each channel's points as lines. Only the members the
// project calls are here.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Iocomp.Classes;

namespace Iocomp.Instrumentation.Plotting
{
    public class Plot : Control
    {
        public List<PlotXAxis> XAxes { get; } = new List<PlotXAxis>();
        public List<PlotYAxis> YAxes { get; } = new List<PlotYAxis>();
        public List<PlotChannelTrace> Channels { get; } = new List<PlotChannelTrace>();
        public List<PlotDataCursorXY> DataCursors { get; } = new List<PlotDataCursorXY>();
        public List<PlotDataView> DataViews { get; } = new List<PlotDataView>();
        public List<PlotLabelBasic> Labels { get; } = new List<PlotLabelBasic>();
        public List<PlotLegendBasic> Legends { get; } = new List<PlotLegendBasic>();
        public double UpdateFrameRate { get; set; }

        public Plot()
        {
            DoubleBuffered = true;
            BackColor = Color.Black;
        }

        public void LoadingBegin() { }

        public void LoadingEnd() { }

        public void ClearAllData()
        {
            foreach (PlotChannelTrace channel in Channels)
                channel.Points.Clear();
            Invalidate();
        }

        /// <summary>
        /// Draws each channel over the first X and Y axes' ranges; when the newest point lies past
        /// the X axis' end, the X range ends at it instead (the axis tracks the data).
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            if (XAxes.Count == 0 || YAxes.Count == 0 || Width < 2 || Height < 2)
                return;
            double xMin = XAxes[0].ScaleRange.Min, xSpan = XAxes[0].ScaleRange.Span;
            double yMin = YAxes[0].ScaleRange.Min, ySpan = YAxes[0].ScaleRange.Span;
            if (xSpan <= 0 || ySpan <= 0)
                return;
            double newest = double.MinValue;
            foreach (PlotChannelTrace channel in Channels)
                foreach (KeyValuePair<double, double> point in channel.Points)
                    newest = Math.Max(newest, point.Key);
            if (newest > xMin + xSpan)
                xMin = newest - xSpan;
            foreach (PlotChannelTrace channel in Channels)
            {
                if (channel.Points.Count < 2)
                    continue;
                PointF[] screen = channel.Points.ConvertAll(p => new PointF(
                    (float)((p.Key - xMin) / xSpan * (Width - 1)),
                    (float)((1 - (p.Value - yMin) / ySpan) * (Height - 1)))).ToArray();
                using (System.Drawing.Pen pen = new System.Drawing.Pen(channel.Color))
                    e.Graphics.DrawLines(pen, screen);
            }
        }
    }
}

namespace Iocomp.Classes
{
    public class PlotObject
    {
        public string Name { get; set; }
        public string TitleText { get; set; }
        public int DockOrder { get; set; }
    }

    public class ScaleRange
    {
        public double Min { get; set; }
        public double Span { get; set; } = 100;
        public double Max { get { return Min + Span; } }
        public double LimitMinLowerValue { get; set; }
        public double LimitMaxUpperValue { get; set; }
    }

    public class TextFormatting
    {
        public string DateTimeFormat { get; set; }
    }

    public class ScaleDisplay
    {
        public TextFormatting TextFormatting { get; } = new TextFormatting();
    }

    public class Title
    {
        public string Text { get; set; }
    }

    public class PlotAxis : PlotObject
    {
        public ScaleRange ScaleRange { get; } = new ScaleRange();
        public ScaleDisplay ScaleDisplay { get; } = new ScaleDisplay();
        public Title Title { get; } = new Title();
        public Color Color { get; set; }

        public double Span
        {
            get { return ScaleRange.Span; }
            set { ScaleRange.Span = value; }
        }
    }

    public class PlotXAxis : PlotAxis
    {
    }

    public class PlotYAxis : PlotAxis
    {
    }

    public class PlotChannelTrace : PlotObject
    {
        public Color Color { get; set; } = Color.Yellow;

        /// <summary>The points (X, Y); the X of a date is its OLE Automation date (days).</summary>
        public List<KeyValuePair<double, double>> Points { get; } = new List<KeyValuePair<double, double>>();

        public void AddXY(DateTime x, double y)
        {
            Points.Add(new KeyValuePair<double, double>(x.ToOADate(), y));
        }
    }

    public class Pen
    {
        public Color Color { get; set; }
    }

    public class Fill
    {
        public Pen Pen { get; } = new Pen();
    }

    public class Hint
    {
        public Fill Fill { get; } = new Fill();
    }

    public class PlotDataCursorXY : PlotObject
    {
        public Hint Hint { get; } = new Hint();
    }

    public class PlotDataView : PlotObject
    {
    }

    public class PlotLabelBasic : PlotObject
    {
    }

    public class PlotLegendBasic : PlotObject
    {
    }
}
