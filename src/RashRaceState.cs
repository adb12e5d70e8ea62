using System;
using UnityEngine;

/// <summary>
/// One race: the countdown, the player's body and bike, the 14 rivals riding by distance, lane and
/// speed, combat between them, falls and the run back to the bike, place, finish and game over.
/// The object lives across races; SetStageLevel puts it back to a fresh Ready race.
/// </summary>
public sealed class RashRaceState
{
    public enum Phase { Ready, Running, Finished, GameOver }
    /// <summary>
    /// After a fall a rider is Thrown through the air, lies Dazed, then is Running on foot back to
    /// the bike. None while riding.
    /// </summary>
    public enum Recovery { None, Thrown, Dazed, Running }

    /// <summary>
    /// One rider: a rival, the police rider, or (inside the race) the player. Down counts up in
    /// seconds from the fall and is exactly 0 while riding; every other timer counts down to 0.
    /// </summary>
    public sealed class Rival
    {
        public string Name;
        public float Distance, Lane, TargetLane, Speed, Down, Health = 100, Reaction, Stun, HitSide, HitCooldown, CrashGrace,
            KickSlideTime, RecoveryPhaseTime, AttackWindup, WheelieAmount;
        public bool Finished, AttackStarted, OilReleased = true;
        public int Falls;
        public RashWeapon StunWeapon, Weapon;
        public Recovery RecoveryState;
        public Vector2 FootPosition, BikePosition;
        public readonly RashHazardMotion Hazards = new RashHazardMotion();
        public float cruise, preferredLane, laneTimer, attackCooldown, avoidLane, avoidTime;
        public int swingTarget;
        public bool launch;
        public RashWeapon swingWeapon;
        float flightTime, dazedTime;
        Vector2 flightFrom, flightTo;

        public Rival() { Hazards.Reset(); }

        /// <summary>Puts the rider up on the bike at this spot, standing still.</summary>
        public void Restart(float distance, float lane)
        {
            Distance = distance; Lane = TargetLane = preferredLane = avoidLane = lane;
            FootPosition = BikePosition = new Vector2(lane, distance);
            Speed = Down = Reaction = Stun = HitSide = HitCooldown = CrashGrace = KickSlideTime = RecoveryPhaseTime = AttackWindup = 0;
            WheelieAmount = attackCooldown = avoidTime = laneTimer = 0;
            Health = 100; Falls = 0; Finished = AttackStarted = false; OilReleased = launch = true;
            StunWeapon = RashWeapon.None; RecoveryState = Recovery.None; Hazards.Reset();
        }

        public void Tick(float dt)
        {
            Stun = Mathf.Max(0, Stun - dt); Reaction = Mathf.Max(0, Reaction - dt); HitCooldown = Mathf.Max(0, HitCooldown - dt);
            CrashGrace = Mathf.Max(0, CrashGrace - dt); KickSlideTime = Mathf.Max(0, KickSlideTime - dt);
            avoidTime = Mathf.Max(0, avoidTime - dt); attackCooldown = Mathf.Max(0, attackCooldown - dt);
            if (Down == 0) Health = Mathf.Min(100, Health + RashCombat.StaminaRecoveryPerSecond * dt);
        }

        /// <summary>
        /// Moves a rider who is up: speed toward targetSpeed, steering toward TargetLane against the
        /// curve drift and any slip (none while stunned), slowed off the asphalt.
        /// </summary>
        public void Ride(float dt, float targetSpeed, float curvature)
        {
            Speed = Mathf.MoveTowards(Speed, targetSpeed, (targetSpeed > Speed ? 10f : 16f) * dt);
            float lane = Lane + Hazards.Step(dt, Speed);
            // A kick shoves the rider toward HitSide, fading over the slide.
            if (KickSlideTime > 0) lane += HitSide * 7f * KickSlideTime / KickSlide * dt;
            lane -= curvature * Speed * Speed * .45f * dt;
            if (Stun <= 0) lane = Mathf.MoveTowards(lane, TargetLane, (3.4f + Speed * .09f) * Hazards.Grip * dt);
            Lane = Mathf.Clamp(lane, -17, 17);
            if (Mathf.Abs(Lane) > RoadEdge) Speed = RashOffRoad.Step(Speed, dt);
            Distance += Speed * dt;
            FootPosition = BikePosition = new Vector2(Lane, Distance);
            // The launch wheelie lasts from a standstill until 60 mph, as for the player.
            if (Speed * 2.1f >= 60) launch = false;
            WheelieAmount = Mathf.MoveTowards(WheelieAmount, launch ? RashWheelie.Amount(Speed * 2.1f) : 0, dt * 5);
        }

