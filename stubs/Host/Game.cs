// Stand-in for the game's boot, scenes and developer console as a host runs them (RoR2): start-up, set_scene/run_end, host verbs on a TextReader.
using System;
using System.Globalization;
using System.IO;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

namespace StandIn
{
    public static class Game
    {
        // Frames run after each console line, as the game keeps running between typed lines.
        public static int framesBetweenLines = 5;

        public static LocalUser user => LocalUserManager.GetFirstLocalUser();

        // The game's start-up, after the loader woke the plug-ins: the content providers and catalogs, a signed-in
        // profile, the language, RoR2Application.onLoad (with the console's commands), then the title scene.
        public static void Boot()
        {
            // The game's own deferred standard shader, which mods load by its resource path.
            LegacyResourcesAPI.Register("Shaders/Deferred/HGStandard", Shader.Define("Hopoo Games/Deferred/Standard",
                ("_Color", ShaderPropertyType.Color), ("_MainTex", ShaderPropertyType.Texture), ("_NormalTex", ShaderPropertyType.Texture),
                ("_EmColor", ShaderPropertyType.Color), ("_SpecularStrength", ShaderPropertyType.Range), ("_Smoothness", ShaderPropertyType.Range),
                ("_Cull", ShaderPropertyType.Float)));
            // The game's own Rewired actions (its ids) that the UI and mods read by id or name.
            foreach (var (id, action) in new[] { (4, "Jump"), (6, "Equipment"), (15, "UICancel"), (31, "UISubmitAlt") }) Rewired.ReInput.mapping.AddAction(id, action);
            ContentManager.Load();
            // The saved profiles beside the game (UserProfiles/*.xml), read as the game reads them once its catalogs are up; the first signs in, else a fresh one.
            string saves = Path.Combine(Path.GetDirectoryName(BepInEx.Paths.BepInExRootPath), "UserProfiles");
            var files = Directory.Exists(saves) ? Directory.GetFiles(saves, "*.xml") : new string[0];
            Array.Sort(files, StringComparer.Ordinal);
            var profiles = Array.ConvertAll(files, f => XmlUtility.FromXml(System.Xml.Linq.XDocument.Load(f)));
            if (user == null) LocalUserManager.AddUser(profiles.Length > 0 && profiles[0] != null ? profiles[0] : new UserProfile { name = "Player" });
            Language.SetCurrentLanguage("en");
            RoR2Application.Boot();
            SetScene("title");
            Engine.Step();
        }

        // Runs every line of the reader until its end or `quit`.
        public static void RunConsole(TextReader input)
        {
            string line;
            while ((line = input.ReadLine()) != null)
                if (!RunLine(line)) break;
        }

        // One console line: a host verb, the game's set_scene/run_end, or the console's own commands. False at `quit`.
        public static bool RunLine(string line)
        {
            var words = (line ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            System.Console.Out.WriteLine("> " + line.Trim());
            string verb = words[0].ToLowerInvariant(), arg = words.Length > 1 ? words[1] : null;
            try
            {
                switch (verb)
                {
                    case "quit": return false;
                    case "wait": Engine.Run(float.Parse(arg ?? "1", CultureInfo.InvariantCulture)); return true;
                    case "press": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); Engine.Step(); return true;
                    case "pad": Pad(arg, words.Length > 2 ? words[2] : null); Engine.Step(); return true;
                    case "choose": Choose(arg); break;
                    case "set_scene" when RoR2.Console.Find(verb) == null: SetScene(arg); break;
                    case "run_end" when RoR2.Console.Find(verb) == null: Run.EndRun(); SetScene("title"); break;
                    default: RoR2.Console.Run(line); break;
                }
            }
            catch (Exception e) { Debug.LogError($"\"{line.Trim()}\" failed: {(e is ArgumentException || e is FormatException ? e.Message : e.ToString())}"); }
            for (int i = 0; i < framesBetweenLines; i++) Engine.Step();
            return true;
        }

        // "title", "lobby" (the character select), or a stage's scene: a stage of the run, starting one when none is going.
        public static void SetScene(string name)
        {
            if (name == "title" || name == "lobby")
            {
                Run.EndRun();
                SceneManager.LoadScene(name);
                if (name == "title") Title(); else Lobby();
                return;
            }
            var def = SceneCatalog.GetSceneDefFromSceneName(name);
            if (!def) { Debug.LogError($"set_scene: no scene named \"{name}\""); return; }
            if (!Run.instance) Run.Begin();
            SceneManager.LoadScene(def.cachedName);
            Run.instance.OnServerSceneChanged(def.cachedName);
        }

