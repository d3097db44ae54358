using System.Drawing;
using System.Windows.Forms;

namespace WaterSim
{
    /// <summary>
    /// The window that hosts the simulation: mRenderPanel fills it and is the surface the
    /// device presents into.
    /// </summary>
    public class WaterWindow : Form
    {
        public Panel mRenderPanel;

        public WaterWindow()
        {
            mRenderPanel = new Panel();
            mRenderPanel.Dock = DockStyle.Fill;
            Controls.Add(mRenderPanel);

            Text = "WaterSim";
            ClientSize = new Size(800, 600);
        }
    }
}
