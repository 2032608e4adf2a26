/*
 * The saved data: the user's preferences, the reminder timer, today's click count and the undo
 * snapshots of the most recent "I drank". Store writes all of it to one file and Engine changes
 * it. The fields are public so the serializer and SettingsWindow.Save can set them.
 */
using System;

namespace WaterBreak {
    [Serializable]
    internal sealed class Preferences {
        /// <summary>
        /// Interval and Snooze are minutes; Days is a weekly mask with Sunday at bit 0, so 62 is
        /// Monday to Friday; Start and End are minutes after midnight; an X of int.MinValue means
        /// no saved position.
        /// </summary>
        public int Interval = 45, Days = 62, Start = 9 * 60, End = 17 * 60, Snooze = 10, X = int.MinValue, Y;
        public bool AllDay, Sound = true, Launch, AlwaysOnTop = true, TrackCount = true, Onboarded;
        public string Size = "Compact";
    }
    [Serializable]
    internal sealed class ReminderState {
        /// <summary>
        /// Session is the start of the schedule session the engine last saw, null in quiet hours,
        /// so that Tick notices a session beginning or ending.
        /// </summary>
        public DateTimeOffset? Due, PausedUntil, Session;
        internal ReminderState Copy() { return (ReminderState)MemberwiseClone(); }
    }
    [Serializable]
    internal sealed class Counter {
        /// <summary>
        /// Day is the local date the count belongs to; six clicks fill the glass.
        /// </summary>
        public int Count; public DateTime Day;
        public float Fill { get { return Math.Min(1f, Count / 6f); } }
        internal Counter Copy() { return (Counter)MemberwiseClone(); }
    }
    [Serializable]
    internal sealed class StoredData {
        /// <summary>
        /// Undo is the timer and UndoCounter the counter as they were before the last "I drank";
        /// both are null when there is nothing to undo.
        /// </summary>
        public Preferences Preferences = new Preferences(); public ReminderState State = new ReminderState(); public Counter Counter = new Counter();
        public ReminderState Undo; public Counter UndoCounter;
    }
}
