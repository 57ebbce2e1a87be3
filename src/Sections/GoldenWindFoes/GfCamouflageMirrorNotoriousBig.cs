/*
 * Three combat abilities attached to players: a camouflage that hides a still player and boosts
 * the shot fired out of it, a block that pulls the nearest foe into a mirror, and a blob that
 * wakes once when health runs low. Each component adds itself to a static All list and bumps the
 * GfLive counter in Awake, and undoes both when destroyed; static ResetAll or RearmAll clear that
 * state on this client only. The owning client decides when an ability fires, applies it by
 * calling the RPC method directly, then sends the same RPC to the other clients when networked.
 * Man in the Mirror also registers a StandGun shot kind through GfMirrorShots, and GfMirrorFx
 * draws the mirror pane on whichever player is pulled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using Photon.Pun;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // -------------------------------------------------------------------
    // Iron Camouflage: a near-still local player hides to everyone but
    // themself. Firing out of the disguise ambushes with boosted damage;
    // moving or taking damage breaks the disguise.
    // -------------------------------------------------------------------
    public class GfIronCamouflage : Technique
    {
        internal static readonly List<GfIronCamouflage> All = new List<GfIronCamouflage>();
        /// <summary>
        /// Only the renderers and canvases that Hide itself switched off are kept here, so Unhide
        /// turns back on exactly those and leaves ones that were already disabled alone.
        /// </summary>
        private readonly List<Renderer> hiddenRenderers = new List<Renderer>();
        private readonly List<Canvas> hiddenCanvases = new List<Canvas>();

        /// <summary>
        /// camo is the ability's state, while applied says whether the visuals are hidden right
        /// now; keeping them apart lets Hide and Unhide run repeatedly without recording or
        /// restoring anything twice.
        /// </summary>
        private bool camo;
        private bool applied;
        /// <summary>
        /// Seconds spent continuously at or below the still speed; it is zeroed whenever the owner
        /// moves, dies, is frozen or toggles the disguise.
        /// </summary>
        private float still;
        /// <summary>
        /// Cine time before which the disguise cannot start again; only the owning client sets it.
        /// </summary>
        private float rechargeAt;
        private SpriteRenderer shimmer;
        private float glint;
        // Frame of the last ambush: every bullet fired in that same frame
        // shares the ambush bonus.
        private int ambushFrame = -1;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            GfLive.Add();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            GfLive.Remove();
            Unhide();
            if (shimmer != null) Destroy(shimmer.gameObject);
        }

        /// <summary>
        /// Clearing camo means a re-enabled component does not come back hidden; no RPC is sent
        /// from here.
        /// </summary>
        private void OnDisable()
        {
            camo = false;
            Unhide();
        }

        /// <summary>
        /// Clears every copy's disguise, stillness and recharge directly, without any RPC.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var c in All)
            {
                if (c == null) continue;
                c.camo = false;
                c.still = 0f;
                c.rechargeAt = 0f;
                c.Unhide();
            }
        }

        /// <summary>
        /// With Razor Ambush on the same object, the Ra config values replace the break speed and
        /// the stillness time.
        /// </summary>
        private bool Combo => GetComponent<GfRazorAmbush>() != null;

        private void Update()
        {
            // This runs on every client before the local check, so remote copies also keep the
            // body hidden every frame while the disguise holds.
            if (camo) KeepHidden();
            if (!IsLocal || player == null) return;
            if (!Alive || TimeStop.IsFrozen(player)) { still = 0f; return; }
            float speed = GfNet.VelocityOf(player).magnitude;

            if (camo)
            {
                // The clamp ranges differ: the Razor Ambush break speed is held to 1..30 and the
                // plain one to 0.5..30.
                float breakSpeed = Combo
                    ? Mathf.Clamp(GfCfg.RaBreakSpeed.Value, 1f, 30f)
                    : Mathf.Clamp(GfCfg.IcBreakSpeed.Value, 0.5f, 30f);
                if (speed > breakSpeed) Send(false);
                return;
            }

            // Any frame above the still speed, or inside the recharge, resets the counter, so the
            // stillness has to be unbroken; with a need of 0.5 s at 60 fps, about 30 quiet frames
            // in a row turn the disguise on.
            if (Cine.Now < rechargeAt ||
                speed > Mathf.Clamp(GfCfg.IcStillSpeed.Value, 0.1f, 10f))
            {
                still = 0f;
                return;
            }
            still += Time.deltaTime;
            float need = Combo
                ? Mathf.Clamp(GfCfg.RaStillSeconds.Value, 0.05f, 3f)
                : Mathf.Clamp(GfCfg.IcStillSeconds.Value, 0.1f, 3f);
            if (still >= need) Send(true);
        }

        /// <summary>
        /// Applies the change on this client first, then mirrors it to the others; turning off
        /// starts the recharge, so an IcRecharge of 10 is clamped to 7 seconds.
        /// </summary>
        private void Send(bool on)
        {
            still = 0f;
            if (!on) rechargeAt = Cine.Now + Mathf.Clamp(GfCfg.IcRecharge.Value, 0f, 7f);
            GfIcCamoRpc(player.playerID, on);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfIronCamouflage), nameof(GfIcCamoRpc), player.playerID, on);
            if (on) GfLog.Once("ic_on", "Iron Camouflage: first fade into the iron dust.");
        }

        [UnboundRPC]
        public static void GfIcCamoRpc(int ownerID, bool on)
        {
            // Unknown players or players without this component are ignored, so a late RPC is
            // harmless.
            Player p = Players.ById(ownerID);
            GfIronCamouflage c = p != null ? p.GetComponent<GfIronCamouflage>() : null;
            if (c == null) return;
            // A stale Send could reopen the window after the RoundEnd clear.
            if (on && (p.data == null || p.data.dead)) return;
            c.SetCamo(on);
        }

        private void SetCamo(bool on)
        {
            // A repeated on or off does nothing, so sparks and sound play once per real change.
            if (on == camo) return;
            camo = on;
            // Effects need an active body, but the state change and hiding below happen
            // regardless.
            if (player != null && player.gameObject.activeInHierarchy)
            {
                Fx.Sparks(player.transform.position, Vector2.up, 360f, 10, 2f, 6f,
                    GfColors.A(GfColors.Iron, 0.9f), 0.35f, 0.1f);
                Sfx.Play("gf_camo", 0.6f, on ? 1.0f : 1.3f);
                if (on) StandSpirit.Play(player, "camo", 0.9f);
            }
            if (on) Hide();
            else Unhide();
        }

        // StandGun hook: the shot out of the disguise ambushes, and so does
        // every other bullet fired in that same frame.
        internal void OnBullet(GameObject bullet)
        {
            // Passes only while disguised or in the frame of the last ambush. For a spread of
            // three bullets fired in one frame, the first ends the disguise and records the frame,
            // and the other two pass through the frameCount check and get the same bonus.
            if (!camo && ambushFrame != Time.frameCount) return;
            if (camo)
            {
                ambushFrame = Time.frameCount;
                camo = false;
                Unhide();
                // Only the owner sets a recharge here; remote clients keep no recharge time.
                if (IsLocal) rechargeAt = Cine.Now + Mathf.Clamp(GfCfg.IcRecharge.Value, 0f, 7f);
                Sfx.Play("gf_camo", 0.8f, 0.8f);
                GfLog.Once("ic_ambush", "Iron Camouflage: first ambush shot.");
            }
            int copies = Copies.Capped<GfIronCamouflage>(player,
                Mathf.Max(1, GfCfg.IcMaxCopies.Value));
            // Extra copies add to the base multiplier, for example a base of 1.5, a per-copy bonus
            // of 0.25 and 3 capped copies give 1.5 + 0.25 * 2 = 2.0; the result stays within 1..5.
            float dmgMul = Mathf.Clamp(
                GfCfg.IcAmbushDamage.Value + GfCfg.IcAmbushPerCopy.Value * (copies - 1), 1f, 5f);
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null) hit.damage *= dmgMul;
            // The marker is added once even if the bullet passes through here twice.
            if (bullet.GetComponent<GfAmbushShot>() == null)
                bullet.AddComponent<GfAmbushShot>();
            StandGun.AddGlow(bullet, GfColors.A(GfColors.Iron, 0.8f), 1f);
        }

        // Taking damage breaks the disguise.
        internal void OnDamaged()
        {
            // Damage only matters while disguised; as with firing, only the owner starts the
            // recharge.
            if (!camo) return;
            camo = false;
            Unhide();
            if (IsLocal) rechargeAt = Cine.Now + Mathf.Clamp(GfCfg.IcRecharge.Value, 0f, 7f);
        }

        // Razor Ambush: an ambush hit bursts into a ring of razors around
        // the target.
        internal static void OnAmbushHit(Player owner, Player target, Vector2 point)
        {
            // Only owners who also have Razor Ambush get razors; a configured count of 0 or less
            // turns the burst off, and more than 16 is capped.
            if (owner.GetComponent<GfRazorAmbush>() == null) return;
            int razors = Mathf.Clamp(GfCfg.RaRazors.Value, 0, 16);
            if (razors <= 0) return;
            float dmg = Mathf.Max(0f, GfCfg.RaRazorDamage.Value) * GfNet.Scale(owner);
            Vector2 at = target.transform.position;
            // The volley is centred on the target's current position and spread over a full 360
            // degrees from a random starting direction, with speed at least 5 and damage scaled by
            // GfNet.Scale for the owner.
            GfOrb.Volley(owner, GfOrbKind.Razor, at,
                UnityEngine.Random.insideUnitCircle.normalized, razors, 360f,
                Mathf.Max(5f, GfCfg.RaRazorSpeed.Value), dmg, target, GfOrb.FlagBleed);
            GfLog.Once("ra_storm", string.Format(
                "Razor Ambush: first razor storm ({0} blades).", razors));
        }

        private void Hide()
        {
            // The applied guard stops a second Hide from recording renderers it already turned
            // off.
            if (applied || player == null) return;
            applied = true;
            bool mine = Players.IsLocal(data);
            bool offline = PhotonNetwork.OfflineMode;
            // Others lose sight of the body; the owner keeps it and sees the
            // shimmer instead (offline, both apply).
            if (!mine || offline)
            {
                // The owner's renderers are hidden only on other clients or offline, so online the
                // owner still sees their own body.
                foreach (Transform root in VisualRoots())
                {
                    // Children are searched even when inactive, but disabled renderers are
                    // skipped; that also stops a renderer reached through two overlapping roots
                    // from being recorded twice, and keeps the shimmer visible.
                    foreach (Renderer r in root.GetComponentsInChildren<Renderer>(true))
                    {
                        if (r == null || !r.enabled || r == shimmer) continue;
                        r.enabled = false;
                        hiddenRenderers.Add(r);
                    }
                    foreach (Canvas c in root.GetComponentsInChildren<Canvas>(true))
                    {
                        if (c == null || !c.enabled) continue;
                        c.enabled = false;
                        hiddenCanvases.Add(c);
                    }
                }
            }
            // The shimmer is made once, with zero alpha, as a child of this object; KeepHidden
            // sets its alpha each frame.
            if (shimmer == null)
            {
                shimmer = GfSprites.Make("IronShimmer", Visuals.GlowSprite,
                    GfColors.A(GfColors.Iron, 0f), 20, transform);
                shimmer.transform.localScale = new Vector3(2.6f, 2.6f, 1f);
            }
            // Only the owner, or everyone when offline, sees the shimmer.
            shimmer.enabled = mine || offline;
        }

        private void KeepHidden()
        {
            // Anything that turns a hidden renderer back on is undone on the next frame.
            foreach (Renderer r in hiddenRenderers)
                if (r != null && r.enabled) r.enabled = false;
            if (shimmer != null && shimmer.enabled)
            {
                // The pulse swings between 0 and 1, so the alpha runs 0.10 to 0.20 offline and
                // 0.22 to 0.32 online.
                float pulse = 0.5f + 0.5f * Mathf.Sin(Cine.Now * 6f);
                shimmer.color = GfColors.A(GfColors.Iron,
                    (PhotonNetwork.OfflineMode ? 0.10f : 0.22f) + 0.1f * pulse);
            }
            // A faint spark appears near the player every 0.45 seconds while disguised.
            glint -= Time.deltaTime;
            if (glint > 0f || player == null) return;
            glint = 0.45f;
            Fx.Spark(player.transform.position + (Vector3)UnityEngine.Random.insideUnitCircle * 0.6f,
                Vector2.up * 0.5f, 0.07f, GfColors.A(GfColors.Iron, 0.5f), 0.25f, 18);
        }

        private void Unhide()
        {
            if (!applied) return;
            applied = false;
            foreach (Renderer r in hiddenRenderers) if (r != null) r.enabled = true;
            foreach (Canvas c in hiddenCanvases) if (c != null) c.enabled = true;
            // Clearing the lists lets the next Hide record a fresh set.
            hiddenRenderers.Clear();
            hiddenCanvases.Clear();
            if (shimmer != null) shimmer.enabled = false;
        }

        // The Unparent gun rig escapes the player's hierarchy: hide what the
        // player shows so the disguise is complete.
        private IEnumerable<Transform> VisualRoots()
        {
            // Yields the player, the gun, and every Unparent in the scene whose parent is this
            // transform; the scene-wide search runs only when Hide walks the roots.
            yield return transform;
            Gun g = Gun;
            if (g != null) yield return g.transform;
            foreach (Unparent u in UnityEngine.Object.FindObjectsOfType<Unparent>())
                if (u != null && u.parent == transform) yield return u.transform;
        }
    }

    // -------------------------------------------------------------------
    // Man in the Mirror: blocking drags the nearest foe in range into the
    // mirror for a few seconds; meanwhile the user's shots pass into the
    // mirror world (through StandGun).
    // -------------------------------------------------------------------
    public class GfMirror : BlockTechnique
    {
        internal static readonly List<GfMirror> All = new List<GfMirror>();
        /// <summary>
        /// Cine time when the next pull is allowed; kept on the owning client only.
        /// </summary>
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            GfLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            GfLive.Remove();
        }

        internal static void RearmAll()
        {
            // Clears every mirror's cooldown on this client without any RPC.
            foreach (var m in All) if (m != null) m.readyAt = 0f;
        }

        /// <summary>
        /// The cooldown is spent only when a foe is found, so blocking with nobody in range costs
        /// nothing. Cooldown and pull time are separate: with a 2 s cooldown and a 4 s pull, the
        /// user can pull again halfway through.
        /// </summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            Player target = GfAim.Nearest(player, transform.position,
                Mathf.Clamp(GfCfg.MmRange.Value, 2f, 30f), false);
            if (target == null) return;
            float s = Mathf.Clamp(GfCfg.MmSeconds.Value, 0.3f, 4f);
            readyAt = Cine.Now + Mathf.Clamp(GfCfg.MmCooldown.Value, 1f, 7f);
            GfMmPullRpc(player.playerID, target.playerID, s);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfMirror), nameof(GfMmPullRpc),
                    player.playerID, target.playerID, s);
            // Shots fired during the pull go into the mirror world.
            if (GfMirrorShots.Kind >= 0) StandGun.Window(player, GfMirrorShots.Kind, s);
            GfLog.Once("mm_pull", string.Format(
                "Man in the Mirror pulled a foe into the mirror for the first time ({0:0.0}s).", s));
        }

        [UnboundRPC]
        public static void GfMmPullRpc(int ownerID, int targetID, float seconds)
        {
            // A missing or dead target cancels everything, but a missing owner only skips the
            // owner-side effects.
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            GfStates.SetMirrored(targetID, seconds);
            GfMirrorFx.Show(target, seconds);
            Vector2 pos = target.transform.position;
            if (owner != null)
            {
                Vector2 dir = GfNet.DirTo(owner.transform.position, pos);
                // When the owner's spirit has no pull animation to play, it strikes at the target
                // instead.
                if (!StandSpirit.Play(owner, "pull", 0.6f, dir, target))
                {
                    StandSpirit spirit = StandSpirit.Of(owner);
                    if (spirit != null) spirit.StrikeAt(target, 0.35f);
                }
                if (BodyVisibility.Visible(owner))
                    Fx.Ring(owner.transform.position, 0.4f, 3.2f,
                        GfColors.A(GfColors.Mirror, 0.7f), 0.3f);
            }
            Fx.Flash(pos, 3f, GfColors.A(GfColors.Mirror, 0.55f), 0.2f);
            Sfx.Play("gf_mirror", 0.9f, UnityEngine.Random.Range(0.97f, 1.03f));
        }
    }

    // StandGun shot kind for Man in the Mirror: its shots ignore walls and
    // leave a mirror-tinted trail.
    internal static class GfMirrorShots
    {
        /// <summary>
        /// Stays -1 until StandGun accepts the kind; Register also leaves it negative on failure,
        /// which GfMirror checks before opening a window.
        /// </summary>
        internal static int Kind = -1;

        internal static void Register()
        {
            Kind = StandGun.Register(new StandGun.Kind
            {
                Name = "Man in the Mirror",
                Glow = GfColors.A(GfColors.Mirror, 0.7f),
                GlowSize = 0.9f,
                // Shots in the mirror world ignore walls.
                OnBullet = (b, owner) =>
                {
                    RayCastTrail trail = b != null ? b.GetComponent<RayCastTrail>() : null;
                    // Swapping the trail's mask for its ignoreWallsMask is what lets the shot pass
                    // walls.
                    if (trail != null) trail.mask = trail.ignoreWallsMask;
                    GfTrail.Add(b, GfColors.Mirror, 0.04f);
                    GfLog.Once("mm_shot", "Man in the Mirror: a shot passed into the mirror world (ignores walls) for the first time.");
                }
            });
            if (Kind < 0)
                GfLog.Warn("mm_kind", "StandGun had no room for Man in the Mirror's shot kind; mirror shots stop at walls.");
        }
    }

    // Glass pane with a sweeping sheen around a player held in the mirror.
    // It shatters when the pull ends and removes itself if disabled.
    public class GfMirrorFx : MonoBehaviour
    {
        private Player player;
        private float until;
        private float born;
        private SpriteRenderer pane;
        private SpriteRenderer sheen;

        /// <summary>
        /// Reuses the component already on the player, so a second pull extends the effect instead
        /// of stacking another pane.
        /// </summary>
        internal static void Show(Player p, float seconds)
        {
            GfMirrorFx fx = p.GetComponent<GfMirrorFx>() ?? p.gameObject.AddComponent<GfMirrorFx>();
            fx.player = p;
            fx.born = Cine.Now;
            fx.until = Cine.Now + seconds;
            // A repeat pull only restarts the timing; the pane and sheen are
            // made once.
            if (fx.pane != null) return;
            fx.pane = GfSprites.Make("MirrorPane", GfSprites.MirrorPane,
                new Color(1f, 1f, 1f, 0f), 19, p.transform);
            fx.sheen = GfSprites.Make("MirrorSheen", Fx.BeamSprite,
                new Color(1f, 1f, 1f, 0f), 20, p.transform);
        }

        private void Update()
        {
            // The effect ends when the player is gone or the time is up, and Break destroys the
            // component.
            if (player == null || Cine.Now >= until) { Break(); return; }
            bool vis = BodyVisibility.Visible(player);
            // The pane and sheen are children of the player, so dividing by the player's scale
            // keeps their world size tied to the radius. For a radius of 0.5 and a scale of 2, r
            // is 0.25 locally, d is 0.85 locally, and the pane is 1.7 wide in the world.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float r = Players.Radius(player) * inv;
            float age = Cine.Now - born;
            float left = until - Cine.Now;
            // One alpha owns both shapes: the reveal curve fades them as a unit.
            float fade = Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01(left / 0.12f);
            if (pane != null)
            {
                pane.enabled = vis;
                // Glass: taller than wide with a slow swell, not a round puff.
                float d = r * 3.4f;
                pane.transform.localPosition = Vector3.zero;
                pane.transform.localScale = new Vector3(
                    d * (0.9f + 0.1f * fade), d * 1.25f, 1f);
                pane.color = new Color(1f, 1f, 1f, 0.8f * fade);
            }
            if (sheen != null)
            {
                sheen.enabled = vis;
                // A slanted streak sweeps across the pane.
                float sweep = Mathf.Repeat(age * 0.8f, 1f);
                sheen.transform.localPosition = new Vector3(-r * 1.3f + sweep * r * 2.6f, -r * 1.6f, 0f);
                sheen.transform.localRotation = Quaternion.Euler(0f, 0f, 70f);
                sheen.transform.localScale = new Vector3(r * 3.6f, r * 0.25f, 1f);
                sheen.color = GfColors.A(Color.white, 0.25f * fade);
            }
        }

        /// <summary>
        /// Shards and sound appear only when the player is visible; either way the component
        /// destroys itself, and OnDestroy removes both sprites.
        /// </summary>
        private void Break()
        {
            // Shatter: glass shards burst outward.
            if (player != null && BodyVisibility.Visible(player))
            {
                Vector2 c = player.transform.position;
                for (int i = 0; i < 7; i++)
                {
                    Vector2 v = UnityEngine.Random.insideUnitCircle.normalized
                        * UnityEngine.Random.Range(3f, 7f) + Vector2.up;
                    Fx.Drift(GfSprites.Shard, c + UnityEngine.Random.insideUnitCircle * 0.5f,
                        v, UnityEngine.Random.Range(0.25f, 0.4f),
                        GfColors.A(GfColors.Mirror, 0.9f), 0.4f,
                        UnityEngine.Random.Range(-500f, 500f), 19);
                }
                Sfx.Play("gf_mirror", 0.55f, 1.25f);
            }
            Destroy(this);
        }

        /// <summary>
        /// Disabling the player ends the effect at once, without the shatter.
        /// </summary>
        private void OnDisable() => Destroy(this);

        private void OnDestroy()
        {
            if (pane != null) Destroy(pane.gameObject);
            if (sheen != null) Destroy(sheen.gameObject);
        }
    }

    // -------------------------------------------------------------------
    // Notorious B.I.G: on dropping below a configured health fraction, a
    // blob wakes beside the owner for a few seconds and bites foes.
    // It fires once until rearmed.
    // -------------------------------------------------------------------
    public class GfNotoriousBig : MonoBehaviour
    {
        internal static readonly List<GfNotoriousBig> All = new List<GfNotoriousBig>();
        private Player player;
        /// <summary>
        /// Set when the blob wakes, so it fires only once until RearmAll clears it.
        /// </summary>
        private bool used;

        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            GfLive.Add();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            GfLive.Remove();
            // An awake blob must not outlive its owner.
            if (player != null) GfBlob.EndFor(player.playerID);
        }

        internal static void RearmAll()
        {
            foreach (var n in All) if (n != null) n.used = false;
        }

        internal void OnDamaged()
        {
            // Only the owning, living client decides; remote clients just receive the wake RPC.
            if (used || player == null || player.data == null || !Players.IsLocal(player.data)
                || player.data.dead || player.data.health <= 0f) return;
            // The fraction is clamped to 0.05..0.95; with maxHealth 100 and a threshold of 0.3,
            // any hit leaving health at 30 or less wakes the blob.
            if (player.data.health > player.data.maxHealth * Mathf.Clamp(GfCfg.NbThreshold.Value, 0.05f, 0.95f))
                return;
            // Marking it used before sending keeps further hits from waking a second blob.
            used = true;
            Vector2 at = player.transform.position + Vector3.up * 1.2f;
            float s = Mathf.Clamp(GfCfg.NbSeconds.Value, 0.5f, 4f);
            GfNbWakeRpc(player.playerID, at.x, at.y, s);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfNotoriousBig), nameof(GfNbWakeRpc),
                    player.playerID, at.x, at.y, s);
            GfLog.Once("nb_wake", string.Format(
                "Notorious B.I.G awakened for the first time ({0:0.0}s).", s));
        }

        [UnboundRPC]
        public static void GfNbWakeRpc(int ownerID, float x, float y, float seconds)
        {
            // An unknown owner is ignored; otherwise each client spawns its own blob at the
            // owner's chosen point.
            Player p = Players.ById(ownerID);
            if (p == null) return;
            GfBlob.Spawn(p, new Vector2(x, y), seconds);
            Fx.Flash(new Vector2(x, y), 3f, GfColors.A(GfColors.Flesh, 0.8f), 0.2f);
            StandSpirit.Play(p, "awaken", 0.5f);
            Sfx.Play("gf_blob", 1f, 0.9f);
        }

        // Remote copies of the blob follow the owner's streamed centre and radius.
        [UnboundRPC]
        public static void GfNbPosRpc(int ownerID, float x, float y, float radius)
        {
            GfBlob b = GfBlob.Of(ownerID);
            if (b != null) b.Remote(new Vector2(x, y), radius);
        }

        [UnboundRPC]
        public static void GfNbBiteRpc(int targetID)
        {
            // Targets that are missing or inactive get no bite effects.
            Player p = Players.ById(targetID);
            if (p == null || !p.gameObject.activeInHierarchy) return;
            Vector2 at = p.transform.position;
            Fx.Sparks(at, Vector2.up, 360f, 8, 3f, 9f,
                GfColors.A(GfColors.Blood, 0.95f), 0.3f, 0.12f);
            Fx.Ring(at, 2f, 0.4f, GfColors.A(GfColors.Flesh, 0.85f), 0.15f);
            Sfx.Play("gf_bite", 0.8f, UnityEngine.Random.Range(0.9f, 1.15f));
            // Every live blob on this client is told to chomp at the bitten player's position, not
            // just the biter's blob.
            foreach (GfBlob b in GfBlob.LiveBlobs())
                if (b != null) b.Chomp(at);
        }
    }
}
