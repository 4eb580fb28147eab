/*
 * Plans and starts the valley's fixed leaps, and is the one place where a ride is started over the
 * network. Build runs once and, for each entry in the route table, grounds both ends, places a
 * trigger at the start and makes that route's koi. Launch and Throw run on the server: they grant
 * fall cover and send a RideMessage. Each game that receives it calls Ride, which plans the leap
 * again from the body's own feet and adds a ValleyRide only where this game has authority over the
 * body. Init must register both message types before any ride is sent.
 */
using System.Linq;
using KinematicCharacterController;
using R2API.Networking;
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using HG;


namespace DravaRio
{
    namespace FinalValley
    {
        // the ways from pond to pond - the pillar to its shores, the banks to the koi and on to the lip - and a koi's whole ride between them.
        internal static class ValleyRoutes
        {
            /// <summary>
            /// only used in the shown code to label routes: it goes into each route object's name,
            /// the build log and the fv_ride listing.
            /// </summary>
            internal enum Zone { Pillar, Hashirama, Madara, Lip }

            /// <summary>
            /// at and to are stored here as written in the table; Build settles copies of them onto
            /// the ground, and the table itself is never changed.
            /// </summary>
            internal struct Route
            {
                public Vector3 at;          // on the pond (the surface, where there's water)
                public Vector3 to;
                /// <summary>
                /// read only for naming and logging here; no ride checks it.
                /// </summary>
                public Zone zone;
                /// <summary>
                /// in the shown code this flag is only counted in the build log and printed by
                /// fv_ride.
                /// </summary>
                public bool water;          // from water to water, like a leap over the dome - a flatter way
                public Route(Vector3 at, Vector3 to, Zone zone, bool water) { this.at = at; this.to = to; this.zone = zone; this.water = water; }
            }

            // nothing settles below; kept slow and short so no one can miss one of the few seconds to get off.
            internal const float RideSpeed = 55f;
            internal const float RideShortest = 1.6f;
            internal const float RideLongest = 3f;
            /// <summary>
            /// set by Build; while it is null, Burst still plays the sound but shows no geyser.
            /// </summary>
            static GameObject burstPrefab;
            /// <summary>
            /// the default sound; Build replaces it with the geyser's own jump sound when that
            /// sound is present and not empty.
            /// </summary>
            internal static string splashSound = "Play_item_proc_feather";

            /// <summary>
            /// the order of this table is the index fv_ride takes and the number in each route
            /// object's name, so reordering it renumbers both. readonly fixes only the array
            /// reference, not its elements.
            /// </summary>
            internal static readonly Route[] routes =
            {
                new Route(new Vector3(0f, -126f, 62f), new Vector3(7f, 0f, 22f), Zone.Pillar, true),
                new Route(new Vector3(0f, -126f, -62f), new Vector3(-7f, 0f, -20f), Zone.Pillar, true),
                new Route(new Vector3(48f, -126f, 38f), new Vector3(15f, 0f, 14f), Zone.Pillar, true),
                new Route(new Vector3(-48f, -126f, 38f), new Vector3(-15f, 0f, 14f), Zone.Pillar, true),
                new Route(new Vector3(48f, -126f, -34f), new Vector3(15f, 0f, -10f), Zone.Pillar, true),
                new Route(new Vector3(-48f, -126f, -34f), new Vector3(-15f, 0f, -10f), Zone.Pillar, true),
                new Route(new Vector3(95f, -126f, 0f), new Vector3(180f, 14f, 0f), Zone.Madara, true),
                new Route(new Vector3(-95f, -126f, 0f), new Vector3(-180f, 14f, 0f), Zone.Hashirama, true),
                new Route(new Vector3(110f, -126f, 100f), new Vector3(182f, 13f, 100f), Zone.Madara, true),
                new Route(new Vector3(-30f, -126f, 95f), new Vector3(-120f, 10f, 95f), Zone.Hashirama, true),
                new Route(new Vector3(90f, -126f, -90f), new Vector3(175f, 14f, -80f), Zone.Madara, true),
                new Route(new Vector3(-90f, -126f, -90f), new Vector3(-175f, 14f, -80f), Zone.Hashirama, true),
                new Route(new Vector3(-22f, -126f, -165f), new Vector3(-12f, 22f, -222f), Zone.Lip, true),
                new Route(new Vector3(22f, -126f, -165f), new Vector3(12f, 22f, -222f), Zone.Lip, true),
                new Route(new Vector3(-20f, 0f, 2f), new Vector3(-176f, 14f, 6f), Zone.Hashirama, false),
                new Route(new Vector3(20f, 0f, 2f), new Vector3(176f, 14f, 6f), Zone.Madara, false),
                new Route(new Vector3(10f, 0f, -20f), new Vector3(0f, 22f, -222f), Zone.Lip, false),
                new Route(new Vector3(-166f, 14f, -12f), new Vector3(-9f, 0f, -2f), Zone.Pillar, false),
                new Route(new Vector3(166f, 14f, -12f), new Vector3(9f, 0f, -2f), Zone.Pillar, false),
                new Route(new Vector3(0f, 22f, -232f), new Vector3(0f, 0f, -5f), Zone.Pillar, true),
            };

