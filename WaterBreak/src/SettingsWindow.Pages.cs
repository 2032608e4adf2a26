/*
 * Fills the three page panels and the pause section with input controls preloaded from the
 * original preferences. Each builder adds controls top to bottom to its flow panel through
 * AddText, Select and Help, keeps the inputs that Save and ValidatePage later read in fields, and
 * wires small handlers that show, hide or enable dependent controls. Frequency uses index 5 as
 * Custom, days map to bits of a weekly mask, and times are minutes after midnight.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WaterBreak
{
    internal sealed partial class SettingsWindow
    {
        void BuildFrequency()
        {
            FlowLayoutPanel page = pages[0];
            AddText(page, "Reminder frequency", true);
            // The current interval is matched as text such as 45 minutes; any value outside the
            // list, e.g. 20, selects nothing.
            frequency = Select(page, new object[] { "15 minutes", "30 minutes",
                "45 minutes", "60 minutes", "90 minutes", "Custom" },
                original.Interval + " minutes");
            frequency.AccessibleName = "Reminder frequency";
            // No match falls back to Custom, whose number box already holds the original interval.
            if (frequency.SelectedIndex < 0) frequency.SelectedItem = "Custom";
            FlowLayoutPanel row = new FlowLayoutPanel
            {
                AutoSize = true,
                WrapContents = false,
                Margin = new Padding(0, 0, 0, 8)
            };
            // Range 1 to 1440 minutes; Value is set after Minimum and Maximum in the initializer,
            // so the original interval must lie in that range.
            custom = new NumericUpDown
            {
                Minimum = 1,
                Maximum = 1440,
                Value = original.Interval,
                Width = 100,
                AccessibleName = "Custom interval in minutes"
            };
            row.Controls.Add(custom);
            row.Controls.Add(new Label
            {
                Text = "minutes",
                AutoSize = true,
                Padding = new Padding(4, 5, 0, 0)
            });
            page.Controls.Add(row);
            // The custom row is visible only while Custom, index 5, is selected, both at build
            // time and after every change.
            row.Visible = frequency.SelectedIndex == 5;
            frequency.SelectedIndexChanged += (sender, args) =>
                row.Visible = frequency.SelectedIndex == 5;
            Help(page, "Pick a rhythm that fits your day. This is a personal reminder, not medical " +
                "advice. Custom intervals range from 1 to 1,440 minutes. Today's counter tallies I " +
                "drank clicks and resets at local midnight. Six clicks fill the illustration; this is " +
                "not an intake target. No intake volume or daily history is recorded.");
        }

        void BuildSchedule()
        {
            FlowLayoutPanel page = pages[1];
            AddText(page, "Days & hours", true);
            allDay = new CheckBox
            {
                Text = "All day on selected days",
                AutoSize = true,
                Checked = original.AllDay,
                Margin = new Padding(0, 0, 0, 14)
            };
            page.Controls.Add(allDay);
            FlowLayoutPanel weekdays = new FlowLayoutPanel
            {
                AutoSize = true,
                MaximumSize = new Size(394, 0),
                Margin = new Padding(0, 0, 0, 12)
            };
            // Names are indexed by day bit, Sunday at 0.
            string[] names = { "Sun", "Mon", "Tue", "Wed", "Thu", "Fri", "Sat" };
            // Monday-first display order.
            foreach (int day in new[] { 1, 2, 3, 4, 5, 6, 0 })
            {
                // Each box is stored under its bit index and checked from the matching bit of the
                // mask; with Days 62, bits 1 to 5, Monday through Friday start checked.
                days[day] = new CheckBox
                {
                    Text = names[day],
                    Appearance = Appearance.Button,
                    AutoSize = true,
                    Checked = (original.Days & (1 << day)) != 0,
                    Margin = new Padding(0, 0, 5, 5),
                    TextAlign = ContentAlignment.MiddleCenter,
                    AccessibleName = names[day]
                };
                weekdays.Controls.Add(days[day]);
            }
            page.Controls.Add(weekdays);
            TableLayoutPanel times = new TableLayoutPanel
            {
                AutoSize = true,
                ColumnCount = 2,
                RowCount = 2,
                Margin = new Padding(0, 0, 0, 8)
            };
            times.Controls.Add(new Label { Text = "Start", AutoSize = true }, 0, 0);
            times.Controls.Add(new Label { Text = "End", AutoSize = true }, 1, 0);
            // Schedule values are minutes after midnight; 1350 shows as 10:30 PM.
            start = TimePicker(original.Start, "Schedule start");
            end = TimePicker(original.End, "Schedule end");
            times.Controls.Add(start, 0, 1);
            times.Controls.Add(end, 1, 1);
            page.Controls.Add(times);
            // Start and end are greyed out in all-day mode but keep their values, which Save still
            // stores.
            times.Enabled = !allDay.Checked;
            allDay.CheckedChanged += (sender, args) => times.Enabled = !allDay.Checked;
            Help(page, "Outside these hours, Water Break stays quiet. Every new session starts with " +
                "a fresh interval. An end time earlier than the start runs overnight into the " +
                "following day; select the day that session begins. All-day mode still uses your " +
                "selected days. Times follow this computer's time zone.");
        }

        /// <summary>
        /// Builds a time-only picker showing today plus the given minutes; only hour and minute are
        /// read back.
        /// </summary>
        DateTimePicker TimePicker(int minutes, string name)
        {
            return new DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "h:mm tt",
                ShowUpDown = true,
                Value = DateTime.Today.AddMinutes(minutes),
                Width = 166,
                Margin = new Padding(0, 4, 12, 4),
                AccessibleName = name
            };
        }

        void BuildAppearance()
        {
            FlowLayoutPanel page = pages[2];
            AddText(page, "Make it comfortable", true);
            AddText(page, "Widget size", false);
            // Size uses its stored name directly as the item, so it must match one of the three
            // labels to be preselected.
            size = Select(page, new object[] { "Tiny", "Compact", "Comfortable" }, original.Size);
            size.AccessibleName = "Widget size";
            AddText(page, "Preferred snooze", false);
            snooze = Select(page, new object[] { "5 minutes", "10 minutes", "15 minutes" },
                            original.Snooze + " minutes");
            snooze.AccessibleName = "Preferred snooze";
            sound = new CheckBox
            {
                Text = "Play a quiet Windows sound when due",
                AutoSize = true,
                Checked = original.Sound,
                Margin = new Padding(0, 8, 0, 12)
            };
            page.Controls.Add(sound);
            // Sign-in launch reflects the current Startup state rather than a saved preference,
            // and is locked off when Program.Isolated is true.
            launch = new CheckBox
            {
                Text = "Launch Water Break at sign-in",
                AutoSize = true,
                Checked = !Program.Isolated && Startup.Enabled,
                Enabled = !Program.Isolated,
                Margin = new Padding(0, 0, 0, 8)
            };
            page.Controls.Add(launch);
            onTop = new CheckBox
            {
                Text = "Keep the glass above other windows",
                AutoSize = true,
                Checked = original.AlwaysOnTop,
                Margin = new Padding(0, 0, 0, 8)
            };
            page.Controls.Add(onTop);
            trackCount = new CheckBox
            {
                Text = "Show an optional daily click counter",
                AutoSize = true,
                Checked = original.TrackCount,
                Margin = new Padding(0, 0, 0, 8)
            };
            page.Controls.Add(trackCount);
            preview = new GlassPreview
            {
                Width = 390,
                Height = 96,
                Selection = original.Size,
                Margin = new Padding(0, 8, 0, 8)
            };
            page.Controls.Add(preview);
            // The preview follows the size list as it changes; Invalidate forces a repaint with
            // the new selection.
            size.SelectedIndexChanged += (sender, args) =>
            {
                preview.Selection = size.Text;
                preview.Invalidate();
            };
            // The closing message label exists only in the wizard; ShowStep fills it on the last
            // step.
            if (wizard)
            {
                ready = AddText(page, "", true);
                ready.MaximumSize = new Size(430, 0);
            }
            Help(page, "Drag the glass to move it; it docks to the closest edge of that monitor's " +
                "work area. Click to open. Minimize keeps the timer running. Snooze hides the card " +
                "until it is due again. Undo restores the timer, counter, and fill from before your " +
                "most recent “I drank” click. Animation follows Windows animation preferences. " +
                "Sound uses your Windows sound scheme and volume. Install before enabling sign-in " +
                "launch so the executable stays in place. All preferences and today's count are " +
                "stored locally; nothing is sent online.");
        }

        /// <summary>
        /// Called only in settings mode; builds the pause and resume options, which exclude each
        /// other.
        /// </summary>
        void BuildPause(FlowLayoutPanel page)
        {
            AddText(page, "Take a longer pause", true);
            pauseCheck = new CheckBox
            {
                Text = "Pause until",
                AutoSize = true,
                Margin = new Padding(0, 0, 0, 8)
            };
            page.Controls.Add(pauseCheck);
            // Defaults to one hour after the form was built, and stays disabled until Pause until
            // is ticked.
            pause = new DateTimePicker
            {
                Format = DateTimePickerFormat.Custom,
                CustomFormat = "ddd, MMM d yyyy  h:mm tt",
                Value = DateTime.Now.AddHours(1),
                Width = 340,
                Enabled = false,
                AccessibleName = "Pause until date and time"
            };
            page.Controls.Add(pause);
            // Ticking pause clears resume and the other way round; this handler reads the resume
            // field when it fires, after that field is created below.
            pauseCheck.CheckedChanged += (sender, args) =>
            {
                pause.Enabled = pauseCheck.Checked;
                if (pauseCheck.Checked) resume.Checked = false;
            };
            resume = new CheckBox
            {
                Text = "Resume now with a fresh interval",
                AutoSize = true,
                Margin = new Padding(0, 10, 0, 8)
            };
            page.Controls.Add(resume);
            resume.CheckedChanged += (sender, args) =>
            {
                if (resume.Checked) pauseCheck.Checked = false;
            };
            Help(page, "Pause takes precedence over your schedule. When the pause ends, a fresh " +
                "interval begins if the schedule is active. Otherwise Water Break waits for the " +
                "next selected session.");
        }
    }
}
