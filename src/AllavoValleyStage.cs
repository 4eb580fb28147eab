using System.Collections;
using System.Collections.Generic;
using System.Text;
using RoR2;
using RoR2.UI.MainMenu;
using UnityEngine;

namespace DravaRio
{
    /// <summary>
    /// The valley of the two statues on the title screen. Hashirama's statue and Madara's face each
    /// other across the valley; the Naruto and Sasuke of the pair on display stand on the statues
    /// until a clash calls them down: they run toward each other, stop, hold fists, a burst lifts
    /// from the middle, the two are gone, and then a pair stands on the two statues again.
    /// The stage is made once on the title and lives as long as the title does.
    /// </summary>
    public class AllavoValleyStage : MonoBehaviour
    {
        public static AllavoValleyStage current;

        // where the statues stand, on screen through the title's own camera (x across, y up, the middle
        // of the screen 0.5,0.5)
        public static Vector2 statuesAt = new Vector2(0.228f, 0.5f);
        // how far from the camera the statues stand, in meters
        public static float statuesDistance = 110f;
        // how far the statues' crowns are set in toward their middle
        public static float statuesApart = 0.65f;
        // the height the characters stand at on the statues
        public static float perchScale = 3f;
        // how much of the statues is sunk into the ground, and how tall they appear on screen
        public static float statuesBuried = 0.55f;
        public static float statuesTall = 0.7f;
        // the statue's own turn, for its face (degrees about the upright)
        public static float statuesYaw = 0f;

        // where the clash happens, on screen
        public static Vector2 clashAt = new Vector2(0.5f, 0.29f);
        // how far, and how tall a character stands there on screen
        public static float clashDistance = 30f;
        public static float clashTall = 0.24f;
        // where they stand when they stop, off the middle each way, in meters (times their height)
        public static float stopGap = 1.35f;
        // the fist, in their height
        public static float ballReach = 0.45f;
        private const int groundMask = -5;
        // a man's body height, and his chest above his feet
        private const float bodyHeight = 1.8f;
        private const float chestHeight = 1.15f;
        private const float offScreen = 0.08f;
        // the last share of the run, in which the two slow down
        private const float slowShare = 0.2f;
        // the struggle while the two hold fists: bracing against each other and shaking
        private const float struggle = 0.08f;
        private const float shake = 0.03f;
        private GameObject statues;
        private Transform hashirama;
        private Transform madara;
        private float statueScale;
        // the statues' feet on the ground, in the world (Naruto's on Hashirama's, Sasuke's on Madara's):
        // where their pair stands
        private Vector3 narutoPerch;
        private Vector3 sasukePerch;
        // the clash's meeting place, its height, the depth it was found at, whether the ground was
        // found at all, the ends they run between, and whether Naruto is the left one
        private Vector3 clashFeet;
        private Vector3 core;
        private float clashDepth;
        private bool groundFound;
        private Vector3 across = Vector3.right;
        private Vector3 leftStart;
        private Vector3 rightStart;
        private float clashScale = 1f;
        private bool narutoLeft;
        // whether the world has been made and set where the camera is (after the title camera exists)
        private bool placed;
        // the pairs and the one on display
        private List<string> pairs = new List<string>();
        private string pair;
        public string PairName => pair ?? "-";
        // the two actors of the pair on display, by side
        private AllavoValleyActor naruto;
        private AllavoValleyActor sasuke;
        // every pair made so far this run, made once
        private readonly Dictionary<string, AllavoValleyActor[]> actors = new Dictionary<string, AllavoValleyActor[]>();
        // the time between clashes
        private float nextClash = 10f;
        private float waited;
        // where the clash is, and the character size there
        public Vector3 Core => core;
        public float CharacterScale => clashScale;
        // the time into the clash (-1 when there is no clash on now), whether the stage is shown,
        // the last moment reached, and the burst's light
        private float clashTime = -1f;
        private bool shown = true;
        private AllavoValleyActor.Moment last;
        private Light glow;
        private float flash; // the flash's fade after the burst
        private const float stepEase = 6f; // the step toward the other's fist, per second
        private bool coreLevelled; // whether the core has been set by the shoulders (the first clash frame)

        /// <summary>The other of the two, of either actor of a pair.</summary>
        public AllavoValleyActor Other(AllavoValleyActor actor) => actor == naruto ? sasuke : naruto;

