/*
 * The reminder engine: brings the saved data up to the current time and carries out each action of
 * the card, the tray menu and Settings on it. Times are instants; the schedule and the counter's
 * day are read in Zone.
 */
using System;

namespace WaterBreak {
    internal sealed class Engine {
        internal StoredData Data; internal TimeZoneInfo Zone;
        internal Engine(StoredData data, TimeZoneInfo zone) { Data = data; Zone = zone; }
        /// <summary>
        /// True when something changed that must be saved: the counter's midnight reset, a pause
        /// that ended, or a session that began or ended. Every new session starts with a fresh
        /// interval.
        /// </summary>
        internal bool Tick(DateTimeOffset now) {
            bool changed = false; ReminderState s = Data.State; DateTime today = TimeZoneInfo.ConvertTime(now, Zone).Date;
            if (Data.Counter.Day != today) { Data.Counter = new Counter { Day = today }; changed = true; }
            // Forgetting the session when a pause ends has the check below start a fresh interval
            // if the schedule is active; otherwise the next session starts one.
            if (s.PausedUntil <= now) { s.PausedUntil = null; s.Session = null; changed = true; }
            DateTimeOffset? session = Schedule.Current(Data.Preferences, now, Zone);
            if (session != s.Session) { s.Session = session; s.Due = session.HasValue ? now.AddMinutes(Data.Preferences.Interval) : (DateTimeOffset?)null; changed = true; }
            return changed;
        }
        internal bool IsPaused(DateTimeOffset now) { return Data.State.PausedUntil > now; }
        internal bool IsDue(DateTimeOffset now) { return !IsPaused(now) && Data.State.Due <= now && Schedule.Current(Data.Preferences, now, Zone) != null; }
        internal void Pause(DateTimeOffset now, DateTimeOffset until) { Data.State.PausedUntil = until; }
        internal void Resume(DateTimeOffset now) { Data.State.PausedUntil = null; Fresh(now, false); }
        /// <summary>
        /// Keeps the timer and, while tracking, the counter as they were, then counts the click.
        /// </summary>
        internal void Drink(DateTimeOffset now) {
            Data.Undo = Data.State.Copy(); Data.UndoCounter = Data.Preferences.TrackCount ? Data.Counter.Copy() : null;
            if (Data.Preferences.TrackCount) Data.Counter.Count++; Fresh(now, true);
        }
        internal void Snooze(DateTimeOffset now, int minutes) { Data.State.Due = now.AddMinutes(minutes); }
        /// <summary>
        /// A fresh interval from now; only Drink's restart can be undone, any other drops the undo
        /// snapshots.
        /// </summary>
        internal void Fresh(DateTimeOffset now, bool undoable) {
            if (!undoable) { Data.Undo = null; Data.UndoCounter = null; }
            Data.State.Due = now.AddMinutes(Data.Preferences.Interval);
        }
        internal void Undo(DateTimeOffset now) {
            if (Data.Undo == null) return; Data.State.Due = Data.Undo.Due; if (Data.UndoCounter != null) Data.Counter = Data.UndoCounter;
            Data.Undo = null; Data.UndoCounter = null;
        }
        /// <summary>
        /// One less today; false at zero. The countdown is left as it is.
        /// </summary>
        internal bool Decrement(DateTimeOffset now) { if (Data.Counter.Count <= 0) return false; Data.Counter.Count--; return true; }
        /// <summary>
        /// After a schedule change or the first save: fresh timing for the current session.
        /// </summary>
        internal void Reset(DateTimeOffset now) { Data.State.Session = Schedule.Current(Data.Preferences, now, Zone); Fresh(now, false); }
    }
}
