using System;
using UnityEngine;

/// <summary>
/// Per-country hit frames of course actors whose capture was checked by hand, from
/// RoadRash3/Population/native_actors. Get returns null for an actor with no record.
/// </summary>
public static class RashNativeActors
{
    [Serializable] public class Actor { public string country; public int model; public bool hitVerified; public string hitRoot; }
    [Serializable] class Table { public Actor[] actors; }
    static Actor[] actors;
    public static Actor Get(string countryKey, int modelId)
    {
        if (actors == null)
        {
            TextAsset file = Resources.Load<TextAsset>("RoadRash3/Population/native_actors");
            Table table = file ? JsonUtility.FromJson<Table>(file.text) : null;
            actors = table != null && table.actors != null ? table.actors : new Actor[0];
        }
        return Array.Find(actors, a => a != null && a.country == countryKey && a.model == modelId);
    }
}
