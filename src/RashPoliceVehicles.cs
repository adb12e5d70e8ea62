using UnityEngine;

/// <summary>
/// The police car and the police helicopter, one at a time, each once per race. The car comes up
/// from behind at about a third of the course, rams at the player's lane and counts as highway
/// traffic. The helicopter joins later, hovers ahead and makes low strike passes. Either arrests a
/// player lying near it for a second and a half.
/// </summary>
public sealed class RashPoliceVehicles
{
    public enum Kind { Car, Helicopter }
    public Kind Type { get; private set; }
    public bool Active { get; private set; }
    public bool GroundVehicleActive => Active && Type == Kind.Car;
    /// <summary>Whichever vehicle is active, in highway-car terms.</summary>
    public RashTraffic.Car Car { get; } = new RashTraffic.Car();
    public bool Pursuing => Active;
    /// <summary>The helicopter is low enough to hit riders.</summary>
    public bool Striking => Active && Type == Kind.Helicopter && Height < 3;
    public float Height { get; private set; }
    float carAt = float.MaxValue, helicopterAt = float.MaxValue, time, passTime, bustTime;
    bool striking;

    /// <summary>
    /// Schedules the car and the helicopter as fractions of the course's native span, converted to
    /// course distance.
    /// </summary>
    public void Reset(int trackIndex, int level, float unitsPerNative, int nativeStart)
    {
        float span = (RashCourse.Data.nativeFinish - nativeStart) * unitsPerNative;
        carAt = 18 + span * (.3f + .04f * (trackIndex % 3));
        helicopterAt = 18 + span * (.6f + .04f * (level % 3));
        Active = striking = false; Height = 0; time = passTime = bustTime = 0;
        Car.Distance = Car.PreviousDistance = Car.Lane = Car.Speed = 0; Car.FacingSpeed = 1; Car.Respawned = false;
    }

    public void PlanAvoidance(RashRaceState race)
    {
        if (GroundVehicleActive) RashTraffic.Avoid(race, Car);
    }

    public void Step(float dt, RashRaceState race, float playerSpeed, float playerMaxSpeed)
    {
        Car.PreviousDistance = Car.Distance; Car.Respawned = false;
        // A car still chasing when the helicopter's point is reached hands over to it.
        if (Active && Type == Kind.Car && race.PlayerDistance >= helicopterAt) Active = false;
        if (!Active)
        {
            if (race.State != RashRaceState.Phase.Running) return;
            if (race.PlayerDistance >= carAt) { carAt = float.MaxValue; Begin(Kind.Car, race.PlayerDistance - 90, playerMaxSpeed * 1.1f); }
            else if (race.PlayerDistance >= helicopterAt) { helicopterAt = float.MaxValue; Begin(Kind.Helicopter, race.PlayerDistance + 120, playerSpeed); Height = 14; }
            if (Active) Car.Lane = race.PlayerLane >= 0 ? 3.5f : -3.5f;
            return;
        }
        time += dt;
        float gap = race.PlayerDistance - Car.Distance;
        bool halted = race.PlayerDown > 0 || playerSpeed < 2;
        if (Type == Kind.Car)
        {
            // Closes in fast from behind, then rams along the player's lane; once past the player
            // it drops back on its own side. A halted player is approached and stopped beside.
            // After 40 s it gives up.
            float target = gap > 0 ? Mathf.Clamp(playerSpeed + gap * .8f, 0, playerMaxSpeed * 1.15f) : playerSpeed * .8f;
            if (halted) target = gap > 0 ? Mathf.Clamp((gap - 9) * 1.5f, 0, playerMaxSpeed) : Mathf.Abs(gap) < 14 ? 0 : 8;
            if (time > 40) target = playerMaxSpeed * .5f;
            Car.Speed = Mathf.MoveTowards(Car.Speed, target, 14 * dt);
            Car.FacingSpeed = Mathf.Max(1, Car.Speed);
            float lane = gap > 0 && gap < 60 ? Mathf.Clamp(race.PlayerLane, -5.6f, 5.6f) : race.PlayerLane >= 0 ? -3.5f : 3.5f;
            Car.Lane = Mathf.MoveTowards(Car.Lane, lane, 3 * dt);
            if (gap > 400 || gap < -400) Active = false;
        }
        else
        {
            // Hovers 60 ahead, then every 6 s drops low and slows so the player rides into it.
            passTime += dt;
            if (striking && passTime > 3) Rebound();
            else if (!striking && passTime > 6) { striking = true; passTime = 0; }
            Height = Mathf.MoveTowards(Height, striking ? 1.2f : 14, (striking ? 9 : 6) * dt);
            float target = striking ? playerSpeed - 18 : playerSpeed + (gap + 60) * .8f;
            Car.Speed = Mathf.MoveTowards(Car.Speed, Mathf.Max(0, target), 20 * dt);
            Car.FacingSpeed = -1;
            if (striking) Car.Lane = Mathf.MoveTowards(Car.Lane, race.PlayerLane, 6 * dt);
            if (time > 45 || gap > 250) Active = false;
        }
        Car.Distance += Car.Speed * dt;
        bustTime = race.PlayerDown > 0 && Mathf.Abs(race.PlayerDistance - Car.Distance) < 14 && Height < 3 ? bustTime + dt : 0;
        if (bustTime >= 1.5f) race.EndRace("BUSTED");
    }

    void Begin(Kind kind, float distance, float speed)
    {
        Type = kind; Active = true; striking = false; time = passTime = bustTime = 0; Height = 0;
        Car.Distance = Car.PreviousDistance = distance; Car.Speed = speed; Car.FacingSpeed = kind == Kind.Car ? Mathf.Max(1, speed) : -1;
        Car.Respawned = true;
    }

    /// <summary>After a hit the helicopter climbs away and waits for its next pass.</summary>
    public void Rebound()
    {
        striking = false; passTime = 0;
        Height = Mathf.Max(Height, 3.1f);
    }

    /// <summary>
    /// The police car ploughs into cars: a moving highway car it touches is shoved aside and stops, a
    /// crossing car is wrecked. Returns how many it struck this step.
    /// </summary>
    public int ResolveTraffic(RashTraffic traffic, RashCrossTraffic crossTraffic, float playerDistance)
    {
        if (!GroundVehicleActive || Mathf.Abs(Car.Distance - playerDistance) > 400) return 0;
        int count = 0;
        foreach (var car in traffic.Cars)
            if (car.Speed != 0 && Mathf.Abs(car.Lane - Car.Lane) < 4.18f && Mathf.Abs(car.Distance - Car.Distance) < 8.36f)
            {
                count++;
                car.Speed = 0; car.Lane += car.Lane >= Car.Lane ? 1.5f : -1.5f;
            }
        foreach (var car in crossTraffic.Cars)
            if (car.Active && !car.Wrecked && Mathf.Abs(car.Lane - Car.Lane) < 6.27f && Mathf.Abs(car.Distance - Car.Distance) < 6.27f)
            { car.Wrecked = true; count++; }
        if (count > 0) Car.Speed *= .6f;
        return count;
    }
}
