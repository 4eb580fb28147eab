/*
 * A server-side pass every half second finds partner pairs within 30 units that haven't met this
 * stage. For pairs AllavoBook knows, it flares both bonds and sends a thread each way. A thread is
 * a network message carrying both bodies' ids; each client looks them up and spawns a
 * ThreadFlight, which flies a coloured trail in an arc from giver to receiver and chimes when it
 * lands. The met pairs and the per-pair thread throttle are cleared when the server begins a
 * stage. Separately, Update attaches a TemporaryVisualEffect to each body for each registered buff
 * it carries, and sets it exiting once the buff or the body is gone.
 */
using System;
using System.Collections.Generic;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    /// <summary>
    /// Allavo's bond in the air, for everyone: who has met who, the thread between partners, and the small lights that say who wears what.
    /// </summary>
    internal static class AllavoFeel
    {
        /// <summary>The colour of the thread between partners, by character.</summary>
        static readonly Dictionary<string, Color> colors = new Dictionary<string, Color>
        {
            { "NarutoShippudenBody", new Color(1f, 0.55f, 0.1f) },
            { "NarutoSageBody", new Color(1f, 0.4f, 0.15f) },
            { "SasukeShippudenBody", new Color(0.45f, 0.65f, 1f) },
            { "SasukeMangekyouBody", new Color(0.9f, 0.1f, 0.12f) },
            { "MinatoBody", new Color(1f, 0.85f, 0.25f) },
            { "NarutoSixPathsBody", new Color(1f, 0.78f, 0.3f) },
            { "SasukeRinneganBody", new Color(0.65f, 0.4f, 1f) },
            { "HakuBody", new Color(0.6f, 0.9f, 1f) },
            { "ZabuzaBody", new Color(0.55f, 0.65f, 0.75f) },
            { "KabutoBody", new Color(0.78f, 0.62f, 1f) },
            { "MadaraBody", new Color(0.25f, 0.4f, 1f) },
            { "HashiramaBody", new Color(0.45f, 0.9f, 0.35f) },
        };

        /// <summary>Pairs of masters that have already met this stage: each pair meets once.</summary>
        static readonly HashSet<(CharacterMaster, CharacterMaster)> awakened = new HashSet<(CharacterMaster, CharacterMaster)>();

        /// <summary>A standing proximity pass, no patches: the moment two partners are near, they meet once a stage: the bonds flare and the thread runs between them.</summary>
        static float awakenTimer;

        /// <summary>When each giver and receiver last sent a thread, so threads are throttled per pair.</summary>
        static readonly Dictionary<(CharacterBody, CharacterBody), float> lastThread = new Dictionary<(CharacterBody, CharacterBody), float>();

        /// <summary>
        /// The minimum fixed-time gap between two threads from the same giver to the same receiver;
        /// the reverse direction is its own key and is throttled apart.
        /// </summary>
        const float threadInterval = 1.2f;

        const string chime = "Play_UI_xp_gain";

        /// <summary>The thread's line: a tracer's material taken from the game, or a plain sprite one.</summary>
        static Material threadMaterial;
        /// <summary>
        /// Set on the first call, so the search runs once even when it fails; later calls return
        /// the cached result, which stays null if neither a tracer nor the shader was found.
        /// </summary>
        static bool materialAsked;

        public static void Init()
        {
            // The message type has to be registered before any ThreadMessage is sent or received.
            NetworkingAPI.RegisterMessageType<ThreadMessage>();
            // Every stage starts with no pairs met and no throttle history, so partners meet again
            // on each stage, and bodies from the previous stage are no longer held as keys.
            Stage.onServerStageBegin += _ => { awakened.Clear(); lastThread.Clear(); };
            RoR2Application.onFixedUpdate += FixedUpdate;
        }

        public static Color ColorOf(CharacterBody body)
            => ColorOf(Allavo.CharacterOf(body));

        /// <summary>
        /// A null name, or a character missing from the table, gets white.
        /// </summary>
        public static Color ColorOf(string character)
            => character != null && colors.TryGetValue(character, out var color) ? color : Color.white;

        /// <summary>Sends a thread from the one who gave to the one who received, to every client. Server-side, throttled per pair.</summary>
        public static void Thread(CharacterBody giver, CharacterBody receiver)
        {
            // Only the server sends; a missing body, or a body threading to itself, is ignored.
            if (!NetworkServer.active || !giver || !receiver || giver == receiver) return;

            var at = Time.fixedTime;
            // Example: a thread at fixed time 10.0 blocks the same giver-receiver thread until
            // 11.2; a call at 11.0 returns without moving the stored time.
            if (lastThread.TryGetValue((giver, receiver), out var last) && at - last < threadInterval) return;
            lastThread[(giver, receiver)] = at;

            // Bodies travel as network ids, and each client looks them up again when the message
            // arrives.
            new ThreadMessage(AllavoNet.IdOf(giver), AllavoNet.IdOf(receiver)).Send(NetworkDestination.Clients);
        }

        /// <summary>Draws the thread between two bodies, in the giver's colour; every client that gets the message runs this.</summary>
        public static void Draw(CharacterBody giver, CharacterBody receiver)
        {
            // A body is null when a client couldn't resolve its id, and then nothing is drawn.
            if (!giver || !receiver) return;

            // ThreadFlight's Start runs after these fields are set, so they are in place when it
            // builds the trail.
            var thread = new GameObject("AllavoThread");
            var flight = thread.AddComponent<ThreadFlight>();
            flight.from = giver;
            flight.to = receiver;
            flight.color = ColorOf(giver);
        }

        public static Material ThreadMaterial()
        {
            if (materialAsked) return threadMaterial;
            materialAsked = true;

            // Tries the tracers in order and keeps the first whose prefab loads and has a
            // LineRenderer with a material; a load that throws moves on to the next.
            foreach (var tracer in new[] { "Prefabs/Effects/Tracers/TracerCommandoDefault", "Prefabs/Effects/Tracers/TracerGolem", "Prefabs/Effects/Tracers/TracerHuntressSnipe" })
            {
                GameObject prefab = null;
                try { prefab = LegacyResourcesAPI.Load<GameObject>(tracer); }
                catch (Exception) { continue; }

                // The search includes inactive children.
                var line = prefab ? prefab.GetComponentInChildren<LineRenderer>(true) : null;
                if (!line || !line.sharedMaterial) continue;

                threadMaterial = line.sharedMaterial;
                Log.Info($"thread: {tracer}'s {threadMaterial.name}");
                return threadMaterial;
            }

            // Used only when no tracer served; if the shader is missing too, the material stays
            // null and the trail gets none.
            var unlit = Shader.Find("Sprites/Default");
            if (unlit) threadMaterial = new Material(unlit);
            Log.Info($"thread: plain sprite material ({(unlit ? "found" : "missing")})");
            return threadMaterial;
        }

        /// <summary>The small sound at the end of the thread.</summary>
        public static void Chime(GameObject at)
        {
            if (at) Util.PlaySound(chime, at);
        }

        /// <summary>
        /// Orders the two masters by instance id, so (a, b) and (b, a) make the same key and a pair
        /// is recorded once, whichever side finds it.
        /// </summary>
        static (CharacterMaster, CharacterMaster) Key(CharacterMaster first, CharacterMaster second)
            => first.GetInstanceID() < second.GetInstanceID() ? (first, second) : (second, first);

        const float awakenRange = 30f;
        const float awakenInterval = 0.5f;

        /// <summary>
        /// Runs on every fixed update, but does work only on the server, during a run, and once
        /// every awakenInterval seconds.
        /// </summary>
        static void FixedUpdate()
        {
            if (!NetworkServer.active || !Run.instance) return;

            awakenTimer -= Time.fixedDeltaTime;
            if (awakenTimer > 0) return;
            // The timer is set back to the full interval rather than added to, so a long step
            // doesn't cause back-to-back passes.
            awakenTimer = awakenInterval;

            // Partners within range who haven't met yet this stage: both bonds flare and the thread runs both ways.
            var list = CharacterMaster.readOnlyInstancesList;
            for (var index = 0; index < list.Count; index++)
            {
                // Masters without a live body are skipped.
                var body = list[index] ? list[index].GetBody() : null;
                if (!body) continue;

                foreach (var partnerBody in Allavo.Partners(body, null))
                {
                    // Only the side with the lower instance id goes on, so each pair is handled
                    // from one side; partners without a master are skipped.
                    if (!partnerBody.master || body.master.GetInstanceID() > partnerBody.master.GetInstanceID()) continue; // once per pair
                    // Squared distances avoid a square root: pairs farther apart than 30 × 30 =
                    // 900 squared units wait for a later pass.
                    if ((body.corePosition - partnerBody.corePosition).sqrMagnitude > awakenRange * awakenRange) continue;

                    // Only pairs the book knows meet.
                    if (AllavoBook.Of(Allavo.CharacterOf(body), Allavo.CharacterOf(partnerBody)) == null) continue;
                    // Add returns false for a pair that has already met this stage, so the flares
                    // and threads happen once per pair per stage.
                    if (awakened.Add(Key(list[index], partnerBody.master)))
                    {
                        Allavo.Flare(body);
                        Allavo.Flare(partnerBody);
                        // One thread each way; the two use different throttle keys, so neither
                        // blocks the other.
                        Thread(body, partnerBody);
                        Thread(partnerBody, body);
                    }
                }
            }
        }

        // ----- who wears what, where everyone can see

        /// <summary>One buff => one worn effect, spawned on each client's copy of the body.</summary>
        sealed class Shown
        {
            public BuffDef buff;
            /// <summary>
            /// Called each time the buff is found on a body without an effect; a null result skips
            /// that body until the next update.
            /// </summary>
            public Func<GameObject> prefab;
            /// <summary>
            /// The name of a child in the model's ChildLocator; null or not found means the body's
            /// core.
            /// </summary>
            public string child;
            /// <summary>
            /// Zero or less means the body's own radius.
            /// </summary>
            public float radius;
        }

        /// <summary>
        /// Update returns at once while this is empty.
        /// </summary>
        static readonly List<Shown> shown = new List<Shown>();
        /// <summary>
        /// At most one effect per body and buff, which is also what keeps the spawn loop from
        /// spawning again.
        /// </summary>
        static readonly Dictionary<(CharacterBody, BuffDef), TemporaryVisualEffect> worn = new Dictionary<(CharacterBody, BuffDef), TemporaryVisualEffect>();
        /// <summary>
        /// Holds keys to remove afterwards, because entries can't be removed from worn while it is
        /// being iterated.
        /// </summary>
        static readonly List<(CharacterBody, BuffDef)> gone = new List<(CharacterBody, BuffDef)>();

        /// <summary>A buff shows its effect for as long as it lasts. The prefab is asked for when the buff first shows.</summary>
        public static void ShowWhile(BuffDef buff, Func<GameObject> prefab, string child, float radius)
        {
            // A null buff or factory is ignored; registering the same buff twice adds two entries,
            // but since worn is keyed by body and buff, only the first ever spawns.
            if (buff && prefab != null) shown.Add(new Shown { buff = buff, prefab = prefab, child = child, radius = radius });
        }

        /// <summary>
        /// Everything here happens on the local copies of the bodies and nothing goes over the
        /// network.
        /// </summary>
        public static void Update()
        {
            if (shown.Count == 0) return;

            foreach (var body in CharacterBody.readOnlyInstancesList)
            {
                if (!body) continue;

                foreach (var item in shown)
                {
                    // A buff the catalog hasn't given an index yet is skipped.
                    if (item.buff.buffIndex == BuffIndex.None) continue;
                    if (!body.HasBuff(item.buff) || worn.ContainsKey((body, item.buff))) continue;

                    var prefab = item.prefab();
                    if (!prefab) continue;

                    // The core transform by default, otherwise the body's own transform.
                    var parent = body.coreTransform ? body.coreTransform : body.transform;
                    if (item.child != null && body.modelLocator && body.modelLocator.modelTransform)
                    {
                        var locator = body.modelLocator.modelTransform.GetComponent<ChildLocator>();
                        var anchor = locator ? locator.FindChild(item.child) : null;
                        if (anchor) parent = anchor;
                    }

                    // The effect follows the anchor through parentTransform rather than being
                    // parented here.
                    var instance = UnityEngine.Object.Instantiate(prefab, parent.position, Quaternion.identity);
                    var vfx = instance.GetComponent<TemporaryVisualEffect>();
                    // A prefab without a TemporaryVisualEffect is destroyed and not recorded, so
                    // it is tried again on the next update.
                    if (!vfx)
                    {
                        UnityEngine.Object.Destroy(instance);
                        continue;
                    }

                    vfx.parentTransform = parent;
                    vfx.radius = item.radius > 0 ? item.radius : body.radius;
                    vfx.healthComponent = body.healthComponent;
                    worn[(body, item.buff)] = vfx;
                }
            }

            // The buff or the body is gone: the effect exits and is forgotten.
            foreach (var item in worn)
            {
                var (body, buff) = item.Key;
                // Kept while the effect exists and the body still has the buff; a destroyed effect
                // is only forgotten, and the next update spawns a new one if the buff remains.
                if (item.Value && body && body.HasBuff(buff)) continue;
                // Exiting lets the effect play its own exit instead of being destroyed here.
                if (item.Value) item.Value.visualState = TemporaryVisualEffect.VisualState.Exiting;
                gone.Add(item.Key);
            }
            foreach (var key in gone) worn.Remove(key);
            gone.Clear();
        }

        public static GameObject KuramaCloak()
        {
            // Loaded on the first call only; if the prefab is missing, the warning is logged once
            // and every call returns null.
            if (!cloakAsked)
            {
                cloakAsked = true;
                cloak = LegacyResourcesAPI.Load<GameObject>("Prefabs/TemporaryVisualEffects/TeamWarCryAura");
                if (!cloak) Log.Warning("Kurama's cloak: the game's TeamWarCryAura wasn't found");
            }
            return cloak;
        }
        static bool cloakAsked;
        static GameObject cloak;
    }

    /// <summary>One thread, across the network, drawn on every client.</summary>
    internal class ThreadMessage : INetMessage, ISerializableObject
    {
        NetworkInstanceId giver;
        NetworkInstanceId receiver;

        /// <summary>
        /// Used on the receiving side, where Deserialize then fills in the ids.
        /// </summary>
        public ThreadMessage() { }
        public ThreadMessage(NetworkInstanceId giver, NetworkInstanceId receiver)
        {
            this.giver = giver;
            this.receiver = receiver;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(giver);
            writer.Write(receiver);
        }

        public void Deserialize(NetworkReader reader)
        {
            // Read in the same order Serialize writes them: giver, then receiver.
            giver = reader.ReadNetworkId();
            receiver = reader.ReadNetworkId();
        }

        /// <summary>
        /// Runs on each client; a body not found there comes back null and Draw returns without
        /// drawing.
        /// </summary>
        public void OnReceived() => AllavoFeel.Draw(AllavoNet.FindBody(giver), AllavoNet.FindBody(receiver));
    }

    /// <summary>The thread's line: a trail that leaves one body, arcs for a beat, and lands on the other, where it goes out.</summary>
    internal class ThreadFlight : MonoBehaviour
    {
        const float flightTime = 0.35f;
        /// <summary>
        /// At its middle the arc peaks 2 units above the straight line.
        /// </summary>
        const float arcHeight = 2f;
        const float width = 0.22f;

        public CharacterBody from;
        public CharacterBody to;
        public Color color;

        TrailRenderer trail;
        float age;
        bool landed;
        Vector3 start;
        Vector3 end;

        void Start()
        {
            // A giver gone before Start leaves the thread at the object's own position, and a
            // missing receiver makes it land where it started.
            start = from ? from.corePosition : transform.position;
            end = to ? to.corePosition : start;
            transform.position = start;

            trail = gameObject.AddComponent<TrailRenderer>();
            // How long the trail takes to fade; together with flightTime it sets how long the
            // object lives.
            trail.time = 0.3f;
            trail.minVertexDistance = 0.1f;
            // The width tapers from full at the head to zero at the tail.
            trail.widthCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0));
            trail.widthMultiplier = width;
            // The head is the colour mixed 35% toward white, fading to the plain colour at zero
            // alpha along the tail.
            var bright = Color.Lerp(color, Color.white, 0.35f);
            trail.colorGradient = new Gradient
            {
                colorKeys = new[] { new GradientColorKey(bright, 0), new GradientColorKey(color, 1) },
                alphaKeys = new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(0, 1) },
            };
            trail.material = AllavoFeel.ThreadMaterial();
            trail.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            trail.receiveShadows = false;
        }

        void Update()
        {
            age += Time.deltaTime;

            // Example: after a landing at age 0.35, the object is destroyed once age passes 0.35 +
            // 0.3 = 0.65 s.
            if (landed)
            {
                // The thread goes out once the line that's left behind it has faded too.
                if (age > flightTime + trail.time) Destroy(gameObject);
                return;
            }

            // Bodies move; the thread follows them while it flies.
            if (from) start = from.corePosition;
            if (to) end = to.corePosition;

            var t = Mathf.Clamp01(age / flightTime);
            // Ease-out: t = 0.5 gives eased 0.75, so the thread covers most of the way early and
            // slows on arrival.
            var eased = 1 - (1 - t) * (1 - t);
            // The lift 4·h·e·(1−e) is zero at both ends and reaches h = 2 when eased is 0.5.
            transform.position = Vector3.Lerp(start, end, eased) + Vector3.up * (arcHeight * 4 * eased * (1 - eased));
            if (t < 1) return;

            // Landing happens on the first frame age reaches flightTime; emitting stops so the
            // line already drawn fades out before the object is destroyed.
            landed = true;
            trail.emitting = false;
            // A receiver that is gone by now means no sound.
            AllavoFeel.Chime(to ? to.gameObject : null);
        }
    }
}
