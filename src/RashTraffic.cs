using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Highway traffic both ways around the player: half the cars ride with the race on their side of
/// the road, half come the other way (the sides swap in left-hand-traffic countries). Cars left
/// behind, or far ahead, are moved to a new spot near the player.
/// </summary>
public sealed class RashTraffic
{
    public sealed class Car
    {
        /// <summary>Speed is signed, negative for oncoming cars; FacingSpeed keeps the heading while a wrecked car stands.</summary>
        public float Distance, PreviousDistance, Lane, Speed, FacingSpeed;
        public int NativeType, Paint;
        /// <summary>True on the step the car was moved to a new spot, so that step is not swept.</summary>
        public bool Respawned;
    }

    /// <summary>Half the footprint (4.18 wide, 8.36 long) plus the rider radius 0.45.</summary>
    const float HalfWidth = 2.09f + .45f, HalfLength = 4.18f + .45f;
    const int Count = 8;
    public readonly List<Car> Cars = new List<Car>();
    int country;
    bool leftTraffic;

    public RashTraffic()
    {
        for (int i = 0; i < Count; i++) Cars.Add(new Car());
        Reset();
    }

    public void SetCountry(int trackIndex)
    {
        country = trackIndex;
        leftTraffic = RashCountryCatalog.Get(trackIndex).leftTraffic;
        Reset();
    }

    /// <summary>
    /// Even cars ride with the race, odd cars oncoming, spread ahead of the start line. Each keeps
    /// to the middle of its half of the road, 3.6 or 4.2 from the centre line, leaving a gap to ride
    /// between the two streams.
    /// </summary>
    public void Reset()
    {
        if (RashCourse.Data != null && RashCourse.CountryIndex >= 0 && RashCourse.CountryIndex != country) SetCountry(RashCourse.CountryIndex);
        for (int i = 0; i < Cars.Count; i++)
        {
            var car = Cars[i];
            bool oncoming = i % 2 == 1;
            float side = (oncoming ? -1 : 1) * (leftTraffic ? -1 : 1);
            car.Lane = side * (i / 2 % 2 == 0 ? 3.6f : 4.2f);
            float cruise = 21 + (i * 7 % 5) * 2.5f;
            car.Speed = car.FacingSpeed = oncoming ? -cruise : cruise;
            car.Distance = car.PreviousDistance = 18 + (oncoming ? 320 : 110) + i / 2 * (oncoming ? 150 : 120);
            car.NativeType = (i * 5 + country * 3) & 15;
            car.Paint = (i * 3 + country * 2 + 1) % 10;
            car.Respawned = false;
        }
    }

    /// <summary>
    /// Moves the cars. A car more than 120 behind the player (or a same-way car 800 ahead) is put
    /// back at a random spot ahead (or just behind), at its cruise speed again.
    /// </summary>
    public void Step(float dt, float playerDistance)
    {
        foreach (var car in Cars)
        {
            car.Respawned = false;
            car.PreviousDistance = car.Distance;
            car.Distance += car.Speed * dt;
            float gap = car.Distance - playerDistance;
            if (gap > -120 && gap < 800) continue;
            car.Distance = car.PreviousDistance = gap >= 800 ? playerDistance - 110 : playerDistance + UnityEngine.Random.Range(320f, 700f);
            car.Speed = car.FacingSpeed;
            car.Paint = UnityEngine.Random.Range(0, 10);
            car.Respawned = true;
        }
    }

    /// <summary>Riders swerve around cars they would reach within their look-ahead time.</summary>
    public void PlanAvoidance(RashRaceState race)
    {
        foreach (var car in Cars) Avoid(race, car);
    }

    /// <summary>
    /// Rivals that would reach this car within 0.6 s plus 0.15 s per level pick a lane beside it;
    /// slower reactions on early levels let some of them hit it.
    /// </summary>
    public static void Avoid(RashRaceState race, Car car)
    {
        float look = .6f + .15f * race.Level;
        foreach (var r in race.Rivals)
        {
            if (r.Down > 0 || r.Finished || r.avoidTime > 0 || Mathf.Abs(car.Lane - r.Lane) > 3.2f) continue;
            float ahead = car.Distance - r.Distance, closing = r.Speed - car.Speed;
            if (ahead <= 0 || closing <= 0 || ahead > closing * look + 9) continue;
            float side = r.Lane >= car.Lane ? 1 : -1;
            if (Mathf.Abs(car.Lane + side * 4.4f) > 6.5f) side = -side;
            r.avoidLane = car.Lane + side * 4.4f;
            r.avoidTime = .8f;
        }
    }

    /// <summary>
    /// Swept test of a rider moving from (oldZ, oldLane) to (z, lane) against the car moving from
    /// PreviousDistance to Distance on Lane, in the car's frame. contact is the fraction of the step
    /// at first touch (0 if already touching). Pure geometry, so it also works with swapped axes.
    /// </summary>
    public static bool HitTime(Car car, float oldZ, float oldLane, float z, float lane, out float contact)
    {
        contact = 0f;
        float x = oldLane - car.Lane, y = oldZ - car.PreviousDistance;
        float dx = lane - car.Lane - x, dy = z - car.Distance - y;
        float enter = 0f, exit = 1f;
        if (!Slab(x, dx, HalfWidth, ref enter, ref exit) || !Slab(y, dy, HalfLength, ref enter, ref exit)) return false;
        contact = enter;
        return true;
    }

    static bool Slab(float start, float delta, float half, ref float enter, ref float exit)
    {
        if (Mathf.Abs(delta) < 1e-6f) return Mathf.Abs(start) <= half;
        float a = (-half - start) / delta, b = (half - start) / delta;
        if (a > b) { float t = a; a = b; b = t; }
        enter = Mathf.Max(enter, a); exit = Mathf.Min(exit, b);
        return enter <= exit;
    }
}
