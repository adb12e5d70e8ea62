using UnityEngine;

/// <summary>
/// The fallen-rider sequence on a bike root. While a rider is down with the bike the rider lies in
/// its crash pose; once it is thrown or parted from the bike, the root sits at the rider's feet (the
/// prototype moves it there), the rider shows the thrown, lying or running pose, and the fallen bike
/// is drawn on its own at the bike position.
/// </summary>
public sealed class RashPlayerRecovery : MonoBehaviour
{
    RashRiderAnimation riderAnimation;
    Transform fallenBike;
    SpriteRenderer fallenImage;
    /// <summary>
    /// Initialize's figure height is the world height of a 64-pixel standing figure; 3.8 =
    /// 64 x 0.059375 keeps the native scale, and other values scale the fallen bike to match.
    /// </summary>
    public void Initialize(RashRiderAnimation animation, float figureHeight, bool isPlayer)
    {
        riderAnimation = animation;
        if (!fallenBike)
        {
            fallenBike = new GameObject(name + " fallen bike").transform;
            fallenImage = fallenBike.gameObject.AddComponent<SpriteRenderer>();
        }
        fallenBike.localScale = Vector3.one * (figureHeight / 64f / RashRiderAnimation.UnitsPerPixel);
        fallenBike.gameObject.SetActive(false);
    }
    public void Present(RashRaceState race)
    {
        if (race == null) { Show(false, RashRaceState.Recovery.None, Vector2.zero, Vector2.zero); return; }
        // The player walks with the stick, so a sideways push turns the figure that way.
        Vector2 walk = race.WalkInput;
        Show(race.PlayerDown > 0, race.PlayerRecovery, race.FootPosition, race.BikePosition, Mathf.Abs(walk.x) > .1f ? walk.x < 0 : (bool?)null);
    }
    public void PresentRival(RashRaceState.Rival rider)
    {
        if (rider == null) return;
        Show(rider.Down > 0, rider.RecoveryState, rider.FootPosition, rider.BikePosition);
    }
    /// <summary>Positions are (lane, distance).</summary>
    void Show(bool down, RashRaceState.Recovery state, Vector2 foot, Vector2 bike, bool? facing = null)
    {
        bool apart = down && state != RashRaceState.Recovery.None;
        // Otherwise the rider faces the bike it runs back to.
        bool left = facing ?? bike.x < foot.x;
        if (riderAnimation) riderAnimation.SetPose(!down ? null : state == RashRaceState.Recovery.Thrown ? "thrown" : state == RashRaceState.Recovery.Running ? "run" : "down", left);
        if (!fallenBike) return;
        fallenBike.gameObject.SetActive(apart && gameObject.activeInHierarchy);
        if (!apart) return;
        fallenBike.position = RashCourse.Point(bike.y, bike.x);
        fallenImage.sprite = riderAnimation ? riderAnimation.Frame("bike_down", 0) : null;
        fallenImage.flipX = !left;
    }
    void OnEnable() => Camera.onPreCull += Face;
    void OnDisable()
    {
        Camera.onPreCull -= Face;
        if (fallenBike) fallenBike.gameObject.SetActive(false);
    }
    void Face(Camera camera)
    {
        if (fallenBike && fallenBike.gameObject.activeSelf) fallenBike.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0);
    }
    void OnDestroy()
    {
        if (fallenBike) Destroy(fallenBike.gameObject);
    }
}
