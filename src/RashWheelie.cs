using UnityEngine;

/// <summary>
/// Wheelie permission.
///
/// Ramps in up to 8 mph and fades out between 48 and 60 mph; none at or above 60 mph.
/// </summary>
public static class RashWheelie {
    public static float Amount(float mph) {
        // At zero speed or below, and at 60 mph or above, no wheelie is allowed at all.
        if (mph <= 0 || mph >= 60) return 0;
        // For example, at 4 mph the ramp-in term is 0.5, and at 54 mph the fade-out term is 0.5.
        return Mathf.SmoothStep(0, 1, mph / 8) * Mathf.SmoothStep(0, 1, (60 - mph) / 12);
    }
}
