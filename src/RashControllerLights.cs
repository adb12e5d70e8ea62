/*
 * Turns race state into one light cue and colour for a controller, advanced once per frame by
 * Step. The cue follows a fixed priority: not racing, crash, stun, nitro, chase, then the stamina
 * gradient. Step keeps three pieces of state that Reset clears: a wrapping phase clock for the
 * blink and pulse patterns, a short crash timer, and the last fall count it saw.
 */
using UnityEngine;

/// <summary>Presentation-only mapping of controller-light states.</summary>
public sealed class RashControllerLights {
    public enum Cue { Neutral, Stamina, Police, Nitro, Stun, Crash }
    public static readonly Color Neutral = new Color(.03f, .15f, .65f);
    /// <summary>
    /// Seconds since reset, wrapped at 60; at that wrap the stun, police and nitro patterns all sit
    /// at whole cycles, so none of them jumps.
    /// </summary>
    private float phase;
    private float crash;
    /// <summary>
    /// Fall count from the previous Step. A higher count means a new crash and a lower count means
    /// a restart.
    /// </summary>
    private int falls;
    public Cue CurrentCue { get; private set; }
    public Color CurrentColor { get; private set; } = Neutral;

    /// <summary>
    /// Stamina is read on a 0 to 100 scale and clamped. For example, 25 gives 0.25, halfway from
    /// red to yellow, and 75 gives halfway from yellow to green.
    /// </summary>
    public static Color StaminaColor(float stamina) {
        float value = Mathf.Clamp01(stamina / 100f);
        return value < .5f
            ? Color.Lerp(Color.red, Color.yellow, value * 2f)
            : Color.Lerp(Color.yellow, Color.green, (value - .5f) * 2f);
    }

    /// <summary>
    /// Pass the current fall count, or the next Step during a race will treat any existing falls as
    /// a fresh crash.
    /// </summary>
    public void Reset(int fallCount = 0) {
        phase = crash = 0;
        falls = fallCount;
        CurrentCue = Cue.Neutral;
        CurrentColor = Neutral;
    }

    public void Step(float dt, bool racing, float stamina, bool chasing, bool stunned, bool boosting, int fallCount) {
        // Negative frame times are clamped so the phase and the crash timer never run backward.
        dt = Mathf.Max(0, dt);
        phase = (phase + dt) % 60;
        crash = Mathf.Max(0, crash - dt);

        if (fallCount < falls) crash = 0;                    // restart began
        if (racing && fallCount > falls) crash = .30f;       // red crash interrupt
        falls = fallCount;

        if (!racing) {
            crash = 0;
            CurrentCue = Cue.Neutral;
            CurrentColor = Neutral;
        } else if (crash > 0) {
            CurrentCue = Cue.Crash;
            CurrentColor = Color.red;
        } else if (stunned) {
            CurrentCue = Cue.Stun;
            // phase * 8 changes parity every 0.125 s, so the light blinks between the two colours
            // every eighth of a second.
            CurrentColor = Mathf.FloorToInt(phase * 8) % 2 == 0 ? new Color(.1f, .8f, 1) : new Color(.02f, .04f, .18f);
        } else if (boosting) {
            CurrentCue = Cue.Nitro;
            // The sine argument phase * 3π completes 1.5 cycles per second, so the blend between
            // the two blues swings back and forth about every 0.67 s.
            CurrentColor = Color.Lerp(new Color(.05f, .25f, 1), new Color(.5f, .05f, 1), .5f + .5f * Mathf.Sin(phase * Mathf.PI * 3));
        } else if (chasing) {
            CurrentCue = Cue.Police;
            // The colour swaps between red and blue every 0.25 s.
            CurrentColor = Mathf.FloorToInt(phase * 4) % 2 == 0 ? Color.red : Color.blue;
        } else {
            CurrentCue = Cue.Stamina;
            CurrentColor = StaminaColor(stamina);
        }
    }
}
