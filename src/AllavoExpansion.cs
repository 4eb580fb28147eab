/*
 * Registers an expansion whose run-setup rule defaults to Off, moves it to the end of the catalog,
 * and gives its Off choice the icon of the first other expansion's Off choice that has art.
 * vanillaOff is only set while other expansions' rules are built, so ours can borrow it only when
 * theirs are built first, which moving ours last arranges. Hooks on the lobby's vote controller
 * save the local player's vote in a config entry. When a controller starts, they cast a saved On
 * vote again with applying raised, so the replay neither rewrites the config nor opens the BETA
 * dialog.
 */
using System;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using HG;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace DravaRio
{
    /// <summary>
    /// Allavo's expansion, on the "Expansions" row of the run setup: one switch, off by default, that turns on the Sello,
    /// the Final Valley's rivals and its item. The last choice is kept between games, and switching it on warns that it is BETA.
    /// </summary>
    public static class AllavoExpansion
    {
        /// <summary>
        /// Created in Init and null before then; the vote hooks check it with Unity's implicit bool
        /// before reading its enabled choice.
        /// </summary>
        public static ExpansionDef def;
        /// <summary>
        /// Prefix of every language token; Texts must register the same NAME, DESCRIPTION and
        /// BETA_* keys that are built from it here.
        /// </summary>
        internal const string Token = "QUANENIA_ALLAVO_EXPANSION_";

        /// <summary>
        /// Written only on the local player's own votes that aren't replays, and read each time a
        /// vote controller starts.
        /// </summary>
        static ConfigEntry<bool> savedOn;

        /// <summary>True while the saved choice is being voted again, so that neither saves it nor opens the BETA warning.</summary>
        static bool applying;

        /// <summary>
        /// Found by reflection and null if the field doesn't exist; every use checks for that, and
        /// the icon copy then carries over only the sprite.
        /// </summary>
        static readonly FieldInfo spriteReferenceField = typeof(RuleChoiceDef).GetField("spriteReference");

        /// <summary>The lobby's own "Off" choice: the first other expansion's Off that carries an icon, lent to ours.</summary>
        static RuleChoiceDef vanillaOff;

        /// <summary>
        /// The hooks it installs act when the catalog is filled and when vote controllers start, so
        /// it has to run before either happens.
        /// </summary>
        internal static void Init(ConfigFile config)
        {
            savedOn = config.Bind("Allavo", "Expansion on", false,
                "Whether the Allavo expansion (the Final Valley, its rivals and items) was last switched On in the lobby. Kept between games; the lobby's row changes it");

            def = ScriptableObject.CreateInstance<ExpansionDef>();
            def.name = "Allavo";
            def.nameToken = Token + "NAME";
            def.descriptionToken = Token + "DESCRIPTION";
            // Icon returns null when the resource is missing, and the expansion then has no sprite
            // for that state.
            def.iconSprite = Icon("texAllavoExpansion.png");
            def.disabledIconSprite = Icon("texAllavoExpansionOff.png");

            // The catalog's order is the run setup's rule order: ours goes last, after every other expansion.
            On.RoR2.ExpansionManagement.ExpansionCatalog.SetExpansions += (orig, defs) =>
                orig(defs.Where(d => d != def).Concat(defs.Where(d => d == def)).ToArray());

            // The synthesised on/off rule: ours Off by default, and dressed in the vanilla Off icon.
            On.RoR2.RuleDef.FromExpansion += (orig, expansion) =>
            {
                // orig builds the standard rule; a null rule, or one without a choice named Off,
                // is returned unchanged.
                var rule = orig(expansion);
                var off = rule?.choices.FirstOrDefault(choice => choice.localName == "Off");
                if (off == null) return rule;

                if (expansion != def)
                {
                    // The first other expansion's Off that has art, by sprite or by reference, is kept for ours.
                    if (vanillaOff == null
                        && (off.sprite || (SpriteReference(off) is AssetReference a && a.RuntimeKeyIsValid())))
                        vanillaOff = off;
                    return rule;
                }

                // Only our rule is forced to default to Off; other expansions keep their own
                // defaults.
                rule.defaultChoiceIndex = off.localIndex;
                if (vanillaOff != null)
                {
                    off.sprite = vanillaOff.sprite;
                    // The asset reference is copied as well, so an icon that loads through a
                    // reference rather than a direct sprite carries over too.
                    if (spriteReferenceField != null) spriteReferenceField.SetValue(off, spriteReferenceField.GetValue(vanillaOff));
                }
                else Log.Warning("no DLC's Off icon found: Allavo keeps its own");
                return rule;
            };

            // Remembering: the local player's vote on ours is saved, and switching it on warns of the BETA.
            On.RoR2.PreGameRuleVoteController.SetVote += (orig, self, ruleIndex, choiceValue) =>
            {
                // Read before orig runs, so striking can compare against the votes as they stood
                // before this change.
                var on = def ? def.enabledChoice : null;
                var ours = on != null && on.ruleDef != null && ruleIndex == on.ruleDef.globalIndex;
                // striking means a real switch to On: voting On while On is already voted gives no
                // warning, while a first On vote finds IsChoiceVoted false and warns.
                var striking = ours && choiceValue == on.localIndex && self && !self.IsChoiceVoted(on);

                orig(self, ruleIndex, choiceValue);

                // Remote players' votes on a host pass through without touching the config, and
                // the replay from Start is skipped through applying.
                if (ours && !applying && IsLocal(self))
                {
                    // Any of our choices other than On, such as Off, saves false.
                    savedOn.Value = choiceValue == on.localIndex;
                    if (striking) BetaWarning();
                }
            };

            On.RoR2.PreGameRuleVoteController.Start += (orig, self) =>
            {
                orig(self);

                var on = def ? def.enabledChoice : null;
                // Replays only a saved On, only on the local player's controller, and only when On
                // isn't already voted, so a second start doesn't vote twice.
                if (!savedOn.Value || on == null || on.ruleDef == null || !IsLocal(self) || self.IsChoiceVoted(on)) return;

                // finally clears the flag even if SetVote throws, so later real votes are saved
                // again.
                applying = true;
                try { self.SetVote(on.ruleDef.globalIndex, on.localIndex); }
                finally { applying = false; }
            };
        }

        static object SpriteReference(RuleChoiceDef choice)
            => spriteReferenceField == null ? null : spriteReferenceField.GetValue(choice);

        static bool IsLocal(PreGameRuleVoteController ballot)
        {
            // A ballot without a network identity, or whose user isn't the local player, counts as
            // not local.
            var user = ballot && ballot.networkUserNetworkIdentity
                ? ballot.networkUserNetworkIdentity.GetComponent<NetworkUser>() : null;
            return user && user.isLocalPlayer;
        }

        static void BetaWarning()
        {
            // A failure to build the dialog is logged and swallowed, so the vote that triggered it
            // still goes through.
            try
            {
                var dialog = SimpleDialogBox.Create();
                dialog.headerToken = new SimpleDialogBox.TokenParamsPair(Token + "BETA_TITLE");
                dialog.descriptionToken = new SimpleDialogBox.TokenParamsPair(Token + "BETA_BODY");
                dialog.AddCancelButton(Token + "BETA_OK");
            }
            catch (Exception e)
            {
                Log.Warning("the BETA warning couldn't open: " + e.Message);
            }
        }

        static Sprite Icon(string name)
        {
            var data = AllavoValleyStatues.Resource(name);
            if (data == null) return null;

            // LoadImage resizes the texture to the decoded image, so the 2x2 size doesn't last
            // past the next line.
            var texture = new Texture2D(2, 2, TextureFormat.RGBA32, false) { name = name };
            texture.LoadImage(data);
            texture.wrapMode = TextureWrapMode.Clamp;
            // The sprite covers the whole texture with a centred pivot.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// spanish picks the Spanish strings and otherwise English; the keys match the tokens that
        /// Init and BetaWarning build from Token.
        /// </summary>
        internal static void Texts(Language language, bool spanish)
        {
            language.SetStringByToken(Token + "NAME", "Allavo");
            language.SetStringByToken(Token + "DESCRIPTION", spanish
                ? "Activa el contenido de Allavo: el <style=cShrine>Sello de la Confrontación</style> en los escenarios, el <style=cWorldEvent>Valle del Fin</style>, sus rivales y los objetos que sueltan."
                : "Enables Allavo's content: the <style=cShrine>Seal of Confrontation</style> on the stages, the <style=cWorldEvent>Final Valley</style>, its rivals and the items they drop.");
            language.SetStringByToken(Token + "BETA_TITLE", spanish ? "Valle del Fin: BETA" : "Final Valley: BETA");
            language.SetStringByToken(Token + "BETA_BODY", spanish
                ? "El <style=cWorldEvent>Valle del Fin</style>, sus rivales y sus objetos están en <style=cIsDamage>fase BETA</style>.\n\nSi notas cualquier problema, desactiva Allavo en esta fila de expansiones y sigue jugando con normalidad."
                : "The <style=cWorldEvent>Final Valley</style>, its rivals and their items are in <style=cIsDamage>BETA</style>.\n\nIf you notice any problem, switch Allavo off on this expansions row and keep playing as usual.");
            language.SetStringByToken(Token + "BETA_OK", spanish ? "Entendido" : "Got it");
        }
    }
}
