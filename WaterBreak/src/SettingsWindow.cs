/*
 * Builds the reminder's settings form and keeps it sized for the monitor's DPI. The constructor
 * lays out a header, a scrolling body and a footer with Back and Next buttons, has the page
 * builders fill three flow panels, then either shows one page at a time (wizard) or stacks all
 * three with pause and quit controls. Back and Next drive the step counter, validation and saving,
 * and the results stay in public fields for the caller to read after the form closes. Fonts are
 * rebuilt in pixel units and layout is scaled by hand, once at startup and again on each DPI
 * change, including pages not on screen.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace WaterBreak
{
    internal sealed partial class SettingsWindow : Form
    {
        /// <summary>
        /// Outputs for the caller: Saved and Result are set together only when Save succeeds, so
        /// closing any other way leaves Saved false and Result null.
        /// </summary>
        public bool Saved;
        public Preferences Result;
        /// <summary>
        /// Set only in settings mode; PauseUntil stays null unless the pause box was ticked.
        /// </summary>
        public DateTimeOffset? PauseUntil;
        public bool ResumeRequested;

        readonly Preferences original;
        readonly bool wizard;
        readonly Action quit;
        readonly Panel body = new Panel();
        readonly Label title = new Label();
        readonly Label subtitle = new Label();
        readonly Label error = new Label();
        readonly SoftButton back = new SoftButton("Back", false);
        readonly SoftButton next = new SoftButton("Next", true);
        /// <summary>
        /// The three pages live as long as the form; in wizard mode only the current one is
        /// parented, so the scaling code has to reach the others separately.
        /// </summary>
        readonly FlowLayoutPanel[] pages = new FlowLayoutPanel[3];
        /// <summary>
        /// Indexed by day bit, with Sunday at 0, not by on-screen order.
        /// </summary>
        readonly CheckBox[] days = new CheckBox[7];
        ComboBox frequency, size, snooze;
        NumericUpDown custom;
        DateTimePicker start, end, pause;
        CheckBox allDay, sound, launch, onTop, trackCount, pauseCheck, resume;
        Label ready;
        GlassPreview preview;
        /// <summary>
        /// Wizard step, 0 to 2; only meaningful when wizard is true.
        /// </summary>
        int step;
        /// <summary>
        /// Layout multiplier last applied; it starts at 1 so nothing is scaled before Native.Dpi is
        /// read.
        /// </summary>
        float dpi = 1f;

        /// <summary>
        /// Rounds to the nearest pixel, e.g. 24 at dpi 1.25 gives 30.
        /// </summary>
        int S(int value) { return (int)Math.Round(value * dpi); }

        public SettingsWindow(Preferences original,
                              string warning,
                              bool wizard,
                              Action quit)
        {
            this.original = original;
            this.wizard = wizard;
            this.quit = quit;
            Text = wizard ? "Welcome to Water Break" : "Water Break · Settings";
            Icon = Art.Icon();
            BackColor = Art.Paper;
            ForeColor = Art.Ink;
            // Automatic scaling is off because the form scales itself with Scale and ApplyFonts
            // below.
            AutoScaleMode = AutoScaleMode.None;
            Font = new Font("Segoe UI", 10F);
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(590, 690);
            MinimumSize = new Size(470, 450);
            Panel header = new Panel
            {
                Dock = DockStyle.Top,
                Height = 120,
                Padding = new Padding(24, 18, 24, 8)
            };
            title.Dock = DockStyle.Top;
            title.Height = 48;
            title.Font = new Font("Segoe UI", 18F, FontStyle.Bold);
            subtitle.Dock = DockStyle.Bottom;
            subtitle.Height = 32;
            subtitle.ForeColor = Art.Muted;
            header.Controls.Add(title);
            header.Controls.Add(subtitle);
            Panel footer = new Panel
            {
                Dock = DockStyle.Bottom,
                Height = 100,
                Padding = new Padding(20)
            };
            TableLayoutPanel actions = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                Height = 42,
                ColumnCount = 3,
                RowCount = 1
            };
            // Back takes the left 32 percent, the middle 14 percent stays empty as a gap, and Next
            // gets the wider 54 percent.
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32F));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 14F));
            actions.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 54F));
            back.Dock = next.Dock = DockStyle.Fill;
            actions.Controls.Add(back, 0, 0);
            actions.Controls.Add(next, 2, 0);
            error.Dock = DockStyle.Top;
            error.Height = 30;
            error.ForeColor = Color.FromArgb(151, 64, 49);
            error.AutoEllipsis = true;
            footer.Controls.Add(actions);
            footer.Controls.Add(error);
            body.Dock = DockStyle.Fill;
            body.AutoScroll = true;
            body.Padding = new Padding(24, 4, 24, 16);
            // Body is added before footer and header so its Fill dock only gets the space the two
            // edge panels leave.
            Controls.Add(body);
            Controls.Add(footer);
            Controls.Add(header);
            for (int i = 0; i < 3; i++)
            {
                pages[i] = new FlowLayoutPanel
                {
                    Font = Font,
                    FlowDirection = FlowDirection.TopDown,
                    WrapContents = false,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Margin = Padding.Empty,
                    Padding = Padding.Empty
                };
            }
            BuildFrequency();
            BuildSchedule();
            BuildAppearance();
            if (wizard)
            {
                // The wizard starts on page 0; the other pages stay unparented until ShowStep
                // swaps them in.
                pages[0].Dock = DockStyle.Top;
                body.Controls.Add(pages[0]);
                back.Text = "Cancel";
            }
            else
            {
                FlowLayoutPanel combined = new FlowLayoutPanel
                {
                    FlowDirection = FlowDirection.TopDown,
                    WrapContents = false,
                    AutoSize = true,
                    AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Top
                };
                // The warning only appears in settings mode; the wizard ignores it.
                if (warning != null) AddText(combined, warning, true);
                foreach (FlowLayoutPanel page in pages) combined.Controls.Add(page);
                BuildPause(combined);
                SoftButton quitButton = new SoftButton("Quit Water Break", false);
                quitButton.Width = 200;
                quitButton.Height = 38;
                quitButton.Margin = new Padding(0, 18, 0, 10);
                // Quitting goes straight to the caller's delegate and does not save or close this
                // form by itself.
                quitButton.Click += (sender, args) => quit();
                combined.Controls.Add(quitButton);
                body.Controls.Add(combined);
                back.Text = "Cancel";
                next.Text = "Save changes";
            }
            // In the wizard Back steps to the previous page; on step 0, or in settings mode, it
            // closes without setting Saved.
            back.Click += (sender, args) =>
            {
                if (wizard && step > 0)
                {
                    step--;
                    ShowStep();
                    return;
                }
                Close();
            };
            next.Click += (sender, args) =>
            {
                // Settings mode passes -1 so every check runs; in the wizard only the current step
                // is checked, and the last step falls through to Save, which checks everything
                // again.
                if (!ValidatePage(wizard ? step : -1)) return;
                if (wizard && step < 2)
                {
                    step++;
                    ShowStep();
                    return;
                }
                Save();
            };
            // Enter triggers Next and Escape triggers Back, so both keys follow the same step
            // logic as the clicks.
            AcceptButton = next;
            CancelButton = back;
            dpi = Native.Dpi(this);
            // Capture every authored font size before DPI scaling. The first arrival into this DPI
            // scales both layout and fonts before the initial ApplyFonts call.
            Dictionary<Control, Font> originalFonts = CaptureFonts(false, dpi);
            // Unparented pages are scaled on their own because Scale on the form only reaches its
            // own child tree.
            if (dpi != 1F)
            {
                foreach (FlowLayoutPanel page in pages)
                {
                    if (page.Parent == null) page.Scale(new SizeF(dpi, dpi));
                }
                Scale(new SizeF(dpi, dpi));
            }
            ApplyFonts(originalFonts);
            // Clamping waits until Shown, when the window has a handle and a screen to measure.
            Shown += (sender, args) =>
            {
                ClampToScreen();
                UpdateHeader();
            };
            UpdateHeader();
        }

        /// <summary>
        /// Reacts only to message 0x02E0, and only once the handle exists and Native.Dpi reports a
        /// value more than 0.01 away from the stored one.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg != 0x02E0 || !IsHandleCreated) return;
            float current = Native.Dpi(this);
            if (dpi <= 0 || Math.Abs(current - dpi) <= 0.01F) return;

            // Scaling is relative: moving from 1.5 to 1.0 gives factor 0.667, so a 20 px font
            // becomes about 13.3 px and bounds shrink to match.
            float factor = current / dpi;
            dpi = current;
            // Fonts are already in pixels after the first ApplyFonts, so pixel mode multiplies
            // their current size by the factor.
            Dictionary<Control, Font> fonts = CaptureFonts(true, factor);
            foreach (FlowLayoutPanel page in pages)
            {
                if (page.Parent == null) page.Scale(new SizeF(factor, factor));
            }
            Scale(new SizeF(factor, factor));
            ApplyFonts(fonts);
            ClampToScreen();
        }

        /// <summary>
        /// Walks the form and each unparented page and builds a replacement pixel-unit font for
        /// every control. With pixel false the size is converted from points at 96 per 72, so 10 pt
        /// becomes 13.33 px, and at factor 1.5 it becomes 20 px. Nothing is applied here; the
        /// caller sets the fonts after scaling the layout.
        /// </summary>
        Dictionary<Control, Font> CaptureFonts(bool pixel, float factor)
        {
            Dictionary<Control, Font> fonts = new Dictionary<Control, Font>();
            Action<Control> visit = null;
            visit = control =>
            {
                Font source = control.Font;
                float size = pixel ? source.Size : source.SizeInPoints * 96F / 72F;
                // Every control gets its own explicit font, so children stop inheriting from their
                // parents and each one is sized exactly once per pass.
                fonts[control] = new Font(source.FontFamily,
                                          size * factor,
                                          source.Style,
                                          GraphicsUnit.Pixel);
                foreach (Control child in control.Controls) visit(child);
            };
            visit(this);
            foreach (FlowLayoutPanel page in pages)
            {
                if (page.Parent == null) visit(page);
            }
            return fonts;
        }

        void ApplyFonts(Dictionary<Control, Font> fonts)
        {
            foreach (KeyValuePair<Control, Font> entry in fonts) entry.Key.Font = entry.Value;
        }

        /// <summary>
        /// Shrinks the window to leave at least 12 px per side inside the monitor's working area,
        /// then centers it; e.g. a window 862 px tall in a 728 px area becomes 704 px tall with its
        /// top 12 px down.
        /// </summary>
        void ClampToScreen()
        {
            Rectangle area = Screen.FromControl(this).WorkingArea;
            Size = new Size(Math.Min(Width, area.Width - 24), Math.Min(Height, area.Height - 24));
            Location = new Point(area.Left + (area.Width - Width) / 2,
                                 area.Top + (area.Height - Height) / 2);
        }

        /// <summary>
        /// Adds a wrapping label to a page and returns it so callers can change its text later.
        /// </summary>
        Label AddText(FlowLayoutPanel page, string text, bool bold)
        {
            Label label = new Label
            {
                Text = text,
                UseMnemonic = false,
                AutoSize = true,
                MaximumSize = new Size(394, 0),
                Font = new Font("Segoe UI", bold ? 11F : 9.5F,
                    bold ? FontStyle.Bold : FontStyle.Regular),
                Margin = new Padding(0, bold ? 16 : 6, 0, 8),
                ForeColor = bold ? Art.Ink : Art.Muted
            };
            page.Controls.Add(label);
            return label;
        }

        /// <summary>
        /// Adds a Help link and a hidden explanation label; each click toggles the label and swaps
        /// the plus or minus sign in the link.
        /// </summary>
        void Help(FlowLayoutPanel page, string text)
        {
            LinkLabel link = new LinkLabel
            {
                Text = "Help +",
                AutoSize = true,
                LinkColor = Color.FromArgb(43, 108, 139),
                Margin = new Padding(0, 10, 0, 4)
            };
            Label label = new Label
            {
                Text = text,
                AutoSize = true,
                MaximumSize = new Size(394, 0),
                Visible = false,
                ForeColor = Art.Muted,
                Margin = new Padding(0, 4, 0, 16)
            };
            link.LinkClicked += (sender, args) =>
            {
                label.Visible = !label.Visible;
                link.Text = label.Visible ? "Help −" : "Help +";
            };
            page.Controls.Add(link);
            page.Controls.Add(label);
        }

        /// <summary>
        /// Builds a drop-down list and preselects an item by value; if the value is not among the
        /// items the selection stays empty, which BuildFrequency uses to detect custom intervals.
        /// </summary>
        ComboBox Select(FlowLayoutPanel page, object[] items, object selected)
        {
            ComboBox box = new ComboBox
            {
                DropDownStyle = ComboBoxStyle.DropDownList,
                Width = 240,
                Margin = new Padding(0, 0, 0, 8),
                AccessibleName = "Select option"
            };
            box.Items.AddRange(items);
            box.SelectedItem = selected;
            page.Controls.Add(box);
            return box;
        }
    }
}
