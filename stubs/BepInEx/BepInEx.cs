// Stand-in for BepInEx (the plug-in loader): BaseUnityPlugin with Logger/Config/Info, plug-in attributes, PluginInfo, Paths.
using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    /// <summary>
    /// BepInEx builds Info, Logger and Config in the plug-in's constructor and throws there when
    /// [BepInPlugin] is missing, but this stub checks nothing until one of them is first read. A
    /// type without the attribute therefore still constructs and only fails with
    /// InvalidOperationException on first use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name;
            this.Version = System.Version.TryParse(Version, out var v) ? v : new Version(0, 0);
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        [Flags] public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }
        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }
        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID; this.Flags = Flags;
        }
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public string Location { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
        public override string ToString() => Metadata.Name + " " + Metadata.Version;
    }

    // Folders of the BepInEx install; the loader sets the root with SetRoot before it starts plug-ins.
    public static class Paths
    {
        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        public static string PluginPath { get; private set; }
        static Paths() => SetRoot(Path.Combine(Directory.GetCurrentDirectory(), "BepInEx"));
        public static void SetRoot(string bepInExRootPath)
        {
            BepInExRootPath = Path.GetFullPath(bepInExRootPath);
            ConfigPath = Path.Combine(BepInExRootPath, "config");
            PluginPath = Path.Combine(BepInExRootPath, "plugins");
        }
    }

    // Logger, Config and Info are made on first use from the class's [BepInPlugin].
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        // Set by the loader (stand-in hook) when the dll was not loaded from its file path.
        public static Func<Type, string> locationOf;

        PluginInfo info;
        ManualLogSource logger;
        ConfigFile config;

        public PluginInfo Info
        {
            get
            {
                if (info != null) return info;
                var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
                if (meta == null) throw new InvalidOperationException("Plugin type " + GetType().FullName + " has no BepInPlugin attribute");
                string location = locationOf?.Invoke(GetType());
                if (string.IsNullOrEmpty(location)) location = GetType().Assembly.Location;
                return info = new PluginInfo { Metadata = meta, Location = location, Instance = this };
            }
        }
        protected ManualLogSource Logger => logger ??= BepInEx.Logging.Logger.CreateLogSource(Info.Metadata.Name);
        public ConfigFile Config => config ??= new ConfigFile(Path.Combine(Paths.ConfigPath, Info.Metadata.GUID + ".cfg"), false, Info.Metadata);
    }
}
