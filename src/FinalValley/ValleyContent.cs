/*
 * Registers the day and night valley stages with the game's content system, builds their logbook
 * unlockables and preview pictures, picks the day stage's music and writes every valley text by
 * token. Init must run first: it loads the scene bundle, builds both SceneDefs into static fields
 * and subscribes to content collection, language changes and application load. The content manager
 * then calls LoadStaticContentAsync, which fills the pack, and GenerateContentPackAsync, which
 * copies it out. Once the game has loaded, the texts are applied and the template stage's music
 * and portal material are copied onto the day stage.
 */
using System.Collections;
using System.IO;
using System.Linq;
using DravaRio.Ichiraku;
using RoR2;
using RoR2.ContentManagement;
using RoR2.ExpansionManagement;
using UnityEngine;

namespace DravaRio.FinalValley {

    /// <summary>
    /// The Final Valley's two stages (day and night): their SceneDefs, logbook entries,
    /// music and texts, handed to the game through a content pack.
    /// </summary>
    internal class ValleyContent : IContentPackProvider {
        public string identifier => "com.Quanenia.FinalValley";

        /// <summary>
        /// Used as the SceneDefs' cachedName, the name the scene catalog knows each stage by.
        /// </summary>
        public const string SceneName = "zfinalvalley";
        public const string NightName = "zfinalvalleynight";
        // Every token the valley's scenes reference begins with this prefix.
        public const string Token = "QUANENIA_FINALVALLEY_";
        /// <summary>
        /// These become the cachedName of the two logbook UnlockableDefs built in
        /// LoadStaticContentAsync.
        /// </summary>
        private const string LogName = "Logs.Stages.zfinalvalley";
        private const string NightLogName = "Logs.Stages.zfinalvalleynight";
        private const string PreviewResource = "FinalValley.Preview.jpg";
        private const string NightPreviewResource = "FinalValley.PreviewNight.jpg";

        internal const string DefaultMusic = "muSong13";
        internal const string DefaultBossMusic = "muSong16";
        /// <summary>
        /// Name of the stage whose SceneDef supplies the fallback music and the portal material in
        /// CopyTemplate.
        /// </summary>
        private const string MusicTemplate = "golemplains";

        /// <summary>
        /// Null until Init runs; SetMusic writes to sceneDef without checking it, so it needs Init
        /// to have run first.
        /// </summary>
        public static SceneDef sceneDef, nightDef;
        /// <summary>
        /// Still null until the content manager calls LoadStaticContentAsync, which creates them.
        /// </summary>
        internal static UnlockableDef log, nightLog;
        private static AssetBundle bundle;
        private static AssetBundle props;
        /// <summary>
        /// Set before the load is attempted, so a missing file is tried and warned about once, not
        /// on every access.
        /// </summary>
        private static bool propsTried;

        /// <summary>
        /// The props bundle (finalvalleyprops, next to the dll, loaded on first use). Without it
        /// the seals look like the Newt altar and the portals like the game's.
        /// </summary>
        internal static AssetBundle Props {
            get {
                if (!propsTried) {
                    propsTried = true;
                    props = AssetBundle.LoadFromFile(Path.Combine(ValleyMod.folder, "finalvalleyprops"));
                    // The bool cast is Unity's object test, which is false for a null or destroyed
                    // object.
                    if (!(bool)props) Log.Warning("no bundle 'finalvalleyprops' next to the dll: the seals look like the Newt altar, the portals like the game's");
                }
                return props;
            }
        }
        /// <summary>
        /// Filled once in LoadStaticContentAsync and copied to the game in
        /// GenerateContentPackAsync; each provider instance has its own pack.
        /// </summary>
        private readonly ContentPack pack = new ContentPack();

