using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Thrown oil cans: each flies sideways and up from the thrower, lands and lies as a slippery slick
/// for 30 s. At most 8 exist; the oldest goes first.
/// </summary>
public sealed class RashOilCans
{
    public sealed class Can
    {
        public float Distance, Lane, Height, Age;
        public bool Landed;
        public readonly RashRoadObstacle Slick = new RashRoadObstacle { Effect = RashRoadObstacle.EffectKind.Slippery, Radius = 1.25f, Name = "OIL SLICK" };
        public int owner;
        public float forward, sideways, rise;
    }

    const int MaxCans = 8;
    const float Life = 30, Gravity = 24, Reach = 1.5f;
    public readonly List<Can> Cans = new List<Can>();

    public void Reset() { Cans.Clear(); }

    /// <summary>owner is -1 for the player, else the rival index. left throws toward lower lanes.</summary>
    public void Throw(int owner, float distance, float lane, float speed, bool left)
    {
        if (Cans.Count >= MaxCans) Cans.RemoveAt(0);
        Cans.Add(new Can { owner = owner, Distance = distance, Lane = lane, Height = 1.2f, forward = speed * .9f, sideways = left ? -5 : 5, rise = 4 });
    }

    /// <summary>
    /// Flies and lands the cans, then lets landed slicks touch every grounded rider who is up within
    /// 1.5 units (a thrower is spared by its own can for its first 1.5 s). Returns the number of new
    /// touches.
    /// </summary>
    public int Step(float dt, RashRaceState race, RashHazardMotion playerHazards, bool playerAirborne, float[] rivalJumps)
    {
        int touches = 0;
        for (int k = Cans.Count - 1; k >= 0; k--)
        {
            var can = Cans[k];
            can.Age += dt;
            if (can.Age > Life || can.Landed && can.Distance < race.PlayerDistance - 300) { Cans.RemoveAt(k); continue; }
            if (!can.Landed)
            {
                can.Distance += can.forward * dt; can.Lane = Mathf.Clamp(can.Lane + can.sideways * dt, -17, 17);
                can.Height += can.rise * dt - .5f * Gravity * dt * dt; can.rise -= Gravity * dt;
                if (can.Height <= 0) { can.Height = 0; can.Landed = true; can.Slick.Distance = can.Distance; can.Slick.Lane = can.Lane; }
                continue;
            }
            bool fresh = can.Age < 1.5f;
            if (race.PlayerDown == 0 && !playerAirborne && !(fresh && can.owner == -1) && Near(can, race.PlayerDistance, race.PlayerLane) && playerHazards.Touch(can.Slick, race.PlayerLane)) touches++;
            for (int i = 0; i < race.Rivals.Length; i++)
            {
                var r = race.Rivals[i];
                if (r.Down > 0 || r.Finished || i < rivalJumps.Length && rivalJumps[i] > 0 || fresh && can.owner == i) continue;
                if (Near(can, r.Distance, r.Lane) && r.Hazards.Touch(can.Slick, r.Lane)) touches++;
            }
        }
        return touches;
    }

    static bool Near(Can can, float distance, float lane) => Mathf.Abs(distance - can.Distance) < Reach && Mathf.Abs(lane - can.Lane) < Reach;
}
