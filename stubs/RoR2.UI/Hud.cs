// Stand-in for the game's in-run UI (RoR2.UI.HUD, HUDBossHealthBarController, ObjectivePanelController, SimpleDialogBox) and RoR2.PauseManager.
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    // A player's HUD; every enabled one is listed.
    public class HUD : MonoBehaviour
    {
        static readonly List<HUD> instances = new List<HUD>();
        public static readonly IReadOnlyList<HUD> readOnlyInstanceList = instances;
        public bool shouldForceScoreboardToggle;
        public bool scoreboardActive { get; private set; }

        void OnEnable() => instances.Add(this);
        void OnDisable() => instances.Remove(this);
        public void ActivateScoreboard() => scoreboardActive = true;
        public void DeactivateScoreboard() => scoreboardActive = false;
    }

    // The boss bar: follows the first BossGroup shown on the HUD that has members; its container shows while there is
    // one, and the fill image is filled to the group's observed health share.
    public class HUDBossHealthBarController : MonoBehaviour
    {
        public GameObject container;
        public Image fillRectImage;
        BossGroup currentBossGroup;
        static bool Shown(BossGroup g) => g && g.shouldDisplayHealthBarOnHud && g.combatSquad && g.combatSquad.memberCount > 0;

        void LateUpdate() => On.RoR2.UI.HUDBossHealthBarController.CallLateUpdate(s => s.Refresh(), this);

        void Refresh()
        {
            if (!Shown(currentBossGroup)) currentBossGroup = InstanceTracker.GetInstancesList<BossGroup>().Find(Shown);
            if (container) container.SetActive(currentBossGroup);
            if (currentBossGroup && fillRectImage)
                fillRectImage.fillAmount = currentBossGroup.totalMaxObservedMaxHealth > 0f ? Mathf.Clamp01(currentBossGroup.totalObservedHealth / currentBossGroup.totalMaxObservedMaxHealth) : 0f;
        }
    }

    // The objective list: each refresh asks collectObjectiveSources for the master's objectives and keeps one tracker
    // (of the descriptor's objectiveType) per source, whose text is its token in the current language.
    public class ObjectivePanelController : MonoBehaviour
    {
        public struct ObjectiveSourceDescriptor
        {
            public UnityEngine.Object source;
            public CharacterMaster master;
            public Type objectiveType;
        }

        public class ObjectiveTracker
        {
            public ObjectiveSourceDescriptor sourceDescriptor;
            public string baseToken = "";
        }

        public static event Action<CharacterMaster, List<ObjectiveSourceDescriptor>> collectObjectiveSources;

        public CharacterMaster currentMaster;
        public readonly List<ObjectiveTracker> objectiveTrackers = new List<ObjectiveTracker>();

        void Update() => RefreshObjectiveTrackers();

        public void RefreshObjectiveTrackers()
        {
            var sources = new List<ObjectiveSourceDescriptor>();
            if (currentMaster) collectObjectiveSources?.Invoke(currentMaster, sources);
            objectiveTrackers.RemoveAll(t => !sources.Exists(s => Same(s, t.sourceDescriptor)));
            foreach (var s in sources)
            {
                if (s.objectiveType == null || objectiveTrackers.Exists(t => Same(s, t.sourceDescriptor))) continue;
                var tracker = (ObjectiveTracker)Activator.CreateInstance(s.objectiveType, true);
                tracker.sourceDescriptor = s;
                objectiveTrackers.Add(tracker);
            }
        }
        static bool Same(ObjectiveSourceDescriptor a, ObjectiveSourceDescriptor b) => a.source == b.source && a.master == b.master && a.objectiveType == b.objectiveType;
    }

    // A pop-up message with a header, a body and buttons; Create opens one, a button closes it.
    public class SimpleDialogBox : MonoBehaviour
    {
        public struct TokenParamsPair
        {
            public string token;
            public object[] formatParams;
            public TokenParamsPair(string token, params object[] formatParams) { this.token = token; this.formatParams = formatParams; }
        }

        public static readonly List<SimpleDialogBox> instancesList = new List<SimpleDialogBox>();
        public TokenParamsPair headerToken, descriptionToken;
        public readonly List<MPButton> buttons = new List<MPButton>();

        public static SimpleDialogBox Create()
        {
            var box = new GameObject("SimpleDialogBox", typeof(RectTransform)).AddComponent<SimpleDialogBox>();
            instancesList.Add(box);
            return box;
        }
        void OnDestroy() => instancesList.Remove(this);

        static string Text(TokenParamsPair p) => p.token == null ? "" : p.formatParams != null && p.formatParams.Length > 0 ? Language.GetStringFormatted(p.token, p.formatParams) : Language.GetString(p.token);

        // A button labelled with the token that just closes the box.
        public MPButton AddCancelButton(string token, params object[] formatParams)
        {
            var go = new GameObject("CancelButton", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            var button = go.AddComponent<MPButton>();
            var label = new GameObject("Text", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            label.transform.SetParent(go.transform, false);
            label.text = Text(new TokenParamsPair(token, formatParams));
            button.onClick.AddListener(() => Destroy(gameObject));
            buttons.Add(button);
            return button;
        }
    }
}

namespace RoR2.UI.MainMenu
{
    // A screen of the main menu; the camera goes to desiredCameraTransform while it is shown.
    public class BaseMainMenuScreen : MonoBehaviour
    {
        public Transform desiredCameraTransform;
    }

    // The title menu: holds its screens; Start shows the title screen and runs its hooks.
    public class MainMenuController : MonoBehaviour
    {
        public static MainMenuController instance;
        public BaseMainMenuScreen titleMenuScreen;
        public BaseMainMenuScreen currentMenuScreen;
        public Transform cameraTransform;

        void Awake() => instance = this;
        void OnDestroy() { if (instance == this) instance = null; }
        void Start() => On.RoR2.UI.MainMenu.MainMenuController.CallStart(s => s.SetDesiredMenuScreen(s.currentMenuScreen ? s.currentMenuScreen : s.titleMenuScreen), this);

        // Shows one screen and hides the others it holds.
        public void SetDesiredMenuScreen(BaseMainMenuScreen screen)
        {
            foreach (var other in new[] { titleMenuScreen, currentMenuScreen })
                if (other && other != screen) other.gameObject.SetActive(false);
            currentMenuScreen = screen;
            if (screen) screen.gameObject.SetActive(true);
            if (screen && cameraTransform && screen.desiredCameraTransform)
                cameraTransform.SetPositionAndRotation(screen.desiredCameraTransform.position, screen.desiredCameraTransform.rotation);
        }
    }
}

namespace RoR2
{
    // Whether the pause screen is open; the game side (or a host/test) opens and closes it.
    public static class PauseManager
    {
        public static bool isPaused;
        public static bool PauseScreenIsOpen() => isPaused;
    }
}
