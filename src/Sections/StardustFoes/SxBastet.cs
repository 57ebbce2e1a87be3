/*
 * Tracks magnet stacks that the owner's hits put on foes, bends the owner's bullets toward the
 * most-stacked foe in range, and lets a block place an outlet that charges the first foe to touch
 * it to full. Local actions in OnHit, Scrap, OnBlock and the outlet check in Update work out their
 * values and then apply them through the static RPC handlers. Each handler is called locally first
 * and then sent to the other clients when networked, so every client runs the same handler with
 * the same arguments. SxMagnetBullet calls Strongest each frame to steer, and SxMagnetFx draws one
 * ring per stack on the target until the charge runs out. The static All list lets ResetAll clear
 * the state of every instance.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.StardustFoes
{
    /// <summary>
    /// BASTET.
    ///
    /// Every hit you land MAGNETIZES the foe: a rising stack, up to the configured
    /// maximum (at most six). Your bullets BEND toward the strongest magnetized foe
    /// in range; the more stacks, the tighter the turn.
    ///
    /// Hitting a foe who is already at full stack flings SCRAP METAL into them.
    ///
    /// BLOCK plugs in an OUTLET where you aim. The first foe who touches it before
    /// it runs out is magnetized to full at once.
    /// </summary>
    public class SxBastet : BlockTechnique
    {
        /// <summary>
        /// Time before which OnBlock refuses to place a new outlet; set by OnBlock and zeroed by
        /// ResetAll.
        /// </summary>
        float plugReadyAt;
        /// <summary>
        /// Time at which Update takes the outlet down; SxBaTouchRpc pulls it in to at most 0.35
        /// seconds ahead.
        /// </summary>
        float plugUntil;
        /// <summary>
        /// True while an outlet is out; SxBaPlugRpc sets it and Update clears it.
        /// </summary>
        bool plugged;
        /// <summary>
        /// Set once a foe has touched the current outlet, so only the first touch magnetizes;
        /// SxBaPlugRpc resets it for each new outlet.
        /// </summary>
        bool spent;
        /// <summary>
        /// Outlet position, already lifted 0.45 units off the surface along its normal.
        /// </summary>
        Vector2 plugAt;

        /// <summary>
        /// Keyed by target playerID and written only by SxBaMagnetRpc; StacksOn drops expired
        /// entries when it reads them.
        /// </summary>
        readonly Dictionary<int, Charge> charges = new Dictionary<int, Charge>();
        /// <summary>
        /// Keyed by target playerID: the time from which Scrap may fire on that target again.
        /// </summary>
        readonly Dictionary<int, float> scrapReady = new Dictionary<int, float>();

        /// <summary>
        /// Every live instance; Awake adds and OnDestroy removes, and ResetAll walks the list.
        /// </summary>
        internal static readonly List<SxBastet> All = new List<SxBastet>();

        /// <summary>A foe's magnetism: stack count and when it wears off.</summary>
        sealed class Charge
        {
            /// <summary>
            /// Clamped to 1..6 by SxBaMagnetRpc before it is stored.
            /// </summary>
            public int Stacks;
            /// <summary>
            /// Absolute Cine.Now time; the charge counts only while Cine.Now is strictly below it.
            /// </summary>
            public float Until;
        }

        protected override void Awake()
        {
            base.Awake();
            // Each Awake registration here is matched by a removal in OnDestroy.
            All.Add(this);
            SxLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            SxLive.Remove();
        }

        /// <summary>
        /// Clears stacks, scrap cooldowns and outlet flags on every instance; plugUntil and plugAt
        /// stay as they are, but with plugged false Update returns before reading them.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (SxBastet b in All)
            {
                if (b == null) continue;
                b.charges.Clear();
                b.scrapReady.Clear();
                b.plugged = false;
                b.spent = false;
                b.plugReadyAt = 0f;
            }
        }

        /// <summary>Live stack count on a foe; expired charges are dropped.</summary>
        internal int StacksOn(Player t)
        {
            Charge held;
            // A null target or a foe with no entry has zero stacks.
            if (t == null || !charges.TryGetValue(t.playerID, out held)) return 0;
            // Expired charges are removed, so the next OnHit counts up from zero; e.g. Until 10.0
            // and Now 10.0 already counts as expired.
            if (Cine.Now < held.Until) return held.Stacks;
            charges.Remove(t.playerID);
            return 0;
        }

        /// <summary>The most magnetized foe in range; ties go to the nearest.</summary>
        internal Player Strongest(Vector2 from, float range, out int stacks)
        {
            // The first magnetized foe in range always wins because stacks starts at 0; a later
            // foe wins with more stacks, or with equal stacks when closer. E.g. A with 3 stacks at
            // distance 5 loses to B with 3 at distance 2, and both lose to C with 4 at distance 8
            // if the range is at least 8. With none found, it returns null and stacks 0.
            stacks = 0;
            Player best = null;
            float bestSqr = range * range;
            foreach (Player foe in SxAim.Enemies(player))
            {
                int s = StacksOn(foe);
                if (s <= 0) continue;
                float sqr = ((Vector2)foe.transform.position - from).sqrMagnitude;
                // Range is compared squared to avoid a square root.
                if (sqr > range * range) continue;
                if (s > stacks || (s == stacks && sqr < bestSqr))
                {
                    best = foe;
                    stacks = s;
                    bestSqr = sqr;
                }
            }
            return best;
        }

        /// <summary>
        /// Stack cap from config held to 1..6, e.g. 10 becomes 6 and 0 becomes 1.
        /// </summary>
        static int Max { get { return Mathf.Clamp(SxCfg.BaMaxStacks.Value, 1, 6); } }

        /// <summary>
        /// The handler replaces the target's charge rather than adding to it, so callers pass the
        /// final stack count and duration.
        /// </summary>
        void Magnetize(Player target, int stacks, float secs)
        {
            SxBaMagnetRpc(player.playerID, target.playerID, stacks, secs);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxBastet), "SxBaMagnetRpc", new object[] { player.playerID, target.playerID, stacks, secs });
        }

        /// <summary>One more stack per hit; a hit on a full stack scraps.</summary>
        internal void OnHit(Player owner, Player target)
        {
            // Hits land while the owner is frozen by TimeStop add nothing.
            if (TimeStop.IsFrozen(owner)) return;
            int before = StacksOn(target);
            // With Max 4: before 3 gives now 4 and no scrap, and the next hit has before 4, stays
            // at 4 and scraps. Each hit also renews the duration, clamped to 0.5..6 seconds.
            int now = Mathf.Min(Max, before + 1);
            Magnetize(target, now, Mathf.Clamp(SxCfg.BaSeconds.Value, 0.5f, 6f));
            if (before >= Max) Scrap(target);
            SxLog.Once("ba_hit", string.Format("Bastet magnetized a foe for the first time ({0} stack(s)).", now));
        }

        void Scrap(Player target)
        {
            float readyAt;
            // Per-target cooldown; a target hit again while still cooling gets its stack renewed
            // in OnHit but no scrap.
            if (scrapReady.TryGetValue(target.playerID, out readyAt) && Cine.Now < readyAt) return;
            // The cooldown is stamped before the bolt-count check, so it starts even when the
            // count is zero.
            scrapReady[target.playerID] = Cine.Now + Mathf.Clamp(SxCfg.BaScrapCooldown.Value, 0.3f, 6f);
            int count = Mathf.Clamp(SxCfg.BaScrapBolts.Value, 0, 8);
            if (count <= 0) return;
            // Total damage is the per-bolt value (at least 0) times SxNet.Scale(player) times the
            // bolt count, dealt in one call; e.g. 3 bolts of 4 at scale 1 deal 12.
            float damage = Mathf.Max(0f, SxCfg.BaScrapDamage.Value) * SxNet.Scale(player) * count;
            // The seed is sent with the RPC so SxBaScrapRpc draws the same bolt layout on every
            // client.
            int seed = Random.Range(1, 100000);
            SxBaScrapRpc(target.playerID, count, seed);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxBastet), "SxBaScrapRpc", new object[] { target.playerID, count, seed });
            SxNet.Damage(target, player, Vector2.up, damage);
            SxLog.Once("ba_scrap", "Bastet: scrap metal flew into a fully magnetized foe for the first time.");
        }

        /// <summary>Plug in the outlet on the terrain along the aim, else below.</summary>
        protected override void OnBlock()
        {
            // Only the owner's local client places outlets, and only when alive, off cooldown and
            // not frozen.
            if (!IsLocal || !Alive || Cine.Now < plugReadyAt || TimeStop.IsFrozen(player)) return;
            // An evolved Bastet returns before the cooldown is set.
            if (StandRules.Evolved(player, "Bastet")) return;
            plugReadyAt = Cine.Now + Mathf.Clamp(SxCfg.BaPlugCooldown.Value, 1f, 7f);
            Vector2 aim = AimOwner();
            Vector2 from = transform.position;
            float reach = Mathf.Clamp(SxCfg.BaPlugReach.Value, 1f, 20f);
            Vector2 at, normal;
            // First a cast along the aim up to reach; on a miss, a 20-unit cast down from the aim
            // end point clamped inside the map; on a second miss, the ground below within 6 units
            // with an upward normal.
            if (!Technique.CastTerrainHit(from, aim, reach, out at, out normal)
                && !Technique.CastTerrainHit(MapBounds.Clamp(from + aim * reach, 1f), Vector2.down, 20f, out at, out normal))
            {
                at = SxAim.GroundBelow(from, 6f);
                normal = Vector2.up;
            }
            // A near-zero normal falls back to up so the 0.45 offset below always has a direction.
            if (normal.sqrMagnitude < 0.01f) normal = Vector2.up;
            at += normal.normalized * 0.45f;
            // Clamped to 1..12 here; the handler clamps plugUntil again to 0.5..12.
            float secs = Mathf.Clamp(SxCfg.BaPlugSeconds.Value, 1f, 12f);
            SxBaPlugRpc(player.playerID, at.x, at.y, secs);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxBastet), "SxBaPlugRpc", new object[] { player.playerID, at.x, at.y, secs });
            SxLog.Once("ba_plug", "Bastet: the outlet was plugged in for the first time.");
        }

        void Update()
        {
            // Runs on every client holding an outlet, since SxBaPlugRpc sets plugged everywhere.
            if (!plugged) return;
            // On expiry or the owner's death, each client takes the outlet down and snaps the
            // owner's figure back.
            if (Cine.Now >= plugUntil || !Alive)
            {
                plugged = false;
                if (player != null) SxFigureDriver.SnapHome(player);
                return;
            }
            // Only the owner's client checks for a touch, and only until the outlet is spent.
            if (spent || !IsLocal || TimeStop.IsFrozen(player)) return;
            float touch = Mathf.Clamp(SxCfg.BaPlugTouch.Value, 0.3f, 4f);
            foreach (Player foe in SxAim.Enemies(player))
            {
                // Touch range is the clamped touch distance plus the foe's own radius.
                if (Vector2.Distance(foe.transform.position, plugAt) > touch + Players.Radius(foe)) continue;
                // Full stacks for the normal charge time plus one second.
                Magnetize(foe, Max, Mathf.Clamp(SxCfg.BaSeconds.Value, 0.5f, 6f) + 1f);
                SxBaTouchRpc(player.playerID, foe.playerID);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SxBastet), "SxBaTouchRpc", new object[] { player.playerID, foe.playerID });
                SxLog.Once("ba_touch", "Bastet: a foe touched the outlet for the first time (fully magnetized).");
                // Returning after the first foe means one outlet magnetizes at most one foe.
                return;
            }
        }

        [UnboundRPC]
        public static void SxBaMagnetRpc(int ownerID, int targetID, int stacks, float seconds)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            // Missing owner, missing component or missing target makes the call a no-op on that
            // client.
            SxBastet bastet = owner != null ? owner.GetComponent<SxBastet>() : null;
            if (bastet == null || target == null) return;
            // Stacks and seconds are clamped again here, whatever the sender passed, and any older
            // charge is replaced.
            bastet.charges[targetID] = new Charge
            {
                Stacks = Mathf.Clamp(stacks, 1, 6),
                Until = Cine.Now + Mathf.Clamp(seconds, 0.2f, 8f)
            };
            SxMagnetFx.Show(target, Mathf.Clamp(stacks, 1, 6), Mathf.Clamp(seconds, 0.2f, 8f));
            // Pitch rises 0.1 per stack, e.g. 3 stacks play at 1.2.
            Sfx.Play("sx_magnet", 0.6f, 0.9f + 0.1f * stacks, 0f);
        }

        [UnboundRPC]
        public static void SxBaPlugRpc(int ownerID, float x, float y, float seconds)
        {
            Player owner = Players.ById(ownerID);
            SxBastet bastet = owner != null ? owner.GetComponent<SxBastet>() : null;
            if (bastet == null) return;
            bastet.plugged = true;
            // A new outlet starts untouched even if the last one was spent.
            bastet.spent = false;
            bastet.plugAt = new Vector2(x, y);
            bastet.plugUntil = Cine.Now + Mathf.Clamp(seconds, 0.5f, 12f);
            // Poses the owner's figure as planted at the outlet for the outlet's duration.
            SxFigureDriver.Teleport(owner, "planted", seconds, bastet.plugAt, true, null, 0f, null);
            Fx.Ring(bastet.plugAt, 0.2f, 1.8f, SxColors.A(SxColors.Magnet, 0.7f), 0.3f);
            Fx.Sparks(bastet.plugAt, Vector2.up, 360f, 8, 2f, 6f, SxColors.A(SxColors.Magnet, 0.85f), 0.25f, 0.1f);
            Sfx.Play("sx_plug", 0.7f, 1f, 0f);
        }

        [UnboundRPC]
        public static void SxBaTouchRpc(int ownerID, int targetID)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            SxBastet bastet = owner != null ? owner.GetComponent<SxBastet>() : null;
            if (bastet == null) return;
            Vector2 at = bastet.plugAt;
            // Ignores a touch on an outlet that is gone or already spent, so repeated touch calls
            // have no effect.
            if (!bastet.plugged || bastet.spent) return;
            bastet.spent = true;
            StandSpirit.PlayAt(owner, "zap", 0.35f, at);
            // The outlet ends at most 0.35 seconds later, leaving time for the zap before Update
            // removes it.
            bastet.plugUntil = Mathf.Min(bastet.plugUntil, Cine.Now + 0.35f);
            // The beam and sparks need the target; the zap, shake and sound play without it.
            if (target != null)
            {
                Fx.Beam(at, target.transform.position, 0.12f, SxColors.A(SxColors.Magnet, 0.85f), 0.2f);
                Fx.Sparks(target.transform.position, Vector2.up, 360f, 14, 3f, 9f, SxColors.A(SxColors.Magnet, 0.9f), 0.3f, 0.12f);
            }
            Fx.Shake(Vector2.up * 0.3f);
            Sfx.Play("sx_magnet", 1f, 0.8f, 0f);
        }

        [UnboundRPC]
        public static void SxBaScrapRpc(int targetID, int count, int seed)
        {
            Player target = Players.ById(targetID);
            if (target == null) return;
            // The same seed gives the same sequence on each client, so the bolts line up.
            System.Random dice = new System.Random(seed);
            Vector2 at = target.transform.position;
            for (int i = 0; i < Mathf.Clamp(count, 0, 8); i++)
            {
                // Each bolt starts at a random angle 4 to 6 units from the target; e.g. a first
                // draw of 0.25 gives an angle of pi/2, straight above. The bolts are visual only,
                // since Scrap deals the damage.
                float angle = (float)dice.NextDouble() * Mathf.PI * 2f;
                Vector2 from = at + new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * (4f + (float)dice.NextDouble() * 2f);
                Fx.Beam(from, at, 0.09f, SxColors.A(new Color(0.7f, 0.74f, 0.8f), 0.85f), 0.18f);
                Fx.Spark(at, (from - at).normalized * 5f, 0.12f, SxColors.A(SxColors.Magnet, 0.9f), 0.25f, 18);
            }
            Fx.Shake(Vector2.up * 0.4f);
            Sfx.Play("sx_scrap", 0.8f, Random.Range(0.95f, 1.05f), 0f);
        }
    }

    /// <summary>
    /// Bends a bullet toward its owner's strongest magnetized foe; the turn rate
    /// grows with that foe's stack.
    /// </summary>
    public class SxMagnetBullet : MonoBehaviour
    {
        /// <summary>Caches</summary>
        MoveTransform move;
        /// <summary>
        /// Init fills these fields; until it is called, Update does nothing.
        /// </summary>
        Player owner;
        SxBastet bastet;
        /// <summary>
        /// Time left before the next trail spark.
        /// </summary>
        float spark;

        internal void Init(Player shooter)
        {
            owner = shooter;
            move = GetComponent<MoveTransform>();
            // Null when the shooter has no SxBastet, which stops all bending.
            bastet = shooter != null ? shooter.GetComponent<SxBastet>() : null;
        }

        void Update()
        {
            if (move == null || owner == null || bastet == null) return;
            // Bullets held by TimeStop keep their velocity.
            if (TimeStop.HeldMoves.Contains(move)) return;
            float dt = TimeHandler.deltaTime;
            if (dt <= 0f) return;
            Vector2 vel = move.velocity;
            // Bullets slower than 1 unit per second are not steered.
            if (vel.sqrMagnitude < 1f) return;

            int stacks;
            // Search range from config, never below 2.
            Player target = bastet.Strongest(transform.position, Mathf.Max(2f, SxCfg.BaRange.Value), out stacks);
            if (target == null) return;
            Vector2 to = (Vector2)target.transform.position - (Vector2)transform.position;
            if (to.sqrMagnitude < 0.01f) return;

            // The turn is capped at TurnPerStack times stacks times dt degrees. E.g. 90 per stack,
            // 2 stacks and dt 0.02 allow 3.6 degrees this frame; a target only 2 degrees off is
            // turned onto fully.
            float angle = Vector2.SignedAngle(vel, to);
            float maxTurn = Mathf.Max(0f, SxCfg.BaTurnPerStack.Value) * stacks * dt;
            float turn = Mathf.Clamp(angle, -maxTurn, maxTurn) * Mathf.Deg2Rad;
            // A 2D rotation of the velocity keeps its speed and its z component.
            float cos = Mathf.Cos(turn);
            float sin = Mathf.Sin(turn);
            move.velocity = new Vector3(vel.x * cos - vel.y * sin, vel.x * sin + vel.y * cos, move.velocity.z);

            spark -= dt;
            if (spark > 0f) return;
            // Spark trail is limited to one per 0.05 seconds of bending.
            spark = 0.05f;
            Fx.Spark(transform.position, Random.insideUnitCircle * 2f, 0.08f, SxColors.A(SxColors.Magnet, 0.8f), 0.15f, 16);
            SxLog.Once("ba_bend", "Bastet: a bullet bent toward a magnetized foe for the first time.");
        }
    }

    /// <summary>
    /// The magnetism's face over the target: one spinning ring per stack, with
    /// sparks, until it wears off.
    /// </summary>
    public class SxMagnetFx : MonoBehaviour
    {
        /// <summary>Caches</summary>
        Player player;
        /// <summary>
        /// until is the expiry time; clock drives the ring spin; zap counts down to the next spark.
        /// </summary>
        float until, clock, zap;
        int stacks;
        /// <summary>
        /// Ring sprites parented to the target; the list only grows, and rings beyond the current
        /// stack count are hidden.
        /// </summary>
        readonly List<SpriteRenderer> arcs = new List<SpriteRenderer>();

        /// <summary>Stack on.</summary>
        /// <param name="p">Target.</param>
        /// <param name="stacks">Stack count.</param>
        /// <param name="seconds">Seconds.</param>
        internal static void Show(Player p, int stacks, float seconds)
        {
            // Reuses the target's existing effect, so a new charge updates the stack count and
            // expiry instead of stacking components.
            SxMagnetFx fx = p.GetComponent<SxMagnetFx>() ?? p.gameObject.AddComponent<SxMagnetFx>();
            fx.player = p; fx.stacks = stacks; fx.until = Cine.Now + seconds;
            // Adds rings until there is one per stack; e.g. going from 2 stacks to 4 makes two
            // more.
            while (fx.arcs.Count < stacks) fx.arcs.Add(SxSprites.Make("MagnetArc",
                Fx.RingSprite, SxColors.A(SxColors.Magnet, 0.6f), 18, p.transform));
            Fx.Sparks(p.transform.position, Vector2.up, 360f, 6 + 2 * stacks, 3f, 8f, SxColors.A(SxColors.Magnet, 0.9f), 0.25f, 0.1f);
        }

        void Update()
        {
            // Removes itself when the target is gone or the charge time has passed; OnDestroy then
            // deletes the rings.
            if (player == null || Cine.Now >= until) { Destroy(this); return; }
            clock += Time.deltaTime;
            bool vis = BodyVisibility.Visible(player);
            // The rings are children of the target, so the radius is divided by its x scale to
            // keep the ring size in world units.
            float inv = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float r = Players.Radius(player) * inv;
            for (int i = 0; i < arcs.Count; i++)
            {
                SpriteRenderer a = arcs[i];
                if (a == null) continue;
                a.enabled = vis && i < stacks;
                // Ring i is r times (2.6 + 0.55i) wide and flattened to 45% height; even rings
                // spin one way and odd rings the other, e.g. ring 1 turns at -140 degrees per
                // second from a 60-degree offset.
                float size = r * (2.6f + 0.55f * i);
                a.transform.localScale = new Vector3(size, size * 0.45f, 1f);
                a.transform.localRotation = Quaternion.Euler(0f, 0f,
                    clock * (90f + 50f * i) * (i % 2 == 0 ? 1f : -1f) + i * 60f);
            }
            zap -= Time.deltaTime;
            // Sparks only while the body is visible, at most one per 0.14 seconds.
            if (!vis || zap > 0f) return;
            zap = 0.14f;
            Fx.Spark((Vector2)player.transform.position + Random.insideUnitCircle * r * 1.4f * player.transform.localScale.x,
                Random.insideUnitCircle * 4f, 0.1f, SxColors.A(Color.Lerp(SxColors.Magnet, Color.white, 0.3f), 0.9f), 0.12f, 19);
        }

        void OnDisable()
        {
            // Disabling the target removes the effect along with its rings.
            Destroy(this);
        }

        void OnDestroy()
        {
            foreach (SpriteRenderer a in arcs)
                if (a != null) Destroy(a.gameObject);
            arcs.Clear();
        }
    }
}
