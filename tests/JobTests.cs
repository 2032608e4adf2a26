// One test a job, through the windows and the setup program as they are joined in use; they need a
// display (Xvfb) and, for the setup, mono on the PATH.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using WaterBreak;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests {
    /// <summary>
    /// Folder the test assembly runs from. RunSetup starts the setup program from here, and the
    /// install test compares the installed WaterBreakKit.exe against the copy beside it.
    /// </summary>
    static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;

    static JobTests() {
        // What Program.Main sets up for a copy started with --test.
        Program.Isolated = true;
        // Both events are auto-reset, so each Set releases one wait and then clears itself. The
        // same instances serve every test, and the assembly-wide ban on parallel tests keeps two
        // tests from signalling them at once.
        Program.QuitEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
        Program.OpenEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
    }

    internal static string TempFolder() {
        // Each call makes a new folder named with a 32-digit hex GUID, so no two tests read or
        // write the same saved data. RuleTests uses it as well.
        string folder = Path.Combine(Path.GetTempPath(), "waterbreak-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }

    static IEnumerable<Control> All(Control parent) {
        // Walks the tree depth first, yielding each child before that child's own descendants, so
        // Find reaches controls nested in panels at any depth.
        foreach (Control child in parent.Controls) {
            yield return child;
            foreach (Control inner in All(child)) yield return inner;
        }
    }

    static T Find<T>(Control parent, string name) where T : Control {
        // Matching on AccessibleName as well as Text reaches controls with no visible text, such
        // as the date picker. First throws when nothing matches, so a missing control fails the
        // test at this call.
        return All(parent).OfType<T>().First(c => c.Text == name || c.AccessibleName == name);
    }

    static int RunSetup(string mode, string folder) {
        // The folder is quoted so a temp path with spaces stays one argument. WorkingDirectory
        // lets the relative setup name resolve inside Output.
        var start = new ProcessStartInfo("mono", "WaterBreakKitSetup.exe " + mode + " \"" + folder + "\"") { UseShellExecute = false, WorkingDirectory = Output };
        using (Process setup = Process.Start(start)) {
            // Blocks until setup ends. Callers check only the exit code, and 0 means success in
            // both modes.
            setup.WaitForExit();
            return setup.ExitCode;
        }
    }

    [Fact]
    public void SetupInstallsIntoATestFolderAndRemovesIt() {
        // The Kit subfolder does not exist yet, so the install has to create it.
        string folder = Path.Combine(TempFolder(), "Kit");
        Assert.Equal(0, RunSetup("--test-install", folder));
        foreach (string file in new[] { "WaterBreakKit.exe.config", "LICENSE.txt", "THIRD-PARTY-NOTICES.txt", "Uninstall.exe", ".waterbreak-test" })
            Assert.True(File.Exists(Path.Combine(folder, file)), file);
        // The installed program must be byte for byte the one that was built.
        Assert.Equal(File.ReadAllBytes(Path.Combine(Output, "WaterBreakKit.exe")), File.ReadAllBytes(Path.Combine(folder, "WaterBreakKit.exe")));
        Assert.Equal(0, RunSetup("--test-remove", folder));
        // Removal deletes the Kit folder itself, while its temp parent stays.
        Assert.False(Directory.Exists(folder));
    }

    [Fact]
    public void WizardStartsWithWhatTheControlsShow() {
        // With true as the third argument, AcceptButton moves through steps before it saves, as
        // the three clicks below show.
        using (var window = new SettingsWindow(new Preferences(), null, true, delegate { })) {
            window.Show();
            Find<ComboBox>(window, "Reminder frequency").SelectedItem = "30 minutes";
            // Two clicks pass the later steps and reach the closing summary, which must repeat the
            // 30 minutes picked here.
            window.AcceptButton.PerformClick();
            window.AcceptButton.PerformClick();
            Assert.NotNull(Find<Label>(window, "You're all set. Your next sip is in 30 minutes."));
            window.AcceptButton.PerformClick();
            Assert.True(window.Saved);
            Preferences result = window.Result;
            // Start and End count minutes after midnight, as 22 * 60 in RuleTests shows, so 540
            // and 1020 are 9:00 and 17:00. X at int.MinValue means no glass position has been
            // saved yet, which the quit test relies on.
            Assert.Equal(new object[] { 30, 62, 540, 1020, false, "Compact", 10, true, true, true, true, int.MinValue },
                new object[] { result.Interval, result.Days, result.Start, result.End, result.AllDay, result.Size, result.Snooze, result.Sound, result.AlwaysOnTop, result.TrackCount, result.Onboarded, result.X });
        }
    }

    [Fact]
    public void WizardKeepsTheScheduleStepWithNoDayChosen() {
        using (var window = new SettingsWindow(new Preferences(), null, true, delegate { })) {
            window.Show();
            // The first click reaches the schedule step, whose heading the last check looks for.
            window.AcceptButton.PerformClick();
            // Clearing all seven day boxes leaves an empty week, which the next click must refuse.
            foreach (string day in new[] { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" }) Find<CheckBox>(window, day).Checked = false;
            window.AcceptButton.PerformClick();
            // The window stays on the schedule step and shows an error instead of moving on, and
            // nothing is saved.
            Assert.NotNull(Find<Label>(window, "Choose at least one day."));
            Assert.NotNull(Find<Label>(window, "When should we remind you?"));
            Assert.False(window.Saved);
        }
    }

    [Fact]
    public void SettingsRefusesAPastPauseAndKeepsAFutureOne() {
        // With false as the third argument, a single AcceptButton click saves, as below.
        using (var window = new SettingsWindow(new Preferences { Onboarded = true }, null, false, delegate { })) {
            window.Show();
            Find<CheckBox>(window, "Pause until").Checked = true;
            DateTimePicker pause = Find<DateTimePicker>(window, "Pause until date and time");
            // An hour ago is always past, so the save must be refused with the message checked
            // next.
            pause.Value = DateTime.Now.AddHours(-1);
            window.AcceptButton.PerformClick();
            Assert.False(window.Saved);
            Assert.NotNull(Find<Label>(window, "Choose a future time to pause until."));
            // Nine o'clock tomorrow, local time, is in the future whenever the test runs.
            DateTime until = DateTime.Today.AddDays(1).AddHours(9);
            pause.Value = until;
            window.AcceptButton.PerformClick();
            Assert.True(window.Saved);
            // until is a local DateTime, so it is converted to UTC to match PauseUntil's UTC
            // value.
            Assert.Equal(until.ToUniversalTime(), window.PauseUntil.Value.UtcDateTime);
        }
    }

    /// <summary>
    /// Runs the message loop, and with it the widget's one-second pulse, until done or three seconds.
    /// </summary>
    static void Pump(Func<bool> done) {
        // 60 rounds of 50 ms make the three seconds. DoEvents handles pending messages, timer
        // ticks among them. Nothing is raised on timeout, so callers assert the condition
        // afterwards.
        for (int i = 0; i < 60 && !done(); i++) { Application.DoEvents(); Thread.Sleep(50); }
    }

    /// <summary>
    /// Asks the widget to open as a second start does, and waits for its one-second pulse.
    /// </summary>
    static void Open(Widget widget) {
        Program.OpenEvent.Set();
        Pump(() => Find<Button>(widget, "I drank").Visible);
    }

    /// <summary>
    /// A folder with saved data that is onboarded, all day on every day, and due at the time given.
    /// </summary>
    static string SavedFolder(DateTimeOffset due) {
        string folder = TempFolder();
        var data = new StoredData();
        // All-day hours on every day give Schedule.Current a session at any moment. The saved
        // Session is then set, and only the given due time decides whether a reminder is pending.
        data.Preferences.Onboarded = true; data.Preferences.AllDay = true; data.Preferences.Days = 127;
        data.State.Session = Schedule.Current(data.Preferences, DateTimeOffset.UtcNow, TimeZoneInfo.Local); data.State.Due = due;
        // Writes the file that the widget's own Store later reads from the same folder.
        new Store(folder).Save(data);
        return folder;
    }

    [Fact]
    public void CardCountsADrinkSavesItAndUndoesIt() {
        // now is taken before the widget starts, so it bounds the later due time from below. A due
        // time five minutes out keeps the reminder from opening the card by itself.
        DateTimeOffset now = DateTimeOffset.UtcNow, due = now.AddMinutes(5);
        string folder = SavedFolder(due);
        var widget = new Widget(new Store(folder));
        // Quit and Dispose run in finally even when an assertion fails, so no widget outlives the
        // test.
        try {
            widget.Show();
            Open(widget);
            Find<Button>(widget, "I drank").PerformClick();
            StoredData saved = new Store(folder).Load();
            Assert.Equal(1, saved.Counter.Count);
            // A drink starts a fresh interval, 45 minutes by default as RuleTests shows, so the
            // next due time is no earlier than now plus 45.
            Assert.True(saved.State.Due >= now.AddMinutes(45));
            // The card is opened again to reach its Undo button.
            Open(widget);
            Find<Button>(widget, "Undo").PerformClick();
            saved = new Store(folder).Load();
            Assert.Equal(0, saved.Counter.Count);
            // Undo brings back both the count and the exact due time saved before the drink.
            Assert.Equal(due, saved.State.Due);
        } finally { widget.Quit(); widget.Dispose(); }
    }

    [Fact]
    public void ReminderOpensTheCardOnceForADueTime() {
        // The reminder was due a minute ago, so the widget's own pulse opens the card without
        // OpenEvent.
        string folder = SavedFolder(DateTimeOffset.UtcNow.AddMinutes(-1));
        var widget = new Widget(new Store(folder));
        try {
            widget.Show();
            Button drink = Find<Button>(widget, "I drank");
            Pump(() => drink.Visible);
            Assert.True(drink.Visible);
            Find<Button>(widget, "Minimize").PerformClick();
            // The condition stays false, so this wait runs the full three seconds, several pulses.
            // The card must stay hidden because it already opened once for this due time.
            Pump(() => drink.Visible);
            Assert.False(drink.Visible);
        } finally { widget.Quit(); widget.Dispose(); }
    }

    [Fact]
    public void TrayMenuPausesForAnHourAndResumes() {
        string folder = SavedFolder(DateTimeOffset.UtcNow.AddMinutes(5));
        var widget = new Widget(new Store(folder));
        try {
            widget.Show();
            Open(widget);
            // The tray icon is a private field reached by reflection, so renaming it makes this
            // line throw.
            var tray = (NotifyIcon)typeof(Widget).GetField("tray", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(widget);
            ToolStripItem[] items = tray.ContextMenuStrip.Items.Cast<ToolStripItem>().ToArray();
            items.First(item => item.Text == "Pause for one hour").PerformClick();
            // now is read after the click, so the pause end is checked to within a minute either
            // side of one hour.
            DateTimeOffset now = DateTimeOffset.UtcNow;
            StoredData saved = new Store(folder).Load();
            Assert.InRange(saved.State.PausedUntil.Value, now.AddMinutes(59), now.AddMinutes(61));
            // Pausing also closes the open card.
            Assert.False(Find<Button>(widget, "I drank").Visible);
            items.First(item => item.Text == "Resume reminders").PerformClick();
            saved = new Store(folder).Load();
            Assert.Null(saved.State.PausedUntil);
            // Resuming starts a fresh 45-minute interval from the resume time, checked to within a
            // minute.
            Assert.InRange(saved.State.Due.Value, now.AddMinutes(44), now.AddMinutes(46));
        } finally { widget.Quit(); widget.Dispose(); }
    }

    [Fact]
    public void QuitEventClosesTheWidgetAndSavesTheGlassPosition() {
        string folder = SavedFolder(DateTimeOffset.UtcNow.AddMinutes(5));
        var widget = new Widget(new Store(folder));
        // finally only calls Dispose, because the widget has already quit by then, and a second
        // Dispose does nothing.
        try {
            widget.Show();
            // On its pulse the widget closes and disposes itself, which Pump waits for.
            Program.QuitEvent.Set();
            Pump(() => widget.IsDisposed);
            Assert.True(widget.IsDisposed);
            // Closing stores the glass position, so X no longer holds int.MinValue.
            Assert.NotEqual(int.MinValue, new Store(folder).Load().Preferences.X);
        } finally { widget.Dispose(); }
    }
}