        /// <summary>
        /// Reads AllavoExpansion.def at this point, so that def must already be built for both
        /// stages to require the expansion.
        /// </summary>
        internal static void Init() {
            bundle = AssetBundle.LoadFromFile(Path.Combine(ValleyMod.folder, "finalvalley"));
            // A missing bundle only logs; Init still builds and registers both SceneDefs.
            if (!(bool)bundle) Log.Error("no scene bundle 'finalvalley' next to the dll: the Final Valley can't load");
            else Log.Info("scene bundle: " + string.Join(", ", bundle.GetAllScenePaths()));

            sceneDef = ScriptableObject.CreateInstance<SceneDef>();
            sceneDef.cachedName = SceneName;
            sceneDef.sceneType = SceneType.Stage;
            sceneDef.isOfflineScene = false;
            sceneDef.stageOrder = 0;
            sceneDef.nameToken = Token + "NAME";
            sceneDef.subtitleToken = Token + "SUBTITLE";
            sceneDef.loreToken = Token + "LORE";
            sceneDef.portalSelectionMessageString = Token + "SEER";
            sceneDef.shouldIncludeInLogbook = true;
            sceneDef.previewTexture = Preview(PreviewResource);
            // With random selection off, the normal stage rotation never picks this stage.
            sceneDef.validForRandomSelection = false;
            sceneDef.environmentColor = new Color(0.42f, 0.62f, 0.58f);
            sceneDef.requiredExpansion = AllavoExpansion.def;

            // Built like the day stage but with no portalSelectionMessageString, so only the day
            // stage has a seer message token.
            nightDef = ScriptableObject.CreateInstance<SceneDef>();
            nightDef.cachedName = NightName;
            nightDef.sceneType = SceneType.Stage;
            nightDef.isOfflineScene = false;
            nightDef.stageOrder = 0;
            nightDef.nameToken = Token + "NIGHT_NAME";
            nightDef.subtitleToken = Token + "NIGHT_SUBTITLE";
            nightDef.loreToken = Token + "NIGHT_LORE";
            nightDef.shouldIncludeInLogbook = true;
            nightDef.previewTexture = Preview(NightPreviewResource);
            nightDef.validForRandomSelection = false;
            nightDef.environmentColor = new Color(0.32f, 0.30f, 0.55f);
            nightDef.requiredExpansion = AllavoExpansion.def;

            // Each time the event fires, a new provider with an empty pack is added.
            ContentManager.collectContentPackProviders += add => add(new ValleyContent());
            Language.onCurrentLanguageChanged += Texts;
            // By application load the scene and music catalogs are filled, so CopyTemplate's
            // lookups can succeed; Texts runs here too for a language set before any change event.
            RoR2Application.onLoad += () => {
                Texts();
                CopyTemplate();
            };
        }

        /// <summary>
        /// Adds both stages and the expansion, then lets AllavoTier and AllavoGifts add their
        /// content to the same pack before the two logbook unlockables are created and added.
        /// </summary>
        public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) {
            pack.sceneDefs.Add(new[] { sceneDef, nightDef });
            pack.expansionDefs.Add(new[] { AllavoExpansion.def });
            AllavoTier.FillContent(pack);
            AllavoGifts.FillContent(pack);
            log = NewLog(LogName, Token + "NAME");
            nightLog = NewLog(NightLogName, Token + "NIGHT_NAME");
            pack.unlockableDefs.Add(new[] { log, nightLog });
            // Reports completion in a single step, since all the work above is synchronous.
            args.ReportProgress(1);
            yield break;
        }

        /// <summary>
        /// Creates a bare unlockable that has only its name and name token set.
        /// </summary>
        private static UnlockableDef NewLog(string name, string nameToken) {
            var def = ScriptableObject.CreateInstance<UnlockableDef>();
            def.cachedName = name;
            def.nameToken = nameToken;
            return def;
        }

        // The logbook picture of the day or the night stage.
        internal static Texture2D Preview(bool day) {
            var def = day ? sceneDef : nightDef;
            return (bool)def ? def.previewTexture as Texture2D : null;
        }

