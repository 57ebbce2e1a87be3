/*
 * Defines the Battle Tendency cards and the Clacker block technique. Each card class supplies art,
 * section, rarity, text and a stats panel read from BtCfg when called, and attaches its effect
 * component. On the local owner's block, BtClackerEffect works out a pair count and throw id, then
 * runs BtClackerThrow locally and, when networked, on the other clients too, so every screen
 * spawns matching BtClacker yoyos. Each BtClacker then simulates its flight locally, but only the
 * owner's screen applies damage and catches and broadcasts them through the BtClackerHit and
 * BtClackerCatch RPCs. Static All lists track live techniques and yoyos for cooldown resets and
 * cleanup.
 */
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.BattleTendency
{
    // ================================================================
    // Battle Tendency cards and the Clacker block technique.
    // ================================================================

    /// <summary> Your Next Line Is (mark). </summary>
    public class BtNextLineCard : ComponentCard<BtNextLineEffect>
    {
        protected override string Art { get { return "bt_nextline"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Your Next Line Is"; }
        protected override string GetDescription()
        { return "When a foe blocks, your next shot pierces the block and hits harder."; }
        /// <summary>
        /// Stat values are read from BtCfg each time this runs, so a config change shows on the
        /// next card render without rebuilding the class.
        /// </summary>
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Shot Damage", S.Pct(BtCfg.NlDamage.Value)),
                S.Good("Window", PbText.Secs(BtCfg.NlWindow.Value)),
                S.Good("Cooldown", PbText.Secs(BtCfg.NlCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.MagicPink; }
    }

    /// <summary> The Red Stone of Aja (beam + faster breath). </summary>
    public class BtRedStoneCard : ComponentCard<BtRedStoneEffect>
    {
        protected override string Art { get { return "bt_aja"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Red Stone of Aja"; }
        protected override string GetDescription()
        { return "Ripple shots also fire a solar beam through walls. Faster breath."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Beam Damage", PbText.Num(BtCfg.RsDamage.Value)),
                S.Good("Breath", S.Pct(BtCfg.RsBreath.Value)),
                S.Good("Sun Weakness", BtCfg.RsNoSunWeakness.Value ? "None" : "Kept"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary> Divine Sandstorm (double-tap block tornado). </summary>
    public class BtSandstormCard : ComponentCard<BtSandstormEffect>
    {
        protected override string Art { get { return "bt_sandstorm"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Divine Sandstorm"; }
        protected override string GetDescription()
        { return "Double-tap block: a sideways tornado shreds foes and bullets."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Tick Damage", PbText.Num(BtCfg.DsTickDamage.Value)),
                S.Good("Duration", PbText.Secs(BtCfg.DsSeconds.Value)),
                S.Good("Cooldown", PbText.Secs(BtCfg.DsCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.NatureBrown; }
    }

    /// <summary> Boiling Blood Veins (stacking vengeance). </summary>
    public class BtVeinsCard : ComponentCard<BtVeinsEffect>
    {
        protected override string Art { get { return "bt_veins"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }
        /// <summary>
        /// Among the cards shown, only this one overrides AllowMultiple to true; the Scald line
        /// below shows the base burn plus the per-copy addition.
        /// </summary>
        protected override bool AllowMultiple { get { return true; } }

        protected override string GetTitle() { return "Boiling Blood Veins"; }
        protected override string GetDescription()
        { return "When hurt, boiling blood veins lash your attacker and scald. Stacks."; }
        protected override CardInfoStat[] GetStats()
        {
            // Scald shows as base then "+per copy"; for example, BvBurn 3 and BvBurnPerCopy 2 read
            // "3 +2".
            return new[]
            {
                S.Good("Damage", PbText.Num(BtCfg.BvDamage.Value)),
                S.Good("Scald", PbText.Num(BtCfg.BvBurn.Value) + " +"
                    + PbText.Num(BtCfg.BvBurnPerCopy.Value)),
                S.Good("Cooldown", PbText.Secs(BtCfg.BvCooldown.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.DestructiveRed; }
    }

    /// <summary> Light Mode's Shining Arm Blades (blinding bullets). </summary>
    public class BtBladesCard : ComponentCard<BtBladesEffect>
    {
        protected override string Art { get { return "bt_blades"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Shining Arm Blades"; }
        protected override string GetDescription()
        {
            // The hit count is floored at 1 so a zero or negative SaEvery never prints as "Every 0
            // hits".
            return "Light Mode: shining bullets. "
                + System.String.Format("Every {0} hits, the foe is blinded.",
                    Mathf.Max(1, BtCfg.SaEvery.Value));
        }

        /// <summary>
        /// Both gun values are set outright, not added to, and floored at 0.1; a config of 0 or
        /// below becomes 0.1.
        /// </summary>
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            gun.damage = Mathf.Max(0.1f, BtCfg.SaDamage.Value);
            gun.projectileSpeed = Mathf.Max(0.1f, BtCfg.SaSpeed.Value);
        }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Damage", S.Pct(BtCfg.SaDamage.Value)),
                S.Good("Bullet Speed", S.Pct(BtCfg.SaSpeed.Value)),
                S.Good("Blind", PbText.Secs(BtCfg.SaBlind.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.TechWhite; }
    }

    // ----------------------------------------------------------------
    // Combo effects
    // ----------------------------------------------------------------

    /// <summary> Marker: Clacker Boomerang (clackers come back; Ripple breath catches). </summary>
    public class BtBoomerangEffect : MonoBehaviour
    {
    }

    /// <summary> Marker: Bubble Launcher (launch a barrage of Hamon bubbles on Ripple). </summary>
    public class BtLauncherEffect : MonoBehaviour
    {
    }

    /// <summary> Clacker Boomerang (combo). </summary>
    public class BtBoomerangCard : ComponentCard<BtBoomerangEffect>
    {
        protected override string Art { get { return "bt_boomerang"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Clacker Boomerang"; }
        protected override string GetDescription()
        { return "Combo. Clackers swing back for a 2nd Ripple hit; catch = full breath."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Clacker Dmg", S.Pct(BtCfg.CbDamage.Value)),
                S.Good("Hits", "x2"),
                S.Good("Catch", "Ripple"),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
    }

    /// <summary> Bubble Launcher (combo). </summary>
    public class BtLauncherCard : ComponentCard<BtLauncherEffect>
    {
        protected override string Art { get { return "bt_launcher"; } }
        protected override string Section { get { return "BATTLE TENDENCY"; } }
        protected override CardInfo.Rarity NormalRarity { get { return CardInfo.Rarity.Uncommon; } }

        protected override string GetTitle() { return "Bubble Launcher"; }
        protected override string GetDescription()
        { return "Combo. Ripple shots launch a barrage of exploding Hamon bubbles."; }
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Barrage", Mathf.Max(1, BtCfg.BlBubbles.Value).ToString()),
                S.Good("Burst Damage", PbText.Num(BtCfg.BlDamage.Value)),
                S.Good("Volley", "+" + Mathf.Max(0, BtCfg.BlExtraVolley.Value)),
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme()
        { return CardThemeColor.CardThemeColorType.ColdBlue; }
    }

    // ----------------------------------------------------------------
    // Clackers
    // ----------------------------------------------------------------

    /// <summary> The owner's Clacker (throw pair / boomerang). </summary>
    public class BtClackerEffect : BlockTechnique
    {
        /// <summary>
        /// Cine.Now time at which the next throw is allowed; 0 means ready now, and RearmAll sets
        /// every instance back to 0.
        /// </summary>
        internal float readyAt;
        /// <summary>
        /// Per-instance throw counter; only the thrower's instance advances it, and other clients
        /// receive the resulting id through the RPC.
        /// </summary>
        private int seq;

        protected override void Awake()
        {
            base.Awake();
            // Registers in the static All list so RearmAll can reach every live instance;
            // OnDestroy removes it again.
            All.Add(this);
        }
        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
        }
        internal static void RearmAll()
        {
            foreach (BtClackerEffect b in All)
            {
                if (b != null) { b.readyAt = 0f; }
            }
        }
        protected override void OnBlock()
        {
            // Only the owning client starts a throw, and only while alive and past the cooldown;
            // other clients learn of it through the RPC.
            if (!IsLocal || !Alive || Cine.Now < readyAt) { return; }

            // Cooldown is floored at 0.5 seconds however low CvCooldown is set.
            readyAt = Cine.Now + Mathf.Max(0.5f, BtCfg.CvCooldown.Value);
            Vector2 aim = AimOwner();
            // The throw starts 0.4 units beyond the player's radius along the aim, so the yoyo
            // does not begin inside the thrower.
            Vector2 from = Technique.Ahead(transform.position, aim,
                Players.Radius(player) + 0.4f);
            int copies = Copies.Of<BtClackerEffect>(player);
            // One pair, plus CvPairsPerCopy for each extra copy, capped at CvMaxPairs; with 1 per
            // copy, 3 copies and a cap of 4: 1 + 1*2 = 3 pairs. A single copy always gives 1.
            int pairs = Mathf.Clamp(1 + Mathf.Max(0, BtCfg.CvPairsPerCopy.Value)
                * Mathf.Max(0, copies - 1), 1, Mathf.Max(1, BtCfg.CvMaxPairs.Value));
            // The Boomerang card's marker component on the same player switches the throw into
            // boomerang mode.
            bool boom = GetComponent<BtBoomerangEffect>() != null;
            // Pre-increment, so the first id is 1; the id is packed into each yoyo's cid, which
            // later hit and catch RPCs use to find it.
            int id = ++seq;
            // Runs the handler locally first, then sends the same arguments to the others, so
            // every screen spawns yoyos with identical ids.
            BtClackerThrow(player.playerID, id, from.x, from.y, aim.x, aim.y, pairs, boom);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtClackerEffect), "BtClackerThrow",
                    player.playerID, id, from.x, from.y, aim.x, aim.y, pairs, boom);
            }
            PbLog.Once(boom ? "boomerang" : "clacker", string.Format(
                "{0}: first throw ({1} pair(s)).",
                boom ? "Clacker Boomerang" : "Clacker Volley", pairs));
        }

        /// <summary> A throw. Each pair is a yoyo: two balls joined by a chain. </summary>
        [UnboundRPC]
        public static void BtClackerThrow(int playerID, int id, float ox, float oy,
            float dx, float dy, int pairs, bool boomerang)
        {
            // A throw for an unknown player, or one without data, is dropped on this client.
            Player owner = Players.ById(playerID);
            if (owner == null || owner.data == null) { return; }
            BtClackerEffect eff = owner.GetComponent<BtClackerEffect>();
            // Sets the cooldown on receiving clients too, so every copy of the thrower's readyAt
            // agrees.
            if (eff != null) { eff.readyAt = Cine.Now + Mathf.Max(0.5f, BtCfg.CvCooldown.Value); }
            Vector2 dir = new Vector2(dx, dy);
            // A near-zero aim falls back to throwing right, which avoids normalizing a zero
            // vector.
            if (dir.sqrMagnitude < 0.0001f) { dir = Vector2.right; }
            dir.Normalize();
            Vector2 from = new Vector2(ox, oy);
            // Clamped again on receipt; keeping pairs at 6 or fewer also keeps p below 8, so
            // id*8+p never collides between throws (id 3, pair 2 gives cid 26).
            pairs = Mathf.Clamp(pairs, 1, 6);
            for (int p = 0; p < pairs; p++)
            {
                // Fans the pairs evenly about the aim, 11 degrees apart: 3 pairs give -11, 0 and
                // +11 degrees; 2 pairs give -5.5 and +5.5.
                float off = (p - (pairs - 1) * 0.5f) * 11f * Mathf.Deg2Rad;
                float c = Mathf.Cos(off);
                float s = Mathf.Sin(off);
                // The direction is rotated by off with the standard 2D rotation matrix.
                BtClacker.Spawn(owner, id * 8 + p, from,
                    new Vector2(dir.x * c - dir.y * s, dir.x * s + dir.y * c), boomerang);
            }
            Sfx.Play("bt_clacker", 0.8f, Random.Range(0.95f, 1.06f), 0f);
            Fx.Ring(from, 0.3f, 2.6f, PbColors.A(PbColors.Ripple, 0.8f), 0.25f);
            Fx.Sparks(from, dir, 70f, 8, 6f, 14f, PbColors.RippleHot, 0.25f, 0.1f);
        }

        /// <summary> A clacker ball scored on someone. </summary>
        [UnboundRPC]
        public static void BtClackerHit(int playerID, int cid, int targetID,
            float x, float y, bool gone)
        {
            // Only a non-boomerang ball is gone after a hit; a boomerang keeps flying so it can
            // return for its second hit.
            if (gone) { BtClacker.Remove(playerID, cid); }
            Vector2 at = new Vector2(x, y);
            // The hit visuals play on every screen, the owner's included, because OwnerHit calls
            // this method directly as well as sending it.
            Fx.Flash(at, 2.6f, PbColors.A(PbColors.RippleHot, 0.9f), 0.15f);
            Fx.Ring(at, 0.3f, 3.4f, PbColors.A(PbColors.Ripple, 0.9f), 0.28f);
            Fx.Ring(at, 0.2f, 2f, PbColors.A(Color.white, 0.8f), 0.18f);
            Fx.Sparks(at, Vector2.up, 360f, 12, 5f, 13f, PbColors.Ripple, 0.3f, 0.11f);
            Fx.Shake(Vector2.up * 0.6f);
            Sfx.Play("bt_clack_hit", 0.85f, Random.Range(0.95f, 1.08f), 0f);
        }

        /// <summary> A clacker was caught: the Ripple breath is full again. </summary>
        [UnboundRPC]
        public static void BtClackerCatch(int playerID, int cid)
        {
            // The caught yoyo is removed before the player check, so it disappears even if the
            // player is gone or dead.
            BtClacker.Remove(playerID, cid);
            Player p = Players.ById(playerID);
            // A missing or dead player gets no refill.
            if (p == null || p.data == null || p.data.dead) { return; }
            PbHamonEffect bar = p.GetComponent<PbHamonEffect>();
            if (bar != null) { bar.Refill(); }
            // The breath refill has already happened; only the visuals and sound are skipped while
            // the body is not visible.
            if (!BodyVisibility.Visible(p)) { return; }
            Vector2 at = p.transform.position;
            Fx.Ring(at, 0.4f, 3.2f, PbColors.A(PbColors.RippleHot, 0.9f), 0.25f);
            Fx.Star(at, 2.2f, PbColors.RippleHot, 0.2f);
            Sfx.Play("bt_catch", 0.7f, 1f, 0f);
        }

        /// <summary>
        /// Registry of live Clacker techniques, used by RearmAll.
        /// </summary>
        private static readonly System.Collections.Generic.List<BtClackerEffect> All
            = new System.Collections.Generic.List<BtClackerEffect>();
    }

    /// <summary>
    /// One clacker yoyo: flies with gravity and bounces, damages and launches
    /// what it touches; a boomerang comes back to the thrower for a second
    /// hit and refills the Ripple breath on catch.
    /// </summary>
    public class BtClacker : MonoBehaviour
    {
        /// <summary> Hit reach added to the target's radius. </summary>
        private const float HitReach = 0.75f;

        /// <summary> Half the yoyo length (the two balls fly that far apart). </summary>
        private const float Arm = 0.55f;

        private Player owner;
        private int ownerId;
        /// <summary>
        /// Throw id * 8 + pair index; it is the same on every screen and, with ownerId, is the key
        /// Remove matches on.
        /// </summary>
        private int cid;
        private int bounces;
        /// <summary>
        /// True only on the thrower's client, which alone applies damage, launches and sends hit
        /// and catch RPCs.
        /// </summary>
        private bool isOwner;
        private bool boomerang;
        private bool returning;
        /// <summary>
        /// Set on non-owner screens after a hit or catch; the yoyo then stops moving and destroys
        /// itself after 0.6 seconds unless Remove destroys it first.
        /// </summary>
        private bool hidden;
        /// <summary>
        /// Enemies already hit on the outward leg; hitBack is kept separately, so a boomerang can
        /// hit each enemy once going out and once coming back.
        /// </summary>
        private readonly HashSet<int> hitOut = new HashSet<int>();
        private readonly HashSet<int> hitBack = new HashSet<int>();
        private Vector2 pos;
        private Vector2 vel;
        private float age;
        private float life;
        /// <summary> The yoyo spin angle (degrees). </summary>
        private float spin;
        private float trail;
        private float hiddenFor;
        private SpriteRenderer ballA;
        private SpriteRenderer ballB;
        private SpriteRenderer cord;
        private SpriteRenderer glowA;
        private SpriteRenderer glowB;

        /// <summary>
        /// Builds the holder and five sprites, with speed floored at 5 and life at 0.3 seconds,
        /// then draws once so the sprites are placed before the first Update.
        /// </summary>
        internal static void Spawn(Player owner, int cid, Vector2 from, Vector2 dir, bool boomerang)
        {
            GameObject holder = new GameObject("SV_BtClacker");
            BtClacker c = holder.AddComponent<BtClacker>();
            c.owner = owner;
            c.ownerId = owner.playerID;
            c.cid = cid;
            c.isOwner = Players.IsLocal(owner.data);
            c.boomerang = boomerang;
            c.pos = from;
            c.vel = dir * Mathf.Max(5f, BtCfg.CvSpeed.Value);
            c.life = Mathf.Max(0.3f, BtCfg.CvSeconds.Value);
            // Falls back to the shared dot sprite when the clacker art cannot be loaded.
            Sprite core = Fx.Sprite("bt_clacker", 0.5f, 0.5f) ?? Visuals.DotSprite;
            c.cord = Fx.MakeSprite("SV_BtClackerCord", Fx.BeamSprite,
                PbColors.A(PbColors.RippleHot, 0.9f), 15);
            c.glowA = Fx.MakeSprite("SV_BtClackerGlow", Visuals.GlowSprite,
                PbColors.A(PbColors.Ripple, 0.55f), 15);
            c.glowB = Fx.MakeSprite("SV_BtClackerGlow", Visuals.GlowSprite,
                PbColors.A(PbColors.Ripple, 0.55f), 15);
            c.ballA = Fx.MakeSprite("SV_BtClackerBall", core, Color.white, 16);
            c.ballB = Fx.MakeSprite("SV_BtClackerBall", core, Color.white, 16);
            All.Add(c);
            c.Draw();
        }

        /// <summary>
        /// Iterates a snapshot because destroying triggers OnDestroy, which edits All; every yoyo
        /// matching both ownerId and cid is destroyed.
        /// </summary>
        internal static void Remove(int ownerId, int cid)
        {
            foreach (BtClacker c in All.ToArray())
            {
                if (c != null && c.ownerId == ownerId && c.cid == cid) { Destroy(c.gameObject); }
            }
        }

        /// <summary>
        /// Clears the list at once rather than waiting for each OnDestroy to remove its entry.
        /// </summary>
        internal static void ClearAll()
        {
            foreach (BtClacker c in All.ToArray()) { if (c != null) { Destroy(c.gameObject); } }
            All.Clear();
        }

        /// <summary>
        /// A failing tick logs a warning and destroys this yoyo, so the same error does not repeat
        /// every frame.
        /// </summary>
        private void Update()
        {
            try { Tick(Time.deltaTime); }
            catch (System.Exception ex)
            {
                PbLog.WarnOnce("clacker", "Clacker flight failed: " + ex.Message);
                Destroy(gameObject);
            }
        }

        private void Tick(float dt)
        {
            age += dt;
            // A plain yoyo ends at life; a boomerang may fly up to 2.5 times life. With life 2s, a
            // plain one bursts at 2s and an uncaught boomerang at 5s. A missing owner ends either
            // one.
            if (owner == null || (!boomerang && age >= life) || age >= life * 2.5f)
            {
                Burst(pos);
                return;
            }
            if (hidden)
            {
                hiddenFor += dt;
                if (hiddenFor > 0.6f) { Destroy(gameObject); }
                return;
            }
            // After CbOut seconds (at least 0.1), a boomerang turns for home whether or not it has
            // hit anything.
            if (boomerang && !returning && age >= Mathf.Max(0.1f, BtCfg.CbOut.Value))
            {
                returning = true;
            }
            Vector2 move;
            if (returning)
            {
                Vector2 toThrower = (Vector2)owner.transform.position - pos;
                float d = toThrower.magnitude;
                // Catch range is the owner's radius plus 0.6; if the owner is dead the yoyo is
                // destroyed without a catch.
                if (d < Players.Radius(owner) + 0.6f || owner.data == null || owner.data.dead)
                {
                    if (owner.data != null && owner.data.dead) { Destroy(gameObject); return; }
                    Catch();
                    return;
                }
                float back = Mathf.Max(5f, BtCfg.CbReturnSpeed.Value);
                // Steers toward the owner at speed back, but the velocity may only change by
                // back*5 per second, so the return bends in an arc; with back 20 and dt 0.016 that
                // is 1.6 units of change per frame.
                vel = Vector2.MoveTowards(vel, toThrower / d * back, back * 5f * dt);
            }
            else
            {
                // Gravity acts only on the outward leg; a returning yoyo flies straight at the
                // owner.
                vel += Vector2.down * Mathf.Max(0f, BtCfg.CvGravity.Value) * dt;
            }
            move = vel * dt;
            float step = move.magnitude;
            Vector2 hitPoint, hitNormal;
            // Terrain is cast only when not returning, so a returning boomerang passes through
            // walls; the cast reaches 0.25 beyond this frame's step.
            if (!returning && step > 0.0001f
                && Technique.CastTerrainHit(pos, move / step, step + 0.25f, out hitPoint, out hitNormal))
            {
                bounces++;
                Fx.Sparks(hitPoint, hitNormal, 100f, 6, 4f, 10f, PbColors.RippleHot, 0.2f, 0.09f);
                // With CvBounces 2, the third terrain contact ends a plain yoyo at the contact
                // point or sends a boomerang home.
                if (bounces > Mathf.Max(0, BtCfg.CvBounces.Value))
                {
                    if (!boomerang) { Burst(hitPoint); return; }
                    returning = true;
                }
                else
                {
                    // A bounce keeps 90% of the speed, pushes the yoyo 0.3 off the surface and
                    // skips this frame's move so it cannot tunnel into the wall.
                    vel = Vector2.Reflect(vel, hitNormal) * 0.9f;
                    pos = hitPoint + hitNormal * 0.3f;
                    move = Vector2.zero;
                }
            }
            Vector2 next = pos + move;
            // Hits are tested along the whole segment before the position is committed; true means
            // the yoyo has ended or hidden.
            if (CheckHits(pos, next)) { return; }
            pos = next;
            // Outside the map bounds (with a 12-unit margin), a boomerang starts home, a plain
            // yoyo is destroyed without a burst, and a yoyo that is already returning keeps
            // flying.
            if (!MapBounds.Contains(pos, 12f))
            {
                if (boomerang && !returning) { returning = true; }
                else if (!boomerang) { Destroy(gameObject); return; }
            }
            Draw();
        }

        private bool CheckHits(Vector2 a, Vector2 b)
        {
            // Picks the hit set for the current leg, so an enemy hit going out can still be hit on
            // the way back.
            HashSet<int> done = returning ? hitBack : hitOut;
            foreach (Player p in PbAim.Enemies(owner))
            {
                if (done.Contains(p.playerID)) { continue; }
                if (Bullets.DistanceToSegment((Vector2)p.transform.position, a, b)
                    > Players.Radius(p) + HitReach) { continue; }
                done.Add(p.playerID);
                if (isOwner)
                {
                    // On the owner's screen the scan stops once a hit ends the yoyo; a boomerang
                    // goes on checking the other enemies.
                    if (OwnerHit(p, b - a)) { return true; }
                    continue;
                }
                // On other screens the ball is only a look; it hides on a hit.
                if (!boomerang) { hidden = true; Show(false); return true; }
            }
            return false;
        }

        /// <summary> Damage and launch on a hit. </summary>
        private bool OwnerHit(Player target, Vector2 move)
        {
            // Uses this frame's travel direction, or the velocity when the yoyo did not move this
            // frame.
            Vector2 dir = move.sqrMagnitude > 0.0001f ? move.normalized : vel.normalized;
            Gun gun = owner.data.weaponHandler != null ? owner.data.weaponHandler.gun : null;
            bool hamon = owner.GetComponent<PbHamonEffect>() != null;
            // Damage is a chain of multipliers: CvDamage 20, scale 1, Hamon bonus 1.5 and
            // boomerang CbDamage 0.8 give 24, and a sun-weak target with HbVampire 2 doubles that
            // to 48.
            float dmg = Mathf.Max(0f, BtCfg.CvDamage.Value) * Technique.DamageScale(gun);
            if (hamon) { dmg *= Mathf.Max(0f, BtCfg.CvHamonBonus.Value); }
            if (boomerang) { dmg *= Mathf.Max(0f, BtCfg.CbDamage.Value); }
            if (hamon && PbVamp.SunWeak(target))
            {
                dmg *= Mathf.Max(1f, PbCfg.HbVampire.Value);
            }
            // Blocking is read before Damage is applied; a blocked target still goes through
            // PbAim.Damage but is not launched.
            bool guarded = PbAim.IsBlocking(target);
            PbAim.Damage(owner, target, dir, dmg);
            if (!guarded)
            {
                // The launch is tilted upward by adding 0.35 up before normalizing, then scaled by
                // CvLaunch.
                PbNet.Launch(target, (dir + Vector2.up * 0.35f).normalized
                    * Mathf.Max(0f, BtCfg.CvLaunch.Value));
            }
            bool gone = !boomerang;
            Vector2 at = target.transform.position;
            // Local call first, then RPC to the others, as in the throw, so every screen shows the
            // hit and removes a plain ball.
            BtClackerEffect.BtClackerHit(ownerId, cid, target.playerID, at.x, at.y, gone);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtClackerEffect), "BtClackerHit",
                    ownerId, cid, target.playerID, at.x, at.y, gone);
            }
            PbLog.Once("clacker_hit", string.Format("Clacker hit player {0} for {1:0}{2}.",
                target.playerID, dmg, guarded ? " (blocked)" : ""));
            return gone;
        }

        /// <summary> The comeback catch on the owner's screen. </summary>
        private void Catch()
        {
            // Non-owner screens only hide the yoyo; the owner's catch RPC removes it there. On the
            // owner's screen BtClackerCatch's Remove destroys this yoyo.
            if (!isOwner) { hidden = true; Show(false); return; }
            BtClackerEffect.BtClackerCatch(ownerId, cid);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BtClackerEffect), "BtClackerCatch",
                    ownerId, cid);
            }
            PbLog.Once("catch", "Clacker Boomerang: caught the clackers (Hamon breath refilled).");
        }

        /// <summary> Ends this yoyo with a small silver pop. </summary>
        private void Burst(Vector2 at)
        {
            // Plays a small pop at the given point, then destroys the yoyo.
            Fx.Flash(at, 1.6f, PbColors.A(PbColors.Ripple, 0.7f), 0.12f);
            Fx.Sparks(at, Vector2.up, 360f, 6, 3f, 8f, PbColors.Steel, 0.25f, 0.09f);
            Destroy(gameObject);
        }

        /// <summary> Shows or hides the whole yoyo. </summary>
        private void Show(bool on)
        {
            // Null sprites are skipped.
            SpriteRenderer[] all = new[] { ballA, ballB, cord, glowA, glowB };
            foreach (SpriteRenderer sr in all)
            {
                if (sr != null) { sr.enabled = on; }
            }
        }

        /// <summary> Spins the yoyo and lays out the two balls and the chain. </summary>
        private void Draw()
        {
            // The spin reverses and speeds up while returning, which marks the comeback on screen.
            spin += Time.deltaTime * (returning ? -1300f : 1100f);
            float a = spin * Mathf.Deg2Rad;
            // The balls sit at opposite ends of a spinning arm, 2 * 0.55 = 1.1 units apart, with
            // the cord stretched between them.
            Vector2 arm = new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * Arm;
            Vector2 ballAt = pos + arm;
            Vector2 ballBt = pos - arm;
            Place(ballA, ballAt, 0.5f);
            Place(ballB, ballBt, 0.5f);
            Place(glowA, ballAt, 1.1f);
            Place(glowB, ballBt, 1.1f);
            if (cord != null) { Fx.Stretch(cord, ballAt, ballBt, 0.08f); }
            // Trail sparks are throttled to one pair every 0.03 seconds, not one per frame.
            trail -= Time.deltaTime;
            if (trail > 0f) { return; }
            trail = 0.03f;
            Fx.Spark(ballAt, -vel * 0.1f, 0.1f, PbColors.RippleHot, 0.2f, 14);
            Fx.Spark(ballBt, -vel * 0.1f, 0.1f, PbColors.Ripple, 0.2f, 14);
            if (boomerang && Random.value < 0.35f)
            {
                Fx.Ring(pos, 0.3f, 1.4f, PbColors.A(PbColors.Ripple, 0.4f), 0.2f);
            }
        }

        /// <summary>
        /// Null-tolerant; sets world position and a uniform scale.
        /// </summary>
        private static void Place(SpriteRenderer sr, Vector2 at, float size)
        {
            if (sr == null) { return; }
            sr.transform.position = new Vector3(at.x, at.y, 0f);
            sr.transform.localScale = new Vector3(size, size, 1f);
        }

        /// <summary>
        /// Takes the yoyo out of the registry and destroys the five sprites' game objects here, so
        /// they do not outlive the yoyo.
        /// </summary>
        private void OnDestroy()
        {
            All.Remove(this);
            SpriteRenderer[] parts = new[] { ballA, ballB, cord, glowA, glowB };
            foreach (SpriteRenderer sr in parts)
            {
                if (sr != null) { Destroy(sr.gameObject); }
            }
        }

        /// <summary>
        /// Registry of live yoyos, used by Remove and ClearAll.
        /// </summary>
        private static readonly List<BtClacker> All = new List<BtClacker>();
    }
}
