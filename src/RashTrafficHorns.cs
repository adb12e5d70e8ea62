using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Decides when traffic honks at the player. A highway car honks at most once per approach, when
/// it comes within 14 units along the road and 3.5 lanes across; a crossing car when it is within
/// 30 units and 14 lanes. Each approach honks with the given chance, and a car stays quiet for 4 s
/// after a honk.
/// </summary>
public sealed class RashTrafficHorns
{
    const float QuietSeconds = 4f;
    readonly float chance;
    readonly HashSet<object> near = new HashSet<object>();
    readonly Dictionary<object, float> quietUntil = new Dictionary<object, float>();
    public RashTrafficHorns(float honkChance)
    {
        chance = honkChance;
    }
    /// <summary>play receives the honking car's distance and lane.</summary>
    public void Step(RashRaceState race, RashTraffic traffic, RashCrossTraffic crossTraffic, Action<float, float> play)
    {
        float z = race.PlayerDistance, lane = race.PlayerLane, now = race.Elapsed;
        foreach (RashTraffic.Car car in traffic.Cars)
            Check(car, car.Distance, car.Lane, Mathf.Abs(car.Distance - z) < 14f && Mathf.Abs(car.Lane - lane) < 3.5f, now, play);
        foreach (RashCrossTraffic.Car car in crossTraffic.Cars)
            Check(car, car.Distance, car.Lane, car.Active && !car.Wrecked && Mathf.Abs(car.Distance - z) < 30f && Mathf.Abs(car.Lane - lane) < 14f, now, play);
    }
    void Check(object car, float distance, float lane, bool close, float now, Action<float, float> play)
    {
        if (!close) { near.Remove(car); return; }
        if (!near.Add(car)) return;
        if (quietUntil.TryGetValue(car, out float until) && now < until) return;
        if (UnityEngine.Random.value >= chance) return;
        quietUntil[car] = now + QuietSeconds;
        play(distance, lane);
    }
    public void Reset()
    {
        near.Clear();
        quietUntil.Clear();
    }
}
