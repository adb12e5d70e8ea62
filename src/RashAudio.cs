using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// All sound: music per country, menu clicks, effects, voices, horns, sirens and rotor, played on
/// AudioSources of this object. Effects are RoadRash3/Sound/fx_&lt;id&gt; and music is
/// RoadRash3/Music/title or track_&lt;musicSequence&gt;; a missing clip is silent. Music is left alone
/// by StopActions, so it keeps playing in the menus.
/// </summary>
public sealed class RashAudio : MonoBehaviour
{
    // Effect ids besides the ones callers pass (125 click, 126 purchase, 107 nitro, 124 fanfare,
    // 105 oil can, 106 slick, 70 to 72 falls and crashes, 29 and 30 the bull).
    const int HitBase = 60; // 60 + (int)weapon: a blow with that weapon, 60 bare hands
    const int CrashBase = 70, MaleVoice = 73, FemaleVoice = 74;
    const int PlayerHornSound = 108, TrafficHornSound = 109, SirenSound = 110, RotorSound = 111, CarSirenSound = 112;
    const int SkidSound = 113, LandSound = 114, TakeOffSound = 115;
    const float MusicVolume = .6f;
    sealed class Horn { public AudioSource source; public float distance, lane; }
    readonly Dictionary<string, AudioClip> clips = new Dictionary<string, AudioClip>();
    readonly AudioSource[] effects = new AudioSource[8];
    readonly Horn[] horns = new Horn[3];
    AudioSource music, skid, siren, rotor, carSiren;
    int country, nextEffect, personCycle, playerFalls;
    int[] rivalFalls = new int[0];
    string playing;
    float musicMultiplier = 1;

