/*
 * Builds a 3D road centre line from the per-sample turn and height arrays of a course asset and
 * answers position queries by distance. Select loads the course for a country and level and scales
 * the samples so start to finish spans the catalog's miles. It then turns the turn values into
 * headings and centre points, building forward from nativeStart and straight backward before it.
 * World distance 18 corresponds to nativeStart. Queries without a null check need Select to have
 * run first.
 */
using UnityEngine;

/// <summary>
/// Data-driven world curvature from native track data.
///
/// Positive turn values turn to the right.
/// </summary>
public static class RashCourse {
    public static int CountryIndex { get; private set; } = -1;
    public static int Level { get; private set; } = 1;

    [System.Serializable] public class Junction { public int start, end; }
    [System.Serializable] public class Placement {
        public int nativeDistance, model, side, lateral;
        public float scale; public bool flip;
    }
    [System.Serializable] public class Model {
        public int id, width, height, pivotX, pivotY, kind, nativeProp, sound, hitProp;
        public string category; public bool hitMatched;
    }
    [System.Serializable] public class Prop {
        public int nativeDistance, type, lateral; public bool person;
    }
    [System.Serializable] public class Course {
        public string country, romSha256, assetRoot;
        public int countryIndex, musicSequence, level;
        public float miles; public int[] skyColor;
        public int nativeStart, nativeFinish; public int[] turn, height, rawTurn;
        public Junction[] junctions;
        public Placement[] placements; public Model[] models;
        public Prop[] roadProps, roadActors;
    }
    /// <summary>
    /// Each turn unit adds 0.09 degrees of heading per sample; for example, a steady turn of 10
    /// adds 0.9 degrees per sample.
    /// </summary>
    const float DegreesPerTurn = .09f;
    /// <summary>
    /// Each height unit adds 0.002 units of rise per unit of travel along the road.
    /// </summary>
    const float GradePerHill = .002f;
    public static Course Data { get; private set; }
    public static float UnitsPerNative { get; private set; }
    public static string AssetRoot => string.IsNullOrEmpty(Data.assetRoot) ? "Course" : Data.assetRoot;
    /// <summary>
    /// Miles are converted to metres and shifted by the 18-unit start offset. Level indexes the
    /// miles array counting from 1.
    /// </summary>
    public static float FinishDistance => 18 + RashCountryCatalog.Get(CountryIndex).miles[Level - 1] * 1609.344f;

    /// <summary>
    /// One entry per turn sample. Angles are in radians, and positive means turning right.
    /// </summary>
    static Vector3[] centers;
    static float[] angles;

    public static void Initialize() { if (Data == null) Select(0); }

    public static bool Select(int countryIndex, int level = 1) {
        level = Mathf.Clamp(level, 1, 5);
        // Returns false and keeps the existing arrays when this country and level are already
        // loaded.
        if (Data != null && CountryIndex == countryIndex && Level == level) return false;
        var country = RashCountryCatalog.Get(countryIndex);
        // Country 0 level 1 has its own file, other country-0 levels load from Course, and every
        // other country loads from its key's folder.
        string file = level == 1 && countryIndex != 0
            ? "Countries/" + country.key + "/level1"
            : countryIndex == 0 && level == 1 ? "Course/brazil_level1" : (countryIndex == 0 ? "Course" : "Countries/" + country.key) + "/level" + level;
        var asset = Resources.Load<TextAsset>("RoadRash3/" + file);
        if (!asset) throw new System.InvalidOperationException("Original country Level 1 course asset missing");
        Data = JsonUtility.FromJson<Course>(asset.text);
        CountryIndex = countryIndex; Level = level;
        // For example, a 5-mile course with samples 100 to 2100 gives 8046.72 / 2000 ≈ 4.02 units
        // per sample.
        UnitsPerNative = (FinishDistance - 18) / (Data.nativeFinish - Data.nativeStart);
        centers = new Vector3[Data.turn.Length]; angles = new float[centers.Length];
        // The centre and angle at nativeStart stay zero, so the start sits at the origin facing
        // +Z.
        for (int i = Data.nativeStart + 1; i < centers.Length; i++) {
            // Averages neighbouring turn values so the heading changes smoothly, then steps one
            // sample length along the midpoint heading. Sin feeds x and cos feeds z, so positive
            // angles bend toward +X.
            float turnStep = (Data.turn[i - 1] + Data.turn[i]) * .5f * DegreesPerTurn * Mathf.Deg2Rad;
            angles[i] = angles[i - 1] + turnStep;
            float mid = (angles[i - 1] + angles[i]) * .5f;
            centers[i] = centers[i - 1] + new Vector3(Mathf.Sin(mid), 0, Mathf.Cos(mid)) * UnitsPerNative;
            centers[i].y = centers[i - 1].y
                + (Data.height[i - 1] + Data.height[i]) * .5f * GradePerHill * UnitsPerNative;
        }
        // Samples before the start run straight back along -Z with zero heading. Only their
        // elevation follows the height data.
        for (int i = Data.nativeStart - 1; i >= 0; i--) {
            angles[i] = 0;
            centers[i] = centers[i + 1] - Vector3.forward * UnitsPerNative;
            centers[i].y = centers[i + 1].y - (Data.height[i + 1] + Data.height[i]) * .5f * GradePerHill * UnitsPerNative;
        }
        Intersections = new float[Data.junctions.Length];
        // Each junction is placed at the world distance of the sample midway between its start and
        // end.
        for (int i = 0; i < Intersections.Length; i++) Intersections[i] = Distance((Data.junctions[i].start + Data.junctions[i].end) * .5f);
        return true;
    }
    /// <summary>
    /// Inverse of Index: converts a sample index, possibly fractional, to a world distance.
    /// </summary>
    public static float Distance(float native) => 18 + (native - Data.nativeStart) * UnitsPerNative;
    static float Index(float distance) => Data.nativeStart + (distance - 18) / UnitsPerNative;
    public static Model FindModel(int id) => System.Array.Find(Data.models, m => m.id == id);