        /// <summary>
        /// Knocks the rider off at the given spot. The bike stays there; the body flies by the
        /// flight offset, or with no flight hops a short way toward side.
        /// </summary>
        public void Fall(float distance, float lane, RashCrashFlight flight, float side)
        {
            Vector2 offset = flight != null ? flight.Offset : new Vector2(side * 1.4f, Mathf.Min(Speed * .08f, 3f));
            float height = flight != null ? flight.Height : .6f;
            Distance = distance; Lane = lane;
            BikePosition = flightFrom = FootPosition = new Vector2(lane, distance);
            flightTo = flightFrom + offset;
            flightTo.x = Mathf.Clamp(flightTo.x, -17, 17);
            // Ballistic time for the peak height under the crest gravity.
            flightTime = 2 * Mathf.Sqrt(2 * height / RashCrestMotion.Gravity);
            dazedTime = flight != null && flight.Dazed ? 1.8f : .9f;
            Down = .01f; Falls++; Speed = 0; RecoveryState = Recovery.Thrown; RecoveryPhaseTime = 0;
            Stun = Reaction = KickSlideTime = AttackWindup = WheelieAmount = 0; AttackStarted = false; OilReleased = true;
            Hazards.Reset();
        }

        /// <summary>
        /// Plays out a fall. The body runs back to the bike along walk (or straight at it when walk
        /// is idle, at half pace) and remounts there; a terminal fall stays lying. True on remount.
        /// </summary>
        public bool StepDown(float dt, Vector2 walk, bool terminal)
        {
            Down += dt; RecoveryPhaseTime += dt;
            if (RecoveryState == Recovery.Thrown)
            {
                FootPosition = Vector2.Lerp(flightFrom, flightTo, RecoveryPhaseTime / Mathf.Max(.01f, flightTime));
                if (RecoveryPhaseTime >= flightTime) { RecoveryState = Recovery.Dazed; RecoveryPhaseTime = 0; }
                return false;
            }
            if (RecoveryState == Recovery.Dazed)
            {
                if (!terminal && RecoveryPhaseTime >= dazedTime) { RecoveryState = Recovery.Running; RecoveryPhaseTime = 0; }
                return false;
            }
            Vector2 gap = BikePosition - FootPosition;
            if (gap.magnitude < .6f)
            {
                // Back on the bike from a standstill with at least 60 health, safe from a new crash
                // for 1.5 s.
                Distance = BikePosition.y; Lane = TargetLane = preferredLane = BikePosition.x; FootPosition = BikePosition;
                Speed = Down = RecoveryPhaseTime = avoidTime = 0; RecoveryState = Recovery.None;
                launch = true; CrashGrace = 1.5f; Health = Mathf.Max(Health, 60);
                return true;
            }
            if (walk.sqrMagnitude < .04f) walk = gap.normalized * .5f;
            FootPosition += Vector2.ClampMagnitude(walk, 1) * RunSpeed * dt;
            FootPosition.x = Mathf.Clamp(FootPosition.x, -17, 17);
            return false;
        }

        public void StartSwing(int target, float rest)
        {
            AttackStarted = true; swingTarget = target; swingWeapon = Weapon;
            AttackWindup = Weapon == RashWeapon.None ? .24f : RashCombat.WeaponImpactTime;
            // The oil can leaves the hand when the windup falls to 1/12 s, 1/3 s after the start.
            if (Weapon == RashWeapon.OilCan) OilReleased = false;
            attackCooldown = RashCombat.WeaponSwingDuration(Weapon) + rest;
        }

