/*
 * Simulates motion and desktop presentation for the race. RashCrestMotion lifts a body off road
 * crests and drops it under constant gravity. RashCrossTraffic moves cars sideways through
 * intersections and tests them for contact by handing RashTraffic.HitTime the car's and the
 * player's axes swapped. RashDesktopSession saves the window, cursor and input settings, changes
 * them, and restores them when disabled. RashDisplay keeps a letterboxed 16:9 layout and handles
 * the fullscreen shortcut. Both motion classes keep state between Step calls. The fullscreen
 * shortcut only fires while RashDesktopSession.KeyboardEnabled is true.
 */
using UnityEngine;
using UnityEngine.InputSystem;
/// <summary>
/// Keeps a body's height above the road between frames; Create builds one independent instance per
/// tracked object.
/// </summary>
public sealed class RashCrestMotion
{
    public const float Gravity = 24f;
    /// <summary>
    /// worldHeight is absolute elevation, not height above the road. lastDistance holds the
    /// previous step's end point so jumps in position can be detected. cooldown blocks a relaunch
    /// for 0.25 s after landing.
    /// </summary>
    float worldHeight, velocity, lastDistance, cooldown;
    bool initialized;
    public bool Airborne { get; private set; }
    public float Height { get; private set; }
    public void Reset() { initialized = Airborne = false; Height = velocity = cooldown = 0f; }
    public static RashCrestMotion[] Create(int count)
    {
        var result = new RashCrestMotion[count];
        for (int i = 0; i < count; i++) result[i] = new RashCrestMotion();
        return result;
    }
    /// <summary>
    /// from and to are course distances at the start and end of the frame, and elevation defaults
    /// to RashCourse.Elevation. Disabling the motion clears all state, so re-enabling starts on the
    /// ground.
    /// </summary>
    public void Step(float dt, float from, float to, float speed, bool enabled,
        System.Func<float, float> elevation = null)
    {
        if (!enabled) { Reset(); return; }
        if (dt <= 0f) return;
        var height = elevation ?? RashCourse.Elevation;
        float groundFrom = height(from), groundTo = height(to);
        // If this step does not start within 6 units of where the last one ended (for example
        // lastDistance 100 and from 107), the state resets and the body snaps to the ground.
        if (!initialized || Mathf.Abs(lastDistance - from) > 6f)
        { Reset(); initialized = true; worldHeight = groundFrom; }
        cooldown = Mathf.Max(0f, cooldown - dt);
        lastDistance = to;
        if (!Airborne)
        {
            worldHeight = groundFrom;
            // slope is a backward difference over 6 units. curvature is a central second
            // difference over 8 units, hence the division by 8² = 64. Multiplying slope by speed
            // gives the vertical speed needed to follow the road.
            float slope = (groundFrom - height(from - 6f)) / 6f;
            float curvature = (height(from + 8f) - 2f * groundFrom + height(from - 8f)) / 64f;
            velocity = slope * speed;
            // A launch needs no cooldown, speed of at least 26 and a rising slope. The road must
            // also fall away faster than gravity pulls: curvature·speed² must be below −25.2.
            // Speed 40 with curvature −0.02 gives −32 and launches. Finally, the ballistic
            // prediction must stay above the ground at `to`.
            bool tooSlowOrFlat = cooldown > 0f || speed < 26f || slope < 0.025f;
            if (tooSlowOrFlat || curvature * speed * speed >= -Gravity * 1.05f ||
                worldHeight + velocity * dt - 0.5f * Gravity * dt * dt <= groundTo + 0.001f)
            { worldHeight = groundTo; Height = 0f; return; }
            Airborne = true;
        }
        // Position is updated before velocity so it uses the velocity from the start of the step.
        worldHeight += velocity * dt - 0.5f * Gravity * dt * dt;
        velocity -= Gravity * dt;
        Height = Mathf.Max(0f, worldHeight - groundTo);
        // Landing clamps the body to the ground and starts the cooldown, which stops an immediate
        // relaunch.
        if (worldHeight <= groundTo) { Airborne = false; Height = 0f; worldHeight = groundTo; cooldown = 0.25f; }
    }
}
/// <summary>
/// Cars that cross the road sideways at intersections; Configure must run again if RashCourse
/// changes.
/// </summary>
public sealed class RashCrossTraffic
{
    public sealed class Car
    {
        /// <summary>
        /// Distance is the intersection's course position and Lane the car's sideways position.
        /// Direction (±1) is its travel sign. TargetLane only sets how early the car starts moving.
        /// </summary>
        public float Distance, Lane, PreviousLane, Direction, TargetLane;
        public bool Active, Passed, Wrecked;
        public int NativeType, Paint;
    }
    public readonly System.Collections.Generic.List<Car> Cars = new();
    public RashCrossTraffic() { Configure(); }
    public void Configure()
    {
        Cars.Clear();
        // Only even-indexed intersections get a car. For i=2 and country 1: type (14+3)&15 = 1,
        // paint 0, Direction −1, TargetLane 4.
        for (int i = 0; i < RashCourse.Intersections.Length; i++)
        {
            if (i % 2 != 0) continue;
            int country = Mathf.Max(0, RashCourse.CountryIndex);
            Cars.Add(new Car
            {
                NativeType = (i * 7 + country * 3) & 15,
                Paint = (i * 3 + country * 2 + 2) % 10,
                Distance = RashCourse.Intersections[i],
                Direction = i % 4 == 0 ? 1f : -1f,
                TargetLane = i % 3 == 0 ? 0f : i % 3 == 1 ? -4f : 4f
            });
        }
        Reset();
    }
    public void Reset()
    {
        // Each car starts 42 units out on the side opposite its travel, so Direction 1 starts at
        // Lane −42.
        foreach (var car in Cars) car.Lane = car.PreviousLane = -car.Direction * 42f;
        foreach (var car in Cars) car.Active = car.Passed = car.Wrecked = false;
    }
    public void Step(float dt, float distance, float playerSpeed = 58f)
    {
        foreach (var car in Cars)
        {
            car.PreviousLane = car.Lane;
            // Lead distance is how far the player covers while the car drives from its start to
            // TargetLane at 12 units/s, clamped to 70–260. For |−42−4| = 46, 46/12 ≈ 3.83 s × 58 ≈
            // 222.
            float leadDistance = Mathf.Clamp(Mathf.Abs(-car.Direction * 42f - car.TargetLane) / 12f * Mathf.Max(20f, playerSpeed), 70f, 260f);
            // Passed stops a car from being reactivated once it has cleared the road.
            if (!car.Passed && distance > car.Distance - leadDistance && distance < car.Distance + 30f) car.Active = true;
            if (!car.Active || car.Wrecked) continue;
            // Wrecked cars stay Active but no longer move. Past ±48 the car is retired.
            car.Lane += car.Direction * 12f * dt;
            if (Mathf.Abs(car.Lane) > 48f) { car.Active = false; car.Passed = true; }
        }
    }
    public static bool Hits(Car car, float oldZ, float oldLane, float z, float lane) =>
        HitTime(car, oldZ, oldLane, z, lane, out _);
    /// <summary>
    /// Builds a RashTraffic.Car whose distance axis is the cross car's lane and whose lane is the
    /// intersection distance. The player's lane and z are swapped to match, so HitTime's sweep runs
    /// sideways.
    /// </summary>
    public static bool HitTime(Car car, float oldZ, float oldLane, float z, float lane, out float contact)
    {
        contact = 0f;
        if (!car.Active) return false;
        var crossing = new RashTraffic.Car
        {
            PreviousDistance = car.PreviousLane,
            Distance = car.Lane,
            Lane = car.Distance
        };
        return RashTraffic.HitTime(crossing, oldLane, oldZ, lane, z, out contact);
    }
}
/// <summary>
/// Holds window, cursor and input settings while active; owns makes Initialize run once and
/// restoring happen only after it.
/// </summary>
public sealed class RashDesktopSession : MonoBehaviour
{
    bool previousBackground, previousCursor, owns;
    CursorLockMode previousLock;
    UnityEngine.InputSystem.InputSettings.BackgroundBehavior previousInputBehavior;
    bool ownsInputPolicy;
    /// <summary>
    /// Keyboard input is accepted everywhere except an unfocused Windows player.
    /// </summary>
    public static bool AcceptKeyboard(bool windowsPlayer, bool focused) => !windowsPlayer || focused;
    public static bool KeyboardEnabled => AcceptKeyboard(
        Application.platform == RuntimePlatform.WindowsPlayer, Application.isFocused);
    public static bool HideCursor(bool windowsPlayer, bool focused) => windowsPlayer && focused;
    public void Initialize()
    {
        if (owns) return;
        owns = true;
        previousBackground = Application.runInBackground;
        previousCursor = Cursor.visible;
        previousLock = Cursor.lockState;
        // Running in the background keeps the game updating while unfocused; keyboard use is gated
        // separately by KeyboardEnabled.
        Application.runInBackground = true;
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            // The previous Input System background behavior is saved before it is overridden with
            // IgnoreFocus, so OnDisable can put it back.
            previousInputBehavior = UnityEngine.InputSystem.InputSystem.settings.backgroundBehavior;
            ownsInputPolicy = true;
            UnityEngine.InputSystem.InputSystem.settings.backgroundBehavior =
                UnityEngine.InputSystem.InputSettings.BackgroundBehavior.IgnoreFocus;
        }
        // Switches to borderless fullscreen at the desktop resolution unless the command line
        // already names a screen mode.
        if (Application.platform == RuntimePlatform.WindowsPlayer &&
            DefaultFullscreen(System.Environment.GetCommandLineArgs()))
            Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, FullScreenMode.FullScreenWindow);
        ApplyFocus(Application.isFocused);
    }
    public static bool DefaultFullscreen(string[] args) => !System.Array.Exists(
        args, x => x == "-screen-fullscreen" || x == "-window-mode");
    public void ApplyFocus(bool focused)
    {
        if (Application.platform != RuntimePlatform.WindowsPlayer) return;
        // The cursor is never locked, and it is hidden only while the window is focused.
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = !HideCursor(true, focused);
    }
    void OnApplicationFocus(bool focused) { if (owns) ApplyFocus(focused); }
    /// <summary>
    /// Hides the cursor again each frame if something has made it visible while focused.
    /// </summary>
    void LateUpdate() { if (owns && Application.platform == RuntimePlatform.WindowsPlayer && Application.isFocused && Cursor.visible) ApplyFocus(true); }
    /// <summary>
    /// Quitting takes the same restore path as disabling.
    /// </summary>
    void OnApplicationQuit() => OnDisable();
    void OnDisable()
    {
        if (!owns) return;
        Application.runInBackground = previousBackground;
        if (ownsInputPolicy)
        {
            UnityEngine.InputSystem.InputSystem.settings.backgroundBehavior = previousInputBehavior;
            ownsInputPolicy = false;
        }
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Cursor.lockState = previousLock;
            Cursor.visible = previousCursor;
        }
        owns = false;
    }
}
/// <summary>
/// Static fullscreen shortcut and Enter suppression state, plus per-instance letterbox layout of a
/// RectTransform.
/// </summary>
public sealed class RashDisplay : MonoBehaviour
{
    /// <summary>Menus ignore Enter while Alt is held and briefly after the fullscreen chord.</summary>
    public static bool SuppressMenuEnter =>
        Time.realtimeSinceStartup < suppressEnterUntil || AltHeld;

