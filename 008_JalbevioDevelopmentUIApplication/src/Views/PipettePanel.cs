using System;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

namespace Jalbevio.Development.UIApplication
{
    /// <summary>
    /// The pipette panel (IPipetteViewModel): the setup rows of the running mode and beside them
    /// the tip, drawn as a column filled from its opening at the bottom. The part taken in last
    /// is lowest: second liquid, then air, then the first liquid; the display volume is below.
    /// </summary>
    public class PipettePanel : SetupListPanel, IPipetteViewModel
    {
        private TipView _tip;

        public PipettePanel(MainWindow owner) : base(owner, 420)
        {
            _tip = new TipView();
            _tip.Dock = DockStyle.Right;
            _tip.Width = 120;
            Controls.Add(_tip);
            // Docked after the title row and before the rows, so it sits beside the rows only.
            Controls.SetChildIndex(_tip, 1);
            TipReset();
            DispVolume = "";
        }

        public string DispVolume { get { return _tip.DispVolume; } set { _tip.DispVolume = value; _tip.Invalidate(); } }
        public string TipFillPct { get { return _tip.FillPct; } set { _tip.FillPct = value; _tip.Invalidate(); } }
        public string TipAirPct { get { return _tip.AirPct; } set { _tip.AirPct = value; _tip.Invalidate(); } }
        public string TipSecondPct { get { return _tip.SecondPct; } set { _tip.SecondPct = value; _tip.Invalidate(); } }

        public void TipReset()
        {
            TipFillPct = "0";
            TipAirPct = "0";
            TipSecondPct = "0";
        }

        private class TipView : Control
        {
            public string DispVolume = "";
            public string FillPct = "0";
            public string AirPct = "0";
            public string SecondPct = "0";

            public TipView()
            {
                DoubleBuffered = true;
                BackColor = Color.White;
            }

            private static double Percent(string text)
            {
                double value;
                if (text == null || !double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value))
                    return 0;
                return Math.Max(0, Math.Min(100, value));
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                base.OnPaint(e);
                Rectangle tube = new Rectangle(30, 20, 60, Height - 80);
                Graphics g = e.Graphics;
                int fill = (int)(tube.Height * Percent(FillPct) / 100);
                int air = (int)(tube.Height * Percent(AirPct) / 100);
                int second = (int)(tube.Height * Percent(SecondPct) / 100);
                using (Brush liquid = new SolidBrush(Color.CornflowerBlue))
                using (Brush gas = new SolidBrush(Color.Gainsboro))
                using (Brush other = new SolidBrush(Color.MediumPurple))
                {
                    g.FillRectangle(liquid, tube.X, tube.Bottom - fill, tube.Width, fill);
                    g.FillRectangle(gas, tube.X, tube.Bottom - air, tube.Width, air);
                    g.FillRectangle(other, tube.X, tube.Bottom - second, tube.Width, second);
                }
                g.DrawRectangle(Pens.Black, tube);
                TextRenderer.DrawText(g, DispVolume, Font, new Rectangle(0, tube.Bottom + 8, Width, 40), ForeColor,
                    TextFormatFlags.HorizontalCenter);
            }
        }
    }
}
