/*
 * Runs the per-player fusion techniques and the network verbs they share. Each SfNet verb calls
 * its RPC body locally and, when Players.Networked, sends the same RPC to the other machines; each
 * body then decides what applies on that machine, for example SfLaunchRpc only moves a target
 * where it is local. SfAim picks targets, SfStacks keeps per-player counters that expire, and
 * SfTechnique keeps every live technique in a static list, routes block events to OnBlock and
 * resets each one through ResetAll. The four effects react to the owner's bullet hits, and Thermal
 * also reacts to block, by building stacks and then calling SfNet verbs.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.GoldenWind;
using StandverseCards.Util;

// SfTechnique base, stack trackers, damage/launch/heal/silence wrappers, and
// the four effect behaviours. Every technique acts on its owner's own machine
// where needed — hits, blocks and bullets are local events — and damage always
// FLOWS THROUGH the victim's machine, so shields and block still decide.
namespace StandverseCards.Sections.StandFusion
{
    /// <summary>Shared verbs. Each one runs locally and is relayed to the other
    /// machines.</summary>
    internal static class SfNet
    {
        /// <summary>
        /// Reflection handle to PlayerVelocity's "velocity" field. The launch and own-velocity
        /// verbs check it for null before use.
        /// </summary>
        internal static readonly FieldInfo VelocityField =
            AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// A block within the last 0.3 seconds counts as still blocking. Damage uses this to refuse
        /// Stand damage.
        /// </summary>
        internal static bool Blocking(Player t)
        {
            return t != null && t.data != null && t.data.block != null
                && t.data.block.sinceBlock < 0.3f;
        }

        /// <summary>
        /// An enemy is a different, living player on another team whose GameObject is active in the
        /// hierarchy. A null owner or target is never an enemy.
        /// </summary>
        internal static bool IsEnemy(Player owner, Player t)
        {
            return owner != null && t != null && t != owner && t.data != null
                && !t.data.dead && t.teamID != owner.teamID
                && t.gameObject.activeInHierarchy;
        }

        /// <summary>
        /// Damage multiplier taken from the player's gun through Technique.DamageScale. Null is
        /// passed when the player or its weapon handler is missing, and DamageScale handles that
        /// case.
        /// </summary>
        internal static float Scale(Player p)
        {
            return Technique.DamageScale(p != null && p.data != null
                && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null);
        }

        /// <summary>Blockable damage through Damagable.CallTakeDamage, so shields
        /// and block still apply. Returns false when the target is gone or
        /// blocking.</summary>
        internal static bool Damage(Player dealer, Player target, Vector2 dir, float dmg)
        {
            if (target == null || target.data == null || target.data.dead || target.data.healthHandler == null)
                return false;
            // A target that blocked within the last 0.3s takes no Stand damage.
            if (Blocking(target))
                return false;
            // Zero or negative damage still reports as landed without calling CallTakeDamage, so a
            // caller's on-land effects, such as a launch, still run.
            if (dmg <= 0f)
                return true;
            // The direction is normalized and multiplied by dmg, so the vector's length carries
            // the damage. For example, dir (3,4) with dmg 10 becomes (6,8). A near-zero direction
            // falls back to straight up.
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            target.data.healthHandler.CallTakeDamage(d * dmg,
                target.transform.position, null, dealer, true);
            return true;
        }

        /// <summary>UNBLOCKABLE damage — TakeDamage with block ignored, run on
        /// every machine. The caller has already applied any scaling: this layer
        /// adds NOTHING else.</summary>
        internal static void TrueDamage(Player dealer, Player target, Vector2 dir, float dmg)
        {
            if (target == null || dmg <= 0f) return;
            Vector2 d = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.up;
            // -1 is sent when there is no dealer.
            int dealerId = dealer != null ? dealer.playerID : -1;
            // The local call runs first and the relay reaches the others, so each machine applies
            // the damage once. Offline, only the local call runs.
            SfTrueDamageRpc(target.playerID, dealerId, d.x, d.y, dmg);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfNet), nameof(SfTrueDamageRpc),
                    new object[] { target.playerID, dealerId, d.x, d.y, dmg });
        }

        [UnboundRPC]
        public static void SfTrueDamageRpc(int targetID, int dealerID, float dx, float dy, float dmg)
        {
            // Unlike Damage, this path has no Blocking check and runs on every machine that
            // receives it.
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead
                || target.data.healthHandler == null) return;
            try
            {
                target.data.healthHandler.TakeDamage(new Vector2(dx, dy) * dmg,
                    target.transform.position, null, Players.ById(dealerID),
                    true, true);
            }
            catch (Exception e)
            {
                SfLog.Warn("truedmg", "Unblockable damage: " + e.Message);
            }
        }

        /// <summary>Impulse applied on the TARGET's own machine (its PlayerVelocity
        /// is real). Time Stop may defer it.</summary>
        internal static void Launch(Player target, Vector2 velocity, float flying, bool replace)
        {
            // Near-zero impulses are dropped before anything is sent.
            if (target == null || velocity.sqrMagnitude < 0.0001f) return;
            SfLaunchRpc(target.playerID, velocity.x, velocity.y, flying, replace);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfNet), nameof(SfLaunchRpc),
                    new object[] { target.playerID, velocity.x, velocity.y, flying, replace });
        }

        [UnboundRPC]
        public static void SfLaunchRpc(int targetID, float vx, float vy, float flying, bool replace)
        {
            Player target = Players.ById(targetID);
            // Only the machine where the target is local moves it; every other machine returns
            // here after receiving the RPC.
            if (target == null || target.data == null || target.data.dead
                || !Players.IsLocal(target.data))
                return;
            Vector2 dir = new Vector2(vx, vy);
            // When Time Stop takes the impulse (Defer returns true), nothing is applied now.
            if (TimeStop.Defer(target, dir))
                return;
            PlayerVelocity pv = target.data.playerVel;
            if (pv == null || VelocityField == null) return;
            try
            {
                Vector2 cur = (Vector2)VelocityField.GetValue(pv);
                // replace overwrites the velocity; otherwise the impulse is added. For example,
                // current (2,0) plus (0,5) gives (2,5), while replace gives (0,5).
                VelocityField.SetValue(pv, replace ? dir : cur + dir);
                HealthHandler hh = target.data.healthHandler;
                // flyingFor only grows here, so a longer existing value is kept.
                if (hh != null && flying > 0f)
                    hh.flyingFor = Mathf.Max(hh.flyingFor, flying);
            }
            catch (Exception e)
            {
                SfLog.Warn("launch", "Knockback: " + e.Message);
            }
        }

        /// <summary>Heals the player on every machine.</summary>
        internal static void Heal(Player p, float amount)
        {
            // A null player or non-positive amount sends nothing.
            if (p == null || amount <= 0f) return;
            SfHealRpc(p.playerID, amount);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfNet), nameof(SfHealRpc),
                    new object[] { p.playerID, amount });
        }

        [UnboundRPC]
        public static void SfHealRpc(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null)
                return;
            try
            {
                p.data.healthHandler.Heal(amount);
            }
            catch (Exception e)
            {
                SfLog.Warn("heal", "Heal: " + e.Message);
            }
        }

        /// <summary>Slow, capped at 0.9, applied on every machine.</summary>
        internal static void Slow(Player p, float amount)
        {
            if (p == null || amount <= 0f) return;
            // The relayed value is the capped one, so a requested 1.5 arrives as 0.9 on every
            // machine.
            float capped = Mathf.Clamp(amount, 0f, 0.90f);
            SfSlowRpc(p.playerID, capped);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfNet), nameof(SfSlowRpc),
                    new object[] { p.playerID, capped });
        }

        [UnboundRPC]
        public static void SfSlowRpc(int playerID, float amount)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.stats == null)
                return;
            try
            {
                // RPCA_AddSlow applies on the executing machine (its flash,
                // its slow) — never re-broadcast.
                p.data.stats.RPCA_AddSlow(amount, false);
            }
            catch (Exception e)
            {
                SfLog.Warn("slow", "Slow: " + e.Message);
            }
        }

        /// <summary>Lock the target's attacks for a beat (FullAuto's silence verb).</summary>
        internal static void Silence(Player p, float seconds)
        {
            // A null player or non-positive duration sends nothing.
            if (p == null || seconds <= 0f) return;
            SfSilenceRpc(p.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfNet), nameof(SfSilenceRpc),
                    new object[] { p.playerID, seconds });
        }

        [UnboundRPC]
        public static void SfSilenceRpc(int playerID, float seconds)
        {
            Player p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead || p.data.silenceHandler == null)
                return;
            try
            {
                // The duration is clamped again on the receiving side to 0.05 to 4 seconds, so a
                // relayed 10 becomes 4.
                p.data.silenceHandler.RPCA_AddSilence(Mathf.Clamp(seconds, 0.05f, 4f));
            }
            catch (Exception e)
            {
                SfLog.Warn("silence", "Silence: " + e.Message);
            }
        }

        /// <summary>Erases opposing bullets in a capsule — on EVERY machine,
        /// sparing the protected owner.</summary>
        internal static void EraseBullets(Player protect, Vector2 a, Vector2 b, float radius, int colorIndex)
        {
            // Nothing is erased without a player to protect.
            if (protect == null) return;
            SfEraseRpc(protect.playerID, a.x, a.y, b.x, b.y, radius, colorIndex);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SfNet), nameof(SfEraseRpc),
                    new object[] { protect.playerID, a.x, a.y, b.x, b.y, radius, colorIndex });
        }

        [UnboundRPC]
        public static void SfEraseRpc(int protectID, float ax, float ay, float bx, float by,
            float radius, int colorIndex)
        {
            try
            {
                // Each machine clamps the radius to 0.1 to 12, resolves the protected player from
                // its ID and maps the colour index before erasing.
                Bullets.EraseInCapsule(new Vector2(ax, ay), new Vector2(bx, by),
                    Mathf.Clamp(radius, 0.1f, 12f), Players.ById(protectID),
                    SfColors.Index(colorIndex));
            }
            catch (Exception e)
            {
                SfLog.Warn("erase", "Bullet erase: " + e.Message);
            }
        }

        /// <summary>SHOOTER-local: sets the owner's own velocity, only on the
        /// owner's machine.</summary>
        internal static void SetOwnVelocity(Player p, Vector2 v)
        {
            // Nothing is relayed and machines where p is not local do nothing, so only the owner's
            // machine changes this velocity.
            if (p == null || p.data == null || p.data.playerVel == null
                || VelocityField == null || !Players.IsLocal(p.data)) return;
            try
            {
                VelocityField.SetValue(p.data.playerVel, v);
            }
            catch (Exception e)
            {
                SfLog.Warn("ownvel", "Velocity: " + e.Message);
            }
        }
    }

    /// <summary>Shared targeting: Stand positions; the line test reuses
    /// the basics' terrain hit test.</summary>
    internal static class SfAim
    {
        /// <summary>
        /// Returns the Stand's position measured from the player. Within 0.05 units it is the
        /// player's own position; otherwise Technique.Ahead is called from home along the unit
        /// direction for the full distance.
        /// </summary>
        internal static Vector2 SpiritOrigin(Player p)
        {
            if (p == null) return Vector2.zero;
            Vector2 home = (Vector2)p.transform.position;
            Vector2 pos = StandSpirit.PositionOf(p);
            Vector2 delta = pos - home;
            float len = delta.magnitude;
            return len < 0.05f ? home : Technique.Ahead(home, delta / len, len);
        }

        internal static Player Nearest(Player owner, Vector2 from, float range, bool needLine)
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null || owner == null) return null;
            Player best = null;
            // bestSq starts at range squared and shrinks to each accepted enemy's distance, so the
            // loop ends on the closest one. For example, with range 10, a foe at 6 is taken, and
            // after that only foes closer than 6 replace it.
            float bestSq = range * range;
            foreach (Player p in pm.players)
            {
                if (!SfNet.IsEnemy(owner, p)) continue;
                Vector2 to = (Vector2)p.transform.position - from;
                float sq = to.sqrMagnitude;
                if (sq > bestSq) continue;
                Vector2 hit, norm;
                // With needLine set, a terrain hit on the straight line to the foe rules it out.
                // Foes within 0.1 units skip the test.
                if (needLine && sq > 0.01f && Technique.CastTerrainHit(
                    from, to.normalized, Mathf.Sqrt(sq), out hit, out norm)) continue;
                best = p;
                bestSq = sq;
            }
            return best;
        }

        internal static List<Player> InRadius(Player owner, Vector2 at, float radius)
        {
            List<Player> hits = new List<Player>();
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return hits;
            foreach (Player p in pm.players)
            {
                if (!SfNet.IsEnemy(owner, p)) continue;
                // The radius reaches the player's body, not just its center.
                float eff = radius + Players.Radius(p);
                // For example, radius 3 and a body radius of 0.5 reach centres up to 3.5 away.
                if (((Vector2)p.transform.position - at).sqrMagnitude <= eff * eff)
                    hits.Add(p);
            }
            return hits;
        }

        internal static Player FromView(int viewID)
        {
            // -1 means no view. Otherwise the view's Player component is returned, or null when
            // the view or component is missing.
            if (viewID == -1) return null;
            PhotonView pv = PhotonView.Find(viewID);
            return pv != null ? pv.GetComponent<Player>() : null;
        }
    }

    /// <summary>Common ground for the fusion techniques: the basics' Technique
    /// lifecycle plus a shared readiness clock and a per-point reset hook.</summary>
    public abstract class SfTechnique : Technique
    {
        /// <summary>
        /// Every technique adds itself here in Awake and removes itself in OnDestroy; ResetAll
        /// walks this list.
        /// </summary>
        internal static readonly List<SfTechnique> All = new List<SfTechnique>();
        /// <summary>
        /// Cine.Now time before which Ready is false. Techniques push it forward after acting, and
        /// ResetForPoint sets it back to 0.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Starts at -10 so the first block is not mistaken for a repeat by the 0.1s edge.
        /// </summary>
        private float lastBlock = -10f;
        /// <summary>
        /// The Block subscribed in Start, kept so OnDestroy unsubscribes from the same instance
        /// even if data.block changes.
        /// </summary>
        private Block boundBlock;

        protected virtual bool UsesBlock { get { return false; } }
        /// <summary>
        /// Acting needs a local owner that is alive and not frozen by Time Stop.
        /// </summary>
        protected bool CanAct { get { return IsLocal && Alive && !TimeStop.IsFrozen(player); } }
        protected bool Ready { get { return Cine.Now >= readyAt; } }

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected virtual void Start()
        {
            // Only techniques that override UsesBlock to true subscribe to BlockAction.
            if (!UsesBlock) return;
            boundBlock = data != null ? data.block : null;
            if (boundBlock != null)
                boundBlock.BlockAction += HandleBlock;
        }

        protected virtual void OnDestroy()
        {
            All.Remove(this);
            if (boundBlock != null)
                boundBlock.BlockAction -= HandleBlock;
            boundBlock = null;
        }

        /// <summary>
        /// The block trigger type is ignored; every trigger passes through the same edge check, and
        /// exceptions from OnBlock are logged instead of propagating into the block event.
        /// </summary>
        private void HandleBlock(BlockTrigger.BlockTriggerType trigger)
        {
            try
            {
                if (data == null || player == null) return;
                // The 0.1s edge keeps one block = one response.
                if (Cine.Now - lastBlock < 0.1f) return;
                lastBlock = Cine.Now;
                OnBlock();
            }
            catch (Exception e) { SfLog.Warn("block_" + GetType().Name, GetType().Name + " block: " + e); }
        }

        protected virtual void OnBlock() { }

        /// <summary>Bullet setup hook for the owner's bullets.</summary>
        internal virtual void OnBulletSetup(GameObject bullet, int kind) { }

        /// <summary>Owner-machine bullet hit: hasControl marks the owner's own
        /// hit, wasBlocked a hit the victim blocked.</summary>
        internal virtual void OnBulletHit(ProjectileHit hit, Player target, Vector2 point,
            bool hasControl, bool wasBlocked) { }

        internal virtual void OnTriggerPull() { }

        /// <summary>Clears the readiness clock and whatever each technique adds
        /// below.</summary>
        internal virtual void ResetForPoint()
        {
            // Only the clock is cleared here; overrides add their own stack clearing after calling
            // this.
            readyAt = 0f;
        }

        internal static void ResetAll()
        {
            // The loop iterates over a copy, so a reset that adds or removes techniques cannot
            // break the enumeration. The null check also catches destroyed Unity objects, and one
            // failing reset is logged while the rest still run.
            foreach (SfTechnique t in All.ToArray())
            {
                if (t == null) continue;
                try { t.ResetForPoint(); }
                catch (Exception e) { SfLog.Warn("reset_" + t.GetType().Name, "Reset: " + e.Message); }
            }
        }

        internal float Scale { get { return SfNet.Scale(player); } }
    }

    /// <summary>Per-target stack count with a refresh window — the shared
    /// clock for every stack mechanic.</summary>
    internal sealed class SfStacks
    {
        /// <summary>
        /// Both dictionaries are keyed by playerID and always hold the same keys, which Get relies
        /// on when it indexes until directly.
        /// </summary>
        private readonly Dictionary<int, int> count = new Dictionary<int, int>();
        private readonly Dictionary<int, float> until = new Dictionary<int, float>();

        /// <summary>
        /// Expiry is lazy: an entry past its until time is removed when read and reads as 0. For
        /// example, Set(t, 3, 2) at time 5 reads 3 until time 7, then 0.
        /// </summary>
        internal int Get(Player t)
        {
            int c;
            if (t == null || !count.TryGetValue(t.playerID, out c)) return 0;
            if (Cine.Now >= until[t.playerID])
            {
                count.Remove(t.playerID);
                until.Remove(t.playerID);
                return 0;
            }
            return c;
        }

        /// <summary>
        /// Each Set restarts the window from now. A count of 0 or less deletes the entry instead of
        /// storing it.
        /// </summary>
        internal void Set(Player t, int n, float seconds)
        {
            if (t == null) return;
            if (n <= 0)
            {
                count.Remove(t.playerID);
                until.Remove(t.playerID);
                return;
            }
            count[t.playerID] = n;
            until[t.playerID] = Cine.Now + seconds;
        }

        /// <summary>
        /// Returns a copy of the keys, so callers may Set while iterating. Expired entries stay
        /// listed until a Get drops them.
        /// </summary>
        internal List<int> Ids()
        {
            return new List<int>(count.Keys);
        }

        internal void Clear()
        {
            count.Clear();
            until.Clear();
        }
    }

    // ---- Thermal : First Bomb -------------------------------------------------

    /// <summary>Thermal : First Bomb — bullet hits stack charges on foes; block
    /// detonates THIS OWNER's charges on every charged foe. A full stack of
    /// charges can be UNBLOCKABLE (TrueDamage). Releasing clears them
    /// (ResetForPoint).</summary>
    public class SfThermalEffect : SfTechnique
    {
        /// <summary>
        /// Effect index, size and colour index passed to SfFx.Send for each burst. The size grows
        /// 0.45 per charge, so 3 charges give 1.1 + 1.35 = 2.45.
        /// </summary>
        private const int ThermalBurst = 0;
        private const float BurstPower = 1.1f;
        private const float BurstPerCharge = 0.45f;
        private const int BurstColor = 4;

        private readonly SfStacks charges = new SfStacks();

        protected override bool UsesBlock { get { return true; } }

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point,
            bool hasControl, bool wasBlocked)
        {
            // Only the owner's own unblocked hits on a live enemy count. They do not count while
            // the owner is frozen, or when StandRules.Evolved reports true for this technique
            // name.
            if (!hasControl || wasBlocked || !SfNet.IsEnemy(player, target)
                || TimeStop.IsFrozen(player) || StandRules.Evolved(player, "Thermal First Bomb")) return;
            // Each hit adds one charge, up to the cap, and refreshes the timer.
            int max = Mathf.Clamp(SfCfg.TbMaxCharges.Value, 1, 8);
            float seconds = Mathf.Clamp(SfCfg.TbChargeSeconds.Value, 0.5f, 10f);
            // At the cap the count stays put but the timer still refreshes. For example, max 3
            // with 3 charges stays at 3 with a new window.
            int now = Mathf.Min(max, charges.Get(target) + 1);
            charges.Set(target, now, seconds);
            SfMarks.Show(target, SfMarks.Thermal, now, seconds);
            SfLog.Once("tb_charge", "Thermal First Bomb: a bullet stuck a thermal charge on an enemy for the first time.");
        }

        protected override void OnBlock()
        {
            if (!CanAct || !Ready || StandRules.Evolved(player, "Thermal First Bomb")) return;
            int max = Mathf.Clamp(SfCfg.TbMaxCharges.Value, 1, 8);

            // Detonate every charged foe: damage per charge, unblockable at the
            // cap when configured, a launch when it lands, then the charges clear.
            int detonations = 0;
            // Ids is a copy, so clearing charges inside the loop is allowed.
            foreach (int id in charges.Ids())
            {
                Player t = Players.ById(id);
                // A player no longer found is null, which Get reads as 0. An expired entry also
                // reads as 0, and both are skipped.
                int c = charges.Get(t);
                if (c <= 0 || !SfNet.IsEnemy(player, t)) continue;
                // The count is already held in c, so the entry is cleared before damage is dealt.
                charges.Set(t, 0, 0f);
                SfMarks.Show(t, SfMarks.Thermal, 0, 0.05f);
                Vector2 at = t.transform.position;
                Vector2 away = at - (Vector2)player.transform.position;
                away = away.sqrMagnitude > 0.01f ? away.normalized : Vector2.up;
                // Damage grows linearly with charges. For example, 10 per charge, 3 charges and
                // scale 1.2 give 36.
                float dmg = Mathf.Max(0f, SfCfg.TbDamagePerCharge.Value) * c * Scale;
                bool landed = true;
                // At a full stack with TbFullUnblockable set, TrueDamage is used and landed stays
                // true. Otherwise landed is what Damage reports, which is false for a gone or
                // blocking foe.
                if (c >= max && SfCfg.TbFullUnblockable.Value)
                    SfNet.TrueDamage(player, t, away, dmg);
                else
                    landed = SfNet.Damage(player, t, away, dmg);
                if (landed)
                    SfNet.Launch(t, (away + Vector2.up * 0.7f).normalized * (Mathf.Max(0f, SfCfg.TbLaunch.Value) + 3f * c), 0.5f, true);
                SfFx.Send(ThermalBurst, at, BurstPower + BurstPerCharge * c, BurstColor, -1, -1);
                detonations++;
            }
            // A block with no charged foes starts no cooldown and plays no sound.
            if (detonations == 0) return;
            // The cooldown is clamped to 0.3 to 7 seconds and starts only after a detonation.
            readyAt = Cine.Now + Mathf.Clamp(SfCfg.TbCooldown.Value, 0.3f, 7f);
            Sfx.Play("sf_click", 0.9f, 1f, 0f);
            SfLog.Once("tb_boom", string.Format(
                "Thermal First Bomb detonated for the first time ({0} charged foe(s)).", detonations));
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            // Charges from the previous point are dropped along with the clock.
            charges.Clear();
        }
    }

    // ---- Serrated Nail: Thunder Spin -----------------------------------------

    /// <summary>Serrated Nail : Thunder Spin — every non-blocked hit adds a Nail
    /// Stack; hits on a stacked foe deal bonus damage per stack, and a full set
    /// of stacks rips for a flat hit and resets.</summary>
    public class SfSerratedEffect : SfTechnique
    {
        private const int SerratedRip = 6;

        private readonly SfStacks stacks = new SfStacks();

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point,
            bool hasControl, bool wasBlocked)
        {
            if (!hasControl || wasBlocked || !SfNet.IsEnemy(player, target)
                || TimeStop.IsFrozen(player)) return;

            // The cap is clamped to 1 to 12 and each stack's window to 0.5 to 10 seconds.
            int max = Mathf.Clamp(SfCfg.SnMaxStacks.Value, 1, 12);
            float seconds = Mathf.Clamp(SfCfg.SnStackSeconds.Value, 0.5f, 10f);
            Vector2 dir = SfBullet.Dir(hit, target);
            int cur = stacks.Get(target);
            if (cur > 0)
            {
                // The bonus is the bullet's dealt damage times SnPerStack times the current
                // stacks, and it is sent only above 0.5. For example, 20 dealt, 0.1 per stack and
                // 3 stacks give 6. Unlike the rip, it is not multiplied by Scale.
                float dealt = SfBullet.Dealt(hit) * Mathf.Max(0f, SfCfg.SnPerStack.Value) * cur;
                if (dealt > 0.5f)
                    SfNet.Damage(player, target, dir, dealt);
            }
            // The count includes this hit, so the rip fires on the max-th hit. For example, with
            // max 5, hits 1 to 4 build stacks, hit 5 rips, and the count restarts at 0.
            int now = cur + 1;
            if (now >= max)
            {
                SfNet.Damage(player, target, dir, Mathf.Max(0f, SfCfg.SnRipDamage.Value) * Scale);
                SfFx.Send(SerratedRip, (Vector2)target.transform.position, 1f, SfColors.INail, -1, -1);
                SfLog.Once("sn_rip", string.Format(
                    "Serrated Nail Spin: a nail ripped for the first time ({0} stacks).", max));
                now = 0;
            }
            // After a rip, now is 0, so this Set deletes the entry and the mark shows 0.
            stacks.Set(target, now, seconds);
            SfMarks.Show(target, SfMarks.Serration, now, seconds);
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            stacks.Clear();
        }
    }

    // ---- Life Transfiguration : Rebirth ---------------------------------------

    /// <summary>Life Transfiguration : Rebirth — hits plant seeds; enough seeds
    /// bloom for damage, a slow when it lands, and a heal to the owner.</summary>
    public class SfLifeTransEffect : SfTechnique
    {
        private const int LifeBlossom = 2;

        private readonly SfStacks seeds = new SfStacks();

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point,
            bool hasControl, bool wasBlocked)
        {
            if (!hasControl || wasBlocked || !SfNet.IsEnemy(player, target)
                || TimeStop.IsFrozen(player)) return;
            if (StandRules.Evolved(player, "Life Transfiguration")) return;

            int to = Mathf.Clamp(SfCfg.LtHitsToBloom.Value, 1, 8);
            float seconds = Mathf.Clamp(SfCfg.LtSeedSeconds.Value, 0.5f, 10f);
            // The count includes this hit. For example, with LtHitsToBloom 3, every third hit
            // within the refreshing window blooms.
            int cur = seeds.Get(target) + 1;
            if (cur >= to)
            {
                // The slow follows only damage that landed. The owner's heal happens on every
                // bloom, even when Damage reports false.
                if (SfNet.Damage(player, target, SfBullet.Dir(hit, target),
                    Mathf.Max(0f, SfCfg.LtBloomDamage.Value) * Scale))
                    SfNet.Slow(target, Mathf.Clamp(SfCfg.LtBloomSlow.Value, 0f, 0.9f));
                SfNet.Heal(player, Mathf.Max(0f, SfCfg.LtBloomHeal.Value));
                SfFx.Send(LifeBlossom, (Vector2)target.transform.position, 2f, SfColors.ILife, -1, -1);
                SfLog.Once("lt_bloom", string.Format(
                    "Life Transfiguration bloomed for the first time ({0} seeds).", to));
                cur = 0;
            }
            // A bloom sets cur to 0, and Set with 0 removes the entry.
            seeds.Set(target, cur, seconds);
            SfMarks.Show(target, SfMarks.Seed, cur, seconds);
        }

        internal override void ResetForPoint()
        {
            base.ResetForPoint();
            seeds.Clear();
        }
    }

    // ---- Fourfold Jackpot -----------------------------------------------------

    /// <summary>Fourfold Jackpot — hits from the lucky gun kind (at most one per
    /// 0.3s) may refill ammo and roll for a JACKPOT: a short fire-rate and
    /// damage fever plus a heal.</summary>
    public class SfJackpotEffect : SfTechnique
    {
        /// <summary>
        /// Key shared by both fever buffs; OnDestroy uses it again to clear them.
        /// </summary>
        private const string Key = "jackpot";
        /// <summary>
        /// Buff kinds for SfGunBuff and effect indices for SfFx, as used below.
        /// </summary>
        private const int FireRateBuff = 1;
        private const int DamageBuff = 0;
        private const int JackpotWin = 3;
        private const int JackpotRoll = 4;

        /// <summary>
        /// Starts at -10 so the first lucky hit is not throttled.
        /// </summary>
        private float lastRoll = -10f;

        internal override void OnBulletHit(ProjectileHit hit, Player target, Vector2 point,
            bool hasControl, bool wasBlocked)
        {
            if (!hasControl || wasBlocked || !SfNet.IsEnemy(player, target)
                || TimeStop.IsFrozen(player)) return;
            int lucky = GwTetraphobia.LuckyKind;
            // Only bullets whose StandGun kind matches GwTetraphobia.LuckyKind count. A negative
            // lucky kind turns the effect off.
            if (lucky < 0 || hit == null || StandGun.KindOf(hit.gameObject) != lucky) return;
            // Allows at most one roll per 0.3 seconds. Hits in between do nothing at all,
            // including the refill.
            if (Cine.Now - lastRoll < 0.3f) return;
            lastRoll = Cine.Now;

            if (SfCfg.JpRefill.Value)
                Refill();
            // Random.value lies in 0 to 1, so a JpChance of 0.25 wins on about one lucky hit in
            // four. The chance is clamped to 0 to 1.
            if (UnityEngine.Random.value < Mathf.Clamp01(SfCfg.JpChance.Value))
            {
                float seconds = Mathf.Clamp(SfCfg.JpFeverSeconds.Value, 0.5f, 6f);
                SfGunBuff.Send(player, Key, FireRateBuff,
                    Mathf.Clamp(SfCfg.JpFeverFireRate.Value, 0.5f, 4f), seconds);
                SfGunBuff.Send(player, Key, DamageBuff,
                    Mathf.Clamp(SfCfg.JpFeverDamage.Value, 0.5f, 4f), seconds);
                SfNet.Heal(player, Mathf.Max(0f, SfCfg.JpHeal.Value));
                SfFx.Send(JackpotWin, (Vector2)player.transform.position, 1f, SfColors.IGold, -1, -1);
                SfLog.Once("jp_win", string.Format(
                    "Fourfold Jackpot: JACKPOT for the first time ({0:0.#}s fever).", seconds));
            }
            else
            {
                SfFx.Send(JackpotRoll, (Vector2)target.transform.position, 1f, SfColors.IGold, -1, -1);
                SfLog.Once("jp_roll", "Fourfold Jackpot: a lucky hit spun the reels for the first time.");
            }
        }

        private void Refill()
        {
            // Ammo is refilled only on the owner's machine and only when a gun is present.
            if (!IsLocal || Gun == null) return;
            GunAmmo ga = Gun.GetComponentInChildren<GunAmmo>();
            if (ga != null) ga.ReloadAmmo(true);
        }

        /// <summary>
        /// Clears this technique's fever buffs when the component is destroyed, after the base
        /// class unregisters it.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            SfGunBuff.Clear(player, Key);
        }
    }
}
