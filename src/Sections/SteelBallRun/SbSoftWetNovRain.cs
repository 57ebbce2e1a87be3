/*
 * Defines the Soft & Wet, Go Beyond and November Rain cards, the wobbling sheen on bubble shots,
 * and November Rain's counter-attack. SbNovRainEffect attaches OnDamaged to its holder's damage
 * event. On the owning machine a qualifying hit picks a target, reserves a block of orb ids and a
 * random seed, and runs SbRainBegin both locally and on every other client. Each machine then
 * spawns an SbRainCloud from the same position, ids and seed. The cloud drifts toward the target
 * and releases rain-drop orbs baseId to baseId+drops-1 at an even pace. Static lists (AllNr, All)
 * let RearmAll and ClearFor reach every live instance.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    // === Bubble shot sheen ================================================
    // Wobbling sheen sprite drawn over a bubble shot.
    public class SbBubbleShot : MonoBehaviour
    {
        /// <summary>
        /// Child sprite created in Start; Update leaves it alone until it exists.
        /// </summary>
        private SpriteRenderer sheen;
        /// <summary>
        /// Running time that drives the wobble phase.
        /// </summary>
        private float clock;

        private void Start()
        {
            // Falls back to the ring sprite when the "sb_bubble" art is missing.
            sheen = Fx.MakeSprite("SV_SbSheen", Fx.Sprite("sb_bubble") ?? Fx.RingSprite,
                SbColors.A(Color.white, 0.75f), 16, transform);
            sheen.transform.localPosition = Vector3.zero;
        }

        private void Update()
        {
            if (sheen == null) { return; }
            clock += Time.deltaTime;
            // Cancels the shot's world scale so the sheen keeps a fixed size: at lossyScale.x 2,
            // inv is 0.5 and the 0.6 local size stays 0.6 in world units. Scales below 0.001 use 1
            // to avoid dividing by almost zero.
            float inv = Mathf.Abs(transform.lossyScale.x) > 0.001f ? 1f / Mathf.Abs(transform.lossyScale.x) : 1f;
            float pulse = 1f + 0.12f * Mathf.Sin(clock * 14f);   // quick wobbling bubble
            // X is multiplied by pulse and Y divided by it, so the bubble squashes between 0.88
            // and 1.12 on opposite axes.
            sheen.transform.localScale = new Vector3(0.6f * inv * pulse, 0.6f * inv / pulse, 1f);
        }
    }

    // === Soft & Wet (Steely Dan) ==========================================
    public class SbSoftWetCard : ComponentCard<SbSoftWetEffect>
    {
        protected override string Art => "sb_softwet";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Soft & Wet";
        protected override string GetDescription() => "Stand. Hits steal friction (slow). It blows plunder bubbles at foes.";
        /// <summary>
        /// The bubble count shown is clamped to 1–6 as in SbSoftWetEffect.Update, so the card shows
        /// the number actually fired.
        /// </summary>
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Bubble Damage", SbFmt.Num(SbCfg.SwDamage.Value)),
            S.Good("Bubbles", Mathf.Clamp(SbCfg.SwBubbles.Value, 1, 6).ToString()),
            S.Good("Every", SbFmt.Secs(SbCfg.SwInterval.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    // === Go Beyond (Goo Goo Dolls) ========================================
    public class SbGoBeyondCard : ComponentCard<SbGoBeyondEffect>
    {
        protected override string Art => "sb_gobeyond";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Go Beyond";
        protected override string GetDescription() => "A spinning bubble ignores walls and block and steals their sound.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Bubble Damage", SbFmt.Num(SbCfg.GbDamage.Value)),
            S.Good("Silence", SbFmt.Secs(SbCfg.GbSilence.Value)),
            S.Good("Every", SbFmt.Secs(SbCfg.GbInterval.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.MagicPink;
    }

    // === November Rain (Guns N' Roses) ====================================
    // Taking damage calls a downpour of crushing drops over whoever dealt it.
    public class SbNovRainCard : ComponentCard<SbNovRainEffect>
    {
        protected override string Art => "sb_novrain";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "November Rain";
        protected override string GetDescription() => "Stand. Taking damage calls a crushing downpour over your attacker.";
        protected override CardInfoStat[] GetStats() => new[]
        {
            S.Good("Drops", Mathf.Clamp(SbCfg.NrDrops.Value, 1, 16).ToString()),
            S.Good("Drop Damage", SbFmt.Num(SbCfg.NrDamage.Value)),
            S.Good("Cooldown", SbFmt.Secs(SbCfg.NrCooldown.Value)),
        };
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.ColdBlue;
    }

    // TRIGGER: subscribes to the player's damage action, re-binding
    // periodically in case the stats component changes.
    public class SbNovRainEffect : Technique
    {
        /// <summary>
        /// Registry for RearmAll; entries are added in Awake and removed in OnDestroy.
        /// </summary>
        private static readonly List<SbNovRainEffect> AllNr = new List<SbNovRainEffect>();
        /// <summary>
        /// Time.time before which hits are ignored; 0 means ready.
        /// </summary>
        private float readyAt;
        /// <summary>
        /// The stats component OnDamaged is attached to, kept so it can be detached from that same
        /// object.
        /// </summary>
        private CharacterStatModifiers bound;

        protected override void Awake()
        {
            base.Awake();
            AllNr.Add(this);
        }

        private void Start() { Bind(); }

        /// <summary>
        /// Does nothing while the stats object is unchanged; otherwise it detaches from the old one
        /// first, so OnDamaged is never attached twice.
        /// </summary>
        private void Bind()
        {
            var mods = data != null ? data.stats : null;
            if (mods == bound) { return; }
            Unbind();
            bound = mods;
            if (bound != null)
            {
                bound.WasDealtDamageAction += OnDamaged;
            }
        }

        private void Unbind()
        {
            if (bound != null)
            {
                bound.WasDealtDamageAction -= OnDamaged;
            }
            bound = null;
        }

        private void Update()
        {
            // Re-checks the binding once every 60 frames instead of every frame.
            if (Time.frameCount % 60 == 0) { Bind(); }
        }

        private void OnDestroy()
        {
            Unbind();
            AllNr.Remove(this);
            // Clouds this holder called are destroyed with it, and also on disable.
            SbRainCloud.ClearFor(player);
        }

        private void OnDisable() { SbRainCloud.ClearFor(player); }

        internal static void RearmAll()
        {
            foreach (var nr in AllNr)
            {
                // Zeroing readyAt lets the first hit of a battle trigger at once.
                if (nr != null) { nr.readyAt = 0f; }
            }
        }

        // CALLS IT BACK: every hit the holder takes summons a downpour over
        // the attacker (the damage READ is untouched - this adds a reaction).
        private void OnDamaged(Vector2 damage, bool selfDamage)
        {
            try
            {
                // Only the owning machine decides; the others learn of the downpour through the
                // RPC. Hits whose damage vector is shorter than 1 are ignored.
                if (!IsLocal || selfDamage || damage.sqrMagnitude < 1f) { return; }
                if (!Alive || Time.time < readyAt) { return; }
                if (StandRules.Evolved(player, "November Rain") || TimeStop.IsFrozen(player)) { return; }

                Player src = data.lastSourceOfDamage;
                // When the recorded source is not an enemy, falls back to SbAim.Nearest within 30
                // units of the holder.
                if (!SbAim.IsEnemy(player, src))
                {
                    src = SbAim.Nearest(player, transform.position, 30f);
                }
                if (src == null) { return; }

                // Cooldown is floored at 0.5 s, so a configured 0.2 still waits 0.5 s.
                readyAt = Time.time + Mathf.Max(0.5f, SbCfg.NrCooldown.Value);
                Vector2 target = src.transform.position;
                // Spawns 9 units above the target but at most 1 below the map top: target y 3 with
                // yMax 10 gives min(12, 9) = 9.
                float spawnY = Mathf.Min(target.y + 9f, MapBounds.Get().yMax - 1f);
                int drops = Mathf.Clamp(SbCfg.NrDrops.Value, 1, 16);
                // One contiguous id block per downpour; the cloud gives drop k the id baseId + k,
                // so ids agree on every machine.
                int baseId = SbOrb.ReserveIds(drops);
                int seed = UnityEngine.Random.Range(1, int.MaxValue);
                // Run locally as well because RPC_Others skips the sender.
                SbRainBegin(player.playerID, src.playerID, baseId, target.x, spawnY, seed);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(SbNovRainEffect), nameof(SbRainBegin),
                        player.playerID, src.playerID, baseId, target.x, spawnY, seed);
                }
                SbLog.Once("nov_rain", $"November Rain: downpour called over player {src.playerID} ({drops} drops).");
            }
            catch (Exception ex) { SbLog.Warn("nov_rain", $"November Rain failed: {ex.Message}"); }
        }

        // Runs on every machine (owner included): the cloud over the TARGET,
        // tracking it and dropping the seeded downpour.
        [UnboundRPC]
        public static void SbRainBegin(int ownerID, int targetID, int baseId, float x, float y, int seed)
        {
            Player owner = Players.ById(ownerID);
            // No cloud for a missing or dead owner. The target lookup may return null, and the
            // cloud then stays where it spawned.
            if (owner == null || owner.data == null || owner.data.dead) { return; }
            SbRainCloud.Spawn(owner, Players.ById(targetID), baseId, new Vector2(x, y), seed);
        }
    }

    // === The downpour: a WORLD-SPACE cloud caller =========================
    public class SbRainCloud : MonoBehaviour
    {
        /// <summary>
        /// Live clouds, so ClearFor can find them by owner.
        /// </summary>
        private static readonly List<SbRainCloud> All = new List<SbRainCloud>();

        private Player owner;
        private Player target;
        private int baseId;
        /// <summary>
        /// Drops released so far; also the index of the next drop's id and release time.
        /// </summary>
        private int dropped;
        private int drops;
        private float age;
        private float secs;
        private float width;
        private float streakTimer;
        private Vector2 pos;
        /// <summary>
        /// Seeded with the shared value, so drop offsets match across machines. Streaks and sound
        /// pitch use UnityEngine.Random because they are only cosmetic.
        /// </summary>
        private System.Random rng;
        private SpriteRenderer[] puffs;

        internal static void Spawn(Player owner, Player target, int baseId, Vector2 at, int seed)
        {
            var go = new GameObject("SV_SbRainCloud");
            var c = go.AddComponent<SbRainCloud>();
            c.owner = owner; c.target = target; c.baseId = baseId;
            c.pos = at;
            c.rng = new System.Random(seed);
            c.drops = Mathf.Clamp(SbCfg.NrDrops.Value, 1, 16);
            c.secs = Mathf.Clamp(SbCfg.NrSeconds.Value, 0.3f, 3f);
            c.width = Mathf.Clamp(SbCfg.NrWidth.Value, 0.5f, 8f);
            // Five puffs start fully transparent; Update sets their colour and fade every frame.
            c.puffs = new SpriteRenderer[5];
            for (int i = 0; i < c.puffs.Length; i++)
            {
                c.puffs[i] = Fx.MakeSprite("SV_SbRainPuff", Visuals.GlowSprite,
                    new Color(0.25f, 0.3f, 0.45f, 0f), 12, go.transform);
            }
            All.Add(c);

            var sp = StandSpirit.Of(owner);
            if (sp != null) { sp.Flash(1f); }
            if (BodyVisibility.Visible(owner))
            {
                Fx.Beam(StandSpirit.PositionOf(owner), at, 0.1f, SbColors.A(SbColors.Rain, 0.6f), 0.3f);
            }
            Sfx.Play("sb_rain", 0.85f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        internal static void ClearFor(Player owner)
        {
            // Iterates a copy because OnDestroy removes entries from All.
            foreach (var c in All.ToArray())
            {
                // A null owner matches every cloud, which is how ClearAll works.
                if (c != null && (owner == null || c.owner == owner)) { UnityEngine.Object.Destroy(c.gameObject); }
            }
        }

        internal static void ClearAll() { ClearFor(null); }

        private void OnDestroy() { All.Remove(this); }

        // Drops fall at an even pace over the cloud's life, scattered across
        // its width, while the cloud drifts toward the target.
        private void Update()
        {
            float dt = Time.deltaTime;
            age += dt;
            // Life is secs plus 0.6 s, leaving time for the puffs to fade after the last drop. The
            // owner dying ends the cloud early.
            if (owner == null || owner.data == null || owner.data.dead || age > secs + 0.6f)
            {
                UnityEngine.Object.Destroy(gameObject);
                return;
            }
            // Age has already advanced here, so lifetime keeps running while frozen; drift, puffs
            // and drops pause. Drops that came due meanwhile are released together by the loop
            // below once the freeze ends.
            if (TimeStop.IsFrozen(owner)) { return; }

            if (target != null && target.data != null && !target.data.dead)
            {
                // Drifts only horizontally, at up to 6 units per second; the height stays fixed.
                pos.x = Mathf.MoveTowards(pos.x, target.transform.position.x, 6f * dt);
            }
            transform.position = new Vector3(pos.x, pos.y, 0f);

            // Fades in over the first 0.15 s and out over the last 0.4 s. With secs 1, age 1.4
            // gives (1.6 − 1.4) / 0.4 = 0.5.
            float fade = Mathf.Clamp01(age / 0.15f) * Mathf.Clamp01((secs + 0.6f - age) / 0.4f);
            for (int i = 0; i < puffs.Length; i++)
            {
                // Spreads the puffs from −0.5 to 0.5: with five that is −0.5, −0.25, 0, 0.25 and
                // 0.5, times width × 1.2.
                float off = (float)i / (puffs.Length - 1) - 0.5f;
                var p = puffs[i];
                p.transform.localPosition = new Vector3(off * width * 1.2f, 0.25f * Mathf.Sin(age * 2f + i), 0f);
                float s = (2.2f + 0.6f * Mathf.Sin(i * 1.7f)) * (1f + 0.05f * Mathf.Sin(age * 3f + i));
                p.transform.localScale = new Vector3(s * 1.3f, s, 1f);
                p.color = new Color(0.22f, 0.27f, 0.42f, 0.75f * fade);
            }

            // Drop k is released once age ≥ k × secs / drops; secs 1 and drops 4 give 0, 0.25, 0.5
            // and 0.75. A loop rather than an if, so a long frame releases every drop that is due
            // and none are lost.
            while (dropped < drops && age >= dropped * secs / drops)
            {
                // Offsets are drawn in the same order everywhere and fall within ±width/2.
                float off = ((float)rng.NextDouble() - 0.5f) * width;
                SbOrb.Create(owner, baseId + dropped, SbOrbKind.RainDrop, pos + new Vector2(off, -0.4f),
                    new Vector2(0f, -14f), null);
                dropped++;
            }

            // streak trails (cosmetic)
            streakTimer -= dt;
            // Streaks appear only during the dropping phase, at most one every 0.03 s.
            if (streakTimer <= 0f && age <= secs)
            {
                streakTimer = 0.03f;
                var sx = pos + new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f) * width, -0.3f);
                Fx.Beam(sx, sx + Vector2.down * 1.4f, 0.05f, SbColors.A(SbColors.Rain, 0.45f), 0.12f);
            }
        }
    }
}
