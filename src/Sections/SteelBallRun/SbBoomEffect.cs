/*
 * Runs the Tomb of the Boom block ability and the magnet it places on foes. On the local owner's
 * machine, OnBlock does one of two things. It sends iron shards at magnetised foes in range,
 * applying the damage after per-shard delays. If no foe is struck, it magnetises the nearest foe
 * instead. Each action runs locally first and then goes to the other clients by RPC, so timers and
 * visuals match everywhere. SbMagnet's static table of expiry times is shared by the block, the
 * seeking bullet and the hit patch. The two Harmony postfixes read the static Live count and
 * return early when no effect exists.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    // ---------------------------------------------------------- Tomb of the Boom: magnets
    // Blocking sends iron shards at every nearby foe who carries this player's magnet. If no
    // such foe is near, the nearest foe is magnetised instead. The owner's bullets bend
    // toward magnetised foes, and a bullet that hits a foe magnetises him too.
    public class SbBoomEffect : BlockTechnique
    {
        /// <summary>
        /// Number of SbBoomEffect instances alive, raised in Awake and lowered in OnDestroy; both
        /// Harmony patches skip all work while it is zero or below.
        /// </summary>
        internal static int Live;
        /// <summary>
        /// Time.time before which OnBlock does nothing; 0 means the ability is ready.
        /// </summary>
        float readyAt;

        protected override void Awake()
        {
            base.Awake();
            Live++;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            Live--;
            // Drops every magnet timer this player owns, so the owner's magnets do not outlive the
            // effect.
            if (player != null) SbMagnet.ClearFrom(player.playerID);
        }

        /// <summary>
        /// Resets the cooldown so the next block can fire at once.
        /// </summary>
        internal void Rearm() { readyAt = 0f; }

        internal bool Active
        {
            // False when there is no player or when StandRules.Evolved returns true for this
            // player and "Tomb of the Boom"; blocking, bullet seeking and magnetise-on-hit all
            // check it.
            get { return player != null && !StandRules.Evolved(player, "Tomb of the Boom"); }
        }

        protected override void OnBlock()
        {
            // Only the local owner acts, and only while alive, off cooldown, not frozen by
            // TimeStop, not stunned and Active; the RPCs below carry the result to the other
            // clients.
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player)
                || data.isStunned || !Active) return;
            // Range is held to 4–60 units and the shard count to 1–8, whatever the config says.
            float range = Mathf.Clamp(SbSbrCfg.TbRange.Value, 4f, 60f);
            int shards = Mathf.Clamp(SbSbrCfg.TbShards.Value, 1, 8);
            // Adds a share of extra shards, so the total can pass 8: for example 4 shards with
            // SbHoly.F of 0.5 gives 4 + round(2) = 6.
            shards += Mathf.RoundToInt(shards * SbHoly.F(player));

            // Foes in range that already carry this player's magnet take the shards
            int struck = 0;
            // Each enemy who carries this owner's magnet and stands within range gets the full
            // shard count; there is no limit on how many foes are struck.
            foreach (Player e in SbSbrUtil.Enemies(player))
            {
                if (!SbMagnet.By(e, player.playerID)) continue;
                if (Vector2.Distance(e.transform.position, transform.position) > range) continue;
                Shards(e, shards);
                struck++;
            }
            if (struck > 0)
            {
                // The configured cooldown applies, with a floor of 0.5 s, only when at least one
                // foe was struck.
                readyAt = Time.time + Mathf.Max(0.5f, SbSbrCfg.TbCooldown.Value);
                StandSpirit.Play(player, "summon", 0.45f, Vector2.up, null);
                SbLog.Once("tb_shards", "Tomb of the Boom: iron shards fly at " + struck + " magnetised foe(s).");
                return;
            }

            // Otherwise the nearest foe within half the range gets the magnet
            Player hit = SbAim.Nearest(player, transform.position, range * 0.5f);
            if (hit == null) return;
            // Magnetising uses a fixed 1.5 s cooldown instead of the shard cooldown.
            readyAt = Time.time + 1.5f;
            // The block cooldown is divided by the time scale held to 0.5–1, so slowed time
            // lengthens it: a 4 s cooldown at timeScale 0.5 becomes 8 s.
            float blocked = data.block != null
                ? data.block.Cooldown() / Mathf.Clamp(TimeHandler.timeScale, 0.5f, 1.0f) : 0f;
            // Asks for a magnet lasting at least the block cooldown plus 0.75 s; Magnetize caps
            // that at 8 s, so 8 + 0.75 still yields 8.
            Magnetize(player, hit, data.block != null ? blocked + 0.75f : 0f);
            StandSpirit.Play(player, "throw", 0.35f,
                (Vector2)hit.transform.position - (Vector2)transform.position, null);
        }

        /// <summary>
        /// Plays the shard visuals locally and on the other clients, then schedules n damage hits
        /// on this machine only. Hit i comes after 0.22 + 0.05·i seconds, the same time the visual
        /// shard i takes to reach the target. Each hit first checks again that the target is still
        /// an enemy and that the owner is alive.
        /// </summary>
        void Shards(Player t, int n)
        {
            SbTbShards(player.playerID, t.playerID, n);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbBoomEffect), nameof(SbTbShards),
                player.playerID, t.playerID, n);
            // Damage per shard is worked out once, when the shards are thrown, from the config
            // value (floored at 0) times the owner's damage scale.
            float dmg = Mathf.Max(0f, SbSbrCfg.TbShard.Value) * SbAim.DamageScale(player);
            // Copied into a local so the delayed callbacks use this player rather than reading the
            // component's field later.
            Player owner = player;
            for (int i = 0; i < n; i++)
                SbLater.After(0.22f + i * 0.05f, delegate
                {
                    if (!SbAim.IsEnemy(owner, t) || owner.data == null || owner.data.dead) return;
                    SbNet.Damage(owner, t, dmg, Vector2.up, false);
                });
        }

        /// <summary>
        /// Duration is the config value held to 0.3–8, raised to atLeast but never above 8. The
        /// call is skipped if the foe's current magnet from this owner already has more than secs −
        /// 0.4 left: with secs 3, 2.7 s left skips, while 2.5 s left refreshes.
        /// </summary>
        internal static void Magnetize(Player owner, Player t, float atLeast = 0f)
        {
            float secs = Mathf.Max(Mathf.Clamp(SbSbrCfg.TbMagnet.Value, 0.3f, 8f), Mathf.Min(atLeast, 8f));
            if (SbMagnet.Left(t, owner.playerID) > secs - 0.4f) return;
            // Applied on this machine first, then sent to the others, so the local timer is set
            // before the RPC goes out.
            SbTbMagnet(owner.playerID, t.playerID, secs);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbBoomEffect), nameof(SbTbMagnet),
                owner.playerID, t.playerID, secs);
            SbLog.Once("tb_magnet", "Tomb of the Boom: player " + t.playerID + " magnetised for "
                + secs.ToString("0.0") + "s.");
        }

        [UnboundRPC]
        public static void SbTbMagnet(int ownerID, int targetID, float seconds)
        {
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead) return;
            bool fresh = SbMagnet.Left(t, ownerID) <= 0f;
            // Overwrites the expiry with now + seconds.
            SbMagnet.Set(ownerID, targetID, seconds);
            SbMagnetFx.On(t, seconds);
            // Rings and sound are skipped while the target's body is not visible.
            if (!fresh || !BodyVisibility.Visible(t)) return;
            Vector2 c = t.transform.position;
            // The two rings swap their size arguments and use the two pole colours.
            Fx.Ring(c, 2.4f, 0.4f, SbColors.A(SbMagnetFx.North, 0.85f), 0.25f);
            Fx.Ring(c, 0.4f, 2.4f, SbColors.A(SbMagnetFx.South, 0.85f), 0.25f);
            Sfx.Play("sb_magnet", 0.75f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        [UnboundRPC]
        public static void SbTbShards(int ownerID, int targetID, int n)
        {
            Player t = Players.ById(targetID);
            if (t == null || t.data == null || t.data.dead) return;
            Vector2 c = t.transform.position;
            for (int i = 0; i < n; i++)
            {
                // Sides alternate and step outward every pair: i = 0, 1, 2, 3 give −1.6, 1.6,
                // −2.3, 2.3.
                float side = (i % 2 == 0 ? -1f : 1f) * (1.6f + 0.7f * (i / 2));
                // Each shard starts below the target and lower than the one before: y offset −2.6
                // for i = 0, −3.8 for i = 3.
                Vector2 from = c + new Vector2(side, -2.6f - 0.4f * i);
                // Velocity is the offset divided by 0.22 + 0.05·i, the same time passed to Drift
                // and used as the damage delay in Shards.
                Vector2 vel = (c - from) / (0.22f + i * 0.05f);
                // Falls back to the star sprite when no "sb_iron" sprite is found.
                Sprite shard = Fx.Sprite("sb_iron") ?? Visuals.StarSprite;
                Fx.Drift(shard, from, vel, 0.55f, Color.white, 0.22f + i * 0.05f, 900f * side);
                Fx.Sparks(from, Vector2.up, 60f, 3, 2f, 5f,
                    SbColors.A(new Color(0.45f, 0.5f, 0.6f), 0.9f), 0.25f);
            }
            Sfx.Play("sb_magnet", 0.85f, 1.35f);
        }
    }

    // ---------------------------------------------------------- the magnet, normalised
    // Magnet timers, keyed by the owner and the magnetised player.
    static class SbMagnet
    {
        /// <summary>
        /// Maps a packed owner/target key to an absolute Time.time expiry. Expired entries stay
        /// until ClearFrom or Clear removes them.
        /// </summary>
        static readonly Dictionary<long, float> Until = new Dictionary<long, float>();

        /// <summary>
        /// Owner goes in the high 32 bits and target in the low 32 bits, cast through uint so a
        /// negative target does not sign-extend over the owner: owner 1, target 2 gives
        /// 0x0000000100000002.
        /// </summary>
        static long Key(int owner, int target) { return ((long)owner << 32) | (uint)target; }

        /// <summary>
        /// Counts expired entries too, so a non-zero count does not mean any magnet is live;
        /// SbMagnetBullet uses it only as a quick early exit.
        /// </summary>
        internal static int Count { get { return Until.Count; } }

        internal static void Set(int owner, int target, float seconds)
        {
            Until[Key(owner, target)] = Time.time + seconds;
        }

        internal static float Left(Player t, int owner)
        {
            if (t == null) return 0f;
            float until;
            // Remaining seconds, or 0 when no entry exists or it has expired.
            return Until.TryGetValue(Key(owner, t.playerID), out until) ? Mathf.Max(0f, until - Time.time) : 0f;
        }

        internal static bool By(Player t, int owner) { return Left(t, owner) > 0f; }

        internal static void ClearFrom(int owner)
        {
            var drop = new List<long>();
            // Keys are gathered first because the dictionary cannot be changed while it is
            // enumerated; shifting right by 32 recovers the owner.
            foreach (long k in Until.Keys) if ((int)(k >> 32) == owner) drop.Add(k);
            foreach (long k in drop) Until.Remove(k);
        }

        /// <summary>
        /// Wipes every magnet of every owner.
        /// </summary>
        internal static void Clear() { Until.Clear(); }
    }

    // ---------------------------------------------------------- the bullet that heads for it
    // Bends the owner's bullet toward the nearest foe within 22 units who carries the owner's
    // magnet, at a capped turn rate.
    public class SbMagnetBullet : MonoBehaviour
    {
        MoveTransform move;
        Player owner;
        Player target;
        /// <summary>
        /// Countdown until the next target search.
        /// </summary>
        float retarget;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            SbLog.Once("tb_bullet", "Tomb of the Boom: magnet-seeking bullet set up for the first time.");
        }

        void Update()
        {
            // Does nothing when no magnet entries exist, when time is paused (d ≤ 0), or when the
            // bullet is nearly still (speed below 1).
            if (move == null || owner == null || SbMagnet.Count == 0) return;
            float d = TimeHandler.deltaTime;
            if (d <= 0f) return;
            Vector2 v = move.velocity;
            if (v.sqrMagnitude < 1f) return;
            retarget -= d;
            // Looks again every 0.12 s, and at once if the target is gone, has lost this owner's
            // magnet or is no longer an enemy.
            if (retarget <= 0f || target == null || !SbMagnet.By(target, owner.playerID)
                || !SbAim.IsEnemy(owner, target))
            {
                retarget = 0.12f;
                target = Pick();
            }
            if (target == null) return;
            Vector2 want = (Vector2)target.transform.position - (Vector2)transform.position;
            // Turn rate in degrees per second, held to 0–1440, plus half the SbHoly share: TbTurn
            // 360 with F = 1 gives 540, so at d = 0.02 the cap is 10.8°.
            float rate = Mathf.Clamp(SbSbrCfg.TbTurn.Value, 0f, 1440f) * (1f + 0.5f * SbHoly.F(owner));
            float cap = rate * d;
            // The signed angle from the velocity to the target is held within ±cap, then the
            // velocity is rotated by it with a 2D rotation. Speed and z are kept.
            float angle = Mathf.Clamp(Vector2.SignedAngle(v, want), -cap, cap) * Mathf.Deg2Rad;
            float ca = Mathf.Cos(angle), sa = Mathf.Sin(angle);
            move.velocity = new Vector3(v.x * ca - v.y * sa, v.x * sa + v.y * ca, move.velocity.z);
        }

        Player Pick()
        {
            Player best = null;
            // 484 is 22 squared, so only foes within 22 units qualify; ties go to the later foe
            // because only a larger distance is skipped.
            float bestSq = 484f;
            foreach (Player e in SbSbrUtil.Enemies(owner))
            {
                if (!SbMagnet.By(e, owner.playerID)) continue;
                float sq = ((Vector2)e.transform.position - (Vector2)transform.position).sqrMagnitude;
                if (sq > bestSq) continue;
                best = e;
                bestSq = sq;
            }
            return best;
        }
    }

    // ---------------------------------------------------------- the iron around a magnetised man
    // Two pole glows orbit a magnetised player while sparks of iron are drawn in toward him.
    public class SbMagnetFx : MonoBehaviour
    {
        /// <summary>
        /// Pole colours, shared with the rings drawn in SbTbMagnet.
        /// </summary>
        internal static readonly Color North = new Color(1f, 0.30f, 0.28f, 1f);
        internal static readonly Color South = new Color(0.30f, 0.55f, 1f, 1f);

        Player p;
        float until;
        float age;
        float timer;
        SpriteRenderer a;
        SpriteRenderer b;

        /// <summary>
        /// Keeps one component per player. The first call adds it with its two glow sprites. Later
        /// calls only push the end time to the later of its current value and now + seconds.
        /// </summary>
        internal static void On(Player t, float seconds)
        {
            var fx = t.GetComponent<SbMagnetFx>();
            if (fx == null)
            {
                fx = t.gameObject.AddComponent<SbMagnetFx>();
                fx.p = t;
                fx.a = Fx.MakeSprite("SV_SbMagnetN", Visuals.GlowSprite, SbColors.A(North, 0.8f), 18);
                fx.b = Fx.MakeSprite("SV_SbMagnetS", Visuals.GlowSprite, SbColors.A(South, 0.8f), 18);
            }
            fx.until = Mathf.Max(fx.until, Time.time + seconds);
        }

        /// <summary>
        /// Destroying each instance also removes its sprites through OnDestroy.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (SbMagnetFx fx in UnityEngine.Object.FindObjectsOfType<SbMagnetFx>())
                if (fx != null) Destroy(fx);
        }

        void Update()
        {
            // Removes itself when the player is gone or dead or the time is up; OnDestroy then
            // drops both sprites.
            if (p == null || p.data == null || p.data.dead || Time.time >= until)
            {
                Destroy(this);
                return;
            }
            age += Time.deltaTime;
            bool vis = BodyVisibility.Visible(p);
            // Hidden while the body is invisible, but age and the end time keep running.
            a.enabled = b.enabled = vis;
            if (!vis) return;
            float r = Players.Radius(p) * 1.5f;
            Vector2 at = p.transform.position;
            // The poles trace an ellipse at 5 rad/s, at full radius across and 0.55 of it up and
            // down; the second pole sits at the opposite point.
            Vector2 spin = new Vector2(Mathf.Cos(age * 5f), Mathf.Sin(age * 5f) * 0.55f) * r;
            a.transform.position = new Vector3(at.x + spin.x, at.y + spin.y, 0f);
            b.transform.position = new Vector3(at.x - spin.x, at.y - spin.y, 0f);
            a.transform.localScale = b.transform.localScale = Vector3.one * 0.55f;
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            // Emits at most one spark every 0.07 s.
            timer = 0.07f;
            // Each spark starts on a circle 2.2 times the orbit radius, and its velocity is 3.2
            // times the offset toward the player.
            Vector2 from = at + UnityEngine.Random.insideUnitCircle.normalized * r * 2.2f;
            Fx.Spark(from, (at - from) * 3.2f, 0.09f, SbColors.A(new Color(0.55f, 0.6f, 0.72f), 0.9f),
                0.28f, 17);
        }

        void OnDestroy()
        {
            if (a != null) Destroy(a.gameObject);
            if (b != null) Destroy(b.gameObject);
        }
    }

    // ---------------------------------------------------------- bullets of an active owner seek magnets
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    static class SbBoomBulletPatch
    {
        /// <summary>
        /// Runs after Gun.ApplyProjectileStats for each spawned projectile. It adds the seeker only
        /// when the shooter's effect is Active and the projectile has none yet. Exceptions are
        /// logged, not thrown.
        /// </summary>
        static void Postfix(Gun __instance, GameObject obj)
        {
            if (SbBoomEffect.Live <= 0 || obj == null || __instance == null || __instance.player == null) return;
            try
            {
                var boom = __instance.player.GetComponent<SbBoomEffect>();
                if (boom == null || !boom.Active || obj.GetComponent<SbMagnetBullet>() != null) return;
                obj.AddComponent<SbMagnetBullet>().Init(__instance.player);
            }
            catch (Exception e) { SbLog.Warn("tb_setup", "Magnet bullet setup: " + e.Message); }
        }
    }

    // ---------------------------------------------------------- a bullet's hit magnetises the foe
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    static class SbBoomHitPatch
    {
        static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID, bool wasBlocked)
        {
            // Acts only on the machine with control of the hit, for an unblocked hit on a
            // PhotonView (viewID −1 means none). Magnetize then sends the RPC to everyone else.
            if (SbBoomEffect.Live <= 0 || !___hasControl || wasBlocked || viewID == -1 || __instance == null) return;
            try
            {
                Player owner = __instance.ownPlayer;
                var boom = owner != null ? owner.GetComponent<SbBoomEffect>() : null;
                if (boom == null || !boom.Active) return;
                PhotonView view = PhotonView.Find(viewID);
                Player target = view != null ? view.GetComponent<Player>() : null;
                if (!SbAim.IsEnemy(owner, target)) return;
                SbBoomEffect.Magnetize(owner, target, 0f);
            }
            catch (Exception e) { SbLog.Warn("tb_hit", "Magnetise on hit: " + e.Message); }
        }
    }
}