    /// <summary>
    /// Both the legacy Input manager and the Input System are checked, so either backend detects
    /// Alt.
    /// </summary>
    static bool AltHeld => Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt) ||
        (Keyboard.current != null && (Keyboard.current.leftAltKey.isPressed || Keyboard.current.rightAltKey.isPressed));

    /// <summary>
    /// queued carries an Alt+Enter seen in raw events until the next consume. enterHeld provides
    /// edge detection so a held Enter queues only once.
    /// </summary>
    static bool queued, enterHeld;
    static Keyboard eventKeyboard;
    static float suppressEnterUntil;

    /// <summary>
    /// Runs before the first scene loads. Unsubscribing first keeps a single KeyboardEvent handler
    /// if this runs again.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
    public static void InitializeShortcut()
    {
        queued = enterHeld = false;
        suppressEnterUntil = 0f;
        eventKeyboard = null;
        InputSystem.onEvent -= KeyboardEvent;
        InputSystem.onEvent += KeyboardEvent;
    }

    static void KeyboardEvent(UnityEngine.InputSystem.LowLevel.InputEventPtr evt, InputDevice device)
    {
        // Only keyboard state events carry key values that can be read.
        if (device is not Keyboard kb || !evt.IsA<UnityEngine.InputSystem.LowLevel.StateEvent>()) return;
        // Switching keyboards clears enterHeld so a press on the new device is not mistaken for a
        // hold.
        if (eventKeyboard != kb) { eventKeyboard = kb; enterHeld = false; }
        bool alt = kb.leftAltKey.ReadValueFromEvent(evt) > .5f || kb.rightAltKey.ReadValueFromEvent(evt) > .5f;
        bool enter = kb.enterKey.ReadValueFromEvent(evt) > .5f || kb.numpadEnterKey.ReadValueFromEvent(evt) > .5f;
        // Queues only on the rising edge of Enter while Alt is down.
        if (alt && enter && !enterHeld) queued = true;
        enterHeld = enter;
    }

    /// <summary>
    /// Combines the queued event, the Input System's frame check and legacy input. A hit then
    /// blocks menu Enter for 0.6 s so the same press does not activate a menu.
    /// </summary>
    public static bool ConsumeFullscreenChord()
    {
        // Dropping the queue while keyboard input is ignored stops a stale chord from firing after
        // refocus.
        if (!RashDesktopSession.KeyboardEnabled) { queued = false; return false; }
        bool pressed = queued || ShortcutPressed(Keyboard.current) ||
            (AltHeld && (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)));
        queued = false;
        if (pressed) suppressEnterUntil = Time.realtimeSinceStartup + .6f;
        return pressed;
    }

    /// <summary>
    /// Alt+Enter GUI key events are consumed and start suppression. Plain Enter is consumed while
    /// suppression lasts.
    /// </summary>
    public static void ConsumeGuiShortcut(Event evt)
    {
        if (evt == null || (evt.type != EventType.KeyDown && evt.type != EventType.KeyUp) ||
            (evt.keyCode != KeyCode.Return && evt.keyCode != KeyCode.KeypadEnter)) return;
        if (evt.alt) { suppressEnterUntil = Time.realtimeSinceStartup + .6f; evt.Use(); }
        else if (SuppressMenuEnter) evt.Use();
    }

    /// <summary>
    /// Largest centered 16:9 rectangle. For 1920×1200: w = min(1920, 2133) = 1920 and h = 1080,
    /// offset 60 from the top.
    /// </summary>
    public static Rect Viewport(float width, float height)
    {
        float w = Mathf.Min(width, height * 16f / 9f);
        float h = w * 9f / 16f;
        return new Rect((width - w) * .5f, (height - h) * .5f, w, h);
    }

    /// <summary>
    /// Anchors are set as screen fractions with zero offsets so the rect exactly covers the
    /// viewport. The cast requires a RectTransform.
    /// </summary>
    public void LayoutNow()
    {
        var rt = (RectTransform)transform;
        var v = Viewport(Screen.width, Screen.height);
        rt.anchorMin = new Vector2(v.x / Screen.width, v.y / Screen.height);
        rt.anchorMax = new Vector2(v.xMax / Screen.width, v.yMax / Screen.height);
        rt.offsetMin = rt.offsetMax = Vector2.zero;
    }

    void LateUpdate() => LayoutNow();

    /// <summary>
    /// Counting Alt pressed in the same frame lets a simultaneous Alt+Enter press register.
    /// </summary>
    public static bool ShortcutPressed(Keyboard k) =>
        k != null &&
        (k.leftAltKey.isPressed || k.rightAltKey.isPressed ||
         k.leftAltKey.wasPressedThisFrame || k.rightAltKey.wasPressedThisFrame) &&
        (k.enterKey.wasPressedThisFrame || k.numpadEnterKey.wasPressedThisFrame);

    /// <summary>
    /// F6 toggles fullscreen as well as Alt+Enter.
    /// </summary>
    public static bool FullscreenShortcut()
    {
        if (!RashDesktopSession.KeyboardEnabled) { queued = false; return false; }
        if (!ConsumeFullscreenChord() && !Input.GetKeyDown(KeyCode.F6) &&
            !(Keyboard.current?.f6Key.wasPressedThisFrame ?? false)) return false;
        ToggleFullscreen();
        return true;
    }
    public static void ToggleFullscreen()
    {
        Debug.Log("RASH_DISPLAY_MODE: " + (Screen.fullScreen ? "WINDOWED" : "FULLSCREEN"));
        if (Screen.fullScreen)
        {
            // The windowed height is the smaller of 720 and 80% of the display, with width at
            // 16:9. A 768-high display gives 614×1092; 1080 gives 720×1280.
            int viewportHeight = Mathf.Min(720, Mathf.FloorToInt(Screen.currentResolution.height * .8f));
            int width = Mathf.RoundToInt(viewportHeight * 16f / 9f);
            Screen.SetResolution(width, viewportHeight, FullScreenMode.Windowed);
        }
        else Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height,
            FullScreenMode.FullScreenWindow);
    }
}
