/*
 * Stages a shared entrance for a Naruto body and a Sasuke body. Begin runs on each machine that
 * gets an EntranceGoMessage. It works out the marks, gathers other players of those two characters
 * as watchers, and opens every body. Opening moves a body and switches its state only where this
 * machine has authority, attaches an actor to each of the two performers, and gives each local
 * player a scripted camera. Update then runs one clock for actors and cameras, drops any camera
 * whose body has left its entrance state, and at 7.7 seconds Finish ends the actors, releases the
 * cameras and destroys the object.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace DravaRio
{
    // The session's script. Nothing in it knows what Naruto or Sasuke do.
    // It places each one, puts them into their entrance state, checks that
    // they are still in it, and then lets go of everything it took.
    public class AllavoEntranceScene : MonoBehaviour
    {
        /// <summary>
        /// The one running scene. Begin refuses to start another while this is set, and Finish
        /// clears it only if it still points to that scene.
        /// </summary>
        public static AllavoEntranceScene current;

        public CharacterBody naruto;
        public CharacterBody sasuke;
        public Vector3 anchor;     // Naruto's mark
        public Vector3 forward;
        public Vector3 right;
        public Vector3 sasukeMark;
        public Vector3 middle;     // halfway between the two marks
        public Vector3 clash;      // far ahead, above them, where the clash happens
        /// <summary>
        /// Seconds since the scene started. Every shot time, the one-second grace in Held and the
        /// 7.7 finish are measured against it.
        /// </summary>
        public float time;
        /// <summary>
        /// Set by Finish so that a second call, such as the one from OnDestroy, does nothing and
        /// Update stops ticking.
        /// </summary>
        bool over;

        internal static void Begin(CharacterBody nar, CharacterBody sas, Vector3 where, Vector3 fwd)
        {
            // A live scene or a missing body ends it here, so a repeated go message starts nothing
            // new.
            if (current || !nar || !sas)
                return;

            var scene = new GameObject("AllavoEntrance").AddComponent<AllavoEntranceScene>();
            current = scene;
            scene.naruto = nar;
            scene.sasuke = sas;
            scene.anchor = where;
            scene.forward = Allavo.Level(fwd, Vector3.forward);
            // Crossing up with forward gives the level right-hand side: forward (0,0,1) yields
            // right (1,0,0).
            scene.right = Vector3.Cross(Vector3.up, scene.forward).normalized;
            scene.sasukeMark = Allavo.Ground(where + scene.right * 1.9f, 2f, 4f);
            scene.middle = (where + scene.sasukeMark) * 0.5f;
            // With Naruto at the origin and forward (0,0,1), Sasuke's mark is near (1.9,0,0)
            // before grounding, middle near (0.95,0,0) and clash near (0.95,17,40).
            scene.clash = scene.middle + scene.forward * 40f + Vector3.up * 17f;
            // Needs anchor, right and sasukeMark already set, because watcher spots are laid out
            // from them.
            scene.FindWatchers();

            scene.Open(nar, "NarutoSixPathsBody", where, false);
            scene.Open(sas, "SasukeRinneganBody", scene.sasukeMark, false);
            foreach (var w in scene.watchers)
                scene.Open(w.Key, Allavo.NameOf(w.Key.bodyIndex), w.Value, true);
        }

        // Every other player's Naruto and Sasuke join the moment.
        readonly Dictionary<CharacterBody, Vector3> watchers = new Dictionary<CharacterBody, Vector3>();

        void FindWatchers()
        {
            var found = new List<KeyValuePair<uint, CharacterBody>>();
            foreach (var controller in PlayerCharacterMasterController.instances)
            {
                var master = controller ? controller.master : null;
                var body = master ? master.GetBody() : null;
                var id = master ? master.GetComponent<NetworkIdentity>() : null;
                // Skips bodies whose master has no network identity, and skips both performers, so
                // a performer is never also a watcher.
                if (!body || !id || body == naruto || body == sasuke)
                    continue;
                var name = Allavo.NameOf(body.bodyIndex);
                if (name == "NarutoSixPathsBody" || name == "SasukeRinneganBody")
                    found.Add(new KeyValuePair<uint, CharacterBody>(id.netId.Value, body));
            }
            // Sorted by network id, so every machine lines them up in the same order.
            found.Sort((a, b) => a.Key.CompareTo(b.Key));

            // Narutos line up outward to the left of Naruto's mark and Sasukes to the right of
            // Sasuke's, 1.9 apart each. The second Naruto found stands at anchor minus right times
            // 3.8.
            int l = 0, r = 0;
            foreach (var w in found)
            {
                bool onLeft = Allavo.NameOf(w.Value.bodyIndex) == "NarutoSixPathsBody";
                var at = onLeft ? anchor - right * (1.9f * ++l) : sasukeMark + right * (1.9f * ++r);
                watchers[w.Value] = Allavo.Ground(at, 2f, 4f);
            }
        }

        /// <summary>
        /// Only the extra players gathered by FindWatchers count, so the two performers return
        /// false.
        /// </summary>
        public bool Watching(CharacterBody body) => body && watchers.ContainsKey(body);

        readonly List<AllavoEntranceActor> actors = new List<AllavoEntranceActor>();
        readonly List<KeyValuePair<CharacterBody, AllavoCamera>> cameras =
            new List<KeyValuePair<CharacterBody, AllavoCamera>>();

        void Open(CharacterBody body, string character, Vector3 mark, bool watcher)
        {
            // Go where the session needs them, facing across it.
            if (body.hasEffectiveAuthority)
            {
                // Moving, turning, stopping and the state switch all happen only on the machine
                // with authority over this body.
                TeleportHelper.TeleportBody(body, mark);
                if (body.characterDirection)
                    body.characterDirection.forward = forward;
                if (body.characterMotor)
                    body.characterMotor.velocity = Vector3.zero;

                var type = AllavoEntrance.StateOf(character);
                var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
                // Only a different or empty current state is replaced, so a body already in its
                // entrance state is not restarted.
                if (type != null && machine && (machine.state == null || machine.state.GetType() != type))
                    machine.SetNextState((EntityStates.EntityState)Activator.CreateInstance(type));
            }

            // Watchers get no actor, so only the two performers are driven by Tick and End.
            var actor = watcher ? null : AllavoEntrance.CreateActor(character);
            if (actor != null)
            {
                actor.scene = this;
                actor.body = body;
                actors.Add(actor);
                // Try keeps one actor's exception from stopping the rest of the setup.
                Try(actor.Begin);
            }

            // A camera for each player on this machine.
            if (body.hasEffectiveAuthority && body.isPlayerControlled)
            {
                bool naru = character == "NarutoSixPathsBody";
                // Watchers are neither performer, so they get B, which their place function below
                // maps to their own mark.
                var owned = body == naruto ? AllavoCamera.Anchor.A : AllavoCamera.Anchor.B;
                System.Func<AllavoCamera.Anchor, Vector3> place = Place;
                // Other players look at where both will be.
                if (watcher)
                    place = w => w == AllavoCamera.Anchor.B ? mark : Place(w);
                // Sets the side of the last two shots: any body played as Naruto, performer or
                // watcher, gets -4.6 on the side axis, and any other body gets +4.6.
                float solo = naru ? -1f : 1f;

                // Shot times run from 0 to 7.7, and the last one matches the time at which Update
                // calls Finish.
                cameras.Add(new KeyValuePair<CharacterBody, AllavoCamera>(body,
                    new AllavoCamera(body.gameObject, place, forward, new[]
                {
                    new AllavoCamera.Shot(0.00f, AllavoCamera.Anchor.A, new Vector3(0.45f, 1.2f, 1.9f), new Vector3(0f, 1.48f, 0f), 38f, false),
                    new AllavoCamera.Shot(1.5999999f, AllavoCamera.Anchor.A, new Vector3(0.25f, 1.25f, 2.3f), new Vector3(0f, 1.45f, 0f), 40f, false),
                    new AllavoCamera.Shot(2.30f, AllavoCamera.Anchor.A, new Vector3(-0.5f, 1.2f, 4.6f), new Vector3(0f, 1.3f, 0f), 50f, false),
                    new AllavoCamera.Shot(3.00f, AllavoCamera.Anchor.A, new Vector3(-0.2f, 1.2f, 4.3f), new Vector3(0.4f, 1.3f, 0f), 50f, false),
                    new AllavoCamera.Shot(3.60f, AllavoCamera.Anchor.Mid, new Vector3(0f, 1.15f, 5f), new Vector3(0f, 1.25f, 0f), 50f, false),
                    new AllavoCamera.Shot(3.90f, AllavoCamera.Anchor.Mid, new Vector3(0f, 1.1f, 5.2f), new Vector3(0f, 1.3f, 0f), 50f, false),
                    new AllavoCamera.Shot(4.70f, AllavoCamera.Anchor.Mid, new Vector3(0f, 0.7f, 5.8f), new Vector3(0f, 2.0f, 0f), 62f, false){tilt = true},
                    new AllavoCamera.Shot(6.60f, AllavoCamera.Anchor.Mid, new Vector3(0f, 0.7f, 6.2f), new Vector3(0f, 2.05f, 0f), 62f, false){tilt = true},
                    new AllavoCamera.Shot(7.10f, owned, new Vector3(solo * 4.6f, 1.5f, 1f), new Vector3(0f, 1.5f, 0f), 54f, false),
                    new AllavoCamera.Shot(7.70f, owned, new Vector3(solo * 0.5f, 1.8f, -6.2f), new Vector3(0f, 1.6f, 0f), 55f, false),
                })));
            }
        }

        /// <summary>
        /// Maps a shot's anchor to a world point. Any anchor other than A, B and Target, such as
        /// Mid, falls back to the middle.
        /// </summary>
        Vector3 Place(AllavoCamera.Anchor which)
        {
            switch (which)
            {
                case AllavoCamera.Anchor.A:      return anchor;
                case AllavoCamera.Anchor.B:      return sasukeMark;
                case AllavoCamera.Anchor.Target: return clash;
                default:                         return middle;
            }
        }

        // Still performing.
        public bool Held(CharacterBody body)
        {
            if (!body)
                return false;
            // The expected state comes from the body's own character name, so a body with no
            // entrance state is never held.
            var type = AllavoEntrance.StateOf(Allavo.NameOf(body.bodyIndex));
            var machine = EntityStateMachine.FindByCustomName(body.gameObject, "Body");
            if (!machine || type == null)
                return false;
            if (machine.state != null && machine.state.GetType() == type)
                return true;
            // Still waiting for the machine to take it up, which takes a beat
            // after it is asked
            return time < 1 && machine.HasPendingState();
        }

        void Update()
        {
            if (over)
                return;

            time += Time.deltaTime;

            // Actors whose body is gone are skipped but stay in the list.
            foreach (var actor in actors)
                if (actor.body)
                    Try(() => actor.Tick(time));

            // Walking backwards lets RemoveAt drop entries without skipping the next one.
            for (int i = cameras.Count - 1; i >= 0; i--)
            {
                var body = cameras[i].Key;
                var cam = cameras[i].Value;
                // For the first second a camera stays even if Held fails, because the state may
                // not have been taken up yet.
                if (!body || (time > 1f && !Held(body)))
                {
                    cam.Release(0.5f);
                    cameras.RemoveAt(i);
                }
                else
                    cam.Update(time);
            }

            if (time >= 7.7f)
                Finish();
        }

        void Finish()
        {
            if (over)
                return;
            // Set before anything else, so the Destroy below, whose OnDestroy calls back here,
            // returns at once.
            over = true;

            foreach (var actor in actors)
                Try(actor.End);
            foreach (var cam in cameras)
                cam.Value.Release(0.6f);
            cameras.Clear();

            if (current == this)
                current = null;
            Destroy(gameObject);
        }

        void OnDestroy()
        {
            Finish();
        }

        static void Try(Action action)
        {
            // Exceptions are logged and swallowed, so one failure does not stop the other actors
            // or the cleanup.
            try { action(); } catch (Exception e) { Log.Error("entrance together: " + e); }
        }
    }

    // Tells the server that a body is ready for the entrance.
    class EntranceReadyMessage : R2API.Networking.Interfaces.INetMessage
    {
        NetworkInstanceId bodyId;

        public EntranceReadyMessage() { }
        public EntranceReadyMessage(NetworkInstanceId bodyId) { this.bodyId = bodyId; }

        public void Serialize(NetworkWriter writer) => writer.Write(bodyId);
        /// <summary>
        /// Reads the id back in the same order Serialize writes it.
        /// </summary>
        public void Deserialize(NetworkReader reader) => bodyId = reader.ReadNetworkId();

        public void OnReceived()
        {
            // Only the server acts on readiness, and any other receiver ignores the message.
            if (NetworkServer.active)
                AllavoEntrance.OnReady(AllavoNet.FindBody(bodyId));
        }
    }

    class EntranceGoMessage : R2API.Networking.Interfaces.INetMessage
    {
        NetworkInstanceId naruto;
        NetworkInstanceId sasuke;
        Vector3 anchor;
        Vector3 forward;

        public EntranceGoMessage() { }
        public EntranceGoMessage(NetworkInstanceId naruto, NetworkInstanceId sasuke,
            Vector3 anchor, Vector3 forward)
        {
            this.naruto = naruto; this.sasuke = sasuke;
            this.anchor = anchor; this.forward = forward;
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(naruto);
            writer.Write(sasuke);
            writer.Write(anchor);
            writer.Write(forward);
        }

        /// <summary>
        /// Must read in the exact order Serialize writes: both ids, then anchor, then forward.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            naruto = reader.ReadNetworkId();
            sasuke = reader.ReadNetworkId();
            anchor = reader.ReadVector3();
            forward = reader.ReadVector3();
        }

        public void OnReceived()
        {
            // There is no server check here, so every machine that receives the message builds its
            // own scene. Begin ignores it while a scene is running or if either body is missing.
            AllavoEntranceScene.Begin(AllavoNet.FindBody(naruto), AllavoNet.FindBody(sasuke),
                anchor, forward);
        }
    }
}
