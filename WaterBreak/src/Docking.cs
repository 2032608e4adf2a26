/*
 * Where a dropped window docks: against the closest edge of its monitor's work area, inside that
 * area with the margin on every side.
 */
using System;
using System.Drawing;

namespace WaterBreak {
    internal static class Docking {
        /// <summary>
        /// At area right 1920 with margin 10, a 42-wide glass nearest the right edge goes to x =
        /// 1868; the other coordinate is only kept inside the area.
        /// </summary>
        internal static Point Snap(Rectangle bounds, Rectangle area, int margin) {
            int left = area.Left + margin, top = area.Top + margin, right = area.Right - bounds.Width - margin, bottom = area.Bottom - bounds.Height - margin;
            int x = Math.Max(left, Math.Min(bounds.X, right)), y = Math.Max(top, Math.Min(bounds.Y, bottom));
            int toLeft = Math.Abs(bounds.Left - area.Left), toRight = Math.Abs(area.Right - bounds.Right), toTop = Math.Abs(bounds.Top - area.Top), toBottom = Math.Abs(area.Bottom - bounds.Bottom);
            int nearest = Math.Min(Math.Min(toLeft, toRight), Math.Min(toTop, toBottom));
            if (nearest == toLeft) x = left; else if (nearest == toRight) x = right; else if (nearest == toTop) y = top; else y = bottom;
            return new Point(x, y);
        }
    }
}
