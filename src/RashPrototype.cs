/*
 * Runs the whole motorcycle racing game from one Unity component that creates itself after scene
 * load, builds the course world, cameras and pixel display, then routes each frame by the current
 * GameScreen value. The screens are opening, menus, racing, finish rollout, finish and level-clear
 * scenes, and mission offer or debrief. During a race, Update moves the player, captures every
 * rival's and the police rider's previous position, then steps race state, police, contacts, oil
 * cans, road actors, fallen riders, traffic and obstacles in a fixed order so each swept hit test
 * runs from last frame's position to this frame's. Campaign, garage, inventory and profile go to
 * PlayerPrefs through PersistPlayer, while attract mode parks all of them in a DemoBookmark and
 * restores them afterwards. OnGUI draws either the race HUD or a prebuilt menu bitmap inside a
 * fixed-aspect viewport.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RashPrototype : MonoBehaviour
{
    /// <summary>
    /// Holds everything the attract demo replaces. It is set by BeginAttract and cleared by
    /// EndAttract, so null means no demo is in progress.
    /// </summary>
    DemoBookmark demoBookmark;
    /// <summary>
    /// Length in world units of one road strip segment; Segments multiplies back by this to size
    /// the road meshes.
    /// </summary>
    const float Segment = 6f;

    /// <summary>
    /// Parent of all per-track geometry. RebuildCourseWorld destroys and recreates it when the
    /// track or level changes.
    /// </summary>
    Transform courseWorld;
    readonly RashAttractMode attract = new RashAttractMode();
    readonly RashControllerInput controls = new RashControllerInput();
    /// <summary>
    /// Meshes built for the current course. They are kept here because destroying GameObjects does
    /// not free meshes, so RebuildCourseWorld destroys them itself.
    /// </summary>
    readonly List<Mesh> courseMeshes = new List<Mesh>();
    readonly List<RashRoadObstacle> obstacles = new List<RashRoadObstacle>();
    /// <summary>
    /// Rival lane, distance and foot positions captured just before race.Step each frame. Swept
    /// collision tests use these as segment start points. The 14 slots line up with race.Rivals and
    /// opponents.
    /// </summary>
    readonly float[] previousRivalDistances = new float[14];
    readonly float[] previousRivalLanes = new float[14];
    readonly Vector2[] previousRivalFeet = new Vector2[14];
    /// <summary>
    /// Police rider's previous foot position, used like previousRivalFeet when testing whether the
    /// player runs over a downed officer.
    /// </summary>
    Vector2 previousPoliceFeet;
    /// <summary>
    /// Police rider's distance and lane before this frame's police.Step; the start point for every
    /// swept police hit test.
    /// </summary>
    float previousPoliceDistance, previousPoliceLane;
    /// <summary>
    /// Bike transforms for the rivals, in the same order as race.Rivals; visuals, attacks and
    /// motion are all looked up by that shared index.
    /// </summary>
    readonly List<Transform> opponents = new List<Transform>();
    /// <summary>
    /// Recovery presenters for each rival, indexed like opponents.
    /// </summary>
    readonly List<RashPlayerRecovery> rivalRecoveryVisuals = new List<RashPlayerRecovery>();
    readonly RashTraffic traffic = new RashTraffic();
    readonly RashOilCans oilCans = new RashOilCans();
    readonly List<GameObject> oilImages = new List<GameObject>();
    Sprite oilCanSprite, oilSlickSprite;
    /// <summary>
    /// Set by OnApplicationPause; while true, haptics get no gamepad.
    /// </summary>
    bool controllerSuspended;
    readonly RashHaptics haptics = new RashHaptics();
    readonly RashControllerLights controllerLights = new RashControllerLights();
    /// <summary>
    /// Tracks window focus; when false, haptics get no gamepad, and focus loss releases any running
    /// rumble.
    /// </summary>
    bool controllerFocused = true;
    /// <summary>
    /// Last seen values of race.PlayerFalls and race.BumpEventVersion. A rumble fires only when the
    /// race counter is higher than the stored one, so each event is felt once.
    /// </summary>
    int hapticFalls, hapticBumps;
    readonly RashJumpAudio playerJumpAudio = new RashJumpAudio();
    readonly RashJumpAudio policeJumpAudio = new RashJumpAudio();
    /// <summary>
    /// Built by a static helper because a field initializer cannot run a loop to fill every slot.
    /// </summary>
    readonly RashJumpAudio[] rivalJumpAudio = CreateJumpAudio();
    readonly RashTrafficHorns trafficHorns = new RashTrafficHorns(0.35f);
    /// <summary>
    /// Returns one independent jump-audio tracker per rival slot so each rival's landing is
    /// detected separately.
    /// </summary>
    static RashJumpAudio[] CreateJumpAudio()
    {
        RashJumpAudio[] jumps = new RashJumpAudio[14];
        for (int i = 0; i < jumps.Length; i++) jumps[i] = new RashJumpAudio();
        return jumps;
    }
    /// <summary>
    /// Visual transforms for highway traffic, indexed the same as traffic.Cars.
    /// </summary>
    readonly List<Transform> trafficModels = new List<Transform>();
    readonly RashCrossTraffic crossTraffic = new RashCrossTraffic();
    readonly List<Transform> crossTrafficModels = new List<Transform>();
    readonly RashRoadActors roadActors = new RashRoadActors();
    readonly RashPolice police = new RashPolice();
    /// <summary>
    /// Highway traffic plus the police ground vehicle while it is active. Collision and pedestrian
    /// loops treat the police car exactly like ordinary traffic this way.
    /// </summary>
    IEnumerable<RashTraffic.Car> HighwayCars
    {
        get
        {
            foreach (RashTraffic.Car car in traffic.Cars) yield return car;
            if (policeVehicles.GroundVehicleActive) yield return policeVehicles.Car;
        }
    }
    /// <summary>
    /// A rider counts as airborne while a ramp or bump jump timer is still running or while crest
    /// motion has lifted it off a rise. Airborne riders skip most ground collisions.
    /// </summary>
    bool PlayerAirborne => playerJump > 0f || playerCrest.Airborne;
    bool PoliceAirborne => policeJump > 0f || policeCrest.Airborne;
    bool RivalAirborne(int i) => rivalJump[i] > 0f || rivalCrests[i].Airborne;
    /// <summary>
    /// Takes the higher of the ramp arc and the crest lift, so whichever effect lifts the bike more
    /// decides its height.
    /// </summary>
    float PlayerAirHeight => Mathf.Max(RashRoadActors.JumpHeight(playerJump, playerRamp), playerCrest.Height);
    readonly RashPoliceVehicles policeVehicles = new RashPoliceVehicles();
    readonly List<GameObject> actorModels = new List<GameObject>();
    /// <summary>
    /// Remaining ramp or bump flight time for each rival, counted down each racing frame.
    /// </summary>
    readonly float[] rivalJump = new float[14];
    /// <summary>
    /// Copy of rivalJump with any crest-airborne rival forced to 1, so contact and oil checks treat
    /// crest flight as being in the air.
    /// </summary>
    readonly float[] contactJumps = new float[14];
    readonly RashCrestMotion playerCrest = new RashCrestMotion();
    readonly RashCrestMotion policeCrest = new RashCrestMotion();
    /// <summary>
    /// One crest tracker per rival slot, indexed like race.Rivals.
    /// </summary>
    readonly RashCrestMotion[] rivalCrests = RashCrestMotion.Create(14);
    readonly RashCampaignProgress campaign = new RashCampaignProgress();
    /// <summary>
    /// The valid save string picked in BeginOpening. It is empty when neither stored save decodes,
    /// which hides the Continue option.
    /// </summary>
    string openingSave = "", openingMessage = "";
    bool OpeningHasContinue => openingSave.Length > 0;
    readonly RashHazardMotion playerHazards = new RashHazardMotion();
    /// <summary>
    /// Per rival, whether its current jump came from a half ramp; JumpHeight uses it to pick the
    /// arc shape.
    /// </summary>
    readonly bool[] rivalRamp = new bool[14];
    bool playerRamp, policeRamp;
    /// <summary>
    /// Remaining ramp flight times for the player and the police, plus the player's current visual
    /// lean.
    /// </summary>
    float playerJump, policeJump, lean;
    Transform rider;
    Camera roadCamera;
    Camera rearCamera, rightRearCamera;
    RenderTexture rearView, rightRearView;
    RawImage pixelScreen;
    RashCockpitUnderlay cockpitUnderlay;
    /// <summary>
    /// Player's lateral position from the road center, in world units; negative is left.
    /// </summary>
    float lateral;
    /// <summary>
    /// Player speed in world units per second. The HUD shows it times 2.1 as MPH.
    /// </summary>
    float speed;
    /// <summary>
    /// Distance along the course. It starts at 18, the same distance as the first checkered start
    /// line, and the HUD subtracts 18 to measure progress from the line.
    /// </summary>
    float travel = 18f;
    float attackTime;
    float playerHornCooldown;
    int hits;
    /// <summary>
    /// raceTrackIndex is the track of the race just run, kept apart from trackIndex, which the
    /// menus may change. previousVSyncCount and previousTargetFrameRate hold the settings that
    /// OnDestroy restores.
    /// </summary>
    int raceTrackIndex, nextRaceIndex, previousVSyncCount, previousTargetFrameRate;
    /// <summary>
    /// finishRecorded stops results from being settled twice. ownsFrameRate tells OnDestroy to put
    /// back the saved frame settings.
    /// </summary>
    bool finishRecorded, ownsFrameRate;
    RenderTexture lowRes;
    RashDisplayFilter displayFilter;
    RashTireSmoke tireSmoke;
    float elapsed, finishDelay;
    Texture2D uiPixel;
    GUIStyle labelStyle, headerStyle;
    Material roadSurface, shoulderSurface, grassSurface, skyMat;
    bool worldReady;
    /// <summary>
    /// Number of road segments needed to cover the course plus a 280 unit margin past the finish.
    /// Example: a finish distance of 3000 gives 3280 / 6 = 546.67, rounded up to 547 segments.
    /// </summary>
    static int Segments => Mathf.CeilToInt((RashCourse.FinishDistance + 280f) / Segment);
    RashRaceState race;
    RashAudio sound;
    RashFinishScene finishScene;
    RashTitleIntro titleIntro;
    RashScreenFade screenFade;
    RashFinishScene.Outcome finishOutcome;
    /// <summary>
    /// Last race.WeaponEventVersion handled; UpdateWeaponEvent reacts only when the race reports a
    /// newer version.
    /// </summary>
    int weaponEventSeen;
    float goBanner;
    /// <summary>
    /// paused shows the pause menu, pauseControls shows the controls screen on top of any screen,
    /// and pauseOverlayHidden (toggled by F2) hides whichever is up without resuming.
    /// </summary>
    bool paused, pauseControls, pauseOverlayHidden;
    /// <summary>
    /// Order must match the choice numbers in ActivatePauseChoice: 0 resume, 1 restart, 2 controls,
    /// 3 exit.
    /// </summary>
    readonly string[] pauseItems = { "RESUME", "RESTART RACE", "CONTROLS", "EXIT TO MENU" };
    int pauseIndex;
    GameScreen screen;
    int openingIndex;
    RashGarage garage;
    RashPlayerProfile playerProfile;
    string raceId;
    /// <summary>
    /// Starting values for a fresh component; Start replaces cash with the garage's stored amount.
    /// </summary>
    int level = 1, trackIndex, cash = 1000;
    int menuIndex;
    /// <summary>
    /// Display names indexed by trackIndex for the main menu, track select and results screens.
    /// </summary>
    readonly string[] tracks = { "BRAZIL", "U.K.", "GERMANY", "ITALY", "KENYA", "JAPAN", "AUSTRALIA" };
    /// <summary>
    /// Laid out as a 2 by 2 grid; MoveMainMenu flips bits of menuIndex to move within it.
    /// </summary>
    readonly string[] menuItems = { "START RACE", "BIKE SHOP", "SELECT TRACK", "GAME OPTIONS" };
    readonly RashOptions optionsMenu = new RashOptions();
    readonly RashExitPrompt exitPrompt = new RashExitPrompt();
    readonly RashShop shopMenu = new RashShop();
    RashInventory inventory = new RashInventory();
    /// <summary>
    /// pendingAttack names a swing ("kick", "backhand", "weapon" or "punch") that has started but
    /// not reached impact; null means none. lastAttack is feedback text for the latest strike.
    /// </summary>
    string pendingAttack, lastAttack = "";
    readonly RashSecondChance assignment = new RashSecondChance();
    bool assignmentYes;
    /// <summary>
    /// The rival recolored for a second-chance assignment and its saved look, so
    /// RestoreAssignmentAppearance can undo the recolor.
    /// </summary>
    RashRiderPixels markedPixels;
    RashRiderAppearance originalMarkedAppearance;
    float impactDelay;
    /// <summary>
    /// Which side the current swing faces. It is decided in BeginAttack and filters targets in
    /// ResolveAttack.
    /// </summary>
    bool attackLeft;
    /// <summary>
    /// weaponPreparing is true while an attack is held in its ready pose. readyAttackKind records
    /// the control that started it: 0 attack button, 1 upper attack, 2 kick.
    /// </summary>
    bool weaponPreparing;
    int readyAttackKind;
    readonly RashNitro nitro = new RashNitro();
    RashControlsScreen controlsScreen;
    RashWeaponNotice weaponNotice;
    float weaponNoticeTime;
    float attackFeedbackTime;
    int misses;
    RashOriginalArt originalArt;
    RashMenuGraphics menuGraphics;
    RashMenuGraphics pauseGraphics;
    /// <summary>
    /// Returns true when it started or ended the demo this frame; Update then skips the rest of the
    /// frame.
    /// </summary>
    bool StepAttract(float dt)
    {
        if (attract.Active)
        {
            // While the demo runs, activity is passed to attract.Step and the demo ends when it
            // reports true.
            if (attract.Step(dt, controls.AnyActivity))
            {
                EndAttract();
                return true;
            }
            return false;
        }
        // The idle countdown toward a demo only runs on the opening or main menu with no controls
        // screen, controller setup or exit prompt on screen.
        bool menuInputAllowed = (screen == GameScreen.Opening || screen == GameScreen.MainMenu) && !pauseControls && !controls.SetupActive && !exitPrompt.Visible;
        if (attract.MenuStep(dt, menuInputAllowed, controls.AnyActivity))
        {
            BeginAttract();
            return true;
        }
        return false;
    }
    void BeginAttract()
    {
        if (attract.Active || screen != GameScreen.Opening && screen != GameScreen.MainMenu) return;
        // The bookmark keeps the live race, inventory, garage and profile objects, and the lines
        // below install fresh copies. The demo therefore plays on separate objects, and the saved
        // random state lets the demo's random draws be undone.
        demoBookmark = new DemoBookmark
        {
            screen = screen, country = trackIndex, level = level, menu = menuIndex, opening = openingIndex,
            cash = cash, raceCountry = raceTrackIndex, next = nextRaceIndex,
            elapsed = elapsed, speed = speed, travel = travel, lateral = lateral,
            recorded = finishRecorded, raceId = raceId, race = race,
            inventory = inventory, garage = garage, profile = playerProfile, random = UnityEngine.Random.state
        };
        attract.Begin();
        inventory = new RashInventory();
        // The demo inventory starts as a copy of the real weapon and uses, so the demo rider
        // carries the same kit without spending the real one.
        inventory.Restore(demoBookmark.inventory.HeldWeapon, demoBookmark.inventory.RemainingUses, true, demoBookmark.inventory.Export(), true);
        // A JSON round trip gives a separate profile object, so renaming it to DEMO and recording
        // demo stats leaves the real profile untouched.
        playerProfile = JsonUtility.FromJson<RashPlayerProfile>(JsonUtility.ToJson(demoBookmark.profile));
        playerProfile.name = "DEMO";
        // Built from an export of the real garage with its first argument false, unlike the real
        // garage, which takes PersistentPlayer.
        garage = new RashGarage(false, demoBookmark.garage.Export());
        // A new race bound to the demo inventory, so demo weapon use and results land on throwaway
        // state.
        race = new RashRaceState(RashCourse.FinishDistance, inventory);
        int[] cycle = RashCampaignRules.Get(level).countries;
        // Cycles through the level's country list by demo count. Example: a list of 3 countries
        // with Sequence 4 gives (4 - 1) % 3 = 0, the first country again.
        trackIndex = cycle[(attract.Sequence - 1) % cycle.Length];
        if (titleIntro) titleIntro.Stop();
        ApplyTrackTheme();
        ApplyPlayerAppearance();
        StartRace();
        Debug.Log("RASH_ATTRACT_BEGIN: " + RashCountryCatalog.Get(trackIndex).name + "; private unsaved race");
    }
    void EndAttract()
    {
        // Does nothing unless a demo is running and its bookmark exists.
        if (!attract.Active || demoBookmark == null) return;
        DemoBookmark saved = demoBookmark;
        // Track and level are restored first so ApplyTrackTheme and ResetRace rebuild the saved
        // course. The reset still acts on the demo race, which is replaced right after.
        trackIndex = saved.country;
        level = saved.level;
        ApplyTrackTheme();
        ResetRace();
        inventory = saved.inventory;
        garage = saved.garage;
        playerProfile = saved.profile;
        race = saved.race;
        cash = saved.cash;
        menuIndex = saved.menu;
        openingIndex = saved.opening;
        raceTrackIndex = saved.raceCountry;
        nextRaceIndex = saved.next;
        elapsed = saved.elapsed;
        speed = saved.speed;
        travel = saved.travel;
        lateral = saved.lateral;
        finishRecorded = saved.recorded;
        raceId = saved.raceId;
        // Returns to whichever menu screen the demo interrupted, opening or main menu.
        screen = saved.screen;
        paused = pauseControls = pauseOverlayHidden = false;
        weaponNoticeTime = 0f;
        // Puts back the random sequence saved at demo start, so the demo leaves no trace on later
        // random draws.
        UnityEngine.Random.state = saved.random;
        ApplyPlayerAppearance();
        attract.End();
        demoBookmark = null;
        // The input that ended the demo is ignored until released, so it does not also act on the
        // restored menu.
        controls.ConsumeUntilRelease();
        if (sound) { sound.ResetEffects(race); sound.SetCountry(trackIndex); sound.PlayMusic(false, true); }
        if (screenFade) screenFade.FromBlack(0.6f);
        if (screen == GameScreen.Opening && titleIntro) titleIntro.Begin();
        Debug.Log("RASH_ATTRACT_END: menu restored; campaign unchanged");
    }
    /// <summary>
    /// Runs once after the first scene loads and adds the game component only when none exists, so
    /// a scene that already has one is left alone.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.AfterSceneLoad)]
    static void Boot()
    {
        if (FindFirstObjectByType<RashPrototype>() == null)
            new GameObject("RASH 3D - Prototype World").AddComponent<RashPrototype>();
    }
    /// <summary>
    /// True only for a real player session: not during the demo, not in batch mode and not in the
    /// standalone smoke run. PlayerPrefs reads and writes are gated on it.
    /// </summary>
    bool PersistentPlayer => !attract.Active && !Application.isBatchMode && !RashStandaloneSmoke.Active;
    /// <summary>
    /// Setup order matters here. Saves and campaign are read before RashCourse.Select, originalArt
    /// exists before CreateCourseRoot registers the root with it, and worldReady is set only after
    /// the first build, so ApplyTrackTheme cannot trigger a rebuild mid-construction.
    /// </summary>
    void Start()
    {
        gameObject.AddComponent<RashDesktopSession>().Initialize();
        displayFilter = new RashDisplayFilter(PersistentPlayer);
        garage = new RashGarage(PersistentPlayer);
        cash = garage.Cash;
        playerProfile = RashPlayerProfile.Read(PersistentPlayer);
        // The manual save slot is read only for a persistent player; otherwise it stays empty.
        if (PersistentPlayer) manualSave = PlayerPrefs.GetString("RASH_MANUAL_SAVE_V1", "");
        RestoreAutomaticCampaign();
        RashCourse.Select(trackIndex, level);
        crossTraffic.Configure();
        originalArt = gameObject.AddComponent<RashOriginalArt>();
        finishScene = gameObject.AddComponent<RashFinishScene>();
        // The current frame pacing is saved so OnDestroy can restore it after ApplyFrameRate
        // overrides it.
        previousVSyncCount = QualitySettings.vSyncCount;
        previousTargetFrameRate = Application.targetFrameRate;
        ownsFrameRate = true;
        ApplyFrameRate();

        // Initial fog and ambient values; ApplyTrackTheme later keeps fog off and sets fog color
        // and distances per track.
        RenderSettings.fog = false;
        RenderSettings.fogColor = new Color(0.44f, 0.6f, 0.7f);
        RenderSettings.fogMode = FogMode.Linear;
        RenderSettings.fogStartDistance = 50;
        RenderSettings.fogEndDistance = 225;
        RenderSettings.ambientLight = new Color(0.75f, 0.74f, 0.67f);
        CreateCourseRoot();
        CreateRoad();
        CreateRaceMarkers();
        CreateEnvironment();
        // worldReady is still false here, so this applies colors and textures only and never
        // rebuilds the world that was just built.
        ApplyTrackTheme();
        Light sun = new GameObject("Sun").AddComponent<Light>();
        sun.type = LightType.Directional;
        sun.intensity = 1.3f;
        sun.transform.rotation = Quaternion.Euler(38, -30, 0);
        // Shared white texture, tinted by GUI.color in Panel.
        uiPixel = Texture2D.whiteTexture;
        worldReady = true;

        // The player bike is made after the world so its registration with originalArt finds the
        // course already set up.
        rider = MakeBike("Player", new Color(0.86f, 0.15f, 0.19f));
        ApplyPlayerAppearance();
        recoveryVisual = rider.gameObject.AddComponent<RashPlayerRecovery>();
        recoveryVisual.Initialize(rider.GetComponentInChildren<RashRiderAnimation>(), 3.8f, true);
        tireSmoke = gameObject.AddComponent<RashTireSmoke>();
        tireSmoke.Initialize();
        // Built after the inventory was restored so the race sees the saved weapon.
        race = new RashRaceState(RashCourse.FinishDistance, inventory);
        // Creates the 14 rival bikes in race.Rivals order. Each hue steps by 0.17 wrapped into
        // 0..1: rival 0 gets 0.16, rival 1 gets 0.33, rival 6 gets 1.18 wrapped to 0.18.
        for (int i = 0; i < 14; i++)
        {
            Transform o = MakeBike(race.Rivals[i].Name, Color.HSVToRGB((i * 0.17f + 0.16f) % 1f, 0.67f, 0.88f));
            opponents.Add(o);
            RashPlayerRecovery recovery = o.gameObject.AddComponent<RashPlayerRecovery>();
            recovery.Initialize(o.GetComponentInChildren<RashRiderAnimation>(), 3.8f, false);
            recovery.PresentRival(race.Rivals[i]);
            rivalRecoveryVisuals.Add(recovery);
        }
        GameObject cameraObject = new GameObject("Pixel-world camera");
        // The police bike is built once and reused. UpdatePoliceVisuals shows it only while police
        // are active.
        policeBike = MakeBike("Brazil police", new Color(0.15f, 0.2f, 0.7f));
        RashRiderAnimation policeAnimation = policeBike.GetComponentInChildren<RashRiderAnimation>();
        policeAnimation.OverrideIdle("police_idle");
        policeRecovery = policeBike.gameObject.AddComponent<RashPlayerRecovery>();
        policeRecovery.Initialize(policeAnimation, 3.8f, false);
        policeRecovery.PresentRival(police.Rider);
        roadCamera = cameraObject.AddComponent<Camera>();
        roadCamera.fieldOfView = 65;
        roadCamera.farClipPlane = 300;
        roadCamera.clearFlags = CameraClearFlags.SolidColor;
        roadCamera.backgroundColor = RenderSettings.fogColor;
        originalArt.SetCamera(roadCamera);
    // Left mirror camera; it renders into a tiny point-filtered texture that originalArt shows as
    // the rear view.
    rearCamera = new GameObject("Rear mirror camera").AddComponent<Camera>();
        rearCamera.fieldOfView = 50;
        rearCamera.farClipPlane = 225;
        rearCamera.nearClipPlane = 0.3f;
        rearCamera.clearFlags = CameraClearFlags.SolidColor;
        rearCamera.backgroundColor = roadCamera.backgroundColor;
        rearView = new RenderTexture(128, 48, 16) { filterMode = FilterMode.Point };
        rearView.Create();
        rearCamera.targetTexture = rearView;
        originalArt.RearView = rearView;
        rightRearCamera = new GameObject("Right rear mirror camera").AddComponent<Camera>();
        // CopyFrom also copies the target texture, so the right mirror gets its own texture
        // assigned afterwards.
        rightRearCamera.CopyFrom(rearCamera);
        rightRearView = new RenderTexture(128, 48, 16) { filterMode = FilterMode.Point };
        rightRearView.Create();
        rightRearCamera.targetTexture = rightRearView;
        originalArt.RightRearView = rightRearView;
        originalArt.SetMirrorCameras(rearCamera, rightRearCamera);
        // The road camera renders into a texture, not the screen. This camera draws nothing (mask
        // 0) at the lowest depth and only clears the screen to black beneath the UI overlay.
        Camera backingCamera = new GameObject("Final display backing camera").AddComponent<Camera>();
        backingCamera.transform.SetParent(transform, false);
        backingCamera.cullingMask = 0;
        backingCamera.clearFlags = CameraClearFlags.SolidColor;
        backingCamera.backgroundColor = Color.black;
        backingCamera.depth = -1000;
        backingCamera.allowHDR = false;
        backingCamera.allowMSAA = false;
        backingCamera.nearClipPlane = 0.01f;
        backingCamera.farClipPlane = 1;
        GameObject overlay = new GameObject("Pixel output overlay", typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
        Canvas canvas = overlay.GetComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 0;
        // Full-screen black panel behind the game viewport that fills whatever the 16 by 9 area
        // leaves uncovered.
        GameObject borders = new GameObject("Black screen borders", typeof(RectTransform), typeof(Image));
        borders.transform.SetParent(overlay.transform, false);
        Image borderImage = borders.GetComponent<Image>();
        borderImage.color = Color.black;
        borderImage.raycastTarget = false;
        RectTransform borderRect = borders.GetComponent<RectTransform>();
        borderRect.anchorMin = Vector2.zero;
        borderRect.anchorMax = Vector2.one;
        borderRect.offsetMin = borderRect.offsetMax = Vector2.zero;
        // RashDisplay lays out this rect as the game area; the pixel image and, through OnGUI, the
        // interface live inside it.
        GameObject viewport = new GameObject("16 by 9 game viewport", typeof(RectTransform), typeof(RashDisplay));
        viewport.transform.SetParent(overlay.transform, false);
        viewport.GetComponent<RashDisplay>().LayoutNow();
        // Raw image that shows the low-resolution road render unfiltered; SetResolution assigns
        // its texture and vertical extent.
        GameObject pixels = new GameObject("Unfiltered pixels", typeof(RectTransform), typeof(RawImage));
        pixels.transform.SetParent(viewport.transform, false);
        pixelScreen = pixels.GetComponent<RawImage>();
        pixelScreen.raycastTarget = false;
        RectTransform pixelRect = pixels.GetComponent<RectTransform>();
        pixelRect.anchorMin = Vector2.zero;
        pixelRect.anchorMax = Vector2.one;
        pixelRect.offsetMin = Vector2.zero;
        pixelRect.offsetMax = Vector2.zero;
        // Needs roadCamera and pixelScreen, both created above.
        SetResolution();

        sound = gameObject.AddComponent<RashAudio>();
        sound.Initialize(roadCamera);
        // Runs after sound exists so ResetRace can also reset audio effects.
        ResetRace();
        // Only a persistent player sees the opening screen; other sessions start on the enum
        // default, MainMenu.
        if (PersistentPlayer) BeginOpening(PlayerPrefs.GetString(AutoCampaignKey, ""), manualSave);
    }
    /// <summary>
    /// Thin wrappers that read course shape from RashCourse for the currently selected track.
    /// </summary>
    static float Center(float z) => RashCourse.Center(z);
    static float Elevation(float z) => RashCourse.Elevation(z);
    static float Curvature(float z) => RashCourse.Curvature(z);
    static Vector3 RoadPoint(float z, float offset = 0) => RashCourse.Point(z, offset);
    /// <summary>
    /// Creates the parent for one track's geometry and names it after the selected country.
    /// </summary>
    void CreateCourseRoot()
    {
        courseWorld = new GameObject("Course world - " + RashCountryCatalog.Get(trackIndex).name).transform;
        courseWorld.SetParent(transform, false);
        originalArt.SetCourseRoot(courseWorld);
    }
    /// <summary>
    /// worldPositionStays is true, so the block keeps the world position given to Block after being
    /// parented.
    /// </summary>
    GameObject CourseBlock(string name, PrimitiveType type, Vector3 position, Vector3 scale, Material material)
    {
        GameObject block = Block(name, type, position, scale, material);
        block.transform.SetParent(courseWorld, true);
        return block;
    }
    /// <summary>
    /// Tears down all per-track geometry and rebuilds it for the current RashCourse selection. The
    /// race object survives; only its course length is updated.
    /// </summary>
    void RebuildCourseWorld()
    {
        if (sound) sound.StopActions();
        originalArt.ClearCourseScenery();
        if (courseWorld)
        {
            // Destroy is deferred to the end of the frame, so the old root is deactivated first to
            // hide it at once.
            courseWorld.gameObject.SetActive(false);
            HashSet<Material> materials = new HashSet<Material>();
            // Every course material came from Material(), which makes a new instance per call, so
            // the set collects each distinct one and destroys it with its objects.
            foreach (MeshRenderer renderer in courseWorld.GetComponentsInChildren<MeshRenderer>(true))
                foreach (Material m in renderer.sharedMaterials) if (m) materials.Add(m);
            foreach (Material material in materials) Destroy(material);
            Destroy(courseWorld.gameObject);
        }
        foreach (Mesh mesh in courseMeshes) if (mesh) Destroy(mesh);
        courseMeshes.Clear();
        if (treeMat) Destroy(treeMat);
        obstacles.Clear();
        // actorModels is indexed like roadActors.Actors, so both are cleared together and refilled
        // in the same order.
        roadActors.Actors.Clear();
        actorModels.Clear();
        trafficModels.Clear();
        crossTrafficModels.Clear();
        traffic.SetCountry(trackIndex);
        crossTraffic.Configure();
        CreateCourseRoot();
        CreateRoad();
        CreateRaceMarkers();
        CreateEnvironment();
        // An existing race keeps its riders and state; only its length is changed to the new
        // finish distance.
        if (race == null) race = new RashRaceState(RashCourse.FinishDistance, inventory);
        else race.SetCourseLength(RashCourse.FinishDistance);
        if (sound) sound.SetCountry(trackIndex);
    }
    const float RoadWidth = 15.46875f;
    const float LandscapeHalfWidth = 170f;
    /// <summary>
    /// Builds the road from long strips layered by height offset, from landscape up through the
    /// divider, then adds each cross street with dashed dividers.
    /// </summary>
    void CreateRoad()
    {
        Material road = roadSurface = Material(new Color(0.2f, 0.19f, 0.23f));
        Material shoulder = shoulderSurface = Material(new Color(0.48f, 0.31f, 0.2f));
        // The divider material is built straight from the pixel surface shader, so ApplyTrackTheme
        // does not re-tint or re-texture it.
        Material divider = new Material(Shader.Find("Rash/PixelSurface")) { color = new Color(219f / 255, 219f / 255, 0) };
        CreateStrip("Road", -RoadWidth / 2, RoadWidth / 2, road, 0);
        CreateStrip("Left shoulder", -RoadWidth / 2 - 2.8f, -RoadWidth / 2, shoulder, -0.02f);
        CreateStrip("Right shoulder", RoadWidth / 2, RoadWidth / 2 + 2.8f, shoulder, -0.02f);
        CreateStrip("Center divider", -0.08f, 0.08f, divider, 0.075f);
        Material white = Material(Color.white);
        CreateStrip("Left white edge", -RoadWidth / 2, -RoadWidth / 2 + .18f, white, 0.035f);
        CreateStrip("Right white edge", RoadWidth / 2 - .18f, RoadWidth / 2, white, 0.035f);
        Material grass = grassSurface = Material(new Color(0.24f, 0.43f, 0.25f));
        CreateStrip("Left landscape", -LandscapeHalfWidth, -RoadWidth / 2 - 2.8f, grass, -0.12f);
        CreateStrip("Right landscape", RoadWidth / 2 + 2.8f, LandscapeHalfWidth, grass, -0.12f);
        // Each intersection gets a cross street mesh plus dashes on both sides, starting 12 units
        // out and spaced 7 apart while under LandscapeHalfWidth. Positions are 12, 19, up to 166,
        // which is 23 dashes per side.
        foreach (float z in RashCourse.Intersections)
        {
            GameObject cross = new GameObject("Cross street " + z, typeof(MeshFilter), typeof(MeshRenderer));
            cross.transform.SetParent(courseWorld, false);
            Mesh crossMesh = RashRoadGeometry.Intersection(z);
            courseMeshes.Add(crossMesh);
            cross.GetComponent<MeshFilter>().sharedMesh = crossMesh;
            cross.GetComponent<MeshRenderer>().sharedMaterial = road;
            for (int side = -1; side <= 1; side += 2)
                for (int dash = 0; 12 + dash * 7 < LandscapeHalfWidth; dash++)
                {
                    GameObject s = new GameObject("Cross street divider", typeof(MeshFilter), typeof(MeshRenderer));
                    s.transform.SetParent(cross.transform, false);
                    // Dashes are shaped from the cross street mesh so they follow its surface.
                    Mesh dashMesh = RashRoadGeometry.CrossDash(crossMesh, z, side * (12 + dash * 7));
                    courseMeshes.Add(dashMesh);
                    s.GetComponent<MeshFilter>().sharedMesh = dashMesh;
                    s.GetComponent<MeshRenderer>().sharedMaterial = divider;
                }
        }
    }
    /// <summary>
    /// Lays two rows of 12 alternating white and black tiles across the road at the start distance
    /// 18 and at the finish.
    /// </summary>
    void CreateRaceMarkers()
    {
        Material white = Material(Color.white), black = Material(new Color(0.035f, 0.035f, 0.035f));
        foreach (float start in new[] { 18f, RashCourse.FinishDistance })
            for (int row = 0; row < 2; row++)
                for (int lane = 0; lane < 12; lane++)
                {
                    // Centers each tile in one twelfth of the road width. Lane 0 sits at
                    // -RoadWidth/2 + RoadWidth/24.
                    Vector3 point = RoadPoint(start + row * 1.1f, -RoadWidth / 2 + (lane + .5f) * RoadWidth / 12);
                    // (lane + row) % 2 flips color between rows, giving a checkerboard.
                    GameObject tile = CourseBlock("Race line", PrimitiveType.Cube, point + Vector3.up * .04f, new Vector3(RoadWidth / 12, 0.025f, 1.1f), (lane + row) % 2 == 0 ? white : black);
                    tile.transform.rotation = Quaternion.Euler(0, RashCourse.Heading(start), 0);
                }
    }
    /// <summary>
    /// Strip behavior is chosen from the name text: "shoulder" or "landscape" makes it sloped,
    /// "Center divider" and "white edge" select marking styles. Renaming a strip changes its
    /// geometry.
    /// </summary>
    void CreateStrip(string name, float left, float right, Material mat, float yDelta)
    {
        GameObject s = new GameObject(name);
        s.transform.SetParent(courseWorld, false);
        MeshFilter filter = s.AddComponent<MeshFilter>();
        s.AddComponent<MeshRenderer>().sharedMaterial = mat;
        bool sloped = name.Contains("shoulder") || name.Contains("landscape");
        // The strip covers the whole segmented course length, Segments * Segment, which runs past
        // the finish.
        Mesh courseMesh = RashRoadGeometry.Strip(name, Segments * Segment, left, right, yDelta,
            sloped, name == "Center divider", name.Contains("white edge"));
        filter.sharedMesh = courseMesh;
        courseMeshes.Add(courseMesh);
    }
    Material treeMat;
    /// <summary>
    /// Creates the track material, scenery, extra roadside detail, pedestrians, one model per
    /// traffic car, the cross traffic models and two flag actors.
    /// </summary>
    void CreateEnvironment()
    {
        treeMat = Material(new Color(.12f, .33f, .2f));
        Material roadside = Material(new Color(.59f, .51f, .42f));
        CreateNativeScenery(roadside);
        CreateSceneryDetails(roadside);
        CreateRoadPedestrians();
        // One model per highway car, registered in car order so trafficModels[i] always matches
        // traffic.Cars[i].
        for (int i = 0; i < traffic.Cars.Count; i++)
        {
            RashTraffic.Car car = traffic.Cars[i];
            Transform t = new GameObject("Moving traffic car " + i).transform; t.SetParent(courseWorld, false); t.position = RoadPoint(car.Distance, car.Lane);
            Material paint = Material(i % 2 == 0 ? new Color(.7f, .2f, .12f) : new Color(.7f, .75f, .8f));
            Part(t, "Car body", PrimitiveType.Cube, new Vector3(0, .6f, 0), new Vector3(1.8f, .65f, 3.6f), paint);
            Part(t, "Car roof", PrimitiveType.Cube, new Vector3(0, 1.1f, 0), new Vector3(1.5f, .55f, 1.7f), paint);
            for (int w = 0; w < 4; w++) Part(t, "Car wheel", PrimitiveType.Cube,
                new Vector3(w % 2 == 0 ? -.9f : .9f, .35f, w / 2 == 0 ? -1.1f : 1.1f), new Vector3(.2f, .6f, .6f), roadside);
            Vector3 trafficScale = new Vector3(2.3222222f, 1.9f, 2.3222222f);
            foreach (Transform child in t) { child.localPosition = Vector3.Scale(child.localPosition, trafficScale); child.localScale = Vector3.Scale(child.localScale, trafficScale); }
            trafficModels.Add(t);
            originalArt.RegisterTraffic(t, false, i);
        }
        foreach (RashCrossTraffic.Car car in crossTraffic.Cars)
        {
            Transform t = new GameObject("Cross traffic " + car.Distance).transform;
            t.SetParent(courseWorld, false);
            Material paint = Material(new Color(.75f, .64f, .16f));
            Part(t, "Cross car body", PrimitiveType.Cube, new Vector3(0, .95f, 0), new Vector3(4.18f, 1.9f, 8.36f), paint);
            Part(t, "Cross car roof", PrimitiveType.Cube, new Vector3(0, 2.185f, 0), new Vector3(3.5f, .8f, 4f) * .95f, paint);
            crossTrafficModels.Add(t);
            // The model's index in crossTrafficModels matches its car's place in
            // crossTraffic.Cars.
            originalArt.RegisterTraffic(t, true, crossTrafficModels.Count - 1);
        }
        // Flag actors stand at distance 25, just past the start line, and 5 units before the
        // finish, at lane 10.125 outside the road.
        foreach (float actorZ in new[] { 25, RashCourse.FinishDistance - 5 }) AddRoadActor(RashRoadActors.Kind.FlagGirl, actorZ, 10.125f, false);
    }
    /// <summary>
    /// Turns course data into scene objects. Model placements with a kind become road actors and
    /// the rest become props with obstacles. Data road actors become pedestrians, animals or
    /// vehicles. Road props become debris obstacles.
    /// </summary>
    void CreateNativeScenery(Material fallbackMaterial)
    {
        foreach (var placement in RashCourse.Data.placements)
        {
            var model = RashCourse.FindModel(placement.model);
            // Course data distances go through RashCourse.Distance, while lateral data is scaled
            // by a fixed factor into world lanes, with side giving the sign.
            float z = RashCourse.Distance(placement.nativeDistance), offset = placement.side * placement.lateral * 0.030212402f;
            // Placements with a non-negative kind become road actors. Model 78 is also promoted on
            // track 0 even without a kind.
            if (model.kind >= 0 || model.id == 78 && trackIndex == 0)
            {
                // Model 78 is forced to kind 0; other models keep their own kind.
                var roadActor = roadActors.Add((RashRoadActors.Kind)(model.id == 78 ? 0 : model.kind), z, offset);
                roadActor.NativeModel = model.id;
                roadActor.Immovable = model.id == 60;
                // Model 60 is immovable and enlarged by 1.25 in height and radius, the same scale
                // the bull below uses.
                if (model.id == 60) { roadActor.WorldHeight = model.height * RashRiderAnimation.UnitsPerPixel * 1.25f; roadActor.Radius *= 1.25f; }
                roadActor.NativeIdle = $"{RashCourse.AssetRoot}/Scenery/model_{model.id}"; roadActor.NativeHit = $"{RashCourse.AssetRoot}/Actors/hit_{model.id}"; roadActor.NativeHeight = model.height; roadActor.NativeSound = model.sound;
                roadActor.NativeSounds = model.id == 60 ? new[] { 29, 30 } : RashActorSounds.For(model.id, false);
                var nativeActor = RashNativeActors.Get(RashCountryCatalog.Get(trackIndex).key, model.id);
                if (nativeActor != null && nativeActor.hitVerified) roadActor.NativeHit = nativeActor.hitRoot;
                if (model.id == 78) roadActor.WorldHeight = model.height * 0.0825f;
                // Models 246 to 248 walk a short span: 246 along the lane direction, mirrored when
                // flipped, and 247 and 248 along distance in opposite directions.
                if (model.id >= 246 && model.id <= 248)
                {
                    roadActor.WalkSpan = .85f;
                    roadActor.WalkDirection = model.id == 246 ? new Vector2((placement.flip ? -1 : 1), 0) : new Vector2(0, model.id == 247 ? 1 : -1);
                }
                // Tracks other than 0 recompute world height: kind 0 gets a fixed 2.97, others
                // scale pixel height with a floor of 0.8.
                if (trackIndex != 0)
                {
                    roadActor.WorldHeight = model.kind == 0 ? 2.97f : Mathf.Max(0.8f, model.height * RashRiderAnimation.UnitsPerPixel) * (model.id == 60 ? 1.25f : 1);
                    // Missing capture bytes use this board's own verified visible side.
                    if (!model.hitMatched && (nativeActor == null || !nativeActor.hitVerified)) roadActor.NativeHit = $"{RashCourse.AssetRoot}/Actors/unmapped_{model.id}";
                }
                roadActor.NativeFlip = roadActor.StartFlip = placement.flip;
                // Registered in the same order as roadActors.Actors so actorModels stays
                // index-aligned for UpdateActorVisuals.
                actorModels.Add(originalArt.RegisterRoadActor(roadActor, RoadPoint(z, offset)));
                // Road actors have their own collision path, so they get no static obstacle.
                continue;
            }
            // Static prop height comes from sprite pixel height, the placement scale and, for
            // buildings, an extra 1.2075.
            float height = model.height * RashRiderAnimation.UnitsPerPixel * placement.scale;
            if (model.category == "building") height *= 1.2075f;
            float width = height * model.width / model.height;
            // Minimum lateral distance so the sprite's wider side clears the road edge plus 1.2.
            // Example: height 4 from an 80 px sprite 40 px wide with pivot 10 gives max(10, 30) *
            // 4 / 80 = 1.5, so clearance is 7.73 + 1.5 + 1.2 = 10.43.
            float clearance = RoadWidth / 2 + Mathf.Max(model.pivotX, model.width - model.pivotX) * height / model.height + 1.2f;
            // Props that would overlap the road move out to the clearance; an offset of exactly 0
            // is pushed to the right side.
            if (Mathf.Abs(offset) < clearance) offset = (offset < 0 ? -1 : 1) * clearance;
            bool ramp = model.category == "ramp" || model.id >= 152 && model.id <= 156;
            // Ramps sit at the road edge plus 0.65 on their side instead, so riders on the road
            // can reach them.
            if (ramp) offset = (offset < 0 ? -1 : 1) * (RoadWidth / 2 + .65f);
            Vector3 pos = RoadPoint(z, offset);
            GameObject proxy = CourseBlock("Native country prop " + model.id, PrimitiveType.Cube, pos + Vector3.up * height * .5f, new Vector3(Mathf.Max(.15f, width), height, .3f), fallbackMaterial);
            GameObject visual = originalArt.RegisterCourseProp(proxy, model, height, pos, placement.flip);
            if (visual)
            {
                RashCourseProp courseProp = visual.AddComponent<RashCourseProp>();
                courseProp.Model = model.id;
                courseProp.NativeDistance = placement.nativeDistance;
                courseProp.Distance = z;
                courseProp.Lane = offset;
            }
            bool sign = model.category == "sign" || model.id == 326 || model.id == 327;
            bool pylon = model.id == 117 || model.id == 118;
            // Collision radius is 0.55 for pylons and 0.35 for signs. Anything else uses a quarter
            // of the width, or 0.45 of it for ramps, clamped between 0.35 and 3. Signs and pylons
            // break instead of crashing riders.
            RashRoadObstacle obstacle = new RashRoadObstacle
            {
                Distance = z, Lane = offset, Radius = pylon ? 0.55f : sign ? .35f : Mathf.Clamp(width * (ramp ? .45f : .25f), .35f, 3f),
                NativeModel = model.id, Name = pylon ? "ROADSIDE PYLON" : model.id == 326 || model.id == 327 ? "SNOWMAN" : model.category.ToUpperInvariant(), Breakable = sign || pylon, NativeType = ramp ? 10 : model.nativeProp,
                Effect = ramp ? RashRoadObstacle.EffectKind.Ramp : RashRoadObstacle.NativeEffect(model.nativeProp)
            };
            // Added to the shared list that CheckObstacleCollisions, StepRoadSigns and ResetRace
            // walk each frame.
            obstacles.Add(obstacle);
            if (ramp && visual)
            {
                obstacle.RampVisual = visual.AddComponent<RashRampVisual>();
                obstacle.RampVisual.Initialize();
            }
            // Signs get two sign visuals, one on the art object when it exists and one on the cube
            // proxy, both bound to the same obstacle.
            if (sign)
            {
                if (visual) visual.AddComponent<RashRoadSignVisual>().Initialize(obstacle, pos, true);
                proxy.AddComponent<RashRoadSignVisual>().Initialize(obstacle, pos, false);
            }
        }
        bool addedConvoy = false;
        // A course with no data road actors falls back to an empty array, so the loop simply does
        // nothing.
        foreach (var prop in RashCourse.Data.roadActors ?? new RashCourse.Prop[0])
        {
            float z = RashCourse.Distance(prop.nativeDistance), offset = prop.lateral * 0.030212402f;
            // Road types 28, 42 to 45 and 83 become small animals; non-person, non-animal types
            // become vehicles.
            bool animal = prop.type == 28 || (prop.type >= 42 && prop.type <= 45) || prop.type == 83;
            var roadActor = roadActors.Add(prop.person ? RashRoadActors.Kind.Pedestrian : (animal ? RashRoadActors.Kind.SmallAnimal : RashRoadActors.Kind.Vehicle), z, offset);
            roadActor.NativeRoadType = prop.type;
            roadActor.Immovable = prop.type == 119;
            roadActor.NativeIdle = $"{RashCourse.AssetRoot}/Actors/road_{prop.type}_idle";
            roadActor.NativeHit = $"{RashCourse.AssetRoot}/Actors/road_{prop.type}_hit";
            // Height and world size come from the actor's idle texture.
            var idleTexture = Resources.Load<Texture2D>("RoadRash3/" + roadActor.NativeIdle);
            roadActor.NativeHeight = idleTexture.height;
            roadActor.WorldHeight = Mathf.Max(.8f, idleTexture.height * RashRiderAnimation.UnitsPerPixel);
            roadActor.NativeSounds = RashActorSounds.For(prop.type, true);
            // The first sound in the list becomes the default sound, or -1 when the list is empty
            // or null.
            roadActor.NativeSound = roadActor.NativeSounds != null && roadActor.NativeSounds.Length > 0 ? roadActor.NativeSounds[0] : -1;
            actorModels.Add(originalArt.RegisterRoadActor(roadActor, RoadPoint(z, offset)));
            // On track 3 the first type-28 actor gets three companions, added only once per build.
            if (trackIndex == 3 && prop.type == 28 && !addedConvoy)
            {
                addedConvoy = true;
                for (int i = 1; i < 4; i++)
                {
                    // Companions are staggered: i = 1 at +1.5 distance and +1.2 lane, i = 2 at +0
                    // and +2.4, i = 3 at +1.5 and +3.6.
                    var chick = roadActors.Add(RashRoadActors.Kind.SmallAnimal, z + (i % 2) * 1.5f, offset + i * 1.2f);
                    chick.NativeRoadType = 28;
                    chick.NativeIdle = roadActor.NativeIdle; chick.NativeHit = roadActor.NativeHit; chick.NativeHeight = roadActor.NativeHeight;
                    chick.WorldHeight = roadActor.WorldHeight; chick.NativeSounds = roadActor.NativeSounds; chick.NativeSound = roadActor.NativeSound;
                    actorModels.Add(originalArt.RegisterRoadActor(chick, RoadPoint(chick.Distance, chick.Lane)));
                }
            }
        }
        // Tracks 0 and 1 add an immovable optional bull in the road center at 42 percent of the
        // finish distance.
        if (trackIndex == 0 || trackIndex == 1)
        {
            var bull = roadActors.Add(RashRoadActors.Kind.LargeAnimal, RashCourse.FinishDistance * 0.42f, 0);
            bull.NativeModel = 60; bull.Immovable = true; bull.OptionalBull = true; bull.Radius = 1.125f;
            bull.NativeIdle = $"{RashCourse.AssetRoot}/Actors/bull_idle"; bull.NativeHit = $"{RashCourse.AssetRoot}/Actors/bull_hit";
            var bullTexture = Resources.Load<Texture2D>("RoadRash3/" + bull.NativeIdle); bull.NativeHeight = bullTexture.height;
            bull.WorldHeight = bullTexture.height * RashRiderAnimation.UnitsPerPixel * 1.25f;
            bull.NativeSounds = new[] { 29, 30 }; bull.NativeSound = 29;
            actorModels.Add(originalArt.RegisterRoadActor(bull, RoadPoint(bull.Distance, 0)));
        }
        // Road props become debris obstacles. Types 3 and below get the larger 1.1 radius and the
        // rest 0.65, and their effect comes from RashRoadObstacle.NativeEffect.
        foreach (var prop in RashCourse.Data.roadProps)
        {
            float z = RashCourse.Distance(prop.nativeDistance);
            float offset = prop.lateral * 0.030212402f;
            Vector3 pos = RoadPoint(z, offset);
            GameObject p = CourseBlock("Original road debris", PrimitiveType.Cube, pos + Vector3.up * 0.2f, new Vector3(0.5f, 0.4f, 0.5f), fallbackMaterial);
            originalArt.RegisterProp(p, RashCourse.AssetRoot + "/Scenery/prop_" + prop.type, 0.6f, pos);
            obstacles.Add(new RashRoadObstacle
            {
                Distance = z, Lane = offset, Radius = prop.type <= 3 ? 1.1f : 0.65f,
                Name = "ROAD DEBRIS", NativeType = prop.type,
                Effect = RashRoadObstacle.NativeEffect(prop.type)
            });
        }
    }
    /// <summary>
    /// Scatters extra trees and buildings along both road sides. The random generator is seeded per
    /// track (7919 times track + 1), so a track gets the same layout on every rebuild.
    /// </summary>
    void CreateSceneryDetails(Material fallbackMaterial)
    {
        List<RashCourse.Model> trees = new List<RashCourse.Model>(),
            buildings = new List<RashCourse.Model>();
        foreach (var m in RashCourse.Data.models)
        {
            if (m.kind < 0 && m.category == "tree") trees.Add(m);
            else if (m.kind < 0 && m.category == "building") buildings.Add(m);
        }
        var random = new System.Random(7919 * (trackIndex + 1)); int i = 0;
        // Rows start 170 units in, repeat every 240 and stop 120 before the finish. Rows within 45
        // of an intersection are skipped, though i still advances.
        for (float z = LandscapeHalfWidth; z < RashCourse.FinishDistance - 120; z += 240, i++)
        {
            if (RashCourse.NearIntersection(z, 45)) continue;
            foreach (int side in new[] { -1, 1 })
                for (int variant = 0; variant < 2; variant++)
                {
                    // On even rows the nearer variant uses a building when any exist; everything
                    // else, and every row for tracks without buildings, uses trees.
                    var source = variant == 0 && i % 2 == 0 && buildings.Count > 0 ? buildings : trees;
                    if (source.Count == 0) continue;
                    var model = source[random.Next(source.Count)];
                    // Each item shifts randomly by up to 18 units either way along the course.
                    float foot = z + (float)random.NextDouble() * 36 - 18;
                    float modelHeight = model.height * RashRiderAnimation.UnitsPerPixel * (model.category == "building" ? 1.2075f : 1);
                    float clearance = RoadWidth / 2 + Mathf.Max(model.pivotX, model.width - model.pivotX) * modelHeight / model.height + 3;
                    // The near variant sits at least 20 units out and the far one at least 38, or
                    // further if clearance needs it, plus up to 18 random units.
                    float lane = side * (Mathf.Max(clearance, variant == 0 ? 20 : 38) + (float)random.NextDouble() * 18);
                    Vector3 pos = RoadPoint(foot, lane);
                    GameObject scenery = CourseBlock("Additional roadside " + model.category, PrimitiveType.Cube, pos + Vector3.up * modelHeight * .5f, new Vector3(Mathf.Max(.15f, modelHeight * model.width / model.height), modelHeight, .3f), fallbackMaterial);
                    GameObject visual = originalArt.RegisterCourseProp(scenery, model, modelHeight, pos, side < 0);
                    if (visual)
                    {
                        visual.name = "Additional roadside " + model.category;
                        RashSceneryDetail detail = visual.AddComponent<RashSceneryDetail>();
                        detail.Model = model.id;
                        detail.Distance = foot;
                        detail.Lane = lane;
                    }
                    // Each scenery item also becomes a solid obstacle sized to a quarter of its
                    // width, clamped between 0.35 and 3.
                    obstacles.Add(new RashRoadObstacle { Distance = foot, Lane = lane, Radius = Mathf.Clamp(modelHeight * model.width / model.height * .25f, .35f, 3), Name = "ROADSIDE " + model.category.ToUpperInvariant() });
                }
        }
    }
    /// <summary>
    /// Places pedestrians every 950 units from 420 up to 180 before the finish, each shifted by a
    /// per-track amount so tracks differ.
    /// </summary>
    void CreateRoadPedestrians()
    {
        int i = 0;
        for (float z = 420; z < RashCourse.FinishDistance - 180; z += 950, i++)
        {
            // Example: track 2, i = 1 gives z = 1370 and (106 + 31) % 140 = 137, so the pedestrian
            // stands at 1507.
            float d = z + (trackIndex * 53 + i * 31) % 140;
            if (RashCourse.NearIntersection(d, 40)) continue;
            // Two of every three stand on alternating shoulders 1.2 beyond the road edge. The
            // third, where i % 3 is 1, gets lane (1 - 1) * 2.1 = 0, the road center.
            bool shoulder = i % 3 != 1;
            float off = shoulder ? (i % 2 == 0 ? -1 : 1) * (RoadWidth / 2 + 1.2f) : (i % 3 - 1) * 2.1f;
            AddRoadActor(RashRoadActors.Kind.Pedestrian, d, off, shoulder);
        }
    }
    /// <summary>
    /// Adds the actor and its model in one place so roadActors.Actors and actorModels stay
    /// index-aligned.
    /// </summary>
    void AddRoadActor(RashRoadActors.Kind kind, float distance, float lane, bool crosses)
    {
        var actor = roadActors.Add(kind, distance, lane, crosses);
        actorModels.Add(originalArt.RegisterRoadActor(actor, RoadPoint(distance, lane)));
    }
    /// <summary>
    /// Builds a yellow sign 2.4 beyond the right road edge and a matching breakable obstacle, and
    /// hands both to originalArt with the texture and side flag.
    /// </summary>
    void AddWarning(string texture, float z, bool left)
    {
        Vector3 pos = RoadPoint(z, RoadWidth / 2 + 2.4f);
        GameObject sign = Block("Road warning", PrimitiveType.Cube, pos + Vector3.up * 1.8f, new Vector3(1.5f, 1.5f, .12f), Material(Color.yellow));
        var obstacle = new RashRoadObstacle { Distance=z, Lane=RoadWidth / 2 + 2.4f, Radius=.35f, Name="ROAD SIGN", Breakable=true };
        originalArt.RegisterRoadSign(sign, texture, 3.1f, pos, obstacle, left); obstacles.Add(obstacle);
    }
    Transform MakeBike(string name, Color color)
    {
        Transform m = new GameObject(name).transform;
        Material body = Material(color), tire = Material(new Color(.08f, .08f, .11f)), part = Material(new Color(.6f, .6f, .61f));
        Part(m, "Front tire", PrimitiveType.Cube, new Vector3(0, .43f, .75f), new Vector3(.48f, .75f, .32f), tire);
        Part(m, "Rear tire", PrimitiveType.Cube, new Vector3(0, .43f, -.8f), new Vector3(.48f, .75f, .32f), tire);
        Part(m, "Frame", PrimitiveType.Cube, new Vector3(0, .95f, 0), new Vector3(.85f, .45f, 1.5f), body);
        Part(m, "Tank", PrimitiveType.Cube, new Vector3(0, 1.22f, .43f), new Vector3(.8f, .55f, .65f), body);
        Part(m, "Rider chest", PrimitiveType.Cube, new Vector3(0, 1.85f, -.25f), new Vector3(.78f, 1.05f, .48f), tire);
        Part(m, "Helmet", PrimitiveType.Cube, new Vector3(0, 2.55f, 0), new Vector3(.75f, .68f, .75f), body);
        Part(m, "Visor", PrimitiveType.Cube, new Vector3(0, 2.53f, .42f), new Vector3(.6f, .24f, .06f), part);
        Part(m, "Handlebars", PrimitiveType.Cube, new Vector3(0, 1.37f, .72f), new Vector3(1.2f, .12f, .15f), part);
        originalArt.RegisterBike(m, name == "Player");
        return m;
    }
    /// <summary>
    /// Clones the shared runtime material when it loads, else a Standard material, so each call
    /// returns a separately colorable instance.
    /// </summary>
    static Material Material(Color color)
    {
        Material shared = Resources.Load<Material>("RoadRash3/runtime_solid");
        Material m = shared ? new Material(shared) : new Material(Shader.Find("Standard"));
        m.color = color; return m;
    }
    static GameObject Block(string name, PrimitiveType type, Vector3 pos, Vector3 scale, Material mat)
    {
        GameObject g = GameObject.CreatePrimitive(type); g.name = name; g.transform.position = pos; g.transform.localScale = scale;
        // Colliders are removed because all collisions in the game are computed from distance and
        // lane, not by physics.
        g.GetComponent<Renderer>().sharedMaterial = mat; Collider c = g.GetComponent<Collider>(); if (c) Destroy(c); return g;
    }
    static void Part(Transform parent, string name, PrimitiveType type, Vector3 local, Vector3 size, Material mat)
    {
        // Parents without keeping world position, so the given offset is local to the parent bike
        // or car.
        GameObject g = Block(name, type, Vector3.zero, size, mat); g.transform.SetParent(parent, false); g.transform.localPosition = local;
    }

    /// <summary>
    /// Recreates the road render target. With HUD art the scene renders 796 by 304 and the image
    /// covers only the top of the viewport, leaving room for the cockpit; otherwise it renders 796
    /// by 448 full height.
    /// </summary>
    void SetResolution()
    {
        // The old texture is detached from the camera before release so the camera never targets a
        // freed texture.
        if (lowRes != null) { roadCamera.targetTexture = null; lowRes.Release(); Destroy(lowRes); }
        bool cockpitScreen = originalArt && originalArt.HasHud;
        int lowHeight = cockpitScreen ? 304 : 448;
        lowRes = new RenderTexture(796, lowHeight, 16, RenderTextureFormat.ARGB32) { filterMode = FilterMode.Point };
        lowRes.antiAliasing = 1; lowRes.Create();
        roadCamera.targetTexture = lowRes;
        pixelScreen.texture = lowRes;
        if (!cockpitUnderlay)
        {
            cockpitUnderlay = gameObject.AddComponent<RashCockpitUnderlay>();
            cockpitUnderlay.Initialize(roadCamera, pixelScreen);
        }
        cockpitUnderlay.SetVisible(cockpitScreen);
        // With the cockpit the image starts at 1 - 304/448, about 0.321 from the bottom, so the
        // 304-row render keeps the same pixel scale as a full 448-row one.
        pixelScreen.rectTransform.anchorMin = new Vector2(0, cockpitScreen ? 1 - 304f / 448 : 0);
        pixelScreen.rectTransform.anchorMax = Vector2.one;
        pixelScreen.rectTransform.offsetMin = pixelScreen.rectTransform.offsetMax = Vector2.zero;
    }
    /// <summary>
    /// Selects the course for trackIndex and level and rebuilds the world only when the selection
    /// changed and the world already exists, then tints and textures surfaces, sky and fog for the
    /// track.
    /// </summary>
    void ApplyTrackTheme()
    {
        if (RashCourse.Select(trackIndex, level) && worldReady) RebuildCourseWorld();
        if (originalArt) originalArt.SetTrack(trackIndex);
        // Per-track base colors. Any texture found by ApplySurfaceTexture later resets the surface
        // color to white, so these tints only show when a texture is missing.
        Color grass, tree, sky, road;
        switch (trackIndex)
        {
            case 0: grass = new Color(.18f, .4f, .15f); tree = new Color(.07f, .25f, .12f); sky = new Color(.69f, .79f, .81f); road = new Color(.26f, .26f, .26f); break;
            case 2: grass = new Color(.28f, .39f, .17f); tree = new Color(.12f, .25f, .14f); sky = new Color(.67f, .74f, .78f); road = new Color(.29f, .29f, .29f); break;
            case 3: grass = new Color(.39f, .42f, .2f); tree = new Color(.22f, .3f, .15f); sky = new Color(.76f, .76f, .69f); road = new Color(.3f, .3f, .3f); break;
            case 4: grass = new Color(.38f, .36f, .15f); tree = new Color(.25f, .28f, .13f); sky = new Color(.81f, .74f, .57f); road = new Color(.31f, .29f, .27f); break;
            case 5: grass = new Color(.2f, .39f, .24f); tree = new Color(.1f, .24f, .16f); sky = new Color(.72f, .75f, .82f); road = new Color(.27f, .27f, .28f); break;
            case 6: grass = new Color(.42f, .36f, .18f); tree = new Color(.19f, .28f, .14f); sky = new Color(.71f, .79f, .83f); road = new Color(.3f, .29f, .28f); break;
            default: grass = new Color(.15f, .38f, .17f); tree = new Color(.06f, .21f, .1f); sky = new Color(.71f, .74f, .76f); road = new Color(.26f, .27f, .26f); break;
        }
        if (grassSurface) grassSurface.color = grass; if (treeMat) treeMat.color = tree; if (roadSurface) roadSurface.color = road;
        // The shoulder uses the grass color darkened to 78 percent.
        if (shoulderSurface) shoulderSurface.color = grass * .78f;
        ApplySurfaceTexture(roadSurface, "road_brazil", new Vector2(3, 1));
        ApplySurfaceTexture(grassSurface, "grass_brazil", new Vector2(42, 1.5f));
        ApplySurfaceTexture(shoulderSurface, "grass_brazil", new Vector2(.7f, 1.5f));
        // A sky color in the course data overrides the table when it has at least three
        // components, read as 0 to 255 values.
        if (RashCourse.Data.skyColor != null && RashCourse.Data.skyColor.Length >= 3) { var c = RashCourse.Data.skyColor; sky = new Color(c[0] / 255f, c[1] / 255f, c[2] / 255f); }
        // Track 0 always uses this fixed sky color, even over data.
        if (trackIndex == 0) sky = new Color32(0x6b, 0xdb, 0xff, 255);
        // Fog stays disabled, but fog color and distances are still set.
        RenderSettings.fog = false;
        RenderSettings.fogColor = sky;
        if (roadCamera) roadCamera.backgroundColor = sky;
        if (rearCamera) rearCamera.backgroundColor = sky;
        if (rightRearCamera) rightRearCamera.backgroundColor = sky;
        RenderSettings.fogStartDistance = trackIndex == 0 ? 50 : 180; RenderSettings.fogEndDistance = trackIndex == 0 ? 225 : 300;
        if (trackIndex != 0)
        {
            Texture2D ground = Resources.Load<Texture2D>("RoadRash3/Countries/" + RashCountryCatalog.Get(trackIndex).key + "/ground");
            if (ground)
            {
                Color average = Color.clear;
                // Averages the ground texture by dividing each pixel by the pixel count before
                // summing, so the total is the mean color; the fog color is then that mean moved
                // 12 percent toward the sky.
                foreach (Color32 p in ground.GetPixels32()) average += (Color)p / (ground.width * ground.height);
                RenderSettings.fogColor = Color.Lerp(average, sky, 0.12f);
            }
        }
    }
    /// <summary>
    /// Switches a surface to the pixel shader and loads its texture. Track 0 uses the named asset;
    /// other tracks map "road_brazil" to their road texture and anything else to their ground
    /// texture.
    /// </summary>
    void ApplySurfaceTexture(Material surface, string asset, Vector2 scale)
    {
        if (!surface) return;
        surface.shader = Shader.Find("Rash/PixelSurface");
        string path = trackIndex == 0 ? asset : "Countries/" + RashCountryCatalog.Get(trackIndex).key + "/" + (asset == "road_brazil" ? "road" : "ground");
        Texture2D texture = Resources.Load<Texture2D>("RoadRash3/" + path);
        surface.mainTexture = texture;
        // A found texture tiles and clears the tint; a missing one leaves the material untextured
        // with its tint.
        if (texture) { texture.wrapMode = TextureWrapMode.Repeat; surface.color = Color.white; }
        surface.mainTextureScale = scale;
    }
    /// <summary>
    /// Pauses any running assignment before the reset and starts a ready one after it, so the
    /// assignment binds to the fresh race state.
    /// </summary>
    void StartRace()
    {
        SuspendAssignment();
        ResetRace(); elapsed = 0; raceTrackIndex = trackIndex; nextRaceIndex = trackIndex; finishRecorded = false;
        screen = GameScreen.Racing; paused = false;
        StartAssignmentRace();
        if (!screenFade) screenFade = gameObject.AddComponent<RashScreenFade>();
        screenFade.FromBlack(0.6f);
        if (sound) { sound.SetCountry(trackIndex); sound.PlayMusic(true, true); }
    }
    /// <summary>
    /// The 2 by 2 menu is navigated by flipping index bits: up or down toggles bit 2 (row), left or
    /// right toggles bit 1 (column). Example: index 1 (BIKE SHOP) with up becomes 3 (GAME OPTIONS).
    /// </summary>
    void MoveMainMenu(KeyCode key)
    {
        if (key == KeyCode.UpArrow || key == KeyCode.DownArrow) menuIndex ^= 2;
        else if (key == KeyCode.LeftArrow || key == KeyCode.RightArrow) menuIndex ^= 1;
    }
    /// <summary>
    /// Chooses which save Continue loads: the automatic campaign save when it decodes, else the
    /// legacy manual save, else none. Continue is preselected when a save exists.
    /// </summary>
    void BeginOpening(string automatic, string legacy)
    {
        openingSave = RashSaveGame.Decode(automatic, out _) ? automatic : RashSaveGame.Decode(legacy, out _) ? legacy : "";
        openingIndex = OpeningHasContinue ? 1 : 0;
        openingMessage = "";
        screen = GameScreen.Opening;
        if (!titleIntro) titleIntro = gameObject.AddComponent<RashTitleIntro>();
        titleIntro.Begin();
    }
    /// <summary>
    /// Item 0 starts a new game; item 1 loads openingSave by swapping it into manualSave for
    /// LoadGame and then putting the manual slot back.
    /// </summary>
    void ActivateOpening()
    {
        if (titleIntro) titleIntro.Stop();
        if (openingIndex == 0) { NewGame(); return; }
        if (!OpeningHasContinue) return;
        string saved = manualSave;
        manualSave = openingSave;
        bool restored = LoadGame();
        manualSave = saved;
        // A failed load stays on the opening screen with a message.
        if (!restored) { openingMessage = "SAVE COULD NOT BE READ"; return; }
        screen = GameScreen.MainMenu;
        PersistPlayer();
        // A pending or finished assignment takes over the screen first, and the rest of the
        // routing is skipped.
        if (RouteAssignmentScreen()) return;
        // If the loaded track is already qualified, move to the next unqualified track in the
        // level.
        if (!campaign.Complete(level) && campaign.Qualified(level, trackIndex)) { trackIndex = campaign.NextUnqualified(trackIndex, level); ApplyTrackTheme(); PersistPlayer(); }
        if (campaign.Complete(level))
        {
            // A completed level whose clear scene was never shown plays it now; otherwise levels
            // below 5 advance and start at the first unqualified track.
            if (!campaign.ClearSceneShown(level)) { BeginLevelClear(); return; }
            if (level < 5)
            {
                level++; trackIndex = campaign.FirstUnqualified(level);
                ApplyTrackTheme(); PersistPlayer();
            }
        }
    }
    /// <summary>
    /// Menu input for every non-racing, non-scene screen. Assignment screens and the opening are
    /// handled apart, and Results forwards only the first pressed key.
    /// </summary>
    void UpdateMenu()
    {
        if (screen == GameScreen.MissionOffer || screen == GameScreen.MissionDebrief) { UpdateAssignmentMenu(); return; }
        if (screen == GameScreen.Opening)
        {
            // Ordinary menu input is disabled until the intro finishes or is skipped.
            if (titleIntro && !titleIntro.MenuReady)
            {
                // During the title intro, select or back skips it instead of acting on the menu.
                if (RashMenuInput.Select(controls) || RashMenuInput.Back(controls)) titleIntro.Skip();
                return;
            }
            // With Continue present there are only two items, so any arrow toggles between them.
            if (OpeningHasContinue && (controls.Down(KeyCode.UpArrow) || controls.Down(KeyCode.DownArrow) || controls.Down(KeyCode.LeftArrow) || controls.Down(KeyCode.RightArrow))) openingIndex = 1 - openingIndex;
            if (RashMenuInput.Select(controls)) ActivateOpening();
            return;
        }
        if (screen == GameScreen.Results)
        {
            foreach (KeyCode k in new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.A, KeyCode.D, KeyCode.Escape })
                if (controls.Down(k)) { HandleResultsKey(k); break; }
            return;
        }
        // Plays the menu sound on any navigation or action key press.
        if (sound && (controls.Down(KeyCode.Return) || controls.Down(KeyCode.A) || controls.Down(KeyCode.S) || controls.Down(KeyCode.D) || controls.Down(KeyCode.LeftArrow) || controls.Down(KeyCode.RightArrow) || controls.Down(KeyCode.UpArrow) || controls.Down(KeyCode.DownArrow))) sound.Play(125, .55f, 0);
        bool select = RashMenuInput.Select(controls), back = RashMenuInput.Back(controls);
        if (screen == GameScreen.MainMenu)
        {
            if (exitPrompt.Visible)
            {
                // Left or up moves the prompt choice one way, right or down the other, and no
                // arrow gives 0.
                int move = controls.Down(KeyCode.LeftArrow) || controls.Down(KeyCode.UpArrow) ? -1 : controls.Down(KeyCode.RightArrow) || controls.Down(KeyCode.DownArrow) ? 1 : 0;
                if (exitPrompt.Input(move, select, back)) QuitGame();
                return;
            }
            // Back on the main menu opens the exit prompt instead of leaving at once.
            if (back) { exitPrompt.Open(); return; }
            foreach (KeyCode key in new[] { KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow }) if (controls.Down(key)) MoveMainMenu(key);
            if (select)
            {
                if (menuIndex == 0) StartRace();
                else if (menuIndex == 1) { shopMenu.Open(); screen = GameScreen.BikeShop; }
                else if (menuIndex == 2) { if (!RashCampaignProgress.Available(trackIndex, level)) trackIndex = campaign.FirstUnqualified(level); screen = GameScreen.TrackSelect; }
                else { optionsMenu.Open(); screen = GameScreen.Options; }
            }
        }
        else if (screen == GameScreen.TrackSelect)
        {
            int horizontal = controls.Down(KeyCode.LeftArrow) ? -1 : controls.Down(KeyCode.RightArrow) ? 1 : 0,
                vertical = controls.Down(KeyCode.UpArrow) ? -1 : controls.Down(KeyCode.DownArrow) ? 1 : 0;
            if (horizontal != 0 || vertical != 0) trackIndex = RashTrackNavigation.Move(trackIndex, level, horizontal, vertical);
            // Only select applies the theme, which can rebuild the course for the chosen track.
            if (select) { ApplyTrackTheme(); screen = GameScreen.MainMenu; }
            if (back) screen = GameScreen.MainMenu;
        }
        else if (screen == GameScreen.BikeShop)
        {
            int horizontal = controls.Down(KeyCode.LeftArrow) ? -1 : controls.Down(KeyCode.RightArrow) ? 1 : 0,
                vertical = controls.Down(KeyCode.UpArrow) ? -1 : controls.Down(KeyCode.DownArrow) ? 1 : 0;
            ProcessShopInput(horizontal, vertical, select, back);
        }
        else if (screen == GameScreen.Options)
        {
            int horizontal = controls.Down(KeyCode.LeftArrow) ? -1 : controls.Down(KeyCode.RightArrow) ? 1 : 0,
                vertical = controls.Down(KeyCode.UpArrow) ? -1 : controls.Down(KeyCode.DownArrow) ? 1 : 0;
            ProcessOptionsInput(horizontal, vertical, select, back);
        }
    }
    RashPlayerRecovery recoveryVisual;
    /// <summary>
    /// Saves before quitting and stops rumble and sound actions.
    /// </summary>
    void QuitGame()
    {
        PersistPlayer(); haptics.Release(); if (sound) sound.StopActions(); Application.Quit();
    }
    void ProcessShopInput(int horizontal, int vertical, bool select, bool back)
    {
        // Input returns true when the shop should close.
        if (shopMenu.Input(garage, horizontal, vertical, select, back)) screen = GameScreen.MainMenu;
        if (shopMenu.Purchased)
        {
            if (sound) sound.Play(126, 0.7f);
            PersistPlayer();
        }
        // Cash is re-read every frame so purchases and the unlimited-money option show at once.
        cash = garage.Cash;
    }
    /// <summary>
    /// Colors 0 for both bike and rider mean the default look; any other pair builds a player
    /// appearance.
    /// </summary>
    void ApplyPlayerAppearance()
    {
        if (!rider || playerProfile == null) return;
        var pixels = rider.GetComponentInChildren<RashRiderPixels>();
        if (!pixels) return;
        if (playerProfile.bikeColor == 0 && playerProfile.riderColor == 0) pixels.ClearAppearance();
        else pixels.SetAppearance(RashRiderAppearance.ForPlayer(playerProfile.bikeColor, playerProfile.riderColor));
    }
    /// <summary>
    /// Nothing is written while the opening screen is up. The profile is saved with the persistence
    /// flag, and the full campaign snapshot goes to PlayerPrefs only for a persistent player with a
    /// garage.
    /// </summary>
    void PersistPlayer()
    {
        if (playerProfile == null || screen == GameScreen.Opening) return;
        playerProfile.Save(PersistentPlayer);
        if (PersistentPlayer && garage != null)
        {
            PlayerPrefs.SetString(AutoCampaignKey, RashSaveGame.Encode(CreateSnapshot()));
            PlayerPrefs.Save();
        }
    }
    /// <summary>
    /// Loads the autosaved campaign at startup for a persistent player; a missing or undecodable
    /// save leaves the defaults.
    /// </summary>
    void RestoreAutomaticCampaign()
    {
        if (!PersistentPlayer || !RashSaveGame.Decode(PlayerPrefs.GetString(AutoCampaignKey, ""), out RashSaveGame.Snapshot save)) return;
        garage = new RashGarage(true, save.garage);
        cash = garage.Cash;
        playerProfile = save.player;
        level = save.level;
        trackIndex = save.country;
        // A saved track that is not available at the saved level falls back to the first
        // unqualified track.
        if (!RashCampaignProgress.Available(trackIndex, level)) trackIndex = campaign.FirstUnqualified(level);
        inventory.Restore((RashWeapon)save.weapon, save.weaponUses, save.weaponUsesTracked, save.inventoryUses, save.inventoryTracked);
        campaign.Restore(save.qualifications, save.adviserGrudge, save.completedScenes);
        assignment.Restore(save.assignment);
        // With no assignment and a fully cleared level whose scene was shown, startup moves on to
        // the next level, up to level 5.
        if (!assignment.Exists && campaign.Complete(level) && campaign.ClearSceneShown(level) && level < 5)
        {
            level++;
            trackIndex = campaign.FirstUnqualified(level);
        }
    }
    /// <summary>
    /// Captures garage, profile, track, level, weapon, inventory, campaign and assignment in one
    /// snapshot; both tracked flags are written as true.
    /// </summary>
    RashSaveGame.Snapshot CreateSnapshot()
    {
        return new RashSaveGame.Snapshot
        {
            garage = garage.Export(), player = playerProfile, country = trackIndex, level = level,
            weapon = (int)inventory.HeldWeapon, weaponUses = inventory.RemainingUses,
            weaponUsesTracked = true, inventoryTracked = true,
            inventoryUses = inventory.Export(), qualifications = campaign.Export(),
            adviserGrudge = campaign.AdviserGrudge, completedScenes = campaign.CompletedScenes, assignment = assignment.Export()
        };
    }
    string manualSave = "";
    const string AutoCampaignKey = "RASH_CAMPAIGN_V1";
    /// <summary>
    /// The manual save is kept in memory in all cases and written to PlayerPrefs only for a
    /// persistent player.
    /// </summary>
    void SaveGame()
    {
        manualSave = RashSaveGame.Encode(CreateSnapshot());
        if (PersistentPlayer) { PlayerPrefs.SetString("RASH_MANUAL_SAVE_V1", manualSave); PlayerPrefs.Save(); }
        optionsMenu.Message = "GAME SAVED";
    }
    /// <summary>
    /// Restores everything from manualSave. The current unlimited-money option is carried into the
    /// new garage, and the result is autosaved at once through PersistPlayer.
    /// </summary>
    bool LoadGame()
    {
        if (!RashSaveGame.Decode(manualSave, out RashSaveGame.Snapshot save))
        { optionsMenu.Message = "NO VALID SAVED GAME"; return false; }
        // Any assignment recolor is undone before the assignment is replaced by the loaded one.
        RestoreAssignmentAppearance();
        bool unlimitedMoney = optionsMenu.UnlimitedMoney;
        garage = new RashGarage(PersistentPlayer, save.garage); garage.UnlimitedMoney = unlimitedMoney; garage.Store(); cash = garage.Cash;
        playerProfile = save.player; trackIndex = save.country; level = save.level;
        inventory.Restore((RashWeapon)save.weapon, save.weaponUses, save.weaponUsesTracked, save.inventoryUses, save.inventoryTracked);
        campaign.Restore(save.qualifications, save.adviserGrudge, save.completedScenes); assignment.Restore(save.assignment);
        if (!RashCampaignProgress.Available(trackIndex, level)) trackIndex = campaign.FirstUnqualified(level);
        if (race != null) race.LifetimeStats = playerProfile.stats;
        ApplyTrackTheme(); ApplyPlayerAppearance(); PersistPlayer(); optionsMenu.Message = "GAME LOADED";
        return true;
    }
    void NewGame()
    {
        // Resets garage, profile, inventory, campaign, track, level and options to a fresh state,
        // then rebuilds and lands on the main menu.
        RestoreAssignmentAppearance(); assignment.Clear();
        if (titleIntro) titleIntro.Stop();
        garage = new RashGarage(PersistentPlayer, new RashGarage.SaveData()); garage.Store(); cash = garage.Cash;
        playerProfile = new RashPlayerProfile(); inventory.Clear(); campaign.Restore(null, 0, 0); trackIndex = 0; level = 1; menuIndex = 0;
        optionsMenu.UnlimitedMoney = false; optionsMenu.Open(); ApplyTrackTheme(); ApplyPlayerAppearance(); ResetRace(); screen = GameScreen.MainMenu;
        PersistPlayer();
    }
    /// <summary>
    /// Dispatches the action string returned by the options menu; an unknown or empty string does
    /// nothing.
    /// </summary>
    void ProcessOptionsInput(int horizontal, int vertical, bool select, bool back)
    {
        string action = optionsMenu.Input(playerProfile, inventory, horizontal, vertical, select, back);
        switch (action)
        {
            case "save": SaveGame(); break;
            case "load": LoadGame(); break;
            case "newgame": NewGame(); break;
            case "profile": ApplyPlayerAppearance(); if (playerProfile.vibrationDisabled) haptics.Stop(); PersistPlayer(); break;
            case "sound": if (sound) sound.SetMusicMultiplier(optionsMenu.MusicMultiplier); break;
            case "money": garage.UnlimitedMoney = optionsMenu.UnlimitedMoney; cash = garage.Cash; break;
            // Entering the level picker seeds it with the current track and level; "level" later
            // copies the choice back and reapplies the theme.
            case "enterLevel": optionsMenu.Country = trackIndex; optionsMenu.Level = level; break;
            case "level": trackIndex = optionsMenu.Country; level = optionsMenu.Level; ApplyTrackTheme(); break;
            case "exit": screen = GameScreen.MainMenu; break;
            case "controller": OpenControlsScreen(); break;
        }
    }
    /// <summary>
    /// Leaves the results screen and decides the next track from campaign progress.
    /// </summary>
    void HandleResultsKey(KeyCode key)
    {
        if (screen != GameScreen.Results) return;
        // A pending assignment offer takes priority over leaving results.
        if (assignment.Pending) { RouteAssignmentScreen(); return; }
        if (RashMenuInput.SelectKey(key) || RashMenuInput.BackKey(key))
        {
            if (race.State == RashRaceState.Phase.Finished)
            {
                // After a finished race, a complete level first plays its clear scene, then moves
                // to the next level, or at level 5 stays and picks the next unqualified track.
                if (campaign.Complete(level))
                {
                    if (!campaign.ClearSceneShown(level)) { BeginLevelClear(); return; }
                    else if (level < 5) { level++; trackIndex = campaign.FirstUnqualified(level); }
                    else trackIndex = campaign.NextUnqualified(raceTrackIndex, level);
                }
                else trackIndex = campaign.NextUnqualified(raceTrackIndex, level);
            }
            else if (!campaign.Complete(level)) trackIndex = campaign.NextUnqualified(raceTrackIndex, level);
            PersistPlayer();
            menuIndex = 0; screen = GameScreen.MainMenu;
        }
    }
    /// <summary>
    /// Saves, then starts the level-clear scene with a fade in.
    /// </summary>
    void BeginLevelClear()
    {
        PersistPlayer();
        finishScene.Begin(RashFinishScene.Outcome.LevelClear, -1);
        screen = GameScreen.LevelClearScene;
        if (screenFade) screenFade.FromBlack(0.4f);
    }
    /// <summary>
    /// Plays the level-clear scene, then marks it shown and advances the level, or at level 5 moves
    /// to the next track.
    /// </summary>
    void AdvanceLevelClear(float dt)
    {
        if (screen != GameScreen.LevelClearScene) return;
        finishScene.Step(dt);
        if (!finishScene.Complete) return;
        finishScene.Clear();
        campaign.MarkClearScene(level);
        // Level 5 has no further level, so play cycles tracks there.
        if (level < 5) { level++; trackIndex = campaign.FirstUnqualified(level); }
        else trackIndex = RashCampaignProgress.Next(raceTrackIndex, level, 1);
        screen = GameScreen.MainMenu;
        menuIndex = 0;
        PersistPlayer();
    }
    /// <summary>
    /// Places the chase camera behind and above the bike and both mirror cameras beside it. Follow
    /// distance grows from 7.2 at rest to 7.6 at speed 58 or more; speed 29 gives 7.4.
    /// </summary>
    void UpdateChaseCamera()
    {
        Vector3 forward = new Vector3(rider.forward.x, 0, rider.forward.z).normalized;
        float followDistance = Mathf.Lerp(7.2f, 7.6f, Mathf.Clamp01(speed / 58));
        // Jump height is removed so the camera follows the ground point and does not bob with
        // every jump.
        Vector3 bike = rider.position - Vector3.up * PlayerAirHeight;
        float rollout = 0;
        if (screen == GameScreen.FinishRollout)
        {
            // Over the first 3 seconds of rollout the camera eases back 6 more units, rises 2 more
            // and shortens its look-ahead from 20 to 6.
            rollout = Mathf.SmoothStep(0, 1, Mathf.Clamp01(finishDelay / 3));
            // After a game over the camera target slides toward where the fallen bike lies.
            if (race.State == RashRaceState.Phase.GameOver) bike = Vector3.Lerp(bike, RoadPoint(race.BikePosition.y, race.BikePosition.x), rollout);
        }
        roadCamera.transform.position = bike - forward * (followDistance + rollout * 6) + Vector3.up * (5.4f + rollout * 2);
        roadCamera.transform.LookAt(bike + forward * Mathf.Lerp(20, 6, rollout) + Vector3.up * 1.6f);
        if (cockpitUnderlay) cockpitUnderlay.Refresh();
        if (rearCamera)
        {
            // The mirrors sit 0.7 to each side, 1.5 back and 2.9 up, each looking backward and
            // angled 0.22 outward and slightly down.
            Vector3 mirrorRight = Vector3.Cross(Vector3.up, forward);
            rearCamera.transform.position = rider.position - forward * 1.5f - mirrorRight * .7f + Vector3.up * 2.9f;
            rearCamera.transform.rotation = Quaternion.LookRotation(-forward - mirrorRight * .22f + Vector3.down * .05f);
            rightRearCamera.transform.position = rider.position - forward * 1.5f + mirrorRight * .7f + Vector3.up * 2.9f;
            rightRearCamera.transform.rotation = Quaternion.LookRotation(-forward + mirrorRight * .22f + Vector3.down * .05f);
        }
    }
    /// <summary>
    /// Handles pause-related keys. F2 hides or shows the overlay, F1 toggles the controls screen,
    /// and other keys pause or navigate only while racing.
    /// </summary>
    void HandlePauseKey(KeyCode key)
    {
        if (key == KeyCode.F2)
        {
            // F2 only toggles visibility while a pause or controls overlay is up.
            if (paused || pauseControls) pauseOverlayHidden = !pauseOverlayHidden;
            return;
        }
        pauseOverlayHidden = false;
        // F1 closes the controls screen when open, or opens it. A race underneath is paused either
        // way.
        if (key == KeyCode.F1) { if (pauseControls) pauseControls = false; else OpenControlsScreen(); if (screen == GameScreen.Racing) { paused = true; pauseIndex = 0; haptics.Stop(); } if (sound) sound.StopActions(); return; }
        if (screen != GameScreen.Racing) return;
        if (!paused)
        {
            if (key == KeyCode.Return || key == KeyCode.KeypadEnter || key == KeyCode.P || key == KeyCode.Escape)
            { paused = true; pauseControls = false; pauseIndex = 0; haptics.Stop(); if (sound) sound.StopActions(); }
            return;
        }
        if (pauseControls)
        {
            if (RashMenuInput.SelectKey(key) || RashMenuInput.BackKey(key) || key == KeyCode.P) pauseControls = false;
            return;
        }
        // With the pause menu up, arrows wrap around the items, P or back resumes and select runs
        // the chosen item.
        if (key == KeyCode.UpArrow)
        {
            // Adding Length - 1 wraps upward without going negative: index 0 becomes 3.
            pauseIndex = (pauseIndex + pauseItems.Length - 1) % pauseItems.Length;
        }
        else if (key == KeyCode.DownArrow)
        {
            pauseIndex = (pauseIndex + 1) % pauseItems.Length;
        }
        else if (key == KeyCode.P || RashMenuInput.BackKey(key))
        {
            paused = false;
        }
        else if (RashMenuInput.SelectKey(key))
        {
            ActivatePauseChoice(pauseIndex);
        }
    }
    /// <summary>
    /// Opens the controls screen over whatever is showing; during a race it also pauses it.
    /// </summary>
    void OpenControlsScreen()
    {
        if (controlsScreen == null) controlsScreen = new RashControlsScreen();
        controlsScreen.Open();
        pauseControls = true;
        pauseOverlayHidden = false;
        if (screen == GameScreen.Racing) paused = true;
        haptics.Stop(); if (sound) sound.StopActions();
    }
    void CyclePlayerWeapon()
    {
        // Weapons cannot be cycled mid-swing, while down or stunned, or outside a running race.
        if (race.State != RashRaceState.Phase.Running || race.PlayerDown > 0f || race.PlayerStun > 0f || pendingAttack != null || attackTime > 0f) return;
        // A weapon held ready is dropped before switching.
        if (weaponPreparing) CancelWeaponReady();
        if (!inventory.Cycle()) return;
        // Shows the new weapon notice for 1.4 seconds.
        weaponNoticeTime = 1.4f;
        if (weaponNotice == null) weaponNotice = new RashWeaponNotice();
        weaponNotice.Build(inventory);
        UpdatePlayerWeaponVisual();
        PersistPlayer();
    }
    void ActivatePauseChoice(int choice)
    {
        if (!paused || screen != GameScreen.Racing) return;
        if (choice == 0) { paused = false; pauseControls = false; }
        else if (choice == 1) StartRace();
        else if (choice == 2) OpenControlsScreen();
        else if (choice == 3) { SuspendAssignment(); screen = GameScreen.MainMenu; paused = pauseControls = false; if (sound) sound.ResetEffects(race); }
    }
    void SuspendAssignment()
    {
        // Only a running assignment outside the demo is suspended: the recolor is undone and the
        // assignment is rebuilt from its own export.
        if (attract.Active || !assignment.Running) return;
        RestoreAssignmentAppearance();
        assignment.Restore(assignment.Export());
    }
    void StartAssignmentRace()
    {
        // Starts an assignment only when it is Ready and not in the demo.
        if (attract.Active || assignment.State.phase != RashSecondChance.Phase.Ready) return;
        assignment.StartRace(race);
        markedPixels = opponents[assignment.State.target].GetComponentInChildren<RashRiderPixels>(true);
        if (markedPixels)
        {
            originalMarkedAppearance = markedPixels.Appearance;
            // Only the three outfit shades are taken from a yellow appearance; the rest of the
            // rival's look stays.
            RashRiderAppearance mark = originalMarkedAppearance;
            RashRiderAppearance yellow = RashRiderAppearance.Make(Color.white, new Color32(0xFF, 0xDB, 0x00, 0xFF));
            mark.OutfitLight = yellow.OutfitLight; mark.OutfitMid = yellow.OutfitMid; mark.OutfitDark = yellow.OutfitDark;
            markedPixels.SetAppearance(mark);
        }
        PersistPlayer();
    }
    void RestoreAssignmentAppearance()
    {
        if (markedPixels) markedPixels.SetAppearance(originalMarkedAppearance);
        markedPixels = null;
    }
    /// <summary>
    /// Sends a pending offer to MissionOffer and a resolved one to MissionDebrief. Returns whether
    /// any assignment exists, so callers skip normal routing.
    /// </summary>
    bool RouteAssignmentScreen()
    {
        if (assignment.Pending) { assignmentYes = false; screen = GameScreen.MissionOffer; }
        else if (assignment.State.phase == RashSecondChance.Phase.Success || assignment.State.phase == RashSecondChance.Phase.Failure) screen = GameScreen.MissionDebrief;
        return assignment.Exists;
    }
    /// <summary>
    /// Returns true when the assignment resolved successfully this frame, which ends Update early.
    /// </summary>
    bool StepAssignment(float dt)
    {
        if (attract.Active || !assignment.Running) return false;
        if (assignment.Step(dt, race)) { ResolveAssignment(true); return true; }
        return false;
    }
    /// <summary>
    /// On success the cost recorded before the assignment is credited back. On failure the
    /// campaign, garage, inventory, level and track reset to a new game.
    /// </summary>
    void ResolveAssignment(bool success)
    {
        if (!assignment.Running) return;
        assignment.Resolve(success);
        RestoreAssignmentAppearance();
        if (success) garage.Credit(assignment.State.beforeCash, "COST WAIVED");
        else { garage = new RashGarage(PersistentPlayer, new RashGarage.SaveData()); garage.Store(); inventory.Clear(); campaign.Restore(null, 0, 0); level = 1; trackIndex = 0; optionsMenu.UnlimitedMoney = false; ApplyTrackTheme(); }
        cash = garage.Cash;
        // finishRecorded is set so the race's own settlement code does not also run for this race.
        speed = 0f; paused = pauseControls = false; finishRecorded = true;
        if (weaponPreparing) CancelWeaponReady();
        if (sound) sound.StopActions(); haptics.Release();
        screen = GameScreen.MissionDebrief; menuIndex = 0;
        if (screenFade) screenFade.FromBlack(.4f);
        PersistPlayer();
    }
    /// <summary>
    /// The offer toggles yes and no with any arrow. Declining clears the assignment and continues
    /// as if Return were pressed on results. A debrief closes on select or back.
    /// </summary>
    void UpdateAssignmentMenu()
    {
        bool select = RashMenuInput.Select(controls), back = RashMenuInput.Back(controls);
        if (screen == GameScreen.MissionOffer)
        {
            if (controls.Down(KeyCode.UpArrow) || controls.Down(KeyCode.DownArrow) || controls.Down(KeyCode.LeftArrow) || controls.Down(KeyCode.RightArrow)) assignmentYes = !assignmentYes;
            if (back || (select && !assignmentYes)) { assignment.Clear(); screen = GameScreen.Results; HandleResultsKey(KeyCode.Return); return; }
            // Accepting hands over the supplied weapon with -1 uses and returns to the main menu.
            if (select) { assignment.Accept(); inventory.Acquire(assignment.SuppliedWeapon, -1); screen = GameScreen.MainMenu; menuIndex = 0; PersistPlayer(); }
        }
        else if (select || back)
        {
            assignment.Clear(); screen = GameScreen.MainMenu; menuIndex = 0; PersistPlayer();
        }
    }
    /// <summary>
    /// A launch wheelie starts only when gas is pressed from below 0.5 speed without brake, and
    /// ends on releasing gas, braking, or reaching 60 MPH (about speed 28.6).
    /// </summary>
    void UpdateLaunchPose(bool gas, bool brake, float dt)
    {
        if (gas && !brake && speed < 0.5f) launchWheelie = true;
        float mph = speed * 2.1f;
        if (!gas || brake || mph >= 60f) launchWheelie = false;
        float target = launchWheelie ? RashWheelie.Amount(mph) : 0f;
        // Eases at 5 units per second toward the wheelie amount for the current MPH, or back to 0.
        wheelieAmount = Mathf.MoveTowards(wheelieAmount, target, dt * 5f);
        originalArt.SetLaunchWheelie(wheelieAmount);
    }
    bool launchWheelie;
    float wheelieAmount;
    /// <summary>
    /// Tire smoke needs speed above 18, an upright grounded bike, and either an active hazard slide
    /// or strong steering (over 0.25) with deep lean (over 0.65) or a turn held over 0.9 seconds.
    /// </summary>
    bool ShouldSmoke() => speed > 18f && race.PlayerDown == 0f && !PlayerAirborne && (playerHazards.Remaining > 0f || Mathf.Abs(lastSteer) > .25f && (Mathf.Abs(lean) > .65f || turnHold > .9f));
    /// <summary>
    /// Turns off vSync and caps the game at 30 frames per second; OnDestroy puts the saved values
    /// back.
    /// </summary>
    void ApplyFrameRate()
    {
        QualitySettings.vSyncCount = 0;
        Application.targetFrameRate = 30;
    }
    /// <summary>
    /// Per-frame driver: display shortcuts, input polling, attract, lights and haptics, then screen
    /// routing. Only the Racing screen reaches the simulation, which runs in a fixed order so each
    /// collision test sees the previous-frame positions captured before race.Step.
    /// </summary>
    void Update()
    {
        // A fullscreen shortcut uses up the whole frame.
        if (RashDisplay.FullscreenShortcut()) return;
        if (screenFade) screenFade.Step(Time.unscaledDeltaTime);
        bool wasSetup = controls.SetupActive;
        // Menus get menu-style polling; every screen except an unpaused race counts as a UI
        // context.
        controls.Poll(screen == GameScreen.MainMenu || screen == GameScreen.Options || screen == GameScreen.Opening, screen != GameScreen.Racing || paused || pauseControls);
        if (StepAttract(Time.unscaledDeltaTime)) return;
        if (titleIntro)
        {
            titleIntro.SetPaused(pauseControls || controls.SetupActive);
            if (screen == GameScreen.Opening) titleIntro.Step(Time.unscaledDeltaTime);
        }
        // Controller lights and haptics are live only in an unpaused race or rollout, outside
        // setup and the demo.
        bool lightReady = !attract.Active && !paused && !pauseControls && !controls.SetupActive && (screen == GameScreen.Racing || screen == GameScreen.FinishRollout);
        controllerLights.Step(Time.unscaledDeltaTime, lightReady,
            race.PlayerHealth,
            (police.Active && police.Chasing && police.Rider.Down == 0f) || policeVehicles.Pursuing,
            race.PlayerStun > 0f && race.PlayerStunWeapon != RashWeapon.Mace,
            nitro.Remaining > 0f,
            race.PlayerFalls);
        bool hapticReady = lightReady && !playerProfile.vibrationDisabled;
        haptics.Step(!attract.Active && controllerFocused && !controllerSuspended ? controls.ActiveGamepad : null, Time.unscaledDeltaTime, hapticReady, controllerLights.CurrentColor);
        // On the frame controller setup closes, nothing else runs, so the input that closed it
        // does nothing more.
        if (wasSetup && !controls.SetupActive) return;

        // F5 starts controller setup and pauses a race underneath.
        if (controls.Down(KeyCode.F5))
        {
            if (screen == GameScreen.Racing) { paused = true; pauseControls = false; pauseOverlayHidden = false; }
            controls.BeginSetup();
        }
        // A controller disconnect during a live race acts like pressing pause.
        if (!attract.Active && controls.Disconnected && screen == GameScreen.Racing && !paused)
        {
            HandlePauseKey(KeyCode.P);
        }
        // While setup runs, rumble, sound actions and the finish scene are all held.
        if (controls.SetupActive)
        {
            haptics.Stop(); if (sound) sound.StopActions();
            if (finishScene) finishScene.SetPaused(true);
            return;
        }
        if (finishScene) finishScene.SetPaused(pauseControls);
	// Music plays on racing, results and finish screens; sound actions stop whenever the race is
	// paused or not on screen.
	if (sound) { sound.PlayMusic(screen == GameScreen.Racing || screen == GameScreen.Results || screen == GameScreen.FinishRollout || screen == GameScreen.FinishScene || screen == GameScreen.LevelClearScene); if (paused || screen != GameScreen.Racing) sound.StopActions(); }
        if (controls.Down(KeyCode.F4) || controls.GraphicsPressed) displayFilter.Cycle();
        if (controls.Down(KeyCode.F2)) HandlePauseKey(KeyCode.F2);
        if (controls.Down(KeyCode.F1))
        {
            HandlePauseKey(KeyCode.F1);
            if (finishScene) finishScene.SetPaused(pauseControls);
            return;
        }
        if (pauseControls)
        {
            if (controlsScreen == null) controlsScreen = new RashControlsScreen();
            if (controlsScreen.Input(controls)) pauseControls = false;
            return;
        }
        // Select or back passes a large step (30 seconds here, 20 for the finish scene) so the
        // scene runs to its end at once.
        if (screen == GameScreen.LevelClearScene) { AdvanceLevelClear(RashMenuInput.Select(controls) || RashMenuInput.Back(controls) ? 30 : Time.unscaledDeltaTime); return; }
        if (screen == GameScreen.FinishScene) { AdvanceFinishScene(RashMenuInput.Select(controls) || RashMenuInput.Back(controls) ? 20f : Time.unscaledDeltaTime); return; }
        if (screen == GameScreen.FinishRollout) { AdvanceFinishRollout(Time.unscaledDeltaTime); return; }
        if (screen != GameScreen.Racing) { UpdateMenu(); return; }
	if (paused)
        {
            // While paused only the pause keys are checked, and the first one pressed is handled.
            foreach (KeyCode key in new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.A, KeyCode.D, KeyCode.P, KeyCode.Escape, KeyCode.UpArrow, KeyCode.DownArrow })
                if (controls.Down(key)) { HandlePauseKey(key); return; }
        }
        else
        {
            foreach (KeyCode key in new[] { KeyCode.Return, KeyCode.KeypadEnter, KeyCode.P, KeyCode.Escape })
                if (controls.Down(key)) { HandlePauseKey(key); return; }
        }
        if (paused) { if (sound) sound.StopActions(); return; }
        // Frame time is capped at 0.06 seconds so one long frame cannot move riders far past what
        // the collision sweeps cover.
        float dt = Mathf.Min(Time.deltaTime, .06f); playerHornCooldown = Mathf.Max(0, playerHornCooldown - dt);
        // The horn has a 0.65 second cooldown and is silent while the player is down.
        if (controls.HornPressed && playerHornCooldown <= 0 && race.PlayerDown <= 0) { if (sound) sound.PlayerHorn(); playerHornCooldown = .65f; }
        // During the countdown only flags, sky, countdown and visuals advance. The moment it turns
        // to Running, the GO banner is shown for 0.8 seconds.
        if (race.State == RashRaceState.Phase.Ready)
        {
            originalArt.AdvanceFlags(dt, true, false);
            originalArt.AdvanceSky(dt, 0);
            race.AdvanceCountdown(dt);
            if (race.State == RashRaceState.Phase.Running) goBanner = .8f;
            UpdateOpponentVisuals();
            UpdateChaseCamera();
            return;
        }
        goBanner = Mathf.Max(0, goBanner - dt);
        playerJump = Mathf.Max(0, playerJump - dt);
        policeJump = Mathf.Max(0, policeJump - dt);
        for (int i = 0; i < rivalJump.Length; i++) rivalJump[i] = Mathf.Max(0, rivalJump[i] - dt);
        originalArt.AdvanceRiderAnimation(dt);
        // Flags wave in the last 0.08 miles.
        bool flagWaves = race.MilesRemaining < .08f;
        originalArt.AdvanceFlags(dt, false, flagWaves);

        // The demo always holds gas and never brakes; a player uses S and A.
        bool gas = attract.Active || controls.Held(KeyCode.S), brake = !attract.Active && controls.Held(KeyCode.A);
        UpdateLaunchPose(gas && race.PlayerDown == 0f, brake, dt);
        float turn = attract.Active ? attract.Steering(race, traffic, speed, Curvature(travel), garage.Stats.Slip) : controls.Movement.x;
        race.WalkInput = attract.Active ? RashAttractMode.Walk(race) : controls.Movement;
        bool attack = attract.Active ? attract.Attack(race) : controls.Down(KeyCode.D) || controls.KickPressed || controls.UpperAttackPressed;
        // A kick comes from the kick button, or from the stick pushed down past -0.5 when no upper
        // attack is pressed or held.
        bool kick = controls.KickPressed || !controls.UpperAttackPressed && !controls.UpperAttackHeld && controls.Movement.y < -.5f;
        bool upper = !kick && (controls.UpperAttackPressed || controls.UpperAttackHeld || controls.Movement.y > .5f);
        bool playerStunned = race.PlayerStun > 0;
        // A downed or stunned rider cannot steer, and a stunned one cannot attack.
        if (race.PlayerDown > 0 || playerStunned) turn = 0;
        if (playerStunned) attack = false;
        weaponNoticeTime = Mathf.Max(0, weaponNoticeTime - dt);
        // Cycling weapons uses up this frame's attack press.
        if (controls.CyclePressed) { CyclePlayerWeapon(); attack = false; }
        // A ready pose stays armed while its own control is held: kick for kind 2, upper attack
        // for kind 1, or D plus up for a weapon other than an oil can.
        bool armedHeld = readyAttackKind == 2 ? controls.KickHeld : readyAttackKind == 1 ? controls.UpperAttackHeld : !kick && controls.Held(KeyCode.D) && upper && race.PlayerWeapon != RashWeapon.None && race.PlayerWeapon != RashWeapon.OilCan;
        // Falling, being stunned or reacting to a hit drops a ready pose, as does losing the
        // weapon for a kind 0 pose.
        if (weaponPreparing && (race.PlayerDown > 0 || playerStunned || race.PlayerReaction > 0 || readyAttackKind == 0 && race.PlayerWeapon == RashWeapon.None)) CancelWeaponReady();
        if (weaponPreparing && !armedHeld)
        {
            // Releasing a ready pose throws the swing it was holding: kind 2 kicks, and kind 1
            // with no weapon backhands.
            int released = readyAttackKind; CancelWeaponReady(); BeginAttack(released == 2, released == 1 && race.PlayerWeapon == RashWeapon.None, turn); attack = false;
        }
        else if (!weaponPreparing && attackTime <= 0 && race.PlayerDown == 0 && !playerStunned && !controls.CyclePressed)
        {
            // Kick and upper-attack presses start a ready pose directly; the attack button starts
            // one only while armedHeld is also true.
            int pressedKind = controls.KickPressed ? 2 : controls.UpperAttackPressed ? 1 : 0;
            bool held = !controls.KickPressed && !controls.UpperAttackPressed && armedHeld && attack;
            if (pressedKind > 0 || held)
            {
                readyAttackKind = pressedKind; weaponPreparing = true; attack = false;
                // Weapons other than an oil can show their ready animation; kicks and unarmed
                // holds play a held kick or backhand pose.
                if (pressedKind != 2 && race.PlayerWeapon != RashWeapon.None && race.PlayerWeapon != RashWeapon.OilCan)
                    originalArt.PlayWeaponReady(rider, race.PlayerWeapon, turn < 0);
                else rider.GetComponentInChildren<RashRiderAnimation>().PlayHeld(pressedKind == 2 ? "kick" : "backhand", turn < 0);
            }
        }
        UpdateLean(turn, dt);
        originalArt.AdvanceSky(dt, turn);
        // The nitro step takes this frame's S press, gas, brake, whether the rider can act, the
        // nitro button and the layout style.
        nitro.Step(dt, controls.Down(KeyCode.S), gas, brake, race.PlayerDown <= 0 && !playerStunned, controls.NitroPressed, !controls.ModernLayout);
        if (nitro.Started && sound) sound.Play(107, .55f);
        if (controls.GesturePressed && race.PlayerDown <= 0 && !playerStunned && !PlayerAirborne && attackTime <= 0 && !weaponPreparing && !attack)
            originalArt.PlayAttack("gesture", turn < 0);
        // Nitro raises the top speed target by 12.5 percent.
        float nitroMultiplier = nitro.Remaining > 0 ? 1.125f : 1f,
              target = gas && !brake ? garage.Stats.MaxSpeed * nitroMultiplier : 0;
        // Priority order: brake aims for 0, a stun holds the current speed, and being down stops
        // the bike outright.
        if (brake) target = 0; if (playerStunned) target = speed; if (race.PlayerDown > 0) { target = 0; speed = 0; }
        // Braking changes speed at 45 per second, gas at the bike's acceleration for the current
        // speed (doubled by nitro), and coasting slows at 7 per second.
        float rate = brake ? 45 : gas ? garage.Stats.Acceleration(speed) * (nitro.Remaining > 0 ? 2 : 1) : 7;
        speed = Mathf.MoveTowards(speed, target, rate * dt);
        float oldTravel = travel, oldLane = lateral;
        // Lateral motion adds the hazard slide, steering scaled by speed, grip and bike steering,
        // and a push outward on curves.
        lateral += playerHazards.Step(dt, speed);
        lateral += turn * (3.4f + speed * .09f) * playerHazards.Grip * garage.Stats.Steering * dt;
        // The curve push grows with the square of speed and the bike's slip stat, so fast corners
        // drift much more.
        lateral -= Curvature(travel) * speed * speed * .45f * garage.Stats.Slip * dt;
        // Lateral position is held within 17 either way, or within the current offset if the rider
        // is already further out.
        float limit = Mathf.Max(17, Mathf.Abs(oldLane));
        lateral = Mathf.Clamp(lateral, -limit, limit);
        // Past the road edge minus 0.8 (about 6.93 from center) the off-road rule slows the bike.
        if (Mathf.Abs(lateral) > RoadWidth / 2 - .8f) speed = RashOffRoad.Step(speed, dt);
        travel += speed * dt;
        AdvanceAttack(dt);
        // Previous rival positions must be captured before race.Step moves them; every swept test
        // this frame starts from these.
        for (int i = 0; i < race.Rivals.Length; i++) { previousRivalDistances[i] = race.Rivals[i].Distance; previousRivalLanes[i] = race.Rivals[i].Lane; previousRivalFeet[i] = race.Rivals[i].FootPosition; }
        traffic.PlanAvoidance(race);
        policeVehicles.PlanAvoidance(race);
        // The race may correct the proposed travel and lane; the corrected values are read back
        // below.
        race.Step(dt, travel, lateral, speed, Curvature);
        previousPoliceDistance = police.Rider.Distance; previousPoliceLane = police.Rider.Lane; previousPoliceFeet = police.Rider.FootPosition;
        bool policeWasActive = police.Active;
        police.Step(dt, race, speed, traffic.Cars, policeVehicles.GroundVehicleActive ? policeVehicles.Car : null);
        // Police that appeared this frame get their current spot as the previous one, so no sweep
        // runs from a stale position.
        if (!policeWasActive && police.Active) { previousPoliceDistance = police.Rider.Distance; previousPoliceLane = police.Rider.Lane; }
        travel = race.PlayerDistance; lateral = race.PlayerLane;
        StepCrestJumps(dt, oldTravel);
        // contactJumps starts as a copy of rival ramp timers, and crest flight is added as 1.
        System.Array.Copy(rivalJump, contactJumps, rivalJump.Length);
        for (int i = 0; i < contactJumps.Length; i++) if (rivalCrests[i].Airborne) contactJumps[i] = 1f;
        // The last argument is the player's lane speed for this frame; dt is floored at 0.001 to
        // avoid dividing by zero.
        RashRiderContacts.Resolve(race, police, PlayerAirborne, contactJumps, PoliceAirborne, (lateral - oldLane) / Mathf.Max(0.001f, dt));
        // Contact resolution may push the player sideways, so the lane is read back again.
        lateral = race.PlayerLane;
        StepOilCans(dt);
        StepRoadActors(dt, oldTravel, oldLane);
        StepFallenRiderContacts(oldTravel, oldLane);
        StepTraffic(dt, oldTravel, oldLane);
        StepPedestrianVehicleHits();
        CheckFinishedRiderCollisions(oldTravel, oldLane, speed);
        StepRoadSigns(dt);
        CheckObstacleCollisions(oldTravel, oldLane);
        StepJumpAudio();
        // Falls give a strong rumble and bumps a light one, each only when the race counter has
        // risen.
        if (race.PlayerFalls > hapticFalls) haptics.Impact(0.95f, 0.85f, 0.32f);
        if (race.BumpEventVersion > hapticBumps) haptics.Impact(0.2f, 0.3f, 0.1f);
        hapticFalls = race.PlayerFalls; hapticBumps = race.BumpEventVersion;
        // A downed player loses crest motion, hazards, speed, jumps and any attack in progress.
        if (race.PlayerDown > 0)
        {
            playerCrest.Reset();
            playerHazards.Reset();
            speed = 0f;
            playerJump = 0f; pendingAttack = null; race.PlayerAttackWindup = 0;
        }
        travel = race.PlayerDistance; elapsed = race.Elapsed;
        for (int i = 0; i < opponents.Count; i++)
            if (race.Rivals[i].AttackStarted) originalArt.PlayRivalAttack(opponents[i], lateral < race.Rivals[i].Lane, race.Rivals[i].Weapon);
        if (police.Rider.AttackStarted) originalArt.PlayRivalAttack(policeBike, lateral < police.Rider.Lane, police.Rider.Weapon);
        // An attacker index other than -1 means the player was hit this frame.
        if (race.PlayerAttacker != -1)
        {
            if (sound) sound.CombatHit(race.PlayerHitWeapon, 0, false);
            haptics.Impact(0.45f, 0.7f, 0.16f);
            Debug.Log($"RASH_PLAYER_HIT: {race.PlayerAttackerName}, {race.PlayerHitWeapon}, health {race.PlayerHealthBeforeHit:F2} -> {race.PlayerHealth:F2}, damage {race.PlayerLastDamage:F2}, time {race.Elapsed:F2}");
            if (race.PlayerDown > 0) speed = 0;
            lastAttack = race.PlayerDown > 0 ? "KNOCKED DOWN!" : race.PlayerAttackerName + " HIT YOU!";
            attackFeedbackTime = 0.8f;
            originalArt.StopBikeAnimation(rider);
            pendingAttack = null; race.PlayerAttackWindup = 0;
        }
        // The player model sits at the road point plus jump height.
        rider.position = RoadPoint(travel, lateral) + Vector3.up * PlayerAirHeight;
        // Roll is 0 when down, a 15 degree shake while reacting or stunned, and otherwise 28
        // degrees per unit of lean, opposite to it.
        float playerRoll = race.PlayerDown > 0 ? 0 : race.PlayerReaction > 0 || race.PlayerStun > 0 ? Mathf.Sin(elapsed * 25) * 15 : -lean * 28;
        // The wheelie tips the bike back up to 12 degrees.
        rider.rotation = Quaternion.Euler(-wheelieAmount * 12, RashCourse.Heading(travel), playerRoll);
        originalArt.SetBikeHitFlash(rider, race.PlayerReaction > 0.25f ? 0.8f : 0f);
        originalArt.SetBikeDown(rider, race.PlayerDown > 0, race.PlayerDown);
        originalArt.SetBikeLean(rider, race.PlayerDown > 0 ? 0 : lean);
        originalArt.SetBikeRampFlight(rider, PlayerAirborne ? Mathf.Max(playerJump, 0.01f) : 0);
        originalArt.SetBikeStun(rider, race.PlayerStun, race.PlayerStunWeapon != RashWeapon.Mace);
        UpdatePlayerWeaponVisual(); recoveryVisual.Present(race); UpdateWeaponEvent();
        UpdateChaseCamera(); UpdateOpponentVisuals(); UpdatePoliceVisuals();
        StepBikeMotion(dt);
        tireSmoke.Step(dt, ShouldSmoke(), rider, speed, lean);
        if (sound)
        {
            sound.Race(race, ShouldSmoke(), false);
            sound.Police(police, race, false);
            sound.SpecialPolice(policeVehicles, race, false);
            trafficHorns.Step(race, traffic, crossTraffic, sound.PlayTrafficHorn);
            sound.UpdateTrafficHorns(dt, race.PlayerDistance, race.PlayerLane);
        }
        // A successful assignment resolves and ends the frame.
        if (StepAssignment(dt)) return;
        if (race.State == RashRaceState.Phase.Finished || race.State == RashRaceState.Phase.GameOver)
        {
            // A demo race ends the demo instead of showing results.
            if (attract.Active) { EndAttract(); return; }
            if (assignment.Running) { ResolveAssignment(assignment.State.secured); return; }
            Debug.Log($"RASH_RESULTS: {race.State}, {race.GameOverReason}, health {race.PlayerHealth:F0}, bike {race.BikeHealth:F0}, time {race.Elapsed:F2}, distance {race.PlayerDistance:F1}");
            // Results are recorded once per race: adviser contact, qualification on a finish, next
            // track, and cash settlement.
            if (!finishRecorded)
            {
                campaign.RecordAdviserContact(race.AdviserProvoked);
                if (race.State == RashRaceState.Phase.Finished) campaign.Record(level, raceTrackIndex, race.Place);
                nextRaceIndex = campaign.NextUnqualified(raceTrackIndex, level);
                // Cash and penalty are read before Settle so an offered assignment knows the
                // pre-race amount and the cost.
                int before = garage.Cash, penalty = garage.Penalty(level, race.GameOverReason);
                garage.Settle(raceId, race.Place, level, race.State == RashRaceState.Phase.Finished, race.GameOverReason);
                if (race.State == RashRaceState.Phase.GameOver) assignment.Offer(race.GameOverReason, before, penalty, garage.UnlimitedMoney, raceTrackIndex, level, race, UnityEngine.Random.Range(0, 16));
                cash = garage.Cash; PersistPlayer(); finishRecorded = true;
            }
            if (weaponPreparing) CancelWeaponReady();
            screen = GameScreen.FinishRollout;
            wheelieAmount = 0;
            if (race.State == RashRaceState.Phase.GameOver) playerJump = 0f;
            if (sound) sound.StopActions();
            finishDelay = 0;
            if (race.State == RashRaceState.Phase.Finished && race.Place <= 3 && sound) sound.Play(124, 1);
            // A finish in the top 3 is a success and any other finish a loss; a game over is an
            // arrest when busted, else a wreck.
            finishOutcome = race.State == RashRaceState.Phase.Finished
                ? (race.Place <= 3 ? RashFinishScene.Outcome.Success : RashFinishScene.Outcome.Loss)
                : (race.GameOverReason == "BUSTED" ? RashFinishScene.Outcome.Arrest : RashFinishScene.Outcome.Wreck);
            // A finish that completes the level with its clear scene unseen plays the level-clear
            // scene.
            if (race.State == RashRaceState.Phase.Finished && campaign.Complete(level) && !campaign.ClearSceneShown(level)) finishOutcome = RashFinishScene.Outcome.LevelClear;
            originalArt.SetLaunchWheelie(0f);
            if (race.State == RashRaceState.Phase.Finished) originalArt.ResetRiderAnimation();
        }
        else if (attack && !weaponPreparing && race.PlayerDown == 0 && race.PlayerStun == 0 && attackTime <= 0) BeginAttack(kick, upper && race.PlayerWeapon == RashWeapon.None, turn);
    }
    /// <summary>
    /// The busted or wrecked banner shows only during the rollout after a game over.
    /// </summary>
    Texture2D FinishStatusBanner()
    {
        if (screen != GameScreen.FinishRollout || race.State != RashRaceState.Phase.GameOver) return null;
        return Resources.Load<Texture2D>("RoadRash3/Scenes/Status/" +
            (finishOutcome == RashFinishScene.Outcome.Arrest ? "busted" : "wrecked"));
    }
    /// <summary>
    /// Shows 3, 2, 1 during the countdown, rounding the remaining time up and clamping it: 2.3
    /// shows 3 and 0.2 shows 1. After that, GO shows while goBanner lasts.
    /// </summary>
    Texture2D RaceStartSprite()
    {
        if (screen != GameScreen.Racing) return null;
        string state = race.State == RashRaceState.Phase.Ready
            ? Mathf.Clamp(Mathf.CeilToInt(race.Countdown), 1, 3).ToString()
            : goBanner > 0 ? "go" : null;
        return state == null ? null : Resources.Load<Texture2D>("RoadRash3/Hud/Countdown/" + state);
    }
    /// <summary>
    /// When the finish scene completes, a level-clear scene marks itself shown, then play moves to
    /// an offer or to results.
    /// </summary>
    void AdvanceFinishScene(float dt)
    {
        if (screen != GameScreen.FinishScene) return;
        finishScene.Step(dt);
        if (!finishScene.Complete) return;
        if (finishScene.Category == RashFinishScene.Outcome.LevelClear) { campaign.MarkClearScene(level); PersistPlayer(); }
        screen = assignment.Pending ? GameScreen.MissionOffer : GameScreen.Results;
        assignmentYes = false;
        finishScene.Clear();
    }
    /// <summary>
    /// Plays the four seconds after a finish or game over, then starts the finish scene.
    /// </summary>
    void AdvanceFinishRollout(float dt)
    {
        if (screen != GameScreen.FinishRollout) return;
        playerCrest.Reset();
        if (tireSmoke) tireSmoke.Step(dt, false, rider, 0);
        finishDelay += Mathf.Max(0f, dt);
        if (screenFade) screenFade.Rollout(finishDelay);
        if (race.State == RashRaceState.Phase.Finished)
        {
            // The result scene advances in fixed 30 Hz steps.
            float remainingRollout = Mathf.Max(0f, dt);
            // Frame time is split into steps of at most 1/30 second; 0.1 seconds becomes three
            // full steps plus a tiny remainder.
            while (remainingRollout > 0f)
            {
                float step = Mathf.Min(remainingRollout, 1f / 30);
                remainingRollout -= step;
                float oldTravel = travel, oldLane = lateral, finishSpeed = speed;
                for (int i = 0; i < race.Rivals.Length; i++) { previousRivalDistances[i] = race.Rivals[i].Distance; previousRivalLanes[i] = race.Rivals[i].Lane; }
                race.StepFinishedRiders(step);
                // The bike slows at 45 per second, and distance uses the average of old and new
                // speed, only until the bike stops. Example: from speed 9, one step gives speed
                // 7.5 and 8.25 * 0.0333, about 0.275 units.
                if (race.PlayerDown == 0) { speed = Mathf.MoveTowards(speed, 0, step * 45); float rolled = Mathf.Min(step, finishSpeed / 45f); travel += (finishSpeed + speed) * .5f * rolled; }
                else { speed = 0; race.StepTerminalFall(step); }
                // Traffic, cross traffic and police vehicles keep moving so the finish line area
                // stays live.
                traffic.Step(step, travel); crossTraffic.Step(step, travel, finishSpeed); policeVehicles.Step(step, race, finishSpeed, garage.Stats.MaxSpeed); ResolveVehicleContacts();
                playerJump = Mathf.Max(0f, playerJump - step);
                roadActors.Step(step, travel); StepJumpAudio(); StepPedestrianVehicleHits();
                CheckFinishedRiderCollisions(oldTravel, oldLane, finishSpeed);
                if (race.PlayerDown == 0 && !PlayerAirborne)
                {
                    foreach (var car in HighwayCars)
                    {
                        // Hitting a car after the finish crashes at the speed difference, at the
                        // interpolated hit point, and stops at the first crash.
                        if (RashTraffic.HitTime(car, oldTravel, oldLane, travel, lateral, out float d) && CrashFinish(Mathf.Abs(finishSpeed - car.Speed), Mathf.Lerp(oldTravel, travel, d), RashCrashFlight.Highway(car, finishSpeed, oldTravel, oldLane, Mathf.Lerp(oldTravel, travel, d), lateral, d))) break;
                    }
                    foreach (var car in crossTraffic.Cars)
                        if (RashCrossTraffic.HitTime(car, oldTravel, oldLane, travel, lateral, out float d) && CrashFinish(Mathf.Sqrt(finishSpeed * finishSpeed + 144), Mathf.Lerp(oldTravel, travel, d), RashCrashFlight.OverRoof(finishSpeed))) break;
                    foreach (var obstacle in obstacles) if (finishSpeed > 1 && obstacle.Intersects(oldTravel, oldLane, travel, lateral))
                        {
                            // Breakable props break, and only obstacles with no effect cause a
                            // crash.
                            if (obstacle.Breakable) obstacle.Break();
                            else if (obstacle.Effect == RashRoadObstacle.EffectKind.None) CrashFinish(finishSpeed, travel);
                        }
                }
                // Immovable actors crash the player; others launch a small jump as the bike rides
                // over them.
                if (race.PlayerDown == 0) foreach (var actor in roadActors.Actors) if (finishSpeed > 1 && playerJump == 0 && roadActors.Hit(actor, oldTravel, oldLane, travel, lateral))
                {
                    if (actor.Immovable) CrashFinish(finishSpeed, travel);
                    else { playerRamp = false; playerJump = RashRoadActors.JumpDuration; }
                    if (sound) sound.Person(actor);
                }
                StepRoadSigns(step);
                originalArt.AdvanceFlags(step, false, true);
                originalArt.SetBikeCelebration(rider, race.PlayerDown == 0 && race.Place <= 3, finishDelay);
                originalArt.AdvanceRiderAnimation(step);
            }
            // Visuals update once after all substeps.
            UpdateActorVisuals(); UpdateTrafficVisuals(); UpdateCrossTrafficVisuals(); UpdateOpponentVisuals();
            if (race.PlayerDown > 0)
            {
                rider.position = RoadPoint(race.FootPosition.y, race.FootPosition.x);
                originalArt.SetBikeDown(rider, true, race.PlayerDown); recoveryVisual.Present(race);
            }
            else rider.position = RoadPoint(travel, lateral) + Vector3.up * PlayerAirHeight;
            StepBikeMotion(dt); UpdateChaseCamera();
        }
        else if (race.State == RashRaceState.Phase.GameOver)
        {
            speed = 0;
            race.StepTerminalFall(Mathf.Max(0f, dt));
            rider.position = RoadPoint(race.FootPosition.y, race.FootPosition.x);
            originalArt.SetBikeDown(rider, race.PlayerDown > 0, race.PlayerDown); recoveryVisual.Present(race);
            UpdateChaseCamera();
        }
        // After 4 seconds the finish scene starts. One with no frames skips straight to an offer
        // or to results.
        if (finishDelay >= 4f)
        {
            speed = 0;
            originalArt.SetBikeCelebration(rider, false, 0);
            finishScene.Begin(finishOutcome, -1);
            screen = finishScene.FrameCount > 0 ? GameScreen.FinishScene : assignment.Pending ? GameScreen.MissionOffer : GameScreen.Results;
            assignmentYes = false;
            if (screenFade) screenFade.FromBlack(0.4f);
        }
    }
    /// <summary>
    /// Crashes the player after the finish when the race accepts it. Returns false otherwise, which
    /// lets callers keep checking.
    /// </summary>
    bool CrashFinish(float impactSpeed, float distance, RashCrashFlight flight = null)
    {
        if (!race.CrashAfterFinish(impactSpeed, distance, lateral, flight)) return false;
        travel = distance; speed = 0; playerJump = 0;
        weaponPreparing = false;
        haptics.Impact(0.95f, 0.85f, 0.32f);
        originalArt.SetBikeCelebration(rider, false, 0);
        originalArt.StopBikeAnimation(rider);
        if (sound) sound.Race(race, false, false);
        PersistPlayer();
        return true;
    }
    float turnHold, lastSteer;
    /// <summary>
    /// Lean builds gradually: a turn held in one direction past 0.15 seconds blends from 35 percent
    /// of the input toward full over 1.6 seconds. Below speed 5 the bike stays upright.
    /// </summary>
    void UpdateLean(float turn, float dt)
    {
        turnHold = Mathf.Abs(turn) > .1f && Mathf.Sign(turn) == Mathf.Sign(lastSteer) ? turnHold + dt : 0;
        lastSteer = turn;
        float delay = Mathf.SmoothStep(0, 1, Mathf.Clamp01((turnHold - .15f) / 1.6f));
        float wanted = turn * (.35f + .65f * delay), targetLean = speed > 5 ? wanted : 0;
        // Leaning in uses 1.6 per second scaled by the bike's response; straightening uses 3 per
        // second scaled by its centering, each defaulting to 1 without a garage.
        lean = Mathf.MoveTowards(lean, targetLean, dt * (Mathf.Abs(turn) > .1f ? 1.6f * (garage?.Stats.Response ?? 1) : 3f * (garage?.Stats.Centering ?? 1)));
    }
    /// <summary>
    /// Counts down to the pending strike's impact and resolves it at zero, and mirrors the
    /// remaining windup into the race state.
    /// </summary>
    void AdvanceAttack(float dt)
    {
        if (pendingAttack != null)
        {
            impactDelay -= dt;
            if (impactDelay <= 0) ResolveAttack();
        }
        attackTime = Mathf.Max(0, attackTime - dt); attackFeedbackTime = Mathf.Max(0, attackFeedbackTime - dt);
        race.PlayerAttackWindup = pendingAttack == null ? 0f : Mathf.Max(0f, impactDelay);
    }
    void CancelWeaponReady()
    {
        weaponPreparing = false; readyAttackKind = 0; originalArt.StopBikeAnimation(rider);
    }
    /// <summary>
    /// Starts a kick, backhand, weapon swing or punch. Each has its own delay to impact and total
    /// swing time.
    /// </summary>
    void BeginAttack(bool kick, bool backhand, float turn)
    {
        if (race.State != RashRaceState.Phase.Running || race.PlayerDown > 0 || race.PlayerStun > 0 || attackTime > 0) return;
        bool weapon = !kick && !backhand && race.PlayerWeapon != RashWeapon.None;
        pendingAttack = kick ? "kick" : backhand ? "backhand" : weapon ? "weapon" : "punch";
        // Impact lands after 0.5 s for a kick, 0.2 for a backhand, 1/3 for an oil can, 5/12 for
        // other weapons and 0.24 for a punch.
        impactDelay = kick ? .5f : backhand ? .2f : weapon ? (race.PlayerWeapon == RashWeapon.OilCan ? 1f / 3 : 5f / 12) : .24f;
        race.PlayerAttackKind = kick ? RashStrike.Kick : backhand ? RashStrike.Backhand : weapon ? RashStrike.Weapon : RashStrike.Punch;
        race.PlayerAttackWindup = impactDelay;
        attackTime = kick ? 1.1f : backhand ? 1f : weapon
            ? RashCombat.WeaponSwingDuration(race.PlayerWeapon)
            : .7334f;
        // The side defaults to the steering direction and is then turned toward the nearest rival,
        // police rider or pedestrian within 3.4 lanes and 10 distance.
        attackLeft = turn < 0;
        float best = 10f;
        foreach (var rival in race.Rivals)
            if (!rival.Finished && rival.Down == 0f && Mathf.Abs(rival.Lane - lateral) < 3.4f)
            { float gap = Mathf.Abs(rival.Distance - travel); if (gap < best) { best = gap; attackLeft = rival.Lane < lateral; } }
        if (police.Active && police.Rider.Down == 0f && Mathf.Abs(police.Rider.Lane - lateral) < 3.4f && Mathf.Abs(police.Rider.Distance - travel) < best)
        { best = Mathf.Abs(police.Rider.Distance - travel); attackLeft = police.Rider.Lane < lateral; }
        if (originalArt.HasHud) foreach (var actor in roadActors.Actors)
                if (actor.Type == RashRoadActors.Kind.Pedestrian && actor.Down == 0f && Mathf.Abs(actor.Lane - lateral) < 3.4f && Mathf.Abs(actor.Distance - travel) < best)
                { best = Mathf.Abs(actor.Distance - travel); attackLeft = actor.Lane < lateral; }
        if (weapon) originalArt.PlayArmedAttack(rider, race.PlayerWeapon, attackLeft);
        else originalArt.PlayAttack(pendingAttack, attackLeft);
    }
    /// <summary>
    /// Applies the strike at impact. The finally block spends one weapon use even when the oil can
    /// path returns early.
    /// </summary>
    void ResolveAttack()
    {
        RashStrike type = race.PlayerAttackKind;
        // Feedback text is the weapon's name, or the attack name in capitals.
        lastAttack = pendingAttack == "weapon" ? RashCombat.WeaponName(race.PlayerWeapon) : pendingAttack.ToUpperInvariant();
        pendingAttack = null;
        // A player knocked down during the windup lands nothing, though the weapon use is still
        // spent.
        if (race.PlayerDown > 0) return;
        RashWeapon damageWeapon = type == RashStrike.Weapon ? race.PlayerWeapon : RashWeapon.None;
        try
	{
        if (type == RashStrike.Weapon && race.PlayerWeapon == RashWeapon.OilCan)
        {
            // An oil can is thrown rather than swung, so no target is looked for.
            oilCans.Throw(-1, travel, lateral, speed, attackLeft);
            if (sound) sound.Play(105, .65f);
            UpdateOilVisuals();
            return;
        }
        // The target is the rival with the smallest distance + 2 * lane gap inside 5.5 distance
        // and 3.4 lanes on the facing side; -1 means none.
        int rival = -1; float bestGap = float.MaxValue;
        for (int i = 0; i < opponents.Count; i++)
        {
            var target = race.Rivals[i]; float dz = Mathf.Abs(travel - target.Distance), dx = Mathf.Abs(lateral - target.Lane);
            // Riders up to 0.5 lanes on the wrong side still count, so a target directly alongside
            // can be hit either way.
            bool lateralOk = (attackLeft ? target.Lane - lateral <= 0.5f : target.Lane - lateral >= -0.5f);
            if (lateralOk && dz < 5.5f && dx < 3.4f && target.HitCooldown <= 0 && target.Down == 0f && !target.Finished)
            { // Prefer the smallest total on-screen box distance, not whichever rider is first in the array.
                float gap = dz + dx * 2;
                if (gap < bestGap) { bestGap = gap; rival = i; }
            }
        }
        var copTarget = police.Rider;
        bool copLateralOk = attackLeft ? copTarget.Lane - lateral <= 0.5f : copTarget.Lane - lateral >= -0.5f;
        // The police rider wins only with a strictly smaller score than the best rival; -2 marks
        // the police.
        if (police.Active && copTarget.Down == 0 && copTarget.HitCooldown == 0 && copLateralOk && Mathf.Abs(copTarget.Distance - travel) < 5.5f && Mathf.Abs(copTarget.Lane - lateral) < 3.4f &&
            Mathf.Abs(copTarget.Distance - travel) + Mathf.Abs(copTarget.Lane - lateral) * 2 < bestGap) rival = -2;
        if (rival == -2) bestGap = Mathf.Abs(copTarget.Distance - travel) + Mathf.Abs(copTarget.Lane - lateral) * 2;
        RashRoadActors.Actor pedestrianTarget = null;
        // Pedestrians can be struck only with HUD art and only when closer than every rider; -3
        // marks a pedestrian.
        if (originalArt.HasHud)
            foreach (var actor in roadActors.Actors)
                if (actor.Type == RashRoadActors.Kind.Pedestrian && actor.Down <= 0)
                {
                    float dz = Mathf.Abs(actor.Distance - travel), dx = Mathf.Abs(actor.Lane - lateral);
                    bool lateralOk = attackLeft ? actor.Lane - lateral <= 0.5f : actor.Lane - lateral >= -0.5f;
                    float gap = dz + dx * 2;
                    if (lateralOk && dz < 5.5f && dx < 3.4f && gap < bestGap)
                    { bestGap = gap; pedestrianTarget = actor; rival = -3; }
                }
        if (rival == -3)
        {
            if (roadActors.Punch(pedestrianTarget)) { playerProfile.stats.hitsLanded++; haptics.Impact(.2f, .35f, .1f); if (sound) { sound.Hit(damageWeapon); sound.Person(pedestrianTarget); } }
            UpdateActorVisuals();
        }
        else if (rival == -2)
        {
            police.Hit(race, type, damageWeapon);
            haptics.Impact(.2f, .35f, .1f);
            originalArt.StopBikeAnimation(policeBike);
            if (sound) sound.CombatHit(damageWeapon, 0f, false);
            UpdatePoliceVisuals();
        }
        else if (rival != -1)
        {
            hits++;
            var target = race.Rivals[rival];
            int side = target.Lane >= lateral ? 1 : -1;
            bool landed = race.StrikeRival(rival, type, side);
            if (landed) haptics.Impact(.2f, .35f, .1f);
            if (landed && sound) sound.CombatHit(damageWeapon, (target.Lane - lateral) / 8f, RashCombat.FemaleVoice(target.Name));
            originalArt.StopBikeAnimation(opponents[rival]);
            // Feedback reads RIVAL DOWN when the hit knocked the target off, else HIT.
            lastAttack += target.Down > 0 ? " - RIVAL DOWN!" : " HIT!";
            UpdateOpponentVisuals();
	    }
        else { misses++; lastAttack += " (MISS)"; }
	attackFeedbackTime = 0.65f; UpdateWeaponEvent();
        }
        finally
        {
            if (type == RashStrike.Weapon)
            {
                // The weapon use is spent here; limited weapons are saved at once.
                inventory.Use(damageWeapon);
                if (RashCombat.Limited(damageWeapon)) PersistPlayer();
            }
        }
    }

    /// <summary>
    /// Reacts once per new weapon event from the race: saves, plays a cue when a weapon is held,
    /// and clears attack feedback.
    /// </summary>
    void UpdateWeaponEvent()
    {
        if (weaponEventSeen == race.WeaponEventVersion) return;
        weaponEventSeen = race.WeaponEventVersion;
        PersistPlayer();
        if (sound && race.PlayerWeapon != RashWeapon.None) sound.Play(124, 1);
        lastAttack = "";
        attackFeedbackTime = 0;
        UpdatePlayerWeaponVisual();
    }
    /// <summary>
    /// The weapon is drawn only during a running weapon swing.
    /// </summary>
    void UpdatePlayerWeaponVisual()
    {
        bool swinging = race.State == RashRaceState.Phase.Running && race.PlayerDown == 0 &&
                        race.PlayerAttackKind == RashStrike.Weapon && originalArt.WeaponSwinging(rider);
        originalArt.SetBikeWeapon(rider, swinging ? race.PlayerWeapon : RashWeapon.None);
    }
    /// <summary>
    /// Places every rival model from race state and passes hit, stun, flight, wheelie and weapon
    /// visuals to originalArt.
    /// </summary>
    void UpdateOpponentVisuals()
    {
        if (race == null) return;
        for (int i = 0; i < opponents.Count; i++)
        {
            var rival = race.Rivals[i];
            float z = rival.Distance, hit = rival.HitSide;
            // Down rivals do not roll; reacting or stunned ones shake 20 degrees plus 12 toward
            // the hit side; others roll 4 degrees per lane of steering error, opposite in sign and
            // clamped to 10. A gap of 1 gives -4.
            float roll = rival.Down > 0
                ? 0
                : rival.Reaction > 0 || rival.Stun > 0 ? Mathf.Sin(elapsed * 28 + i) * 20 + hit * 12
                : Mathf.Clamp((rival.TargetLane - rival.Lane) * -4f, -10, 10);
            if (rival.KickSlideTime > 0 && rival.Down == 0) roll = RashRaceState.KickSlideRoll(rival);
            // A rival that is down but recovering is drawn at its feet position instead of its
            // bike position.
            bool standing = rival.Down > 0 && rival.RecoveryState != RashRaceState.Recovery.None;
            opponents[i].position = (standing ? RoadPoint(rival.FootPosition.y, rival.FootPosition.x)
                                              : RoadPoint(z, rival.Lane)) +
                                    Vector3.up * Mathf.Max(RashRoadActors.JumpHeight(rivalJump[i], rivalRamp[i]), rivalCrests[i].Height);
            opponents[i].rotation = Quaternion.Euler(0, RashCourse.Heading(z), roll);
            originalArt.SetBikeHitFlash(opponents[i], 0f);
            originalArt.SetBikeDown(opponents[i], rival.Down > 0, rival.Down);
            originalArt.SetBikeStun(opponents[i], rival.Stun, rival.StunWeapon != RashWeapon.Mace);
            originalArt.SetBikeRampFlight(opponents[i], RivalAirborne(i) ? Mathf.Max(rivalJump[i], 0.01f) : 0);
            originalArt.SetBikeWheelie(opponents[i], rival.Down > 0 || race.State == RashRaceState.Phase.Ready ? 0 : rival.WheelieAmount);
            bool visibleSwing = rival.Down == 0 && (rival.AttackWindup > 0 || originalArt.WeaponSwinging(opponents[i]));
            originalArt.SetBikeWeapon(opponents[i],
                visibleSwing
                ? rival.Weapon : RashWeapon.None);
            rivalRecoveryVisuals[i].PresentRival(rival);
        }
    }
    /// <summary>
    /// Advances wheel and body motion for every bike; only upright riders animate as moving.
    /// </summary>
    void StepBikeMotion(float dt)
    {
        originalArt.StepBikeMotion(rider, dt, speed, race.PlayerDown == 0);
        for (int i = 0; i < race.Rivals.Length; i++)
            originalArt.StepBikeMotion(opponents[i], dt, race.Rivals[i].Speed, race.Rivals[i].Down == 0);
        originalArt.StepBikeMotion(policeBike, dt, police.Rider.Speed, police.Active && police.Rider.Down == 0);
    }
    Transform policeBike; RashPlayerRecovery policeRecovery;
    int policeFallsSeen;
    /// <summary>
    /// Shows the police bike only while police are active and poses it like a rival, with lean from
    /// road curvature and lane error.
    /// </summary>
    void UpdatePoliceVisuals()
    {
        if (!policeBike) return;
        policeBike.gameObject.SetActive(police.Active);
        if (!police.Active) return;
        var copRider = police.Rider;
        bool downed = copRider.Down > 0;
        policeBike.position = (downed ? RoadPoint(copRider.FootPosition.y, copRider.FootPosition.x)
                                      : RoadPoint(copRider.Distance, copRider.Lane)) +
                              Vector3.up * (downed ? 0 : Mathf.Max(RashRoadActors.JumpHeight(policeJump, policeRamp), policeCrest.Height));
        // Curve is the heading change over the next 45 units; divided by 7 it becomes a steering
        // amount.
        float curve = Mathf.DeltaAngle(RashCourse.Heading(copRider.Distance), RashCourse.Heading(copRider.Distance + 45));
        float turn = downed || PoliceAirborne || copRider.Speed < 2 ? 0 : Mathf.Clamp(curve / 7 + (copRider.TargetLane - copRider.Lane) * .3f, -1, 1);
        float roll = downed ? 0 : copRider.Reaction > 0 || copRider.Stun > 0 ? Mathf.Sin(elapsed * 28) * 20 + copRider.HitSide * 12 : -turn * 24;
        if (copRider.KickSlideTime > 0 && !downed) roll = RashRaceState.KickSlideRoll(copRider);
        policeBike.rotation = Quaternion.Euler(0, RashCourse.Heading(copRider.Distance), roll);
        originalArt.SetBikeLean(policeBike, turn);
        policeBike.GetComponentInChildren<RashRiderAnimation>(true).SetPoliceReaction(downed ? 0 : copRider.Reaction);
        originalArt.SetBikeDown(policeBike, downed, copRider.Down); policeRecovery.PresentRival(copRider);
        originalArt.SetBikeStun(policeBike, copRider.Stun, copRider.StunWeapon != RashWeapon.Mace);
        originalArt.SetBikeRampFlight(policeBike, PoliceAirborne ? Mathf.Max(policeJump, 0.01f) : 0);
        originalArt.SetBikeWeapon(policeBike, !downed && copRider.Stun == 0 && originalArt.WeaponSwinging(policeBike) ? copRider.Weapon : RashWeapon.None);
        // Each new police fall plays one of three effects starting at 70, chosen by fall count,
        // plus a voice.
        if (copRider.Falls > policeFallsSeen && sound) { sound.Play(70 + copRider.Falls % 3, 1); sound.RiderVoice(false, 0.65f); }
        policeFallsSeen = copRider.Falls;
    }
    /// <summary>
    /// Three obstacle groups: effect obstacles (only ramps launch), breakable props that break on
    /// contact, and solid ones that crash riders. Every rider is swept from its previous position.
    /// </summary>
    void CheckObstacleCollisions(float oldTravel, float oldLane)
    {
        foreach (var obstacle in obstacles)
        {
            if (obstacle.Effect != RashRoadObstacle.EffectKind.None)
            {
                // Touch applies the obstacle's effect to the player's hazard state; ramps also
                // launch.
                if (race.PlayerDown == 0 && !PlayerAirborne && speed > 1 && obstacle.Intersects(oldTravel, oldLane, travel, lateral) && playerHazards.Touch(obstacle, lateral) && obstacle.Effect == RashRoadObstacle.EffectKind.Ramp) LaunchRamp(obstacle, -1);
                for (int i = 0; i < race.Rivals.Length; i++)
                {
                    var rival = race.Rivals[i];
                    if (rival.Down == 0 && !RivalAirborne(i) && rival.Speed > 1 && obstacle.Intersects(previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane) && rival.Hazards.Touch(obstacle, rival.Lane) && obstacle.Effect == RashRoadObstacle.EffectKind.Ramp)
                        LaunchRamp(obstacle, i);
                }
                var copTouch = police.Rider;
                if (police.Active && copTouch.Down == 0 && !PoliceAirborne && copTouch.Speed > 1 && obstacle.Intersects(previousPoliceDistance, previousPoliceLane, copTouch.Distance, copTouch.Lane) && copTouch.Hazards.Touch(obstacle, copTouch.Lane) && obstacle.Effect == RashRoadObstacle.EffectKind.Ramp)
                    LaunchRamp(obstacle, race.Rivals.Length);
                continue;
            }
            if (obstacle.Breakable)
            {
            // Breakables break on contact with a grounded, moving player, police rider or rival,
            // checked in that order.
            bool hit = race.PlayerDown == 0 && !PlayerAirborne && speed > 1 && obstacle.Intersects(oldTravel, oldLane, travel, lateral);
            // Pylons also break for a player barely moving (above 0.1), a player running during
            // recovery, or any rival running during recovery, tested along foot positions.
            if (obstacle.Pylon)
            {
                bool playerSwipes = race.PlayerDown == 0 && !PlayerAirborne && speed > .1f;
                bool playerRecovers = race.PlayerRecovery == RashRaceState.Recovery.Running;
                if ((playerSwipes || playerRecovers) && obstacle.Intersects(oldTravel, oldLane, travel, lateral)) hit = true;
                for (int i = 0; i < race.Rivals.Length && !hit; i++)
                {
                    var rival = race.Rivals[i]; Vector2 start = previousRivalFeet[i], end = rival.FootPosition;
                    if (rival.RecoveryState == RashRaceState.Recovery.Running && obstacle.Intersects(start.y, start.x, end.y, end.x)) hit = true;
                }
            }
            if (police.Active && police.Rider.Down == 0 && !PoliceAirborne && police.Rider.Speed > 1 && obstacle.Intersects(previousPoliceDistance, previousPoliceLane, police.Rider.Distance, police.Rider.Lane)) hit = true;
            for (int i = 0; i < race.Rivals.Length && !hit; i++)
            {
                var rival = race.Rivals[i];
                if (rival.Down == 0 && !RivalAirborne(i) && rival.Speed > 1 && obstacle.Intersects(previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane)) hit = true;
            }
            if (hit) obstacle.Break();
            continue;
            }
            // Solid obstacles crash the police rider, the player and any grounded moving rival.
            if (police.Active && police.Rider.Down == 0 && !PoliceAirborne && police.Rider.Speed > 1 && obstacle.Intersects(previousPoliceDistance, previousPoliceLane, police.Rider.Distance, police.Rider.Lane))
                race.CrashAuxiliaryRider(police.Rider);
            if (race.PlayerDown == 0 && !PlayerAirborne && speed > 1 && obstacle.Intersects(oldTravel, oldLane, travel, lateral))
            {
                if (race.CrashPlayer(speed))
                {
                    speed = 0;
                    lastAttack = "CRASH! " + obstacle.Name;
                    attackFeedbackTime = 1.5f;
                    originalArt.StopBikeAnimation(rider);
                }
            }
            for (int i = 0; i < race.Rivals.Length; i++)
            {
                var rival = race.Rivals[i];
                if (rival.Down == 0 && !RivalAirborne(i) && rival.Speed > 1 && obstacle.Intersects(previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane))
                    race.CrashRival(i);
            }
        }
    }
    /// <summary>
    /// Starts a jump. An index below 0 is the player, 0 to 13 a rival, and Length the police. Type
    /// 10 is a half ramp with a 47/30 second flight.
    /// </summary>
    void LaunchRamp(RashRoadObstacle obstacle, int index)
    {
        bool half = obstacle.NativeType == 10;
        float flightTime = half ? 47 / 30f : RashRoadActors.JumpDuration;
        if (index < 0) { playerRamp = half; playerJump = flightTime; }
        else if (index < race.Rivals.Length) { rivalRamp[index] = half; rivalJump[index] = flightTime; }
        else { policeRamp = half; policeJump = flightTime; }
        if (obstacle.RampVisual) obstacle.RampVisual.Launch();
    }
    /// <summary>
    /// Plays landing sounds. The player also gets a rumble; rivals and police within 40 units play
    /// quieter landings, such as 0.09 volume at 20 units, with rivals panned by lane.
    /// </summary>
    void StepJumpAudio()
    {
        playerJumpAudio.Step(PlayerAirborne, race.PlayerDown == 0, landing =>
        {
            if (sound) sound.Suspension(landing);
            if (landing) haptics.Impact(0.25f, 0.35f, 0.12f);
        });
        for (int i = 0; i < race.Rivals.Length; i++)
        {
            var rival = race.Rivals[i]; float gap = Mathf.Abs(rival.Distance - travel), pan = Mathf.Clamp((rival.Lane - lateral) / 10f, -.7f, .7f);
            rivalJumpAudio[i].Step(RivalAirborne(i), rival.Down == 0, landing => { if (landing && sound && gap < 40) sound.Suspension(true, .18f * (1 - gap / 40), pan); });
        }
        var copRider = police.Rider; float copGap = Mathf.Abs(copRider.Distance - travel);
        policeJumpAudio.Step(PoliceAirborne, police.Active && copRider.Down == 0, landing => { if (landing && sound && copGap < 40) sound.Suspension(true, .18f * (1 - copGap / 40)); });
    }
    /// <summary>
    /// Crest motion only runs for grounded riders with no ramp timer, using each rider's previous
    /// and current distance.
    /// </summary>
    void StepCrestJumps(float dt, float oldTravel)
    {
        playerCrest.Step(dt, oldTravel, travel, speed, race.PlayerDown == 0 && playerJump == 0);
        for (int i = 0; i < race.Rivals.Length; i++)
        {
            var rival = race.Rivals[i];
            rivalCrests[i].Step(dt, previousRivalDistances[i], rival.Distance, rival.Speed, rival.Down == 0 && !rival.Finished && rivalJump[i] == 0);
        }
        policeCrest.Step(dt, previousPoliceDistance, police.Rider.Distance, police.Rider.Speed, police.Active && police.Rider.Down == 0 && policeJump == 0);
    }
    /// <summary>
    /// Broken obstacles fall over for at most 0.2 seconds, and ramp visuals animate.
    /// </summary>
    void StepRoadSigns(float dt)
    {
        foreach (var obstacle in obstacles)
        {
            if (obstacle.Broken) obstacle.FallTime = Mathf.Min(.2f, obstacle.FallTime + dt);
            if (obstacle.RampVisual) obstacle.RampVisual.Step(dt);
        }
    }
    /// <summary>
    /// Road actors interact only with HUD art during a running race. Immovable ones crash riders;
    /// others are knocked aside and the rider hops over them.
    /// </summary>
    void StepRoadActors(float dt, float oldTravel, float oldLane)
    {
        if (!originalArt.HasHud || race.State != RashRaceState.Phase.Running) return;
        roadActors.Step(dt, travel);
        foreach (var actor in roadActors.Actors)
        {
            if (race.PlayerDown == 0 && !PlayerAirborne && speed > 1 && roadActors.Touches(actor, oldTravel, oldLane, travel, lateral))
            {
                if (actor.Immovable)
                {
                    if (race.CrashPlayer(speed))
                    {
                        speed = 0; originalArt.StopBikeAnimation(rider); if (sound) sound.Person(actor);
                    }
                }
                else { roadActors.Hit(actor, oldTravel, oldLane, travel, lateral); playerRamp = false; playerJump = RashRoadActors.JumpDuration; if (sound) sound.Person(actor); }
            }
            for (int i = 0; i < race.Rivals.Length; i++)
            {
                var rival = race.Rivals[i];
                if (rival.Down == 0 && !rival.Finished && !RivalAirborne(i) && rival.Speed > 1 && roadActors.Touches(actor, previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane))
                {
                    if (actor.Immovable) race.CrashRival(i);
                    else { roadActors.Hit(actor, previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane); rivalRamp[i] = false; rivalJump[i] = RashRoadActors.JumpDuration; }
                    // Sounds from rival and police contacts play only within 100 units of the
                    // player.
                    if (sound && Mathf.Abs(rival.Distance - travel) < 100) sound.Person(actor);
                }
            }
            var copRider = police.Rider;
            if (police.Active && copRider.Down == 0 && !PoliceAirborne && copRider.Speed > 1 && roadActors.Touches(actor, previousPoliceDistance, previousPoliceLane, copRider.Distance, copRider.Lane))
            {
                if (actor.Immovable) race.CrashAuxiliaryRider(copRider);
                else { roadActors.Hit(actor, previousPoliceDistance, previousPoliceLane, copRider.Distance, copRider.Lane); policeRamp = false; policeJump = RashRoadActors.JumpDuration; }
                if (sound && Mathf.Abs(copRider.Distance - travel) < 100) sound.Person(actor);
            }
        }
        UpdateActorVisuals();
    }
    /// <summary>
    /// Sweeps every vehicle across pedestrians. Respawned highway cars are skipped, and a hit
    /// sounds only within 80 units.
    /// </summary>
    void StepPedestrianVehicleHits()
    {
        foreach (var actor in roadActors.Actors)
        {
            if (actor.Type != RashRoadActors.Kind.Pedestrian) continue;
            foreach (var car in HighwayCars)
                if (!car.Respawned && roadActors.VehicleHit(actor, car.PreviousDistance, car.Lane, car.Distance, car.Lane, 2.09f) && sound && Mathf.Abs(actor.Distance - travel) < 80) sound.Person(actor);
            // Cross cars move across the road, so their sweep runs along the lane at a fixed
            // distance.
            foreach (var car in crossTraffic.Cars)
                if (car.Active && roadActors.VehicleHit(actor, car.Distance, car.PreviousLane, car.Distance, car.Lane, 2.09f) && sound && Mathf.Abs(actor.Distance - travel) < 80) sound.Person(actor);
        }
        UpdateActorVisuals();
    }
    /// <summary>
    /// After the finish, the player can crash into finished, upright riders ahead.
    /// </summary>
    void CheckFinishedRiderCollisions(float oldTravel, float oldLane, float impactSpeed)
    {
        if (!(race.State == RashRaceState.Phase.Finished && race.PlayerDown <= 0 && !PlayerAirborne && impactSpeed >= 1)) return;
        for (int i = 0; i < race.Rivals.Length; i++)
        {
            var rival = race.Rivals[i];
            if (!rival.Finished || rival.Down > 0) continue;
            var obstacle = new RashRoadObstacle { Distance = rival.Distance, Lane = rival.Lane, Radius = .85f };
            // The player's old position is shifted by the rival's own motion this frame, so the
            // sweep is measured relative to the moving rival.
            if (obstacle.Intersects(oldTravel - previousRivalDistances[i] + rival.Distance, oldLane - previousRivalLanes[i] + rival.Lane, travel, lateral) &&
                CrashFinish(impactSpeed, travel))
            { race.CrashFinishedRival(i); break; }
        }
    }
    /// <summary>
    /// actorModels and roadActors.Actors share indexes; missing models are skipped.
    /// </summary>
    void UpdateActorVisuals()
    {
        for (int i = 0; i < actorModels.Count; i++) if (actorModels[i])
        {
            var actor = roadActors.Actors[i];
            actorModels[i].SetActive(actor.Enabled);
            actorModels[i].transform.position = RoadPoint(actor.Distance, actor.Lane);
        }
    }
    /// <summary>
    /// Rivals holding an oil can throw it once their windup falls to 1/12 second or less; then
    /// cans, slicks and hazards advance.
    /// </summary>
    void StepOilCans(float dt)
    {
        for (int i = 0; i < race.Rivals.Length; i++)
        {
            var rival = race.Rivals[i];
            // Being down or hit marks the can as released, so an interrupted swing does not throw
            // later.
            if (rival.Down > 0 || rival.Reaction > 0) rival.OilReleased = true;
            else if (rival.Weapon == RashWeapon.OilCan && !rival.OilReleased && rival.AttackWindup <= 1f / 12)
            {
                rival.OilReleased = true;
                oilCans.Throw(i, rival.Distance, rival.Lane, rival.Speed, lateral < rival.Lane);
                if (sound && Mathf.Abs(rival.Distance - travel) < 100) sound.Play(105, .5f);
            }
        }
        int hazards = oilCans.Step(dt, race, playerHazards, PlayerAirborne, contactJumps);
        // Police touch a landed slick within 1.5 units in both distance and lane.
        if (police.Active && police.Rider.Down == 0 && !PoliceAirborne)
            foreach (var can in oilCans.Cans) if (can.Landed && Mathf.Abs(police.Rider.Distance - can.Distance) < 1.5f && Mathf.Abs(police.Rider.Lane - can.Lane) < 1.5f) police.Rider.Hazards.Touch(can.Slick, police.Rider.Lane);
        if (hazards > 0 && sound) sound.Play(106, .4f);
        UpdateOilVisuals();
    }
    /// <summary>
    /// Sprites load on first need; an image pool grows to match the can count and unused images are
    /// hidden.
    /// </summary>
    void UpdateOilVisuals()
    {
        if (oilCans.Cans.Count > 0 && !oilCanSprite)
        {
            Texture2D canTexture = Resources.Load<Texture2D>("RoadRash3/Expansion/oil_can"),
                      slickTexture = Resources.Load<Texture2D>("RoadRash3/Expansion/oil_slick");
            // Pixels-per-unit is set so the can is 0.8 world units tall and the slick 2.5 wide.
            oilCanSprite = Sprite.Create(canTexture, new Rect(0, 0, canTexture.width, canTexture.height), new Vector2(.5f, 0), canTexture.height / .8f);
            oilSlickSprite = Sprite.Create(slickTexture, new Rect(0, 0, slickTexture.width, slickTexture.height), new Vector2(.5f, .5f), slickTexture.width / 2.5f);
        }
        while (oilImages.Count < oilCans.Cans.Count)
        {
            GameObject quad = new GameObject("Thrown oil can / slick");
            quad.transform.SetParent(transform, false);
            quad.AddComponent<SpriteRenderer>();
            oilImages.Add(quad);
        }
        for (int i = 0; i < oilImages.Count; i++)
        {
            var image = oilImages[i];
            bool visible = i < oilCans.Cans.Count && originalArt && originalArt.HasHud;
            image.SetActive(visible);
            if (!visible) continue;
            var can = oilCans.Cans[i];
            image.GetComponent<SpriteRenderer>().sprite = can.Landed ? oilSlickSprite : oilCanSprite;
            image.transform.position = RoadPoint(can.Distance, can.Lane) + Vector3.up * (can.Landed ? .05f : can.Height);
            // Billboard toward the course camera; the in-flight can tumbles end over end.
            Vector3 tangent = (RoadPoint(can.Distance + 1, 0) - RoadPoint(can.Distance - 1, 0)).normalized;
            // Side is the road's up direction with respect to the tangent, so a landed slick lies
            // flat along the road.
            Vector3 side = Vector3.Cross(tangent, Vector3.Cross(Vector3.up, tangent)).normalized;
            image.transform.rotation = can.Landed ? Quaternion.LookRotation(-side, tangent) :
                Quaternion.Euler(0, roadCamera.transform.eulerAngles.y, Mathf.Sin(can.Age * 18) * 30);
            // Landed slicks are stretched 3.2 along the road.
            image.transform.localScale = can.Landed ? new Vector3(1, 3.2f, 1) : Vector3.one;
        }
    }
    /// <summary>
    /// A grounded, moving player who reaches a downed rider or police rider hops over them, and
    /// running over the feet also counts as a run-over.
    /// </summary>
    void StepFallenRiderContacts(float oldTravel, float oldLane)
    {
        if (race.State != RashRaceState.Phase.Running || race.PlayerDown > 0 || PlayerAirborne || speed < 1) return;
        // The extra final index stands for the police rider, or null when police are inactive.
        for (int i = 0; i < race.Rivals.Length + 1; i++)
        {
            var rival = i < race.Rivals.Length ? race.Rivals[i] : police.Active ? police.Rider : null;
            if (rival == null || rival.Down <= 0) continue;
            var feet = i < race.Rivals.Length ? previousRivalFeet[i] : previousPoliceFeet;
            // A thrown rider exists but is high enough to miss the player's grounded hitbox.
            bool runOver = rival.RecoveryState != RashRaceState.Recovery.Thrown || rival.RecoveryPhaseTime >= .5f;
            // A zero-position obstacle tested against player positions taken relative to the
            // rider's feet checks the feet as a moving target.
            bool feetHit = runOver && new RashRoadObstacle { Radius = .55f }.Intersects(
                oldTravel - feet.y, oldLane - feet.x, travel - rival.FootPosition.y, lateral - rival.FootPosition.x);
            bool bodyHit = new RashRoadObstacle { Distance = rival.BikePosition.y, Lane = rival.BikePosition.x, Radius = .8f }.Intersects(oldTravel, oldLane, travel, lateral);
            // Only the first contact per frame is handled.
            if (feetHit || bodyHit) { playerRamp = false; playerJump = RashRoadActors.JumpDuration; if (feetHit) race.RunOverRider(rival); break; }
        }
    }
    /// <summary>
    /// Resolves car-to-car contacts for traffic and police vehicles, and plays one impact sound
    /// when any occurred.
    /// </summary>
    void ResolveVehicleContacts()
    {
        int struck = RashVehicleContacts.Resolve(traffic, crossTraffic, travel);
        struck += policeVehicles.ResolveTraffic(traffic, crossTraffic, travel);
        if (struck > 0 && sound) sound.Play(70, .7f);
    }
    /// <summary>
    /// Moves traffic, checks the helicopter, resolves vehicle contacts, then sweeps every rider
    /// against highway cars and then cross cars.
    /// </summary>
    void StepTraffic(float dt, float oldTravel, float oldLane)
    {
        if (race.State != RashRaceState.Phase.Running) return;
        traffic.Step(dt, travel);
        crossTraffic.Step(dt, travel, speed);
        policeVehicles.Step(dt, race, speed, garage.Stats.MaxSpeed);
        StepHelicopterContact(oldTravel, oldLane);
        ResolveVehicleContacts();
        foreach (var car in HighwayCars)
        {
            if (police.Active && police.Rider.Down == 0 && !PoliceAirborne && police.Rider.CrashGrace == 0 && RashTraffic.HitTime(car, previousPoliceDistance, previousPoliceLane, police.Rider.Distance, police.Rider.Lane, out float copHit))
            {
                // The police rider is moved back to the contact point before the crash.
                police.Rider.Distance = Mathf.Lerp(previousPoliceDistance, police.Rider.Distance, copHit);
                police.Rider.Lane = Mathf.Lerp(previousPoliceLane, police.Rider.Lane, copHit);
                police.CrashVehicle(race, RashCrashFlight.Highway(car, police.Rider.Speed, previousPoliceDistance, previousPoliceLane, police.Rider.Distance, police.Rider.Lane, copHit),
                    RashCrashFlight.HighwayFront(car, previousPoliceLane, police.Rider.Distance, copHit));
            }
            // Highway impacts crash at the speed difference, at the interpolated contact point.
            if (race.PlayerDown == 0 && !PlayerAirborne && RashTraffic.HitTime(car, oldTravel, oldLane, travel, lateral, out float hit) && race.CrashPlayer(Mathf.Abs(speed - car.Speed), Mathf.Lerp(oldTravel, travel, hit), Mathf.Lerp(oldLane, lateral, hit), RashCrashFlight.Highway(car, speed, oldTravel, oldLane, Mathf.Lerp(oldTravel, travel, hit), Mathf.Lerp(oldLane, lateral, hit), hit)))
            {
                travel = race.PlayerDistance;
                lateral = race.PlayerLane; speed = 0; lastAttack = "HIT A CAR!";
                attackFeedbackTime = 1.5f; originalArt.StopBikeAnimation(rider);
            }
            for (int i = 0; i < race.Rivals.Length; i++)
            {
                var rival = race.Rivals[i];
                if (rival.Down == 0 && !RivalAirborne(i) && !rival.Finished && RashTraffic.HitTime(car, previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane, out float rivalHit))
                    race.CrashRival(i, Mathf.Lerp(previousRivalDistances[i], rival.Distance, rivalHit), Mathf.Lerp(previousRivalLanes[i], rival.Lane, rivalHit), RashCrashFlight.Highway(car, rival.Speed, previousRivalDistances[i], previousRivalLanes[i], Mathf.Lerp(previousRivalDistances[i], rival.Distance, rivalHit), Mathf.Lerp(previousRivalLanes[i], rival.Lane, rivalHit), rivalHit));
            }
        }
        UpdateTrafficVisuals();
        foreach (var car in crossTraffic.Cars)
        {
            if (police.Active && police.Rider.Down == 0 && !PoliceAirborne && police.Rider.CrashGrace == 0 && RashCrossTraffic.HitTime(car, previousPoliceDistance, previousPoliceLane, police.Rider.Distance, police.Rider.Lane, out float copHit))
            {
                police.Rider.Distance = Mathf.Lerp(previousPoliceDistance, police.Rider.Distance, copHit);
                police.Rider.Lane = Mathf.Lerp(previousPoliceLane, police.Rider.Lane, copHit);
                police.CrashVehicle(race, RashCrashFlight.OverRoof(police.Rider.Speed), RashCrashFlight.CrossingFront(car, police.Rider.Lane, copHit));
            }
            // Cross street impacts combine the bike's speed with 12 and throw the rider over the
            // roof.
            if (race.PlayerDown == 0 && !PlayerAirborne && RashCrossTraffic.HitTime(car, oldTravel, oldLane, travel, lateral, out float hit) && race.CrashPlayer(Mathf.Sqrt(speed * speed + 144), Mathf.Lerp(oldTravel, travel, hit), Mathf.Lerp(oldLane, lateral, hit), RashCrashFlight.OverRoof(speed)))
            {
                travel = race.PlayerDistance;
                lateral = race.PlayerLane; speed = 0; originalArt.StopBikeAnimation(rider);
            }
            for (int i = 0; i < race.Rivals.Length; i++)
            {
                var rival = race.Rivals[i];
                if (rival.Down == 0 && !RivalAirborne(i) && !rival.Finished && RashCrossTraffic.HitTime(car, previousRivalDistances[i], previousRivalLanes[i], rival.Distance, rival.Lane, out float rivalHit))
                    race.CrashRival(i, Mathf.Lerp(previousRivalDistances[i], rival.Distance, rivalHit), Mathf.Lerp(previousRivalLanes[i], rival.Lane, rivalHit), RashCrashFlight.OverRoof(rival.Speed));
            }
        }
        UpdateCrossTrafficVisuals();
    }
    void UpdateCrossTrafficVisuals()
    {
        for (int i = 0; i < crossTrafficModels.Count; i++)
        {
            var car = crossTraffic.Cars[i]; var model = crossTrafficModels[i];
            var visual = model.GetComponentInChildren<RashTrafficVisual>(true);
            visual.SetNativeType(car.NativeType, trackIndex);
            visual.SetPaint(car.Paint);
            model.gameObject.SetActive(car.Active);
            model.position = RoadPoint(car.Distance, car.Lane);
            model.rotation = Quaternion.Euler(0, RashCourse.Heading(car.Distance) + car.Direction * 90, 0);
        }
    }

    /// <summary>
    /// A striking helicopter crashes any grounded rider it sweeps, the player at no less than 35,
    /// and bounces back if it hit anyone.
    /// </summary>
    void StepHelicopterContact(float oldTravel, float oldLane)
    {
        if (!policeVehicles.Striking) return;
        RashTraffic.Car helicopter = policeVehicles.Car;
        bool struck = false;
        if (race.PlayerDown == 0 && !PlayerAirborne && RashTraffic.HitTime(helicopter, oldTravel, oldLane, travel, lateral, out float hit) &&
            race.CrashPlayer(Mathf.Max(35, speed), Mathf.Lerp(oldTravel, travel, hit), Mathf.Lerp(oldLane, lateral, hit), RashCrashFlight.OverRoof(speed)))
        {
            travel = race.PlayerDistance;
            lateral = race.PlayerLane; speed = 0; originalArt.StopBikeAnimation(rider); struck = true;
        }
        for (int i = 0; i < race.Rivals.Length; i++)
        {
            var rival = race.Rivals[i];
            if (rival.Down != 0 || rival.Finished || RivalAirborne(i) || !RashTraffic.HitTime(helicopter, previousRivalDistances[i], previousRivalLanes[i],
                rival.Distance, rival.Lane, out float rivalHit)) continue;
            race.CrashRival(i, Mathf.Lerp(previousRivalDistances[i], rival.Distance, rivalHit), Mathf.Lerp(previousRivalLanes[i], rival.Lane, rivalHit), RashCrashFlight.OverRoof(rival.Speed));
            struck = true;
        }
        if (police.Active && police.Rider.Down == 0 && !PoliceAirborne && RashTraffic.HitTime(helicopter, previousPoliceDistance, previousPoliceLane, police.Rider.Distance, police.Rider.Lane, out float copHit))
        { race.CrashAuxiliaryRider(police.Rider, RashCrashFlight.OverRoof(police.Rider.Speed)); struck = true; }
        if (struck) policeVehicles.Rebound();
    }
    Transform policeVehicleRoot;
    /// <summary>
    /// Builds the police vehicle visual on first use; the cube fallback shows only without HUD art.
    /// </summary>
    void UpdatePoliceVehicleVisuals()
    {
        if (!policeVehicleRoot)
        {
            policeVehicleRoot = new GameObject("Original police car / helicopter").transform;
            policeVehicleRoot.SetParent(transform, false);
            GameObject image = new GameObject("Original police vehicle art");
            image.transform.SetParent(policeVehicleRoot, false);
            image.AddComponent<SpriteRenderer>().sortingOrder = 1;
            policeVehicleVisual = image.AddComponent<RashPoliceVehicleVisual>();
            policeVehicleVisual.Initialize(policeVehicleRoot);
            policeVehicleFallback = new GameObject("Police vehicle fallback").transform;
            policeVehicleFallback.SetParent(policeVehicleRoot, false);
            Part(policeVehicleFallback, "Police body", PrimitiveType.Cube, new Vector3(0, 1, 0), new Vector3(4.18f, 2, 8.36f), Material(Color.white));
            Part(policeVehicleFallback, "Police light bar", PrimitiveType.Cube, new Vector3(0, 2.2f, 0), new Vector3(2, .4f, .7f), Material(Color.blue));
        }
        policeVehicleRoot.gameObject.SetActive(policeVehicles.Active);
        if (!policeVehicles.Active) return;
        RashTraffic.Car car = policeVehicles.Car;
        policeVehicleVisual.SetType(policeVehicles.Type, trackIndex);
        policeVehicleRoot.position = RoadPoint(car.Distance, car.Lane) + Vector3.up * policeVehicles.Height;
        policeVehicleRoot.rotation = Quaternion.Euler(0, RashCourse.Heading(car.Distance) + (car.FacingSpeed < 0 ? 180 : 0), 0);
        // The procedural cube is a no-art fallback.
        policeVehicleFallback.gameObject.SetActive(!originalArt.HasHud);
        policeVehicleVisual.Step(Time.deltaTime, originalArt.HasHud);
    }
    RashPoliceVehicleVisual policeVehicleVisual;
    Transform policeVehicleFallback;
    /// <summary>
    /// Updates the police vehicle, then poses each highway car model, flipped 180 degrees when it
    /// drives backward.
    /// </summary>
    void UpdateTrafficVisuals()
    {
        UpdatePoliceVehicleVisuals();
        for (int i = 0; i < trafficModels.Count; i++)
        {
            var car = traffic.Cars[i];
            var model = trafficModels[i];
            var visual = model.GetComponentInChildren<RashTrafficVisual>(true);
            visual.SetNativeType(car.NativeType, trackIndex);
            visual.SetPaint(car.Paint);
            model.position = RoadPoint(car.Distance, car.Lane);
            float heading = RashCourse.Heading(car.Distance);
            model.rotation = Quaternion.Euler(0, heading + (car.FacingSpeed < 0 ? 180 : 0), 0);
        }
    }
    /// <summary>
    /// Returns everything for a fresh race on the current track: police, vehicles, hazards, jumps,
    /// attacks, pause state and visuals.
    /// </summary>
    void ResetRace()
    {
        // The course is reselected and rebuilt first if the track or level changed.
        if (RashCourse.CountryIndex != trackIndex || RashCourse.Level != level) ApplyTrackTheme();
        if (finishScene) finishScene.Clear();
        finishDelay = 0; finishRecorded = false; raceTrackIndex = trackIndex; nextRaceIndex = trackIndex;
        police.ConfigureCoursePatrol(trackIndex, RashCourse.FinishDistance);
        police.SetStageLevel(level); police.Reset(); police.Rider.Name = RashCampaignRules.Get(level).police.name; policeFallsSeen = 0;
        policeVehicles.Reset(trackIndex, level, RashCourse.UnitsPerNative, RashCourse.Data.nativeStart);
        oilCans.Reset(); UpdateOilVisuals();
        haptics.Stop(); hapticFalls = hapticBumps = 0;
        // A new race id marks this race for garage settlement; travel restarts at the start line
        // distance 18.
        speed = 0; travel = 18; lateral = 0; hits = misses = 0; raceId = System.Guid.NewGuid().ToString("N");
        nitro.Reset(garage.Stats.Nitro);
        playerHornCooldown = 0;
        controllerLights.Reset(0);
        exitPrompt.Close();
        if (race != null) { race.SetStageLevel(level); race.BikeCrashDamageScale = garage.CrashDamageScale; race.LifetimeStats = playerProfile.stats; }
        traffic.Reset(); trafficHorns.Reset(); UpdateTrafficVisuals();
        crossTraffic.Reset(); UpdateCrossTrafficVisuals();
        playerRamp = policeRamp = false; System.Array.Clear(rivalRamp, 0, rivalRamp.Length);
        foreach (var obstacle in obstacles) if (obstacle.RampVisual) obstacle.RampVisual.ResetPose();
        roadActors.Reset(); UpdateActorVisuals();
        playerJump = policeJump = lean = turnHold = lastSteer = 0;
        playerHazards.Reset();
        foreach (var obstacle in obstacles) { obstacle.Broken = false; obstacle.FallTime = 0; }
        playerCrest.Reset(); policeCrest.Reset(); foreach (var crest in rivalCrests) crest.Reset();
        playerJumpAudio.Reset(); policeJumpAudio.Reset();
        foreach (var jumpAudio in rivalJumpAudio) jumpAudio.Reset();
        System.Array.Clear(rivalJump, 0, rivalJump.Length);
        if (tireSmoke) tireSmoke.ResetPuffs();
        elapsed = 0; goBanner = 0; paused = pauseControls = pauseOverlayHidden = false; pauseIndex = 0; weaponPreparing = false; readyAttackKind = 0; weaponNoticeTime = 0;
        pendingAttack = null; impactDelay = attackTime = 0; weaponEventSeen = 0;
        attackFeedbackTime = 0;
        lastAttack = "";
        launchWheelie = false; wheelieAmount = 0;
        if (originalArt) originalArt.SetLaunchWheelie(0);
        if (originalArt) originalArt.ResetRiderAnimation();
        if (rider && roadCamera)
        {
            rider.position = RoadPoint(travel, lateral);
            rider.rotation = Quaternion.Euler(0, RashCourse.Heading(travel), 0);
            UpdateChaseCamera();
        }
        UpdateOpponentVisuals(); UpdatePoliceVisuals();
        if (originalArt && rider) originalArt.SetBikeHitFlash(rider, 0f);
        if (originalArt && rider) originalArt.SetBikeDown(rider, false, 0f);
        if (originalArt && rider) originalArt.SetBikeWeapon(rider, RashWeapon.None);
        if (recoveryVisual) recoveryVisual.Present(race);
        if (sound) sound.ResetEffects(race);
    }
    /// <summary>
    /// Scales font size by the smaller of width / 1000 and height / 660 with a minimum of 11. At
    /// 800 by 600 that is 0.8, so 42 becomes 34.
    /// </summary>
    GUIStyle RetroStyle(int size, Color col, bool bold = true)
    {
        return new GUIStyle(GUI.skin.label)
        {
            fontSize = Mathf.Max(11, Mathf.RoundToInt(
                size * Mathf.Min(Screen.width / 1000f, Screen.height / 660f))),
            fontStyle = bold ? FontStyle.Bold : FontStyle.Normal,
            normal = { textColor = col },
            alignment = TextAnchor.MiddleCenter
        };
    }
    /// <summary>
    /// Draws a solid color rectangle and restores the previous GUI color.
    /// </summary>
    void Panel(Rect r, Color c)
    {
        Color old = GUI.color; GUI.color = c; GUI.DrawTexture(r, Texture2D.whiteTexture); GUI.color = old;
    }
    void RetroText(Rect r, string value, int size, Color color)
    {
        GUI.Label(r, value, RetroStyle(size, color, true));
    }
    /// <summary>
    /// All interface drawing happens inside the display viewport group; the filter is drawn over
    /// the whole viewport afterwards.
    /// </summary>
    void OnGUI()
    {
        RashDisplay.ConsumeGuiShortcut(Event.current);
        if (!worldReady) return;
        Rect viewport = RashDisplay.Viewport(Screen.width, Screen.height);
        GUI.BeginGroup(viewport);
        try { DrawInterface(viewport.width, viewport.height); }
        finally { GUI.EndGroup(); }
        if (displayFilter != null) displayFilter.Draw(viewport);
    }
    /// <summary>
    /// Draws controller setup, finish scenes, race HUD or a menu bitmap, in that priority.
    /// </summary>
    void DrawInterface(float sw, float sh)
    {
        if (controls.SetupActive)
        {
            if (menuGraphics == null) menuGraphics = new RashMenuGraphics();
            Panel(new Rect(0, 0, sw, sh), Color.black);
            GUI.DrawTexture(RashMenuGraphics.Destination(sw, sh), menuGraphics.ControllerSetup(
                controls.SetupPhase, controls.SetupPrompt, controls.DeviceName, controls.SetupSteps, controls.SetupMessage));
            return;
        }
        if (screen == GameScreen.FinishScene || screen == GameScreen.LevelClearScene)
        {
            finishScene.Draw(sw, sh, controls.Prompts.Continue);
            if (pauseControls) DrawPauseMenu(sw, sh);
            return;
        }
        if (screen == GameScreen.Racing || screen == GameScreen.FinishRollout)
        {
            float hudTop = sh * .74f;
            // The HUD targets the nearest rival, replaced by the police rider when it is closer.
            int closest = race.ClosestRival(lateral);
            RashRaceState.Rival next = closest < 0 ? null : race.Rivals[closest];
            if (police.Active && (next == null || new Vector2(police.Rider.Distance - travel, police.Rider.Lane - lateral).sqrMagnitude < new Vector2(next.Distance - travel, next.Lane - lateral).sqrMagnitude)) next = police.Rider;
            if (originalArt.HasHud)
            {
                // Progress is travel from the start line divided by 1609.344, the metres in a
                // mile, so world units are read as metres.
                originalArt.DrawHud(sw, sh, speed, elapsed, race.Place, race.PlayerHealth, race.BikeHealth, (travel - 18) / 1609.344f, next, garage.Stats.Nitro > 0 ? nitro.Charges : -1, nitro.Remaining > 0, playerProfile.name, garage.Stats.MaxSpeed * (nitro.Remaining > 0 ? 1.125f : 1));
            }
            else
            {
                Panel(new Rect(0, hudTop, sw, sh - hudTop), new Color(.02f, .13f, .14f, .97f));
                Panel(new Rect(sw * .27f, hudTop + 5, sw * .46f, sh - hudTop - 14), new Color(.04f, .22f, .23f, 1));
                Panel(new Rect(sw * .395f, hudTop + 16, sw * .21f, sh * .16f), new Color(.01f, .03f, .03f, 1));
                // Shows MPH as speed times 2.1.
                RetroText(new Rect(sw * .405f, hudTop + 20, sw * .19f, sh * .065f), string.Format("{0:000}", Mathf.RoundToInt(speed * 2.1f)), 42, Color.green);
                RetroText(new Rect(sw * .41f, hudTop + sh * .105f, sw * .18f, sh * .04f), "MPH", 18, Color.white);
                RetroText(new Rect(sw * .015f, hudTop + 10, sw * .3f, sh * .09f), playerProfile.name, 25, Color.white);
                RetroText(new Rect(sw * .7f, hudTop + 10, sw * .28f, sh * .09f), next == null ? "--" : next.Name, 24, Color.white);
                RetroText(new Rect(sw * .32f, hudTop + 10, sw * .12f, sh * .06f), race.Place.ToString(), 26, Color.white);
                RetroText(new Rect(sw * .32f, hudTop + sh * .07f, sw * .12f, sh * .05f), "PLACE", 16, Color.white);
                RetroText(new Rect(sw * .73f, hudTop + sh * .1f, sw * .2f, sh * .05f), next == null ? "--" : string.Format("DAMAGE {0:0}%", 100 - next.Health), 16, Color.yellow);
                RetroText(new Rect(sw * .015f, hudTop + sh * .15f, sw * .25f, sh * .04f), string.Format("DAMAGE {0:0}%", 100 - race.PlayerHealth), 14, Color.yellow);
                // Formats time from tenths of a second: 75.34 seconds gives 753 tenths, 1 minute
                // and 153 tenths, shown as 01:15.3.
                RetroText(new Rect(sw * .015f, hudTop + sh * .1f, sw * .25f, sh * .045f), string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00}:{1:00.0}", Mathf.RoundToInt(elapsed * 10) / 600, Mathf.RoundToInt(elapsed * 10) % 600 / 10f), 18, Color.green);
            }
            if (!originalArt.HasHud) RetroText(new Rect(sw * .02f, sh * .01f, sw * .55f, sh * .055f), string.Format("{0} / 16    {1:0.00} MI TO FINISH", race.Place, race.MilesRemaining), 17, Color.white);

            Texture2D countdown = RaceStartSprite();
            if (countdown)
            {
                // Countdown art scales in whole steps, 4 at a 796 wide viewport: a width of 1592
                // gives 8.
                float scale = Mathf.Max(1, Mathf.Round(sw / 796f * 4));
                GUI.DrawTexture(new Rect((sw - countdown.width * scale) * .5f, sh * .29f - countdown.height * scale * .5f,
                    countdown.width * scale, countdown.height * scale), countdown);
            }
            else if (race.PlayerStun > 0) RetroText(new Rect(sw * .2f, sh * .24f, sw * .6f, sh * .16f), string.Format("STUNNED  {0:0.0}", race.PlayerStun), 28, Color.cyan);
            Texture2D status = FinishStatusBanner();
            // The banner scales to a 320-pixel design width, and its top is placed at 100/448 of
            // the viewport height.
            if (status) { float scale = sw / 320f; GUI.DrawTexture(new Rect((sw - status.width * scale) * .5f, sh * (304f / 448) * (100f / 304), status.width * scale, status.height * scale), status); }
            if (attract.Active)
            {
                if (menuGraphics == null) menuGraphics = new RashMenuGraphics();
                GUI.DrawTexture(new Rect(0, 0, sw, sh), menuGraphics.AttractLabel());
            }
            else if (assignment.Running)
            {
                if (menuGraphics == null) menuGraphics = new RashMenuGraphics();
                GUI.DrawTexture(new Rect(0, 0, sw, sh), menuGraphics.AssignmentLabel(assignment));
            }
            if (weaponNoticeTime > 0 && weaponNotice != null && !paused)
                GUI.DrawTexture(RashWeaponNotice.Bounds(sw, sh), weaponNotice.Texture);
            if (paused || pauseControls) DrawPauseMenu(sw, sh);
            if (!originalArt.HasHud) RetroText(new Rect(0, sh - 25, sw, 22), "A BRAKE  S ACCELERATE  D ATTACK  ENTER PAUSE  ESC MENU", 13, Color.white);
            return;
        }
        if (menuGraphics == null) menuGraphics = new RashMenuGraphics();
        menuGraphics.SetPrompts(controls.Prompts);
        Texture2D screenBitmap;
        if (screen == GameScreen.Opening)
            screenBitmap = menuGraphics.Opening(OpeningHasContinue, openingIndex, openingMessage,
                titleIntro ? titleIntro.CurrentFrame : null,
                !titleIntro || titleIntro.MenuReady);
        else if (screen == GameScreen.MainMenu && exitPrompt.Visible) screenBitmap = menuGraphics.ExitConfirmation(exitPrompt.Yes);
        else if (screen == GameScreen.MainMenu) screenBitmap = menuGraphics.Main(tracks[trackIndex], level, cash, menuIndex, menuItems, -1, playerProfile.name, true, campaign.WorldTourComplete,
            assignment.State.phase == RashSecondChance.Phase.Ready ? assignment.State.targetName : "");
        else if (screen == GameScreen.MissionOffer || screen == GameScreen.MissionDebrief) screenBitmap = menuGraphics.SecondChance(assignment, assignmentYes, cash);
        else if (screen == GameScreen.TrackSelect) screenBitmap = menuGraphics.Track(tracks, trackIndex, level, campaign, -1);
        else if (screen == GameScreen.BikeShop) screenBitmap = menuGraphics.Shop(garage, shopMenu, playerProfile.name);
        else if (screen == GameScreen.Results) screenBitmap = menuGraphics.Results(race, tracks[raceTrackIndex], elapsed, campaign.AdviserGrudge, level, garage.LastReceipt);
        else screenBitmap = menuGraphics.Options(optionsMenu, playerProfile, garage, inventory, manualSave.Length > 0);
        Panel(new Rect(0, 0, sw, sh), Color.black);
        GUI.DrawTexture(RashMenuGraphics.Destination(sw, sh), screenBitmap);
        if (screen == GameScreen.Opening)
        {
            // Invisible buttons over the opening items select and activate with the mouse once the
            // intro is done.
            if (!titleIntro || titleIntro.MenuReady)
                for (int i = 0; i < (OpeningHasContinue ? 2 : 1); i++)
                    if (GUI.Button(RashMenuGraphics.OpeningHitRect(i, OpeningHasContinue, RashMenuGraphics.Destination(sw, sh)), GUIContent.none, GUIStyle.none)) { openingIndex = i; ActivateOpening(); }
        }
        if (pauseControls) DrawPauseMenu(sw, sh);
    }
    /// <summary>
    /// Draws the controls screen or the dimmed pause menu unless hidden; clicks on item rects act
    /// like selecting them.
    /// </summary>
    void DrawPauseMenu(float width, float height)
    {
        if (pauseOverlayHidden) return;
        if (pauseControls)
        {
            if (controlsScreen == null) controlsScreen = new RashControlsScreen();
            GUI.DrawTexture(RashControlsScreen.Destination(width, height), controlsScreen.Build(controls));
            return;
        }
        if (pauseGraphics == null) pauseGraphics = new RashMenuGraphics();
        pauseGraphics.SetPrompts(controls.Prompts);
        Panel(new Rect(0, 0, width, height), new Color(0, 0, 0, .65f));
        Rect destination = RashMenuGraphics.Destination(width, height);
        GUI.DrawTexture(destination, pauseGraphics.Pause(pauseIndex, pauseControls, pauseItems));
        for (int i = 0; i < pauseItems.Length; i++)
            if (GUI.Button(RashMenuGraphics.PauseHitRect(i, destination), GUIContent.none, GUIStyle.none))
                ActivatePauseChoice(i);
    }
    /// <summary>
    /// Losing focus or pausing the app releases rumble and blocks haptics until it returns.
    /// </summary>
    void OnApplicationFocus(bool hasFocus) { controllerFocused = hasFocus; if (!hasFocus) haptics.Release(); }
    void OnApplicationPause(bool pauseStatus) { controllerSuspended = pauseStatus; if (pauseStatus) haptics.Release(); }
    void OnDisable() => haptics.Release();
    /// <summary>
    /// Saves, releases rumble and disposes owned textures, sprites and graphics, then restores
    /// frame pacing.
    /// </summary>
    void OnDestroy()
    {
        PersistPlayer(); haptics.Release();
        if (oilCanSprite) Destroy(oilCanSprite);
        if (oilSlickSprite) Destroy(oilSlickSprite);
        if (menuGraphics != null) menuGraphics.Dispose();
        if (pauseGraphics != null) pauseGraphics.Dispose();
        controlsScreen?.Dispose();
        weaponNotice?.Dispose();
        displayFilter?.Dispose();
        if (ownsFrameRate)
        {
            QualitySettings.vSyncCount = previousVSyncCount;
            Application.targetFrameRate = previousTargetFrameRate;
        }
        if (lowRes != null) { lowRes.Release(); Destroy(lowRes); }
        if (rearView != null) { rearView.Release(); Destroy(rearView); }
        if (rightRearView != null) { rightRearView.Release(); Destroy(rightRearView); }
    }

    /// <summary>
    /// Snapshot of menu, race and player state taken when the demo begins and applied by
    /// EndAttract.
    /// </summary>
    sealed class DemoBookmark
    {
        public GameScreen screen;
        public int country, level, menu, opening, cash, raceCountry, next;
        public float elapsed, speed, travel, lateral;
        public bool recorded;
        public string raceId;
        public RashRaceState race;
        public RashInventory inventory;
        public RashGarage garage;
        public RashPlayerProfile profile;
        public UnityEngine.Random.State random;
    }

    /// <summary>
    /// Screens routed by Update and drawn by DrawInterface; MainMenu is the default value.
    /// </summary>
    enum GameScreen
    {
        MainMenu,
        TrackSelect,
        BikeShop,
        Options,
        Racing,
        Results,
        FinishRollout,
        FinishScene,
        Opening,
        LevelClearScene,
        MissionOffer,
        MissionDebrief
    }
}
