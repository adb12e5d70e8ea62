using UnityEngine;

/// <summary>
/// The attract demo: after 20 s idle on the opening or main menu a demo race starts; any activity,
/// the race's end or 75 s of demo end it. While it runs it rides for the player: steering that
/// cancels the curve drift, keeps clear of cars and closes on rivals to fight, walking back to a
/// fallen bike, and swinging at rivals in reach.
/// </summary>
public sealed class RashAttractMode
{
    const float IdleSeconds = 20f, DemoSeconds = 75f;
    float idle, demoTime, lastAttack = -10;
    public bool Active { get; private set; }
    /// <summary>Demos begun so far; 1 during the first.</summary>
    public int Sequence { get; private set; }

    public void Begin() { Active = true; Sequence++; demoTime = 0; idle = 0; lastAttack = -10; }

    public void End() { Active = false; idle = 0; }

    /// <summary>While the demo runs: true when it should end now.</summary>
    public bool Step(float dt, bool anyActivity)
    {
        demoTime += Mathf.Max(0, dt);
        return anyActivity || demoTime >= DemoSeconds;
    }

    /// <summary>The idle timer; it restarts on activity or whenever the menu cannot take input. True when the demo should start.</summary>
    public bool MenuStep(float dt, bool menuInputAllowed, bool anyActivity)
    {
        if (!menuInputAllowed || anyActivity) { idle = 0; return false; }
        idle += Mathf.Max(0, dt);
        if (idle < IdleSeconds) return false;
        idle = 0;
        return true;
    }

    /// <summary>Steering input -1..1 for the demo rider, in the player's steering units.</summary>
    public float Steering(RashRaceState race, RashTraffic traffic, float speed, float curvature, float slip)
    {
        float lane = race.PlayerLane, wanted = 0;
        // Ride at a rival close ahead, to fight it.
        foreach (var r in race.Rivals)
            if (r.Down == 0 && !r.Finished && r.Distance - race.PlayerDistance > -2 && r.Distance - race.PlayerDistance < 30) { wanted = r.Lane + (lane >= r.Lane ? 1.6f : -1.6f); break; }
        // Otherwise the centre line between the two streams of cars, or a road edge, whichever is
        // clear of cars reached within 2 s.
        foreach (float choice in new[] { wanted, 0, -6.5f, 6.5f })
            if (Clear(race, traffic, speed, choice)) { wanted = choice; break; }
        wanted = Mathf.Clamp(wanted, -6, 6);
        float rate = 3.4f + speed * .09f;
        // The turn that holds the lane against the drift, plus a correction toward the wanted lane.
        float hold = curvature * speed * speed * .45f * slip / rate;
        return Mathf.Clamp(hold + (wanted - lane) * .6f, -1, 1);
    }

    static bool Clear(RashRaceState race, RashTraffic traffic, float speed, float lane)
    {
        foreach (var car in traffic.Cars)
        {
            float ahead = car.Distance - race.PlayerDistance, closing = speed - car.Speed;
            if (ahead > -6 && ahead < Mathf.Max(0, closing) * 2 + 12 && Mathf.Abs(car.Lane - lane) < 3) return false;
        }
        return true;
    }

    /// <summary>Walks the fallen demo rider straight back to the bike.</summary>
    public static Vector2 Walk(RashRaceState race)
    {
        Vector2 gap = race.BikePosition - race.FootPosition;
        return gap.sqrMagnitude < .0001f ? Vector2.zero : gap.normalized;
    }

    /// <summary>Swings at a rival in reach, at most once every 1.2 s of race time.</summary>
    public bool Attack(RashRaceState race)
    {
        if (race.Elapsed - lastAttack < 1.2f) return false;
        foreach (var r in race.Rivals)
            if (r.Down == 0 && !r.Finished && Mathf.Abs(r.Distance - race.PlayerDistance) < 4 && Mathf.Abs(r.Lane - race.PlayerLane) < 3)
            { lastAttack = race.Elapsed; return true; }
        return false;
    }
}
