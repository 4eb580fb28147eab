/*
 * Builds a changed copy of the game's log pickup once at start-up and places one instance each
 * time the server begins the valley stage. Init clones the prefab, freezes its rigidbodies, strips
 * launch, despawn and pull components, disables root colliders, resizes the unlock trigger,
 * enlarges and spins the book mesh, and registers the stage hook. Place picks the day or night
 * unlockable from ValleySeal's mark, finds the rock face with one raycast and spawns the pickup
 * over the network. Two console commands share the class: one renders the scene camera to a png,
 * the other places the card again.
 */
using RoR2;
using R2API;
using BepInEx;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.AddressableAssets;
using RoR2BepInExPack;
using System;
using System.Linq;
using System.IO;

namespace DravaRio.FinalValley {
    // The game's log pickup, floated in front of the rock under the waterfall lip on the valley stage: walking into it unlocks the day or night logbook entry. Its visual spins like vanilla pickups do.
    internal static class ValleyLog {
        /// <summary>
        /// Height is the ray's y, OffFace the gap kept from the rock, Reach the trigger's world
        /// size, Size the visual scale factor and Spin the turn rate in degrees per second.
        /// </summary>
        private const float Height = -52f, OffFace = 1.6f, Reach = 6f, Size = 2.5f, Spin = 90f;
        private static GameObject prefab;
        internal static void Init() {
            // WaitForCompletion blocks until the asset has loaded.
            GameObject source = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Common.LogPickup_prefab).WaitForCompletion();
            // On failure prefab stays null and no stage hook is added, so Place returns early even
            // when called from fv_log.
            if (!source) { Log.Error("no LogPickup: no log in the waterfall (the valley's logbook entries can't be found)"); return; }
            // The last argument registers the clone as a networked prefab, which
            // NetworkServer.Spawn in Place depends on.
            prefab = PrefabAPI.InstantiateClone(source, "FinalValleyLogPickup", true);
            // the card stays where it is placed: no physics, no random launch, no despawn timer, no pull toward players
            foreach (Rigidbody body in prefab.GetComponentsInChildren<Rigidbody>(true)) { body.isKinematic = true; body.useGravity = false; body.velocity = Vector3.zero; }
            // ToArray takes a snapshot before anything is destroyed; VelocityRandomOnStart is
            // matched by its type name, the other two by type.
            foreach (Component unwanted in prefab.GetComponentsInChildren<Component>(true).Where(c => c && (c.GetType().Name == "VelocityRandomOnStart" || c is DestroyOnTimer || c is GravitatePickup)).ToArray()) UnityEngine.Object.DestroyImmediate(unwanted);
            foreach (Collider collider in prefab.GetComponents<Collider>()) collider.enabled = false;  // no solid collider on the root: only the children's trigger volumes stay
            UnlockPickup unlock = prefab.GetComponentInChildren<UnlockPickup>(true);
            BoxCollider touch = unlock ? unlock.GetComponent<BoxCollider>() : null;
            // Example: with a lossy scale of 0.5 on every axis the local size becomes 6 / 0.5 =
            // 12, which is 6 world units; the 0.01 floor avoids dividing by a zero scale.
            if (touch) { Vector3 s = touch.transform.lossyScale; touch.size = new Vector3(Reach / Mathf.Max(0.01f, s.x), Reach / Mathf.Max(0.01f, s.y), Reach / Mathf.Max(0.01f, s.z)); touch.center = Vector3.zero; }   // a trigger of Reach world units on each axis, whatever the scale
            // Only the first mesh filter found is treated as the book.
            MeshFilter book = prefab.GetComponentsInChildren<MeshFilter>(true).FirstOrDefault();
            if (book && book.sharedMesh) {
                Vector3 b = book.sharedMesh.bounds.size;
                // stand the book up when its thin axis is up
                if (b.y < b.x && b.y < b.z) book.transform.localRotation = Quaternion.Euler(Spin, 0, 0) * book.transform.localRotation;
                book.transform.localScale *= Size;
                book.gameObject.AddComponent<ValleyLogSpin>().speed = Spin;  // pickup tables spin the visual
            }
            // Light ranges grow by the same factor as the book, so the glow keeps pace with it.
            foreach (Light light in prefab.GetComponentsInChildren<Light>(true)) light.range *= Size;
            Log.Info("log card: " + string.Join(", ", prefab.GetComponentsInChildren<Component>(true).Select(c => c.transform.name + ":" + c.GetType().Name).ToArray()) + (touch ? " — touch " + touch.size : " — no touch box!") + (book && book.sharedMesh ? ", book " + book.sharedMesh.bounds.size : ""));
            // The hook fires only on the server and places the card only on the valley's scene.
            Stage.onServerStageBegin += stage => { if (stage && stage.sceneDef == ValleyContent.sceneDef) Place(); };
        }
        private static void Place() {
            UnlockableDef card = ValleySeal.ValleyMark == ValleySeal.Mark.Moon ? ValleyContent.nightLog : ValleyContent.log;
            // The card is only placed by an active server during a run, and only once both prefab
            // and unlockable exist.
            if (!prefab || !card || !Run.instance || !NetworkServer.active) return;
            // one ray at the river's height back toward the lip: where it strikes the rock, the card floats just in front of it; otherwise it goes to a fixed spot
            bool struck = Physics.Raycast(new Vector3(0, Height, ValleyArena.WaterfallLip.z + 30f), Vector3.back, out RaycastHit hit, 60f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
            // Adding forward moves the card back toward the ray's start, off the rock face.
            Vector3 where = struck ? hit.point + Vector3.forward * OffFace : new Vector3(0, Height, -199f);
            GameObject pickup = UnityEngine.Object.Instantiate(prefab, where, Quaternion.Euler(0, 180, 0));
            pickup.GetComponentInChildren<UnlockPickup>().unlockableDef = card;
            TeamFilter filter = pickup.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = TeamIndex.Player;  // the card belongs to the player team
            // Each call spawns another card; earlier ones are left in place.
            NetworkServer.Spawn(pickup);
            Log.Info("the " + card.cachedName + " card in the waterfall at " + where + (hit.collider ? " (rock " + hit.collider.name + ")" : " (no rock found)"));
        }
        // fv_photo x y z tx ty tz [px]: renders the scene camera from one point toward another into a png under BepInEx/lab
        // fv_log: places this visit's card again
        [ConCommand(commandName = "fv_photo", flags = ConVarFlags.None, helpText = "Final Valley dev: fv_photo x y z tx ty tz [size] = the game's camera (its post-processing, no HUD) from x y z towards tx ty tz, saved as BepInEx/lab/fv_photo.png (the logbook's pictures)")]
        private static void CCPhoto(ConCommandArgs args) {
            // Uses the first camera rig found and returns silently without one or with fewer than
            // six arguments.
            CameraRigController rig = CameraRigController.readOnlyInstancesList.FirstOrDefault();
            Camera cam = rig ? rig.sceneCam : null;
            if (!cam || args.Count < 6) return;
            // The optional seventh argument sets the square image's side, 512 by default.
            int px = args.Count > 6 ? args.GetArgInt(6) : 512;
            Vector3 eye = new Vector3(args.GetArgFloat(0), args.GetArgFloat(1), args.GetArgFloat(2));
            Vector3 target = new Vector3(args.GetArgFloat(3), args.GetArgFloat(4), args.GetArgFloat(5));
            // The camera's pose and target texture are saved here and restored after the render,
            // so the player's view carries on unchanged.
            Transform mine = cam.transform;
            Vector3 pos = mine.position;
            Quaternion rot = mine.rotation;
            RenderTexture previousTarget = cam.targetTexture;
            RenderTexture shot = new RenderTexture(px, px, 24, RenderTextureFormat.ARGBHalf);  // half-float, so bright scenery doesn't clip white
            mine.SetPositionAndRotation(eye, Quaternion.LookRotation(target - eye));
            cam.targetTexture = shot;
            cam.Render();
            // ReadPixels copies from RenderTexture.active, so the shot must be made active first.
            RenderTexture.active = shot;
            Texture2D png = new Texture2D(px, px, TextureFormat.RGB24, false);
            png.ReadPixels(new Rect(0, 0, px, px), 0, 0);
            png.Apply();
            RenderTexture.active = null;
            cam.targetTexture = previousTarget;
            mine.SetPositionAndRotation(pos, rot);
            string dir = Path.Combine(Paths.BepInExRootPath, "lab");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "fv_photo.png");
            // Every call overwrites the same file name.
            File.WriteAllBytes(file, png.EncodeToPNG());
            UnityEngine.Object.Destroy(png);
            shot.Release();
            UnityEngine.Object.Destroy(shot);
            Debug.Log("fv_photo: " + cam.name + " -> " + file);
        }
        /// <summary>
        /// ExecuteOnServer runs the command on the server, which Place needs.
        /// </summary>
        [ConCommand(commandName = "fv_log", flags = ConVarFlags.ExecuteOnServer, helpText = "Final Valley dev: fv_log = the waterfall's log card again (this visit's day or night)")]
        private static void CCLog(ConCommandArgs args) { if (SceneCatalog.mostRecentSceneDef == ValleyContent.sceneDef) Place(); }
    }
    // spins the pickup's visual about the world's up axis
    internal class ValleyLogSpin : MonoBehaviour {
        public float speed;
        /// <summary>
        /// Turns about world up whatever the parent's tilt; at speed 90 that is a quarter turn per
        /// second.
        /// </summary>
        private void Update() { transform.Rotate(Vector3.up, speed * Time.deltaTime, Space.World); }
    }
}
