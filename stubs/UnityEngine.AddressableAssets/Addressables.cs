// Stand-in for Unity's Addressables (UnityEngine.AddressableAssets, UnityEngine.ResourceManagement.AsyncOperations): assets registered by key, loads that complete at once.
using System;
using System.Collections.Generic;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // A load that is already finished: WaitForCompletion gives the asset or null.
    public struct AsyncOperationHandle<TObject>
    {
        readonly TObject result;
        readonly bool found;
        internal AsyncOperationHandle(TObject result, bool found) { this.result = result; this.found = found; }
        public TObject WaitForCompletion() => result;
    }
}

namespace UnityEngine.AddressableAssets
{
    using UnityEngine.ResourceManagement.AsyncOperations;

    public static class Addressables
    {
        static readonly Dictionary<string, object> assets = new Dictionary<string, object>();

        // The game side (or the host/a test) puts an asset under its address; null removes it.
        public static void Register(object key, object asset)
        {
            string k = Key(key);
            if (asset == null) assets.Remove(k); else assets[k] = asset;
        }

        static string Key(object key) => key is AssetReference r ? r.AssetGUID : key?.ToString() ?? "";

        // The asset registered under key when it is a T (a destroyed one counts as missing); otherwise a failed load with null.
        public static AsyncOperationHandle<TObject> LoadAssetAsync<TObject>(object key)
        {
            if (assets.TryGetValue(Key(key), out var a) && a is TObject t && !(a is Object o && !o))
                return new AsyncOperationHandle<TObject>(t, true);
            return new AsyncOperationHandle<TObject>(default, false);
        }
    }

    [Serializable]
    public class AssetReference
    {
        [SerializeField] string m_AssetGUID = "";
        public string AssetGUID => m_AssetGUID;
        // A key is valid when it is a 32-digit hex GUID, as Addressables keys of references are.
        public bool RuntimeKeyIsValid() => m_AssetGUID.Length == 32 && Guid.TryParseExact(m_AssetGUID, "N", out _);
    }
}