        /// <summary>True on the step a blow lands (oil cans are thrown by the driver instead).</summary>
        public bool AdvanceSwing(float dt)
        {
            if (AttackWindup <= 0) return false;
            if (Reaction > 0 || Stun > 0) { AttackWindup = 0; return false; }
            AttackWindup = Mathf.Max(0, AttackWindup - dt);
            return AttackWindup == 0 && swingWeapon != RashWeapon.OilCan;
        }
    }

    const float KickSlide = .6f, RunSpeed = 6f, RoadEdge = 15.46875f / 2 - .8f, MetresPerMile = 1609.344f;
    /// <summary>Within this box a swing lands (the same reach as the player's).</summary>
    const float ReachZ = 5.5f, ReachX = 3.4f;

    readonly RashInventory inventory;
    readonly Rival player = new Rival { Name = "PLAYER" };
    float finishDistance, lastWindup, bumpCooldown, lastSwingAtPlayer;
    string adviser = "";

    public Rival[] Rivals { get; } = new Rival[14];
    public Phase State { get; private set; }
    public float Countdown { get; private set; }
    public float PlayerDistance { get; private set; }
    public float PlayerLane { get; set; }
    public float PlayerDown => player.Down;
    public float PlayerStun => player.Stun;
    public RashWeapon PlayerStunWeapon => player.StunWeapon;
    public float PlayerReaction => player.Reaction;
    public float PlayerHealth => player.Health;
    public float BikeHealth { get; private set; }
    public int PlayerFalls => player.Falls;
    public Recovery PlayerRecovery => player.RecoveryState;
    public Vector2 FootPosition => player.FootPosition;
    public Vector2 BikePosition => player.BikePosition;
    public Vector2 WalkInput { get; set; }
    public RashWeapon PlayerWeapon => inventory.HeldWeapon;
    public RashStrike PlayerAttackKind { get; set; }
    public float PlayerAttackWindup { get; set; }
    public int PlayerAttacker { get; private set; } = -1;
    public string PlayerAttackerName { get; private set; } = "";
    public RashWeapon PlayerHitWeapon { get; private set; }
    public float PlayerHealthBeforeHit { get; private set; }
    public float PlayerLastDamage { get; private set; }
    public float Elapsed { get; private set; }
    public float MilesRemaining => Mathf.Max(0, finishDistance - PlayerDistance) / MetresPerMile;
    public int Place { get; private set; }
    public string GameOverReason { get; private set; } = "";
    /// <summary>True once the player lands a blow on the level's adviser (roster slot 0).</summary>
    public bool AdviserProvoked { get; private set; }
    public int BumpEventVersion { get; private set; }
    public int WeaponEventVersion { get; private set; }
    public RashLifetimeStats LifetimeStats { get; set; }
    public float BikeCrashDamageScale { private get; set; } = 1;
    public int Level { get; private set; } = 1;
    /// <summary>Damage rivals deal grows with the level: 0.7 at level 1 to 1.1 at level 5.</summary>
    public float Strength => .6f + .1f * Level;

    public RashRaceState(float finishDistance, RashInventory inventory)
    {
        this.finishDistance = finishDistance;
        this.inventory = inventory;
        for (int i = 0; i < Rivals.Length; i++) Rivals[i] = new Rival { Name = RashCombat.Names[i] };
        SetStageLevel(1);
    }

    public void SetCourseLength(float finishDistance) { this.finishDistance = finishDistance; }

    /// <summary>
    /// Starts the race again at this level: 3 second countdown, the player at 18 in lane 0 and the
    /// rivals on a two-abreast grid ahead, every counter back to zero.
    /// </summary>
    public void SetStageLevel(int level)
    {
        Level = level;
        State = Phase.Ready; Countdown = 3; Elapsed = 0;
        PlayerAttacker = -1; PlayerAttackerName = ""; PlayerHitWeapon = RashWeapon.None; PlayerHealthBeforeHit = PlayerLastDamage = 0;
        GameOverReason = ""; AdviserProvoked = false; BumpEventVersion = WeaponEventVersion = 0;
        BikeHealth = 100; lastWindup = bumpCooldown = 0; lastSwingAtPlayer = -1;
        PlayerAttackKind = RashStrike.Punch; PlayerAttackWindup = 0; WalkInput = Vector2.zero;
        player.Restart(18, 0); PlayerDistance = 18; PlayerLane = 0;
        adviser = RashCampaignRules.Get(Level).riders[0].name;
        for (int i = 0; i < Rivals.Length; i++)
        {
            var r = Rivals[i];
            int row = i / 2;
            r.Restart(18 + 4 + 6 * (6 - row), (i % 2 == 0 ? -1 : 1) * (row % 2 == 0 ? 2.4f : 5f));
            r.Weapon = RashCombat.Loadouts[i];
            // Nobody swings in the first seconds off the grid.
            r.attackCooldown = UnityEngine.Random.Range(2f, 4f);
            r.cruise = 41 + 2.5f * Level + (i * 5 % 14) * .7f + UnityEngine.Random.Range(-1.5f, 1.5f);
        }
        UpdatePlace();
    }