            /// <summary>
            /// every ride in the mod is planned here with the same speed and duration bounds. Only
            /// the destination is grounded; the start is taken as given, usually the body's current
            /// feet.
            /// </summary>
            internal static AllavoLeap Way(Vector3 from, Vector3 to)
                => AllavoLeap.Plan(from, Ground(to), RideSpeed, RideShortest, RideLongest, -1f);

            // each end settled onto what stands there: a ray down from a little above, or the point itself where it finds nothing.
            internal static Vector3 Ground(Vector3 at)
            {
                RaycastHit hit;
                // the ray starts 12 above and runs 40, so it finds surfaces from 12 above the
                // point down to 28 below it. For a table point at y -126, that is -114 down to
                // -154; anything farther off leaves the point unchanged.
                if (!Physics.Raycast(at + Vector3.up * 12f, Vector3.down, out hit, 40f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore)) return at;
                return hit.point;
            }

            // the banks themselves, started where the first frame runs - before anyone can stand on one.
            internal static void Build(Transform parent, GameObject geyserPrefab)
            {
                // kept for Burst. A null prefab leaves the jump, the layer and the sound at their
                // defaults.
                burstPrefab = geyserPrefab;
                // where a thrown rat comes up should jump like one launched off the pond - the vanilla geyser is the jump volume that does it, like water over a jetty
                JumpVolume jump = geyserPrefab ? geyserPrefab.GetComponentInChildren<JumpVolume>(true) : null;
                // the trigger takes the geyser jump volume's layer, so it collides with what that
                // volume collides with; without a geyser it falls back to layer 0.
                int layer = jump ? jump.gameObject.layer : 0;
                if (jump && !string.IsNullOrEmpty(jump.jumpSoundString)) splashSound = jump.jumpSoundString;

                int i = 0;
                foreach (Route w in routes)
                {
                    // names come out like "Route0Pillar", from the table index and the zone.
                    GameObject obj = new GameObject("Route" + (i++) + w.zone);
                    obj.transform.SetParent(parent, false);
                    // Route is a struct, so this is a copy; grounding it leaves the table's raw
                    // values for fv_ride to show.
                    Route route = w;
                    route.at = Ground(w.at);        // the ways don't move with the zones, so each end is settled once
                    route.to = Ground(w.to);
                    obj.transform.position = route.at;

                    // a koi that crosses near it is put on the way and comes to an end wherever it does, with it or without it, inside it or after it
                    GameObject go = new GameObject("Launcher");
                    go.transform.SetParent(obj.transform, false);
                    go.layer = layer;
                    BoxCollider trigger = go.AddComponent<BoxCollider>();
                    // a 5×4×5 box with its centre raised 2, so its floor sits on the grounded
                    // start point and it reaches 4 up from there.
                    trigger.isTrigger = true; trigger.size = new Vector3(5f, 4f, 5f); trigger.center = new Vector3(0f, 2f, 0f);
                    go.AddComponent<ValleyLauncher>().route = route;
                    // the koi is given both the grounded route and a leap planned between its
                    // grounded ends.
                    ValleyKoi.Make(obj.transform, route, Way(route.at, route.to));
                }
                Log.Info("the valley's ways: " + routes.Length + " koi (" + routes.Count(r => r.water) + " in the water, " + routes.Count(r => !r.water) + " in basins)");
            }

