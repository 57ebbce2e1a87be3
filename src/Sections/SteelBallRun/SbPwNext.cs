/*
 * Builds a copy of a player's look, scaled by a factor and placed relative to the player: the body
 * circle, a particle skin clipped to the body's shape, and the face sprites. It also spawns
 * sponge-crumble and seam effects, and runs a technique that cancels a killing blow while charges
 * remain. The copy helpers all use Place, which turns a source pose into a local pose under a
 * caller-given root. The technique is driven by Intercept for each incoming hit. When it cancels a
 * lethal hit it spends a charge, sets health to a share of max, and opens an arrival window in
 * which other players' hits are dropped. It then re-arms sibling techniques, shows the hand-over,
 * and on the owning client sends the new health to the other clients.
 */
using System;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    internal static class SbPwCopy
    {
        /// <summary>
        /// This is the sorting order of the particle renderers and also the centre of the mask's
        /// custom range in AddMask, which derives its bounds from it, so the two stay in step.
        /// </summary>
        internal const int SkinOrder = 7001;

        internal static float SpriteWidth(Sprite s)
        {
            // A null sprite gives 1 rather than 0, so the width is never zero.
            return s == null ? 1f : s.bounds.size.x;
        }

        /// <summary>
        /// Maps a world-space source into the copy's local space: the offset from the player is
        /// multiplied by k and z is flattened to 0. Scale becomes the mean of |x| and |y| times k,
        /// so mirroring and non-uniform scale are dropped. Example: source at (3,2), player at
        /// (1,1) and k = 0.5 give local (1,0.5), and lossyScale (2,-1) gives a uniform 0.75.
        /// </summary>
        internal static void Place(Transform copy, Transform src, Player who, float k)
        {
            Vector3 off = (src.position - who.transform.position) * k;
            copy.localPosition = new Vector3(off.x, off.y, 0f);
            copy.localRotation = src.rotation;
            Vector3 sc = src.lossyScale;
            float s = (Mathf.Abs(sc.x) + Mathf.Abs(sc.y)) * 0.5f * k;
            copy.localScale = new Vector3(s, s, 1f);
        }

        private static Transform Health(Player who)
        {
            // Finds the "Art/Health" child by name and returns null if the player or either child
            // is missing.
            if (who == null) return null;
            Transform art = who.transform.Find("Art");
            return art == null ? null : art.Find("Health");
        }

        // The player's own SpriteRenderer circle -- the very asset the body
        // itself renders with, so its size and outline match the real one.
        internal static SpriteRenderer BodyCircle(Player who, Transform root, float k, Color skin)
        {
            // The copy takes the source's sprite, sorting order, sorting layer and shared
            // material, but its colour comes from the skin argument. Callers get null when there
            // is no sprite or when an exception is logged.
            try
            {
                Transform h = Health(who);
                SpriteRenderer src = h == null ? null : h.GetComponent<SpriteRenderer>();
                if (src == null || src.sprite == null) return null;
                SpriteRenderer c = Fx.MakeSprite("SV_SbPwCircle", src.sprite, skin, src.sortingOrder, root);
                c.sortingLayerID = src.sortingLayerID;
                if (src.sharedMaterial != null) c.sharedMaterial = src.sharedMaterial;
                Place(c.transform, h, who, k);
                return c;
            }
            catch (Exception ex) { SbLog.Warn("pw_circle", "Body circle copy: " + ex.Message); return null; }
        }

        // The particle skin: a hold object keeps the instance inactive while its
        // behaviours are stripped, and the copy is masked by the body's shape.
        internal static void ParticleSkin(Player who, Transform root, float k, List<Renderer> parts, out int layer)
        {
            // Assigned first so the out value is set on every early return and on the exception
            // path.
            layer = 0;
            // The holder is destroyed in the finally block on every path. On success the instance
            // has already moved under root, so only the empty holder goes with it.
            GameObject hold = null;
            try
            {
                PlayerSkinHandler handler = who == null ? null : who.GetComponentInChildren<PlayerSkinHandler>(true);
                PlayerSkin skin = handler == null ? null : handler.GetComponentInChildren<PlayerSkin>(true);
                Transform health = Health(who);
                if (skin == null || health == null) return;
                // The holder is inactive before the clone is made under it, so the clone starts
                // inactive in the hierarchy and its behaviours don't wake up before they are
                // stripped.
                hold = new GameObject("SV_SbPwSkinHold");
                hold.SetActive(false);
                hold.transform.SetParent(root, false);
                GameObject inst = UnityEngine.Object.Instantiate(skin.gameObject, hold.transform, false);
                inst.name = "SV_SbPwSkin";
                // DestroyImmediate removes the behaviours within this call, before the instance is
                // reparented and becomes active. A deferred Destroy would let them run first.
                foreach (MonoBehaviour m in inst.GetComponentsInChildren<MonoBehaviour>(true))
                    UnityEngine.Object.DestroyImmediate(m);
                foreach (ParticleSystemRenderer pr in inst.GetComponentsInChildren<ParticleSystemRenderer>(true))
                {
                    // When there are several renderers, the layer keeps the last one's sorting
                    // layer. Every renderer gets the same order and only shows inside the mask.
                    layer = pr.sortingLayerID;
                    pr.sortingOrder = SkinOrder;
                    pr.maskInteraction = SpriteMaskInteraction.VisibleInsideMask;
                    pr.enabled = true;
                    parts.Add(pr);
                }
                // With no particle renderers there is nothing to show, so the instance is
                // discarded and the list stays empty.
                if (parts.Count == 0) { UnityEngine.Object.Destroy(inst); return; }
                GameObject maskGo = new GameObject("SV_SbPwSkinMask");
                maskGo.transform.SetParent(root, false);
                Place(maskGo.transform, health, who, k);
                // When the mask type exists and Health carries a mask, that mask supplies the
                // sprite and cutoff. Otherwise the sprite comes from Health's SpriteRenderer and
                // the cutoff defaults to 0.2.
                Component body = MaskType == null ? null : health.GetComponent(MaskType);
                Sprite sprite = (body != null ? MaskGet(body, "sprite") as Sprite : null)
                                ?? health.GetComponent<SpriteRenderer>()?.sprite;
                float cutoff = body != null && MaskGet(body, "alphaCutoff") is float a ? a : 0.2f;
                // If no mask can be made, the unmasked particles would draw outside the body.
                // Everything is torn down and parts is cleared, so the caller sees no skin.
                if (sprite == null || !AddMask(maskGo, sprite, cutoff, layer))
                {
                    UnityEngine.Object.Destroy(maskGo); UnityEngine.Object.Destroy(inst); parts.Clear(); return;
                }
                // Released only once the mask is in place.
                inst.transform.SetParent(root, false);
                // Takes the pose of the source skin object, not of Health, which gave the mask its
                // pose.
                Place(inst.transform, skin.transform, who, k);
                // Each system in the loop is played without its children, because the loop already
                // reaches every child system.
                foreach (ParticleSystem ps in inst.GetComponentsInChildren<ParticleSystem>(true))
                    ps.Play(false);
            }
            catch (Exception ex)
            {
                // Parts is cleared so the caller treats any failure as having no skin.
                SbLog.Warn("pw_skin_copy", "Particle skin copy: " + ex.Message);
                parts.Clear();
            }
            finally { if (hold != null) UnityEngine.Object.Destroy(hold); }
        }

        /// <summary>
        /// Tries the assembly-qualified name first, then scans every loaded assembly. Null means
        /// AddMask always fails and ParticleSkin gives up.
        /// </summary>
        private static Type FindMaskType()
        {
            // The public UnityEngine.SpriteMask component, looked up by name.
            Type t = Type.GetType("UnityEngine.SpriteMask, UnityEngine.SpriteMaskModule");
            if (t != null) return t;
            foreach (System.Reflection.Assembly asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = asm.GetType("UnityEngine.SpriteMask", false);
                if (t != null) return t;
            }
            return null;
        }
        /// <summary>
        /// Resolved once, when the class is first initialised.
        /// </summary>
        private static readonly Type MaskType = FindMaskType();
        private static object MaskGet(Component m, string prop)
        {
            // Returns null for a missing property. In ParticleSkin that makes the float pattern
            // fail, so the 0.2 cutoff is used.
            return MaskType.GetProperty(prop) == null ? null : MaskType.GetProperty(prop).GetValue(m, null);
        }
        private static void MaskSet(Component m, string prop, object value)
        {
            // A missing property is skipped without error.
            var p = MaskType.GetProperty(prop);
            if (p != null) p.SetValue(m, value, null);
        }

        // The sprite mask: the sprite, its alpha cutoff and a custom sorting
        // range around the skin's order.
        internal static bool AddMask(GameObject go, Sprite sprite, float cutoff, int layer)
        {
            // Fails without a mask type or target object, which makes ParticleSkin drop the skin.
            if (MaskType == null || go == null) return false;
            try
            {
                Component m = go.AddComponent(MaskType);
                MaskSet(m, "sprite", sprite);
                MaskSet(m, "alphaCutoff", cutoff);
                MaskSet(m, "isCustomRangeActive", true);
                // One layer, back range at the mask's own order: skin between the two.
                MaskSet(m, "frontSortingLayerID", layer);
                MaskSet(m, "backSortingLayerID", layer);
                // With SkinOrder at 7001 the range is 7000 to 7002 on one layer, which brackets
                // the skin's order of 7001.
                MaskSet(m, "frontSortingOrder", SbPwCopy.SkinOrder + 1);
                MaskSet(m, "backSortingOrder", SbPwCopy.SkinOrder - 1);
                return true;
            }
            catch (Exception ex) { SbLog.Warn("pw_mask", "Sprite mask: " + ex.Message); return false; }
        }

        // The player's face: their worn items when equipped, otherwise their
        // chosen eyes, mouth and details, and as a last resort the default
        // set. The three paths are deliberately not mixed -- a worn face renders
        // whole, never half of itself over half of a chosen one.
        internal static string Face(Player who, Transform root, float k, List<SpriteRenderer> face, List<Color> colors)
        {
            // Returns a label for the path taken: "none", "no face parent", "worn", "chosen face",
            // "default face" or "error". The face and colors lists receive the copies.
            if (who == null) return "none";
            try
            {
                CharacterCreatorItemEquipper eq = who.GetComponentInChildren<CharacterCreatorItemEquipper>(true);
                Transform items = eq != null && eq.itemParent != null ? eq.itemParent.transform : null;
                if (items == null) return "no face parent";
                // Takes active children only and skips disabled or spriteless renderers and mod
                // visuals. Worn items keep their own world pose, scaled by k.
                foreach (SpriteRenderer src in items.GetComponentsInChildren<SpriteRenderer>(false))
                {
                    if (src == null || !src.enabled || src.sprite == null) continue;
                    if (BodyVisibility.IsModVisual(src)) continue;
                    Vector3 ls = src.transform.lossyScale;
                    Add(root, face, colors, src.sprite, src,
                        (src.transform.position - who.transform.position) * k,
                        new Vector2(ls.x, ls.y) * k, src.transform.rotation);
                }
                // Any worn renderer copied ends the search, so worn and chosen items never mix.
                if (face.Count > 0) return "worn";
                if (BuildChosen(who, eq, items, root, k, face, colors)) return "chosen face";
                // The equipper is non-null here, since items could only be found through it. The
                // defaults use zero extra offset.
                AddItem(who, eq.defaultEyes, Vector2.zero, eq, items, root, k, face, colors);
                AddItem(who, eq.defaultMouth, Vector2.zero, eq, items, root, k, face, colors);
                return "default face";
            }
            catch (Exception ex) { SbLog.Warn("pw_face", "Face copy: " + ex.Message); return "error"; }
        }

        private static bool BuildChosen(Player who, CharacterCreatorItemEquipper eq, Transform items, Transform root, float k,
            List<SpriteRenderer> face, List<Color> colors)
        {
            CharacterCreatorHandler h = CharacterCreatorHandler.instance;
            CharacterCreatorItemLoader l = CharacterCreatorItemLoader.instance;
            if (h == null || h.selectedPlayerFaces == null || l == null) return false;
            // Offline, each player's ID indexes their own face slot. Online, only the locally
            // owned player maps to slot 0 and anyone else gets -1. So a remote player's face falls
            // back to the default set.
            int idx = PhotonNetwork.OfflineMode ? who.playerID
                : who.data != null && who.data.view != null && who.data.view.IsMine ? 0 : -1;
            if (idx < 0 || idx >= h.selectedPlayerFaces.Length || h.selectedPlayerFaces[idx] == null) return false;
            PlayerFace pf = h.selectedPlayerFaces[idx];
            AddItem(who, Pick(l.eyes, pf.eyeID), pf.eyeOffset, eq, items, root, k, face, colors);
            AddItem(who, Pick(l.mouths, pf.mouthID), pf.mouthOffset, eq, items, root, k, face, colors);
            AddItem(who, Pick(l.accessories, pf.detailID), pf.detailOffset, eq, items, root, k, face, colors);
            AddItem(who, Pick(l.accessories, pf.detail2ID), pf.detail2Offset, eq, items, root, k, face, colors);
            // The face list was empty on entry, so this is true only when at least one chosen item
            // was added.
            return face.Count > 0;
        }

        private static GameObject Pick(CharacterItem[] list, int id)
        {
            // Gives null for a missing list, an out-of-range ID or an empty slot, and AddItem
            // ignores a null prefab.
            return list != null && id >= 0 && id < list.Length && list[id] != null ? list[id].gameObject : null;
        }

        // A face item's pose comes from the same transform-through-itemParent
        // mapping the equipper itself uses.
        private static void AddItem(Player who, GameObject prefab, Vector2 offset, CharacterCreatorItemEquipper eq,
            Transform items, Transform root, float k, List<SpriteRenderer> face, List<Color> colors)
        {
            CharacterItem ci = prefab == null ? null : prefab.GetComponent<CharacterItem>();
            SpriteRenderer sr = prefab == null ? null : prefab.GetComponent<SpriteRenderer>();
            if (ci == null || sr == null) return;
            // The item's own sprite takes priority over the prefab renderer's sprite.
            Sprite sp = ci.sprite != null ? ci.sprite : sr.sprite;
            if (sp == null) return;
            // The item offset and chosen offset are summed, scaled by scaleM and mapped through
            // itemParent to world space. Example: offsets (0,0.2) and (0.1,0) with scaleM 2 give
            // local (0.2,0.4).
            Vector3 pos = items.TransformPoint((Vector3)((ci.offset + offset) * eq.scaleM));
            // Scale combines itemParent's world scale with the item scale and scaleM. Rotation is
            // the prefab's own, not itemParent's.
            Vector3 ls = items.lossyScale * (ci.scale * eq.scaleM);
            Add(root, face, colors, sp, sr, (pos - who.transform.position) * k,
                new Vector2(ls.x, ls.y) * k, prefab.transform.rotation);
        }

        private static void Add(Transform root, List<SpriteRenderer> face, List<Color> colors, Sprite sprite,
            SpriteRenderer src, Vector3 rel, Vector2 scale, Quaternion rot)
        {
            // The copy keeps the source's colour, material, sorting and flips.
            SpriteRenderer c = new GameObject("SV_SbPwFace").AddComponent<SpriteRenderer>();
            c.transform.SetParent(root, false);
            c.sprite = sprite;
            c.color = src.color;
            if (src.sharedMaterial != null) c.sharedMaterial = src.sharedMaterial;
            c.sortingLayerID = src.sortingLayerID;
            c.sortingOrder = src.sortingOrder;
            c.flipX = src.flipX;
            c.flipY = src.flipY;
            c.transform.localPosition = new Vector3(rel.x, rel.y, 0f);
            c.transform.localRotation = rot;
            c.transform.localScale = new Vector3(scale.x, scale.y, 1f);
            face.Add(c);
            // Colors stays index-aligned with face, each entry holding the source colour at copy
            // time.
            colors.Add(src.color);
        }
    }

    internal static class SbPwFx
    {
        /// <summary>
        /// Both sprites fall back to Visuals.DotSprite when the named sprite comes back null.
        /// </summary>
        internal static Sprite Cube { get { return Fx.Sprite("sb_sponge", 0.5f, 0.5f) ?? Visuals.DotSprite; } }
        internal static Sprite Bit { get { return Fx.Sprite("sb_spongebit", 0.5f, 0.5f) ?? Visuals.DotSprite; } }

        internal static void Crumble(Vector2 at, float radius, Color skin, int cubes)
        {
            // One large cube is drawn first. A cubes value of zero or less yields only this cube.
            Fx.Spawn(Cube, at, UnityEngine.Random.Range(-12f, 12f), radius * 2.2f, radius * 2.6f,
                SbColors.A(Color.Lerp(skin, Color.white, 0.25f), 0.95f), 0.45f, 18);
            for (int i = 0; i < cubes; i++)
            {
                Vector2 from = at + UnityEngine.Random.insideUnitCircle * radius * 0.9f;
                // Bits fly outward at three times their offset, with random jitter biased upward.
                // Adding Vector2.down * 2 later gives a vertical part from -1.5 to 3 before the
                // outward push.
                Vector2 v = (from - at) * 3f + new Vector2(UnityEngine.Random.Range(-2.5f, 2.5f), UnityEngine.Random.Range(0.5f, 5f));
                // Example: radius 1 gives sizes from 0.252 to 0.588.
                float size = UnityEngine.Random.Range(0.18f, 0.42f) * radius * 1.4f;
                // Each bit is the skin colour darkened by up to 35 percent.
                Color c = Color.Lerp(skin, Color.black, UnityEngine.Random.Range(0f, 0.35f));
                Fx.Drift(Bit, from, v + Vector2.down * 2f, size, SbColors.A(c, 0.95f),
                    UnityEngine.Random.Range(0.6f, 1f), UnityEngine.Random.Range(-240f, 240f), 17);
            }
        }

        internal static void Seam(Vector2 at, float s)
        {
            // Two vertical beams of height 2.2 * s sit 0.2 apart and are centred on the point,
            // white on the left and red on the right. With s = 1.2 the height is 2.64.
            float h = 2.2f * s;
            Fx.Beam(at + new Vector2(-0.1f, -h * 0.5f), at + new Vector2(-0.1f, h * 0.5f), 0.1f * s,
                SbColors.A(Color.white, 0.9f), 0.3f);
            Fx.Beam(at + new Vector2(0.1f, -h * 0.5f), at + new Vector2(0.1f, h * 0.5f), 0.1f * s,
                SbColors.A(SbColors.FlagRed, 0.85f), 0.3f);
            Fx.Flash(at, 2.4f * s, SbColors.A(SbColors.Navy, 0.7f), 0.22f);
            Fx.Sparks(at, Vector2.up, 360f, 8, 2f, 7f, SbColors.A(Color.white, 0.85f), 0.3f, 0.09f);
        }
    }

    // "Next Valentine": while charges remain, a killing blow is cancelled and
    // the next self takes over with a share of max health and a short arrival
    // window in which hits from other players are ignored.
    public class SbPwNextEffect : Technique
    {
        /// <summary>
        /// The Cine.Now time at which this player's arrival window ends.
        /// </summary>
        private float safeUntil;
        private SpriteRenderer icon;
        /// <summary>
        /// Shared by all instances: the latest arrival-window end among every player.
        /// </summary>
        internal static float ArrivalsUntil;
        private int charges = 1;

        /// <summary>
        /// The configured charge count, kept to 1 or 2.
        /// </summary>
        private static int ChargesPerPoint { get { return Mathf.Clamp(SbPwCfg.NvCharges.Value, 1, 2); } }
        // Share of max health the next self arrives with.
        internal static float HealthShare { get { return Mathf.Clamp(SbPwCfg.NvHealth.Value, 0.05f, 1f); } }
        /// <summary>
        /// The configured arrival window, kept between 0.45 and 1.5 seconds.
        /// </summary>
        internal static float ArrivalSeconds { get { return Mathf.Clamp(SbPwCfg.NvSafe.Value, 0.45f, 1.5f); } }

        internal bool Arriving { get { return Cine.Now < safeUntil; } }

        protected override void Awake()
        {
            base.Awake();
            // Charges start full from the config when the component wakes.
            charges = ChargesPerPoint;
        }

        private void OnDestroy()
        {
            // The icon is made in Update with a null root, so it is destroyed here together with
            // the technique.
            if (icon != null) UnityEngine.Object.Destroy(icon.gameObject);
        }

        private void OnDisable()
        {
            if (icon != null) icon.enabled = false;
        }

        /// <summary>
        /// The arrival window is cleared every point, but charges refill only at battle start, so
        /// spent charges stay spent for the rest of the battle.
        /// </summary>
        internal void ResetPoint(bool battleStart)
        {
            safeUntil = 0f;
            if (battleStart) charges = ChargesPerPoint;
        }

        // False when the hit is cancelled here and must not land as damage at all.
        internal bool Intercept(Vector2 damage, bool lethal, bool ignoreBlock, Player dealer)
        {
            // True lets the hit land as damage. Zero damage, or no player data, always passes.
            if (data == null || damage == Vector2.zero) return true;
            // During the arrival window, every hit from someone else is dropped, lethal or not.
            // Self-inflicted hits still pass.
            if (Arriving && dealer != player) return false;
            if (!lethal || data.dead || !data.isPlaying) return true;
            if (data.block != null && data.block.IsBlocking() && !ignoreBlock) return true;
            // Example: with health 30, damage (20,15) has magnitude 25 and passes, since 5
            // remains. Damage (30,40) has magnitude 50 and goes on to be cancelled.
            if (data.health - damage.magnitude > 0f) return true;
            if (charges <= 0) return true;
            charges--;
            float arrive = ArrivalSeconds;
            safeUntil = Cine.Now + arrive;
            // Max keeps the shared value at the latest window still running.
            ArrivalsUntil = Mathf.Max(ArrivalsUntil, safeUntil);
            // Example: max health 100 with share 0.3 gives 30. Max health 2 with share 0.05 gives
            // 0.1, which is raised to 1.
            data.health = Mathf.Clamp(data.maxHealth * HealthShare, 1f, Mathf.Max(1f, data.maxHealth));
            Vector2 at = transform.position;
            Rearm(at);
            HandOver(at, damage, arrive);
            // Only the owning client sends its new health to the others and slows the body to a
            // fifth of its velocity.
            if (IsLocal)
            {
                if (Players.Networked) NetworkingManager.RPC_Others(
                    typeof(SbPwNextEffect), "SbPwNextHp", new object[] { player.playerID, data.health });
                Warp.ScaleVelocity(player, 0.2f);
            }
            SbLog.Once("pw_next", string.Format(
                "Next Valentine: a killing blow was cancelled; the next you took over at {0:0}/{1:0} HP.",
                data.health, data.maxHealth));
            return false;
        }

        // The next self arrives with its other techniques ready again.
        private void Rearm(Vector2 at)
        {
            try
            {
                SbD4CEffect d4c = GetComponent<SbD4CEffect>();
                if (d4c != null) d4c.TakeOver(at);
                // The block counter is raised to at least Cooldown() and never lowered.
                if (data.block != null) data.block.counter = Mathf.Max(data.block.counter, data.block.Cooldown());
                SbPwSelfEffect self = GetComponent<SbPwSelfEffect>();
                if (self != null) self.Rearm();
                StandverseCards.Sections.OverHeaven.OhLoveTrainEffect train =
                    GetComponent<StandverseCards.Sections.OverHeaven.OhLoveTrainEffect>();
                if (train != null) train.ResetPoint(true);
            }
            catch (Exception ex) { SbLog.Warn("pw_next_rearm", "Next Valentine re-arm: " + ex.Message); }
        }

        private void HandOver(Vector2 at, Vector2 hit, float arrive)
        {
            try
            {
                bool hasD4C = GetComponent<SbD4CEffect>() != null;
                // Passes float.MaxValue when an SbD4CEffect is on the same object, otherwise 1.93.
                SbD4CFlagFx.Show(player, at, SbD4CFlagFx.Mode.Arrival, hasD4C ? float.MaxValue : 1.93f);
                // The flag shows even when the body is hidden, but the hand-over and effects are
                // skipped.
                if (!BodyVisibility.Visible(player)) return;
                SbPwNextHandOver.Begin(player, at, hit, arrive);
                SbPwFx.Seam(at, 1.2f);
                Fx.Flash(at, 2.6f, SbColors.A(Color.white, 0.8f), 0.12f);
                Sfx.Play("sb_hop", 0.8f, 1.05f, 0f);
            }
            catch (Exception ex) { SbLog.Warn("pw_next_fx", "Next Valentine visual: " + ex.Message); }
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SbPwNextHp(int playerID, float hp)
        {
            // Receivers ignore unknown or dead players and clamp the health the same way the
            // sender did.
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            p.data.health = Mathf.Clamp(hp, 1f, Mathf.Max(1f, p.data.maxHealth));
        }

        private void Update()
        {
            // The icon is hidden when the player is not alive, has no charges left, or has a
            // hidden body.
            if (!Alive || charges <= 0 || !BodyVisibility.Visible(player))
            {
                if (icon != null) icon.enabled = false; return;
            }
            if (icon == null) icon = Fx.MakeSprite("SV_SbPwNextIcon", SbPwFx.Bit, Color.white, 22, null);
            icon.enabled = true;
            float r = Players.Radius(player);
            float t = Cine.Now;
            // Sits above and left of the body, bobbing 0.06 units.
            icon.transform.position = transform.position + new Vector3(-r * 1.55f, r * 1.9f + 0.06f * Mathf.Sin(t * 3f), 0f);
            icon.transform.localScale = Vector3.one * r * 0.7f;
            icon.transform.rotation = Quaternion.Euler(0f, 0f, 12f * Mathf.Sin(t * 1.7f));
            // During the arrival window the icon's alpha swings between 0 and 1. Otherwise it
            // holds a steady pale blue.
            icon.color = Arriving
                ? SbColors.A(Color.white, 0.5f + 0.5f * Mathf.Sin(t * 30f))
                : new Color(0.72f, 0.8f, 1f, 0.9f);
        }
    }
}
