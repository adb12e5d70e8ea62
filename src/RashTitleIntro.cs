using UnityEngine;

/// <summary>
/// The title animation behind the opening menu: RoadRash3/Menus/Intro/frame_000 to frame_072 at 12
/// frames a second, ending on the title frame 072, which is held. A missing frame keeps the one
/// before it. Menu input waits until the title is reached or the intro is skipped or stopped.
/// </summary>
public sealed class RashTitleIntro : MonoBehaviour
{
    const int TitleFrame = 72;
    const float FrameRate = 12f;
    float time;
    int index = -1;
    bool running, paused, ready = true;
    Texture2D frame;
    public bool MenuReady => ready;
    /// <summary>The frame to draw behind the opening, or null for the menu's own title frame.</summary>
    public Texture2D CurrentFrame => running ? frame : null;
    public void Begin()
    {
        running = true; paused = false; time = 0; index = -1; frame = null;
        // Without intro art there is nothing to play, so the menu is ready at once.
        ready = !Resources.Load<Texture2D>(Path(0));
        Show(ready ? TitleFrame : 0);
    }
    public void Stop()
    {
        running = false; ready = true; frame = null;
    }
    /// <summary>Jumps to the held title frame and opens the menu.</summary>
    public void Skip()
    {
        ready = true;
        if (!running) return;
        time = TitleFrame / FrameRate;
        Show(TitleFrame);
    }
    public void SetPaused(bool value) => paused = value;
    public void Step(float unscaledDt)
    {
        if (!running || paused || ready) return;
        time += Mathf.Max(0, unscaledDt);
        Show(Mathf.Min(TitleFrame, Mathf.FloorToInt(time * FrameRate)));
        if (index >= TitleFrame) ready = true;
    }
    void Show(int target)
    {
        // The newest frame that exists between the last one shown and the target.
        int from = index;
        index = target;
        for (int i = target; i > from; i--)
        {
            Texture2D loaded = Resources.Load<Texture2D>(Path(i));
            if (loaded) { frame = loaded; return; }
        }
    }
    static string Path(int i) => "RoadRash3/Menus/Intro/frame_" + i.ToString("000");
}