            // rings only on a pond - where the ground under it really is water, watched from a little above as a koi swims down to it.
            internal static void Splash(Vector3 at, float size)
            {
                // without a ripple system there is nothing to draw, so the raycast is skipped as
                // well.
                if (!ValleyRipples.instance) return;
                RaycastHit hit;
                // the ray runs from 3 above the point to 5 below it, and only a water collider
                // under it makes rings; a solid bank makes none.
                if (Physics.Raycast(at + Vector3.up * 3f, Vector3.down, out hit, 8f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore) && ValleyNodes.IsWater(hit.collider))
                    ValleyRipples.instance.Burst(hit.point, size);
            }

            /// <summary>
            /// the burst is effects only: the copied geyser loses every JumpVolume and has its
            /// colliders turned off, so it can't launch or block anyone, and it is removed after
            /// 1.5 seconds. The sound plays on the application object, not at the point.
            /// </summary>
            static void Burst(Vector3 at)
            {
                RoR2.Util.PlaySound(splashSound, RoR2Application.instance.gameObject);
                if (!burstPrefab) return;
                GameObject geyser = Object.Instantiate(burstPrefab, at, burstPrefab.transform.rotation);
                foreach (JumpVolume jump in geyser.GetComponentsInChildren<JumpVolume>(true)) Object.Destroy(jump);
                foreach (Collider c in geyser.GetComponentsInChildren<Collider>(true)) c.enabled = false;
                Object.Destroy(geyser, 1.5f);
            }

            /// <summary>
            /// the messages must be registered on every game before a ride is sent, or RideMessage
            /// and RideOverMessage can't be received.
            /// </summary>
            internal static void Init()
            {
                NetworkingAPI.RegisterMessageType<RideMessage>();
                NetworkingAPI.RegisterMessageType<RideOverMessage>();
                ValleyKoi.Init();
            }

            // thrown on here through the air, as by a rival's throw - the way itself, nowhere else this can go.
            internal static void Throw(CharacterBody body, Vector3 to) => Send(body, to, false);

            // taken up and put on the way, the same again.
            internal static void Launch(CharacterBody body, Vector3 to)
            {
                // Launch rides as a koi, so the rider can steer and jump off; Throw does not. Only
                // Launch adds a fall guard, and only one per body on the server.
                Send(body, to, true);
                if (NetworkServer.active && body && !body.GetComponent<ValleyFallGuard>()) body.gameObject.AddComponent<ValleyFallGuard>();
            }

            static void Send(CharacterBody body, Vector3 to, bool koi)
            {
                // rides start only on the server; anywhere else this does nothing, so fv_throw has
                // no effect when run on a client.
                if (!NetworkServer.active || !body || !body.characterMotor) return;
                AllavoLeap way = Way(body.footPosition, to);
                // the cover outlasts the planned leap by 1.5 seconds to allow for landing.
                body.AddTimedBuff(JunkContent.Buffs.IgnoreFallDamage, way.Duration + 1.5f);
                // only the target point goes over the wire; each game plans its own leap from
                // where it sees the body's feet.
                new RideMessage(AllavoNet.IdOf(body), to, koi).Send(NetworkDestination.Clients);
            }