        /// <summary>Make the stage, once.</summary>
        internal static void Open()
        {
            if (current) return;
            current = new GameObject("AllavoValley").AddComponent<AllavoValleyStage>();
        }

        private IEnumerator Start()
        {
            pairs = AllavoValley.Ready();
            if (pairs.Count == 0) { Log.Info("Valley: no pair installed (both mods of one), the statues stay away"); yield break; }
            while (!MainMenuController.instance || !MainMenuController.instance.titleMenuScreen || !Camera.main)
                yield return null;
            // the switches on the title screen, and the statues made and set
            try { AllavoValleyMenu.Build(MainMenuController.instance); } catch (System.Exception e) { Log.Error("Valley: switches: " + e); }
            statues = AllavoValleyStatues.Make();
            if (!statues) yield break;
            statues.transform.SetParent(transform, false);
            hashirama = statues.transform.Find("Hashirama");
            madara = statues.transform.Find("Madara");
            glow = new GameObject("AllavoValleyLight").AddComponent<Light>();
            glow.transform.SetParent(transform, false);
            glow.type = LightType.Point;
            glow.shadows = LightShadows.None;
            glow.intensity = 0f;
            glow.enabled = false;
            Place();
            ShowPair(AllavoValley.OnStatues(pairs), false);
            Log.Info($"Valley: statues up, pairs {string.Join(", ", pairs)}, on them {PairName}\n{Dump()}");
        }

        private void OnDestroy()
        {
            foreach (AllavoValleyActor[] pair in actors.Values)
                foreach (AllavoValleyActor actor in pair) actor?.Destroy();
            actors.Clear();
            if (current == this) current = null;
        }

        /// <summary>The camera of the title screen.</summary>
        private static Transform TitleCamera()
        {
            MainMenuController menu = MainMenuController.instance;
            if (!menu) return null;
            Transform cam = menu.titleMenuScreen ? menu.titleMenuScreen.desiredCameraTransform : null;
            return cam ? cam : menu.cameraTransform;
        }

        /// <summary>The direction a screen position is seen along, through a camera.</summary>
        private static Vector3 Through(Transform title, Vector2 point, out float tanV, out float tanH)
        {
            Camera camera = Camera.main;
            tanV = Mathf.Tan((camera ? camera.fieldOfView : 60f) * 0.5f * Mathf.Deg2Rad);
            float aspect = Screen.height > 0 ? (float)Screen.width / Screen.height : 16f / 9f;
            tanH = tanV * aspect;
            return title.rotation * new Vector3((point.x * 2f - 1f) * tanH, (point.y * 2f - 1f) * tanV, 1f).normalized;
        }

        /// <summary>Project a world point by a camera: (x, y, depth), x/y in screen units (0..1, y up, off-view included).</summary>
        private static Vector3 OnScreen(Transform title, Vector3 point)
        {
            Vector3 cam = Quaternion.Inverse(title.rotation) * (point - title.position);
            Through(title, Vector2.zero, out float tanV, out float tanH);
            if (cam.z <= 0.01f) return new Vector3(-1, -1, cam.z); // behind the camera
            return new Vector3((cam.x / cam.z / tanH + 1f) * 0.5f, (cam.y / cam.z / tanV + 1f) * 0.5f, cam.z);
        }

