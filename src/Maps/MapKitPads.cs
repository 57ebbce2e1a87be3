/*
 * Adds jump pads to custom maps. A driver component polls MapManager each frame and, when the
 * current map changes, asks MapKitPads.TryAttach to check the map's pad spec against its object
 * ids and spawn a pads object in that map's scene. That object waits until its third Update, then
 * resolves each pad's platform and builds a cap sprite for it. From then on, LateUpdate keeps the
 * caps on their platforms, and FixedUpdate launches local players who stand on a pad, holds their
 * jumps at zero while they rise, and mutes input during an aimed launch. For remote players, the
 * pads only play the squash. A failure or destruction gives back held jumps, and destruction also
 * releases the shared textures.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandverseCards.Maps
{
    /// <summary>Notices map switches and hands the fresh Map to the pad driver.</summary>
    internal sealed class MapKitPadDriver : MonoBehaviour
    {
        /// <summary>
        /// Starts as null, so a null current map at startup is not treated as a change; a new
        /// non-null map triggers one TryAttach.
        /// </summary>
        private Map lastMap;
        /// <summary>
        /// Keeps the catch block below to a single log entry however often Update throws.
        /// </summary>
        private bool warned;

        private void Update()
        {
            try
            {
                var mm = MapManager.instance;
                var m = (mm != null && mm.currentMap != null) ? mm.currentMap.Map : null;
                // Equal references mean nothing changed, so TryAttach runs once per map instance.
                if (m == lastMap) return;
                lastMap = m;
                if (m != null) MapKitPads.TryAttach(m);
            }
            catch (Exception e)
            {
                if (!warned) MapKit.Log?.LogWarning("[MAPS] jump pad driver: " + e);   // warn once
                warned = true;
            }
        }
    }

    /// <summary>Per-map jump pads: picks the map's Pads spec, then builds, launches, refills, mirrors and tears down.</summary>
    internal sealed class MapKitPads : MonoBehaviour
    {
        // Rise to launch speed, 4 to 24 in 0.5 steps.
        internal static readonly float[] PadSpeedTable = {
            65.08f, 72.75f, 80.40f, 88.00f, 95.55f, 103.10f, 110.60f, 118.06f, 125.51f, 132.97f,
            140.37f, 147.75f, 155.13f, 162.51f, 169.88f, 177.21f, 184.52f, 191.83f, 199.14f, 206.45f,
            213.76f, 221.03f, 228.28f, 235.54f, 242.79f, 250.05f, 257.31f, 264.56f, 271.80f, 279.01f,
            286.21f, 293.42f, 300.63f, 307.84f, 315.05f, 322.25f, 329.46f, 336.66f, 343.83f, 351.00f, 358.16f };
        /// <summary>
        /// Table entry k holds the launch speed for a rise of 4 + 0.5k; the 41 entries cover rises
        /// 4 to 24.
        /// </summary>
        internal const float PadTableFirst = 4f, PadTableStep = 0.5f;
        /// <summary>
        /// EdgeSlack widens the pad sideways and floors the body radius. FeetLow and FeetBand bound
        /// the height of a body's centre above the pad top. RisingSpeed is the speed along the
        /// pad's normal above which no launch happens.
        /// </summary>
        private const float EdgeSlack = 0.3f, FeetLow = 0.5f, FeetBand = 0.6f, RisingSpeed = 12f;
        /// <summary>
        /// Cooldown separates two launches of one player. RefillAfter caps how long jumps stay
        /// held. ContactBand replaces FeetBand for airborne bodies on rotated pads. LockLanded is
        /// the grace period after an aimed launch before landing frees the input.
        /// </summary>
        private const float Cooldown = 0.35f, RefillAfter = 1.2f, ContactBand = 0.15f, LockLanded = 0.1f;
        private const float SquashTime = 0.45f, SquashDepth = 0.42f, CapZ = -52f;
        private const int CapOrder = 2;
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        /// <summary>
        /// The fields are read by reflection, whatever their access. A null result means the field
        /// is absent; with Velocity null, pads are drawn but LaunchLocal never launches.
        /// </summary>
        private static readonly FieldInfo Velocity = typeof(PlayerVelocity).GetField("velocity", AnyInstance);
        private static readonly FieldInfo Simulated = typeof(PlayerVelocity).GetField("simulated", AnyInstance);
        private static readonly FieldInfo Kinematic = typeof(PlayerVelocity).GetField("isKinematic", AnyInstance);
        /// <summary>
        /// These three are static, so they span every pads instance: the active-pads info line and
        /// the missing-velocity warning are each logged once per process.
        /// </summary>
        private static bool loggedActive;
        private static bool warnedVelocity;
        /// <summary>
        /// The shared fallback strip sprite is kept outside the sprites list, so OnDestroy never
        /// destroys it.
        /// </summary>
        private static Sprite strip;

        /// <summary>Launch speed for a pad whose rise is measured, with its logged launch speed as fallback.</summary>
        internal static float SpeedFor(float rise, float fallback)
        {
            // The negated test also sends NaN to the fallback.
            if (!(rise > 0f)) return fallback;
            // Worked example: a rise of 11 gives i = 14, so the result is table[14] = 169.88. A
            // rise of 4.25 gives i = 0.5, halfway between 65.08 and 72.75, which is 68.915.
            float i = (rise - PadTableFirst) / PadTableStep;
            // Rises below 4 or above 24 fall outside the table and use the fallback speed.
            if (i < 0f || i > PadSpeedTable.Length - 1) return fallback;
            // Capping lo at Length - 2 lets a rise of exactly 24 (i = 40) use lo = 39 with weight
            // 1, returning table[40] without reading past the end.
            int lo = Mathf.Min(PadSpeedTable.Length - 2, Mathf.FloorToInt(i));
            return Mathf.Lerp(PadSpeedTable[lo], PadSpeedTable[lo + 1], i - lo);
        }

        /// <summary>Attaches this map's pads, if the map declares any and its objects line up.</summary>
        internal static void TryAttach(Map map)
        {
            var spec = MapKit.FindPads(MapKitBridge.CurrentCustomMapId(out var ids));
            if (spec == null) return;
            // A null id list always turns pads off. An ObjectCount of 0 skips the count check, so
            // piece indexes are only checked later in Build.
            if (ids == null || (spec.ObjectCount > 0 && ids.Length != spec.ObjectCount))
            {
                MapKit.Log?.LogWarning(string.Format("[MAPS] '{0}': map has {1} objects, the jump pads expect {2}; pads off",
                    spec.Name, ids != null ? ids.Length : 0, spec.ObjectCount));
                return;
            }
            var go = new GameObject("dalvovik-mappads-" + spec.Key);
            var scene = map.gameObject.scene;
            // Moving the object into the map's scene ties its lifetime to that scene. If the scene
            // isn't loaded, it stays where it was created and relies on Update's null map check to
            // remove itself.
            if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(go, scene);
            // Init runs right after AddComponent, before the component's first Update, so spec,
            // ids and objs are set when Update reads them.
            go.AddComponent<MapKitPads>().Init(spec, ids, map);
        }

        // --- instance state ---
        private readonly List<Pad> pads = new List<Pad>();
        private readonly List<Sprite> sprites = new List<Sprite>();
        /// <summary>
        /// Last launch time per playerID, checked against Cooldown.
        /// </summary>
        private readonly Dictionary<int, float> launchedAt = new Dictionary<int, float>();
        /// <summary>
        /// Bodies launched and still rising, with their launch time; Refill holds their jumps at
        /// zero until they stop rising.
        /// </summary>
        private readonly Dictionary<CharacterData, float> rising = new Dictionary<CharacterData, float>();
        /// <summary>
        /// landed and freed are scratch lists, so entries can be removed from rising and locked
        /// after iterating them.
        /// </summary>
        private readonly List<CharacterData> landed = new List<CharacterData>();
        /// <summary>
        /// Input locks per body: x is the lock start and y the lock end, both in Time.time.
        /// </summary>
        private readonly Dictionary<CharacterData, Vector2> locked = new Dictionary<CharacterData, Vector2>();
        private readonly List<CharacterData> freed = new List<CharacterData>();
        private MapKitMap spec;
        private Map map;
        private Transform container;
        private string[] ids;
        /// <summary>
        /// Parallel to ids; FindInstances fills it in Build, and a pad's Piece indexes both arrays.
        /// </summary>
        private GameObject[] objs;
        private int frames;
        private bool built, failed, acquired;

        internal void Init(MapKitMap s, string[] objectIds, Map owner)
        {
            spec = s;
            ids = objectIds;
            objs = new GameObject[objectIds.Length];
            map = owner;
            container = owner != null ? owner.transform : null;
        }

        private void Update()
        {
            // Once failed is set, it stays set, and the component idles until destroyed.
            if (failed || spec == null) return;
            // A destroyed map means the pads are stale; destroying the component runs OnDestroy,
            // which gives back jumps and textures.
            if (map == null) { Destroy(gameObject); return; }
            try
            {
                if (!built)
                {
                    // Build runs on the third Update call, and returning here means WatchRemote
                    // starts the frame after.
                    if (++frames >= 3) Build();
                    return;
                }
                WatchRemote();
            }
            catch (Exception e) { Fail("update", e); }
        }

        private void LateUpdate()
        {
            if (!built || failed) return;
            try
            {
                // LateUpdate runs after every Update, so caps follow platforms moved earlier in
                // the frame. Hush repeats here to zero any input set since the last physics step.
                foreach (var pad in pads) Place(pad);
                Hush();
            }
            catch (Exception e) { Fail("draw", e); }
        }

        private void FixedUpdate()
        {
            if (!built || failed || map == null) return;
            try
            {
                // Refill and Hush run even when the map isn't live, so held jumps and locks still
                // clear. Only launching needs Live. Refill runs before LaunchLocal, so a body
                // launched in this step is first checked in the next.
                Refill();
                Hush();
                if (Live()) LaunchLocal();
            }
            catch (Exception e) { Fail("launch", e); }
        }

        private void OnDestroy()
        {
            // Gives back jumps before the rising table goes away, so no player is left with zero
            // jumps.
            RestoreJumps();
            locked.Clear();
            foreach (var s in sprites) if (s != null) Destroy(s);
            sprites.Clear();
            // The acquired flag pairs this Release with the single Acquire in Build.
            if (acquired && spec != null) MapKitTextures.Release(spec.Key);
            acquired = false;
        }

        /// <summary>
        /// Stops every loop, gives back held jumps, drops input locks and hides the caps. Textures
        /// stay acquired until OnDestroy.
        /// </summary>
        private void Fail(string what, Exception e)
        {
            failed = true;
            RestoreJumps();
            locked.Clear();
            MapKit.Log?.LogWarning(string.Format("[MAPS] jump pads on '{0}' stopped ({1}): {2}", spec?.Name, what, e));
            foreach (var pad in pads)
                if (pad.Cap != null) pad.Cap.gameObject.SetActive(false);
        }

        private bool Live()
        {
            var mm = MapManager.instance;
            // True only once the map has been entered and is still the one MapManager holds as
            // current.
            return map != null && map.hasEntered && mm != null && mm.currentMap != null && mm.currentMap.Map == map;
        }

        private void Build()
        {
            // Setting built first means an exception later in Build is not retried; the caller's
            // catch turns it into Fail.
            built = true;
            MapKitTextures.Acquire(spec.Key);
            acquired = true;
            MapKitBridge.FindInstances(container, ids, objs);
            foreach (var p in spec.Pads)
            {
                // A pad needs a Piece index valid for both objs and spec.Pieces and a resolved
                // object; anything else is logged and skipped, and the other pads still build.
                if (p == null || p.Piece < 0 || p.Piece >= objs.Length || p.Piece >= spec.Pieces.Length || objs[p.Piece] == null)
                {
                    MapKit.Log?.LogWarning(string.Format("[MAPS] '{0}': jump pad {1} not found; skipped", spec.Name, p != null ? p.Piece : -1));
                    continue;
                }
                var pad = new Pad
                {
                    Spec = p,
                    Obj = objs[p.Piece],
                    Speed = SpeedFor(p.Rise, p.Speed),
                    Aimed = p.Aimed,
                    Rotated = Mathf.Abs(spec.Pieces[p.Piece].Rot) > 0.01f,
                    Vel = new Vector2(p.Vx, p.Vy),
                    Lock = Mathf.Max(0f, p.Lock),
                };
                MakeCap(pad);
                pads.Add(pad);
            }
            // Logs details of the first pad only, once per process, whichever map is loaded first.
            if (pads.Count > 0 && !loggedActive)
            {
                loggedActive = true;
                var first = pads[0];
                int aimed = 0, rot = 0;
                foreach (var p in pads) { if (p.Aimed) aimed++; if (p.Rotated) rot++; }
                MapKit.Log?.LogInfo(string.Format(
                    "[MAPS] jump pads active on '{0}' ({1} pads, rise {2:0.#}, launch {3:0.#} (generated {4:0.#}), aimed {5}, on slopes {6}, {7})",
                    spec.Name, pads.Count, first.Spec.Rise, first.Speed, first.Spec.Speed, aimed, rot, MapKit.ModName));
            }
            if (Velocity == null && !warnedVelocity)
            {
                warnedVelocity = true;
                MapKit.Log?.LogWarning("[MAPS] jump pads can't launch: PlayerVelocity.velocity not found (pads only shown)");
            }
        }

        private void MakeCap(Pad pad)
        {
            var piece = spec.Pieces[pad.Spec.Piece];
            // Width is floored at LockLanded's value of 0.1, so the ppu division below can't
            // divide by zero.
            float w = Mathf.Max(LockLanded, piece.W);
            var go = new GameObject("dalvovik-pad-" + pad.Spec.Piece);
            // Setting an undefined tag throws; the cap then keeps its default tag.
            try { go.tag = "NoMask"; } catch { }
            // The local position stays untouched here; Place sets the world position every frame.
            go.transform.SetParent(transform, false);
            var sr = go.AddComponent<SpriteRenderer>();
            var tex = string.IsNullOrEmpty(pad.Spec.File) ? null : MapKitTextures.Get(spec.Key, pad.Spec.File);
            if (tex != null)
            {
                // The file sets the look, the footprint sets the size.
                float ppu = tex.width / w;
                var s = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0f), ppu, 0, SpriteMeshType.FullRect);
                s.name = tex.name;
                sprites.Add(s);
                sr.sprite = s;
                sr.color = Color.white;                                  // the file carries its own colour
                // Continuing the example: a 40 px tall texture gives h = 0.4. A spec CapH of 0.3,
                // capped at the piece height, scales y by 0.75. With no CapH, the natural height
                // stays at scale 1.
                float h = tex.height / ppu;
                pad.CapH = pad.Spec.CapH > 0.01f ? Mathf.Min(pad.Spec.CapH, piece.H) : h;
                pad.CapScale = new Vector3(1f, pad.CapH / Mathf.Max(0.01f, h), 1f);
            }
            else
            {
                // The strip is 4 px at 4 ppu, one unit square, so scaling by w and CapH gives the
                // footprint directly. CapH is at most 0.16 and at most the piece height.
                sr.sprite = Strip();                                     // flat rectangle with a flat top
                sr.color = spec.PadColor;                                // and the colour that rectangle is drawn in
                pad.CapH = Mathf.Min(0.16f, piece.H);
                pad.CapScale = new Vector3(w, pad.CapH, 1f);
            }
            sr.sortingLayerID = SortingLayer.NameToID("MapParticle");
            sr.sortingOrder = CapOrder;                                   // above the platform's own visuals
            sr.maskInteraction = SpriteMaskInteraction.None;
            pad.Cap = go.transform;
            // Places the cap at once, so it doesn't show at the origin until the next LateUpdate.
            Place(pad);
        }

        // --- per pad positioning ---

        private void Place(Pad pad)
        {
            if (pad.Cap == null) return;
            var obj = pad.Obj;
            bool show = obj != null && obj.activeInHierarchy;
            // The cap hides while its platform is inactive, and reappears with it.
            if (pad.Cap.gameObject.activeSelf != show) pad.Cap.gameObject.SetActive(show);
            if (!show) return;
            Vector3 n = obj.transform.position;
            Vector3 sc = obj.transform.lossyScale;
            if (pad.Rotated)
            {
                var rot = Quaternion.Euler(0f, 0f, obj.transform.eulerAngles.z);
                // Offsets from the object's centre along its rotated up axis by half its scaled
                // height minus CapH. With the bottom pivot, the cap's top then lies on the
                // platform's top face.
                var tip = n + rot * new Vector3(0f, Mathf.Abs(sc.y) * 0.5f - pad.CapH, 0f);
                pad.Cap.position = new Vector3(tip.x, tip.y, CapZ);
                pad.Cap.rotation = rot;
            }
            else
            {
                float topY = n.y + Mathf.Abs(sc.y) * 0.5f;
                pad.Cap.position = new Vector3(n.x, topY - pad.CapH, CapZ);
                pad.Cap.rotation = Quaternion.identity;
            }
            // Worked example: at t = 0 the factor is 1 - 0.42 = 0.58 of full height, and it eases
            // back toward 1 over 0.45 s. Outside t in [0, 1) it is exactly 1, and the default
            // SquashAt of -100 keeps idle caps flat.
            float t = (Time.time - pad.SquashAt) / SquashTime;
            float squash = (t >= 0f && t < 1f)
                ? 1f - SquashDepth * Mathf.Exp(-5f * t) * Mathf.Cos(9.424778f * t)  // flatten, then spring back
                : 1f;
            pad.Cap.localScale = new Vector3(pad.CapScale.x, pad.CapScale.y * squash, 1f);
        }

        private static bool IsLocal(CharacterData d)
        {
            // A character without a PhotonView counts as local.
            return d != null && (d.view == null || d.view.IsMine);
        }

        private static float Radius(CharacterData d)
        {
            if (d.mainCol != null && d.mainCol.enabled) return Mathf.Max(EdgeSlack, d.mainCol.bounds.extents.y);
            // With no enabled collider, the radius falls back to 0.636 times the vertical scale
            // divided by RefillAfter's 1.2; a scale of 1 gives 0.53.
            return 0.636f * Mathf.Abs(d.transform.lossyScale.y) / RefillAfter;
        }

        /// <summary>Local overlap test in the pad's own frame: vertical pads use the foot band, rotated pads a proper touch band.</summary>
        private static bool OnTop(Pad pad, Vector3 c, float r, bool grounded)
        {
            var obj = pad.Obj;
            if (obj == null || !obj.activeInHierarchy) return false;
            Vector3 n = obj.transform.position;
            Vector3 sc = obj.transform.lossyScale;
            if (!pad.Rotated)
            {
                // Vertical pads take only grounded bodies.
                if (!grounded) return false;
                if (Mathf.Abs(c.x - n.x) > Mathf.Abs(sc.x) * 0.5f + EdgeSlack) return false;
                float drop = c.y - (n.y + Mathf.Abs(sc.y) * 0.5f);
                // Worked example: r = 0.5 accepts a centre between 0.25 and 1.1 above the pad top.
                return drop >= r * FeetLow && drop <= r + FeetBand;
            }
            var q = Quaternion.Euler(0f, 0f, obj.transform.eulerAngles.z);
            // Rotating the offset back by the pad's angle puts the test in the pad's frame, where
            // its top face is at +half height.
            var l = Quaternion.Inverse(q) * (c - n);
            if (Mathf.Abs(l.x) > Mathf.Abs(sc.x) * 0.5f + EdgeSlack) return false;
            float overTop = l.y - Mathf.Abs(sc.y) * 0.5f;
            // Airborne bodies get the narrower ContactBand: with r = 0.5, between 0.25 and 0.65
            // over the top.
            return overTop >= r * FeetLow && overTop <= r + (grounded ? FeetBand : ContactBand);
        }

        /// <summary>Up for a vertical pad, the cap's outward way for a rotated one.</summary>
        private static Vector2 Normal(Pad pad)
        {
            if (!pad.Rotated || pad.Obj == null) return Vector2.up;
            return (Vector2)(Quaternion.Euler(0f, 0f, pad.Obj.transform.eulerAngles.z) * Vector3.up);
        }

        /// <summary>Only a simulated, non-kinematic body can be launched.</summary>
        private static bool Movable(PlayerVelocity pv)
        {
            try
            {
                // A missing field skips its check, and a failed read or cast is swallowed, so the
                // body counts as movable.
                if (Simulated != null && !(bool)Simulated.GetValue(pv)) return false;
                if (Kinematic != null && (bool)Kinematic.GetValue(pv)) return false;
            }
            catch (Exception) { }
            return true;
        }

        // --- launching ---

        private void LaunchLocal()
        {
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null || Velocity == null || pads.Count == 0) return;
            float now = Time.time;
            foreach (var pl in pm.players)
            {
                if (pl == null) continue;
                var d = pl.data;
                // Only local, living, playing characters launch here; remote ones are only watched
                // in WatchRemote.
                if (d == null || d.dead || !d.isPlaying || d.playerVel == null || !IsLocal(d)) continue;
                float at;
                if (launchedAt.TryGetValue(pl.playerID, out at) && now - at < Cooldown) continue;
                Vector3 c = pl.transform.position;
                float r = Radius(d);
                bool grounded = d.isGrounded;
                foreach (var pad in pads)
                {
                    // The first pad that matches decides the outcome. Every path out of a matching
                    // pad breaks, so a player is tested for launch at most once per physics step.
                    if (!OnTop(pad, c, r, grounded)) continue;
                    if (!Movable(d.playerVel)) break;                    // a static body must not be reset on contact
                    Vector2 cur = (Vector2)Velocity.GetValue(d.playerVel);
                    // Not while already rising fast along the pad's normal.
                    if (Vector2.Dot(cur, Normal(pad)) > RisingSpeed) break;
                    if (pad.Aimed)
                    {
                        // An aimed pad replaces the whole velocity with its vector and, if it has
                        // a lock, zeroes input from now until now + Lock.
                        Velocity.SetValue(d.playerVel, pad.Vel);
                        if (pad.Lock > 0f) locked[d] = new Vector2(now, now + pad.Lock);
                        if (d.input != null) d.input.direction = Vector3.zero;
                    }
                    else Velocity.SetValue(d.playerVel, new Vector2(cur.x, pad.Speed));
                    // Marks the body airborne with no jumps left, so it can't jump again
                    // mid-launch; Refill later gives the jumps back.
                    d.sinceJump = 0f;
                    d.sinceGrounded = 0f;
                    d.isGrounded = false;
                    d.isWallGrab = false;
                    d.currentJumps = 0;
                    rising[d] = now;
                    launchedAt[pl.playerID] = now;
                    pad.SquashAt = Time.time;
                    break;
                }
            }
        }

        /// <summary>Jumps given back once the rise has ended; held at zero until then.</summary>
        private void Refill()
        {
            if (rising.Count == 0) return;
            float now = Time.time;
            landed.Clear();
            foreach (var kv in rising)
            {
                var d = kv.Key;
                // A character or velocity that is gone is dropped without touching its jumps.
                if (d == null || d.playerVel == null) landed.Add(d);
                else
                {
                    var v = Velocity != null ? (Vector2)Velocity.GetValue(d.playerVel) : Vector2.zero;
                    // The rise counts as over when the body dies, stops moving upward in world y,
                    // or passes RefillAfter. Max keeps any jumps granted elsewhere in the
                    // meantime.
                    if (d.dead || v.y <= 0f || now - kv.Value > RefillAfter)
                    {
                        d.currentJumps = Mathf.Max(d.currentJumps, d.jumps);
                        landed.Add(d);
                    }
                    else d.currentJumps = 0;
                }
            }
            // Removing after the loop avoids changing the dictionary while iterating it.
            foreach (var d in landed) rising.Remove(d);
            landed.Clear();
        }

        /// <summary>Zeroes a locked body's input until the lock runs out or the body lands.</summary>
        private void Hush()
        {
            if (locked.Count == 0) return;
            float now = Time.time;
            freed.Clear();
            foreach (var kv in locked)
            {
                var d = kv.Key;
                // A lock ends on death, missing input, its end time, or landing once LockLanded
                // has passed since the launch.
                if (d == null || d.dead || d.input == null || now >= kv.Value.y ||
                    (d.isGrounded && now - kv.Value.x > LockLanded))
                {
                    freed.Add(d);
                    continue;
                }
                d.input.direction = Vector3.zero;                        // zeroes the look and the side moves
            }
            foreach (var d in freed) locked.Remove(d);
            freed.Clear();
        }

        /// <summary>Gives back the jumps of every body still rising.</summary>
        private void RestoreJumps()
        {
            // Gives every tracked body at least its full jumps, then forgets them all.
            foreach (var kv in rising)
                if (kv.Key != null) kv.Key.currentJumps = Mathf.Max(kv.Key.currentJumps, kv.Key.jumps);
            rising.Clear();
        }

        /// <summary>Mirrors pads onto characters with no local owner: standing shows on their screen, and the launch is theirs to run.</summary>
        private void WatchRemote()
        {
            if (!Live()) return;
            var pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (var pad in pads)
            {
                foreach (var pl in pm.players)
                {
                    if (pl == null || pl.data == null || IsLocal(pl.data)) continue;
                    // Remote bodies are tested as grounded, so vertical pads also respond to them.
                    bool on = !pl.data.dead && OnTop(pad, pl.transform.position, Radius(pl.data), true);
                    if (!on)
                    {
                        pad.Inside.Remove(pl.playerID);
                        continue;
                    }
                    // HashSet.Add returns true only on arrival, so each stay squashes once;
                    // leaving the pad clears the entry for the next arrival.
                    if (pad.Inside.Add(pl.playerID))
                        pad.SquashAt = Time.time;
                }
            }
        }

        // --- graphics ---

        private static Sprite Strip()
        {
            if (strip != null) return strip;
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "dalvovik-pad-strip" };
            var px = new Color32[16];
            // The pixels are all white, so the SpriteRenderer colour alone sets the strip's
            // colour.
            for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
            tex.SetPixels32(px);
            // Passing true makes the texture non-readable once uploaded, which frees its CPU copy;
            // the pixels are never read again.
            tex.Apply(false, true);
            strip = Sprite.Create(tex, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0f), 4f);
            strip.name = "dalvovik-pad-strip";
            return strip;
        }

        /// <summary>
        /// Runtime state for one pad: its spec, resolved platform, launch values, cap transform and
        /// sizing, last squash time, and the remote players standing on it.
        /// </summary>
        private sealed class Pad
        {
            public MapKitPad Spec;
            public float Speed, Lock;
            public bool Aimed, Rotated;
            public Vector2 Vel;
            public GameObject Obj;
            public Transform Cap;
            public float CapH;
            public Vector3 CapScale = Vector3.one;
            public float SquashAt = -100f;
            public readonly HashSet<int> Inside = new HashSet<int>();
        }
    }
}
