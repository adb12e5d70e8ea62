using UnityEngine;

/// <summary>
/// Sprite art of one traffic or cross-traffic car. A sheet holds three views of the same height
/// stacked upward: rear (bottom), front, side (top). The body is drawn in three key reds that the
/// paint replaces. The setters are called every frame, so the art is rebuilt only on a change.
/// </summary>
public sealed class RashTrafficVisual : MonoBehaviour
{
    static readonly Color32[] Keys = { new Color32(182, 0, 0, 255), new Color32(146, 0, 0, 255), new Color32(109, 0, 0, 255) };
    /// <summary>Paints 0 to 9.</summary>
    static readonly Color32[] Paints =
    {
        new Color32(255, 36, 0, 255), new Color32(255, 255, 255, 255), new Color32(36, 73, 219, 255), new Color32(255, 219, 0, 255), new Color32(0, 146, 73, 255),
        new Color32(73, 73, 73, 255), new Color32(182, 109, 36, 255), new Color32(146, 182, 219, 255), new Color32(146, 0, 146, 255), new Color32(219, 109, 0, 255)
    };
    SpriteRenderer image;
    Renderer[] fallback = new Renderer[0];
    int type = -1, track = -1, paint = -1;
    Texture2D source, painted;
    readonly Sprite[] views = new Sprite[3];
    public void Initialize(Renderer[] cubes)
    {
        image = GetComponent<SpriteRenderer>();
        fallback = cubes ?? new Renderer[0];
    }
    public void SetNativeType(int nativeType, int trackIndex)
    {
        if (nativeType == type && trackIndex == track) return;
        type = nativeType; track = trackIndex;
        source = CountryArt(trackIndex, "Traffic/car_" + nativeType);
        Rebuild();
    }
    public void SetPaint(int value)
    {
        if (value == paint) return;
        paint = value;
        Rebuild();
    }
    /// <summary>The country's own art when it has some, else the shared art.</summary>
    public static Texture2D CountryArt(int trackIndex, string path)
    {
        Texture2D own = Resources.Load<Texture2D>("RoadRash3/Countries/" + RashCountryCatalog.Get(trackIndex).key + "/" + path);
        return own ? own : Resources.Load<Texture2D>("RoadRash3/" + path);
    }
    /// <summary>Cuts a sheet into equal cells stacked upward, each standing on its bottom centre.</summary>
    public static Sprite[] Cells(Texture2D sheet, int count, Sprite[] into = null)
    {
        Sprite[] cells = into ?? new Sprite[count];
        int height = sheet.height / count;
        for (int i = 0; i < count; i++)
            cells[i] = Sprite.Create(sheet, new Rect(0, i * height, sheet.width, height), new Vector2(.5f, 0), 1f / RashRiderAnimation.UnitsPerPixel);
        return cells;
    }
    void Rebuild()
    {
        if (!image) image = GetComponent<SpriteRenderer>();
        Free();
        bool art = source && type >= 0;
        foreach (Renderer r in fallback) if (r) r.enabled = !art;
        if (!art) { if (image) image.sprite = null; return; }
        Color32[] pixels = RashRiderPixels.Read(source);
        Color32 light, mid, dark;
        RashRiderAppearance.Shades(Paints[Mathf.Abs(paint) % Paints.Length], out light, out mid, out dark);
        Color32[] target = { light, mid, dark };
        for (int p = 0; p < pixels.Length; p++)
            for (int i = 0; i < 3; i++) if (pixels[p].a != 0 && pixels[p].Equals(Keys[i])) { pixels[p] = target[i]; break; }
        painted = new Texture2D(source.width, source.height, TextureFormat.RGBA32, false) { name = source.name + " paint " + paint, filterMode = FilterMode.Point };
        painted.SetPixels32(pixels); painted.Apply(false);
        Cells(painted, 3, views);
        if (image) image.sprite = views[0];
    }
    void Free()
    {
        for (int i = 0; i < views.Length; i++) { if (views[i]) Destroy(views[i]); views[i] = null; }
        if (painted) Destroy(painted);
        painted = null;
    }
    void OnEnable() => Camera.onPreCull += Face;
    void OnDisable() => Camera.onPreCull -= Face;
    /// <summary>
    /// The view follows the angle between the car's heading and the camera's: within 45 degrees the
    /// camera sees the rear, beyond 135 the front, otherwise the side (mirrored for the other side).
    /// </summary>
    void Face(Camera camera)
    {
        if (!image || !views[0]) return;
        float cameraYaw = camera.transform.eulerAngles.y;
        float relative = Mathf.DeltaAngle(transform.parent ? transform.parent.eulerAngles.y : 0, cameraYaw);
        float size = Mathf.Abs(relative);
        image.sprite = views[size <= 45 ? 0 : size >= 135 ? 1 : 2];
        image.flipX = size > 45 && size < 135 && relative > 0;
        transform.rotation = Quaternion.Euler(0, cameraYaw, 0);
    }
    void OnDestroy() => Free();
}
