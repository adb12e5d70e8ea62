using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Sprite-frame animation of one rider on its bike. Sheets live under RoadRash3/Combat/, 96
/// pixels wide with 80-pixel frames stacked upward from the bottom (frame 0 at the bottom), and are
/// drawn at the native scale of 0.059375 units per pixel. The clock is advanced only by
/// RashOriginalArt.AdvanceRiderAnimation, so clips freeze while the race is paused.
/// </summary>
public sealed class RashRiderAnimation : MonoBehaviour
{
    [Serializable] public class Clip { public string name, sheet; public float fps = 12; public bool loop; }
    [Serializable] public class Library { public string idle; public Clip[] clips; }
    public const float UnitsPerPixel = 0.059375f;
    const int CellWidth = 96, CellHeight = 80;
    /// <summary>
    /// A clip without art still lasts this long, so weapon visibility and timing are the same with
    /// or without the sheets. It matches the weapon impact time of 100/240 s plus a little follow
    /// through.
    /// </summary>
    const float DefaultLength = .45f;
    Library library;
    SpriteRenderer image;
    RashRiderPixels pixels;
    readonly Dictionary<string, Sprite[]> sprites = new Dictionary<string, Sprite[]>();
    string idle = "idle", clip, basePose, pose;
    bool clipLeft, held, baseLeft, poseLeft;
    float clipTime, poseTime, motion, reaction;
    /// <summary>The attack or held clip now playing, or null when none is.</summary>
    public string Current => clip;
    /// <summary>True when the idle sheet loaded, so the sprite replaces the cube model.</summary>
    public bool HasArt => Frames(idle) != null;
    /// <summary>Seconds into the current clip as a fraction of its length (0 to 1).</summary>
    public float Progress => clip == null ? 0 : Mathf.Clamp01(clipTime / Length(clip));
    public bool PlayingLeft => clipLeft;