        /// <summary>
        /// Reads an embedded image by its exact manifest name, so renaming the resource or its
        /// namespace folder drops the picture.
        /// </summary>
        private static Texture2D Preview(string resource) {
            using (var stream = typeof(ValleyContent).Assembly.GetManifestResourceStream(resource)) {
                if (stream == null) { Log.Warning("no " + resource + " in the dll: the logbook shows no picture"); return null; }
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, bytes.Length);
                // The 2x2 size is replaced by LoadImage with the image's own size; for
                // "FinalValley.Preview.jpg" the texture is named "texFinalValleyPreviewjpg".
                var tex = new Texture2D(2, 2, TextureFormat.RGBA32, true) { name = "tex" + resource.Replace(".", "") };
                // The second argument marks the texture non-readable after upload, so its pixels
                // can't be read back from script.
                tex.LoadImage(bytes, true);
                return tex;
            }
        }

        /// <summary>
        /// Takes the music fallback and the portal material from the template stage.
        /// </summary>
        private static void CopyTemplate() {
            // If either the day stage or the template is missing, nothing is copied and the day
            // stage keeps no music or portal material.
            var template = SceneCatalog.FindSceneDef(MusicTemplate);
            if (!(bool)sceneDef || !(bool)template) { Log.Error("no template stage golemplains"); return; }
            // The configured track names are passed in, with the template as the fallback for any
            // that don't resolve.
            SetMusic(ValleyMod.music.Value, ValleyMod.bossMusic.Value, template);
            // Only the day stage takes the template's portal material; the night stage's is left
            // unset.
            sceneDef.portalMaterialReference = template.portalMaterialReference;
        }

        /// <summary>
        /// Sets the day stage's main and boss tracks by name. A name the game doesn't know
        /// warns and falls back to the fallback stage's track.
        /// </summary>
        internal static void SetMusic(string main, string boss, SceneDef fallback = null) {
            // A null or empty name skips the lookup and gives no warning, so blank settings
            // quietly use the fallback.
            var mainTrack = string.IsNullOrEmpty(main) ? null : MusicTrackCatalog.FindMusicTrackDef(main.Trim());
            var bossTrack = string.IsNullOrEmpty(boss) ? null : MusicTrackCatalog.FindMusicTrackDef(boss.Trim());
            // The warning prints the name before trimming, as it was entered.
            if (!mainTrack && !string.IsNullOrEmpty(main)) Log.Warning("no music track " + main + " (fv_music lists them)");
            if (!bossTrack && !string.IsNullOrEmpty(boss)) Log.Warning("no music track " + boss + " (fv_music lists them)");
            // Uses the found track first, then the fallback stage's track, and if there is no
            // fallback it keeps the current one; with no fallback, a bad name leaves the earlier
            // music in place.
            sceneDef.mainTrack = mainTrack ? mainTrack : (bool)fallback ? fallback.mainTrack : sceneDef.mainTrack;
            sceneDef.bossTrack = bossTrack ? bossTrack : (bool)fallback ? fallback.bossTrack : sceneDef.bossTrack;
            Log.Info("music " + (sceneDef.mainTrack ? sceneDef.mainTrack.cachedName : "none") + ", boss " + (sceneDef.bossTrack ? sceneDef.bossTrack.cachedName : "none"));
        }

        public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args) {
            // Hands the game a copy of the pack filled in LoadStaticContentAsync.
            ContentPack.Copy(pack, args.output);
            args.ReportProgress(1);
            yield break;
        }

        public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) {
            // Nothing is left to do at finalize, so it completes at once.
            args.ReportProgress(1);
            yield break;
        }

        // The texts live in code, by token: English first, then the current language
        // (Spanish wording for a Spanish language), re-applied on every language change.
        private static void Texts() {
            // English is always written, so the tokens have English text in every language.
            if (Language.english != null) Texts(Language.english, false);
            var language = Language.currentLanguage;
            // A language name starting with "es", such as "es-419", gets the Spanish wording; any
            // other language, or a null name, gets the English wording under its own table.
            if (language != null && language != Language.english) Texts(language, (Language.currentLanguageName ?? "").StartsWith("es"));
        }

        /// <summary>
        /// Each call overwrites the same tokens, so repeated language changes just rewrite them;
        /// the other classes add their own tokens with the same Spanish flag.
        /// </summary>
        private static void Texts(Language language, bool spanish) {
            language.SetStringByToken(Token + "NAME", spanish ? "Valle del Fin" : "The Final Valley");
            language.SetStringByToken(Token + "SUBTITLE", spanish ? "Donde se separan los caminos" : "Where Paths Divide");
            language.SetStringByToken(Token + "SEER", spanish
                ? "<style=cWorldEvent>Sueñas con dos estatuas frente a frente sobre una cascada.</style>"
                : "<style=cWorldEvent>You dream of two statues facing each other over a waterfall.</style>");
            language.SetStringByToken(Token + "LORE", spanish
                ? "Dos estatuas de piedra se miran a través del río, sobre la cascada que nació de su combate."
                : "Two stone statues face each other across the river, above the waterfall their battle carved.");
            language.SetStringByToken(Token + "NIGHT_NAME", spanish ? "Valle del Fin (noche)" : "The Final Valley (Night)");
            language.SetStringByToken(Token + "NIGHT_SUBTITLE", spanish ? "Donde se cruzan los caminos" : "Where Paths Cross");
            language.SetStringByToken(Token + "NIGHT_LORE", spanish
                ? "Bajo la luna, el agua del Valle corre negra y plateada. Las estatuas siguen mirándose, como si esperaran a que alguien terminase lo que empezaron."
                : "Under the moon the Valley's water runs black and silver. The statues still face each other, as if waiting for someone to finish what they began.");
            // The expansion's texts are written between the valley's own, with the same language
            // and flag.
            AllavoExpansion.Texts(language, spanish);
            // The rival's reward.
            language.SetStringByToken(Token + "REWARD_NAME", spanish ? "Premio del rival" : "The Rival's Reward");
            language.SetStringByToken(Token + "REWARD_CONTEXT", spanish ? "Coger tu premio" : "Take your reward");
            // The tier's and the stand's texts come from their own classes, so their wording is
            // changed there.
            AllavoTier.Texts(language, spanish);
            IchirakuStand.Texts(language, spanish);
            // The seals.
            language.SetStringByToken(Token + "SEAL_NAME", spanish ? "Sello de la Confrontación" : "Seal of Confrontation");
            language.SetStringByToken(Token + "SEAL_CONTEXT", spanish ? "Formar el sello" : "Form the seal");
            // The four ride prompts share the same jump-to-let-go wording and differ only in where
            // they go.
            language.SetStringByToken(Token + "KOI_PILLAR", spanish ? "Ir al pilar (salto: soltarte)" : "Ride to the pillar (jump: let go)");
            language.SetStringByToken(Token + "KOI_HASHIRAMA", spanish ? "Ir a la meseta de Hashirama (salto: soltarte)" : "Ride to Hashirama's plateau (jump: let go)");
            language.SetStringByToken(Token + "KOI_MADARA", spanish ? "Ir a la meseta de Madara (salto: soltarte)" : "Ride to Madara's plateau (jump: let go)");
            language.SetStringByToken(Token + "KOI_LIP", spanish ? "Ir al borde de la cascada (salto: soltarte)" : "Ride to the waterfall's lip (jump: let go)");
            // The inspect text uses the game's style tags, and "\n\n" splits it into paragraphs.
            language.SetStringByToken(Token + "SEAL_INSPECT", spanish
                ? "Fórmalo y, cuando el teletransportador se cargue, se abrirá un portal al <style=cIsUtility>Valle del Fin</style>.\n\nAllí <style=cIsUtility>el tiempo se detiene</style>. Cada jugador encuentra <style=cIsDamage>cofres</style>, mejores cuanto más avanzada esté la partida (desde la fase 4, uno legendario), y <style=cIsHealth>monstruos</style> que llevan el oro para abrirlos.\n\nEn el pilar espera tu <style=cIsHealth>rival</style>: vencerlo da a cada jugador uno de sus objetos únicos."
                : "Form it and, once the teleporter is charged, a portal to <style=cIsUtility>the Final Valley</style> opens.\n\nThere <style=cIsUtility>time stands still</style>. Every player finds <style=cIsDamage>chests</style>, better the further the run has gone (a legendary one from stage 4 on), and <style=cIsHealth>monsters</style> carrying the gold to open them.\n\nYour <style=cIsHealth>rival</style> waits on the pillar: beating them gives every player one of their unique items.");
            // The pillar's seal.
            language.SetStringByToken(Token + "DUEL_NAME", spanish ? "Sello del Valle" : "Seal of the Valley");
            language.SetStringByToken(Token + "DUEL_CONTEXT", spanish ? "Desafiar al rival" : "Challenge the rival");
            language.SetStringByToken(Token + "DUEL_OBJECTIVE", spanish ? "Forma el <style=cShrine>sello del pilar</style>" : "Form the <style=cShrine>pillar's seal</style>");
            language.SetStringByToken(Token + "DUEL_INSPECT", spanish
                ? "Llama al <style=cIsHealth>rival</style> del Valle. Al formarlo, los monstruos que queden huyen sin dejar oro: abre antes tus cofres.\n\nEl rival pelea en dos fases y lleva la pelea a otra parte del Valle. Vencerlo da a cada jugador uno de sus objetos únicos y abre la salida."
                : "Calls the Valley's <style=cIsHealth>rival</style>. Formed, the monsters left flee without their gold: open your chests first.\n\nThe rival fights in two phases and takes the fight elsewhere in the Valley. Beating them gives every player one of their unique items and opens the way out.");
            // SEAL_SUN and SEAL_MOON are paired wordings for day and night, and DUEL_SUN and
            // DUEL_MOON below are paired the same way.
            language.SetStringByToken(Token + "SEAL_SUN", spanish ? "<style=cShrine>Un sol arde sobre el Valle del Fin: alguien te espera allí.</style>" : "<style=cShrine>A sun burns over the Final Valley: someone awaits you there.</style>");
            language.SetStringByToken(Token + "SEAL_MOON", spanish ? "<style=cShrine>La luna sale sobre el Valle del Fin: alguien te espera allí.</style>" : "<style=cShrine>The moon rises over the Final Valley: someone awaits you there.</style>");
            // The portal into the valley.
            language.SetStringByToken(Token + "PORTAL_NAME", spanish ? "Portal al Valle del Fin" : "Portal to the Final Valley");
            language.SetStringByToken(Token + "PORTAL_CONTEXT", spanish ? "Entrar en el portal" : "Enter the portal");
            language.SetStringByToken(Token + "PORTAL_OPEN", spanish ? "<style=cWorldEvent>Se ha abierto un portal al Valle del Fin.</style>" : "<style=cWorldEvent>A portal to the Final Valley has opened.</style>");
            // The way out of the valley.
            language.SetStringByToken(Token + "EXIT_NAME", spanish ? "Salida del Valle" : "Way out of the Valley");
            language.SetStringByToken(Token + "EXIT_CONTEXT", spanish ? "Seguir el camino" : "Go on");
            language.SetStringByToken(Token + "DUEL_SUN", spanish ? "<style=cShrine>El sello del pilar arde bajo el sol: los monstruos huyen del Valle.</style>" : "<style=cShrine>The pillar's seal burns under the sun: the monsters flee the Valley.</style>");
            language.SetStringByToken(Token + "DUEL_MOON", spanish ? "<style=cShrine>El sello del pilar brilla bajo la luna: los monstruos huyen del Valle.</style>" : "<style=cShrine>The pillar's seal glows under the moon: the monsters flee the Valley.</style>");
            // The two closing messages both end by saying the way on is open.
            language.SetStringByToken(Token + "DUEL_NOONE", spanish ? "<style=cWorldEvent>Nadie responde al sello… todavía. El camino sigue abierto.</style>" : "<style=cWorldEvent>No one answers the seal… yet. The way on is open.</style>");
            language.SetStringByToken(Token + "DUEL_WON", spanish ? "<style=cWorldEvent>El rival ha caído. El camino sigue abierto.</style>" : "<style=cWorldEvent>The rival has fallen. The way on is open.</style>");
        }
    }
}
