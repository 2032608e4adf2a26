/*
 * The Windows calls that the two windows make, into user32. Off Windows they reach the stand-in
 * built from stubs/user32.c.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace WaterBreak {
    internal static class Native {
        /// <summary>
        /// SPI_GETCLIENTAREAANIMATION reads Windows' "Show animations in Windows" setting.
        /// </summary>
        const uint SPI_GETCLIENTAREAANIMATION = 0x1042;
        [DllImport("user32.dll")] static extern uint GetDpiForWindow(IntPtr window);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern bool SystemParametersInfo(uint action, uint parameter, out bool value, uint update);
        [DllImport("user32.dll")] internal static extern bool ReleaseCapture();
        [DllImport("user32.dll", CharSet = CharSet.Unicode)] internal static extern IntPtr SendMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);
        /// <summary>
        /// The window's DPI as a scale: 1 at 96 DPI, 1.5 at 144. It creates the handle if needed.
        /// </summary>
        internal static float Dpi(Control control) { return GetDpiForWindow(control.Handle) / 96f; }
        internal static bool MotionAllowed() { bool on; return SystemParametersInfo(SPI_GETCLIENTAREAANIMATION, 0, out on, 0) && on; }
    }
}
