/*
 * Adds the Naruto and Sasuke forms to Survariants as variants of their base survivors. Init hooks
 * the language change and game load: Texts writes each description into the current language, and
 * Register creates a SurvivorVariantDef for every form the catalogs know, hides that form from the
 * plain survivor list and records the base survivor's family. That registered map then drives two
 * UI changes, the Rebuild hook that swaps in the family icon and a Harmony postfix that rewrites
 * the picker's default row. A family whose base survivor or all of whose forms are missing is
 * skipped.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RoR2;
using RoR2.UI;
using Survariants;
using UnityEngine;
using VariantUiCtrl = Survariants.SurvivorVariantManager.SurvivorVariantUIMenuController;

namespace DravaRio
{
    // registers the Naruto and Sasuke forms as Survariants variants of their base survivors,
    // with their own descriptions and family icons
    public static class AllavoVariants
    {
        public const string SurvariantsGuid = "pseudopulse.Survariants";

        // each family: its icon, the base survivor and its forms, with English and Spanish descriptions
        internal class Family
        {
            /// <summary>
            /// Name of an embedded PNG, read through AllavoValleyStatues.Resource; texture is
            /// filled from it by Register.
            /// </summary>
            public string icon;
            public Variant root;
            public Variant[] variants;
            public Texture2D texture;
        }
        /// <summary>
        /// body is a body prefab name looked up in BodyCatalog; token is the language key whose
        /// text Texts sets.
        /// </summary>
        internal struct Variant { public string body, token, english, spanish; }

        internal static readonly Family[] families =
        {
            new Family { icon = "texNarutoFamilyIcon.png", root = new Variant { body = "NarutoShippudenBody", token = "QUANENIA_ALLAVO_VARIANT_NARUTOSHIPPUDEN",
                    english = "Shippuden: his Shadow Clones, the Wind Release Rasen-Shuriken and the Four-Tails.",
                    spanish = "Shippuden: sus clones de sombra, el Rasen-Shuriken de viento y las Cuatro Colas." }, variants = new[]
                {
                    new Variant { body = "NarutoSageBody", token = "QUANENIA_ALLAVO_VARIANT_NARUTOSAGE",
                        english = "Sage Mode: nature's chakra, the toads of Mount Myoboku and his biggest Rasengan.",
                        spanish = "Modo Sabio: el chakra de la naturaleza, los sapos del Monte Myoboku y sus Rasengan más grandes." },
                    new Variant { body = "NarutoSixPathsBody", token = "QUANENIA_ALLAVO_VARIANT_NARUTOSIXPATHS",
                        english = "Sage of Six Paths: the Truth-Seeking Orbs, flight and the power of Ashura.",
                        spanish = "Sabio de los Seis Caminos: las Esferas Buscadoras de la Verdad, el vuelo y el poder de Ashura." } } },
            new Family { icon = "texSasukeFamilyIcon.png", root = new Variant { body = "SasukeShippudenBody", token = "QUANENIA_ALLAVO_VARIANT_SASUKESHIPPUDEN",
                    english = "Shippuden: the Kusanagi, his two natures of fire and lightning, Kirin and the Cursed Seal.",
                    spanish = "Shippuden: la Kusanagi, sus dos naturalezas de fuego y rayo, el Kirin y el Sello Maldito." }, variants = new[]
                {
                    new Variant { body = "SasukeMangekyouBody", token = "QUANENIA_ALLAVO_VARIANT_SASUKEMANGEKYOU",
                        english = "Taka: the Mangekyō Sharingan, the black flames of Amaterasu and his genjutsu.",
                        spanish = "Taka: el Mangekyō Sharingan, las llamas negras del Amaterasu y su genjutsu." },
                    new Variant { body = "SasukeRinneganBody", token = "QUANENIA_ALLAVO_VARIANT_SASUKERINNEGAN",
                        english = "Rinnegan: the Susanoo, Amenotejikara, Chibaku Tensei and Indra's Arrow.",
                        spanish = "Rinnegan: el Susanoo, el Amenotejikara, el Chibaku Tensei y la Flecha de Indra." } } }
        };
        /// <summary>
        /// Base survivor to family, filled only for families with at least one registered form; the
        /// icon hook and DefaultRow read it.
        /// </summary>
        static readonly Dictionary<SurvivorDef, Family> registered = new Dictionary<SurvivorDef, Family>();

        internal static void Init()
        {
            // the descriptions follow the current language; the variants are added once the game has loaded
            Language.onCurrentLanguageChanged += Texts;
            // Register waits for load because it looks bodies and survivors up in the game
            // catalogs.
            RoR2.RoR2Application.onLoad += () => { Texts(); Register(); };

            // a registered base survivor's icon shows its family's own
            On.RoR2.UI.SurvivorIconController.Rebuild += (orig, self) =>
            {
                // The game sets its own icon first, and it is then replaced for registered base
                // survivors.
                orig(self);
                if (self.survivorDef && self.survivorIcon && registered.TryGetValue(self.survivorDef, out var family)
                    && family.texture) self.survivorIcon.texture = family.texture;
            };

            // The patch below passes null as the prefix, so DefaultRow runs as a postfix after
            // Survariants fills a row.
            var harmony = new Harmony("com.Quanenia.DravaRio.variants");
            // the picker's default row gets the base form's name and description
            harmony.Patch(AccessTools.Method(typeof(VariantUiCtrl), "AllocateSurvivorVariant"), null,
                new HarmonyMethod(typeof(AllavoVariants), nameof(DefaultRow)));
        }

        // the families' English or Spanish descriptions
        static void Texts()
        {
            var language = Language.currentLanguage;
            if (language == null) return;
            // Any language name starting with "es" gets Spanish, and every other one gets English;
            // a null name counts as empty.
            bool spanish = (Language.currentLanguageName ?? "").StartsWith("es");
            foreach (var family in families)
            {
                // Setting a token again replaces its text, so each language change simply rewrites
                // all six descriptions.
                language.SetStringByToken(family.root.token, spanish ? family.root.spanish : family.root.english);
                foreach (var variant in family.variants)
                    language.SetStringByToken(variant.token, spanish ? variant.spanish : variant.english);
            }
        }

        static void Register()
        {
            var added = new List<string>();
            foreach (var family in families)
            {
                // Survivor returns null when the body or its SurvivorDef is missing, and the whole
                // family is then skipped.
                var root = Survivor(family.root.body);
                if (!root) continue;
                int n = 0;
                foreach (var variant in family.variants)
                {
                    var form = Survivor(variant.body);
                    if (!form) continue;
                    var def = ScriptableObject.CreateInstance<SurvivorVariantDef>();
                    def.name = variant.body + "Variant";
                    def.TargetSurvivor = root;              // the base survivor
                    def.VariantSurvivor = form;
                    // The form's own name token is reused, while the description comes from this
                    // family's token set by Texts.
                    def.DisplayName = form.displayNameToken;
                    def.Description = variant.token;
                    // the form is reached only as a variant
                    form.hidden = true;
                    SurvivorVariantCatalog.AddSurvivorVariant(def);
                    added.Add(variant.body);
                    n++;
                }
                // With no form registered, the family gets neither an icon nor a registry entry.
                if (n == 0) continue;

                // the family's icon
                var png = AllavoValleyStatues.Resource(family.icon);
                if (png != null)
                {
                    // Mipmaps are off for the icon, unlike the statue textures.
                    family.texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = family.icon };
                    ImageConversion.LoadImage(family.texture, png);
                }

                registered[root] = family;
            }
            // Lists the body names of every variant added; the list is empty when none was found.
            Log.Info("variants (Survariants): " + string.Join(", ", added));
        }

        // after Survariants fills a row: the default row of a registered base survivor
        // gets its name and its family's base description
        static void DefaultRow(VariantUiCtrl __instance, int element, SurvivorDef surv, SurvivorVariantDef SurvivorVariant)
        {
            // A non-null variant marks a variant row, so only the default row of a registered base
            // survivor is changed.
            if (SurvivorVariant || !surv || !registered.TryGetValue(surv, out var family)) return;
            var card = __instance.SurvivorVariantAllocator.elements[element];
            // A missing child leaves that text as Survariants wrote it.
            var title = card.Find("Inner/SkillDescriptionPanel/SkillName")?.GetComponent<TMPro.TMP_Text>();
            var body = card.Find("Inner/SkillDescriptionPanel/SkillDescription")?.GetComponent<TMPro.TMP_Text>();
            if (title) title.text = Language.GetString(surv.displayNameToken);
            if (body) body.text = Language.GetString(family.root.token);
        }

        /// <summary>
        /// Maps a body prefab name to its SurvivorDef, or null when either lookup fails.
        /// </summary>
        internal static SurvivorDef Survivor(string body)
        {
            var found = BodyCatalog.FindBodyPrefab(body);
            return found ? SurvivorCatalog.FindSurvivorDefFromBody(found) : null;
        }
    }
}
