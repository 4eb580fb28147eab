// Stand-in for the game's character select screen (RoR2.UI.CharacterSelectController, SurvivorIconController): survivor, skill strips, Ready.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace RoR2.UI
{
    // The lobby's survivor panel. Parts that are not set (name label, Ready/Unready buttons, skill strip container and
    // strip prefab) are made in Awake. A host/test picks a survivor by setting currentSurvivorDef (or SetSurvivor);
    // the next Update (or SetSurvivor) rebuilds the name and one skill strip per GenericSkill of the survivor's body.
    public class CharacterSelectController : MonoBehaviour
    {
        public TextMeshProUGUI survivorName;
        public MPButton readyButton, unreadyButton;
        public RectTransform skillStripContainer;
        public GameObject skillStripPrefab, skillStripFillerPrefab;
        public UIElementAllocator<RectTransform> skillStripAllocator, skillStripFillerAllocator;
        public SurvivorDef currentSurvivorDef;
        public bool isReady;
        SurvivorDef builtFor;

        void Awake() => On.RoR2.UI.CharacterSelectController.CallAwake(s => s.BuildParts(), this);

        void BuildParts()
        {
            var root = transform;
            if (!survivorName) survivorName = Part<TextMeshProUGUI>("SurvivorName", root);
            if (!readyButton) readyButton = MakeButton("ReadyButton", root, "Ready");
            if (!unreadyButton) unreadyButton = MakeButton("UnreadyButton", root, "Unready");
            readyButton.onClick.AddListener(() => SetReady(true));
            unreadyButton.onClick.AddListener(() => SetReady(false));
            SetReady(isReady);
            if (!skillStripContainer) skillStripContainer = Part<RectTransform>("SkillStripContainer", root);
            if (!skillStripPrefab) skillStripPrefab = MakeStrip(root);
            if (!skillStripFillerPrefab)
            {
                skillStripFillerPrefab = new GameObject("SkillStripFiller", typeof(RectTransform), typeof(LayoutElement));
                skillStripFillerPrefab.SetActive(false);
                skillStripFillerPrefab.transform.SetParent(root, false);
            }
            skillStripAllocator = skillStripAllocator ?? new UIElementAllocator<RectTransform>(skillStripContainer, skillStripPrefab);
            skillStripFillerAllocator = skillStripFillerAllocator ?? new UIElementAllocator<RectTransform>(skillStripContainer, skillStripFillerPrefab);
        }

        static T Part<T>(string name, Transform parent) where T : Component
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return typeof(T) == typeof(RectTransform) ? (T)(Component)go.transform : go.AddComponent<T>();
        }

        static MPButton MakeButton(string name, Transform parent, string text)
        {
            var button = Part<HGButton>(name, parent);
            button.targetGraphic = button.gameObject.AddComponent<Image>();
            Part<TextMeshProUGUI>("Text", button.transform).text = text;
            return button;
        }

        // A strip as the callers find it: Inner/Icon, Inner/SkillDescriptionPanel/SkillName and .../SkillDescription.
        static GameObject MakeStrip(Transform parent)
        {
            var strip = new GameObject("SkillStrip", typeof(RectTransform), typeof(Image), typeof(HGButton), typeof(LayoutElement));
            strip.SetActive(false);
            strip.transform.SetParent(parent, false);
            var inner = Part<RectTransform>("Inner", strip.transform);
            Part<Image>("Icon", inner);
            var panel = Part<RectTransform>("SkillDescriptionPanel", inner);
            Part<TextMeshProUGUI>("SkillName", panel);
            Part<TextMeshProUGUI>("SkillDescription", panel);
            return strip;
        }

        void SetReady(bool ready)
        {
            // Readiness here is only this local flag and which of the two buttons shows. Nothing
            // is sent to a lobby or to other players, unlike the game, where a player's ready
            // state is shared over the network.
            isReady = ready;
            readyButton.gameObject.SetActive(!ready);
            unreadyButton.gameObject.SetActive(ready);
        }

        // Host/test side: pick a survivor now.
        public void SetSurvivor(SurvivorDef survivor)
        {
            currentSurvivorDef = survivor;
            RebuildLocal();
        }

        void Update()
        {
            if (currentSurvivorDef != builtFor) RebuildLocal();
        }

        public void RebuildLocal(bool deselectButtons = false) => On.RoR2.UI.CharacterSelectController.CallRebuildLocal((s, d) => s.Rebuild(d), this, deselectButtons);

        void Rebuild(bool deselectButtons)
        {
            builtFor = currentSurvivorDef;
            if (deselectButtons && UnityEngine.EventSystems.EventSystem.current) UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
            var body = currentSurvivorDef ? currentSurvivorDef.bodyPrefab : null;
            if (survivorName) survivorName.text = currentSurvivorDef ? Language.GetString(currentSurvivorDef.displayNameToken) : "";
            var skills = body ? body.GetComponents<GenericSkill>() : new GenericSkill[0];
            skillStripFillerAllocator.AllocateElements(0);
            skillStripAllocator.AllocateElements(skills.Length);
            for (int i = 0; i < skills.Length; i++)
            {
                var strip = skillStripAllocator.elements[i];
                var def = skills[i].skillDef;
                var icon = strip.Find("Inner/Icon")?.GetComponent<Image>();
                var name = strip.Find("Inner/SkillDescriptionPanel/SkillName")?.GetComponent<TextMeshProUGUI>();
                var description = strip.Find("Inner/SkillDescriptionPanel/SkillDescription")?.GetComponent<TextMeshProUGUI>();
                if (icon) icon.sprite = def ? def.icon : null;
                if (name) name.text = def ? Language.GetString(def.skillNameToken) : "";
                if (description) description.text = def ? Language.GetString(def.skillDescriptionToken) : "";
            }
        }
    }

    // One survivor's icon in the lobby's survivor bar; Rebuild shows the survivor's portrait.
    public class SurvivorIconController : MonoBehaviour
    {
        public RawImage survivorIcon;
        SurvivorDef def;
        public SurvivorDef survivorDef { get => def; set { if (def == value) return; def = value; Rebuild(); } }

        public void Rebuild() => On.RoR2.UI.SurvivorIconController.CallRebuild(s => s.Show(), this);

        void Show()
        {
            var body = def && def.bodyPrefab ? def.bodyPrefab.GetComponent<CharacterBody>() : null;
            if (survivorIcon) survivorIcon.texture = body ? body.portraitIcon : null;
        }
    }
}
