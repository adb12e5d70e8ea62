using UnityEngine;

/// <summary>
/// A ramp's springboard flex: a launch squashes the ramp sprite, which then wobbles back to rest
/// over half a second.
/// </summary>
public sealed class RashRampVisual : MonoBehaviour
{
    const float Settle = .5f;
    Vector3 restScale = Vector3.one;
    float age = Settle;
    public void Initialize()
    {
        restScale = transform.localScale;
        age = Settle;
    }
    public void Launch() => age = 0;
    public void Step(float dt)
    {
        if (age >= Settle) return;
        age = Mathf.Min(Settle, age + Mathf.Max(0, dt));
        // A damped wobble: 18% squash at launch, four swings, fading to nothing at Settle.
        float flex = .18f * Mathf.Cos(age * 25f) * (1 - age / Settle);
        transform.localScale = new Vector3(restScale.x * (1 + flex * .5f), restScale.y * (1 - flex), restScale.z);
    }
    public void ResetPose()
    {
        age = Settle;
        transform.localScale = restScale;
    }
}
