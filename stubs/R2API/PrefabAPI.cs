// Stand-in for R2API.PrefabAPI (R2API's prefab cloning): a real copy kept asleep under a hidden inactive holder that survives scene loads.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

namespace R2API
{
    public static class PrefabAPI
    {
        static GameObject holder;
        static readonly BepInEx.Logging.ManualLogSource log = BepInEx.Logging.Logger.CreateLogSource("R2API.Prefab");
        // Clones registered as network prefabs.
        static readonly List<GameObject> networkPrefabs = new List<GameObject>();

        // The clone keeps its own active flag (so copies made from it wake up), but sits under an
        // inactive parent, so it never wakes itself and is not found by scene searches.
        public static GameObject InstantiateClone(this GameObject g, string nameToSet, bool registerNetwork = true)
        {
            if (!holder)
            {
                holder = new GameObject("PrefabAPIHolder");
                holder.SetActive(false);
                Object.DontDestroyOnLoad(holder);
            }
            networkPrefabs.RemoveAll(p => !p);
            GameObject clone = Object.Instantiate(g, holder.transform);
            clone.name = nameToSet;
            if (registerNetwork)
            {
                if (!clone.GetComponent<NetworkIdentity>())
                    log.LogWarning("InstantiateClone " + nameToSet + ": registered for the network without a NetworkIdentity");
                networkPrefabs.Add(clone);
            }
            return clone;
        }
    }
}
