/*
 * Sign-in launch: the WaterBreakKit value under the per-user Run key, which the uninstaller deletes,
 * pointing at the running executable.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace WaterBreak {
    internal static class Startup {
        const string RunKey = @"Software\Microsoft\Windows\CurrentVersion\Run", Name = "WaterBreakKit";
        internal static bool Enabled { get { using (RegistryKey key = Registry.CurrentUser.OpenSubKey(RunKey)) return key != null && key.GetValue(Name) != null; } }
        internal static void Set(bool enabled) {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RunKey)) { if (enabled) key.SetValue(Name, "\"" + Application.ExecutablePath + "\""); else key.DeleteValue(Name, false); }
        }
    }
}
