using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;

/// <summary>
/// Rumble and light bar on the active gamepad. Impacts add timed pulses; each Step sends the
/// strongest live pulse per motor (only while rumble is allowed) and the light colour, and only when
/// they changed. A DualSense gets both through RashDualSenseOutput; other pads get the motors.
/// Stop and Release are safe at any time, also before the first Step.
/// </summary>
public sealed class RashHaptics
{
    sealed class Pulse { public float low, high, left; }
    readonly List<Pulse> pulses = new List<Pulse>();
    readonly RashDualSenseOutput dualSense = new RashDualSenseOutput();
    Gamepad pad;
    float sentLow, sentHigh;
    Color sentColor;
    /// <summary>True when the next Step must send even if nothing changed.</summary>
    bool resend = true;
    public void Impact(float low, float high, float seconds)
    {
        if (seconds > 0) pulses.Add(new Pulse { low = Mathf.Clamp01(low), high = Mathf.Clamp01(high), left = seconds });
    }
    public void Step(Gamepad next, float unscaledDt, bool rumbleAllowed, Color lightColor)
    {
        // A new or lost device: the old one is silenced and forgotten first.
        if (next != pad) { Release(); pad = next; }
        float low = 0, high = 0;
        for (int i = pulses.Count - 1; i >= 0; i--)
        {
            Pulse p = pulses[i];
            if (rumbleAllowed) { low = Mathf.Max(low, p.low); high = Mathf.Max(high, p.high); }
            p.left -= Mathf.Max(0, unscaledDt);
            if (p.left <= 0) pulses.RemoveAt(i);
        }
        if (pad == null || !pad.added) return;
        if (!resend && low == sentLow && high == sentHigh && (!(pad is DualSenseGamepadHID) || lightColor == sentColor)) return;
        resend = !Send(low, high, lightColor);
        sentLow = low; sentHigh = high; sentColor = lightColor;
    }
    /// <summary>Motors off now; the device and its light colour are kept.</summary>
    public void Stop()
    {
        pulses.Clear();
        if (pad == null || !pad.added || sentLow == 0 && sentHigh == 0) return;
        resend = !Send(0, 0, sentColor);
        sentLow = sentHigh = 0;
    }
    /// <summary>Everything off and the device forgotten, so a background app never rumbles.</summary>
    public void Release()
    {
        pulses.Clear();
        if (pad != null && pad.added) pad.ResetHaptics();
        pad = null;
        dualSense.Forget();
        sentLow = sentHigh = 0; sentColor = Color.clear; resend = true;
    }
    bool Send(float low, float high, Color color)
    {
        if (pad is DualSenseGamepadHID ps) return dualSense.Send(ps, low, high, color);
        pad.SetMotorSpeeds(low, high);
        return true;
    }
}
