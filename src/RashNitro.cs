using UnityEngine;

/// <summary>
/// Nitro charges for one race. A boost starts on the nitro button, or on a second gas tap within
/// 0.3 s when double-tapping is enabled, with the throttle open, the rider ready and a charge left. It lasts
/// 3 s and braking ends it.
/// </summary>
public sealed class RashNitro
{
    const float Boost = 3f, TapWindow = .3f;
    float tapTime;
    public int Charges { get; private set; }
    public float Remaining { get; private set; }
    /// <summary>True only on the step a boost begins.</summary>
    public bool Started { get; private set; }

    public void Reset(int charges)
    {
        Charges = Mathf.Max(0, charges); Remaining = tapTime = 0; Started = false;
    }

    public void Step(float dt, bool gasTapped, bool gasHeld, bool brakeHeld, bool ready, bool nitroButton, bool doubleTapEnabled)
    {
        Started = false;
        Remaining = brakeHeld ? 0 : Mathf.Max(0, Remaining - dt);
        bool doubleTap = doubleTapEnabled && gasTapped && tapTime > 0;
        tapTime = gasTapped && !doubleTap ? TapWindow : Mathf.Max(0, tapTime - dt);
        if (!(nitroButton || doubleTap) || !ready || !gasHeld || Charges <= 0 || Remaining > 0 || brakeHeld) return;
        if (doubleTap) tapTime = 0;
        Charges--; Remaining = Boost; Started = true;
    }
}
