using UnityEngine;

/// <summary>
/// Bike-to-bike shoves between the grounded, upright riders: the player, the rivals and the active
/// police rider. Two bikes closer than 2.4 along the road and 1.1 across are pushed apart sideways.
/// A player steering into a rider at over 2 units/s shoves it four times as far as it shoves back.
/// </summary>
public static class RashRiderContacts
{
    const float Length = 2.4f, Width = 1.1f;

    public static void Resolve(RashRaceState race, RashPolice police, bool playerAirborne, float[] rivalJumps, bool policeAirborne, float playerLateralSpeed)
    {
        var rivals = race.Rivals;
        bool playerUp = race.State == RashRaceState.Phase.Running && race.PlayerDown == 0 && !playerAirborne;
        int count = rivals.Length + 1;
        for (int a = 0; a < count; a++)
        {
            RashRaceState.Rival first = a < rivals.Length ? rivals[a] : police.Rider;
            if (!Grounded(first, a, rivals.Length, rivalJumps, police, policeAirborne)) continue;
            if (playerUp && Mathf.Abs(first.Distance - race.PlayerDistance) < Length && Mathf.Abs(first.Lane - race.PlayerLane) < Width)
            {
                float side = first.Lane >= race.PlayerLane ? 1 : -1, overlap = Width - Mathf.Abs(first.Lane - race.PlayerLane);
                // The player's share of the push is small when it was steering into the rider.
                float playerShare = playerLateralSpeed * side > 2 ? .2f : .5f;
                race.PlayerLane -= side * overlap * playerShare;
                first.Lane += side * overlap * (1 - playerShare);
                if (playerShare < .5f) { first.Reaction = Mathf.Max(first.Reaction, .25f); first.HitSide = side; }
                race.Bump();
            }
            for (int b = a + 1; b < count; b++)
            {
                RashRaceState.Rival second = b < rivals.Length ? rivals[b] : police.Rider;
                if (!Grounded(second, b, rivals.Length, rivalJumps, police, policeAirborne)) continue;
                if (Mathf.Abs(first.Distance - second.Distance) >= Length || Mathf.Abs(first.Lane - second.Lane) >= Width) continue;
                float side = second.Lane >= first.Lane ? 1 : -1, half = (Width - Mathf.Abs(first.Lane - second.Lane)) * .5f;
                first.Lane -= side * half; second.Lane += side * half;
            }
        }
    }

    static bool Grounded(RashRaceState.Rival rider, int index, int rivalCount, float[] rivalJumps, RashPolice police, bool policeAirborne)
    {
        if (rider.Down > 0 || rider.Finished) return false;
        if (index < rivalCount) return index >= rivalJumps.Length || rivalJumps[index] <= 0;
        return police.Active && !policeAirborne;
    }
}