    public static float Heading(float distance) {
        if (Data == null) return 0;
        // Clamping keeps the lookup inside the arrays, so distances past either end return the end
        // heading.
        float index = Mathf.Clamp(Index(distance), 0, angles.Length - 1);
        int i = Mathf.FloorToInt(index);
        return Mathf.Lerp(angles[i], angles[Mathf.Min(i + 1, angles.Length - 1)], index - i) * Mathf.Rad2Deg;
    }
    public static Vector3 Point(float distance, float lane = 0) {
        if (Data == null) return new Vector3(lane, 0, distance);
        float raw = Index(distance);
        float index = Mathf.Clamp(raw, 0, centers.Length - 1);
        int i = Mathf.FloorToInt(index);
        var point = Vector3.Lerp(centers[i], centers[Mathf.Min(i + 1, centers.Length - 1)], index - i);
        float heading = Heading(distance) * Mathf.Deg2Rad;
        // Beyond either end, the point continues straight along the end heading by the overshoot,
        // so positions still advance past the finish.
        if (raw != index) point += new Vector3(Mathf.Sin(heading), 0, Mathf.Cos(heading)) * ((raw - index) * UnitsPerNative);
        // The heading turned a right angle clockwise as seen from above, so a positive lane lies
        // to the right of travel.
        var lateral = new Vector3(Mathf.Cos(heading), 0, -Mathf.Sin(heading));
        return point + lateral * lane;
    }
    public static float Center(float distance) => Point(distance).x;
    public static float Elevation(float distance) => Point(distance).y;

    /// <summary>Native turn rate in road-center radians per meter.</summary>
    public static float Curvature(float distance) {
        if (Data == null) return 0;
        float index = Mathf.Clamp(Index(distance), 0, Data.turn.Length - 1);
        int i = Mathf.FloorToInt(index);
        // Divides by UnitsPerNative to turn the per-sample heading change into a per-unit rate.
        return Mathf.Lerp(Data.turn[i], Data.turn[Mathf.Min(i + 1, Data.turn.Length - 1)], index - i)
            * DegreesPerTurn * Mathf.Deg2Rad / UnitsPerNative;
    }

    public static float[] Intersections = new float[0];
    /// <summary>
    /// True within margin units either side of any junction midpoint. It returns false before the
    /// first Select, because the list starts empty.
    /// </summary>
    public static bool NearIntersection(float z, float margin = 14) {
        foreach (var crossing in Intersections) if (Mathf.Abs(z - crossing) < margin) return true;
        return false;
    }
}

public sealed class RashCourseProp : MonoBehaviour {
    public int Model;
    public int NativeDistance;
    public float Distance, Lane;

}
