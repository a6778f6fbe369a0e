using System;
using System.Drawing;
using System.Windows.Forms;

namespace AlnoZa.Controls
{
    /// <summary>
    /// Shows how much of a DVD (4.7 GB, marked) and of a dual-layer DVD (8.5 GB, the full bar) a
    /// size in bytes fills: green on a DVD, orange on a DVD DL only, red beyond.
    /// </summary>
    public class DiscSizeBar : Control
    {
        public const float DvdSize = 4.7e9f;
        public const float DvdDlSize = 8.5e9f;
        private readonly bool showPercent;
        private float value;

        public DiscSizeBar(bool showPercent)
        {
            this.showPercent = showPercent;
            Size = new Size(700, 14);
            DoubleBuffered = true;
        }

        public float Value
        {
            get { return value; }
            set
            {
                this.value = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            var bounds = new Rectangle(0, 0, Width - 1, Height - 1);
            float scale = bounds.Width / DvdDlSize;
            var brush = value <= DvdSize ? Brushes.LimeGreen : value <= DvdDlSize ? Brushes.Orange : Brushes.Red;
            e.Graphics.FillRectangle(brush, 0, 0, Math.Min(bounds.Width, value * scale), Height);
            e.Graphics.DrawLine(Pens.Black, DvdSize * scale, 0, DvdSize * scale, Height);
            e.Graphics.DrawRectangle(Pens.Black, bounds);
            if (showPercent)
                TextRenderer.DrawText(e.Graphics, string.Format("{0:0}%", 100 * value / DvdSize), Font, bounds, ForeColor);
        }
    }
}
