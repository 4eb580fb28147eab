/*
 * The library's example: a sibling survivor mod bringing one pair, Six Paths Naruto and Rinnegan
 * Sasuke. Its content pack (identifier com.Quanenia.*, so Allavo takes its bodies as its own)
 * holds the two bodies, their masters and survivor defs and their skill's state; it registers both
 * characters, their title-screen valley pair and Naruto's rival.
 */
using System.Collections;
using BepInEx;
using DravaRio;
using EntityStates;
using R2API;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;

namespace Sibling
{
    [BepInDependency(AllavoPlugin.MODUID)]
    [BepInPlugin("com.Quanenia.Example", "Example", "1.0.0")]
    public class ExamplePlugin : BaseUnityPlugin
    {
        void Awake()
        {
            var pack = new ContentPack { identifier = "com.Quanenia.Example" };
            pack.entityStateTypes.Add(new[] { typeof(Cast) });
            var naruto = Character(pack, Allavo.NarutoSixPaths);
            Character(pack, Allavo.SasukeRinnegan);
            ContentManager.collectContentPackProviders += add => add(new Content(pack));

            AllavoValley.Register(AllavoValley.SixPaths, true, () => new Actor(Allavo.NarutoSixPaths));
            AllavoValley.Register(AllavoValley.SixPaths, false, () => new Actor(Allavo.SasukeRinnegan));
            AllavoRivals.Register(AllavoValley.SixPaths, true, naruto);
            Logger.LogInfo("pair SixPaths in " + pack.identifier);
        }

        // Body(id), "Quanenia<Id minus Body>MonsterMaster" spawning it, and its survivor.
        static GameObject Character(ContentPack pack, string id)
        {
            string name = Allavo.OwnNamePrefix + id;
            var body = Body(id);

            var master = Prefab(name.Replace("Body", "MonsterMaster"));
            master.AddComponent<CharacterMaster>().bodyPrefab = body;

            var survivor = ScriptableObject.CreateInstance<SurvivorDef>();
            survivor.cachedName = name.Replace("Body", "");
            survivor.bodyPrefab = body;
            survivor.displayNameToken = body.GetComponent<CharacterBody>().baseNameToken;
            pack.bodyPrefabs.Add(new[] { body });
            pack.masterPrefabs.Add(new[] { master });
            pack.survivorDefs.Add(new[] { survivor });
            Allavo.RegisterCharacter(id, _ => false, null);
            return master;
        }

        // The "Quanenia<Id>" body: a model and what a survivor's body carries (team, input, a motor standing,
        // hands, stun, the "Body" and "Weapon" machines, one skill: a Cast as its primary).
        public static GameObject Body(string id)
        {
            string name = Allavo.OwnNamePrefix + id;
            var body = Prefab(name);
            var model = new GameObject("mdl" + id.Replace("Body", ""));
            model.transform.SetParent(body.transform, false);
            model.AddComponent<Animator>();
            model.AddComponent<ChildLocator>();
            model.AddComponent<CharacterModel>();
            body.AddComponent<CharacterBody>().baseNameToken = name.ToUpperInvariant() + "_NAME";
            body.AddComponent<ModelLocator>().modelTransform = model.transform;
            body.AddComponent<HealthComponent>();
            body.AddComponent<TeamComponent>();
            body.AddComponent<InputBankTest>();
            body.AddComponent<CharacterMotor>().isGrounded = true;
            body.AddComponent<CharacterDirection>();
            body.AddComponent<Interactor>();
            body.AddComponent<SetStateOnHurt>();
            body.AddComponent<EntityStateMachine>().customName = "Body";
            body.AddComponent<EntityStateMachine>().customName = "Weapon";
            var cast = ScriptableObject.CreateInstance<SkillDef>();
            cast.skillName = id.Replace("Body", "") + "Cast";
            cast.activationState = new SerializableEntityStateType(typeof(Cast));
            var skill = body.AddComponent<GenericSkill>();
            skill.skillDef = cast;
            body.AddComponent<SkillLocator>().primary = skill;
            return body;
        }

        // A networked prefab with nothing else yet (kept asleep by PrefabAPI) that the parts are then added to.
        public static GameObject Prefab(string name)
        {
            var blank = new GameObject(name, typeof(NetworkIdentity));
            var prefab = blank.InstantiateClone(name);
            DestroyImmediate(blank);
            return prefab;
        }

        public class Content : IContentPackProvider
        {
            readonly ContentPack pack;
            public Content(ContentPack pack) => this.pack = pack;
            public string identifier => pack.identifier;
            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args) { args.ReportProgress(1); yield break; }
            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args) { ContentPack.Copy(pack, args.output); args.ReportProgress(1); yield break; }
            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args) { args.ReportProgress(1); yield break; }
        }

        // The skill's state: it holds the Weapon machine a moment, then gives it back.
        public class Cast : BaseSkillState
        {
            public override void FixedUpdate()
            {
                base.FixedUpdate();
                if (fixedAge > 0.5f) outer.SetNextStateToMain();
            }
        }

        // A valley actor: a copy of the character's own model, taken from our own body prefab.
        class Actor : AllavoValleyActor
        {
            readonly string id;
            public Actor(string id) => this.id = id;
            protected override GameObject MakeModel() => ModelOf(Allavo.OwnBodyPrefab(id));
        }
    }
}