    public void AdvanceCountdown(float dt)
    {
        if (State != Phase.Ready) return;
        Countdown = Mathf.Max(0, Countdown - dt);
        if (Countdown == 0) State = Phase.Running;
    }

    /// <summary>
    /// One running frame. Takes the player's moved position (ignored while down: the body then
    /// runs back to the bike by WalkInput), moves and fights the rivals, then updates place and
    /// the finish.
    /// </summary>
    public void Step(float dt, float playerDistance, float playerLane, float playerSpeed, Func<float, float> curvature)
    {
        if (State != Phase.Running) return;
        PlayerAttacker = -1;
        Elapsed += dt;
        bumpCooldown = Mathf.Max(0, bumpCooldown - dt);
        player.Tick(dt);
        if (player.Down > 0)
        {
            player.StepDown(dt, WalkInput, false);
            PlayerDistance = player.FootPosition.y; PlayerLane = player.FootPosition.x;
        }
        else
        {
            if (LifetimeStats != null) LifetimeStats.milesDriven += Mathf.Clamp(playerDistance - PlayerDistance, 0, 10) / MetresPerMile;
            PlayerDistance = playerDistance; PlayerLane = playerLane; player.Speed = playerSpeed;
            player.Distance = playerDistance; player.Lane = playerLane;
            player.FootPosition = player.BikePosition = new Vector2(playerLane, playerDistance);
        }
        // A new player windup can make nearby rivals swerve out of reach.
        bool windupStarted = PlayerAttackWindup > 0 && lastWindup == 0;
        lastWindup = PlayerAttackWindup;
        for (int i = 0; i < Rivals.Length; i++)
        {
            var r = Rivals[i];
            r.AttackStarted = false;
            r.Tick(dt);
            if (r.Down > 0)
            {
                r.StepDown(dt, Vector2.zero, false);
                continue;
            }
            float dz = PlayerDistance - r.Distance, dx = PlayerLane - r.Lane;
            if (windupStarted && Mathf.Abs(dz) < ReachZ + .5f && Mathf.Abs(dx) < ReachX && UnityEngine.Random.value < .1f + .06f * Level)
            { r.avoidLane = r.Lane - Mathf.Sign(dx) * 3; r.avoidTime = .5f; }
            RideRival(r, dt, dz, playerSpeed, curvature(r.Distance));
            StepRivalCombat(i, r, dt);
        }
        UpdatePlace();
        if (player.Down == 0 && PlayerDistance >= finishDistance)
        {
            State = Phase.Finished;
            if (LifetimeStats != null) LifetimeStats.racesCompleted++;
        }
    }

    void RideRival(Rival r, float dt, float dz, float playerSpeed, float curvature)
    {
        bool engage = !r.Finished && player.Down == 0 && Mathf.Abs(dz) < 20;
        if (r.avoidTime > 0) r.TargetLane = r.avoidLane;
        // Finished riders pull over onto the shoulder and stop.
        else if (r.Finished) r.TargetLane = r.Lane >= 0 ? 9 : -9;
        else if (engage) r.TargetLane = PlayerLane + (r.Lane >= PlayerLane ? 1.7f : -1.7f);
        else
        {
            r.laneTimer -= dt;
            if (r.laneTimer <= 0) { r.preferredLane = UnityEngine.Random.Range(-5.5f, 5.5f); r.laneTimer = UnityEngine.Random.Range(3f, 8f); }
            r.TargetLane = r.preferredLane;
        }
        // Riders far behind the player close up and riders far ahead ease off; near the player
        // they pace it to fight, within 80% to 110% of their cruise.
        float target = r.cruise * (dz > 150 ? 1.12f : dz < -300 ? .92f : 1);
        if (engage) target = Mathf.Clamp(playerSpeed + dz * .5f, r.cruise * .8f, r.cruise * 1.1f);
        if (r.Finished) target = 0;
        if (r.Stun > 0) target = r.Speed;
        r.Ride(dt, target, curvature);
        r.Distance = Mathf.Min(r.Distance, finishDistance + 270);
        if (!r.Finished && r.Distance >= finishDistance) r.Finished = true;
    }

