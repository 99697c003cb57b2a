using System.Windows.Forms;
using Iocomp.Classes;

namespace DatabaseReport
{
    /// <summary>The trend of a query: one plot filling the window, with one X and one Y axis.</summary>
    public class frmTrend : Form
    {
        public Iocomp.Instrumentation.Plotting.Plot plotMain;

        public frmTrend()
        {
            plotMain = new Iocomp.Instrumentation.Plotting.Plot();
            plotMain.Dock = DockStyle.Fill;
            plotMain.XAxes.Add(new PlotXAxis());
            plotMain.YAxes.Add(new PlotYAxis());
            ClientSize = new System.Drawing.Size(640, 400);
            Controls.Add(plotMain);
        }
    }
}
