/*
 * Starts Water Break, one copy at a time. A second start asks the running copy to open through a
 * named event, and --quit asks it to quit. --test <folder> starts an isolated copy for tests and
 * tries: its store lives in that folder, its events have names of their own, and sign-in launch is
 * left alone.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;

namespace WaterBreak {
    internal static class Program {
        internal static bool Isolated; internal static EventWaitHandle QuitEvent, OpenEvent;
        [STAThread]
        static int Main(string[] args) {
            int test = Array.IndexOf(args, "--test"); Isolated = test >= 0 && test + 1 < args.Length;
            string folder = Isolated ? Path.GetFullPath(args[test + 1]) : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WaterBreak"), name = Isolated ? "WaterBreakKit.Test." : "WaterBreakKit.";
            bool first; QuitEvent = new EventWaitHandle(false, EventResetMode.AutoReset, name + "Quit"); OpenEvent = new EventWaitHandle(false, EventResetMode.AutoReset, name + "Open", out first);
            // Only a running copy reads the events, so with none running --quit just ends.
            if (Array.IndexOf(args, "--quit") >= 0) { if (!first) QuitEvent.Set(); return 0; }
            if (!first) { OpenEvent.Set(); return 0; }
            Application.EnableVisualStyles(); Application.Run(new Widget(new Store(folder)));
            return 0;
        }
    }
}