    void Awake() => Show();
    /// <summary>Loads lazily, as the art may call in before Awake has run.</summary>
    void Load()
    {
        if (!image) image = GetComponent<SpriteRenderer>();
        if (!image) image = gameObject.AddComponent<SpriteRenderer>();
        if (!pixels) pixels = GetComponent<RashRiderPixels>();
        TextAsset file = Resources.Load<TextAsset>("RoadRash3/Combat/combat_clips");
        library = file ? JsonUtility.FromJson<Library>(file.text) : null;
        if (library == null) library = new Library();
    }
    /// <summary>The police rider uses its own idle clip; a name without art keeps the default.</summary>
    public void OverrideIdle(string clipName)
    {
        if (Frames(clipName) != null) idle = clipName;
        Show();
    }
    /// <summary>Plays to the last frame and holds it until Stop.</summary>
    public void PlayHeld(string clipName, bool left) => Play(clipName, left, true);
    public void Play(string clipName, bool left, bool hold = false)
    {
        clip = clipName; clipLeft = left; held = hold; clipTime = 0;
        Show();
    }
    public void Stop()
    {
        clip = null; held = false; clipTime = 0;
        Show();
    }
    /// <summary>Clears clips, held poses, reactions and the base pose.</summary>
    public void ResetPoses()
    {
        clip = basePose = pose = null; held = false; clipTime = poseTime = reaction = 0;
        Show();
    }
    /// <summary>While above zero, the police reaction frame shows over any clip.</summary>
    public void SetPoliceReaction(float value)
    {
        reaction = Mathf.Max(0, value);
        Show();
    }
    /// <summary>A continuous pose under the clips (stun, celebrate, wheelie, lean); null for idle.</summary>
    public void SetBase(string name, bool left)
    {
        if (name == basePose && left == baseLeft) return;
        basePose = name; baseLeft = left;
        Show();
    }
    /// <summary>The fallen-rider pose, which overrides everything; null when riding.</summary>
    public void SetPose(string name, bool left)
    {
        if (name == pose && left == poseLeft) return;
        pose = name; poseLeft = left; poseTime = 0;
        Show();
    }
    public void Advance(float dt)
    {
        dt = Mathf.Max(0, dt);
        poseTime += dt;
        if (clip != null)
        {
            clipTime += dt;
            Clip data = Find(clip);
            if (!held && (data == null || !data.loop) && clipTime >= Length(clip)) { clip = null; clipTime = 0; }
        }
        Show();
    }
    /// <summary>The idle frames roll one frame for every two units ridden.</summary>
    public void Motion(float distance)
    {
        motion = (motion + Mathf.Max(0, distance)) % 1000f;
        Show();
    }
    /// <summary>Drops the sprites so the next frame is cut from the current (recoloured) sheets.</summary>
    public void Refresh()
    {
        foreach (Sprite[] set in sprites.Values) if (set != null) foreach (Sprite s in set) if (s) Destroy(s);
        sprites.Clear();
        Show();
    }
    /// <summary>One frame of a clip in this rider's colours, or null when the clip has no art.</summary>
    public Sprite Frame(string clipName, int index)
    {
        Sprite[] set = Frames(clipName);
        return set == null ? null : set[Mathf.Clamp(index, 0, set.Length - 1)];
    }
    float Length(string clipName)
    {
        Sprite[] set = Frames(clipName);
        Clip data = Find(clipName);
        return set == null ? DefaultLength : set.Length / Mathf.Max(1f, data != null ? data.fps : 12f);
    }
    Clip Find(string clipName)
    {
        if (library == null) Load();
        if (library.clips != null) foreach (Clip c in library.clips) if (c != null && c.name == clipName) return c;
        if (clipName == "idle" && !string.IsNullOrEmpty(library.idle)) return new Clip { name = "idle", sheet = library.idle, loop = true };
        return null;
    }
    Sprite[] Frames(string clipName)
    {
        if (clipName == null) return null;
        if (sprites.TryGetValue(clipName, out Sprite[] cached)) return cached;
        Clip data = Find(clipName);
        Texture2D sheet = Resources.Load<Texture2D>("RoadRash3/Combat/" + (data != null ? data.sheet : clipName));
        Sprite[] set = null;
        if (sheet && sheet.width >= CellWidth && sheet.height >= CellHeight)
        {
            if (!pixels) pixels = GetComponent<RashRiderPixels>();
            Texture2D source = pixels ? pixels.Recolor(sheet) : sheet;
            set = new Sprite[sheet.height / CellHeight];
            for (int i = 0; i < set.Length; i++)
                set[i] = Sprite.Create(source, new Rect(0, i * CellHeight, CellWidth, CellHeight), new Vector2(.5f, 0), 1f / UnitsPerPixel);
        }
        sprites[clipName] = set;
        return set;
    }
    /// <summary>Priority: fallen pose, police reaction, clip, base pose, idle.</summary>
    void Show()
    {
        if (library == null) Load();
        string name; int index; bool left;
        if (pose != null && Frames(pose) != null) { name = pose; index = Mathf.FloorToInt(poseTime * 8); left = poseLeft; }
        else if (reaction > 0 && Frames("police_react") != null) { name = "police_react"; index = 0; left = false; }
        else if (clip != null && Frames(clip) != null)
        {
            Clip data = Find(clip);
            name = clip; index = Mathf.FloorToInt(clipTime * (data != null ? data.fps : 12)); left = clipLeft;
            if (data != null && data.loop) index %= Frames(clip).Length;
        }
        else if (basePose != null && Frames(basePose) != null) { name = basePose; index = Mathf.FloorToInt(poseTime * 8) % Frames(basePose).Length; left = baseLeft; }
        else { name = idle; left = false; Sprite[] set = Frames(idle); index = set == null ? 0 : Mathf.FloorToInt(motion / 2) % set.Length; }
        image.sprite = Frame(name, index);
        image.flipX = left;
    }
    void OnDestroy()
    {
        foreach (Sprite[] set in sprites.Values) if (set != null) foreach (Sprite s in set) if (s) Destroy(s);
    }
}
