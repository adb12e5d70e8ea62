using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The police motorbike. It waits parked on the shoulder at patrol points along the course, gives
/// chase once the player rides past, swings at the player alongside, and arrests a player who is
/// down or stopped next to it for 1.5 s ("BUSTED"). Lost far behind, it leaves the road.
/// </summary>
public sealed class RashPolice
{
    public RashRaceState.Rival Rider { get; } = new RashRaceState.Rival();
    public bool Active { get; private set; }
    public bool Chasing { get; private set; }
    float[] patrol = new float[0];
    int nextPatrol, level = 1;
    float topSpeed = 62, bustTime;
    bool leftTraffic;

    /// <summary>Patrol points at 20%, 50% and 78% of the course.</summary>
    public void ConfigureCoursePatrol(int trackIndex, float finishDistance)
    {
        float span = finishDistance - 18;
        patrol = new[] { 18 + span * .2f, 18 + span * .5f, 18 + span * .78f };
        leftTraffic = RashCountryCatalog.Get(trackIndex).leftTraffic;
    }

    /// <summary>Higher levels ride faster and carry a cattle prod from level 3.</summary>
    public void SetStageLevel(int level)
    {
        this.level = level;
        topSpeed = 60 + 2 * this.level;
    }

    public void Reset()
    {
        Active = Chasing = false;
        nextPatrol = 0; bustTime = 0;
        Rider.Restart(patrol[0], Shoulder);
        Rider.Weapon = level >= 3 ? RashWeapon.CattleProd : RashWeapon.Club;
    }

    float Shoulder => leftTraffic ? -9 : 9;

    public void Step(float dt, RashRaceState race, float playerSpeed, List<RashTraffic.Car> trafficCars, RashTraffic.Car groundVehicle)
    {
        var r = Rider;
        r.AttackStarted = false;
        if (!Active)
        {
            // The next patrol appears parked once the player is within 260 units of it.
            if (race.State != RashRaceState.Phase.Running || nextPatrol >= patrol.Length || race.PlayerDistance < patrol[nextPatrol] - 260) return;
            int falls = r.Falls;
            r.Restart(patrol[nextPatrol++], Shoulder);
            r.Falls = falls;
            Active = true; Chasing = false; bustTime = 0;
            return;
        }
        r.Tick(dt);
        if (r.Down > 0) { bustTime = 0; r.StepDown(dt, Vector2.zero, false); return; }
        float gap = race.PlayerDistance - r.Distance, dx = race.PlayerLane - r.Lane;
        if (!Chasing && gap > -5 && gap < 40) Chasing = true;
        // Left far behind, or the race is over: the rider leaves until the next patrol point.
        if (gap > 450 || gap < -300 || Chasing && race.State != RashRaceState.Phase.Running) { Active = Chasing = false; return; }
        bool playerHalted = race.PlayerDown > 0 || playerSpeed < 2;
        float target = 0;
        if (Chasing)
        {
            // Catch up, then hold alongside. A halted player is approached to a stop within the
            // rider's 16 units/s² braking, rolling back at walking pace after running past.
            target = playerHalted ? Mathf.Clamp(Mathf.Sign(gap) * Mathf.Sqrt(Mathf.Abs(gap) * 24), -4, topSpeed) : Mathf.Clamp(playerSpeed + gap * .6f, 0, topSpeed);
            r.TargetLane = race.PlayerLane + (r.Lane >= race.PlayerLane ? 1.8f : -1.8f);
            if (r.avoidTime > 0) r.TargetLane = r.avoidLane;
            else
            {
                foreach (var car in trafficCars) AvoidCar(r, car);
                if (groundVehicle != null) AvoidCar(r, groundVehicle);
            }
        }
        if (r.Stun > 0) target = r.Speed;
        r.Ride(dt, target, RashCourse.Curvature(r.Distance));
        if (!Chasing) return;
        // Swings at a player within reach; the blow lands if the player is still in reach.
        if (r.AdvanceSwing(dt) && Mathf.Abs(race.PlayerDistance - r.Distance) < 5.5f && Mathf.Abs(race.PlayerLane - r.Lane) < 3.4f && UnityEngine.Random.value < .55f + .08f * level)
            race.HitPlayer(race.Rivals.Length, r.Name, r.Weapon, RashCombat.Damage(r.Weapon) * race.Strength);
        if (race.PlayerDown == 0 && r.AttackWindup == 0 && r.attackCooldown == 0 && r.Stun == 0 && r.Reaction == 0 && Mathf.Abs(gap) < 4.2f && Mathf.Abs(dx) < 3)
            r.StartSwing(-1, UnityEngine.Random.Range(1f, 2.5f) * (1.5f - .1f * level));
        bustTime = playerHalted && Mathf.Abs(gap) < 6 && Mathf.Abs(dx) < 4 ? bustTime + dt : 0;
        if (bustTime >= 1.5f) race.EndRace("BUSTED");
    }

    void AvoidCar(RashRaceState.Rival r, RashTraffic.Car car)
    {
        float ahead = car.Distance - r.Distance, closing = r.Speed - car.Speed;
        if (Mathf.Abs(car.Lane - r.Lane) > 3.2f || ahead <= 0 || closing <= 0 || ahead > closing * 1.2f + 9) return;
        float side = r.Lane >= car.Lane ? 1 : -1;
        if (Mathf.Abs(car.Lane + side * 4.4f) > 6.5f) side = -side;
        r.avoidLane = car.Lane + side * 4.4f; r.avoidTime = .8f;
    }

    /// <summary>The player's blow, already range-checked: damage, reaction, stun, and it gives chase.</summary>
    public void Hit(RashRaceState race, RashStrike strike, RashWeapon weapon)
    {
        if (!Active || Rider.Down > 0) return;
        RashRaceState.Strike(Rider, RashCombat.StrikeDamage(strike, weapon), weapon, Rider.Lane - race.PlayerLane, strike == RashStrike.Kick);
        Chasing = true;
        if (race.LifetimeStats != null) race.LifetimeStats.hitsLanded++;
    }

    /// <summary>
    /// The rider ran into a car (already moved to the contact point). A front contact or a
    /// head-on throw crashes it; a side contact only shoves it away and slows it.
    /// </summary>
    public void CrashVehicle(RashRaceState race, RashCrashFlight flight, bool front)
    {
        if (front || flight != null && flight.Dazed) race.CrashAuxiliaryRider(Rider, flight);
        else
        {
            Rider.Lane += Rider.Lane >= race.PlayerLane ? 1.5f : -1.5f;
            Rider.Speed *= .7f; Rider.Reaction = .4f;
        }
        Rider.CrashGrace = Mathf.Max(Rider.CrashGrace, 1);
    }
}
