/*
 * Simulates and draws the roadside population and obstacles of a race course: actors walk, cross
 * the road and get knocked down, obstacles cause slips, ramps or solid hits, and meshes are laid
 * along the course curve. RashRoadActors owns the actor list and advances it each step, while Hit,
 * VehicleHit and Punch knock actors down through one Touches test that reuses RashRoadObstacle's
 * segment check. The visual components read the shared Actor and obstacle objects in
 * Camera.onPreCull and only display their state. RashRoadGeometry builds strip, cross-street and
 * dash meshes from rows sampled through RashCourse.Point. RashHazardMotion turns an obstacle touch
 * into a sideways slide, and RashSecondChance is a phase machine for the job offered when a
 * penalty would take all of the player's cash.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class RashRoadActors
{
    public enum Kind { Pedestrian, SmallAnimal, LargeAnimal, FlagGirl, Vehicle }
    /// <summary>
    /// Mutable state for one actor. Start fields hold the spawn values that Reset restores,
    /// Previous fields hold last step's values so collisions can sweep this step's motion, and Down
    /// is the remaining knocked-down time in seconds.
    /// </summary>
    public sealed class Actor
    {
        public Kind Type; public bool Enabled = true; public float Distance, PreviousDistance, StartDistance, Lane, PreviousLane, StartLane, Down, Radius, SlideSpeed;
        public bool Crosses, StartedCrossing, Immovable, OptionalBull; public float VehicleHitCooldown;
        public int Variant;
        public Vector2 WalkDirection; public float WalkSpan, WalkProgress, WalkAge;
        public string NativeIdle, NativeHit; public int NativeRoadType = -1, NativeModel = -1; public float NativeHeight, WorldHeight;
        public int NativeSound; public int[] NativeSounds; public bool NativeFlip, StartFlip;
    }
    /// <summary>
    /// JumpHeight uses these: a normal jump lasts 0.9 s and peaks at 2.2 units, a ramp jump lasts
    /// 1.6 s and peaks at 4.8.
    /// </summary>
    public const float JumpDuration = .9f, RampDuration = 1.6f, RampHeight = 4.8f;
    public readonly List<Actor> Actors = new List<Actor>();
    /// <summary>
    /// Drives the 35% chance with which each optional bull appears on a reset.
    /// </summary>
    private readonly System.Random encounterRandom = new System.Random();
    public static readonly int[] BrazilPedestrianVariants = new int[1];
    /// <summary>
    /// Previous and Start copies equal the spawn position, so the first step sees no motion. Large
    /// animals get radius 0.7 and every other kind 0.45. Pedestrians take a variant round-robin
    /// from the table by current actor count; other kinds get 0.
    /// </summary>
    public Actor Add(Kind kind, float distance, float lane, bool crosses = false) { var a = new Actor { Type = kind, Distance = distance, PreviousDistance = distance, StartDistance = distance, Lane = lane, PreviousLane = lane, StartLane = lane, Radius = kind == Kind.LargeAnimal ? .7f : .45f, Crosses = crosses, Variant = kind == Kind.Pedestrian ? BrazilPedestrianVariants[Actors.Count % BrazilPedestrianVariants.Length] : 0 }; Actors.Add(a); return a; }
    /// <summary>
    /// Restores each actor to its spawn state. Optional bulls are re-rolled independently each
    /// time, and every other actor is enabled again.
    /// </summary>
    public void Reset() { foreach (var a in Actors) { a.Distance = a.PreviousDistance = a.StartDistance; a.Lane = a.PreviousLane = a.StartLane; a.Enabled = !a.OptionalBull || encounterRandom.NextDouble() < .35; a.VehicleHitCooldown = 0; a.Down = a.SlideSpeed = 0; a.StartedCrossing = false; a.WalkAge = a.WalkProgress = 0; a.NativeFlip = a.StartFlip; } }
    /// <summary>
    /// Advances every enabled actor by dt, relative to the player's distance. Previous values are
    /// saved before any movement so Touches can sweep the motion of this step.
    /// </summary>
    public void Step(float dt, float playerDistance)
    {
        foreach (var actor in Actors)
        {
            if (!actor.Enabled) continue;
            actor.VehicleHitCooldown = Mathf.Max(0, actor.VehicleHitCooldown - dt);
            actor.PreviousLane = actor.Lane; actor.PreviousDistance = actor.Distance;
            if (actor.Down > 0)
            {
                // A knocked-down actor skids along the road only, never sideways.
                float next = Mathf.MoveTowards(actor.SlideSpeed, 0, dt * 15), interval = Mathf.Min(dt, Mathf.Abs(actor.SlideSpeed) / 15);
                // Slide speed decays at 15 units/s² and the interval is clipped to the time left
                // before it reaches zero, so the average-speed step is exact. Example: speed 7.5,
                // dt 0.1 gives next 6, interval 0.1, and the actor moves 0.675.
                actor.Distance += (actor.SlideSpeed + next) * .5f * interval; actor.SlideSpeed = next; actor.Down = Mathf.Max(0, actor.Down - dt);
            }
            else
            {
                // A scripted walk runs only while the actor is within 100 units of the player and
                // span remains, at 0.65 units/s capped at what is left. Example: span 1, progress
                // 0.9, dt 0.5 gives delta min(0.1, 0.325) = 0.1.
                if (actor.WalkSpan > 0 && Mathf.Abs(actor.Distance - playerDistance) < 100 && actor.WalkProgress < actor.WalkSpan)
                {
                    float delta = Mathf.Min(actor.WalkSpan - actor.WalkProgress, Mathf.Max(0, dt) * .65f);
                    actor.WalkProgress += delta; actor.WalkAge += dt;
                    actor.Lane += actor.WalkDirection.x * delta; actor.Distance += actor.WalkDirection.y * delta;
                    // Facing changes only when the sideways part of the walk exceeds 0.1, so a
                    // mostly forward walk keeps the current flip.
                    if (Mathf.Abs(actor.WalkDirection.x) > .1f) actor.NativeFlip = actor.WalkDirection.x < 0;
                }
                if (actor.Type == Kind.Pedestrian)
                {
                    // Crossing starts once the actor is less than 100 units ahead of the player
                    // and no more than 20 behind; StartedCrossing then stays set until Reset.
                    if (actor.Crosses && actor.Distance - playerDistance < 100 && actor.Distance > playerDistance - 20) actor.StartedCrossing = true;
                    // The pedestrian walks to the mirrored lane; from lane 3 at 2.4 units/s it
                    // reaches -3 after 2.5 s.
                    if (actor.StartedCrossing) actor.Lane = Mathf.MoveTowards(actor.Lane, -actor.StartLane, dt * (actor.Type == Kind.Pedestrian ? 2.4f : 3.6f));
                }
            }
        }
    }
    /// <summary>
    /// Sweeps the player from (fromDistance, fromLane) to (distance, lane). An immovable actor
    /// reports contact without falling; animals also slide at 7.5 in the player's direction of
    /// travel, while pedestrians just drop.
    /// </summary>
    public bool Hit(Actor actor, float fromDistance, float fromLane, float distance, float lane)
    {
        if (!Touches(actor, fromDistance, fromLane, distance, lane)) return false;
        if (actor.Immovable) return true;
        KnockDown(actor);
        if (actor.Type == Kind.SmallAnimal || actor.Type == Kind.LargeAnimal) actor.SlideSpeed = distance < fromDistance ? -7.5f : 7.5f;
        return true;
    }
    public bool VehicleHit(Actor actor, float oldDistance, float oldLane, float distance, float lane, float radius)
    {
        // Vehicles only knock down pedestrians.
        if (!actor.Enabled || actor.Immovable || actor.Type != Kind.Pedestrian || actor.VehicleHitCooldown > 0) return false;
        // A knocked-down body is skipped unless the vehicle actually changed position
        // between frames.
        if (actor.Down > 0 && Mathf.Abs(distance - oldDistance) + Mathf.Abs(lane - oldLane) < .001f) return false;
        // The vehicle's radius is added for the test only, so Touches checks the vehicle's
        // footprint, and the radius is restored before the result is used.
        float original = actor.Radius; actor.Radius += radius;
        bool touched = Touches(actor, oldDistance, oldLane, distance, lane);
        actor.Radius = original;
        if (!touched) return false;
        KnockDown(actor);
        // The one-second cooldown stops the same contact from knocking the pedestrian down again
        // on the following steps.
        actor.VehicleHitCooldown = 1;
        actor.SlideSpeed = distance < oldDistance ? -6 : 6;
        return true;
    }
    /// <summary>
    /// No contact test is done here; only a standing, enabled pedestrian can be punched.
    /// </summary>
    public bool Punch(Actor actor)
    {
        if (!actor.Enabled || actor.Type != Kind.Pedestrian || actor.Down > 0) return false;
        KnockDown(actor);
        return true;
    }
    /// <summary>
    /// Every knockdown lasts 5 s from zero speed; callers set a slide speed afterwards when needed.
    /// </summary>
    private static void KnockDown(Actor actor) { actor.Down = 5; actor.SlideSpeed = 0; }
    /// <summary>
    /// Broad phase along distance first: combined radius is the actor's plus 0.45, and the actor's
    /// distance span this step must overlap the swept span. Example: actor 50 to 51, sweep 40 to
    /// 45, radius 0.9: 50 &gt; 45.9, so no contact.
    /// </summary>
    public bool Touches(Actor actor, float fromDistance, float fromLane, float distance, float lane)
    {
        if (!actor.Enabled) return false;
        float radius = actor.Radius + .45f;
        if (Mathf.Max(actor.PreviousDistance, actor.Distance) < Mathf.Min(fromDistance, distance) - radius ||
            Mathf.Min(actor.PreviousDistance, actor.Distance) > Mathf.Max(fromDistance, distance) + radius) return false;
        // Compare the segment in this actor's moving coordinate frame, so an
        // actor that moved this frame adds its own motion to the approach.
        var moving = new RashRoadObstacle { Distance = actor.Distance, Lane = 0, Radius = actor.Radius };
        if (!moving.Intersects(fromDistance - actor.PreviousDistance + actor.Distance, fromLane - actor.PreviousLane, distance, lane - actor.Lane)) return false;
        return true;
    }
    /// <summary>
    /// remaining is the jump time left; height follows a sine arc over the duration. Example:
    /// normal jump with 0.45 s left gives sin(π·0.5)·2.2 = 2.2, the peak; zero or less gives 0.
    /// </summary>
    public static float JumpHeight(float remaining, bool ramp = false) => remaining <= 0 ? 0 : Mathf.Sin(Mathf.PI * Mathf.Clamp01(1 - remaining / (ramp ? RampDuration : JumpDuration))) * (ramp ? RampHeight : 2.2f);
}
/// <summary>
/// Sprite view of one actor; Initialize must run first, after which Prepare sets facing and frame
/// for each camera before it culls.
/// </summary>
public sealed class RashRoadActorVisual : MonoBehaviour
{
    [Serializable] private class FrameInfo { public string name; public float height; }
    [Serializable] private class Library { public FrameInfo[] frames; }
    private RashRoadActors.Actor actor; private SpriteRenderer image; private Sprite idle, hit;
    public bool IsDown => actor != null && actor.Down > 0;
    public void Initialize(RashRoadActors.Actor value)
    {
        actor = value; image = GetComponent<SpriteRenderer>();
        // Flag girls are not rendered as generic runner sprites.
        if (actor.Type == RashRoadActors.Kind.FlagGirl) return;
        // NativeIdle and NativeHit, when set, replace the default resource paths built from this
        // name.
        string name = actor.Type == RashRoadActors.Kind.Pedestrian ? "pedestrian_" + actor.Variant : actor.Type == RashRoadActors.Kind.SmallAnimal ? "animal_small" : "animal_large";
        var idleTexture = Resources.Load<Texture2D>("RoadRash3/" + (actor.NativeIdle ?? "Population/" + name + "_idle"));
        var hitTexture = Resources.Load<Texture2D>("RoadRash3/" + (actor.NativeHit ?? "Population/" + name + "_hit"));
        image.flipX = actor.NativeFlip;
        // If either texture is missing no sprites are made, and Prepare falls back to tipping the
        // object over.
        if (idleTexture == null || hitTexture == null) return;
        float targetHeight = actor.Type == RashRoadActors.Kind.Pedestrian ? 2.97f : (actor.Type == RashRoadActors.Kind.SmallAnimal ? 1.4f : 2.8f);
        if (actor.WorldHeight > 0) targetHeight = actor.WorldHeight;
        var metadata = Resources.Load<TextAsset>("RoadRash3/Population/population_clips");
        float nativeHeight = 36;
        // Native pixel height comes from the idle entry in the clip metadata, defaulting to 36,
        // and NativeHeight overrides it.
        if (metadata != null) foreach (var frame in JsonUtility.FromJson<Library>(metadata.text).frames) if (frame.name == name + "_idle") nativeHeight = frame.height;
        if (actor.NativeHeight > 0) nativeHeight = actor.NativeHeight;
        // Dividing pixels by target world height makes the sprite stand targetHeight units tall;
        // 36 / 2.97 gives about 12.1 pixels per unit.
        float pixelsPerUnit = nativeHeight / targetHeight;
        // Pivot y=.05 lifts the sprite slightly off the floor.
        idle = Sprite.Create(idleTexture, new Rect(0, 0, idleTexture.width, idleTexture.height), new Vector2(.5f, .05f), pixelsPerUnit);
        hit = Sprite.Create(hitTexture, new Rect(0, 0, hitTexture.width, hitTexture.height), new Vector2(.5f, .05f), pixelsPerUnit);
        image.sprite = idle; image.flipX = actor.NativeFlip;
    }
    /// <summary>
    /// Subscribing only while enabled keeps disabled visuals out of every camera's pre-cull pass.
    /// </summary>
    private void OnEnable() { Camera.onPreCull += Prepare; }
    private void OnDisable() { Camera.onPreCull -= Prepare; }
    private void Prepare(Camera camera)
    {
        if (actor == null) return;
        if (idle != null && hit != null)
        {
            image.flipX = actor.NativeFlip; image.sprite = IsDown ? hit : idle;
            // Sprites stay camera-parallel, including while knocked down.
            // Lying down is the hit frame, not a rotation.
            transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, 0);
            return;
        }
        // Without sprites the object tips 85 degrees over the first 0.18 s of a knockdown; Down
        // starts at 5, so 5 - Down is elapsed time. Example: Down 4.91 gives 0.09 / 0.18 = 0.5, a
        // 42.5 degree tilt.
        float tip = IsDown ? Mathf.Clamp01((5 - actor.Down) / .18f) : 0;
        transform.rotation = Quaternion.Euler(0, camera.transform.eulerAngles.y, -85 * tip);
    }
    /// <summary>
    /// The sprites were created at runtime in Initialize, so this component destroys them.
    /// </summary>
    private void OnDestroy() { if (idle) Destroy(idle); if (hit) Destroy(hit); }
}
public static class RashRoadGeometry
{
    // Road strips are built from 6-unit rows.
    public const float Step = 6, Landscape = 170;
    // Cross streets sit slightly above the road surface.
    public const float IntersectionLift = .045f;
    /// <summary>
    /// A junction reaches two native units each side of its centre.
    /// </summary>
    public static float HalfJunction => RashCourse.UnitsPerNative * 2;
    /// <summary>
    /// The small tolerance makes a point exactly on a junction edge count as outside.
    /// </summary>
    public static bool Junction(float z) { foreach (float center in RashCourse.Intersections) if (Mathf.Abs(z - center) < HalfJunction - .0001f) return true; return false; }
    /// <summary>
    /// Returns sorted, unique distances: both ends, every multiple of 6 inside, and any junction
    /// edges inside, so mesh rows meet junction borders exactly. Example without junctions: Rows(0,
    /// 14) is 0, 6, 12, 14.
    /// </summary>
    public static float[] Rows(float from, float to)
    {
        var rows = new SortedSet<float> { from, to };
        for (float z = Mathf.Ceil(from / Step) * Step; z < to; z += Step) rows.Add(z);
        foreach (float center in RashCourse.Intersections) foreach (float edge in new[] { center - HalfJunction, center + HalfJunction }) if (edge > from && edge < to) rows.Add(edge);
        var values = new float[rows.Count]; rows.CopyTo(values); return values;
    }
    /// <summary>
    /// Places two vertices per row at the left and right offsets and one quad per gap; v = distance
    /// / 6 tiles the texture once per row step.
    /// </summary>
    public static Mesh Strip(string name, float length, float left, float right, float lift, bool verge = false, bool dashed = false, bool edge = false)
    {
        var rows = Rows(0, length); var vertices = new Vector3[rows.Length * 2]; var uv = new Vector2[vertices.Length]; var triangles = new System.Collections.Generic.List<int>();
        for (int i = 0; i < rows.Length; i++)
        {
            vertices[i * 2] = RashCourse.Point(rows[i], left) + Vector3.up * lift; vertices[i * 2 + 1] = RashCourse.Point(rows[i], right) + Vector3.up * lift;
            uv[i * 2] = new Vector2(0, rows[i] / Step); uv[i * 2 + 1] = new Vector2(1, rows[i] / Step);
            if (i < rows.Length - 1)
            {
                float center = (rows[i] + rows[i + 1]) * .5f;
                // Verge and edge strips leave a hole where a junction crosses the road.
                if ((verge || edge) && Junction(center)) continue;
                // Dashed strips skip every odd 6-unit band: centre 9 floors to band 1 and is
                // skipped, centre 3 is band 0 and drawn.
                if (dashed && Mathf.FloorToInt(center / Step) % 2 == 1) continue;
                int j = i * 2;
                triangles.AddRange(new[] { j, j + 2, j + 1, j + 1, j + 2, j + 3 });
            }
        }
        return Mesh(name, vertices, uv, triangles);
    }

    public static Mesh Intersection(float distance)
    {
        // The cross street spans the whole landscape, with its marks at fixed
        // offsets on both sides of the road centre.
        float[] rows = Rows(distance - HalfJunction, distance + HalfJunction);
        float half = 7.734375f;
        // Each column becomes a line of vertices: the landscape edges, plus a 2.8-wide mark band
        // on each side of the road.
        float[] columns = { -Landscape, -half - 2.8f, -half, half, half + 2.8f, Landscape };
        var vertices = new Vector3[rows.Length * columns.Length]; var uv = new Vector2[vertices.Length]; var triangles = new List<int>();
        for (int i = 0; i < rows.Length; i++)
        {
            for (int k = 0; k < columns.Length; k++)
            {
                int j = i * columns.Length + k;
                vertices[j] = RashCourse.Point(rows[i], columns[k]) + Vector3.up * IntersectionLift;
                // u = lateral offset / 12, so the texture tiles every 12 units across the street.
                uv[j] = new Vector2(columns[k] / 12, rows[i] / Step);
                if (i < rows.Length - 1 && k < columns.Length - 1) triangles.AddRange(new[] { j, j + columns.Length, j + 1, j + 1, j + columns.Length, j + columns.Length + 1 });
            }
        }
        return Mesh("Conforming cross street", vertices, uv, triangles);
    }
    /// <summary>
    /// Scans triangles in order in the XZ plane using barycentric weights and returns the first
    /// match, skipping degenerate ones; the small tolerance lets points on shared edges still
    /// match. Throws when no triangle lies under the point.
    /// </summary>
    public static float SurfaceHeight(Mesh surface, Vector3 point)
    {
        // Interpolates the height of the surface triangle under the point.
        int[] t = surface.triangles; Vector3[] v = surface.vertices;
        for (int i = 0; i < t.Length; i += 3)
        {
            Vector3 a = v[t[i]], b = v[t[i + 1]], c = v[t[i + 2]];
            float den = (b.z - c.z) * (a.x - c.x) + (c.x - b.x) * (a.z - c.z);
            if (Mathf.Abs(den) < 1e-6f) continue;
            float wa = ((b.z - c.z) * (point.x - c.x) + (c.x - b.x) * (point.z - c.z)) / den;
            float wb = ((c.z - a.z) * (point.x - c.x) + (a.x - c.x) * (point.z - c.z)) / den;
            if (wa >= -1e-4f && wb >= -1e-4f && wa + wb <= 1.0001f) return wa * a.y + wb * b.y + (1 - wa - wb) * c.y;
        }
        throw new InvalidOperationException("Cross-street marking outside asphalt mesh");
    }
    /// <summary>
    /// Builds a quad 0.12 long along the road and 3 wide around lane, each corner 0.03 above the
    /// surface beneath it; the surface must cover all four corners.
    /// </summary>
    public static Mesh CrossDash(Mesh surface, float distance, float lane)
    {
        var vertices = new Vector3[4]; int n = 0;
        foreach (float z in new[] { distance - .06f, distance + .06f })
        foreach (float side in new[] { lane - .75f * 2, lane + .75f * 2 })
        { var p = RashCourse.Point(z, side); p.y = SurfaceHeight(surface, p) + .03f; vertices[n++] = p; }
        return Mesh("Cross street center dash", vertices, new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one }, new System.Collections.Generic.List<int> { 0, 2, 1, 1, 2, 3 });
    }
    /// <summary>
    /// The 32-bit index format lets a mesh exceed 65,535 vertices.
    /// </summary>
    private static Mesh Mesh(string name, Vector3[] vertices, Vector2[] uv, System.Collections.Generic.List<int> triangles)
    { var mesh = new Mesh { name = name, indexFormat = UnityEngine.Rendering.IndexFormat.UInt32, vertices = vertices, uv = uv }; mesh.SetTriangles(triangles, 0); mesh.RecalculateNormals(); mesh.RecalculateBounds(); return mesh; }
}
public sealed class RashRoadObstacle
{
    public enum EffectKind { Solid, Slippery, Ramp, None = Solid }
    public EffectKind Effect;
    public float Distance, Lane, Radius;
    public string Name;
    public int NativeType = -1;
    public int NativeModel = -1;
    // Breakable scenery falls over after being struck; pylons are the breakable traffic case.
    public bool Breakable, Broken;
    public bool Pylon => NativeModel == 117 || NativeModel == 118;
    public float FallTime;
    public RashRampVisual RampVisual;
    // Types 11-13 cause a short 0.25 s slip; other slippery types last 0.5 s.
    public float SlipDuration => NativeType >= 11 && NativeType <= 13 ? .25f : .5f;
    // Types 0-3 and 11-13 are slippery, 4-8 and 10 are ramps, everything else is solid.
    public static EffectKind NativeEffect(int type) { if (type >= 0 && type <= 3 || type >= 11 && type <= 13) return EffectKind.Slippery; if (type >= 4 && type <= 8 || type == 10) return EffectKind.Ramp; return EffectKind.Solid; }
    /// <summary>
    /// Finds the closest point of the segment to the obstacle in the (lane, distance) plane and
    /// compares it with Radius + 0.45; a near-zero segment tests its start. Example: obstacle at
    /// lane 0, distance 10, radius 0.5; a segment along lane 1 is 1 away, beyond 0.95, so it
    /// misses.
    /// </summary>
    public bool Intersects(float fromDistance, float fromLane, float toDistance, float toLane) { if (Broken) return false; var a = new Vector2(fromLane, fromDistance); var b = new Vector2(toLane, toDistance); var c = new Vector2(Lane, Distance); var ab = b - a; float t = ab.sqrMagnitude > .0001f ? Mathf.Clamp01(Vector2.Dot(c - a, ab) / ab.sqrMagnitude) : 0; return (a + ab * t - c).sqrMagnitude <= (Radius + .45f) * (Radius + .45f); }
    /// <summary>
    /// Only breakable obstacles react; FallTime restarts at 0 for the fall animation.
    /// </summary>
    public void Break() { if (Breakable) { Broken = true; FallTime = 0; } }
}
/// <summary>
/// Slip and ramp state for one rider: Touch arms an effect, Step returns the sideways shift for
/// each step, and Grip drops to 0.35 while a slip runs.
/// </summary>
public sealed class RashHazardMotion
{
    private float side, age;
    private float rampGrace;
    public float Remaining { get; private set; }
    public float Grace { get; private set; }
    public float Grip => Remaining > 0 ? .35f : 1;
    public void Reset() { Grace = age = rampGrace = Remaining = 0; side = 1; }
    public bool Touch(RashRoadObstacle obstacle, float lane)
    {
        if (obstacle.Effect == RashRoadObstacle.EffectKind.Ramp)
        {
            // A ramp cannot trigger again for one second.
            if (rampGrace > 0) return false;
            rampGrace = 1;
            return true;
        }
        if (Grace > 0) return false;
        // After a slip the rider ignores further touches for the slip time plus 0.5 s, after a
        // solid hit for 1 s. Ramps keep their own timer, so they never block these.
        Grace = obstacle.Effect == RashRoadObstacle.EffectKind.Slippery ? obstacle.SlipDuration + .5f : 1;
        // The slide pushes away from the obstacle's lane.
        if (obstacle.Effect == RashRoadObstacle.EffectKind.Slippery) { Remaining = obstacle.SlipDuration; age = 0; side = lane < obstacle.Lane ? -1 : 1; }
        return true;
    }
    public float Step(float dt, float speed)
    {
        // Timing is driven by the physics interval, not by rendering frames.
        Grace = Mathf.Max(0, Grace - dt); rampGrace = Mathf.Max(0, rampGrace - dt);
        // Integrate only the part of the interval that is still slipping, so the
        // slide distance does not depend on where a frame happens to end.
        float slipping = Mathf.Min(dt, Remaining);
        float old = age; age += slipping; Remaining = Mathf.Max(0, Remaining - dt);
        // Integrates velocity 0.6 + 0.4·sin(7t), scaled by side, 2 and speed / 20 capped at 1,
        // from old to age. Example: speed 20, a full 0.5 s slip gives 2·(0.3 + (1 - cos
        // 3.5)·0.4/7), about 0.82 units.
        return side * Mathf.Clamp01(speed / 20) * 2 * ((age - old) * .6f + (Mathf.Cos(old * 7) - Mathf.Cos(age * 7)) * .4f / 7);
    }
}
/// <summary>
/// Initialize stores the ground point and the standing pose; Prepare moves between them as the sign
/// falls.
/// </summary>
public sealed class RashRoadSignVisual : MonoBehaviour
{
    private RashRoadObstacle state; private Vector3 ground, standing; private Quaternion initial; private bool billboard;
    public void Initialize(RashRoadObstacle value, Vector3 position, bool sprite) { state = value; ground = position; standing = transform.position; initial = transform.rotation; billboard = sprite; }
    private void OnEnable() { Camera.onPreCull += Prepare; }
    private void OnDisable() { Camera.onPreCull -= Prepare; }
    private void Prepare(Camera camera)
    {
        if (state == null) return;
        // A broken sign tips over flat onto the ground along the road heading.
        float progress = state.Broken ? Mathf.SmoothStep(0, 1, Mathf.Clamp01(state.FallTime / .2f)) : 0;
        // A standing sign faces the camera when billboarded or keeps its initial yaw; once falling
        // it lines up with the road heading.
        float heading = progress > 0 ? RashCourse.Heading(state.Distance) : billboard ? camera.transform.eulerAngles.y : initial.eulerAngles.y;
        transform.rotation = Quaternion.Euler(90 * progress, heading, 0);
        // The fallen sign rests 0.06 above its ground point.
        transform.position = Vector3.Lerp(standing, ground + Vector3.up * .06f, progress);
    }
}
/// <summary>
/// Tags a scenery object with its model and course position.
/// </summary>
public sealed class RashSceneryDetail : MonoBehaviour
{
    public int Model; public float Distance, Lane;
}
/// <summary>
/// Full-screen black overlay with two modes: a timed fade from black, or an alpha set directly by
/// Rollout.
/// </summary>
public sealed class RashScreenFade : MonoBehaviour
{
    private float duration, age;
    public float Alpha { get; private set; }
    /// <summary>
    /// The 0.01 s minimum keeps Step from dividing by zero.
    /// </summary>
    public void FromBlack(float seconds = .6f) { duration = Mathf.Max(.01f, seconds); age = 0; Alpha = 1; }
    public void Step(float dt) { if (duration <= 0) return; age += Mathf.Max(0, dt); Alpha = 1 - Mathf.Clamp01(age / duration); }
    /// <summary>
    /// Setting duration to 0 stops Step from changing Alpha; the screen darkens between 3.4 and 4
    /// s, so 3.7 s gives 0.5.
    /// </summary>
    public void Rollout(float seconds) { duration = 0; Alpha = Mathf.InverseLerp(3.4f, 4f, seconds); }
    /// <summary>
    /// Depth -10000 draws the overlay above other GUI; color and depth are restored afterwards.
    /// </summary>
    private void OnGUI() { if (Alpha <= 0) return; int oldDepth = GUI.depth; Color old = GUI.color; GUI.depth = -10000; GUI.color = new Color(0, 0, 0, Alpha); GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), Texture2D.whiteTexture); GUI.color = old; GUI.depth = oldDepth; }
}
/// <summary>
/// Phases run None, Offer, Ready, Racing, then Success or Failure.
/// </summary>
public sealed class RashSecondChance
{
    public enum Job { None, Repo, Snitch }
    public enum Phase { None, Offer, Ready, Racing, Success, Failure }
    [Serializable] public sealed class Data { public Job job; public Phase phase; public int country, level = 1, target, beforeCash, initialFalls; public string targetName = ""; public bool secured; public float securedTime; }
    public Data State { get; private set; } = new Data();
    public bool Running => State.phase == Phase.Racing;
    public bool Pending => State.phase == Phase.Offer;
    public bool Exists => State.phase != Phase.None;
    public string Title => State.job == Job.Repo ? "REPO MAN" : "SNITCH";
    public RashWeapon SuppliedWeapon => State.job == Job.Repo ? RashWeapon.Crowbar : RashWeapon.Club;
    /// <summary>
    /// The JSON round trip hands out a separate copy, so callers cannot change State through it.
    /// </summary>
    public Data Export() => JsonUtility.FromJson<Data>(JsonUtility.ToJson(State));
    // Invalid payloads fall back to a clean no-encounter state rather than
    // half-restoring; a race in progress is restored as ready to start.
    public void Restore(Data data) { State = data != null && Valid(data) ? JsonUtility.FromJson<Data>(JsonUtility.ToJson(data)) : new Data(); if (State.phase == Phase.Racing) { State.phase = Phase.Ready; State.secured = false; State.securedTime = 0; } }
    public void Clear() { State = new Data(); }
    /// <summary>
    /// Checks ranges for a non-empty state: country 0 to 6, level 1 to 5, target 0 to 13, cash
    /// within the garage maximum, securedTime finite and between 0 and 6.
    /// </summary>
    public static bool Valid(Data data) { return data == null || data.phase == Phase.None || data.job >= Job.Repo && data.job <= Job.Snitch && data.phase >= Phase.Offer && data.phase <= Phase.Failure && data.country >= 0 && data.country < 7 && data.level >= 1 && data.level <= 5 && data.target >= 0 && data.target < 14 && data.beforeCash >= 0 && data.beforeCash <= RashGarage.MaxCash && data.initialFalls >= 0 && !float.IsNaN(data.securedTime) && !float.IsInfinity(data.securedTime) && data.securedTime >= 0 && data.securedTime <= 6; }
    public bool Offer(string reason, int cashBefore, int penalty, bool unlimited, int country, int level, RashRaceState race, int randomNibble)
    {
        if (Exists || unlimited || penalty <= 0 || cashBefore > penalty) return false;
        // The selector is clamped to 0 to 15 and values below 2 are raised by 2, so the rider
        // index is 0 to 13; nibble 1 becomes 3 and index 1.
        int selector = Mathf.Clamp(randomNibble, 0, 15); if (selector < 2) selector += 2;
        string chosenName = RashCampaignRules.Get(level).riders[selector - 2].name;
        // Find the generated rider with that name; otherwise fall back to the slot itself.
        int chosen = Array.FindIndex(race.Rivals, r => r.Name == chosenName);
        if (chosen < 0) chosen = selector - 2;
        // A "BUSTED" reason gives the snitch job; any other reason gives the repo job.
        State = new Data { job = reason == "BUSTED" ? Job.Snitch : Job.Repo, phase = Phase.Offer, country = country, level = level, target = chosen, beforeCash = cashBefore, targetName = race.Rivals[chosen].Name };
        return true;
    }
    public void Accept() { if (Pending) State.phase = Phase.Ready; }
    public void StartRace(RashRaceState race)
    {
        if (State.phase != Phase.Ready) return;
        // The target's fall count is recorded at the start so falls from earlier races do not
        // count.
        State.phase = Phase.Racing; State.secured = false; State.securedTime = 0; State.targetName = race.Rivals[State.target].Name; State.initialFalls = race.Rivals[State.target].Falls;
    }
    public bool Step(float dt, RashRaceState race)
    {
        if (!Running) return false;
        // The target is suppressed once it has fallen during this race.
        if (race.Rivals[State.target].Falls > State.initialFalls) State.secured = true;
        if (State.secured) State.securedTime = Mathf.Min(6, State.securedTime + Mathf.Max(0, dt));
        // Success comes 5 s after the target first falls; the timer stops at 6.
        return State.securedTime >= 5;
    }
    public void Resolve(bool success) { if (Running) State.phase = success ? Phase.Success : Phase.Failure; }
}
public static class RashMissionDialogue {
    [Serializable] public sealed class Comment { public string kind, outcome, portrait, name; public int level, country, table, message; public string[] lines; }
    [Serializable] private class Library { public Comment[] entries; }
    private static Library library;
    /// <summary>
    /// Loads the mission table once, then returns the first entry whose kind names the job and
    /// whose outcome matches; repo entries match any country and level, snitch entries need both.
    /// Array.Find yields null when nothing matches.
    /// </summary>
    public static Comment Get(RashSecondChance.Data state, string outcome) { if (library == null) library = JsonUtility.FromJson<Library>(Resources.Load<TextAsset>("RoadRash3/Missions/missions").text); return Array.Find(library.entries, c => c.kind == state.job.ToString() && c.outcome == outcome && (state.job == RashSecondChance.Job.Repo || c.country == state.country && c.level == state.level)); }
}