    public void Initialize(Camera listenerCamera)
    {
        if (music) return;
        if (listenerCamera && !listenerCamera.GetComponent<AudioListener>()) listenerCamera.gameObject.AddComponent<AudioListener>();
        music = Source(true);
        for (int i = 0; i < effects.Length; i++) effects[i] = Source(false);
        for (int i = 0; i < horns.Length; i++) horns[i] = new Horn { source = Source(false) };
        skid = Source(true); siren = Source(true); rotor = Source(true); carSiren = Source(true);
    }
    AudioSource Source(bool loop)
    {
        AudioSource source = gameObject.AddComponent<AudioSource>();
        source.playOnAwake = false; source.loop = loop;
        return source;
    }
    AudioClip Clip(string path)
    {
        if (!clips.TryGetValue(path, out AudioClip clip)) clips[path] = clip = Resources.Load<AudioClip>("RoadRash3/" + path);
        return clip;
    }
    AudioClip Effect(int id) => Clip("Sound/fx_" + id);
    /// <summary>Re-baselines the fall counters, so a reset never replays old crashes.</summary>
    public void ResetEffects(RashRaceState race)
    {
        StopActions();
        playerFalls = race != null ? race.PlayerFalls : 0;
        rivalFalls = new int[race != null ? race.Rivals.Length : 0];
        for (int i = 0; i < rivalFalls.Length; i++) rivalFalls[i] = race.Rivals[i].Falls;
    }
    public void SetCountry(int trackIndex) => country = trackIndex;
    /// <summary>Called every frame: switches only when the wanted piece changes, or on restart.</summary>
    public void PlayMusic(bool raceMusic, bool restart = false)
    {
        if (!music) return;
        string wanted = raceMusic ? "Music/track_" + RashCountryCatalog.Get(country).musicSequence : "Music/title";
        if (wanted == playing && !restart) return;
        playing = wanted;
        music.Stop();
        music.clip = Clip(wanted);
        music.volume = MusicVolume * musicMultiplier;
        if (music.clip) music.Play();
    }
    public void SetMusicMultiplier(float multiplier)
    {
        musicMultiplier = Mathf.Max(0, multiplier);
        if (music) music.volume = MusicVolume * musicMultiplier;
    }
    /// <summary>Stops effects, loops and horns, but not the music.</summary>
    public void StopActions()
    {
        foreach (AudioSource source in effects) if (source) source.Stop();
        foreach (Horn horn in horns) if (horn != null && horn.source) horn.source.Stop();
        foreach (AudioSource source in new[] { skid, siren, rotor, carSiren }) if (source) source.Stop();
    }
    /// <summary>Plays on a free effect voice, or on the oldest one when all are busy.</summary>
    public void Play(int soundId, float volume, float pan = 0f)
    {
        AudioClip clip = Effect(soundId);
        if (!clip || !music) return;
        AudioSource source = null;
        foreach (AudioSource s in effects) if (!s.isPlaying) { source = s; break; }
        if (!source) { source = effects[nextEffect]; nextEffect = (nextEffect + 1) % effects.Length; }
        source.Stop();
        source.clip = clip;
        source.volume = Mathf.Clamp01(volume);
        source.panStereo = Mathf.Clamp(pan, -1, 1);
        source.Play();
    }
    public void PlayerHorn() => Play(PlayerHornSound, .8f);
    public void CombatHit(RashWeapon weapon, float pan, bool femaleVoice)
    {
        Play(HitBase + (int)weapon, .9f, pan);
        Play(femaleVoice ? FemaleVoice : MaleVoice, .7f, pan);
    }
    public void Hit(RashWeapon weapon) => Play(HitBase + (int)weapon, .8f);
    /// <summary>An actor with several sounds takes them in turn.</summary>
    public void Person(RashRoadActors.Actor actor)
    {
        if (actor == null) return;
        int[] ids = actor.NativeSounds;
        int id = ids != null && ids.Length > 0 ? ids[personCycle++ % ids.Length] : actor.NativeSound;
        if (id >= 0) Play(id, .7f);
    }
    public void RiderVoice(bool female, float volume) => Play(female ? FemaleVoice : MaleVoice, volume);
    /// <summary>
    /// The skid loop follows the smoke condition. New falls of the player and of rivals within 100
    /// units play a crash (70 to 72 by fall count) and the rider's voice, fading with distance.
    /// </summary>
    public void Race(RashRaceState race, bool skidding, bool flag)
    {
        if (race == null) return;
        if (rivalFalls.Length != race.Rivals.Length) ResetEffects(race);
        Loop(skid, SkidSound, skidding, .5f, 0);
        if (race.PlayerFalls > playerFalls) { Play(CrashBase + race.PlayerFalls % 3, 1); RiderVoice(false, .8f); }
        playerFalls = race.PlayerFalls;
        for (int i = 0; i < race.Rivals.Length; i++)
        {
            RashRaceState.Rival rival = race.Rivals[i];
            float gap = Mathf.Abs(rival.Distance - race.PlayerDistance);
            if (rival.Falls > rivalFalls[i] && gap < 100)
            {
                float volume = 1 - gap / 100, pan = Mathf.Clamp((rival.Lane - race.PlayerLane) / 10f, -.7f, .7f);
                Play(CrashBase + rival.Falls % 3, volume, pan);
                Play(RashCombat.FemaleVoice(rival.Name) ? FemaleVoice : MaleVoice, .65f * volume, pan);
            }
            rivalFalls[i] = rival.Falls;
        }
    }
    /// <summary>The siren sounds while the police rider chases and is up, fading out by 150 units.</summary>
    public void Police(RashPolice police, RashRaceState race, bool flag)
    {
        if (police == null || race == null) return;
        RashRaceState.Rival rider = police.Rider;
        float gap = Mathf.Abs(rider.Distance - race.PlayerDistance);
        Loop(siren, SirenSound, police.Active && police.Chasing && rider.Down == 0 && gap < 150, .5f * (1 - gap / 150), (rider.Lane - race.PlayerLane) / 10f);
    }
    /// <summary>Rotor for the helicopter, siren for the pursuing police car, fading out by 200 units.</summary>
    public void SpecialPolice(RashPoliceVehicles vehicles, RashRaceState race, bool flag)
    {
        if (vehicles == null || race == null) return;
        bool active = vehicles.Active && vehicles.Car != null;
        float gap = active ? Mathf.Abs(vehicles.Car.Distance - race.PlayerDistance) : 999;
        float volume = .55f * (1 - gap / 200), pan = active ? (vehicles.Car.Lane - race.PlayerLane) / 10f : 0;
        Loop(rotor, RotorSound, active && gap < 200 && vehicles.Type == RashPoliceVehicles.Kind.Helicopter, volume, pan);
        Loop(carSiren, CarSirenSound, active && gap < 200 && vehicles.Type == RashPoliceVehicles.Kind.Car && vehicles.Pursuing, volume, pan);
    }
    void Loop(AudioSource source, int id, bool on, float volume, float pan)
    {
        if (!source) return;
        if (!on) { if (source.isPlaying) source.Stop(); return; }
        source.volume = Mathf.Clamp01(volume);
        source.panStereo = Mathf.Clamp(pan, -.7f, .7f);
        if (source.isPlaying) return;
        source.clip = Effect(id);
        if (source.clip) source.Play();
    }
    /// <summary>Starts a horn voice for a car; UpdateTrafficHorns then places it every frame.</summary>
    public void PlayTrafficHorn(float distance, float lane)
    {
        AudioClip clip = Effect(TrafficHornSound);
        if (!clip) return;
        foreach (Horn horn in horns)
            if (horn != null && horn.source && !horn.source.isPlaying)
            {
                horn.distance = distance; horn.lane = lane;
                horn.source.clip = clip; horn.source.volume = .6f; horn.source.panStereo = 0;
                horn.source.Play();
                return;
            }
    }
    /// <summary>Horns fade out by 60 units and pan up to 0.7 with the lane gap.</summary>
    public void UpdateTrafficHorns(float dt, float playerDistance, float playerLane)
    {
        foreach (Horn horn in horns)
        {
            if (horn == null || !horn.source || !horn.source.isPlaying) continue;
            horn.source.volume = .6f * Mathf.Clamp01(1 - Mathf.Abs(horn.distance - playerDistance) / 60f);
            horn.source.panStereo = Mathf.Clamp((horn.lane - playerLane) / 10f, -.7f, .7f);
        }
    }
    /// <summary>Landings and take-offs; distant ones are passed quieter by the caller.</summary>
    public void Suspension(bool landing, float volume = .35f, float pan = 0f) => Play(landing ? LandSound : TakeOffSound, volume, pan);
}
