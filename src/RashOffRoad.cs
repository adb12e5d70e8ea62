using UnityEngine;

/// <summary>
/// Off the asphalt a bike cannot go faster than 24 units/s (about 50 mph): above that it loses 40
/// units/s², more than any bike gains, so the shoulder always slows it.
/// </summary>
public static class RashOffRoad
{
    const float Limit = 24f, Drag = 40f;
    public static float Step(float speed, float dt) => speed > Limit ? Mathf.Max(Limit, speed - Drag * dt) : speed;
}
