// Stand-in for RoR2's BodyCatalog, MasterCatalog, SurvivorCatalog and SurvivorDef (the game): filled by the content system.
// Helper "world" fills them with BodyCatalog.SetBodyPrefabs(GameObject[]), MasterCatalog.SetMasterPrefabs(GameObject[])
// and SurvivorCatalog.SetSurvivorDefs(SurvivorDef[]); each setter replaces what was held and gives out indexes in order.
using System;
using System.Collections.Generic;
using UnityEngine;
using StandIn;

namespace RoR2
{
    public enum BodyIndex { None = -1 }
    public enum SurvivorIndex { None = -1 }

    public static class BodyCatalog
    {
        static GameObject[] prefabs = new GameObject[0];
        static readonly Dictionary<string, BodyIndex> byName = new Dictionary<string, BodyIndex>();

        public static int bodyCount => prefabs.Length;

        public static void SetBodyPrefabs(GameObject[] bodies)
        {
            prefabs = bodies ?? new GameObject[0];
            byName.Clear();
            for (int i = 0; i < prefabs.Length; i++)
            {
                if (!prefabs[i]) continue;
                byName[prefabs[i].name] = (BodyIndex)i;
                var body = prefabs[i].GetComponent<CharacterBody>();
                if (body) body.bodyIndex = (BodyIndex)i;
            }
        }

        public static BodyIndex FindBodyIndex(string name) => name != null && byName.TryGetValue(name, out var i) ? i : BodyIndex.None;
        public static BodyIndex FindBodyIndex(GameObject prefab) => prefab ? FindBodyIndex(prefab.name) : BodyIndex.None;
        public static GameObject GetBodyPrefab(BodyIndex index) => index >= 0 && (int)index < prefabs.Length ? prefabs[(int)index] : null;

    }

    public static class MasterCatalog
    {
        public struct MasterIndex : IEquatable<MasterIndex>
        {
            public readonly int i;
            public MasterIndex(int i) { this.i = i; }
            public static readonly MasterIndex none = new MasterIndex(-1);
            public bool Equals(MasterIndex o) => o.i == i;
            public override bool Equals(object o) => o is MasterIndex m && m.i == i;
            public override int GetHashCode() => i;
            public static bool operator ==(MasterIndex a, MasterIndex b) => a.i == b.i;
            public static bool operator !=(MasterIndex a, MasterIndex b) => a.i != b.i;
        }

        static GameObject[] prefabs = new GameObject[0];

        public static void SetMasterPrefabs(GameObject[] masters)
        {
            prefabs = masters ?? new GameObject[0];
            for (int i = 0; i < prefabs.Length; i++)
            {
                var m = prefabs[i] ? prefabs[i].GetComponent<CharacterMaster>() : null;
                if (m) m.masterIndex = new MasterIndex(i);
            }
        }

        public static MasterIndex FindMasterIndex(GameObject prefab)
        {
            if (!prefab) return MasterIndex.none;
            int i = Array.IndexOf(prefabs, prefab);
            if (i < 0) i = Array.FindIndex(prefabs, p => p && p.name == prefab.name);
            return i < 0 ? MasterIndex.none : new MasterIndex(i);
        }
        public static MasterIndex FindMasterIndex(string name) => name == null ? MasterIndex.none : new MasterIndex(Array.FindIndex(prefabs, p => p && p.name == name));
        public static GameObject GetMasterPrefab(MasterIndex index) => index.i >= 0 && index.i < prefabs.Length ? prefabs[index.i] : null;
        public static GameObject FindMasterPrefab(string name) => GetMasterPrefab(FindMasterIndex(name));

    }

    /// <summary>
    /// The game's SurvivorDef has many more fields, such as its display prefab and description
    /// tokens; this one holds only what the catalog lookups and the survivor index use.
    /// </summary>
    public class SurvivorDef : ScriptableObject
    {
        public string cachedName;
        public GameObject bodyPrefab;
        public string displayNameToken;
        public bool hidden;
        public SurvivorIndex survivorIndex = SurvivorIndex.None;
    }

    public static class SurvivorCatalog
    {
        static SurvivorDef[] defs = new SurvivorDef[0];

        public static void SetSurvivorDefs(SurvivorDef[] survivors)
        {
            defs = survivors ?? new SurvivorDef[0];
            for (int i = 0; i < defs.Length; i++)
            {
                if (!defs[i]) continue;
                defs[i].survivorIndex = (SurvivorIndex)i;
                if (string.IsNullOrEmpty(defs[i].cachedName)) defs[i].cachedName = defs[i].name;
            }
        }

        public static SurvivorDef FindSurvivorDef(string name) => Array.Find(defs, d => d && d.cachedName == name);
        public static SurvivorDef FindSurvivorDefFromBody(GameObject body) => body ? Array.Find(defs, d => d && d.bodyPrefab == body) : null;

    }
}
