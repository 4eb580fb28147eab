/*
 * Turns the mod's extra survivor bodies into selectable forms of two base survivors through the
 * Survariants library, and dresses the character select for them. Init wires everything. At game
 * load, Texts writes the English or Spanish strings, and Register creates one variant definition
 * per found body, hides those bodies from the survivor list and records each base in registered. A
 * MonoMod hook and a Harmony postfix then read registered to swap the base's icon and fill its
 * plain row. A prefix and finalizer on CharacterMaster.Respawn unhide the variant bodies for that
 * call only, and only while the random-survivor artifact is on, so its draw can land on them.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using R2API;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    // The forms of the two survivors, registered with Survariants: each root body gets its
    // variant bodies, the cabin shows the family's picture and the root's description in the
    // row without a variant, and the hidden variant bodies are shown around Respawn while the
    // random-survivor artifact is on.
    public static class AllavoVariants
    {
        public const string SurvariantsGuid = "libauthor.Survariants";

        // per survivor: the base and its forms, with their texts in English and Spanish
        internal struct Variant
        {
            /// <summary>
            /// Body prefab name, resolved through Survivor to a SurvivorDef.
            /// </summary>
            public string body;
            /// <summary>
            /// Language token that Texts fills with the English or Spanish line.
            /// </summary>
            public string token;
            public string english;
            public string spanish;
        }

        internal class Family
        {
            /// <summary>
            /// Embedded PNG resource name of the family picture.
            /// </summary>
            public string icon;
            public Variant root;
            public Variant[] variants;
            /// <summary>
            /// Loaded by Register; stays null when the picture resource is missing, and the icon
            /// hook then keeps the normal icon.
            /// </summary>
            public Texture2D texture;
        }

        internal static readonly Family[] families =
        [
            new()
            {
                icon = "texNarutoFamilyIcon.png",
                root = new()
                {
                    body = "NarutoShippudenBody",
                    token = "QUANENIA_ALLAVO_VARIANT_NARUTOSHIPPUDEN",
                    english = "Shippuden: his Shadow Clones, the Wind Release Rasen-Shuriken and the Four-Tails.",
                    spanish = "Shippuden: sus clones de sombra, el Rasen-Shuriken de viento y las Cuatro Colas."
                },
                variants =
                [
                    new()
                    {
                        body = "NarutoSageBody",
                        token = "QUANENIA_ALLAVO_VARIANT_NARUTOSAGE",
                        english = "Sage Mode: nature's chakra, the toads of Mount Myoboku and his biggest Rasengan.",
                        spanish = "Modo Sabio: el chakra de la naturaleza, los sapos del Monte Myoboku y sus Rasengan más grandes."
                    },
                    new()
                    {
                        body = "NarutoSixPathsBody",
                        token = "QUANENIA_ALLAVO_VARIANT_NARUTOSIXPATHS",
                        english = "Sage of Six Paths: the Truth-Seeking Orbs, flight and the power of Ashura.",
                        spanish = "Sabio de los Seis Caminos: las Esferas Buscadoras de la Verdad, el vuelo y el poder de Ashura."
                    },
                ]
            },
            new()
            {
                icon = "texSasukeFamilyIcon.png",
                root = new()
                {
                    body = "SasukeShippudenBody",
                    token = "QUANENIA_ALLAVO_VARIANT_SASUKESHIPPUDEN",
                    english = "Shippuden: the Kusanagi, his two natures of fire and lightning, Kirin and the Cursed Seal.",
                    spanish = "Shippuden: la Kusanagi, sus dos naturalezas de fuego y rayo, el Kirin y el Sello Maldito."
                },
                variants =
                [
                    new()
                    {
                        body = "SasukeMangekyouBody",
                        token = "QUANENIA_ALLAVO_VARIANT_SASUKEMANGEKYOU",
                        english = "Taka: the Mangekyō Sharingan, the black flames of Amaterasu and his genjutsu.",
                        spanish = "Taka: el Mangekyō Sharingan, las llamas negras del Amaterasu y su genjutsu."
                    },
                    new()
                    {
                        body = "SasukeRinneganBody",
                        token = "QUANENIA_ALLAVO_VARIANT_SASUKERINNEGAN",
                        english = "Rinnegan: the Susanoo, Amenotejikara, Chibaku Tensei and Indra's Arrow.",
                        spanish = "Rinnegan: el Susanoo, el Amenotejikara, el Chibaku Tensei y la Flecha de Indra."
                    },
                ]
            },
        ];

        /// <summary>
        /// Maps each base SurvivorDef to its family, filled only for families where at least one
        /// variant registered; the icon hook and DefaultRow act on these keys alone.
        /// </summary>
        private static readonly Dictionary<SurvivorDef, Family> registered = [];
        // the variant bodies Register hid from the survivor list
        private static readonly List<SurvivorDef> hiddenVariants = [];
        // whether the variant bodies are shown for the current Respawn call
        private static bool shown;

        internal static void Init()
        {
            // Strings are set on the current language object, so they are written again whenever
            // the player switches language.
            Language.onCurrentLanguageChanged += Texts;
            // Register waits for load because Survivor needs the survivor catalog; Texts runs
            // first so the tokens already have text when the rows show.
            RoR2Application.onLoad += () =>
            {
                Texts();
                Register();
            };

            // the cabin shows the family's picture in place of the survivor icon
            On.RoR2.UI.SurvivorIconController.Rebuild += (orig, self) =>
            {
                // The original runs first, so the family picture overwrites its icon assignment
                // instead of being replaced by it afterwards.
                orig(self);
                if (self.survivorDef && self.survivorIcon && registered.TryGetValue(self.survivorDef, out Family family)
                    && family.texture)
                {
                    self.survivorIcon.texture = family.texture;
                }
            };

            // Survariants' row without a variant gets the base's name and description
            Harmony harmony = new("com.Quanenia.DravaRio.variants");
            // Harmony binds postfix parameters by name, so DefaultRow's element, surv and
            // SurvivorVariant must keep the patched method's parameter names.
            harmony.Patch(
                AccessTools.Method(typeof(Survariants.SurvivorVariantManager.SurvivorVariantUIMenuController),
                    "AllocateSurvivorVariant"),
                postfix: new HarmonyMethod(typeof(AllavoVariants), nameof(DefaultRow)));

            // the random-survivor artifact draws at Respawn, so the variant bodies are shown
            // for that call only
            MethodBase respawn = null;
            // GetElementType is non-null only for by-ref, pointer or array types, so this matches
            // a lone parameter whose underlying type is named RespawnArgs, such as a ref or in
            // parameter; if several overloads match, the last one wins.
            foreach (MethodInfo method in AccessTools.GetDeclaredMethods(typeof(CharacterMaster)))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name == "Respawn" && parameters.Length == 1 &&
                    parameters[0].ParameterType.GetElementType()?.Name == "RespawnArgs")
                    respawn = method;
            }
            // The finalizer runs even when Respawn throws, so the bodies are hidden again either
            // way.
            if (respawn is not null)
                harmony.Patch(respawn,
                    prefix: new HarmonyMethod(typeof(AllavoVariants), nameof(ShowVariantsForMetamorphosis)),
                    finalizer: new HarmonyMethod(typeof(AllavoVariants), nameof(HideVariantsAgain)));
            else
                Log.Warning("variants: CharacterMaster.Respawn(RespawnArgs) not found, Metamorphosis will only give the bases");
        }

        // the row of a registered survivor that holds no variant: the base's name and description
        internal static void DefaultRow(Survariants.SurvivorVariantManager.SurvivorVariantUIMenuController __instance,
            int element, SurvivorDef surv, Survariants.SurvivorVariantDef SurvivorVariant)
        {
            // Acts only on rows that hold no variant and belong to a registered base.
            if (SurvivorVariant || !surv || !registered.TryGetValue(surv, out Family family)) return;
            RectTransform cell = __instance.SurvivorVariantAllocator.elements[element];
            // Looked up by path inside the row; when a path is missing, that text is left as it
            // was.
            TMP_Text name = cell.Find("Inner/SkillDescriptionPanel/SkillName")?.GetComponent<TMP_Text>();
            TMP_Text description = cell.Find("Inner/SkillDescriptionPanel/SkillDescription")?.GetComponent<TMP_Text>();
            if (name) name.text = Language.GetString(surv.displayNameToken);
            if (description) description.text = Language.GetString(family.root.token);
        }

        internal static void ShowVariantsForMetamorphosis()
        {
            // Only the server draws, and only with the random-survivor artifact enabled; the shown
            // flag keeps show and hide paired, so a call made while already shown changes nothing.
            if (shown || !NetworkServer.active || !RunArtifactManager.instance ||
                !RunArtifactManager.instance.IsArtifactEnabled(RoR2Content.Artifacts.randomSurvivorOnRespawnArtifactDef))
                return;
            shown = true;
            foreach (SurvivorDef def in hiddenVariants)
                def.hidden = false;
        }

        internal static void HideVariantsAgain()
        {
            // Leaves the flags alone when the prefix did not show the bodies.
            if (!shown) return;
            shown = false;
            foreach (SurvivorDef def in hiddenVariants)
                def.hidden = true;
        }

        private static void Texts()
        {
            Language language = Language.currentLanguage;
            // With no current language there is nothing to write into; the change event writes the
            // strings later.
            if (language is null) return;
            // Any language name beginning with "es" gets Spanish; every other name, or none, gets
            // English.
            bool spanish = (Language.currentLanguageName ?? "").StartsWith("es");
            foreach (Family family in families)
            {
                language.SetStringByToken(family.root.token, spanish ? family.root.spanish : family.root.english);
                foreach (Variant variant in family.variants)
                    language.SetStringByToken(variant.token, spanish ? variant.spanish : variant.english);
            }
        }

        private static void Register()
        {
            List<string> registeredNames = [];
            foreach (Family family in families)
            {
                // A missing base skips the whole family, its variants included.
                SurvivorDef root = Survivor(family.root.body);
                if (!root) continue;

                int count = 0;
                foreach (Variant variant in family.variants)
                {
                    SurvivorDef body = Survivor(variant.body);
                    if (!body) continue;

                    Survariants.SurvivorVariantDef form = ScriptableObject.CreateInstance<Survariants.SurvivorVariantDef>();
                    form.name = variant.body + "Variant";
                    form.TargetSurvivor = root;
                    form.VariantSurvivor = body;
                    // The picker shows the variant body's own display name, with the variant token
                    // as its description.
                    form.DisplayName = body.displayNameToken;
                    form.Description = variant.token;
                    // hidden from the survivor list, reached through the base's variants
                    body.hidden = true;
                    // Keeps each body listed once even if Register runs again.
                    if (!hiddenVariants.Contains(body)) hiddenVariants.Add(body);
                    Survariants.SurvivorVariantCatalog.AddSurvivorVariant(form);
                    registeredNames.Add(variant.body);
                    count++;
                }

                // A family with no found variant gets no picture and no entry in registered, so
                // the cabin treats its base as usual.
                if (count == 0) continue;

                // the family's picture, shown by the cabin as is
                byte[] png = AllavoValleyStatues.Resource(family.icon);
                if (png is not null)
                {
                    // No mipmaps for the picture; LoadImage replaces the 2x2 size.
                    family.texture = new(2, 2, TextureFormat.RGBA32, false) { name = family.icon };
                    ImageConversion.LoadImage(family.texture, png);
                }

                registered[root] = family;
            }

            Log.Info("variants (Survariants): " + string.Join(", ", registeredNames));
        }

        /// <summary>
        /// Returns the SurvivorDef of the prefab that Allavo.OwnBodyPrefab gives for the name, or
        /// null when it gives none.
        /// </summary>
        internal static SurvivorDef Survivor(string body)
        {
            GameObject prefab = Allavo.OwnBodyPrefab(body);
            return prefab ? SurvivorCatalog.FindSurvivorDefFromBody(prefab) : null;
        }
    }
}