    void StepRivalCombat(int i, Rival r, float dt)
    {
        if (r.AdvanceSwing(dt))
        {
            float damage = RashCombat.Damage(r.swingWeapon) * Strength;
            if (r.swingTarget < 0)
            {
                // A blow in reach lands 63% of the time on level 1, 95% on level 5.
                if (InReach(r, PlayerDistance, PlayerLane) && UnityEngine.Random.value < .55f + .08f * Level) HitPlayer(i, r.Name, r.swingWeapon, damage);
            }
            else
            {
                var t = Rivals[r.swingTarget];
                if (t.Down == 0 && !t.Finished && InReach(r, t.Distance, t.Lane)) Strike(t, damage, r.swingWeapon, Mathf.Sign(t.Lane - r.Lane), false);
            }
        }
        if (State != Phase.Running || r.AttackWindup > 0 || r.attackCooldown > 0 || r.Stun > 0 || r.Reaction > 0 || r.Finished) return;
        float dz = PlayerDistance - r.Distance, dx = PlayerLane - r.Lane;
        bool playerUp = player.Down == 0;
        // An oil can is thrown onto the path of a player close behind.
        if (r.Weapon == RashWeapon.OilCan)
        {
            if (playerUp && dz < -3 && dz > -30 && Mathf.Abs(dx) < 4) r.StartSwing(-1, UnityEngine.Random.Range(3f, 6f));
            return;
        }
        // Riders take turns at the player: a new swing at most every 1.6 s on level 1, down to
        // 0.8 s on level 5, and each rider rests longer on early levels.
        if (playerUp && Mathf.Abs(dz) < 4.2f && Mathf.Abs(dx) < 3 && Elapsed - lastSwingAtPlayer >= 1.8f - .2f * Level)
        {
            lastSwingAtPlayer = Elapsed;
            r.StartSwing(-1, UnityEngine.Random.Range(1f, 3f) * (1.5f - .1f * Level));
            return;
        }
        // Rivals near the player also fight each other now and then.
        if (Mathf.Abs(dz) > 150 || UnityEngine.Random.value > dt * .6f) return;
        for (int j = 0; j < Rivals.Length; j++)
        {
            var t = Rivals[j];
            if (j == i || t.Down > 0 || t.Finished || Mathf.Abs(t.Distance - r.Distance) > 4 || Mathf.Abs(t.Lane - r.Lane) > 3) continue;
            r.StartSwing(j, UnityEngine.Random.Range(1f, 3f));
            return;
        }
    }

    static bool InReach(Rival r, float distance, float lane) => Mathf.Abs(distance - r.Distance) < ReachZ && Mathf.Abs(lane - r.Lane) < ReachX;

    /// <summary>
    /// A blow on a rider: health, hit reaction toward side, a short hit cooldown, a stun for the
    /// mace and cattle prod, a sideways slide for a kick, and a fall at zero health.
    /// </summary>
    public static void Strike(Rival r, float damage, RashWeapon weapon, float side, bool kick)
    {
        // Less than half a point left counts as none.
        r.Health = r.Health - damage < .5f ? 0 : r.Health - damage;
        r.Reaction = .5f; r.HitSide = side == 0 ? 1 : Mathf.Sign(side); r.HitCooldown = .35f; r.AttackWindup = 0;
        if (RashCombat.Stuns(weapon)) { r.Stun = StunTime(weapon); r.StunWeapon = weapon; }
        if (kick) r.KickSlideTime = KickSlide;
        if (r.Health <= 0) r.Fall(r.Distance, r.Lane, null, r.HitSide);
    }

