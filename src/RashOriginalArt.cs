using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The original-art layer over the cube world: sprite billboards for scenery, props, road actors,
/// flag girls, traffic and riders, the scrolling sky, per-bike poses and weapons, and the cockpit
/// HUD with its two mirrors. Everything is drawn at the native scale of 0.059375 units per pixel
/// unless the course gives a world height. Registration runs before this component's own Start, so
/// nothing here waits for Start.
/// </summary>
public sealed class RashOriginalArt : MonoBehaviour
{
    sealed class Bike
    {
        public Transform root, art;
        public SpriteRenderer image, weaponImage;
        public RashRiderAnimation animation;
        public Renderer[] cubes;
        public float flash, lean, flight, stun, wheelie, clock, bounce;
        public bool down, electric, celebrating;
    }
    /// <summary>The cockpit art RashHudGraphics builds from; all of it must load for the art HUD.</summary>
    static readonly string[] HudArt = { "hud_base", "Hud/font_white", "Hud/font_green", "Hud/odometer_reels", "Hud/speed_digits", "Hud/place_label" };
    readonly Dictionary<Transform, Bike> bikes = new Dictionary<Transform, Bike>();
    readonly List<Transform> billboards = new List<Transform>();
    readonly List<SpriteRenderer> flags = new List<SpriteRenderer>();
    readonly Dictionary<string, Sprite> courseSprites = new Dictionary<string, Sprite>();
    readonly Dictionary<RashWeapon, Sprite> weaponSprites = new Dictionary<RashWeapon, Sprite>();
    readonly SpriteRenderer[] skyImages = new SpriteRenderer[2];
    Bike player;
    Transform courseRoot, sky;
    RashHudGraphics hud;
    bool? hasHud;
    int track = -1;
    Sprite[] flagFrames;
    Sprite skySprite;
    float startFlag, finishFlag, skyScroll;
    public RenderTexture RearView { get; set; }
    public RenderTexture RightRearView { get; set; }
    /// <summary>True when the cockpit art loads. It is decided once and holds for the session.</summary>
    public bool HasHud
    {
        get
        {
            if (hasHud == null)
            {
                bool all = true;
                foreach (string name in HudArt) if (!Resources.Load<Texture2D>("RoadRash3/" + name)) all = false;
                hasHud = all;
            }
            return hasHud.Value;
        }
    }
    void OnEnable() => Camera.onPreCull += Face;
    void OnDisable() => Camera.onPreCull -= Face;

