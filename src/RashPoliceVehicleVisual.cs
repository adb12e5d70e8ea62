using UnityEngine;

/// <summary>
/// Sprite art of the police car or helicopter: a sheet of two frames stacked upward (light bar or
/// rotor), alternating eight times a second, from the country's Police folder or the shared one.
/// </summary>
public sealed class RashPoliceVehicleVisual : MonoBehaviour
{
    SpriteRenderer image;
    Transform root;
    RashPoliceVehicles.Kind kind;
    int track = -1;
    Sprite[] frames;
    float clock;
    public void Initialize(Transform vehicleRoot)
    {
        root = vehicleRoot;
        image = GetComponent<SpriteRenderer>();
    }
    public void SetType(RashPoliceVehicles.Kind type, int trackIndex)
    {
        if (type == kind && trackIndex == track) return;
        kind = type; track = trackIndex;
        Free();
        Texture2D sheet = RashTrafficVisual.CountryArt(trackIndex, "Police/" + (type == RashPoliceVehicles.Kind.Helicopter ? "helicopter" : "car"));
        if (sheet) frames = RashTrafficVisual.Cells(sheet, 2);
        clock = 0;
    }
    public void Step(float dt, bool hasArt)
    {
        clock = (clock + Mathf.Max(0, dt)) % 60f;
        if (!image) return;
        image.sprite = frames == null ? null : frames[Mathf.FloorToInt(clock * 8) % frames.Length];
        image.enabled = hasArt && image.sprite;
    }
    void Free()
    {
        if (frames != null) foreach (Sprite s in frames) if (s) Destroy(s);
        frames = null;
    }
    void OnEnable() => Camera.onPreCull += Face;
    void OnDisable() => Camera.onPreCull -= Face;
    void Face(Camera camera)
    {
        if (root && root.gameObject.activeInHierarchy) transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0);
    }
    void OnDestroy() => Free();
}
