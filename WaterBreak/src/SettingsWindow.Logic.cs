/*
 * Drives the wizard steps, validates input and turns the controls back into a Preferences object.
 * ShowStep swaps the visible page and refreshes the header, ValidatePage writes the first problem
 * it finds to the footer label, and Save builds the result, applies the sign-in launch change and
 * closes the form. GlassPreview draws the size sample shown on the comfort page.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WaterBreak
{
    internal sealed partial class SettingsWindow
    {
        void ShowStep()
        {
            // Clearing unparents the previous page; it stays in pages and keeps its control
            // values.
            body.Controls.Clear();
            pages[step].Dock = DockStyle.Top;
            body.Controls.Add(pages[step]);
            body.AutoScrollPosition = Point.Empty;
            error.Text = "";
            UpdateHeader();
            if (step == 2 && ready != null)
            {
                // Same rule as Save: index 5 reads the custom box, otherwise the number before the
                // space, e.g. 30 minutes gives 30.
                string mins = frequency.SelectedIndex == 5 ? custom.Value.ToString()
                              : frequency.Text.Split(' ')[0];
                ready.Text = "You're all set. Your next sip is in " + mins + " minutes.";
            }
        }

        void UpdateHeader()
        {
            if (!wizard)
            {
                title.Text = "Settings";
                subtitle.Text = "Small reminders. Your preferences.";
                return;
            }
            string[] headings = { "How often would you like a reminder?",
                                  "When should we remind you?",
                                  "Make yourself comfortable." };
            title.Text = headings[step];
            // Shown as 1 to 3, e.g. step 1 reads 2 of 3.
            subtitle.Text = "WATER BREAK  /  " + (step + 1) + " of 3";
            back.Text = step == 0 ? "Cancel" : "Back";
            next.Text = step == 2 ? "Start Water Break" : "Next";
        }

        /// <summary>
        /// Checks page 1, or everything when page is -1; returns false after writing one message to
        /// the error label.
        /// </summary>
        bool ValidatePage(int page)
        {
            if (page == 1 || page == -1)
            {
                bool any = false;
                foreach (CheckBox box in days) any |= box.Checked;
                if (!any)
                {
                    error.Text = "Choose at least one day.";
                    return false;
                }
                if (!allDay.Checked)
                {
                    // Only the time of day is compared, so equal start and end are rejected while
                    // an earlier end is accepted.
                    if (start.Value.TimeOfDay == end.Value.TimeOfDay)
                    {
                        error.Text = "Choose different times, or use all-day mode.";
                        return false;
                    }
                }
            }
            // Guarded by !wizard because the pause controls are only built in settings mode.
            if (!wizard && pauseCheck.Checked && pause.Value <= DateTime.Now)
            {
                error.Text = "Choose a future time to pause until.";
                return false;
            }
            return true;
        }

        void Save()
        {
            if (!ValidatePage(-1)) return;
            Preferences p = new Preferences();
            p.Interval = frequency.SelectedIndex == 5 ? (int)custom.Value
                         : int.Parse(frequency.Text.Split(' ')[0]);
            p.Days = 0;
            // Rebuilds the mask bit by bit, e.g. Monday and Friday give 2 | 32 = 34.
            for (int d = 0; d < 7; d++) if (days[d].Checked) p.Days |= 1 << d;
            p.Start = start.Value.Hour * 60 + start.Value.Minute;
            p.End = end.Value.Hour * 60 + end.Value.Minute;
            p.AllDay = allDay.Checked;
            p.Size = size.Text;
            p.Snooze = int.Parse(snooze.Text.Split(' ')[0]);
            p.Sound = sound.Checked;
            p.Launch = launch.Checked;
            p.AlwaysOnTop = onTop.Checked;
            p.TrackCount = trackCount.Checked;
            p.Onboarded = true;
            // The widget position is not edited here and is carried over unchanged.
            p.X = original.X;
            p.Y = original.Y;
            try
            {
                // The startup change runs before Result is set; if it throws, the message is shown
                // and the form stays open with Saved false.
                if (!Program.Isolated && Startup.Enabled != p.Launch) Startup.Set(p.Launch);
            }
            catch (Exception ex)
            {
                error.Text = "Sign-in launch could not be changed: " + ex.Message;
                return;
            }
            if (!wizard)
            {
                if (pauseCheck.Checked)
                    PauseUntil = Schedule.ToUtc(pause.Value, TimeZoneInfo.Local);
                ResumeRequested = resume.Checked;
            }
            Result = p;
            Saved = true;
            Close();
        }
    }

    internal sealed class GlassPreview : Control
    {
        public string Selection = "Compact";

        public GlassPreview()
        {
            DoubleBuffered = true;
            BackColor = Art.Paper;
            AccessibleName = "Widget size preview";
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.SmoothingMode = System.Drawing.Drawing2D.SmoothingMode.AntiAlias;
            // Tiny draws at 0.94 and Comfortable at 1.12 of the 42 by 64 glass, e.g. 47.04 by
            // 71.68; any other name draws at full size.
            float scale = Selection == "Tiny" ? 0.94F
                          : (Selection == "Comfortable" ? 1.12F : 1F);
            Art.Glass(e.Graphics, new RectangleF(8, 4, 42 * scale, 64 * scale), 0.55F, false);
            TextRenderer.DrawText(e.Graphics, Selection + " preview", Font,
                new Point(78, 20), Art.Ink);
            TextRenderer.DrawText(e.Graphics, "Click to open. Drag to move.", Font,
                new Point(78, 45), Art.Muted);
        }
    }
}