        /// <summary>Put the statues where they are seen, face the two toward each other, sized and seated
        /// on the ground; find the clash's place.</summary>
        public void Place()
        {
            Transform title = TitleCamera();
            if (!statues || !title) return;
            Vector3 back = Allavo.Level(title.forward, Vector3.forward);
            across = Allavo.Level(title.right, Vector3.right);
            // their middle: along the view line at their distance, set down to the ground under it
            Vector3 middle = title.position + Through(title, statuesAt, out float tanV, out float tanH) * statuesDistance;
            if (GroundRay(middle + Vector3.up * 300f, Vector3.down, 600f, out RaycastHit underfoot)) middle.y = underfoot.point.y;
            // their crowns set in toward the middle
            Bounds bounds = AllavoValleyStatues.bounds;
            Vector3 crown = Closer(hashirama, Crown("Hashirama"), bounds.center.x);
            Vector3 madaraCrown = Closer(madara, Crown("Madara"), bounds.center.x);
            statueScale = statuesTall * 2f * statuesDistance * tanV / Mathf.Max(1f, bounds.size.y);
            Quaternion facing = Quaternion.AngleAxis(statuesYaw, Vector3.up) * Quaternion.LookRotation(-back);
            bool mirrored = Vector3.Dot(facing * (crown - madaraCrown), across) < 0f;
            Vector3 scale = new Vector3(mirrored ? -statueScale : statueScale, statueScale, statueScale);
            // sunk into the ground by a share of their height
            Vector3 middlePoint = new Vector3(bounds.center.x, bounds.min.y + bounds.size.y * statuesBuried, bounds.center.z);
            statues.transform.localScale = scale;
            statues.transform.rotation = facing;
            statues.transform.position = middle - facing * Vector3.Scale(middlePoint, scale);
            Physics.SyncTransforms(); // the statues' colliders follow the statue (the foot rays)
            // their feet, on the statues
            narutoPerch = Feet(hashirama, crown);
            sasukePerch = Feet(madara, madaraCrown);
            narutoLeft = Vector3.Dot(narutoPerch - sasukePerch, across) < 0f;
            // the clash's place: the ground where the camera sees the clash's screen point
            Vector3 clashDir = Through(title, clashAt, out float tanV2, out float tanH2);
            groundFound = GroundRay(title.position, clashDir, clashDistance * 2.5f, out RaycastHit earth);
            clashFeet = groundFound ? earth.point : title.position + clashDir * clashDistance;
            clashDepth = Vector3.Dot(clashFeet - title.position, title.forward);
            clashScale = Mathf.Clamp(clashTall * 2f * clashDepth * tanV / bodyHeight, 0.6f, 6f);
            core = clashFeet + Vector3.up * chestHeight * clashScale;
            // the two ends: off the screen either way, grounded where they stand
            float from = clashDepth * tanH2 * 1.16f;
            float theirSide = Vector3.Dot(clashFeet - title.position, title.right);
            leftStart = Grounded(clashFeet + across * (-from - theirSide));
            rightStart = Grounded(clashFeet + across * (from - theirSide));
            if (glow)
            {
                glow.transform.position = core;
                glow.range = Mathf.Max(12f, clashScale * 9f);
            }
            placed = true;
            if (clashTime < 0) Perched();
        }

        /// <summary>A recorded statue spot (AllavoValleyStatues.crowns), its origin if none was found.</summary>
        private static Vector3 Crown(string statue)
        {
            return AllavoValleyStatues.crowns.TryGetValue(statue, out Vector3 crown) ? crown : Vector3.zero;
        }

        /// <summary>One statue moved in toward the middle by the apartness, and its crown where it now stands.</summary>
        private static Vector3 Closer(Transform statue, Vector3 crown, float middle)
        {
            Vector3 now = new Vector3((middle - crown.x) * (1f - statuesApart), 0f, 0f);
            if (statue) statue.localPosition = now;
            return crown + now;
        }

        /// <summary>The nearest piece of the world's own ground along a way: not the characters nor the stage.</summary>
        /// <param name="ground">The nearest ground hit, while the return value says whether there was one at all (a miss leaves it empty).</param>
        private static bool GroundRay(Vector3 from, Vector3 way, float reach, out RaycastHit ground)
        {
            ground = default;
            RaycastHit[] hits = Physics.RaycastAll(from, way, reach, groundMask, QueryTriggerInteraction.Ignore);
            float nearest = float.MaxValue;
            foreach (RaycastHit hit in hits)
            {
                if (hit.distance >= nearest || !IsScenery(hit.collider)) continue;
                nearest = hit.distance;
                ground = hit;
            }
            return nearest < float.MaxValue;
        }

        private static bool IsScenery(Collider collider)
        {
            if (!collider || collider.attachedRigidbody) return false;
            if (collider.GetComponentInParent<Animator>() || collider.GetComponentInParent<CharacterModel>()
                || collider.GetComponentInParent<CharacterBody>() || collider.GetComponentInParent<AllavoValleyStage>())
                return false;
            return true;
        }

        /// <summary>The foot of a statue's top: down from above its crown onto the statue's own collider.</summary>
        private Vector3 Feet(Transform statue, Vector3 crown)
        {
            Vector3 above = statues.transform.TransformPoint(crown + Vector3.up * 30f);
            MeshCollider statueCollider = statue ? statue.GetComponentInChildren<MeshCollider>() : null;
            if (statueCollider && statueCollider.Raycast(new Ray(above, Vector3.down), out RaycastHit hit, 60f * statueScale)) return hit.point;
            return statues.transform.TransformPoint(crown);
        }