            internal static void Ride(CharacterBody body, Vector3 to, bool koi)
            {
                // a message about a body this game can't find, or that has no motor, is dropped.
                if (!body || !body.characterMotor) return;
                AllavoLeap way = Way(body.footPosition, to);
                if (koi) // out of the water right where it is - the eyes and the burst are right on its head to be seen, with or without the mask - and the eyes watch it in the air too, floating off behind.
                {
                    Burst(body.footPosition);
                    ValleyKoiEscort old = body.GetComponent<ValleyKoiEscort>();
                    // a second koi ride on the same body replaces the escort and the ride, rather
                    // than stacking them.
                    if (old) Object.Destroy(old);
                    body.gameObject.AddComponent<ValleyKoiEscort>().Begin(way.Duration);
                }
                // every game shows the burst and the escort, but only the game with authority
                // moves the body; the others see the movement through the body's own syncing.
                if (!body.characterMotor.hasEffectiveAuthority) return;
                ValleyRide existing = body.GetComponent<ValleyRide>();
                if (existing) Object.Destroy(existing);
                body.gameObject.AddComponent<ValleyRide>().Begin(way, koi);
            }

            // dev: where the land is under each column (height, what it is, how flat), so the banks' ends can be set by eye rather than guessed.
            [ConCommand(commandName = "fv_probe", helpText = "Final Valley dev: fv_probe x z [x z ...] = what stands in each column from high to low: height, what it is (water or not), how flat")]
            static void CCProbe(ConCommandArgs args)
            {
                // coordinates are read in pairs; an odd last number is ignored.
                for (int i = 0; i + 1 < args.Count; i += 2)
                {
                    float x = args.GetArgFloat(i), z = args.GetArgFloat(i + 1);
                    RaycastHit[] hits = Physics.RaycastAll(new Vector3(x, 300f, z), Vector3.down, 600f, LayerIndex.world.mask, QueryTriggerInteraction.Ignore);
                    // RaycastAll returns hits in no set order, so they are sorted by distance,
                    // which from straight above is highest first.
                    System.Array.Sort(hits, (a, b) => a.distance.CompareTo(b.distance));
                    Debug.Log("[FinalValley] column (" + x + ", " + z + "): " + string.Join(" | ", hits.Select(h => h.point.y.ToString("0.0") + (ValleyNodes.IsWater(h.collider) ? " WATER" : " " + h.collider.name) + " up " + h.normal.y.ToString("0.00")).ToArray()));
                }
            }

            // dev: send every player flying to a point (as a rival's throw does) - for trying the fight where a rival moves it.
            [ConCommand(commandName = "fv_throw", flags = ConVarFlags.ExecuteOnServer, helpText = "Final Valley dev: fv_throw x y z = every player thrown flying there (as a rival moves the fight)")]
            static void CCThrow(ConCommandArgs args)
            {
                // needs three numbers and ignores anything after them. Bodies are thrown from
                // wherever each one stands.
                if (args.Count < 3) return;
                Vector3 to = new Vector3(args.GetArgFloat(0), args.GetArgFloat(1), args.GetArgFloat(2));
                foreach (PlayerCharacterMasterController player in PlayerCharacterMasterController.instances)
                    if (player && player.master && player.master.GetBody()) Throw(player.master.GetBody(), to);
            }

            // dev: put the sender by way n's koi, so what one does can be watched local rather than seen elsewhere.
            [ConCommand(commandName = "fv_ride", helpText = "Final Valley dev: fv_ride <n> = you're put by way n's koi (0-based, fv_ride alone lists them)")]
            static void CCRide(ConCommandArgs args)
            {
                if (args.Count == 0)
                {
                    for (int i = 0; i < routes.Length; i++) Debug.Log("[FinalValley] way " + i + ": " + routes[i].at + " -> " + routes[i].to + " (" + routes[i].zone + (routes[i].water ? ", in the water" : ", in a basin") + ")");
                    return;
                }
                int n = args.GetArgInt(0);
                CharacterBody body = args.senderBody;
                // a missing sender body or an index outside the table does nothing. The body is
                // put half a unit above the table's raw start point, not the grounded one Build
                // used.
                if (!body || n < 0 || n >= routes.Length) return;
                TeleportHelper.TeleportBody(body, routes[n].at + Vector3.up * 0.5f);
            }
        }
    }
}
