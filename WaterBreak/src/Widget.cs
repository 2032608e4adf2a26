/*
 * Runs the floating reminder window: a small glass that expands into a card, a tray icon with its
 * own menu, and a one-second timer that drives the reminder engine. Each user action calls an
 * Engine method, clears the announced due key when timing changed, saves through the Store, then
 * refreshes the text or collapses the card. Pulse is the central loop: it polls the shared quit
 * and open events, advances the engine, saves whenever Tick reports a change and otherwise every
 * thirty seconds, announces each new due time once and retargets the fill animation. The stored
 * position is always that of the collapsed glass.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Microsoft.Win32;

namespace WaterBreak {
    /// <summary>
    /// Keeps one Engine over the Store's loaded data for its whole life; every change goes through
    /// engine methods and then Persist, which writes engine.Data back.
    /// </summary>
    internal sealed class Widget : Form {
        /// <summary>
        /// HT_CAPTION sent with WM_NCLBUTTONDOWN makes a press anywhere on the body start a system
        /// window drag; MA_NOACTIVATE is the reply that keeps a click from activating the window.
        /// </summary>
        const int WM_MOUSEACTIVATE = 0x0021, MA_NOACTIVATE = 3, WM_DPICHANGED = 0x02E0, HT_CAPTION = 2; const uint WM_NCLBUTTONDOWN = 0x00A1;
        readonly Store store; readonly Engine engine; readonly Timer timer = new Timer();
        /// <summary>
        /// The animation timer runs only while the fill tween is active; the stopwatch supplies the
        /// real time between frames, so a late tick advances the tween by the time that actually
        /// passed.
        /// </summary>
        readonly Timer animationTimer = new Timer(); readonly Stopwatch animationClock = new Stopwatch(); readonly FillTween fill = new FillTween();
        readonly NotifyIcon tray = new NotifyIcon(); readonly ToolTip tips = new ToolTip();
        /// <summary>
        /// These control references are replaced on every Rebuild; settings is non-null only while
        /// a settings window is open.
        /// </summary>
        SoftButton drink, snooze, skip, undo, minus; Label heading, detail, footer, counter; SettingsWindow settings;
        /// <summary>
        /// announced holds the UtcTicks of the due time already announced, so a due break expands
        /// the card and sounds once; actions that change timing set it to null. savedAt drives the
        /// periodic save in Pulse.
        /// </summary>
        bool expanded, quitting, motion; float scale = 1f; string announced; DateTimeOffset savedAt;

        internal Widget(Store store) {
            // Ticking once here brings the loaded state up to the current time before anything is
            // drawn.
            this.store = store; engine = new Engine(store.Load(), TimeZoneInfo.Local); engine.Tick(DateTimeOffset.UtcNow);
            // With tracking off the glass shows a fixed 0.55 level; true is the same flag Pulse
            // passes when motion is off, so the glass starts at its level without animating.
            fill.SetTarget(engine.Data.Preferences.TrackCount ? engine.Data.Counter.Fill : 0.55f, true);
            Text = Program.Isolated ? "Water Break (test)" : "Water Break"; Icon = Art.Icon(); BackColor = Art.Paper; ForeColor = Art.Ink;
            // AutoScaleMode is off because every size and font goes through S, which applies DPI
            // and the user size together.
            FormBorderStyle = FormBorderStyle.None; ShowInTaskbar = Program.Isolated; TopMost = engine.Data.Preferences.AlwaysOnTop; AutoScaleMode = AutoScaleMode.None;
            StartPosition = FormStartPosition.Manual; DoubleBuffered = true; AccessibleName = "Water Break floating reminder";
            motion = Native.MotionAllowed(); Preferences p = engine.Data.Preferences;
            // An X of int.MinValue means no saved position; the glass then starts 90 px left of
            // the primary working area's right edge and 200 px below its top.
            Location = p.X == int.MinValue ? new Point(Screen.PrimaryScreen.WorkingArea.Right - 90, Screen.PrimaryScreen.WorkingArea.Top + 200) : new Point(p.X, p.Y);
            Rebuild(false); Snap();
            tray.Icon = Icon; tray.Text = "Water Break"; tray.Visible = true;
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Open Water Break", null, delegate { Expand(); });
            menu.Items.Add("Settings", null, delegate { OpenSettings(); });
            menu.Items.Add("Move to next display", null, delegate { NextMonitor(); });
            // Pausing collapses the card at once, since no reminder can come due for the next
            // hour.
            menu.Items.Add("Pause for one hour", null, delegate { engine.Pause(Now, Now.AddHours(1)); Persist(); Collapse(); });
            // Clearing announced lets a break that is already due be announced again after
            // resuming.
            menu.Items.Add("Resume reminders", null, delegate { engine.Resume(Now); announced = null; Persist(); });
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Quit Water Break", null, delegate { Quit(); });
            tray.ContextMenuStrip = menu; tray.DoubleClick += delegate { Expand(); };
            timer.Interval = 1000; timer.Tick += delegate { Pulse(); }; timer.Start();
            animationTimer.Interval = 16; animationTimer.Tick += delegate { fill.Advance(animationClock.Elapsed.TotalSeconds); animationClock.Restart(); Invalidate(); if (!fill.Active) animationTimer.Stop(); };
            // SystemEvents are static, so these handlers keep the form referenced until
            // OnFormClosing removes them.
            SystemEvents.PowerModeChanged += PowerChanged; SystemEvents.TimeChanged += TimeChanged; SystemEvents.DisplaySettingsChanged += DisplayChanged; SystemEvents.UserPreferenceChanged += PreferenceChanged;
            // Before onboarding, Settings opens first and Pulse returns early, so no reminder
            // fires until the first save.
            Shown += delegate { if (!p.Onboarded) OpenSettings(); Pulse(); };
            MouseDown += DragDown;
        }
        DateTimeOffset Now { get { return DateTimeOffset.UtcNow; } }
        protected override bool ShowWithoutActivation { get { return true; } }
        protected override CreateParams CreateParams { get { CreateParams p = base.CreateParams; p.ExStyle |= 0x02000000; return p; } }
        protected override void WndProc(ref Message m) {
            // While collapsed, a click does not activate the window, so focus stays in the user's
            // application; the expanded card activates normally so its buttons and keys work.
            if (m.Msg == WM_MOUSEACTIVATE && !expanded) { m.Result = new IntPtr(MA_NOACTIVATE); return; }
            base.WndProc(ref m);
            // The rebuild is posted so it runs after the DPI message has been fully handled, with
            // the new DPI and window size in place.
            if (m.Msg == WM_DPICHANGED && IsHandleCreated) BeginInvoke(new Action(delegate { Rebuild(expanded); Snap(); }));
        }
        /// <summary>
        /// Converts design units to pixels; if Native.Dpi gives 1.5 and Size is Comfortable, scale
        /// is 1.68 and S(336) rounds 564.48 to 564.
        /// </summary>
        int S(float v) { return (int)Math.Round(v * scale); }
        Label LabelAt(string text, float x, float y, float w, float h, float size, bool bold, Color color) {
            // Point sizes become pixels (×96/72) before scaling, so 10 pt at scale 1 is about 13.3
            // px. Labels forward MouseDown to DragDown so the card can be dragged by its text.
            Label l = new Label { Text = text, Bounds = new Rectangle(S(x), S(y), S(w), S(h)), Font = new Font("Segoe UI", size * 96f / 72f * scale, bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel), ForeColor = color, BackColor = Art.Paper, AutoSize = false };
            Controls.Add(l); l.MouseDown += DragDown; return l;
        }
        /// <summary>
        /// Any Size value other than Tiny or Comfortable, null included, gives 1.
        /// </summary>
        float UserScale { get { return engine.Data.Preferences.Size == "Tiny" ? 0.94f : engine.Data.Preferences.Size == "Comfortable" ? 1.12f : 1f; } }
        SoftButton ButtonAt(string text, float x, float y, float w, float h, bool primary, Action action) {
            SoftButton b = new SoftButton(text, primary) { Bounds = new Rectangle(S(x), S(y), S(w), S(h)), Font = new Font("Segoe UI", 10f * 96f / 72f * scale, FontStyle.Bold, GraphicsUnit.Pixel), AccessibleName = text };
            b.Click += delegate { action(); }; Controls.Add(b); return b;
        }
        /// <summary>
        /// Recreates every control at the current scale, needed after DPI or size-preference
        /// changes. Card controls are built even when collapsed and only hidden, so SetExpanded can
        /// switch views by visibility alone.
        /// </summary>
        void Rebuild(bool card) {
            SuspendLayout(); expanded = card; scale = Native.Dpi(this) * UserScale;
            // Removing index 0 until empty avoids changing the collection while enumerating it,
            // and each child is disposed.
            while (Controls.Count > 0) { Control c = Controls[0]; Controls.Remove(c); c.Dispose(); }
            ClientSize = card ? new Size(S(336), S(308)) : new Size(S(42), S(50));
            // The window is clipped to a rounded rectangle; the previous Region is disposed only
            // after the new one is assigned.
            using (GraphicsPath round = Art.Round(new RectangleF(0, 0, Width, Height), S(card ? 22 : 12))) { using (Region old = Region) Region = new Region(round); }
            LabelAt("WATER BREAK", 22, 17, 225, 23, 10, true, Art.Ink); LabelAt("A little pause in your day.", 22, 43, 245, 23, 9, false, Art.Muted);
            SoftButton collapse = ButtonAt("Minimize", 286, 10, 36, 30, false, Collapse); collapse.Glyph = "collapse"; tips.SetToolTip(collapse, "Minimize to the glass · timer stays the same");
            SoftButton settingsButton = ButtonAt("Settings", 286, 44, 36, 30, false, OpenSettings); settingsButton.Glyph = "settings"; tips.SetToolTip(settingsButton, "Settings");
            heading = LabelAt("Next little break", 110, 95, 205, 28, 15, true, Art.Ink); detail = LabelAt("45:00", 112, 129, 200, 25, 12, false, Art.Muted);
            counter = LabelAt("0 today", 112, 159, 164, 23, 9.5f, true, Color.FromArgb(49, 123, 155)); tips.SetToolTip(counter, "Today's I drank clicks. Six fills the illustration; the count can keep going. Resets at local midnight.");
            minus = ButtonAt("Decrease today's count", 282, 154, 32, 30, false, delegate { if (engine.Decrement(Now)) { Persist(); Pulse(); } }); minus.Glyph = "subtract"; tips.SetToolTip(minus, "Subtract one · countdown stays unchanged");
            drink = ButtonAt("I drank", 20, 190, 296, 39, true, delegate { engine.Drink(Now); announced = null; Persist(); Pulse(); Collapse(); });
            snooze = ButtonAt("Snooze", 20, 235, 144, 35, false, SnoozeMenu);
            skip = ButtonAt("Skip", 172, 235, 144, 35, false, delegate { engine.Fresh(Now, false); announced = null; Persist(); Collapse(); });
            footer = LabelAt("A small pause, at your pace.", 22, 280, 292, 21, 8.5f, false, Art.Muted);
            undo = ButtonAt("Undo", 241, 276, 75, 26, false, delegate { engine.Undo(Now); announced = null; Persist(); Pulse(); });
            foreach (Control c in Controls) c.Visible = card;
            UpdateGlassTip();
            // Layout is not re-run because all bounds are absolute; Update paints synchronously so
            // the new size never shows stale pixels.
            ResumeLayout(false); UpdateText(); Invalidate(true); if (Visible) Update();
        }
        /// <summary>
        /// Switches between glass and card without rebuilding, anchoring from the previous bounds
        /// so a glass docked right or bottom grows inward.
        /// </summary>
        void SetExpanded(bool card) {
            if (expanded == card) { UpdateText(); return; }
            Rectangle previous = Bounds; SuspendLayout();
            try {
                expanded = card; foreach (Control c in Controls) c.Visible = card;
                ClientSize = card ? new Size(S(336), S(308)) : new Size(S(42), S(50));
                using (GraphicsPath round = Art.Round(new RectangleF(0, 0, Width, Height), S(card ? 22 : 12))) { using (Region old = Region) Region = new Region(round); }
                PlaceAt(previous); UpdateText();
            } finally { ResumeLayout(false); Invalidate(true); if (Visible) Update(); }
        }
        void Expand() { SetExpanded(true); }
        void Collapse() { SetExpanded(false); }
        /// <summary>
        /// An edge within S(28) of the working area's right or bottom stays pinned there with a
        /// S(10) margin; at scale 1, area right 1920 and glass right 1910, the 336-wide card goes
        /// to x = 1574.
        /// </summary>
        void PlaceAt(Rectangle previous) { Rectangle area = Screen.FromRectangle(previous).WorkingArea; int x = previous.Left, y = previous.Top; if (Math.Abs(previous.Right - area.Right) < S(28)) x = area.Right - Width - S(10); if (Math.Abs(previous.Bottom - area.Bottom) < S(28)) y = area.Bottom - Height - S(10); Location = new Point(x, y); Snap(); }
        /// <summary>
        /// The margin never drops below 6 px, even at small scales.
        /// </summary>
        void Snap() { Location = Docking.Snap(Bounds, Screen.FromRectangle(Bounds).WorkingArea, Math.Max(6, S(10))); }
        /// <summary>
        /// Finds the current screen by DeviceName and takes the next one, wrapping to the first; if
        /// no name matches it uses the first screen.
        /// </summary>
        void NextMonitor() { Screen[] screens = Screen.AllScreens; Screen current = Screen.FromRectangle(Bounds); int next = 0; for (int i = 0; i < screens.Length; i++) if (screens[i].DeviceName == current.DeviceName) next = (i + 1) % screens.Length; Rectangle area = screens[next].WorkingArea; Location = new Point(area.Right - Width - S(10), area.Top + S(150)); Snap(); PersistPosition(); }
        void DragDown(object sender, MouseEventArgs e) {
            // Windows runs its own move loop for the faked caption press, and SendMessage returns
            // only when the drag ends, so Location afterwards is where it was dropped.
            if (e.Button != MouseButtons.Left) return; Point start = Location; Native.ReleaseCapture(); Native.SendMessage(Handle, WM_NCLBUTTONDOWN, new IntPtr(HT_CAPTION), IntPtr.Zero);
            // Movement over S(4), counting x and y together, is a drag; anything less on the
            // collapsed glass is a click and expands it once the drag message has returned.
            bool moved = Math.Abs(Left - start.X) + Math.Abs(Top - start.Y) > S(4); Snap(); PersistPosition(); if (!moved && !expanded) BeginInvoke(new Action(Expand));
        }
        /// <summary>
        /// Always stores the collapsed glass position: if the expanded card is docked right or
        /// bottom, it derives where the 42×50 glass would sit; at scale 1 with area right 1920 that
        /// gives x = 1868 before snapping.
        /// </summary>
        void PersistPosition() { Preferences p = engine.Data.Preferences; Rectangle area = Screen.FromRectangle(Bounds).WorkingArea; int x = Left, y = Top, width = S(42), height = S(50), margin = Math.Max(6, S(10)); if (expanded && Math.Abs(Right - area.Right) < S(28)) x = area.Right - width - margin; if (expanded && Math.Abs(Bottom - area.Bottom) < S(28)) y = area.Bottom - height - margin; Point snapped = Docking.Snap(new Rectangle(x, y, width, height), area, margin); p.X = snapped.X; p.Y = snapped.Y; Persist(); }
        /// <summary>
        /// Stamping savedAt restarts the thirty-second periodic save in Pulse.
        /// </summary>
        void Persist() { store.Save(engine.Data); savedAt = Now; }
        /// <summary>
        /// Comparing first avoids resetting the tooltip every second.
        /// </summary>
        void UpdateGlassTip() { string text = "Water Break" + (engine.Data.Preferences.TrackCount ? " · " + engine.Data.Counter.Count + " today" : "") + "\nClick to open · drag to move"; if (tips.GetToolTip(this) != text) tips.SetToolTip(this, text); }
        void Pulse() {
            // Both events are polled without blocking once per second; quit ends the pulse
            // immediately.
            if (Program.QuitEvent.WaitOne(0)) { Quit(); return; }
            if (Program.OpenEvent.WaitOne(0)) { if (!engine.Data.Preferences.Onboarded) OpenSettings(); else Expand(); }
            if (IsDisposed || !engine.Data.Preferences.Onboarded) return; DateTimeOffset now = Now;
            // A save when Tick reports a change, plus at least one every thirty seconds otherwise.
            if (engine.Tick(now)) Persist(); if ((now - savedAt).TotalSeconds >= 30) Persist();
            // Each distinct due time yields its own key, so snoozing or a new schedule produces a
            // fresh announcement rather than a repeat.
            bool due = engine.IsDue(now); string key = due ? engine.Data.State.Due.Value.UtcTicks.ToString() : null;
            // With Settings open the card stays collapsed, but the sound still plays.
            if (due && key != announced) { announced = key; if (settings == null) Expand(); if (engine.Data.Preferences.Sound) System.Media.SystemSounds.Asterisk.Play(); }
            UpdateText();
            float targetFill = engine.Data.Preferences.TrackCount ? engine.Data.Counter.Fill : 0.55f;
            UpdateGlassTip();
            // Tray text priority: paused, then quiet hours (no current schedule window), then due,
            // then waiting.
            string tip = "Water Break · " + (engine.IsPaused(now) ? "Paused" : Schedule.Current(engine.Data.Preferences, now, engine.Zone) == null ? "Quiet hours" : due ? "Time for a sip" : "Next break soon");
            if (tray.Text != tip) tray.Text = tip;
            // Retargets only when the level changed, or when motion was turned off mid-animation
            // so the fill jumps to its end.
            if (targetFill != fill.Target || (!motion && fill.Active)) {
                fill.SetTarget(targetFill, !motion); if (fill.Active) { animationClock.Restart(); animationTimer.Start(); } else { animationTimer.Stop(); Invalidate(); }
            }
        }
        void UpdateText() {
            // Does nothing while collapsed or before the first Rebuild has created the labels.
            if (!expanded || heading == null) return; DateTimeOffset now = Now; Preferences p = engine.Data.Preferences; ReminderState s = engine.Data.State;
            bool active = Schedule.Current(p, now, engine.Zone) != null; bool paused = engine.IsPaused(now); bool due = engine.IsDue(now);
            heading.Text = paused ? "Taking a pause" : !active ? "Quiet hours" : due ? "Time for a sip" : "Next little break";
            // Same priority as the heading. The countdown rounds remaining seconds up and never
            // below zero: 89.2 s left shows 01:30.
            if (paused) detail.Text = "Until " + TimeZoneInfo.ConvertTime(s.PausedUntil.Value, engine.Zone).ToString("ddd h:mm tt");
            else if (!active) detail.Text = "Back " + TimeZoneInfo.ConvertTime(Schedule.NextStart(p, now, engine.Zone), engine.Zone).ToString("ddd h:mm tt");
            else if (due) detail.Text = "Whenever you're ready.";
            else if (s.Due.HasValue) { TimeSpan r = s.Due.Value - now; int remaining = (int)Math.Max(0, Math.Ceiling(r.TotalSeconds)); detail.Text = "Next in " + (remaining / 60).ToString("00") + ":" + (remaining % 60).ToString("00"); }
            // Drink, snooze and skip are blocked in quiet hours and pauses; undo and minus stay
            // usable.
            drink.Enabled = snooze.Enabled = skip.Enabled = active && !paused;
            undo.Visible = engine.Data.Undo != null;
            // Minus is disabled at zero; counter and minus hide entirely when tracking is off.
            minus.Enabled = engine.Data.Counter.Count > 0; counter.Visible = minus.Visible = engine.Data.Preferences.TrackCount; counter.Text = engine.Data.Counter.Count.ToString("N0") + " today";
            // A store warning takes priority over the undo message.
            footer.Text = store.Warning != null ? "Could not save · open Settings for details" : undo.Visible ? "Timer restarted." : "A small pause, at your pace.";
            // The footer narrows to 215 so it ends before the Undo button at 241.
            footer.Width = S(undo.Visible ? 215 : 292); tips.SetToolTip(footer, store.Warning ?? (engine.Data.Preferences.TrackCount ? "Only today's I drank click count is saved. No intake volume or history." : "Your reminder preferences stay on this computer."));
        }
        void SnoozeMenu() {
            ContextMenuStrip menu = new ContextMenuStrip();
            // The preferred snooze comes first; duplicates are skipped by item name, so a
            // preference of 10 gives 10, 5, 15.
            int[] values = new[] { engine.Data.Preferences.Snooze, 5, 10, 15 };
            foreach (int value in values) { string label = value + " minutes"; if (menu.Items.ContainsKey(label)) continue; ToolStripItem item = menu.Items.Add(label); item.Name = label; int selected = value; item.Click += delegate { engine.Snooze(Now, selected); announced = null; Persist(); Collapse(); }; }
            // Disposal is posted so the menu is not disposed while its own Closed event is still
            // running.
            menu.Closed += delegate { BeginInvoke(new Action(delegate { menu.Dispose(); })); }; menu.Show(snooze, new Point(0, snooze.Height));
        }
        void OpenSettings() { OpenSettings(true); }
        void OpenSettings(bool show) {
            // Only one settings window exists; a second request brings it forward.
            if (settings != null) { settings.Activate(); return; }
            settings = new SettingsWindow(engine.Data.Preferences, store.Warning, !engine.Data.Preferences.Onboarded, delegate { Quit(); });
            // On close: a save applies the result; a cancel during first run quits; otherwise a
            // break that came due while Settings was open expands the card.
            settings.FormClosed += delegate {
                // settings is cleared first so Settings can be reopened; nothing is applied while
                // quitting or disposing.
                SettingsWindow closed = settings; settings = null; if (quitting || IsDisposed || Disposing) return;
                if (closed.Saved) {
                    // Any timing change, or the first save after onboarding, counts as a schedule
                    // change and resets the engine's timing.
                    Preferences old = engine.Data.Preferences, next = closed.Result; bool schedule = old.Interval != next.Interval || old.Days != next.Days || old.Start != next.Start || old.End != next.End || old.AllDay != next.AllDay || !old.Onboarded;
                    engine.Data.Preferences = next; TopMost = next.AlwaysOnTop;
                    // Turning tracking off zeroes today's count and drops its undo.
                    if (!next.TrackCount) { engine.Data.Counter.Count = 0; engine.Data.UndoCounter = null; }
                    if (schedule) { engine.Reset(Now); announced = null; }
                    // Pause is applied before resume, so if both were requested, resume wins.
                    if (closed.PauseUntil.HasValue) engine.Pause(Now, closed.PauseUntil.Value);
                    if (closed.ResumeRequested) engine.Resume(Now);
                    // Rebuild picks up a possible size change; Pulse refreshes text and fill right
                    // away.
                    motion = Native.MotionAllowed(); Rebuild(expanded); Snap(); Persist(); Pulse();
                } else if (!engine.Data.Preferences.Onboarded) Quit(); else if (engine.IsDue(Now)) Expand();
            };
            if (show) settings.Show();
        }
        /// <summary>
        /// SystemEvents can be raised off the UI thread, so work is posted to it; a suspend saves,
        /// every other mode refreshes.
        /// </summary>
        void PowerChanged(object sender, PowerModeChangedEventArgs e) { if (e.Mode == PowerModes.Suspend) { if (IsHandleCreated) BeginInvoke(new Action(Persist)); } else DispatchRefresh(false); }
        void TimeChanged(object sender, EventArgs e) { DispatchRefresh(true); }
        void DisplayChanged(object sender, EventArgs e) { if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(delegate { Rebuild(expanded); Snap(); })); }
        void PreferenceChanged(object sender, UserPreferenceChangedEventArgs e) { motion = Native.MotionAllowed(); }
        /// <summary>
        /// A clock or zone change clears cached zone data and re-reads the local zone before the
        /// engine is pulsed.
        /// </summary>
        void DispatchRefresh(bool time) { if (IsHandleCreated && !IsDisposed) BeginInvoke(new Action(delegate { if (time) { TimeZoneInfo.ClearCachedData(); engine.Zone = TimeZoneInfo.Local; } Pulse(); })); }
        protected override void OnPaint(PaintEventArgs e) {
            base.OnPaint(e); Graphics g = e.Graphics; g.SmoothingMode = SmoothingMode.AntiAlias;
            // The border path is inset half a pixel so the line sits inside the clipped region.
            using (GraphicsPath path = Art.Round(new RectangleF(.5f, .5f, Width - 1, Height - 1), S(expanded ? 22 : 12)))
            using (Pen line = new Pen(Color.FromArgb(200, 220, 226), Math.Max(1, scale))) g.DrawPath(line, path);
            // The glass is drawn larger inside the card and fills the collapsed window otherwise;
            // it uses the tween's current value, not the target.
            Art.Glass(g, expanded ? new RectangleF(S(20), S(82), S(75), S(94)) : new RectangleF(S(5), S(3), S(32), S(43)), fill.Value, engine.IsDue(Now));
        }
        /// <summary>
        /// These keys work only while the window has focus, which in practice means expanded.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData) { if (keyData == (Keys.Control | Keys.Right)) { NextMonitor(); return true; } if (keyData == Keys.Escape) { Collapse(); return true; } return base.ProcessCmdKey(ref msg, keyData); }
        internal void Quit() { quitting = true; Close(); }
        protected override void OnFormClosing(FormClosingEventArgs e) {
            // A user close such as Alt+F4 only collapses; only Quit, which sets quitting first,
            // really closes.
            if (!quitting && e.CloseReason == CloseReason.UserClosing) { e.Cancel = true; Collapse(); return; }
            // Timers stop first so no Pulse runs during shutdown; Settings closes while quitting
            // is set, so its handler applies nothing; the final Tick and PersistPosition save the
            // latest state.
            quitting = true; timer.Stop(); animationTimer.Stop(); Hide(); if (settings != null && !settings.IsDisposed) settings.Close(); engine.Tick(Now); PersistPosition(); tray.Visible = false;
            SystemEvents.PowerModeChanged -= PowerChanged; SystemEvents.TimeChanged -= TimeChanged; SystemEvents.DisplaySettingsChanged -= DisplayChanged; SystemEvents.UserPreferenceChanged -= PreferenceChanged;
            base.OnFormClosing(e);
        }
        /// <summary>
        /// The timers, tray icon and tooltip belong to no container, so they are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing) { if (disposing) { timer.Dispose(); animationTimer.Dispose(); tray.Dispose(); tips.Dispose(); } base.Dispose(disposing); }
    }
}
