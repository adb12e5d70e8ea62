/*
 * Decides whether and how a rider is thrown after hitting traffic. The throw is described as a
 * ground offset, a peak height and a daze flag. The highway checks compare the rider's lane before
 * impact with the car's lane, and the hit point with where the car was at the moment of contact.
 */
using UnityEngine;

public sealed class RashCrashFlight {
    public Vector2 Offset;
    public float Height;
    public bool Dazed;
    public static RashCrashFlight HeadOn(float speed)
        => new RashCrashFlight { Offset = new Vector2(1.5f, -Mathf.Clamp(speed * .32f, 12, 24)), Height = 2.2f, Dazed = true };

    public static RashCrashFlight OverRoof(float speed)
        => new RashCrashFlight { Offset = new Vector2(1.5f, Mathf.Clamp(speed * .28f, 12, 22)), Height = 4.6f, Dazed = false };

    /// <summary>Rider flight after hitting highway traffic, or null when the rider is not thrown.</summary>
    public static RashCrashFlight Highway(RashTraffic.Car car, float speed, float beforeZ,
        float beforeLane, float hitZ, float hitLane, float contact) {
        // The car's distance at contact, interpolated between its previous and current distance by
        // the contact fraction.
        float along = hitZ - Mathf.Lerp(car.PreviousDistance, car.Distance, contact);
        if (Mathf.Abs(beforeLane - car.Lane) > 2.09f && Mathf.Abs(along) < 4.18f) return OverRoof(speed);
        // Against a car with negative speed the closing speeds add; for example, 40 against -20
        // gives HeadOn(60), with offset y -19.2.
        return car.Speed < 0 ? HeadOn(speed - car.Speed) : null;
    }

    public static bool HighwayFront(RashTraffic.Car car, float beforeLane, float hitZ, float contact) {
        float along = hitZ - Mathf.Lerp(car.PreviousDistance, car.Distance, contact);
        // The same roof test as Highway, plus the contact must lie ahead of the car in the
        // direction it faces.
        return Mathf.Abs(beforeLane - car.Lane) > 2.09f && Mathf.Abs(along) < 4.18f
            && along * (car.FacingSpeed < 0 ? -1 : 1) > 0;
    }

    /// <summary>True for front contacts with crossing traffic; side impacts shove only.</summary>
    public static bool CrossingFront(RashCrossTraffic.Car car, float hitLane, float contact)
        => (hitLane - Mathf.Lerp(car.PreviousLane, car.Lane, contact)) * car.Direction >= 4.18f;
}
