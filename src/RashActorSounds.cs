using System;
using UnityEngine;

/// <summary>
/// Native sound effects of road actors, from RoadRash3/Sound/actor_sounds: one entry per course
/// model id (road false) or road actor type (road true). Unknown ids have none.
/// </summary>
public static class RashActorSounds
{
    [Serializable] public class Entry { public int id; public bool road; public int[] sounds; }
    [Serializable] class Table { public Entry[] entries; }
    static Entry[] entries;
    public static int[] For(int id, bool roadActorType)
    {
        if (entries == null)
        {
            TextAsset file = Resources.Load<TextAsset>("RoadRash3/Sound/actor_sounds");
            Table table = file ? JsonUtility.FromJson<Table>(file.text) : null;
            entries = table != null && table.entries != null ? table.entries : new Entry[0];
        }
        Entry entry = Array.Find(entries, e => e != null && e.id == id && e.road == roadActorType);
        return entry != null && entry.sounds != null ? (int[])entry.sounds.Clone() : null;
    }
}
