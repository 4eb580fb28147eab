// Stand-in for the game's boot, scenes and developer console as a host runs them (RoR2): start-up, set_scene/run_end, host verbs on a TextReader.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using RoR2.UI;
using RoR2.UI.MainMenu;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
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

        // One console line: a host verb, the game's set_scene/run_end/give_money, or the console's own commands. False at `quit`.
        public static bool RunLine(string line)
        {
            var words = (line ?? "").Trim().Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0 || words[0].StartsWith("#")) return true;
            System.Console.Out.WriteLine("> " + line.Trim());
            string verb = words[0].ToLowerInvariant(), arg = words.Length > 1 ? words[1] : null;
            // The rest of the line, for the verbs that take an object's name (which may hold spaces).
            string name = line.Trim().Substring(words[0].Length).Trim();
            try
            {
                switch (verb)
                {
                    case "quit": return false;
                    case "wait": Engine.Run(float.Parse(arg ?? "1", CultureInfo.InvariantCulture)); return true;
                    case "press": Input.Press((KeyCode)Enum.Parse(typeof(KeyCode), arg, true)); InputFrom(MPEventSystem.InputSource.MouseAndKeyboard); Engine.Step(); return true;
                    case "pad": Pad(arg, words.Length > 2 ? words[2] : null); Engine.Step(); return true;
                    case "choose": Choose(arg); break;
                    case "click": Click(name); break;
                    case "use": Use(name); break;
                    case "set_scene" when RoR2.Console.Find(verb) == null: SetScene(arg); break;
                    case "run_end" when RoR2.Console.Find(verb) == null: Run.EndRun(); SetScene("title"); break;
                    case "give_money" when RoR2.Console.Find(verb) == null: GiveMoney(arg); break;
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
        // The pad becomes the input source, as the game switches to it when a pad is used.
        static void Pad(string what, string action)
        {
            InputFrom(MPEventSystem.InputSource.Gamepad);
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

        // The device the local user's menus are driven by: the game switches it to the one last used.
        static void InputFrom(MPEventSystem.InputSource source)
        {
            if (user != null && user.eventSystem) user.eventSystem.currentInputSource = source;
        }

        // `click <name>`: the mouse's left click on the first active UI object of that name (or path's end, `Parent/Name`),
        // taken by it or the nearest parent that handles clicks, as a pointer's click is. The mouse becomes the input source.
        static void Click(string name)
        {
            var target = UnityEngine.Object.FindObjectsOfType<RectTransform>().FirstOrDefault(t => Named(t, name));
            if (!target) { Debug.LogError($"click: no active UI object named \"{name}\""); return; }
            InputFrom(MPEventSystem.InputSource.MouseAndKeyboard);
            var click = new PointerEventData(user.eventSystem);
            for (Transform t = target; t && !ExecuteEvents.Execute(t.gameObject, click, ExecuteEvents.pointerClickHandler); t = t.parent) { }
        }

        // Whether the object is named so: `Name`, or `Parent/Name` for a path's end.
        static bool Named(Transform t, string path)
        {
            var names = path.Split('/');
            for (int i = names.Length - 1; i >= 0; i--, t = t.parent)
                if (!t || t.name != names[i]) return false;
            return true;
        }

        // `use <name>`: the player's body goes to the nearest active object of that name (else one whose name begins with
        // it) and uses it through its Interactor, as walking up to it and pressing the use key does.
        static void Use(string name)
        {
            var body = user.cachedBody;
            if (!body) { Debug.LogError("use: the player has no body"); return; }
            var interactor = body.GetComponent<Interactor>();
            if (!interactor) { Debug.LogError($"use: {body.name} has no Interactor"); return; }
            var objects = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => t.name == name).ToArray();
            if (objects.Length == 0) objects = UnityEngine.Object.FindObjectsOfType<Transform>().Where(t => name != "" && t.name.StartsWith(name)).ToArray();
            var target = objects.OrderBy(t => (t.position - body.transform.position).sqrMagnitude).FirstOrDefault();
            if (!target) { Debug.LogError($"use: no active object named \"{name}\""); return; }
            TeleportHelper.TeleportBody(body, target.position);
            Debug.Log(interactor.AttemptInteraction(target.gameObject) ? $"used {target.name}" : $"{target.name} can't be used now");
        }

        // The game's `give_money <amount>`: money for the local player.
        static void GiveMoney(string amount)
        {
            var master = user.cachedMaster;
            if (!master) { Debug.LogError("give_money: no player in a run"); return; }
            master.money += uint.Parse(amount ?? "", CultureInfo.InvariantCulture);
            Debug.Log($"give_money: {master.name} has {master.money}");
        }
    }
}
