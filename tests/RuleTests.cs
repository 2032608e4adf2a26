// The rules that the jobs rest on, through Schedule, Engine, Store, Docking and FillTween.
using System;
using System.Drawing;
using System.IO;
using WaterBreak;
using Xunit;

public class RuleTests {
    /// <summary>
    /// Tests work in UTC, except where a test builds its own zone, so results do not depend on the
    /// machine's time zone.
    /// </summary>
    static readonly TimeZoneInfo Utc = TimeZoneInfo.Utc;
    /// <summary>
    /// Monday 14 December 2026, UTC.
    /// </summary>
    static DateTimeOffset Monday(int hour, int minute = 0) { return new DateTimeOffset(2026, 12, 14, hour, minute, 0, TimeSpan.Zero); }

    [Fact]
    public void ScheduleFindsSessionsByDayAndHour() {
        // A fresh Preferences covers weekdays from 9:00. At 10:00 Monday the session began at
        // 9:00, at 8:00 none has begun, and Saturday, two days back, has none.
        var weekdays = new Preferences();
        Assert.Equal(Monday(9), Schedule.Current(weekdays, Monday(10), Utc));
        Assert.Null(Schedule.Current(weekdays, Monday(8), Utc));
        Assert.Null(Schedule.Current(weekdays, Monday(10).AddDays(-2), Utc));
        // Bit 1 is Monday and bit 0 is Sunday, as the Sunday case below confirms. This session
        // runs from Monday 22:00 across midnight to Tuesday 6:00. Tuesday 2:00 still belongs to
        // it, while Tuesday 23:00 has no session because Tuesday is not chosen.
        var overnight = new Preferences { Start = 22 * 60, End = 6 * 60, Days = 1 << 1 };
        Assert.Equal(Monday(22), Schedule.Current(overnight, Monday(2).AddDays(1), Utc));
        Assert.Null(Schedule.Current(overnight, Monday(23).AddDays(1), Utc));
        // An all-day Sunday session still holds at Sunday 23:59 and has ended by Monday 00:00, so
        // midnight is not inside it.
        var sundays = new Preferences { AllDay = true, Days = 1 };
        Assert.Equal(Monday(0).AddDays(-1), Schedule.Current(sundays, Monday(0).AddMinutes(-1), Utc));
        Assert.Null(Schedule.Current(sundays, Monday(0), Utc));
    }

    [Fact]
    public void NextStartSkipsTheWeekend() {
        // From Friday 18:00, three days before Monday, the next start skips Saturday and Sunday
        // and lands on Monday 9:00.
        Assert.Equal(Monday(9), Schedule.NextStart(new Preferences(), Monday(18).AddDays(-3), Utc));
    }

