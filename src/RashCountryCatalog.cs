/*
 * Loads the country list from a JSON resource on first use and returns entries by index. It throws
 * if the resource is absent or the index is out of range.
 */
using System;
using UnityEngine;

public static class RashCountryCatalog {
    [Serializable] public class Country {
        public int index, musicSequence, nativeSamplesVerified;
        public string key, name;
        public bool leftTraffic;
        public int[] nativeFinishes, turnScales;
        public float[] miles;
    }
    [Serializable] class Catalog { public Country[] countries; }
    /// <summary>
    /// Cached after the first successful load and never reloaded.
    /// </summary>
    static Country[] countries;

    public static Country Get(int index) {
        if (countries == null) {
            var file = Resources.Load<TextAsset>("RoadRash3/Countries/catalog");
            if (!file) throw new InvalidOperationException("Native country catalog missing");
            countries = JsonUtility.FromJson<Catalog>(file.text).countries;
        }
        if (index < 0 || index >= countries.Length) throw new ArgumentOutOfRangeException(nameof(index));
        return countries[index];
    }
}