        /// <summary>A spot set down onto the ground around the clash's feet, the clash's height kept when nothing is found there.</summary>
        private Vector3 Grounded(Vector3 spot)
        {
            float up = 6f * clashScale;
            if (GroundRay(new Vector3(spot.x, clashFeet.y + up, spot.z), Vector3.down, up * 2f, out RaycastHit hit))
                spot.y = hit.point.y;
            else spot.y = clashFeet.y;
            return spot;
        }

        /// <summary>Stand each actor of the pair on its statue, facing across.</summary>
        private void Perched()
        {
            Stand(naruto, narutoPerch, sasukePerch, perchScale);
            Stand(sasuke, sasukePerch, narutoPerch, perchScale);
        }

        /// <summary>One of the two, on its feet and facing the other, at a height.</summary>
        private static void Stand(AllavoValleyActor actor, Vector3 feet, Vector3 toward, float size)
        {
            if (actor == null || !actor.model) return;
            actor.model.transform.localScale = Vector3.one * size;
            actor.model.transform.position = feet;
            actor.model.transform.rotation = Quaternion.LookRotation(Allavo.Level(toward - feet, Vector3.forward));
        }

        /// <summary>The stage's numbers, for the log: the pair on display, the statues and the perches
        /// (where on screen), the clash's spot, and the timing.</summary>
        public string Dump()
        {
            Transform title = TitleCamera();
            StringBuilder note = new StringBuilder();
            note.Append($"stage: pair {PairName}, " +
                        $"statues at {statuesAt.x:F3},{statuesAt.y:F3} d {statuesDistance:F0} tall {statuesTall:F2} yaw {statuesYaw:F0} " +
                        $"buried {statuesBuried:F2} (scale {statueScale:F3}, {AllavoValleyStatues.bounds.size.y * statueScale:F1} m tall), " +
                        $"perch scale {perchScale:F1}");
            if (title && statues)
            {
                note.Append($"\n  apart {statuesApart:F2}, on screen: " +
                        $"Hashirama's crown {OnScreen(title, statues.transform.TransformPoint(Crown("Hashirama") + hashirama.localPosition)):F3}, " +
                        $"Madara's {OnScreen(title, statues.transform.TransformPoint(Crown("Madara") + madara.localPosition)):F3}");
                note.Append($", Naruto's feet {OnScreen(title, narutoPerch):F3}, Sasuke's {OnScreen(title, sasukePerch):F3}");
                note.Append($"\n  clash at {clashAt.x:F3},{clashAt.y:F3} (ground {(groundFound ? "found" : "NOT found")}) depth {clashDepth:F1} scale {clashScale:F2} feet {clashFeet:F1}");
                note.Append($", Naruto from the {(narutoLeft ? "left" : "right")}: left start {OnScreen(title, leftStart):F2} right start {OnScreen(title, rightStart):F2}");
            }
            note.Append($"\n  clash time {clashTime:F2}, waited {waited:F1} / next {nextClash:F1}");
            return note.ToString();
        }