    static float StunTime(RashWeapon weapon) => weapon == RashWeapon.Mace ? 2f : 1.2f;

    /// <summary>
    /// Reports a blow on the player (attacker is the rival index, or Rivals.Length for the police).
    /// At zero health the player is knocked down in the same step.
    /// </summary>
    public void HitPlayer(int attacker, string name, RashWeapon weapon, float damage)
    {
        if (State != Phase.Running || player.Down > 0) return;
        PlayerAttacker = attacker; PlayerAttackerName = name; PlayerHitWeapon = weapon;
        PlayerHealthBeforeHit = player.Health;
        player.Health = player.Health - damage < .5f ? 0 : player.Health - damage;
        PlayerLastDamage = PlayerHealthBeforeHit - player.Health;
        player.Reaction = .5f;
        if (RashCombat.Stuns(weapon)) { player.Stun = StunTime(weapon); player.StunWeapon = weapon; }
        if (LifetimeStats != null) LifetimeStats.hitsReceived++;
        if (player.Health <= 0) { player.Fall(PlayerDistance, PlayerLane, null, PlayerLane >= 0 ? 1 : -1); PlayerDistance = player.FootPosition.y; }
    }

    /// <summary>Ends a running race: "BUSTED" for an arrest, anything else is a wreck.</summary>
    public void EndRace(string reason)
    {
        if (State != Phase.Running) return;
        State = Phase.GameOver; GameOverReason = reason;
        if (LifetimeStats == null) return;
        if (reason == "BUSTED") LifetimeStats.busted++;
        else LifetimeStats.wrecks++;
    }

    /// <summary>Counts a bump with the player, at most one per 0.3 s.</summary>
    public void Bump()
    {
        if (bumpCooldown > 0) return;
        BumpEventVersion++; bumpCooldown = .3f;
    }

    /// <summary>
    /// The player's blow on rival rivalIndex, already range-checked by the driver. An unarmed blow
    /// that lands within StealWindow of the rival's own weapon impact takes that weapon.
    /// </summary>
    public bool StrikeRival(int rivalIndex, RashStrike strike, int side)
    {
        var r = Rivals[rivalIndex];
        if (State != Phase.Running || r.Down > 0 || r.Finished) return false;
        RashWeapon weapon = strike == RashStrike.Weapon ? PlayerWeapon : RashWeapon.None;
        if (strike != RashStrike.Weapon && PlayerWeapon == RashWeapon.None && r.AttackWindup > 0 && r.AttackWindup <= RashCombat.StealWindow
            && r.Weapon != RashWeapon.None && r.Weapon != RashWeapon.OilCan)
        {
            inventory.Acquire(r.Weapon);
            r.Weapon = RashWeapon.None;
            WeaponEventVersion++;
        }
        Strike(r, RashCombat.StrikeDamage(strike, weapon), weapon, side, strike == RashStrike.Kick);
        if (LifetimeStats != null) LifetimeStats.hitsLanded++;
        if (r.Name == adviser) AdviserProvoked = true;
        return true;
    }

    public bool CrashPlayer(float impactSpeed) => CrashPlayer(impactSpeed, PlayerDistance, PlayerLane, null);

    /// <summary>
    /// Crashes the player at the contact point. The bike loses up to 35 health by impact speed,
    /// times BikeCrashDamageScale; at zero the race ends as "WRECKED". Refused while down, in the
    /// 1.5 s after remounting, or outside a running race.
    /// </summary>
    public bool CrashPlayer(float impactSpeed, float distance, float lane, RashCrashFlight flight)
    {
        if (State != Phase.Running || player.Down > 0 || player.CrashGrace > 0) return false;
        KnockPlayer(impactSpeed, distance, lane, flight);
        if (BikeHealth <= 0) EndRace("WRECKED");
        return true;
    }

    void KnockPlayer(float impactSpeed, float distance, float lane, RashCrashFlight flight)
    {
        BikeHealth = Mathf.Max(0, BikeHealth - Mathf.Clamp(impactSpeed * .4f, 5, 35) * BikeCrashDamageScale);
        player.Speed = impactSpeed;
        player.Fall(distance, lane, flight, lane >= 0 ? 1 : -1);
        PlayerDistance = distance; PlayerLane = lane;
    }