    [Fact]
    public void ToUtcTakesSkippedAndRepeatedTimes() {
        // The zone has one hour of daylight time from the second Sunday of March to the first
        // Sunday of November, both at 2:00, on a base offset of minus five hours.
        var rule = TimeZoneInfo.AdjustmentRule.CreateAdjustmentRule(new DateTime(2000, 1, 1), new DateTime(2099, 12, 31), TimeSpan.FromHours(1),
            TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 3, 2, DayOfWeek.Sunday),
            TimeZoneInfo.TransitionTime.CreateFloatingDateRule(new DateTime(1, 1, 1, 2, 0, 0), 11, 1, DayOfWeek.Sunday));
        TimeZoneInfo zone = TimeZoneInfo.CreateCustomTimeZone("Test", TimeSpan.FromHours(-5), "Test", "Test", "Test summer", new[] { rule });
        // On 8 March 2026 the clock jumps from 2:00 to 3:00, so 2:30 never happens. It is read
        // with the standard offset, giving 7:30 UTC.
        Assert.Equal(new DateTimeOffset(2026, 3, 8, 7, 30, 0, TimeSpan.Zero), Schedule.ToUtc(new DateTime(2026, 3, 8, 2, 30, 0), zone));
        // On 1 November 2026 the hour from 1:00 repeats. 1:30 resolves to the standard reading,
        // 6:30 UTC, not the daylight one, 5:30.
        Assert.Equal(new DateTimeOffset(2026, 11, 1, 6, 30, 0, TimeSpan.Zero), Schedule.ToUtc(new DateTime(2026, 11, 1, 1, 30, 0), zone));
    }

    static Engine AllDay(DateTimeOffset now) {
        var engine = new Engine(new StoredData(), Utc);
        // The preferences are changed before the first Tick. That Tick then sets the due time 45
        // minutes after now, 10:45 for a 10:00 start.
        engine.Data.Preferences.AllDay = true; engine.Data.Preferences.Days = 127;
        engine.Tick(now);
        return engine;
    }

    [Fact]
    public void EngineComesDueAfterTheIntervalOnlyInActiveHours() {
        Engine engine = AllDay(Monday(10));
        Assert.False(engine.IsDue(Monday(10, 44)));
        Assert.True(engine.IsDue(Monday(10, 45)));
        // A pause from 10:50 to 12:00 covers 11:00, so nothing is due there even though 10:45 has
        // passed.
        engine.Pause(Monday(10, 50), Monday(12));
        Assert.True(engine.IsPaused(Monday(11)));
        Assert.False(engine.IsDue(Monday(11)));
        // With default weekday hours and a tick at 16:30, the reminder is still not due at 17:30,
        // since by then the session is over.
        var quiet = new Engine(new StoredData(), Utc);
        quiet.Tick(Monday(16, 30));
        Assert.False(quiet.IsDue(Monday(17, 30)));
    }

    [Fact]
    public void EndedPauseStartsAFreshIntervalOrWaitsForTheNextSession() {
        Engine engine = AllDay(Monday(10));
        engine.Pause(Monday(10), Monday(12));
        // Tick returns true when the pause ends. The new due time is a full interval from the end:
        // 12:00 plus 45 minutes is 12:45.
        Assert.True(engine.Tick(Monday(12)));
        Assert.False(engine.IsPaused(Monday(12)));
        Assert.Equal(Monday(12, 45), engine.Data.State.Due);
        var weekdays = new Engine(new StoredData(), Utc);
        // This pause ends on Monday at 18:00, outside weekday hours, so nothing comes due that
        // evening. Tuesday's 9:00 tick starts the interval, due at 9:45.
        weekdays.Pause(Monday(16), Monday(18));
        weekdays.Tick(Monday(18));
        Assert.False(weekdays.IsDue(Monday(20)));
        Assert.True(weekdays.Tick(Monday(9).AddDays(1)));
        Assert.Equal(Monday(9, 45).AddDays(1), weekdays.Data.State.Due);
    }

    [Fact]
    public void DrinkUndoSkipAndDecrement() {
        Engine engine = AllDay(Monday(10));
        // A drink at 10:10 moves the due time to 10:55 and keeps the prior state. Undo at 10:11
        // brings back count 0 and the 10:45 due time.
        engine.Drink(Monday(10, 10));
        Assert.Equal(1, engine.Data.Counter.Count);
        Assert.Equal(Monday(10, 55), engine.Data.State.Due);
        engine.Undo(Monday(10, 11));
        Assert.Equal(0, engine.Data.Counter.Count);
        Assert.Equal(Monday(10, 45), engine.Data.State.Due);
        engine.Drink(Monday(10, 20));
        // Fresh at 10:30 clears the undo slot and restarts the interval, so the later Undo changes
        // nothing and the count stays 1.
        engine.Fresh(Monday(10, 30), false);
        Assert.Null(engine.Data.Undo);
        engine.Undo(Monday(10, 31));
        Assert.Equal(1, engine.Data.Counter.Count);
        // Decrement lowers the count only while it is above zero and returns false at zero. It
        // leaves the due time alone: 11:15 is the 10:30 Fresh plus 45 minutes, not the 11:05 from
        // the 10:20 drink.
        Assert.True(engine.Decrement(Monday(10, 32)));
        Assert.False(engine.Decrement(Monday(10, 33)));
        Assert.Equal(0, engine.Data.Counter.Count);
        Assert.Equal(Monday(11, 15), engine.Data.State.Due);
    }

    [Fact]
    public void CountResetsAtLocalMidnight() {
        // In a fixed UTC+2 zone, 21:00 UTC is 23:00 local and 21:59 is 23:59 the same day. 22:00
        // UTC is local midnight, when the count returns to zero and Tick reports the change.
        var engine = new Engine(new StoredData(), TimeZoneInfo.CreateCustomTimeZone("Plus two", TimeSpan.FromHours(2), "Plus two", "Plus two"));
        engine.Tick(Monday(21));
        engine.Data.Counter.Count = 3;
        Assert.False(engine.Tick(Monday(21, 59)));
        Assert.Equal(3, engine.Data.Counter.Count);
        Assert.True(engine.Tick(Monday(22)));
        Assert.Equal(0, engine.Data.Counter.Count);
    }

    [Fact]
    public void StoreRoundTripsAndWarnsInsteadOfThrowing() {
        string folder = JobTests.TempFolder();
        var data = new StoredData();
        // Undo holds a whole ReminderState, saved beside the current one.
        data.Preferences.Interval = 20; data.Counter.Count = 4; data.State.Due = Monday(10); data.Undo = new ReminderState { Due = Monday(9) };
        new Store(folder).Save(data);
        StoredData loaded = new Store(folder).Load();
        // X was never set, so it loads back as int.MinValue.
        Assert.Equal(new object[] { 20, 4, Monday(10), Monday(9), int.MinValue }, new object[] { loaded.Preferences.Interval, loaded.Counter.Count, loaded.State.Due, loaded.Undo.Due, loaded.Preferences.X });

        // settings.xml is the file the first Save wrote in folder, as the corrupt case below
        // shows. A Store given that file as its folder cannot save, and it sets Warning instead of
        // throwing.
        string file = Path.Combine(folder, "settings.xml");
        var blocked = new Store(file);
        blocked.Save(data);
        Assert.NotNull(blocked.Warning);

        // Unreadable content makes Load fall back to defaults, with the 45-minute interval, and
        // report the problem through Warning.
        File.WriteAllText(file, "not a saved state");
        var corrupt = new Store(folder);
        Assert.Equal(45, corrupt.Load().Preferences.Interval);
        Assert.NotNull(corrupt.Warning);
    }

    [Fact]
    public void DockingTakesTheClosestEdgeInsideTheArea() {
        var area = new Rectangle(0, 0, 1920, 1080);
        // The glass spans 1800 to 1842, which leaves 78 pixels to the right edge, nearer than the
        // 500 to the top, the 530 to the bottom or the 1800 to the left. So x becomes 1920 - 42 -
        // 10 = 1868 and y stays 500.
        Assert.Equal(new Point(1868, 500), Docking.Snap(new Rectangle(1800, 500, 42, 50), area, 10));
        // A glass beyond the lower-left corner is pulled inside with the margin of 10: x clamps to
        // 10 and y to 1080 - 50 - 10 = 1020.
        Assert.Equal(new Point(10, 1020), Docking.Snap(new Rectangle(-30, 1100, 42, 50), area, 10));
    }

    [Fact]
    public void FillTweenStopsAtItsTarget() {
        var fill = new FillTween();
        fill.SetTarget(1, false);
        // One small step does not reach the target, so the tween stays active until a larger step
        // lands exactly on 1 and stops.
        fill.Advance(1);
        Assert.True(fill.Active);
        fill.Advance(5);
        Assert.Equal(1f, fill.Value);
        Assert.False(fill.Active);
        // With true the value jumps straight to the target, and no animation runs.
        fill.SetTarget(0.2f, true);
        Assert.Equal(0.2f, fill.Value);
        Assert.False(fill.Active);
    }
}