        // The title scene: its camera and the main menu with its title screen and Singleplayer button.
        static void Title()
        {
            var camera = new GameObject("Main Camera") { tag = "MainCamera" };
            camera.AddComponent<Camera>();
            camera.transform.position = new Vector3(0f, 10f, 0f);
            var menu = new GameObject("MainMenu");
            var screen = new GameObject("TitleMenu", typeof(RectTransform), typeof(Canvas));
            screen.transform.SetParent(menu.transform, false);
            var title = screen.AddComponent<BaseMainMenuScreen>();
            title.desiredCameraTransform = new GameObject("CameraPosition").transform;
            title.desiredCameraTransform.SetParent(screen.transform, false);
            title.desiredCameraTransform.position = camera.transform.position;
            var button = new GameObject("GenericMenuButton (Singleplayer)", typeof(RectTransform)).AddComponent<HGButton>();
            button.transform.SetParent(screen.transform, false);
            var label = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(button.transform, false);
            label.text = "Singleplayer";
            var controller = menu.AddComponent<MainMenuController>();
            controller.titleMenuScreen = title;
            controller.cameraTransform = camera.transform;
        }

        // The lobby: the character select, showing the survivor the local player chose last.
        static void Lobby()
        {
            // The host's lobby is a network session: this machine serves it and its players have their NetworkUsers.
            UnityEngine.Networking.NetworkServer.active = UnityEngine.Networking.NetworkClient.active = true;
            LocalUserManager.EnsureNetworkUsers();
            // Each player's ballot for the run's rules.
            foreach (var networkUser in NetworkUser.readOnlyInstancesList)
                new GameObject("PreGameRuleVoteController").AddComponent<PreGameRuleVoteController>().networkUserNetworkIdentity = networkUser.netIdentity;
            var select = new GameObject("CharacterSelectUI", typeof(RectTransform), typeof(Canvas)).AddComponent<CharacterSelectController>();
            var chosen = user?.userProfile?.survivorPreference;
            if (chosen != null) select.currentSurvivorDef = SurvivorCatalog.FindSurvivorDef(chosen);
        }

        // `choose <body name>`: the survivor of that body (exact name, else a body whose name ends with it) becomes the local player's choice.
        static void Choose(string bodyName)
        {
            GameObject body = null;
            for (int i = 0; i < BodyCatalog.bodyCount && !body; i++)
            {
                var prefab = BodyCatalog.GetBodyPrefab((BodyIndex)i);
                if (prefab && prefab.name == bodyName) body = prefab;
            }
            for (int i = 0; i < BodyCatalog.bodyCount && !body; i++)
            {
                var prefab = BodyCatalog.GetBodyPrefab((BodyIndex)i);
                if (prefab && bodyName != null && prefab.name.EndsWith(bodyName, StringComparison.OrdinalIgnoreCase)) body = prefab;
            }
            var survivor = SurvivorCatalog.FindSurvivorDefFromBody(body) ?? SurvivorCatalog.FindSurvivorDef(bodyName);
            if (!survivor) { Debug.LogError($"choose: no survivor with the body \"{bodyName}\""); return; }
            user.userProfile.survivorPreference = survivor.cachedName;
            if (user.currentNetworkUser) user.currentNetworkUser.bodyIndexPreference = BodyCatalog.FindBodyIndex(survivor.bodyPrefab);
            var select = UnityEngine.Object.FindObjectOfType<CharacterSelectController>();
            if (select) select.SetSurvivor(survivor);
            Debug.Log($"chose {survivor.cachedName} ({(survivor.bodyPrefab ? survivor.bodyPrefab.name : "no body")})");
        }

        // `pad <element id>` presses a gamepad template button (D-pad etc.); `pad action <id|name>` a Rewired action, for one frame.
        static void Pad(string what, string action)
        {
            var player = user.inputPlayer;
            if (what == "action")
            {
                if (int.TryParse(action, out int actionId)) player.PressAction(actionId); else player.PressAction(action);
                return;
            }
            if (player.controllers.Joysticks.Count == 0) player.controllers.AddController(Rewired.ReInput.controllers.AddJoystick("Gamepad"), true);
            int element = int.Parse(what, CultureInfo.InvariantCulture);
            foreach (var joystick in player.controllers.Joysticks) joystick.PressElement(element);
        }
    }
}