    /// <summary>A crash during the finish rollout: the race stays Finished and the fall is terminal.</summary>
    public bool CrashAfterFinish(float impactSpeed, float distance, float lane, RashCrashFlight flight)
    {
        if (State != Phase.Finished || player.Down > 0) return false;
        KnockPlayer(impactSpeed, distance, lane, flight);
        return true;
    }

    /// <summary>Plays out the player's fall after the race; no remount.</summary>
    public void StepTerminalFall(float dt)
    {
        if (player.Down > 0) player.StepDown(dt, Vector2.zero, true);
    }

    public void CrashRival(int index) => CrashRival(index, Rivals[index].Distance, Rivals[index].Lane, null);

    public void CrashRival(int index, float distance, float lane, RashCrashFlight flight)
    {
        var r = Rivals[index];
        if (r.Down > 0 || r.Finished) return;
        CrashAuxiliaryRider(r, distance, lane, flight);
    }

    public void CrashAuxiliaryRider(Rival rider) => CrashAuxiliaryRider(rider, rider.Distance, rider.Lane, null);

    public void CrashAuxiliaryRider(Rival rider, RashCrashFlight flight) => CrashAuxiliaryRider(rider, rider.Distance, rider.Lane, flight);

    void CrashAuxiliaryRider(Rival rider, float distance, float lane, RashCrashFlight flight)
    {
        if (rider.Down > 0 || rider.CrashGrace > 0) return;
        rider.Fall(distance, lane, flight, lane >= 0 ? 1 : -1);
    }

    /// <summary>The player struck finished rival index after the line; it falls too.</summary>
    public void CrashFinishedRival(int index)
    {
        var r = Rivals[index];
        if (r.Down == 0) r.Fall(r.Distance, r.Lane, null, r.Lane >= PlayerLane ? 1 : -1);
    }

    /// <summary>The player rode over a downed rider's body: more damage and dazed again.</summary>
    public void RunOverRider(Rival rider)
    {
        if (rider.Down <= 0) return;
        rider.Health = Mathf.Max(0, rider.Health - 12);
        if (rider.RecoveryState != Recovery.Thrown) { rider.RecoveryState = Recovery.Dazed; rider.RecoveryPhaseTime = 0; }
    }

    /// <summary>
    /// Moves every rival during the finish rollout: finished riders pull over and stop, the rest
    /// ride on, fallen riders recover. No combat.
    /// </summary>
    public void StepFinishedRiders(float dt)
    {
        foreach (var r in Rivals)
        {
            r.AttackStarted = false;
            r.Tick(dt);
            r.AttackWindup = 0;
            if (r.Down > 0) r.StepDown(dt, Vector2.zero, false);
            else RideRival(r, dt, PlayerDistance - r.Distance, 0, RashCourse.Curvature(r.Distance));
        }
    }

    /// <summary>The nearest rival still racing within 120 units, or -1.</summary>
    public int ClosestRival(float playerLane)
    {
        int best = -1; float bestGap = 120 * 120;
        for (int i = 0; i < Rivals.Length; i++)
        {
            var r = Rivals[i];
            if (r.Finished) continue;
            float gap = new Vector2(r.Distance - PlayerDistance, r.Lane - playerLane).sqrMagnitude;
            if (gap < bestGap) { bestGap = gap; best = i; }
        }
        return best;
    }

    /// <summary>The roll of a rider sliding after a kick: up to 30 degrees, fading with the slide.</summary>
    public static float KickSlideRoll(Rival rival) => -rival.HitSide * 30f * Mathf.Clamp01(rival.KickSlideTime / KickSlide);

    /// <summary>1 plus the rivals ahead (finished or further along); frozen once the player is done.</summary>
    void UpdatePlace()
    {
        float mine = player.Down > 0 ? player.BikePosition.y : PlayerDistance;
        int ahead = 0;
        foreach (var r in Rivals) if (r.Finished || r.Distance > mine) ahead++;
        Place = 1 + ahead;
    }
}
