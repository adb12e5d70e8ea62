using UnityEngine;

/// <summary>
/// Car-on-car crashes at junctions: a crossing car whose footprint meets a highway car's within
/// 400 units of the player is wrecked where it stands, and the highway car stops dead.
/// </summary>
public static class RashVehicleContacts
{
    /// <summary>Returns the number of crossing cars wrecked this step.</summary>
    public static int Resolve(RashTraffic traffic, RashCrossTraffic crossTraffic, float playerDistance)
    {
        int struck = 0;
        foreach (var cross in crossTraffic.Cars)
        {
            if (!cross.Active || cross.Wrecked || Mathf.Abs(cross.Distance - playerDistance) > 400) continue;
            foreach (var car in traffic.Cars)
            {
                // A crossing car lies across the road: 8.36 along the lanes, 4.18 along the course.
                if (Mathf.Abs(car.Lane - cross.Lane) >= 2.09f + 4.18f || Mathf.Abs(car.Distance - cross.Distance) >= 4.18f + 2.09f) continue;
                cross.Wrecked = true; car.Speed = 0; struck++;
                break;
            }
        }
        return struck;
    }
}
