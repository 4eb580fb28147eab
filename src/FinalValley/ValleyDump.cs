/*
 * Provides console commands that gather facts about the running game and write each report as
 * plain text to one dump file. fv_dump walks scene objects, objects found by name or component
 * type, or assets loaded by address. fv_info reports rendering, lighting, camera, layer collision,
 * stage and run state, and fv_music either lists music tracks with the stages that use them or
 * changes the valley's tracks. fv_heights samples the walkable surfaces on a grid. The recursive
 * helpers Tree, Fields and Describe turn objects into indented text, and every report goes through
 * Write, which overwrites the file's earlier contents.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Globalization;
using BepInEx;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.AddressableAssets;
using RoR2;
using RoR2.Navigation;

namespace DravaRio.FinalValley
{
    // development console commands that write what the stage holds out to BepInEx/FinalValley_dump.txt
    internal static class ValleyDump
    {
        /// <summary>
        /// The file sits directly in the BepInEx root folder, and every command writes to this same
        /// path.
        /// </summary>
        static string DumpPath { get { return Path.Combine(Paths.BepInExRootPath, "FinalValley_dump.txt"); } }
        /// <summary>
        /// Formats with at most two decimals and a dot separator whatever the locale, so 1.5 prints
        /// as "1.5" and 2.0 prints as "2".
        /// </summary>
        static string N(float f) { return f.ToString("0.##", CultureInfo.InvariantCulture); }
        static string V(Vector3 v) { return "(" + N(v.x) + ", " + N(v.y) + ", " + N(v.z) + ")"; }

        /// <summary>
        /// Replaces the whole file rather than appending, so only the latest command's report
        /// remains. The log line reports the path and the character count so the dump can be found.
        /// </summary>
        static void Write(string text)
        {
            File.WriteAllText(DumpPath, text);
            UnityEngine.Debug.Log("[FinalValley] dump: " + DumpPath + " (" + text.Length + " chars)");
        }

        // fv_dump scene | name:X | type:X | address:Group.Key [depth]   (depth: how many levels below; default 3, objects default 1)
        [ConCommand(commandName = "fv_dump", flags = ConVarFlags.None, helpText = "Final Valley dev: dump scene objects/components/addressables to BepInEx/FinalValley_dump.txt")]
        static void CCDump(ConCommandArgs args)
        {
            // With no arguments this defaults to a scene dump. The second argument is the depth
            // and must parse as an integer.
            string what = args.Count > 0 ? args[0] : "scene";
            int depth = args.Count > 1 ? int.Parse(args[1]) : 3;
            StringBuilder text = new StringBuilder();
            var scene = SceneManager.GetActiveScene();
            if (what == "scene")
            {
                text.AppendLine("scene " + scene.name);
                // Scene mode ignores the depth argument: depth 1 with no fields lists only the
                // root objects and their component types.
                foreach (var root in scene.GetRootGameObjects()) Tree(text, root.transform, 0, 1, false);
            }
            else if (what.StartsWith("name:"))
            {
                // Drops the five-character "name:" prefix. The search includes inactive objects,
                // and every object with that exact name gets its own tree with fields.
                string target = what.Substring(5);
                foreach (var root in scene.GetRootGameObjects())
                    foreach (var found in root.GetComponentsInChildren<Transform>(true))
                        if (found.name == target) Tree(text, found, 0, depth, true);
            }
            else if (what.StartsWith("type:"))
            {
                // Matches the short type name exactly, without a namespace, so a subclass is not
                // found by its base class's name.
                string target = what.Substring(5);
                foreach (var root in scene.GetRootGameObjects())
                    foreach (var found in root.GetComponentsInChildren<Component>(true))
                        if (found && found.GetType().Name == target)
                        {
                            text.AppendLine("== " + PathOf(found.transform) + " layer " + LayerMask.LayerToName(found.gameObject.layer)
                                + " at " + V(found.transform.position) + " scale " + V(found.transform.lossyScale) + " rot " + V(found.transform.eulerAngles));
                            Fields(text, found, "   ", depth);
                            // Colliders on the same GameObject get a one-line summary each,
                            // because Describe at depth 1 does not recurse into them.
                            foreach (var collider in found.GetComponents<Collider>()) text.AppendLine("   collider " + Describe(collider, 1));
                        }
            }
            else if (what.StartsWith("address:"))
            {
                // Drops the eight-character "address:" prefix.
                string key = what.Substring(8);
                string[] parts = key.Split('.');
                bool prefab = key.EndsWith(".prefab");
                // A key of exactly two dot-separated parts with no slash is read as Group.Member
                // of a GameAssetPathsBetter class. Any other key is used directly as an
                // Addressables address.
                if (parts.Length == 2 && key.IndexOf('/') < 0)
                {
                    var group = typeof(RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_Common).Assembly.GetType("RoR2BepInExPack.GameAssetPathsBetter." + parts[0]);
                    var constant = group != null ? group.GetField(parts[1], BindingFlags.Public | BindingFlags.Static) : null;
                    // The member is looked up as a property only when no public static field of
                    // that name exists.
                    var property = group != null && constant == null ? group.GetProperty(parts[1], BindingFlags.Public | BindingFlags.Static) : null;
                    var path = constant != null ? constant.GetValue(null) : property != null ? property.GetValue(null) : null;
                    text.AppendLine("key " + key + " = " + path);
                    // For Group.Member keys, the prefab choice comes from the member name instead:
                    // a member such as Group.Thing_prefab loads as a GameObject tree.
                    if (path is string) prefab = parts[1].EndsWith("_prefab");
                    // If the group or member is not found, the key stays as typed and is tried as
                    // an address.
                    key = path as string ?? key;
                }
                if (prefab)
                {
                    // WaitForCompletion blocks until the asset is loaded, so the report is
                    // complete before it is written.
                    var loaded = Addressables.LoadAssetAsync<GameObject>(key).WaitForCompletion();
                    if (loaded) Tree(text, loaded.transform, 0, depth, true);
                }
                else
                {
                    // Anything that is not a prefab loads as a plain UnityEngine.Object and is
                    // described by its fields. Shaders also list every property with its type and
                    // description.
                    var loaded = Addressables.LoadAssetAsync<UnityEngine.Object>(key).WaitForCompletion();
                    if (loaded)
                    {
                        text.AppendLine("== " + loaded.name + " (" + loaded.GetType().FullName + ")");
                        Fields(text, loaded, "   ", depth);
                        var shader = loaded as Shader;
                        if (shader) for (var i = 0; i < shader.GetPropertyCount(); ++i) text.AppendLine("   property " + shader.GetPropertyName(i) + " " + shader.GetPropertyType(i) + " " + shader.GetPropertyDescription(i));
                    }
                }
            }
            // The file is written even if nothing matched, which leaves an empty report in place
            // of the previous one.
            Write(text.ToString());
        }

        // fv_info — colour space, gravity, ambient light, cameras, layers, lights and the stage's info
        [ConCommand(commandName = "fv_info", flags = ConVarFlags.None, helpText = "Final Valley dev: colour space, cameras, layers, the stage's info")]
        static void CCInfo(ConCommandArgs args)
        {
            StringBuilder text = new StringBuilder();
            // Builds one line of global settings, followed by a line of ambient, skybox, sun and
            // fog settings.
            text.AppendLine("colour space " + QualitySettings.activeColorSpace + ", shadow distance " + QualitySettings.shadowDistance + ", gravity " + V(Physics.gravity));
            text.AppendLine("scene " + SceneManager.GetActiveScene().name + ", ambient " + RenderSettings.ambientMode + " sky " + RenderSettings.ambientSkyColor + " equator "
                + RenderSettings.ambientEquatorColor + " ground " + RenderSettings.ambientGroundColor + " intensity " + RenderSettings.ambientIntensity
                + ", skybox " + (RenderSettings.skybox ? RenderSettings.skybox.name + " (" + RenderSettings.skybox.shader.name + ")" : "none")
                + ", sun " + (RenderSettings.sun ? RenderSettings.sun.name + " " + RenderSettings.sun.intensity + " " + RenderSettings.sun.color + " rot " + V(RenderSettings.sun.transform.eulerAngles) : "none")
                + ", fog " + RenderSettings.fog);
            // Adds one line per camera returned by Camera.allCameras.
            foreach (var camera in Camera.allCameras)
                text.AppendLine("camera " + camera.name + " near " + camera.nearClipPlane + " far " + camera.farClipPlane + " path " + camera.actualRenderingPath + " hdr " + camera.allowHDR
                    + " clear " + camera.clearFlags + " fov " + camera.fieldOfView + " at " + V(camera.transform.position));
            // Prints each layer name with its index. Unity gives -1 for a name that has no layer.
            foreach (var name in new[] { "World", "Default", "CollideWithCharacterHullOnly", "PostProcess", "TriggerZone", "Water", "Pickups", "Interactable", "PlayerBody", "EnemyBody" })
                text.Append(name + "=" + LayerMask.NameToLayer(name) + " ");
            text.AppendLine();
            // what a body collides with per layer — what the walls' own layer lets through and stops
            text.Append("the walls' layer (CollideWithCharacterHullOnly):");
            // GetIgnoreLayerCollision being true means the two layers do not collide, which is
            // printed as "passes". Each listed layer is checked against the
            // CollideWithCharacterHullOnly layer.
            foreach (var layer in new[] { LayerIndex.playerBody, LayerIndex.enemyBody, LayerIndex.fakeActor,
                LayerIndex.playerFakeActor, LayerIndex.defaultLayer, LayerIndex.projectile,
                LayerIndex.pickups, LayerIndex.debris, LayerIndex.ragdoll })
                text.Append(" " + LayerMask.LayerToName(layer.intVal) + (Physics.GetIgnoreLayerCollision(layer.intVal, LayerIndex.collideWithCharacterHullOnly.intVal) ? " passes," : " stops,"));
            text.AppendLine();
            // FindObjectsOfType returns only active lights, so lights on inactive objects are not
            // listed.
            foreach (var light in UnityEngine.Object.FindObjectsOfType<Light>())
                text.AppendLine("light " + PathOf(light.transform) + " " + light.type + " intensity " + light.intensity + " colour " + light.color
                    + " shadows " + light.shadows + " strength " + light.shadowStrength + " rot " + V(light.transform.eulerAngles));
            // Outside a stage there may be no SceneInfo, and the node graph section is skipped.
            if (SceneInfo.instance)
            {
                var info = SceneInfo.instance;
                text.AppendLine("SceneInfo " + PathOf(info.transform) + " sceneDef " + (info.sceneDef ? info.sceneDef.cachedName : "none")
                    + " ground " + Count(info.groundNodes) + " air " + Count(info.airNodes));
                var stage = info.GetComponent<ClassicStageInfo>();
                if (stage)
                {
                    text.AppendLine("ClassicStageInfo interactable credits " + stage.sceneDirectorInteractibleCredits + " monster credits " + stage.sceneDirectorMonsterCredits);
                    Fields(text, stage, "   ", 2);
                }
            }
            // Run data is printed only while a run exists.
            if (Run.instance) text.AppendLine("run stage clears " + Run.instance.stageClearCount + " difficulty " + Run.instance.difficultyCoefficient);
            Write(text.ToString());
        }

        // fv_music — every music track, what plays it, and every stage's own music already made for this game;
        // fv_music <track> [boss track] plays that track on the valley now and saves it in the config.
        [ConCommand(commandName = "fv_music", flags = ConVarFlags.None, helpText = "Final Valley: fv_music = every music track, its notes and the stages that play it (dump); fv_music <track> [boss track] = the valley's music from now on (saved in the config)")]
        static void CCMusic(ConCommandArgs args)
        {
            // Any argument switches the command from reporting to setting. A missing second
            // argument keeps the current boss track, and the new pair is applied at once.
            if (args.Count > 0)
            {
                ValleyMod.music.Value = args[0];
                if (args.Count > 1) ValleyMod.bossMusic.Value = args[1];
                ValleyContent.SetMusic(ValleyMod.music.Value, ValleyMod.bossMusic.Value);
                return;
            }
            StringBuilder text = new StringBuilder();
            // Maps each track's cachedName to the stages that play it. A boss use is marked with "
            // (boss)", so one stage can appear twice under different tracks.
            var stages = new Dictionary<string, List<string>>();
            foreach (var scene in RoR2.SceneCatalog.allSceneDefs)
                foreach (var pair in new KeyValuePair<RoR2.MusicTrackDef, string>[] { new KeyValuePair<RoR2.MusicTrackDef, string>(scene.mainTrack, ""), new KeyValuePair<RoR2.MusicTrackDef, string>(scene.bossTrack, " (boss)") })
                    if (pair.Key)
                    {
                        List<string> list;
                        // Creates the list the first time a track is seen and stores it in the
                        // same statement.
                        if (!stages.TryGetValue(pair.Key.cachedName, out list)) stages[pair.Key.cachedName] = list = new List<string>();
                        list.Add(scene.cachedName + pair.Value);
                    }
            // The catalog's full track array is read from its non-public static field
            // musicTrackDefs. Each line shows the name, the states, the comment with its newlines
            // turned into " / ", and the stages.
            foreach (var track in (RoR2.MusicTrackDef[])typeof(RoR2.MusicTrackCatalog).GetField("musicTrackDefs", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null))
                if (track)
                {
                    List<string> list;
                    // The list stays null for a track that no stage uses, and the line then shows
                    // "stages: none".
                    stages.TryGetValue(track.cachedName, out list);
                    text.AppendLine(track.cachedName + " | states " + (track.states != null ? string.Join(", ", track.states.Select(s => s != null ? s.Name : "null")) : "none")
                        + " | " + (string.IsNullOrEmpty(track.comment) ? "" : track.comment.Replace("\n", " / ")) + " | stages: " + (list != null ? string.Join(", ", list) : "none"));
                }
            Write(text.ToString());
        }

        /// <summary>
        /// Reads the graph's non-public node and link arrays by reflection. It returns, for
        /// example, "name 120 nodes 300 links (teleporterOK 40, noCeiling 90)", where each flag
        /// count is the number of nodes that have that bit set.
        /// </summary>
        static string Count(NodeGraph graph)
        {
            if (!graph) return "none";
            var nodes = (NodeGraph.Node[])typeof(NodeGraph).GetField("nodes", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
            var links = (NodeGraph.Link[])typeof(NodeGraph).GetField("links", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(graph);
            int teleporter = nodes.Count(n => (n.flags & NodeGraph.NodeFlags.TeleporterOK) != 0);
            int ceilingless = nodes.Count(n => (n.flags & NodeGraph.NodeFlags.NoCeiling) != 0);
            return graph.name + " " + nodes.Length + " nodes " + links.Length + " links (teleporterOK " + teleporter + ", noCeiling " + ceilingless + ")";
        }

        // fv_heights x0 z0 x1 z1 step — the walkable heights over the area, what each MapNode has to stand
        // at (the floor and any platform above, water as a lower line)
        [ConCommand(commandName = "fv_heights", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_heights x0 z0 x1 z1 step: the walkable heights on a grid")]
        static void CCHeights(ConCommandArgs args)
        {
            // Expects five floats: the x and z corners of the area and the grid step. Rows run
            // over z and columns over x, both inclusive of the upper bound when the steps land on
            // it.
            float x0 = args.GetArgFloat(0), z0 = args.GetArgFloat(1), x1 = args.GetArgFloat(2), z1 = args.GetArgFloat(3), step = args.GetArgFloat(4);
            StringBuilder text = new StringBuilder();
            // The corner label is seven characters wide, matching the row labels below. The
            // columns are nine characters wide.
            text.Append("z\\x    ");
            for (float x = x0; x <= x1; x += step) text.Append(N(x).PadLeft(9));
            text.AppendLine();
            for (float z = z0; z <= z1; z += step)
            {
                text.Append(N(z).PadLeft(7));
                for (float x = x0; x <= x1; x += step)
                {
                    // Casts from y 500 down for 1000 units on the world layer only, so surfaces
                    // between y 500 and -500 are found. Only faces whose normal has a y above 0.7
                    // count as floor, and colliders named Wall… or Ceiling are excluded.
                    var hits = Physics.RaycastAll(new Vector3(x, 500f, z), Vector3.down, 1000f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)
                        .Where(h => h.normal.y > 0.7f && !h.collider.name.StartsWith("Wall") && h.collider.name != "Ceiling").OrderBy(h => h.distance).ToArray();
                    // Shows at most the two highest surfaces with rounded heights. A surface whose
                    // collider's parent is named Water gets a "w", so "12/3w" means a floor at 12
                    // above water at 3, and "." means nothing walkable was hit.
                    string line = hits.Length == 0 ? "." : string.Join("/", hits.Take(2).Select(h => N(Mathf.Round(h.point.y)) + (h.collider.transform.parent && h.collider.transform.parent.name == "Water" ? "w" : "")));
                    text.Append(line.PadLeft(9));
                }
                text.AppendLine();
            }
            Write(text.ToString());
        }

        /// <summary>
        /// Builds the path root first, so a leaf two levels down reads as "Root/Child/Leaf".
        /// </summary>
        static string PathOf(Transform t) { string path = t.name; while (t.parent) { t = t.parent; path = t.name + "/" + path; } return path; }

        /// <summary>
        /// Writes one line per object, indented two spaces per level, followed by its component
        /// types. It recurses while level + 1 is below depth, so depth 1 prints only the given
        /// object and depth 3 prints down to its grandchildren.
        /// </summary>
        static void Tree(StringBuilder text, Transform t, int level, int depth, bool fields)
        {
            string pad = new string(' ', level * 2);
            text.AppendLine(pad + "+ " + t.name + (t.gameObject.activeSelf ? "" : " (inactive)")
                + " layer " + LayerMask.LayerToName(t.gameObject.layer)
                + " at " + V(t.position) + " local " + V(t.localPosition) + " rot " + V(t.eulerAngles) + " scale " + V(t.localScale));
            foreach (var component in t.GetComponents<Component>())
            {
                // Skips missing or destroyed components, and skips Transform because its values
                // are already on the object's line.
                if (!component || component is Transform) continue;
                text.AppendLine(pad + "  [" + component.GetType().FullName + "]" + (component is Behaviour && !((Behaviour)component).enabled ? " (disabled)" : ""));
                // Component fields always use depth 2 here, whatever depth the tree was given.
                if (fields) Fields(text, component, pad + "     ", 2);
            }
            if (level + 1 < depth)
                foreach (Transform child in t) Tree(text, child, level + 1, depth, fields);
        }

        /// <summary>
        /// Colliders, lights, renderers and cameras print only their one-line summary. Other
        /// objects walk from their own type up through the base types, stopping at MonoBehaviour,
        /// ScriptableObject or object.
        /// </summary>
        static void Fields(StringBuilder text, object target, string pad, int depth)
        {
            // the public and serialized fields of whatever the component is, down its own class chain
            if (target is Collider || target is Light || target is Renderer || target is Camera) { text.AppendLine(pad + Describe(target, 1)); return; }
            // DeclaredOnly makes each level print only its own fields, so inherited fields are not
            // repeated.
            for (Type type = target.GetType(); type != null && type != typeof(MonoBehaviour) && type != typeof(ScriptableObject) && type != typeof(object); type = type.BaseType)
                foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                {
                    // Private fields are shown only when they carry SerializeField, which matches
                    // what the Unity inspector serializes.
                    if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                    object value;
                    // A getter or field that throws is printed as the exception's type name in
                    // angle brackets, so one bad field does not stop the dump.
                    try { value = field.GetValue(target); } catch (Exception exception) { value = "<" + exception.GetType().Name + ">"; }
                    text.AppendLine(pad + field.Name + " = " + Describe(value, depth));
                }
        }

        /// <summary>
        /// Turns a value into one line of text. Depth limits how far plain objects and structs are
        /// opened, and each level down subtracts one.
        /// </summary>
        static string Describe(object value, int depth)
        {
            if (value == null) return "null";
            if (value is UnityEngine.Object)
            {
                var o = (UnityEngine.Object)value;
                // Unity's equality treats a destroyed object as null, so a dangling reference
                // prints "null (destroyed)" instead of failing on its name.
                if (!o) return "null (destroyed)";
                // Known Unity types get a fixed summary of their key settings instead of a field
                // walk.
                if (o is BoxCollider) { var b = (BoxCollider)o; return "BoxCollider trigger " + b.isTrigger + " centre " + V(b.center) + " size " + V(b.size) + " layer " + LayerMask.LayerToName(b.gameObject.layer); }
                if (o is SphereCollider) { var s = (SphereCollider)o; return "SphereCollider trigger " + s.isTrigger + " centre " + V(s.center) + " radius " + N(s.radius) + " layer " + LayerMask.LayerToName(s.gameObject.layer); }
                if (o is CapsuleCollider) { var c = (CapsuleCollider)o; return "CapsuleCollider trigger " + c.isTrigger + " radius " + N(c.radius) + " height " + N(c.height) + " layer " + LayerMask.LayerToName(c.gameObject.layer); }
                if (o is MeshCollider) { var m = (MeshCollider)o; return "MeshCollider trigger " + m.isTrigger + " convex " + m.convex + " mesh " + (m.sharedMesh ? m.sharedMesh.name : "none") + " layer " + LayerMask.LayerToName(m.gameObject.layer); }
                if (o is Light) { var l = (Light)o; return "Light " + l.type + " intensity " + N(l.intensity) + " colour " + l.color + " range " + N(l.range) + " shadows " + l.shadows; }
                if (o is Renderer) { var r = (Renderer)o; return r.GetType().Name + " materials " + string.Join(", ", r.sharedMaterials.Select(m => m ? m.name + " (" + m.shader.name + ")" : "null")); }
                if (o is Camera) { var c = (Camera)o; return "Camera far " + c.farClipPlane + " near " + c.nearClipPlane; }
                // Any other Unity object prints only its name and type, so references to assets or
                // other scene objects are never walked.
                return o.name + " (" + o.GetType().Name + ")";
            }
            Type type = value.GetType();
            // Strings are quoted so that an empty string can be told apart from a missing value.
            if (value is string) return "\"" + value + "\"";
            // Numbers and enums use the invariant culture so decimals always print with a dot.
            if (type.IsPrimitive || type.IsEnum) return Convert.ToString(value, CultureInfo.InvariantCulture);
            if (value is Vector3) return V((Vector3)value);
            if (value is Color || value is Vector2 || value is Vector4 || value is Quaternion) return value.ToString();
            // Lists are handled before the depth check, so their count and items still show at
            // depth 0. Only the first eight items are printed: a list of 12 prints "[12] {…eight
            // items…; ...}".
            if (value is System.Collections.IList)
            {
                var list = (System.Collections.IList)value;
                var items = new List<string>();
                for (int i = 0; i < Math.Min(list.Count, 8); i++) items.Add(Describe(list[i], depth - 1));
                return "[" + list.Count + "] {" + string.Join("; ", items) + (list.Count > 8 ? "; ..." : "") + "}";
            }
            // At depth 0 a plain object or struct prints just its type name, which ends the
            // recursion.
            if (depth <= 0) return type.Name;
            var fields = new List<string>();
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            {
                // Uses the same public-or-SerializeField rule as Fields, but without DeclaredOnly
                // and without catching exceptions.
                if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null) continue;
                fields.Add(field.Name + "=" + Describe(field.GetValue(value), depth - 1));
            }
            return type.Name + " {" + string.Join(", ", fields) + "}";
        }
    }
}
