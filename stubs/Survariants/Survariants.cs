// Stand-in for Survariants (a survivor-variants library): a catalog of variants and a menu that lists a base survivor's variants, one row each.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;

namespace Survariants
{
    // A survivor shown as a variant of another (its target) rather than in the survivor list.
    public class SurvivorVariantDef : ScriptableObject
    {
        public SurvivorDef TargetSurvivor;
        public SurvivorDef VariantSurvivor;
        public string DisplayName;
        public string Description;
    }

    public static class SurvivorVariantCatalog
    {
        static readonly List<SurvivorVariantDef> variants = new List<SurvivorVariantDef>();

        public static void AddSurvivorVariant(SurvivorVariantDef def)
        {
            if (!def || !def.TargetSurvivor || !def.VariantSurvivor)
            {
                Debug.LogError("Survariants: a variant needs a TargetSurvivor and a VariantSurvivor: " + (def ? def.name : "null"));
                return;
            }
            if (!variants.Contains(def)) variants.Add(def);
        }

        public static SurvivorVariantDef[] GetVariants(SurvivorDef target) => variants.Where(v => v && v.TargetSurvivor == target).ToArray();
    }

    public static class SurvivorVariantManager
    {
        // Raised when a row is chosen: the survivor to play (the base or one of its variants).

        // The variant picker: Open(base) lays out a "Default" row then one row per variant.
        public class SurvivorVariantUIMenuController : MonoBehaviour
        {
            public UIElementAllocator<RectTransform> SurvivorVariantAllocator;
            public SurvivorDef survivor;
            public SurvivorDef chosenSurvivor;
            readonly List<SurvivorVariantDef> shown = new List<SurvivorVariantDef>();

            void Awake()
            {
                if (SurvivorVariantAllocator != null) return;
                var container = new GameObject("Rows", typeof(RectTransform)).GetComponent<RectTransform>();
                container.SetParent(transform, false);
                // The row template: Inner/SkillDescriptionPanel/{SkillName, SkillDescription}, kept inactive.
                var row = new GameObject("VariantRow", typeof(RectTransform));
                row.SetActive(false);
                row.transform.SetParent(transform, false);
                var inner = new GameObject("Inner", typeof(RectTransform));
                inner.transform.SetParent(row.transform, false);
                var panel = new GameObject("SkillDescriptionPanel", typeof(RectTransform));
                panel.transform.SetParent(inner.transform, false);
                foreach (string label in new[] { "SkillName", "SkillDescription" })
                {
                    var text = new GameObject(label, typeof(RectTransform));
                    text.transform.SetParent(panel.transform, false);
                    text.AddComponent<TextMeshProUGUI>();
                }
                SurvivorVariantAllocator = new UIElementAllocator<RectTransform>(container, row);
            }

            public void Open(SurvivorDef surv)
            {
                survivor = surv;
                chosenSurvivor = surv;
                shown.Clear();
                shown.Add(null);
                if (surv) shown.AddRange(SurvivorVariantCatalog.GetVariants(surv));
                SurvivorVariantAllocator.AllocateElements(surv ? shown.Count : 0);
                for (int i = 0; i < SurvivorVariantAllocator.elements.Count; i++) AllocateSurvivorVariant(i, surv, shown[i]);
            }

            // Fills row `element`: the variant's name and description, or "Default" for the base itself.
            [MethodImpl(MethodImplOptions.NoInlining)]
            public void AllocateSurvivorVariant(int element, SurvivorDef surv, SurvivorVariantDef SurvivorVariant)
            {
                RectTransform cell = SurvivorVariantAllocator.elements[element];
                var name = cell.Find("Inner/SkillDescriptionPanel/SkillName")?.GetComponent<TMP_Text>();
                var description = cell.Find("Inner/SkillDescriptionPanel/SkillDescription")?.GetComponent<TMP_Text>();
                if (name) name.text = SurvivorVariant ? SurvivorVariant.DisplayName : "Default";
                if (description) description.text = SurvivorVariant ? SurvivorVariant.Description : "";
            }
        }
    }
}