    public void SetCamera(Camera camera)
    {
        if (!camera || sky) return;
        // The sky hangs just inside the far plane as two side-by-side tiles that scroll.
        sky = new GameObject("Original sky").transform;
        sky.SetParent(camera.transform, false);
        sky.localPosition = new Vector3(0, -12, camera.farClipPlane * .95f);
        for (int i = 0; i < 2; i++)
        {
            GameObject tile = new GameObject("Sky tile " + i);
            tile.transform.SetParent(sky, false);
            skyImages[i] = tile.AddComponent<SpriteRenderer>();
            skyImages[i].sortingOrder = -100;
        }
        ApplySky();
    }
    /// <summary>The mirrors only show in the cockpit, so without it their cameras are off.</summary>
    public void SetMirrorCameras(Camera left, Camera right)
    {
        if (left) left.enabled = HasHud;
        if (right) right.enabled = HasHud;
    }
    public void SetCourseRoot(Transform root) => courseRoot = root;
    /// <summary>
    /// Forgets the course's sprites before the course objects are torn down. The objects themselves
    /// sit under the course root and go with it.
    /// </summary>
    public void ClearCourseScenery()
    {
        billboards.Clear();
        flags.Clear();
        foreach (Sprite s in courseSprites.Values) if (s) Destroy(s);
        courseSprites.Clear();
    }
    /// <summary>Called on every theme change, so it does nothing when the track is the same.</summary>
    public void SetTrack(int trackIndex)
    {
        if (trackIndex == track) return;
        track = trackIndex;
        if (flagFrames != null) foreach (Sprite s in flagFrames) if (s) Destroy(s);
        Texture2D flag = RashTrafficVisual.CountryArt(trackIndex, "Scenery/flag_girl");
        // The flag girl sheet: standing, flag raised, flag lowered, stacked upward.
        flagFrames = flag ? RashTrafficVisual.Cells(flag, 3) : null;
        foreach (SpriteRenderer f in flags) if (f) f.sprite = FlagFrame(0);
        ApplySky();
    }
    Sprite FlagFrame(int index) => flagFrames == null ? null : flagFrames[index];
    void ApplySky()
    {
        if (!sky || track < 0) return;
        if (skySprite) Destroy(skySprite);
        Texture2D texture = RashTrafficVisual.CountryArt(track, "sky");
        // One tile spans 940 units at the far plane, a little wider than the 65 degree view.
        skySprite = texture ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, 0), texture.width / 940f) : null;
        foreach (SpriteRenderer image in skyImages) if (image) image.sprite = skySprite;
        PlaceSky();
    }
    void PlaceSky()
    {
        // Tile 0 moves left with the scroll and tile 1 follows it, so the two always cover the view.
        float offset = Mathf.Repeat(skyScroll, 1f) * 940f;
        if (skyImages[0]) skyImages[0].transform.localPosition = new Vector3(-offset, 0, 0);
        if (skyImages[1]) skyImages[1].transform.localPosition = new Vector3(940f - offset, 0, 0);
    }
    /// <summary>The sky drifts against the steering, a fifth of a tile per second at full lock.</summary>
    public void AdvanceSky(float dt, float steer)
    {
        skyScroll = Mathf.Repeat(skyScroll + Mathf.Clamp(steer, -1, 1) * Mathf.Max(0, dt) * .2f, 1f);
        PlaceSky();
    }
    public void RegisterTraffic(Transform model, bool crossing, int index)
    {
        Renderer[] cubes = model.GetComponentsInChildren<Renderer>(true);
        GameObject art = new GameObject((crossing ? "Cross traffic art " : "Traffic art ") + index);
        art.transform.SetParent(model, false);
        art.AddComponent<SpriteRenderer>();
        art.AddComponent<RashTrafficVisual>().Initialize(cubes);
    }
    /// <summary>
    /// Every actor gets an art object with RashRoadActorVisual, standing on its ground point. Flag
    /// girls are drawn from the flag sheet instead: the first one registered starts the race, the
    /// second waves at the finish.
    /// </summary>
    public GameObject RegisterRoadActor(RashRoadActors.Actor actor, Vector3 groundPosition)
    {
        GameObject art = new GameObject("Road actor art " + actor.Type);
        if (courseRoot) art.transform.SetParent(courseRoot, false);
        art.transform.position = groundPosition;
        SpriteRenderer image = art.AddComponent<SpriteRenderer>();
        art.AddComponent<RashRoadActorVisual>().Initialize(actor);
        if (actor.Type == RashRoadActors.Kind.FlagGirl) { flags.Add(image); image.sprite = FlagFrame(0); }
        return art;
    }
    /// <summary>
    /// A billboard of the course model. Its pivot is the model's (pivotY counted from the top), its
    /// height the given world height. Returns null when the model has no art, and the proxy stays.
    /// </summary>
    public GameObject RegisterCourseProp(GameObject proxy, RashCourse.Model model, float worldHeight, Vector3 groundPosition, bool flip)
    {
        string path = "RoadRash3/" + RashCourse.AssetRoot + "/Scenery/model_" + model.id;
        Vector2 pivot = new Vector2(model.width > 0 ? model.pivotX / (float)model.width : .5f, model.height > 0 ? 1 - model.pivotY / (float)model.height : 0);
        return Billboard(proxy, "Native country prop art " + model.id, path, pivot, worldHeight, groundPosition, flip);
    }
    public GameObject RegisterProp(GameObject proxy, string texturePath, float worldHeight, Vector3 groundPosition)
    {
        return Billboard(proxy, "Road debris art", "RoadRash3/" + texturePath, new Vector2(.5f, 0), worldHeight, groundPosition, false);
    }
    public GameObject RegisterRoadSign(GameObject sign, string texture, float worldHeight, Vector3 groundPosition, RashRoadObstacle obstacle, bool left)
    {
        GameObject art = Billboard(sign, "Road sign art", "RoadRash3/" + texture, new Vector2(.5f, 0), worldHeight, groundPosition, left);
        if (art) art.AddComponent<RashRoadSignVisual>().Initialize(obstacle, groundPosition, true);
        return art;
    }
    GameObject Billboard(GameObject proxy, string name, string path, Vector2 pivot, float worldHeight, Vector3 groundPosition, bool flip)
    {
        string key = path + "|" + worldHeight + "|" + pivot;
        if (!courseSprites.TryGetValue(key, out Sprite sprite))
        {
            Texture2D texture = Resources.Load<Texture2D>(path);
            sprite = texture && worldHeight > 0 ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), pivot, texture.height / worldHeight) : null;
            courseSprites[key] = sprite;
        }
        if (!sprite) return null;
        GameObject art = new GameObject(name);
        if (courseRoot) art.transform.SetParent(courseRoot, false);
        art.transform.position = groundPosition;
        SpriteRenderer image = art.AddComponent<SpriteRenderer>();
        image.sprite = sprite; image.flipX = flip;
        billboards.Add(art.transform);
        // The art replaces the proxy cube, which stays only for the game's own checks.
        if (proxy) foreach (Renderer r in proxy.GetComponentsInChildren<Renderer>()) r.enabled = false;
        return art;
    }
    /// <summary>
    /// Adds the rider art (animation, palette and weapon) to a bike. With rider art the cube model
    /// is hidden.
    /// </summary>
    public void RegisterBike(Transform bike, bool isPlayer)
    {
        Bike b = new Bike { root = bike, cubes = bike.GetComponentsInChildren<Renderer>(true) };
        GameObject art = new GameObject("Rider art");
        art.transform.SetParent(bike, false);
        b.art = art.transform;
        b.image = art.AddComponent<SpriteRenderer>();
        art.AddComponent<RashRiderPixels>();
        b.animation = art.AddComponent<RashRiderAnimation>();
        GameObject weapon = new GameObject("Weapon art");
        weapon.transform.SetParent(art.transform, false);
        b.weaponImage = weapon.AddComponent<SpriteRenderer>();
        b.weaponImage.enabled = false;
        bool drawn = b.animation.HasArt;
        foreach (Renderer r in b.cubes) if (r) r.enabled = !drawn;
        bikes[bike] = b;
        if (isPlayer) player = b;
    }
    Bike Find(Transform bike) => bike && bikes.TryGetValue(bike, out Bike b) ? b : null;

    public void AdvanceFlags(float dt, bool countdown, bool finishWave)
    {
        dt = Mathf.Max(0, dt);
        // The starter holds the flag up through the countdown and drops it for 1.2 s at the start.
        if (countdown) startFlag = 0; else startFlag += dt;
        // The finish girl waves (flag up and down six times a second) once the leader is close.
        finishFlag = finishWave ? finishFlag + dt : 0;
        if (flags.Count > 0 && flags[0]) flags[0].sprite = FlagFrame(countdown ? 1 : startFlag < 1.2f ? 2 : 0);
        if (flags.Count > 1 && flags[1]) flags[1].sprite = FlagFrame(finishWave ? 1 + Mathf.FloorToInt(finishFlag * 6) % 2 : 0);
    }
    public void AdvanceRiderAnimation(float dt)
    {
        foreach (Bike b in bikes.Values) if (b.animation) b.animation.Advance(dt);
    }
    public void ResetRiderAnimation()
    {
        foreach (Bike b in bikes.Values)
        {
            b.celebrating = false; b.wheelie = b.stun = b.flight = b.lean = b.flash = 0;
            if (b.animation) b.animation.ResetPoses();
            ApplyLook(b);
        }
    }
    public void SetLaunchWheelie(float amount01)
    {
        if (player == null) return;
        player.wheelie = Mathf.Clamp01(amount01);
        ApplyLook(player);
    }
    public void PlayWeaponReady(Transform bike, RashWeapon weapon, bool left)
    {
        Bike b = Find(bike);
        if (b != null) b.animation.PlayHeld("ready", left);
    }
    /// <summary>The player's unarmed attacks: punch, kick, backhand and the gesture.</summary>
    public void PlayAttack(string clip, bool left)
    {
        if (player != null) player.animation.Play(clip, left);
    }
    public void PlayArmedAttack(Transform bike, RashWeapon weapon, bool left)
    {
        Bike b = Find(bike);
        if (b != null) b.animation.Play("swing", left);
    }
    public void PlayRivalAttack(Transform bike, bool left, RashWeapon weapon)
    {
        Bike b = Find(bike);
        if (b != null) b.animation.Play(weapon == RashWeapon.None ? "punch" : weapon == RashWeapon.OilCan ? "throw" : "swing", left);
    }
    /// <summary>Ends any clip or held pose on the bike.</summary>
    public void StopBikeAnimation(Transform bike)
    {
        Bike b = Find(bike);
        if (b != null) b.animation.Stop();
    }
    /// <summary>True while an armed swing plays on the bike; the weapon is shown only then.</summary>
    public bool WeaponSwinging(Transform bike)
    {
        Bike b = Find(bike);
        return b != null && b.animation.Current == "swing";
    }
    public void SetBikeHitFlash(Transform bike, float amount)
    {
        Bike b = Find(bike);
        if (b == null) return;
        b.flash = Mathf.Clamp01(amount);
        ApplyLook(b);
    }
    /// <summary>Going down cancels the bike's attack; RashPlayerRecovery then shows the fall.</summary>
    public void SetBikeDown(Transform bike, bool down, float downRemaining)
    {
        Bike b = Find(bike);
        if (b == null) return;
        if (down && !b.down) b.animation.Stop();
        b.down = down;
        ApplyLook(b);
    }
    public void SetBikeLean(Transform bike, float lean)
    {
        Bike b = Find(bike);
        if (b == null) return;
        b.lean = Mathf.Clamp(lean, -1, 1);
        ApplyLook(b);
    }
    public void SetBikeRampFlight(Transform bike, float airTime)
    {
        Bike b = Find(bike);
        if (b == null) return;
        b.flight = Mathf.Max(0, airTime);
        ApplyLook(b);
    }
    public void SetBikeStun(Transform bike, float stunRemaining, bool electricEffect)
    {
        Bike b = Find(bike);
        if (b == null) return;
        b.stun = Mathf.Max(0, stunRemaining); b.electric = electricEffect;
        ApplyLook(b);
    }
    public void SetBikeWheelie(Transform bike, float amount)
    {
        Bike b = Find(bike);
        if (b == null) return;
        b.wheelie = Mathf.Clamp01(amount);
        ApplyLook(b);
    }
    public void SetBikeCelebration(Transform bike, bool celebrate, float time)
    {
        Bike b = Find(bike);
        if (b == null) return;
        b.celebrating = celebrate;
        ApplyLook(b);
    }
    /// <summary>Shows the weapon sprite beside the rider; None hides it.</summary>
    public void SetBikeWeapon(Transform bike, RashWeapon weapon)
    {
        Bike b = Find(bike);
        if (b == null) return;
        Sprite sprite = null;
        if (weapon != RashWeapon.None && !weaponSprites.TryGetValue(weapon, out sprite))
        {
            Texture2D texture = Resources.Load<Texture2D>("RoadRash3/Combat/weapon_" + weapon.ToString().ToLowerInvariant());
            weaponSprites[weapon] = sprite = texture ? Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(.5f, .2f), 1f / RashRiderAnimation.UnitsPerPixel) : null;
        }
        b.weaponImage.sprite = sprite;
        b.weaponImage.enabled = sprite != null;
        PlaceWeapon(b);
    }
    /// <summary>
    /// Rolls the idle frames with the distance ridden and bobs the rider on the suspension while
    /// riding on the ground; also runs the flash and electric-stun flicker clocks.
    /// </summary>
    public void StepBikeMotion(Transform bike, float dt, float speed, bool riding)
    {
        Bike b = Find(bike);
        if (b == null) return;
        dt = Mathf.Max(0, dt);
        b.clock = (b.clock + dt) % 60f;
        bool rolling = riding && b.flight <= 0 && speed > .5f;
        if (rolling) { b.animation.Motion(speed * dt); b.bounce = (b.bounce + speed * dt * .9f) % (Mathf.PI * 2); }
        // Two pixels of bounce at most.
        b.art.localPosition = new Vector3(0, rolling ? Mathf.Abs(Mathf.Sin(b.bounce)) * RashRiderAnimation.UnitsPerPixel * 2 : 0, 0);
        ApplyLook(b);
        PlaceWeapon(b);
    }
    /// <summary>
    /// The base pose under the clips, by priority: celebrate, stun, wheelie, ramp flight, hard
    /// lean. The tint: a red hit flash, and a cyan flicker eight times a second while an electric
    /// stun lasts.
    /// </summary>
    void ApplyLook(Bike b)
    {
        if (!b.animation) return;
        string pose = b.down ? null : b.celebrating ? "celebrate" : b.stun > 0 ? "stun" : b.wheelie > .3f ? "wheelie" : b.flight > 0 ? "air" : Mathf.Abs(b.lean) > .5f ? "lean" : null;
        b.animation.SetBase(pose, b.lean < 0);
        Color tint = Color.Lerp(Color.white, new Color(1, .3f, .3f), b.flash);
        if (b.stun > 0 && b.electric && Mathf.FloorToInt(b.clock * 8) % 2 == 0) tint = new Color(.4f, 1, 1);
        b.image.color = tint;
    }
    /// <summary>The weapon sweeps from 70 degrees back to 50 forward over the swing, on the side it strikes.</summary>
    void PlaceWeapon(Bike b)
    {
        if (!b.weaponImage.enabled) return;
        float side = b.animation.PlayingLeft ? -1 : 1;
        b.weaponImage.flipX = side < 0;
        b.weaponImage.transform.localPosition = new Vector3(side * 1.1f, 2.6f, 0);
        b.weaponImage.transform.localRotation = Quaternion.Euler(0, 0, side * Mathf.Lerp(70, -50, b.animation.Progress));
    }
    /// <summary>
    /// Draws the 320x72 cockpit over the bottom 144 of 448 rows (72/224 of the viewport), then the
    /// two mirror views into the glass at (18,6) and (250,6), 52x19 cockpit pixels each.
    /// </summary>
    public void DrawHud(float sw, float sh, float speed, float elapsed, int place, float playerHealth, float bikeHealth, float miles,
        RashRaceState.Rival rival, int nitroCharges, bool boosting, string playerName, float maxSpeed)
    {
        if (!HasHud) return;
        if (hud == null) hud = new RashHudGraphics();
        Texture2D cockpit = hud.Build(speed, elapsed, place, playerHealth, bikeHealth, miles, rival, nitroCharges, boosting, playerName, maxSpeed);
        float top = sh * 304f / 448f, sx = sw / 320f, sy = sh * 144f / 448f / 72f;
        GUI.DrawTexture(new Rect(0, top, sw, sh * 144f / 448f), cockpit);
        if (RearView) GUI.DrawTexture(new Rect(18 * sx, top + 6 * sy, 52 * sx, 19 * sy), RearView);
        if (RightRearView) GUI.DrawTexture(new Rect(250 * sx, top + 6 * sy, 52 * sx, 19 * sy), RightRearView);
    }
    /// <summary>
    /// Turns the billboards and rider art to the rendering camera. Riders keep the roll the
    /// prototype gives the bike.
    /// </summary>
    void Face(Camera camera)
    {
        float yaw = camera.transform.eulerAngles.y;
        Quaternion facing = Quaternion.Euler(0, yaw, 0);
        foreach (Transform t in billboards) if (t) t.rotation = facing;
        foreach (Bike b in bikes.Values) if (b.art) b.art.rotation = Quaternion.Euler(0, yaw, b.root.eulerAngles.z);
    }
    void OnDestroy()
    {
        ClearCourseScenery();
        foreach (Sprite s in weaponSprites.Values) if (s) Destroy(s);
        if (flagFrames != null) foreach (Sprite s in flagFrames) if (s) Destroy(s);
        if (skySprite) Destroy(skySprite);
        if (hud != null) hud.Dispose();
    }
}
