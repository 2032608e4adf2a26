/*
 * Moves the glass's water level toward its target at a steady speed, by the real time passed, so a
 * late animation tick catches up instead of slowing the fill down.
 */
using System;

namespace WaterBreak {
    internal sealed class FillTween {
        /// <summary>
        /// Levels per second: one click's sixth of the glass takes a third of a second.
        /// </summary>
        const double Speed = 0.5;
        internal float Value { get; private set; }
        internal float Target { get; private set; }
        internal bool Active { get { return Value != Target; } }
        /// <summary>
        /// Immediate jumps to target at once, which stops the tween.
        /// </summary>
        internal void SetTarget(float target, bool immediate) { Target = target; if (immediate) Value = target; }
        internal void Advance(double seconds) { float step = (float)(seconds * Speed); Value = Value < Target ? Math.Min(Target, Value + step) : Math.Max(Target, Value - step); }
    }
}
