using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The cut scene after a race (success, loss, arrest, wreck) or a cleared level. Frames are
/// RoadRash3/Scenes/&lt;outcome&gt;/frame_000, frame_001 ... (320x224), shown 10 a second; the last
/// one is held 2.5 s and then the scene completes. A scene without frames is complete at once, and
/// a scene never runs longer than 18 s, so the 20 s and 30 s skip steps always finish it.
/// </summary>
public sealed class RashFinishScene : MonoBehaviour
{
    public enum Outcome { Success, Loss, Arrest, Wreck, LevelClear }
    const float FrameRate = 10f, Hold = 2.5f, MaxLength = 18f;
    const string Chars = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ ?!,.;:$()+-'=/";
    readonly List<Texture2D> frames = new List<Texture2D>();
    float time;
    bool paused;
    Texture2D output;
    string drawn;
    public Outcome Category { get; private set; }
    public int FrameCount => frames.Count;
    float Length => frames.Count == 0 ? 0 : Mathf.Min(frames.Count / FrameRate + Hold, MaxLength);
    public bool Complete => time >= Length;
    /// <summary>A variant of 0 or more picks the folder &lt;outcome&gt;_&lt;variant&gt;; -1 the plain one.</summary>
    public void Begin(Outcome outcome, int variant)
    {
        Clear();
        Category = outcome;
        string folder = "RoadRash3/Scenes/" + outcome.ToString().ToLowerInvariant() + (variant >= 0 ? "_" + variant : "") + "/frame_";
        for (int i = 0; i < 1000; i++)
        {
            Texture2D frame = Resources.Load<Texture2D>(folder + i.ToString("000"));
            if (!frame) break;
            frames.Add(frame);
        }
    }
    public void Step(float dt)
    {
        if (!paused) time += Mathf.Max(0, dt);
    }
    public void SetPaused(bool value) => paused = value;
    public void Clear()
    {
        frames.Clear(); time = 0; drawn = null;
    }
    /// <summary>The current frame with the continue prompt on a black strip at the bottom.</summary>
    public void Draw(float sw, float sh, string continuePrompt)
    {
        Color old = GUI.color; GUI.color = Color.black;
        GUI.DrawTexture(new Rect(0, 0, sw, sh), Texture2D.whiteTexture);
        GUI.color = old;
        int index = Mathf.Min(frames.Count - 1, Mathf.FloorToInt(time * FrameRate));
        string key = index + "|" + continuePrompt;
        if (key != drawn)
        {
            drawn = key;
            if (!output) output = new Texture2D(320, 224, TextureFormat.RGBA32, false) { name = "Finish scene", filterMode = FilterMode.Point };
            Color32[] pixels = new Color32[320 * 224];
            if (index >= 0)
            {
                Color32[] source = RashRiderPixels.Read(frames[index]);
                if (source.Length == pixels.Length) source.CopyTo(pixels, 0);
            }
            for (int i = 0; i < 320 * 19; i++) pixels[i] = new Color32(0, 0, 0, 255);
            Text(pixels, (continuePrompt ?? "").ToUpperInvariant(), 211);
            output.SetPixels32(pixels); output.Apply(false);
        }
        GUI.DrawTexture(RashMenuGraphics.Destination(sw, sh), output);
    }
    /// <summary>Centred gold 8x8 text with its top at row y (rows counted from the top).</summary>
    static void Text(Color32[] pixels, string text, int y)
    {
        Texture2D font = Resources.Load<Texture2D>("RoadRash3/Menus/font_gold");
        if (!font) return;
        Color32[] glyphs = RashRiderPixels.Read(font);
        int x = (320 - text.Length * 8) / 2, stride = Chars.Length * 8;
        foreach (char c in text)
        {
            int g = Chars.IndexOf(c);
            if (g >= 0 && x >= 0 && x + 8 <= 320)
                for (int row = 0; row < 8; row++) for (int column = 0; column < 8; column++)
                {
                    Color32 v = glyphs[(7 - row) * stride + g * 8 + column];
                    if (v.a != 0) pixels[(223 - y - row) * 320 + x + column] = v;
                }
            x += 8;
        }
    }
    void OnDestroy()
    {
        if (output) Destroy(output);
    }
}
