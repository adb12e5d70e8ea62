/*
 * Holds the presentation mode, optionally stored in PlayerPrefs, and draws it over a viewport. Any
 * mode other than Normal draws a full-viewport quad using a material built at runtime from a
 * Resources shader. Cycle or an announced SetMode renders the mode name from a bitmap font into a
 * small texture shown for 1.25 s. Draw acts only on Repaint, so it belongs in OnGUI. Dispose
 * destroys the runtime material and label.
 */
using UnityEngine;

/// <summary>
/// Final presentation state for the fixed 796×448 logical frame.
/// Runtime material construction prevents a missing meta/material asset from
/// bypassing the shader.
/// </summary>
public sealed class RashDisplayFilter : System.IDisposable
{
    public RashDisplayMode Mode { get; private set; }
    public string Name => Mode == RashDisplayMode.CRTFilter ? "CRT FILTER" : Mode == RashDisplayMode.Interlaced ? "INTERLACED" : "NORMAL";
    public Material Material => material;
    public bool Available => material && material.shader.isSupported;
    const string Key = "RASH_DISPLAY_FILTER_V1";
    const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/";
    readonly bool persist;
    readonly Material material;
    Texture2D notice;
    float noticeUntil;
    public RashDisplayFilter(bool saveSettings = false)
    {
        persist = saveSettings;
        var shader = Resources.Load<Shader>("RoadRash3/Display/RashDisplayFilter");
        if (shader) material = new Material(shader) { name = "RASH final display filter", hideFlags = HideFlags.HideAndDontSave };
        // Stored values are clamped to 0–2 so any saved int maps to a mode. Without persistence
        // the filter starts at mode 0.
        Mode = (RashDisplayMode)(persist ? Mathf.Clamp(PlayerPrefs.GetInt(Key, 0), 0, 2) : 0);
    }
    public void SetMode(RashDisplayMode mode, bool announce = false)
    {
        Mode = (RashDisplayMode)Mathf.Clamp((int)mode, 0, 2);
        if (persist) { PlayerPrefs.SetInt(Key, (int)Mode); PlayerPrefs.Save(); }
        if (announce) { noticeUntil = Time.unscaledTime + 1.25f; BuildNotice(); }
        Debug.Log("RASH_DISPLAY_FILTER: " + Name);
    }
    /// <summary>
    /// Steps through the modes 0→1→2→0 and announces the change.
    /// </summary>
    public void Cycle() => SetMode((RashDisplayMode)(((int)Mode + 1) % 3), true);
    public void PrepareMaterial(int phase)
    {
        if (!material) return;
        material.SetFloat("_Mode", (float)Mode);
        // Passes the logical frame size and its reciprocals to the shader.
        material.SetVector("_LogicalSize", new Vector4(796f, 448f, 1f / 796f, 1f / 448f));
    }
    public void Draw(Rect viewport)
    {
        if (Event.current.type != EventType.Repaint) return;
        // Nothing is drawn when the shader is unsupported or the mode is Normal.
        if (Mode != RashDisplayMode.Normal && Available)
        {
            PrepareMaterial(0);
            Graphics.DrawTexture(viewport, Texture2D.whiteTexture, material);
        }
        if (notice && Time.unscaledTime < noticeUntil)
        {
            // Scaling keeps the label's size and position proportional to the 796-wide frame.
            float scale = viewport.width / 796f;
            GUI.DrawTexture(new Rect(viewport.center.x - 96f * scale, viewport.y + 10f * scale,
                192f * scale, 12f * scale), notice);
        }
    }
    void BuildNotice()
    {
        if (!notice) notice = new Texture2D(192, 12, TextureFormat.RGBA32, false) { name = "Display mode label", filterMode = FilterMode.Point };
        var font = Resources.Load<Texture2D>("RoadRash3/Menus/font_gold").GetPixels32();
        var pixels = new Color32[192 * 12];
        // The label is centered at 8 px per glyph: "CRT FILTER" is 80 px wide, so it starts at 56.
        var label = Name; int first = (192 - label.Length * 8) / 2;
        // The font row holds every glyph in Chars side by side. Glyph g occupies columns g·8
        // onward, and rows are read as 7−y because texture rows start at the bottom.
        int cell = Chars.Length * 8;
        // Shade 0 draws a black copy one pixel right and down, then shade 1 draws the font colors
        // over it.
        for (int shade = 0; shade < 2; shade++)
        for (int i = 0; i < label.Length; i++)
        {
            // Characters missing from Chars leave a blank cell.
            int g = Chars.IndexOf(label[i]); if (g < 0) continue;
            for (int y = 0; y < 8; y++) for (int x = 0; x < 8; x++)
            {
                var v = font[(7 - y) * cell + g * 8 + x];
                if (v.a == 0) continue;
                int px = first + i * 8 + x + (shade == 0 ? 1 : 0), py = 9 - y - (shade == 0 ? 1 : 0);
                pixels[py * 192 + px] = shade == 0
                    ? new Color32(0, 0, 0, 255)
                    : v;
            }
        }
        notice.SetPixels32(pixels); notice.Apply(false);
    }
    public void Dispose()
    {
        if (material) Object.Destroy(material);
        if (notice) Object.Destroy(notice);
    }
}
