/*
 * Breakable map pieces for the custom map currently loaded. TryAttach adds a helper object when
 * the map has a break spec whose object count matches. Update waits a few frames, then Build links
 * each break entry to its map object and tags it with a MapKitBreakable that carries the slot
 * index. Damage for a slot goes through OnDamage into Add, which sums it, picks a crack stage and
 * calls Break once hp is reached; Flush and the two RPC handlers keep other clients in step. The
 * static Active instance is what the RPC handlers reach, and BrokenObjects holds instance IDs so
 * other code can ask IsBroken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace StandverseCards.Maps;

// Breakable pieces of a custom map: damage is summed per piece, crack sprites show the stage,
// and a piece that reaches its hp is switched off and crumbles into debris. Pieces with a regrow
// time come back once no player stands inside them. Online, damage and breaks are sent to the
// other machines.
sealed class MapKitBreaks : MonoBehaviour
{
    /// <summary>
    /// Flush runs at most once per this interval, so all local hits on a piece within 0.1 s go out
    /// as one summed damage message.
    /// </summary>
    const float FlushEvery = 0.10f;
    /// <summary>
    /// PlaceCrack divides the time since the last hit by this to get a 0..1 shake progress.
    /// </summary>
    const float ShakeTime = 0.160f;
    /// <summary>
    /// Besides the shake size, this value also caps the per-frame step in StepChunks and is the
    /// smallest width MakeCrack divides by.
    /// </summary>
    const float ShakeAmp = 0.050f;
    const float CrackZ = -52f;
    const float DebrisZ = -2f;
    const int CrackOrder = 2;     // inside "MapParticle"
    const int DebrisOrder = -5;   // inside "Default"
    /// <summary>
    /// Caps a single hit or received amount; an infinite damage vector still adds at most this
    /// much.
    /// </summary>
    const float MaxDamage = 1000000f;

    /// <summary>
    /// Static, so the "breakables active" line is logged once per process rather than once per map.
    /// </summary>
    static bool loggedActive;
    static Sprite white;
    /// <summary>
    /// Set by TryAttach and read by the static RPC handlers and DebugState; OnDestroy clears it
    /// only if it still points at the instance being destroyed.
    /// </summary>
    internal static MapKitBreaks Active;

    /// <summary>
    /// Fractions of Hp where the crack moves to stage 1 and stage 2; with Hp 100, damage 40 gives
    /// stage 1 and damage 70 gives stage 2.
    /// </summary>
    internal static readonly float[] Stages = { 0.34f, 0.67f };
    /// <summary>
    /// Seconds after a local break at which the break message is sent again, so a client that
    /// missed the first message still removes the piece.
    /// </summary>
    static readonly float[] Resend = { 0.5f, 1.5f };
    /// <summary>
    /// Shared by all instances; SetPieceOn adds and removes IDs, and OnDestroy removes this
    /// instance's IDs.
    /// </summary>
    static readonly HashSet<int> BrokenObjects = new HashSet<int>();

    readonly List<Piece> pieces = new List<Piece>();
    readonly List<Chunk> chunks = new List<Chunk>();
    readonly List<Sprite> sprites = new List<Sprite>();
    MapKitMap spec;
    Map map;
    Transform container;
    string[] ids;
    /// <summary>
    /// Indexed like ids and filled by FindInstances in Build; entries stay null for objects that
    /// were not found.
    /// </summary>
    GameObject[] objs;
    int frames;
    float nextFlush;
    bool built, failed, acquired;

    sealed class Piece
    {
        public MapKitBreakSpec Spec;
        public MapKitPiece Data;
        public GameObject Obj;
        /// <summary>
        /// Damage is the running total, Pending is local damage not yet sent, and BrokenAt starts
        /// the regrow timer.
        /// </summary>
        public float Damage, Pending, BrokenAt;
        public bool Broken;
        public Vector2 LastHit;
        public SpriteRenderer Crack;
        /// <summary>
        /// Far in the past, so PlaceCrack's progress is well above 1 and nothing shakes before the
        /// first hit.
        /// </summary>
        public float ShakeAt = -100f;
        /// <summary>
        /// Starts at -1 so the first SetStage call to a visible stage is not skipped as unchanged.
        /// </summary>
        public int Stage = -1;
        /// <summary>
        /// These lists keep only the components this code switched off, so a regrow re-enables
        /// those and leaves components that were already disabled alone.
        /// </summary>
        public readonly List<Behaviour> OffBehaviours = new List<Behaviour>();
        public readonly List<Renderer> OffRenderers = new List<Renderer>();
        public readonly List<Collider2D> OffColliders = new List<Collider2D>();
        public readonly List<float> ResendAt = new List<float>();
        /// <summary>
        /// A slot stays null when its texture is missing; SetStage then hides the crack for that
        /// stage.
        /// </summary>
        public readonly Sprite[] StageSprites = new Sprite[3];
    }

    sealed class Chunk
    {
        public Transform T;
        public SpriteRenderer R;
        public Vector2 V;
        public float Spin, Born, Life;
        public Color Col;
    }

    /// <summary>
    /// Offline mode and being outside a room both count as not networked; in those cases nothing is
    /// queued or sent.
    /// </summary>
    static bool Networked => !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom;

    // One entry per piece: piece:damage/hp:broken.
    internal static string DebugState
    {
        get
        {
            var a = Active;
            if (a == null || a.pieces.Count == 0) return "";
            // Example output: "3:40/100:-;5:100/100:B". The string is empty when there is no
            // active instance or no pieces.
            var sb = new System.Text.StringBuilder();
            foreach (var p in a.pieces)
            {
                if (sb.Length > 0) sb.Append(';');
                sb.Append(p.Spec.Piece).Append(':')
                  .Append(Mathf.RoundToInt(p.Damage)).Append('/').Append(Mathf.RoundToInt(p.Spec.Hp))
                  .Append(':').Append(p.Broken ? 'B' : '-');
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// The count check skips the hash lookup while nothing is broken.
    /// </summary>
    internal static bool IsBroken(GameObject o) =>
        o != null && BrokenObjects.Count > 0 && BrokenObjects.Contains(o.GetInstanceID());
    /// <summary>
    /// Map keys whose first break has been logged, so the break line is written once per key.
    /// </summary>
    static readonly HashSet<string> LoggedBreak = new HashSet<string>();

    // ----- Attach ----------------------------------------------------------------------------
    internal static void TryAttach(Map map)
    {
        // CurrentCustomMapId also returns the map's object ID list; FindBreaks gives null for maps
        // without breakables.
        var spec = MapKit.FindBreaks(MapKitBridge.CurrentCustomMapId(out var ids));
        if (spec == null) return;
        // An ObjectCount of 0 turns off the length check; otherwise a mismatch would leave piece
        // indices pointing at the wrong objects.
        if (ids == null || (spec.ObjectCount > 0 && ids.Length != spec.ObjectCount))
        {
            MapKit.Log?.LogWarning($"[MAPS] '{spec.Name}': map has {ids?.Length ?? 0} objects, the breakables expect {spec.ObjectCount}; breakables off");
            return;
        }
        var go = new GameObject("dalvovik-mapbreaks-" + spec.Key);
        var scene = map.gameObject.scene;
        // Moving the helper into the map's scene ties its lifetime to that scene; Update also
        // destroys it once the map object is gone.
        if (scene.IsValid() && scene.isLoaded) SceneManager.MoveGameObjectToScene(go, scene);
        var a = go.AddComponent<MapKitBreaks>();
        a.spec = spec;
        a.ids = ids;
        a.objs = new GameObject[ids.Length];
        a.map = map;
        a.container = map.transform;
        Active = a;
    }

    void Update()
    {
        if (failed || spec == null) return;
        if (map == null) { Destroy(gameObject); return; }   // the map is gone
        try
        {
            // Build runs on the third Update call, and until it has run nothing else in Update
            // executes.
            if (!built) { if (++frames >= 3) Build(); return; }
            var now = Time.time;
            // Sending damage and regrowing run only while this map is entered and current;
            // ResendBreak checks Live itself before sending.
            bool live = Live();
            if (live) Flush(now);
            foreach (var p in pieces)
            {
                if (p.Broken && live) TryRegrow(p, now);
                ResendBreak(p, now);
            }
        }
        catch (Exception ex) { Fail("update", ex); }
    }

    /// <summary>
    /// Running in LateUpdate places cracks after the pieces have moved in this frame's Update
    /// calls.
    /// </summary>
    void LateUpdate()
    {
        if (!built || failed) return;
        try
        {
            foreach (var p in pieces) PlaceCrack(p);
            StepChunks(Time.deltaTime);
        }
        catch (Exception ex) { Fail("draw", ex); }
    }

    /// <summary>
    /// Removes this instance's IDs so IsBroken stops reporting them, destroys debris and any
    /// sprites created here, and releases textures if Build acquired them.
    /// </summary>
    void OnDestroy()
    {
        if (Active == this) Active = null;
        foreach (var p in pieces)
            if (p.Obj != null) BrokenObjects.Remove(p.Obj.GetInstanceID());
        foreach (var c in chunks)
            if (c.T != null) Destroy(c.T.gameObject);
        chunks.Clear();
        foreach (var s in sprites)
            if (s != null) Destroy(s);
        sprites.Clear();
        if (acquired && spec != null) MapKitTextures.Release(spec.Key);
        acquired = false;
    }

    /// <summary>
    /// Any exception stops the instance for good: cracks are hidden, but pieces already broken stay
    /// switched off.
    /// </summary>
    void Fail(string what, Exception e)
    {
        failed = true;
        MapKit.Log?.LogWarning($"[MAPS] breakables on '{spec?.Name}' stopped ({what}): {e}");
        foreach (var p in pieces) if (p.Crack != null) p.Crack.enabled = false;
    }

    bool Live()
    {
        var mm = MapManager.instance;
        return map != null && map.hasEntered && mm != null && mm.currentMap != null && mm.currentMap.Map == map;
    }

    // ----- Build -----------------------------------------------------------------------------
    void Build()
    {
        // Set first so Build runs once even if it throws partway through.
        built = true;
        MapKitTextures.Acquire(spec.Key);
        acquired = true;
        MapKitBridge.FindInstances(container, ids, objs);
        foreach (var b in spec.Breaks)
        {
            // Entries with an index outside objs or spec.Pieces, or whose object was not found,
            // are skipped. Slots stay contiguous because Slot is taken from pieces.Count.
            if (b == null || b.Piece < 0 || b.Piece >= objs.Length || b.Piece >= spec.Pieces.Length || objs[b.Piece] == null)
            {
                MapKit.Log?.LogWarning($"[MAPS] '{spec.Name}': breakable {b?.Piece ?? -1} not found; skipped");
                continue;
            }
            var p = new Piece { Spec = b, Data = spec.Pieces[b.Piece], Obj = objs[b.Piece] };
            var mb = p.Obj.GetComponent<MapKitBreakable>();
            if (mb == null) mb = p.Obj.AddComponent<MapKitBreakable>();
            mb.Owner = this;
            // The slot equals the index in pieces, and RPCs carry this index, so every client has
            // to build the same list in the same order.
            mb.Slot = pieces.Count;
            MakeCrack(p);
            pieces.Add(p);
            // Stage 0 shows the first crack sprite only when the spec sets Marks.
            SetStage(p, 0);
        }
        if (pieces.Count > 0 && !loggedActive)
        {
            loggedActive = true;
            MapKit.Log?.LogInfo($"[MAPS] breakables active on '{spec.Name}' ({pieces.Count} pieces, {MapKit.ModName})");
        }
    }

    // A hit is counted once: on the attacker's own machine, or on the host for a hit
    // without an attacker.
    static bool Counts(Player attacker)
    {
        // An attacker with a photon view counts only on the machine that owns the view, and an
        // attacker without a view counts wherever the hit lands. A hit without an attacker counts
        // offline, and online only on the master client.
        if (attacker != null && attacker.data != null)
            return attacker.data.view == null || attacker.data.view.IsMine;
        return !Networked || PhotonNetwork.IsMasterClient;
    }

    internal void OnDamage(int slot, Vector2 damage, Vector2 at, Player attacker)
    {
        try
        {
            if (failed || !built || slot < 0 || slot >= pieces.Count || !Live()) return;
            var p = pieces[slot];
            if (p.Broken || !Counts(attacker)) return;
            float amount = damage.magnitude;
            // A zero magnitude and a NaN are ignored; an infinite magnitude passes this check and
            // is capped below.
            if (!(amount > 0f) || float.IsNaN(amount)) return;
            p.LastHit = at;
            Add(p, Mathf.Min(amount, MaxDamage), true);
        }
        catch (Exception ex) { Fail("damage", ex); }
    }

    void Add(Piece p, float amount, bool local)
    {
        p.Damage += amount;
        p.ShakeAt = Time.time;
        // Only local damage is queued for the other machines.
        if (local && Networked) p.Pending += amount;
        // Received damage that pushes the total past hp also breaks the piece and announces the
        // break, since announce is true in both cases.
        if (p.Damage >= p.Spec.Hp) { Break(p, local ? "local" : "summed", true); return; }
        // With Hp 100 and Damage 50: 50 is below 67 but at least 34, so stage 1.
        SetStage(p, p.Damage >= p.Spec.Hp * Stages[1] ? 2 : p.Damage >= p.Spec.Hp * Stages[0] ? 1 : 0);
    }

    void Flush(float now)
    {
        if (now < nextFlush) return;
        // The timer advances even offline, so a flush happens no more often than every FlushEvery.
        nextFlush = now + FlushEvery;
        if (!Networked) return;
        for (int i = 0; i < pieces.Count; i++)
        {
            var p = pieces[i];
            if (p.Pending <= 0f) continue;
            float a = p.Pending;
            p.Pending = 0f;
            // Pending is cleared before the broken check, so damage on a piece that is already
            // broken is dropped and not sent.
            if (!p.Broken) NetworkingManager.RPC_Others(typeof(MapKitBreaks), nameof(MkBrkDamage),
                spec.Id, i, a, p.LastHit.x, p.LastHit.y);
        }
    }

    void Break(Piece p, string how, bool announce)
    {
        // Repeated breaks, whether local, summed or remote, do nothing after the first.
        if (p.Broken) return;
        p.Broken = true;
        p.BrokenAt = Time.time;
        p.Pending = 0f;
        SetPieceOn(p, false);
        Crumble(p);
        if (announce && Networked)
        {
            int i = pieces.IndexOf(p);
            NetworkingManager.RPC_Others(typeof(MapKitBreaks), nameof(MkBrkBreak),
                spec.Id, i, p.LastHit.x, p.LastHit.y);
            // Resend times are absolute, here the current time plus 0.5 s and plus 1.5 s;
            // ResendBreak takes them in order.
            p.ResendAt.Clear();
            foreach (var d in Resend) p.ResendAt.Add(Time.time + d);
        }
        if (LoggedBreak.Add(spec.Key))
            MapKit.Log?.LogInfo($"[MAPS] breakable {p.Spec.Piece} on '{spec.Name}' broke ({how}, {p.Damage:0} of {p.Spec.Hp:0} damage, {MapKit.ModName})");
    }

    void ResendBreak(Piece p, float now)
    {
        // Each call uses up at most one due time, and the time is used up even when not live, in
        // which case nothing is sent.
        if (p.ResendAt.Count == 0 || now < p.ResendAt[0]) return;
        p.ResendAt.RemoveAt(0);
        if (p.Broken && Networked && Live())
            NetworkingManager.RPC_Others(typeof(MapKitBreaks), nameof(MkBrkBreak),
                spec.Id, pieces.IndexOf(p), p.LastHit.x, p.LastHit.y);
    }

    bool Accepts(string mapId, int slot)
    {
        // A message whose map ID is not this spec's ID is dropped, so messages sent for an earlier
        // map are ignored.
        return built && !failed && spec != null && spec.Id == mapId
            && slot >= 0 && slot < pieces.Count && Live();
    }

    [UnboundRPC]
    static void MkBrkDamage(string mapId, int slot, float amount, float hx, float hy)
    {
        var a = Active;
        if (a == null || !a.Accepts(mapId, slot) || !(amount > 0f) || float.IsNaN(amount)) return;
        try
        {
            var p = a.pieces[slot];
            if (p.Broken) return;
            p.LastHit = new Vector2(hx, hy);
            // local false, so received damage is not queued to be sent again.
            a.Add(p, Mathf.Min(amount, MaxDamage), false);
        }
        catch (Exception ex) { a.Fail("damage message", ex); }
    }

    [UnboundRPC]
    static void MkBrkBreak(string mapId, int slot, float hx, float hy)
    {
        var a = Active;
        if (a == null || !a.Accepts(mapId, slot)) return;
        try
        {
            var p = a.pieces[slot];
            if (p.Broken) return;
            p.LastHit = new Vector2(hx, hy);
            // announce false, so a received break is not broadcast again.
            a.Break(p, "remote", false);
        }
        catch (Exception ex) { a.Fail("break message", ex); }
    }

    // ----- geometry --------------------------------------------------------------------------
    void SetPieceOn(Piece p, bool on)
    {
        if (p.Obj == null) return;
        int id = p.Obj.GetInstanceID();
        if (!on)
        {
            p.OffColliders.Clear(); p.OffRenderers.Clear(); p.OffBehaviours.Clear();
            // Only components that are enabled right now are switched off and recorded; inactive
            // children are included through the true argument.
            foreach (var c in p.Obj.GetComponentsInChildren<Collider2D>(true))
                if (c != null && c.enabled) { c.enabled = false; p.OffColliders.Add(c); }
            foreach (var r in p.Obj.GetComponentsInChildren<Renderer>(true))
                if (r != null && r.enabled) { r.enabled = false; p.OffRenderers.Add(r); }
            foreach (var b in p.Obj.GetComponentsInChildren<Behaviour>(true))
                if (b != null && b.enabled && b.GetType().Name == "SFPolygon")
                { b.enabled = false; p.OffBehaviours.Add(b); }
            BrokenObjects.Add(id);
            // Stage -1 hides the crack while the piece is broken.
            SetStage(p, -1);
            return;
        }
        foreach (var c in p.OffColliders) if (c != null) c.enabled = true;
        foreach (var r in p.OffRenderers) if (r != null) r.enabled = true;
        foreach (var b in p.OffBehaviours) if (b != null) b.enabled = true;
        p.OffColliders.Clear(); p.OffRenderers.Clear(); p.OffBehaviours.Clear();
        BrokenObjects.Remove(id);
    }

    void TryRegrow(Piece p, float now)
    {
        // A Regrow of 0 or less means the piece never comes back. With Regrow 5 and a break at
        // t=10, the piece returns at the first live frame from t=15 on when no living player is
        // inside.
        if (p.Spec.Regrow <= 0f || now - p.BrokenAt < p.Spec.Regrow || Occupied(p)) return;
        p.Broken = false;
        p.Damage = 0f;
        p.Pending = 0f;
        p.ResendAt.Clear();
        SetPieceOn(p, true);
        SetStage(p, 0);
        p.ShakeAt = now;
    }

    bool Occupied(Piece p)
    {
        var pm = PlayerManager.instance;
        if (pm == null || pm.players == null || p.Obj == null) return false;
        var t = p.Obj.transform;
        float dw = Mathf.Abs(p.Data.W) * 0.5f, dh = Mathf.Abs(p.Data.H) * 0.5f;
        bool round = p.Data.Kind == MapKitKind.GroundCircle;
        foreach (var pl in pm.players)
        {
            if (pl == null || pl.data == null || pl.data.dead) continue;
            // Moves the player's position into the piece's own rotated frame, so the box test
            // below works on the local axes.
            var lp = (Vector2)(Quaternion.Inverse(t.rotation) * ((Vector2)pl.transform.position - (Vector2)t.position));
            // A 0.9 margin is added to each half-extent, so players close to the piece also block
            // regrowth.
            float pad = 0.9f;
            if (round)
            {
                // Ellipse test: for a 2×2 circle the radius is 1+0.9=1.9, so a player at local
                // (1.5, 0) gives 0.62 < 1 and the piece counts as occupied.
                float x = lp.x / Mathf.Max(0.01f, dw + pad), y = lp.y / Mathf.Max(0.01f, dh + pad);
                if (x * x + y * y < 1f) return true;
            }
            else if (Mathf.Abs(lp.x) < dw + pad && Mathf.Abs(lp.y) < dh + pad)
                return true;
        }
        return false;
    }

    // ----- crack sprites ---------------------------------------------------------------------
    void MakeCrack(Piece p)
    {
        // Three stage textures named "<crack>_0" .. "<crack>_2".
        if (string.IsNullOrEmpty(p.Spec.Crack)) return;
        for (int s = 0; s < 3; s++)
        {
            var t = MapKitTextures.Get(spec.Key, $"{p.Spec.Crack}_{s}");
            if (t == null) continue;
            // Pixels per unit is texture width divided by piece width, so the sprite spans the
            // piece width at scale 1.
            var sp = Sprite.Create(t, new Rect(0, 0, t.width, t.height), new Vector2(0.5f, 0.5f),
                t.width / Mathf.Max(ShakeAmp, Mathf.Abs(p.Data.W)));
            sp.name = t.name;
            sprites.Add(sp);
            p.StageSprites[s] = sp;
        }
        var cgo = new GameObject("dalvovik-crack-" + p.Spec.Piece);
        // Assigning a tag that is not defined throws in Unity, so a failure here is ignored.
        try { cgo.tag = "NoMask"; } catch { }
        // Parented to the helper and not to the piece, so SetPieceOn's search through the piece's
        // children never disables the crack itself.
        cgo.transform.SetParent(transform, false);
        var sr = cgo.AddComponent<SpriteRenderer>();
        sr.sortingLayerID = SortingLayer.NameToID("MapParticle");
        sr.sortingOrder = CrackOrder;
        sr.maskInteraction = SpriteMaskInteraction.None;
        sr.enabled = false;
        p.Crack = sr;
    }

    // 0..2 the stage, -1 clean.
    void SetStage(Piece p, int stage)
    {
        // Without Marks, stage 0 means no visible crack.
        if (stage == 0 && !p.Spec.Marks) stage = -1;
        if (p.Stage == stage) return;
        p.Stage = stage;
        if (p.Crack == null) return;
        var want = stage >= 0 ? p.StageSprites[stage] : null;
        p.Crack.sprite = want;
        p.Crack.enabled = (want != null);
    }

    // The crack follows the piece's position and rotation and is scaled to the piece's size;
    // it shakes briefly after each hit.
    void PlaceCrack(Piece p)
    {
        if (p.Crack == null || !p.Crack.enabled) return;
        var obj = p.Obj;
        // The crack stays hidden after this until SetStage moves it to a different stage.
        if (obj == null || !obj.activeInHierarchy) { p.Crack.enabled = false; return; }
        var t = obj.transform;
        // For example 0.08 s after a hit, s is 0.5, so the offset is up to 0.025 units and falls
        // to zero at s=1.
        float s = (Time.time - p.ShakeAt) / ShakeTime;
        Vector3 off = Vector3.zero;
        if (s >= 0f && s < 1f)
        {
            float amt = ShakeAmp * (1f - s);
            off = new Vector3(Mathf.Sin(s * 47f) * amt, Mathf.Cos(s * 39f) * amt * 0.6f, 0f);
        }
        var ct = p.Crack.transform;
        ct.position = new Vector3(t.position.x, t.position.y, CrackZ) + off;
        ct.rotation = t.rotation;
        var sprite = p.Crack.sprite;
        if (sprite != null)
        {
            var n = sprite.bounds.size;
            // Scales the sprite so its world bounds match the piece's W×H.
            ct.localScale = new Vector3(Mathf.Abs(p.Data.W) / Mathf.Max(0.0001f, n.x),
                                         Mathf.Abs(p.Data.H) / Mathf.Max(0.0001f, n.y), 1f);
        }
    }

    // ----- the crumble -----------------------------------------------------------------------
    void Crumble(Piece p)
    {
        if (p.Obj == null) return;
        var t = p.Obj.transform;
        float w = Mathf.Abs(p.Data.W), h = Mathf.Abs(p.Data.H);
        // The fragment count comes from the area: a 4×1 piece gives 4.8, rounded to 5 and clamped
        // to 6, with size sqrt(4/6)*0.8≈0.65.
        int n = Mathf.Clamp(Mathf.RoundToInt(w * h * 1.2f), 6, 18);
        float size = Mathf.Clamp(Mathf.Sqrt(w * h / n) * 0.8f, 0.18f, 0.7f);
        // The seed mixes the piece index with the time, so repeated breaks of one piece scatter
        // differently.
        var rng = new System.Random(p.Spec.Piece * 7919 + Mathf.RoundToInt(Time.time * 10f));
        // With map art enabled, the fragments are cut from the first artwork layer of kind 3;
        // otherwise they are flat squares in the debris colour.
        Texture2D paint = null;
        MapKitLayer layer = null;
        if (MapKit.ArtEnabled != null && MapKit.ArtEnabled.Value)
        {
            foreach (var l in spec.Layers)
                if (l != null && l.Kind == MapKitLayerKind.Paint) { layer = l; paint = MapKitTextures.Get(spec.Key, l.File); break; }
        }
        var debris = p.Spec.Debris;
        var pos = (Vector2)t.position;
        for (int i = 0; i < n; i++)
        {
            // The jitter keeps each fragment inside the piece, shrunk by one fragment size; a
            // piece smaller than a fragment gives zero jitter.
            float jx = ((float)rng.NextDouble() - 0.5f) * Mathf.Max(0f, w - size);
            float jy = ((float)rng.NextDouble() - 0.5f) * Mathf.Max(0f, h - size);
            var at = pos + (Vector2)(t.rotation * new Vector3(jx, jy, 0f));
            // The jitter is added to the piece's design coordinates, the space in which the paint
            // layer is laid out.
            var sprite = ChunkSprite(paint, layer, p, new Vector2(p.Data.X + jx, p.Data.Y + jy), size);
            var go = new GameObject("dalvovik-debris");
            try { go.tag = "NoMask"; } catch { }
            go.transform.SetParent(transform, false);
            go.transform.position = new Vector3(at.x, at.y, DebrisZ);
            var sr = go.AddComponent<SpriteRenderer>();
            sr.sprite = sprite;
            sr.sortingLayerID = SortingLayer.NameToID("Default");
            sr.sortingOrder = DebrisOrder;
            float shade = 0.82f + 0.18f * (float)rng.NextDouble();
            var c = (paint != null) ? new Color(shade, shade, shade, 1f)
                                    : new Color(debris.r * shade, debris.g * shade, debris.b * shade, 1f);
            sr.color = c;
            var outward = at - p.LastHit;
            // Fragments fly away from the last hit point, or from the piece centre when they sit
            // right on the hit point, and straight up when both distances are zero.
            if (outward.sqrMagnitude < 0.0001f) outward = at - pos;
            outward = outward.sqrMagnitude > 0.0001f ? outward.normalized : Vector2.up;
            // Outward speed is 1.5 to 4 and the added upward speed is 2 to 5 units per second.
            var v = outward * (1.5f + 2.5f * (float)rng.NextDouble()) + Vector2.up * (2f + 3f * (float)rng.NextDouble());
            // Paint sprites are true size; the flat ones are scaled to the fragment size.
            go.transform.localScale = (paint != null) ? Vector3.one : new Vector3(size, size, 1f);
            chunks.Add(new Chunk
            {
                T = go.transform, R = sr, V = v,
                Spin = (float)(rng.NextDouble() * 2 - 1) * 220f,
                Born = Time.time, Life = 0.9f + 0.4f * (float)rng.NextDouble(), Col = c
            });
        }
    }

    Sprite ChunkSprite(Texture2D paint, MapKitLayer l, Piece p, Vector2 design, float size)
    {
        // The layer is centred at X,Y with size W×H in design units; the fragment's design
        // rectangle is turned into a pixel rectangle of that texture.
        if (paint == null || l == null) return White();
        float left = l.X - l.W * 0.5f, bottom = l.Y - l.H * 0.5f;
        float ppu = paint.width / Mathf.Max(0.01f, Mathf.Abs(l.W));
        float ppv = paint.height / Mathf.Max(0.01f, Mathf.Abs(l.H));
        // Clamped so the rectangle starts inside the texture, leaving room for at least 2 pixels
        // in each direction.
        int x = Mathf.Clamp(Mathf.RoundToInt((design.x - size * 0.5f - left) * ppu), 0, paint.width - 2);
        int y = Mathf.Clamp(Mathf.RoundToInt((design.y - size * 0.5f - bottom) * ppv), 0, paint.height - 2);
        int cw = Mathf.Clamp(Mathf.RoundToInt(size * ppu), 2, paint.width - x);
        int ch = Mathf.Clamp(Mathf.RoundToInt(size * ppv), 2, paint.height - y);
        // Using the layer's own pixels per unit keeps the fragment at true size, which is why
        // Crumble leaves its scale at 1.
        var s = Sprite.Create(paint, new Rect(x, y, cw, ch), new Vector2(0.5f, 0.5f), ppu);
        s.name = paint.name + "-chunk";
        sprites.Add(s);
        return s;
    }

    void StepChunks(float dt)
    {
        if (chunks.Count == 0) return;
        float now = Time.time;
        // Caps the step so a long frame does not throw fragments far.
        dt = Mathf.Min(dt, ShakeAmp);
        for (int i = chunks.Count - 1; i >= 0; i--)
        {
            var c = chunks[i];
            float age = now - c.Born;
            if (c.T == null || age >= c.Life)
            {
                if (c.T != null)
                {
                    var s = c.R != null ? c.R.sprite : null;
                    Destroy(c.T.gameObject);
                    // The shared white sprite is never destroyed here; a paint sprite is destroyed
                    // only if it is still listed in sprites.
                    if (s != null && s != white && sprites.Remove(s)) Destroy(s);
                }
                chunks.RemoveAt(i);
                continue;
            }
            // Constant gravity of 26 units per second squared.
            c.V += Vector2.down * 26f * dt;
            c.T.position += (Vector3)(c.V * dt);
            c.T.rotation *= Quaternion.Euler(0f, 0f, c.Spin * dt);
            float f = age / c.Life;
            var col = c.Col;
            // Fully opaque for the first 60% of its life, then fades linearly; at f=0.8 alpha is
            // 0.5.
            col.a = f < 0.6f ? 1f : Mathf.Clamp01((1f - f) / 0.4f);
            c.R.color = col;
        }
    }

    /// <summary>
    /// One cached 4×4 white sprite at 4 pixels per unit, so one unit square; Crumble tints and
    /// scales it per fragment.
    /// </summary>
    static Sprite White()
    {
        if (white != null) return white;
        var t = new Texture2D(4, 4, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp, name = "dalvovik-debris-white" };
        var px = new Color32[16];
        for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 255, 255, 255);
        t.SetPixels32(px);
        // The second argument makes the pixel data non-readable after upload, since the pixels are
        // not read again.
        t.Apply(false, true);
        white = Sprite.Create(t, new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 4f);
        white.name = "dalvovik-debris-white";
        return white;
    }
}
