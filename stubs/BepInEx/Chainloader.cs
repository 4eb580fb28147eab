// Stand-in for BepInEx's chainloader (the plug-in loader): loads plug-in dlls, checks hard dependencies, orders and starts plug-ins.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        // The stand-in libraries built into StandIn count as loaded plug-ins under their GUIDs.
        public static readonly string[] standInPlugins =
            { "com.bepis.r2api.networking", "com.bepis.r2api.damagetype", "com.bepis.r2api.prefab", "pseudopulse.Survariants" };

        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
        static readonly Dictionary<Assembly, string> locations = new Dictionary<Assembly, string>();
        static ManualLogSource log;

        // Config and logs go under <root>/BepInEx; every dll in pluginsFolder that holds [BepInPlugin] classes is a plug-in assembly.
        public static void Start(string pluginsFolder, string root)
        {
            Paths.SetRoot(Path.Combine(root, "BepInEx"));
            Directory.CreateDirectory(Paths.ConfigPath);
            // The game is up (its own content and assets loaded) before the loader wakes the plug-ins.
            StandIn.GameAssets.Register();
            log ??= Logging.Logger.CreateLogSource("BepInEx");
            BaseUnityPlugin.locationOf = t => locations.TryGetValue(t.Assembly, out var at) ? at : null;

            var found = new List<(Type type, BepInPlugin meta)>();
            foreach (var file in Directory.GetFiles(pluginsFolder, "*.dll").OrderBy(f => f, StringComparer.Ordinal))
            {
                var assembly = Load(file);
                if (assembly == null || !assembly.GetReferencedAssemblies().Any(r => r.Name == typeof(BaseUnityPlugin).Assembly.GetName().Name)) continue;
                Type[] types;
                try { types = assembly.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var type in types)
                    if (!type.IsAbstract && typeof(BaseUnityPlugin).IsAssignableFrom(type) && type.GetCustomAttribute<BepInPlugin>() is BepInPlugin meta)
                    {
                        locations[assembly] = Path.GetFullPath(file);
                        found.Add((type, meta));
                    }
            }
            log.LogInfo($"{found.Count} plugin{(found.Count == 1 ? "" : "s")} to load");

            // A plug-in whose hard dependency is missing (or itself skipped) is skipped, until nothing changes.
            var present = new HashSet<string>(standInPlugins.Concat(PluginInfos.Keys).Concat(found.Select(f => f.meta.GUID)));
            for (bool changed = true; changed;)
            {
                changed = false;
                foreach (var (type, meta) in found.ToArray())
                {
                    var missing = Deps(type).Where(d => (d.Flags & BepInDependency.DependencyFlags.HardDependency) != 0 && !present.Contains(d.DependencyGUID))
                        .Select(d => d.DependencyGUID).ToArray();
                    if (missing.Length == 0) continue;
                    log.LogError($"Could not load [{meta.Name} {meta.Version}] because it has missing dependencies: {string.Join(", ", missing)}");
                    found.RemoveAll(f => f.type == type);
                    present.Remove(meta.GUID);
                    changed = true;
                }
            }

            // Dependencies first (hard or soft, among the ones being loaded); otherwise in folder order.
            var started = new HashSet<string>(PluginInfos.Keys);
            while (found.Count > 0)
            {
                var next = found.FirstOrDefault(f => Deps(f.type).All(d => started.Contains(d.DependencyGUID) || !found.Any(o => o.meta.GUID == d.DependencyGUID)));
                if (next.type == null) { log.LogError("Dependency cycle among: " + string.Join(", ", found.Select(f => f.meta.GUID))); break; }
                found.Remove(next);
                started.Add(next.meta.GUID);
                StartPlugin(next.type, next.meta);
            }
            log.LogMessage("Chainloader startup complete");
        }

        static IEnumerable<BepInDependency> Deps(Type type) => type.GetCustomAttributes<BepInDependency>();

        static Assembly Load(string file)
        {
            try
            {
                var name = AssemblyName.GetAssemblyName(file).Name;
                return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name) ?? Assembly.LoadFrom(file);
            }
            catch (Exception) { return null; }
        }

        // Each plug-in on its own persistent GameObject; adding the component runs its Awake.
        static void StartPlugin(Type type, BepInPlugin meta)
        {
            if (PluginInfos.ContainsKey(meta.GUID)) { log.LogWarning($"Skipping [{meta.Name}] because a plugin with GUID {meta.GUID} is already loaded"); return; }
            log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
            try
            {
                var go = new GameObject(meta.Name);
                UnityEngine.Object.DontDestroyOnLoad(go);
                var plugin = (BaseUnityPlugin)go.AddComponent(type);
                PluginInfos[meta.GUID] = plugin.Info;
            }
            catch (Exception e) { log.LogError($"Error loading [{meta.Name} {meta.Version}]: {e}"); }
        }
    }
}
