// Stand-in for RoR2's content system (RoR2.ContentManagement): providers are collected, run in turn, and their packs fill the catalogs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public class ProgressArgs
    {
        public float progress { get; private set; }
        public void ReportProgress(float value) => progress = Mathf.Clamp01(value);
    }
    public class LoadStaticContentAsyncArgs : ProgressArgs { }
    public class GetContentPackAsyncArgs : ProgressArgs { public ContentPack output; }
    public class FinalizeAsyncArgs : ProgressArgs { public IReadOnlyList<ReadOnlyContentPack> finalContentPacks; }

    // One kind of asset in a pack, kept in the order added (an asset added twice is kept once).
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        readonly List<T> items = new List<T>();
        public void Add(T[] assets) { foreach (var a in assets ?? new T[0]) if (a != null && !items.Contains(a)) items.Add(a); }
        public void CopyFrom(NamedAssetCollection<T> other) { items.Clear(); items.AddRange(other.items); }
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public readonly NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<GameObject> networkedObjectPrefabs = new NamedAssetCollection<GameObject>();
        public readonly NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public readonly NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public readonly NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public readonly NamedAssetCollection<ItemDef> itemDefs = new NamedAssetCollection<ItemDef>();
        public readonly NamedAssetCollection<ItemTierDef> itemTierDefs = new NamedAssetCollection<ItemTierDef>();
        public readonly NamedAssetCollection<EquipmentDef> equipmentDefs = new NamedAssetCollection<EquipmentDef>();
        public readonly NamedAssetCollection<SceneDef> sceneDefs = new NamedAssetCollection<SceneDef>();
        public readonly NamedAssetCollection<UnlockableDef> unlockableDefs = new NamedAssetCollection<UnlockableDef>();
        public readonly NamedAssetCollection<MusicTrackDef> musicTrackDefs = new NamedAssetCollection<MusicTrackDef>();
        public readonly NamedAssetCollection<ExpansionDef> expansionDefs = new NamedAssetCollection<ExpansionDef>();

        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            dest.bodyPrefabs.CopyFrom(src.bodyPrefabs); dest.masterPrefabs.CopyFrom(src.masterPrefabs);
            dest.networkedObjectPrefabs.CopyFrom(src.networkedObjectPrefabs); dest.survivorDefs.CopyFrom(src.survivorDefs);
            dest.buffDefs.CopyFrom(src.buffDefs); dest.entityStateTypes.CopyFrom(src.entityStateTypes);
            dest.itemDefs.CopyFrom(src.itemDefs); dest.itemTierDefs.CopyFrom(src.itemTierDefs);
            dest.equipmentDefs.CopyFrom(src.equipmentDefs); dest.sceneDefs.CopyFrom(src.sceneDefs);
            dest.unlockableDefs.CopyFrom(src.unlockableDefs); dest.musicTrackDefs.CopyFrom(src.musicTrackDefs);
            dest.expansionDefs.CopyFrom(src.expansionDefs);
        }
    }

    // A read-only view of a loaded pack.
    public struct ReadOnlyContentPack
    {
        /// <summary>
        /// Only identifier and bodyPrefabs are exposed in this stub, unlike RoR2, whose read-only
        /// pack offers a view of each of the pack's asset collections.
        /// </summary>
        readonly ContentPack pack;
        public ReadOnlyContentPack(ContentPack pack) => this.pack = pack;
        public string identifier => pack?.identifier;
        public IEnumerable<GameObject> bodyPrefabs => pack?.bodyPrefabs ?? Enumerable.Empty<GameObject>();
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider provider);
        public static event Action<AddContentPackProviderDelegate> collectContentPackProviders;

        static readonly List<ContentPack> loaded = new List<ContentPack>();
        public static IEnumerable<ReadOnlyContentPack> allLoadedContentPacks => loaded.Select(p => new ReadOnlyContentPack(p));
        public static bool loadFinished { get; private set; }

        // The game's content load (once until a reset): collects the providers, runs each one's three steps
        // in turn to the end, then fills every catalog from the packs.
        public static void Load()
        {
            if (loadFinished) return;
            loadFinished = true;
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(p => { if (p != null) providers.Add(p); });

            var packs = new List<ContentPack>();
            foreach (var provider in providers)
                Drive(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
            foreach (var provider in providers)
            {
                var pack = new ContentPack();
                Drive(provider.GenerateContentPackAsync(new GetContentPackAsyncArgs { output = pack }));
                if (string.IsNullOrEmpty(pack.identifier)) pack.identifier = provider.identifier;
                packs.Add(pack);
            }
            var final = packs.Select(p => new ReadOnlyContentPack(p)).ToArray();
            foreach (var provider in providers)
                Drive(provider.FinalizeAsync(new FinalizeAsyncArgs { finalContentPacks = final }));

            loaded.Clear();
            loaded.AddRange(packs);
            Fill();
        }

        // Runs an IEnumerator to its end, nested enumerators included (anything else yielded is skipped over); a failure is logged.
        static void Drive(IEnumerator routine)
        {
            // Every provider step runs to its end inside this one call, and the progress the
            // providers report is never read, whereas RoR2 runs its content load as a coroutine
            // spread over frames with a progress display.
            try { Step(routine); }
            catch (Exception e) { Debug.LogException(e); }
        }

        static void Step(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            if (routine != null) stack.Push(routine);
            while (stack.Count > 0)
            {
                var top = stack.Peek();
                if (!top.MoveNext()) { stack.Pop(); continue; }
                if (top.Current is IEnumerator inner) stack.Push(inner);
            }
        }

        static T[] All<T>(Func<ContentPack, NamedAssetCollection<T>> pick) => loaded.SelectMany(p => pick(p)).Where(a => a != null).Distinct().ToArray();

        static void Fill()
        {
            ExpansionCatalog.SetExpansions(All(p => p.expansionDefs));
            ItemTierCatalog.SetItemTierDefs(All(p => p.itemTierDefs));
            ItemCatalog.SetItemDefs(All(p => p.itemDefs));
            EquipmentCatalog.SetEquipmentDefs(All(p => p.equipmentDefs));
            BuffCatalog.SetBuffDefs(All(p => p.buffDefs));
            BodyCatalog.SetBodyPrefabs(All(p => p.bodyPrefabs));
            MasterCatalog.SetMasterPrefabs(All(p => p.masterPrefabs));
            SurvivorCatalog.SetSurvivorDefs(All(p => p.survivorDefs));
            EntityStateCatalog.SetStateTypes(All(p => p.entityStateTypes));
            UnlockableCatalog.SetUnlockableDefs(All(p => p.unlockableDefs));
            MusicTrackCatalog.SetMusicTrackDefs(All(p => p.musicTrackDefs));
            SceneCatalog.SetSceneDefs(All(p => p.sceneDefs));
            RuleCatalog.Build();
        }
    }
}
