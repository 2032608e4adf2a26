/*
 * Owner-drawn button that paints its own rounded background, then either centred text or a stroked
 * icon, then a focus rectangle. The constructor turns on user painting. Mouse enter and leave set
 * the hover flag and repaint. OnPaint picks the background and foreground colours from Enabled,
 * Primary and hover. A null Glyph draws Text, "subtract" and "collapse" draw their shapes, and any
 * other value draws the gear.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WaterBreak
{
    internal sealed class SoftButton : Button
    {
        public string Glyph;
        public bool Primary;
        private bool hover;

        public SoftButton(string text, bool primary)
        {
            this.Text = text;
            Primary = primary;
            this.FlatStyle = FlatStyle.Flat;
            this.FlatAppearance.BorderSize = 0;
            this.Cursor = Cursors.Hand;
            this.BackColor = Art.Paper;
            this.ForeColor = Art.Ink;
            // UserPaint hands all drawing to OnPaint, and double buffering stops the hover
            // repaints from flickering.
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
        }
        /// <summary>
        /// Invalidate is needed so the hover shade appears at once rather than on the next
        /// unrelated repaint.
        /// </summary>
        protected override void OnMouseEnter(EventArgs e) { hover = true; this.Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { hover = false; this.Invalidate(); base.OnMouseLeave(e); }
        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            // Clearing to Art.Paper fills the corners that lie outside the rounded path.
            g.Clear(Art.Paper);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            Color back = !this.Enabled ? Color.FromArgb(234, 235, 233) :
                Primary ? (hover ? Color.FromArgb(49, 114, 143) : Color.FromArgb(49, 123, 155)) :
                (hover ? Color.FromArgb(215, 233, 241) : Art.Pale);
            // The inset rectangle keeps the antialiased edge inside the control. The radius is 12
            // px scaled by DPI and capped at a third of the height: at 144 DPI it is 18, but a 36
            // px tall button caps it at 12.
            using (var p = Art.Round(new RectangleF(1, 1, this.Width - 3, this.Height - 3), Math.Min(12 * Native.Dpi(this), this.Height / 3)))
            using (var b = new SolidBrush(back))
                g.FillPath(b, p);
            Color fore = !this.Enabled ? Color.FromArgb(136, 145, 148) : Primary ? Color.White : Art.Ink;
            if (Glyph == null)
            {
                TextRenderer.DrawText(g, this.Text, this.Font, this.ClientRectangle, fore,
                    TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
            }
            else
            {
                float cx = this.Width / 2f;
                float cy = this.Height / 2f;
                // The icon size follows the shorter side: a 40×30 button gives r = 6.6.
                float r = Math.Min(this.Width, this.Height) * 0.22f;
                // Stroke width is 1.6 per DPI scale but never below 1.5, so it is 1.6 at 96 DPI and 3.2
                // at 192 DPI.
                using (Pen pen = new Pen(fore, Math.Max(1.5f, Native.Dpi(this) * 1.6f)))
                {
                    pen.StartCap = pen.EndCap = LineCap.Round;
                    if (Glyph == "subtract")
                    {
                        g.DrawLine(pen, cx - r, cy, cx + r, cy);
                    }
                    else if (Glyph == "collapse")
                    {
                        // The middle point sits below centre, so the chevron points down.
                        g.DrawLines(pen, new PointF[] { new PointF(cx - r, cy - r * .35f), new PointF(cx, cy + r * .55f), new PointF(cx + r, cy - r * .35f) });
                    }
                    else
                    {
                        // Eight teeth at 45° steps run from 0.8r to 1.14r, outside a 0.75r ring
                        // with a 0.24r hub.
                        for (int i = 0; i < 8; i++)
                        {
                            double angle = i * Math.PI / 4;
                            g.DrawLine(pen, cx + (float)Math.Cos(angle) * r * .8f, cy + (float)Math.Sin(angle) * r * .8f, cx + (float)Math.Cos(angle) * r * 1.14f, cy + (float)Math.Sin(angle) * r * 1.14f);
                        }
                        g.DrawEllipse(pen, cx - r * .75f, cy - r * .75f, r * 1.5f, r * 1.5f);
                        g.DrawEllipse(pen, cx - r * .24f, cy - r * .24f, r * .48f, r * .48f);
                    }
                }
            }
            if (this.Focused && this.ShowFocusCues)
            {
                ControlPaint.DrawFocusRectangle(g, Rectangle.Inflate(this.ClientRectangle, -5, -5), fore, back);
            }
        }
    }
}