        /// <summary>Look through the title camera on a grid of screen points: the distance to whatever is
        /// hit, marked w for the world's layer and o for anything else, or a dash for nothing.</summary>
        public static string Probe()
        {
            Transform title = TitleCamera();
            if (!title) return "no title camera";
            StringBuilder note = new StringBuilder($"camera {title.position:F1} looking {title.forward:F2} fov {(Camera.main ? Camera.main.fieldOfView : 0):F1}\n      ");
            for (float x = 0.05f; x < 1f; x += 0.1f) note.Append($"x{x:F2}  ");
            for (float y = 0.8f; y > 0.15f; y -= 0.05f)
            {
                note.Append($"\ny{y:F2} ");
                for (float x = 0.05f; x < 1f; x += 0.1f)
                {
                    Vector3 way = Through(title, new Vector2(x, y), out _, out _);
                    if (Physics.Raycast(title.position, way, out RaycastHit hit, 2000f, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
                    {
                        bool ground = ((1 << hit.collider.gameObject.layer) & LayerIndex.world.mask) != 0;
                        note.Append($"{hit.distance,5:F0}{(ground ? "w" : "o")} ");
                    }
                    else note.Append("    - ");
                }
            }
            return note.ToString();
        }

        /// <summary>The two of a pair, made once each run and kept under the stage.</summary>
        private AllavoValleyActor[] PairActors(string name)
        {
            if (actors.TryGetValue(name, out AllavoValleyActor[] pair)) return pair;
            pair = new AllavoValleyActor[2];
            for (int side = 0; side < 2; side++)
            {
                AllavoValleyActor actor = AllavoValley.Make(name, side == 0);
                if (actor == null) continue;
                actor.stage = this;
                actor.naruto = side == 0;
                bool made;
                try { made = actor.Make(); }
                catch (System.Exception e) { Log.Error($"Valley: {name} {(side == 0 ? "Naruto" : "Sasuke")}: {e}"); made = false; }
                if (!made) { actor.Destroy(); continue; }
                actor.model.transform.SetParent(transform, true);
                actor.model.SetActive(false);
                pair[side] = actor;
            }
            actors[name] = pair;
            return pair;
        }

        /// <summary>Put a pair on its statues, taking the one on display down.</summary>
        /// <param name="puff">Whether the two appear with a puff.</param>
        private void ShowPair(string name, bool puff)
        {
            if (name == null) return;
            naruto?.Show(false);
            sasuke?.Show(false);
            pair = name;
            AllavoValleyActor[] both = PairActors(name);
            naruto = both[0];
            sasuke = both[1];
            Perched();
            foreach (AllavoValleyActor actor in both)
            {
                if (actor == null) continue;
                actor.Show(true);
                actor.At(AllavoValleyActor.Moment.Perch);
                if (puff) actor.PuffAt(actor.model.transform.position + Vector3.up * perchScale, perchScale);
            }
        }

        /// <summary>Take the pair down for the next one this moment, ending a clash that is on.</summary>
        public void NextPair()
        {
            if (clashTime >= 0f) EndClash(false);
            ShowPair(AllavoValley.Next(pairs), true);
        }

        private bool OnTitle()
        {
            MainMenuController menu = MainMenuController.instance;
            return menu && menu.currentMenuScreen && menu.currentMenuScreen == menu.titleMenuScreen;
        }

        /// <summary>Start the clash now: the two vanish from their perches first.</summary>
        public void ClashNow()
        {
            if (!placed || !shown || naruto == null || sasuke == null) return;
            if (clashTime >= 0) EndClash(false);
            clashTime = 0f;
            last = AllavoValleyActor.Moment.Perch;
            core = clashFeet + Vector3.up * chestHeight * clashScale;
            coreLevelled = false; // the meeting place is set by the shoulders once the two stand together
            Advance(AllavoValleyActor.Moment.Vanish);
        }

        private void Show(bool on)
        {
            shown = on;
            if (!on && clashTime >= 0)
            {
                clashTime = -1f;
                last = AllavoValleyActor.Moment.Perch;
                naruto?.End();
                sasuke?.End();
            }
            if (statues) statues.SetActive(on);
            if (glow && !on) { glow.intensity = 0f; glow.enabled = false; flash = 0f; }
            waited = 0f;
            if (on) ShowPair(pair, true); else { naruto?.Show(false); sasuke?.Show(false); }
        }

        private void Update()
        {
            if (!placed) return;
            if (AllavoValley.shownOn.Value != shown) Show(AllavoValley.shownOn.Value);
            if (!shown) return;

            float dt = Time.deltaTime;
            if (clashTime >= 0)
            {
                clashTime += dt;
                Clash();
            }
            else if (AllavoValley.clashOn.Value && OnTitle()) // clashes start only on the title
            {
                waited += dt;
                if (waited >= nextClash) { waited = 0f; nextClash = 40f; ClashNow(); }
            }
            if (naruto != null && naruto.model && naruto.model.activeSelf) naruto.Tick(clashTime);
            if (sasuke != null && sasuke.model && sasuke.model.activeSelf) sasuke.Tick(clashTime);
            UpdateLight(dt);
        }

        /// <summary>Put both where a moment begins.</summary>
        private void Advance(AllavoValleyActor.Moment moment)
        {
            last = moment;
            switch (moment)
            {
                case AllavoValleyActor.Moment.Vanish: // away from the perches
                    foreach (AllavoValleyActor a in new[] { naruto, sasuke })
                        if (a != null && a.model)
                        {
                            a.PuffAt(a.model.transform.position + Vector3.up * perchScale, perchScale);
                            a.At(moment);
                            a.Show(false);
                        }
                    break;
                case AllavoValleyActor.Moment.Run:
                    // the run speed, measured against the distance to the stop and the run's time, so the
                    // two reach their stops on time in any valley
                    float runTime = 1.5999999f; // the run's time
                    foreach (AllavoValleyActor a in new[] { naruto, sasuke })
                        if (a != null && a.model)
                        {
                            bool left = a == naruto == narutoLeft;
                            Vector3 from = left ? leftStart : rightStart;
                            Stand(a, from, from + (left ? across : -across), clashScale);
                            a.runSpeed = Vector3.Distance(from, Stop(left)) * 0.9f / (0.8f * runTime) / clashScale;
                            a.Show(true);
                            a.At(moment);
                        }
                    break;
                case AllavoValleyActor.Moment.Gone: // the burst takes them
                    foreach (AllavoValleyActor a in new[] { naruto, sasuke })
                        if (a != null && a.model)
                        {
                            a.PuffAt(a.model.transform.position + Vector3.up * clashScale, clashScale);
                            a.At(moment);
                            a.Show(false);
                        }
                    break;
                default:
                    naruto?.At(moment);
                    sasuke?.At(moment);
                    break;
            }
        }

        private void Clash()
        {
            float t = clashTime;
            // the moments, once each
            if (last < AllavoValleyActor.Moment.Run && t >= 0.3f) Advance(AllavoValleyActor.Moment.Run);
            if (last < AllavoValleyActor.Moment.Stop && t >= 1.9f) Advance(AllavoValleyActor.Moment.Stop);
            if (last < AllavoValleyActor.Moment.Meet && t >= 1.95f)
            {
                Advance(AllavoValleyActor.Moment.Meet);
                flash = Mathf.Max(flash, 0.6f); // a first flash as the fists meet
            }
            if (last < AllavoValleyActor.Moment.Burst && t >= 3.5f)
            {
                Advance(AllavoValleyActor.Moment.Burst);
                flash = 1.2f; // the bright flash (the light's, UpdateLight), where they were
            }
            // and taken away
            if (last < AllavoValleyActor.Moment.Gone && t >= 3.5f) Advance(AllavoValleyActor.Moment.Gone);
            if (last >= AllavoValleyActor.Moment.Run && last < AllavoValleyActor.Moment.Gone) { Move(naruto, narutoLeft, t); Move(sasuke, !narutoLeft, t); }
            if (t >= 3.9f) EndClash(true);
        }

        /// <summary>Where one of the two stands when they stop: off the middle their way (times their
        /// height), grounded.</summary>
        private Vector3 Stop(bool left)
        {
            return Grounded(clashFeet + (left ? -across : across) * stopGap * clashScale);
        }

        /// <summary>One of the two on the clash's way: the run to the stop, slowing for the last stretch,
        /// then the struggle against the other while the fists are held.</summary>
        private void Move(AllavoValleyActor actor, bool left, float t)
        {
            if (actor == null || !actor.model) return;
            Vector3 their = left ? across : -across;
            Vector3 stop = Stop(left);
            Vector3 spot;
            if (t < 1.9f)
            {
                float run = Mathf.Clamp01((t - 0.3f) / 1.5999999f);
                float steady = 0.8f;
                float share = run < steady
                    ? run / steady * 0.9f
                    : 0.9f + 0.1f * (1f - Mathf.Pow(1f - (run - steady) / slowShare, 2f));
                spot = Grounded(Vector3.LerpUnclamped(left ? leftStart : rightStart, stop, share));
                actor.pace = run < steady ? 1f : 1f - (run - steady) / slowShare;
            }
            else if (t >= 1.95f && t < 3.5f)
            {
                float sinceMeet = t - 1.95f;
                float sign   = left ? -1f : 1f;
                float brace  = Mathf.Sin(sinceMeet * 3.1f) * struggle * clashScale * Mathf.Clamp01(sinceMeet * 2f) * sign;
                Vector3 tremor  = new Vector3(Mathf.PerlinNoise(sinceMeet * 30f, sign * 7f) - 0.5f, 0f,
                                              Mathf.PerlinNoise(sign * 5f, sinceMeet * 30f) - 0.5f) * shake * clashScale * 2f;
                spot = stop + their * brace + tremor;
            }
            else spot = stop;

            actor.model.transform.position = spot;
            actor.model.transform.rotation = Quaternion.LookRotation(their);
        }

        /// <summary>The fists at the meeting, after each one's animation has been applied: each of the two
        /// is slid along the line between them so that his fist meets the other's at the meeting place.</summary>
        private void LateUpdate()
        {
            // only while the two come together and hold fists
            if (!shown || clashTime < 1.45f || clashTime >= 3.5f) return;
            LevelCore();
            float near = Mathf.SmoothStep(0f, 1f, Mathf.Clamp01((clashTime - 1.45f) / 0.44999993f));
            foreach (AllavoValleyActor actor in new[] { naruto, sasuke })
            {
                if (actor == null || !actor.model) continue;
                actor.Reach(clashTime, core);
                // his side of them, and how far to slide along it this frame, eased without a jump
                Vector3 their  = (actor == naruto) == narutoLeft ? across : -across;
                float want = Mathf.Clamp(Vector3.Dot(core - their * ballReach * clashScale - actor.Hand(), across), -0.8f * clashScale, 0.8f * clashScale);
                actor.step = Mathf.Lerp(actor.step, want, 1f - Mathf.Exp(-stepEase * Time.deltaTime));
                actor.model.transform.position += across * actor.step * near;
                actor.Follow(clashTime, core);
            }
        }

        /// <summary>The point where the two meet, set once to the average height of their shoulders, so the
        /// burst and the glow stand where the two are.</summary>
        private void LevelCore()
        {
            if (coreLevelled) return;
            coreLevelled = true;
            float height = 0f; int found = 0;
            foreach (AllavoValleyActor actor in new[] { naruto, sasuke })
            {
                float shoulders = actor != null ? actor.ShoulderHeight : -1f;
                if (shoulders > 0f) { height += shoulders; found++; }
            }
            if (found > 0) core = clashFeet + Vector3.up * (height / found);
            if (glow) glow.transform.position = core;
        }

        /// <summary>Try a thrust on one of the two on display; what happened, or that nobody is there.</summary>
        public string TryThrust(bool forNaruto, string state, float seconds, float holdAt, float growth, float scale)
        {
            AllavoValleyActor actor = forNaruto ? naruto : sasuke;
            return actor != null ? actor.TryThrust(state, seconds, holdAt, growth, scale)
                               : "nobody there";
        }

        /// <summary>Take the clash off: the two end it, and the next pair (or the same one) is on display again.</summary>
        private void EndClash(bool next)
        {
            clashTime = -1f;
            last = AllavoValleyActor.Moment.Perch;
            naruto?.End();
            sasuke?.End();
            waited = 0f;
            ShowPair(next ? AllavoValley.Next(pairs) : pair, true);
        }

        /// <summary>The clash's light: a glow while the two come together, a flickering flare while they hold
        /// fists, and the flash's fade after.</summary>
        private void UpdateLight(float dt)
        {
            if (!glow) return;
            float light = 0f;
            // the gathering, over the two while they come together
            if (clashTime >= 0.3f && clashTime < 1.95f) light = 0.6f * Mathf.Clamp01((clashTime - 0.3f) / 0.6f);
            // the hold, rising to the burst and flickering
            else if (clashTime >= 1.95f && clashTime < 3.5f) light = Mathf.Lerp(1.5f, 3.5f, (clashTime - 1.95f) / 1.55f) * (0.75f + 0.25f * Mathf.PerlinNoise(Time.time * 18f, 0.3f));
            // and the flash's fade
            flash = Mathf.MoveTowards(flash, 0f, dt * 2.2f);
            light += flash * 12f;
            Color yours = naruto != null ? naruto.glow : Color.white, theirs = sasuke != null ? sasuke.glow : Color.white;
            glow.color = Color.Lerp(Color.Lerp(yours, theirs, 0.5f), Color.white, 0.35f);
            glow.intensity = light;
            glow.enabled = light > 0.01f;
            // the gathering over the two fists, otherwise over the meeting place
            if (clashTime >= 0.3f && clashTime < 1.95f && naruto != null && sasuke != null)
                glow.transform.position = (naruto.Hand() + sasuke.Hand()) * 0.5f;
            else
                glow.transform.position = core;
        }
    }
}
