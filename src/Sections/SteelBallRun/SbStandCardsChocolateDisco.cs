/*
 * Steel Ball Run card definitions, each binding a ComponentCard to its effect component and
 * building its stat lines from config values clamped for display, plus the Chocolate Disco effect
 * and its grid visual. On a local block, SbChocolateDiscoEffect collects nearby enemy bullets,
 * sends their Photon view IDs so every client removes its own copies in SbDiscoWarp, and turns the
 * collected damage into needle volleys above each shooter, marked by SbDiscoSquare. The cooldown
 * lives in readyAt on the Cutscene.Cine clock and is cleared at battle start through the SbResets
 * registry. SbDiscoGridFx is a self-destroying object that draws an expanding, fading grid around
 * the owner.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Cards;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Cards;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    // Tusk Act 3: block to shoot yourself into a spin hole, ride a fingernail and burst out.
    public class SbTuskAct3Card : ComponentCard<SbTuskAct3Effect>
    {
        /// <summary>
        /// Art key used to find this card's artwork.
        /// </summary>
        protected override string Art => "sb_tusk3";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Tusk Act 3";
        protected override string GetDescription() => "Block: shoot yourself into a spin hole, ride a fingernail, burst out.";
        protected override CardInfoStat[] GetStats()
        {
            // The card shows the void time clamped to 0.5–4 s, while cooldown and hole damage
            // appear as raw config values.
            return new[] { 
                S.Good("Spin Void", SbFmt.Secs(Mathf.Clamp(SbSbrCfg.T3VoidSeconds.Value, 0.5f, 4f))),
                S.Good("Cooldown", SbFmt.Secs(SbCfg.T3Cooldown.Value)),
                S.Good("Hole Damage", SbFmt.Num(SbCfg.T3HoleDamage.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.EvilPurple;
    }

    // D4C: block plants a flag; blocking again hops to it while the Double shoots.
    public class SbD4CCard : ComponentCard<SbD4CEffect>
    {
        protected override string Art => "sb_d4c";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "D4C";
        protected override string GetDescription() => "Stand. Block: plant a flag. Again: hop to it while your Double shoots.";
        protected override CardInfoStat[] GetStats()
        {
            // Double shot count is shown clamped to 0–8.
            return new[] { S.Good("Double Shots", Mathf.Clamp(SbCfg.D4Shots.Value, 0, 8).ToString()), S.Good("Phase Out", SbFmt.Secs(SbD4CEffect.PhaseSeconds)), S.Good("Cooldown", SbFmt.Secs(SbCfg.D4Cooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.DefensiveBlue;
    }

    // Scary Monsters: bullets hunt moving foes; block pounces; two claws call the dino.
    public class SbScaryCard : ComponentCard<SbScaryEffect>
    {
        protected override string Art => "sb_scary";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Scary Monsters";
        protected override string GetDescription() => "Stand. Bullets hunt moving foes. Block: raptor pounce. 2 claws: dino.";
        protected override CardInfoStat[] GetStats()
        {
            return new[] { S.Good("Claw Damage", SbFmt.Num(SbCfg.ScClawDamage.Value)), S.Good("Dino Lock", SbFmt.Secs(Mathf.Clamp(SbP7Cfg.ScDinoSeconds.Value, 0f, 3f))), S.Good("Cooldown", SbFmt.Secs(SbP7Cfg.ScPounceCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    // Mandom: double-tap block rewinds everyone, your HP included; the next shot foresees.
    public class SbMandomCard : ComponentCard<SbMandomEffect>
    {
        protected override string Art => "sb_mandom";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Mandom";
        protected override string GetDescription() => "Stand. Double-tap block: all rewind, your HP too. Next shot foresees.";
        protected override CardInfoStat[] GetStats()
        {
            // Rewind is shown clamped to 0.3–3.5 s and foresight to 0.5–4, formatted as a percent.
            return new[] { S.Good("Rewind", SbFmt.Secs(Mathf.Clamp(SbCfg.MdRewind.Value, 0.3f, 3.5f))), S.Good("Foresight", S.Pct(Mathf.Clamp(SbP7Cfg.MdForesight.Value, 0.5f, 4f))), S.Good("Cooldown", SbFmt.Secs(SbP7Cfg.MdRewindCooldown.Value)) };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    // Golden Spin: every nth shot becomes a steel ball that locks the foe and shoves
    // them back with knockback.
    public class SbGoldenSpinCard : ComponentCard<SbGoldenSpinEffect>
    {
        protected override string Art => "sb_goldenspin";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block)
        {
            // Assigns rather than adds, so the gun's knockback becomes the clamped config value
            // (0.5–3.0) whatever it was before.
            gun.knockback = Mathf.Clamp(SbCfg.SpinKnockback.Value, 0.5f, 3.0f);
        }
        protected override string GetTitle() => "Golden Spin";
        protected override string GetDescription() =>
            "Every " + SbFmt.Nth(Mathf.Max(2, SbCfg.SpinEvery.Value)) + " shot is a Steel Ball: the Spin locks the foe and shoves.";
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Ball Damage", S.Pct(Mathf.Max(0f, SbCfg.SpinDamage.Value))),
                S.Good("Spin Lock", SbFmt.Secs(SbCfg.SpinStun.Value)),
                S.Good("Knockback", S.Pct(Mathf.Clamp(SbCfg.SpinKnockback.Value, 0.5f, 3.0f)))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.PoisonGreen;
    }

    // Wrecking Ball: stacking. Block: hurl a steel ball that bursts into block-jamming balls.
    public class SbWreckingCard : ComponentCard<SbWreckingEffect>
    {
        protected override string Art => "sb_wrecking";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        /// <summary>
        /// Allows more than one copy, matching the per-copy stat below.
        /// </summary>
        protected override bool AllowMultiple => true;
        protected override string GetTitle() => "Wrecking Ball";
        protected override string GetDescription() => "Block: hurl a steel ball that bursts into block-jamming balls. Stacks.";
        protected override CardInfoStat[] GetStats()
        {
            return new[] {
                S.Good("Ball Damage", SbFmt.Num(SbCfg.WbDamage.Value)),
                S.Good("Per Copy", SbFmt.Pct(Mathf.Max(0f, SbCfg.WbPerCopy.Value))),
                S.Good("Cooldown", SbFmt.Secs(SbCfg.WbCooldown.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.TechWhite;
    }

    // Golden Rotation (combo): Steel Balls become golden fingernails that bore
    // through walls.
    public class SbGoldenRotationCard : ComponentCard<SbGoldenRotationEffect>
    {
        protected override string Art => "sb_goldenrotation";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Golden Rotation";
        protected override string GetDescription() => "Combo. Steel Balls become golden fingernails that bore through walls.";
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Spin Damage", S.Pct(Mathf.Max(0f, SbCfg.GrDamage.Value))),
                S.Good("Extra Drill", "+" + Mathf.Max(0, SbCfg.GrDrillBonus.Value).ToString()),
                S.Good("Spin Lock", SbFmt.Secs(SbCfg.GrStun.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.FirepowerYellow;
    }

    // Ball Breaker (combo): Steel Balls go Super Spin: they pierce walls, and the spin
    // locks blocking and shooting.
    public class SbBallBreakerCard : ComponentCard<SbBallBreakerEffect>
    {
        protected override string Art => "sb_ballbreaker";
        protected override string Section => "STEEL BALL RUN";
        protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
        protected override string GetTitle() => "Ball Breaker";
        protected override string GetDescription() => "Steel Balls go Super Spin: they pierce walls and age foes.";
        protected override CardInfoStat[] GetStats()
        {
            return new[]
            {
                S.Good("Spin Damage", S.Pct(Mathf.Max(0f, SbCfg.BbDamage.Value))),
                S.Good("No Block", SbFmt.Secs(SbCfg.BbBlockLock.Value)),
                S.Good("No Shooting", SbFmt.Secs(SbCfg.BbSilence.Value))
            };
        }
        protected override CardThemeColor.CardThemeColorType GetTheme() => CardThemeColor.CardThemeColorType.NatureBrown;
    }

    // Chocolate Disco: block destroys up to 24 enemy bullets in range and converts a
    // share of their damage into chocolate volleys dropped from above each shooter.
    public class SbChocolateDiscoEffect : BlockTechnique, ISbReset
    {
        /// <summary>
        /// Cutscene.Cine.Now time before which a block does nothing; 0 means ready.
        /// </summary>
        private float readyAt;

        protected override void Awake()
        {
            base.Awake();
            // Joins the shared SbResets.All list, and OnDestroy takes it out again, so the list
            // holds only live effects.
            SbResets.All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SbResets.All.Remove(this);
        }

        public void ResetPoint(bool battleStart)
        {
            // Only a battle start clears the cooldown; other reset points leave it running.
            if (battleStart) readyAt = 0f;
        }

        protected override void OnBlock()
        {
            // Only the owner's client chooses bullets; other clients act only on the RPCs below. A
            // dead owner, an active cooldown or a time freeze on the player cancels the block
            // without starting a cooldown.
            if (!IsLocal || !Alive || Cutscene.Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            float range = Mathf.Clamp(SbP7Cfg.CdRange.Value, 2f, 40f);
            Vector2 center = transform.position;
            var sb = new System.Text.StringBuilder();
            var byShooter = new Dictionary<int, Group>();
            int count = 0;
            foreach (var be in Bullets.All())
            {
                if (be == null || be.Go == null || be.Hit == null || be.Hit.view == null) continue;
                if (!Bullets.IsEnemyOf(be, player)) continue;
                // Squared distance against range²; with range 10, a bullet 9 units away (81) is
                // kept and one 11 away (121) is skipped.
                if (((Vector2)be.Go.transform.position - center).sqrMagnitude > range * range) continue;
                // The cap sits after the range checks, so the scan stops at the 25th enemy bullet
                // in range and at most 24 are taken.
                if (count >= 24) break;
                Player sp = be.Owner;
                // Bullets whose owner is missing or dead are neither destroyed nor counted.
                if (sp == null || sp.data == null || sp.data.dead) continue;
                if (sb.Length > 0) sb.Append(',');
                sb.Append(be.Hit.view.ViewID);
                // Groups are keyed by playerID, so each shooter gets one volley however many of
                // their bullets were taken.
                if (!byShooter.TryGetValue(sp.playerID, out Group g)) byShooter[sp.playerID] = g = new Group { Shooter = sp };
                g.Count++;
                // Effective damage is base damage times the bullet's multiplier, floored at 0.
                g.Damage += Mathf.Max(0f, be.Hit.damage * be.Hit.dealDamageMultiplierr);
                count++;
            }
            // A block that took bullets waits the configured cooldown, at least 0.5 s; an empty
            // block waits 1 s. A config value of 0.2 becomes 0.5.
            readyAt = Cutscene.Cine.Now + (count > 0
                ? Mathf.Max(0.5f, SbP7Cfg.CdCooldown.Value) : 1f);
            // The owner runs the warp directly and sends it to the others, so every client
            // destroys its own copy of each listed bullet. The payload is the comma-joined view
            // IDs; it is empty when nothing was taken.
            SbDiscoWarp(player.playerID, sb.ToString());
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SbChocolateDiscoEffect), nameof(SbDiscoWarp),
                    player.playerID, sb.ToString());
            // Convert the collected damage into chocolate bombs over each shooter.
            float share = Mathf.Clamp(SbP7Cfg.CdDamageShare.Value, 0f, 2f);
            // Highest point above a shooter the volley may start from, clamped to 2–15.
            float height = Mathf.Clamp(SbP7Cfg.CdDropHeight.Value, 2f, 15f);
            foreach (var g in byShooter.Values)
            {
                Vector2 sp = g.Shooter.transform.position;
                // Distance upward to terrain, at most height, so the volley starts under a low
                // ceiling.
                float ceil = Technique.CastTerrain(sp, Vector2.up, height, out _);
                // Hover offset is min(height, ceiling − 0.6) but never below 1.6. Height 8 with a
                // ceiling 3 up gives 2.4; a ceiling 1 up gives 0.4, raised to 1.6.
                Vector2 hover = sp + Vector2.up * Mathf.Max(1.6f, Mathf.Min(height, ceil - 0.6f));
                // Average damage per bullet times share.
                float each = g.Damage / g.Count * share;
                // At most 12 projectiles per shooter; scaling each by Count / copies keeps the
                // total at Damage × share. For 20 bullets totalling 100 damage with share 0.5,
                // each starts at 2.5 and becomes 4.17 over 12 projectiles, 50 in all.
                int copies = Mathf.Min(g.Count, 12);
                each *= (float)g.Count / copies;
                // Drop speed is clamped to 5–80, and the shooter is passed along with the other
                // volley settings.
                SbNeedleOrb.Volley(player, SbNeedleKind.DiscoDrop, hover, Vector2.down, copies, 24f,
                    Mathf.Clamp(SbP7Cfg.CdDropSpeed.Value, 5f, 80f), each, g.Shooter, 0);
                // The square is drawn locally and sent to the others, like the warp.
                SbDiscoSquare(player.playerID, hover.x, hover.y);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(SbChocolateDiscoEffect), nameof(SbDiscoSquare),
                        player.playerID, hover.x, hover.y);
            }
            // Each message is logged only once per process through SbLog.Once.
            if (count > 0)
                SbLog.Once("disco_warp", $"Chocolate Disco: warped {count} enemy bullets onto their shooters' grid squares.");
            else SbLog.Once("disco_empty", "Chocolate Disco: grid called with no bullets in range.");
        }

        /// <summary>
        /// Per-shooter totals for one block: the number of bullets taken and their summed effective
        /// damage.
        /// </summary>
        private sealed class Group
        {
            public Player Shooter;
            public int Count;
            public float Damage;
        }

        /// <summary>
        /// Runs on every client, the owner included. Each client rebuilds its own set of bullets
        /// hostile to the owner and destroys only IDs found both in that set and in the payload;
        /// Remove makes a repeated ID count once. The grid, spirit and sound still play when the
        /// list is empty.
        /// </summary>
        [UnboundLib.Networking.UnboundRPC]
        public static void SbDiscoWarp(int ownerID, string viewIds)
        {
            // A missing or dead owner stops everything, effects included.
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) return;
            int n = 0;
            var enemyBullets = new HashSet<int>();
            foreach (var be in Bullets.All())
            {
                if (be == null || be.Go == null || be.Hit == null || be.Hit.view == null) continue;
                if (!Bullets.IsEnemyOf(be, p)) continue;
                enemyBullets.Add(be.Hit.view.ViewID);
            }
            if (!string.IsNullOrEmpty(viewIds))
                foreach (string id in viewIds.Split(','))
                    if (int.TryParse(id, out int vid) && enemyBullets.Remove(vid))
                    {
                        // Object.Destroy removes only this client's copy, which is why every
                        // client must receive the list.
                        PhotonView v = PhotonView.Find(vid);
                        if (v != null && v.gameObject != null)
                        {
                            Vector2 at = v.transform.position;
                            UnityEngine.Object.Destroy(v.gameObject);
                            n++;
                            Fx.Flash(at, 1.1f, SbColors.A(SbColors.Grid, 0.85f), 0.14f);
                            Fx.Ring(at, 0.9f, 0.1f, SbColors.A(Color.white, 0.8f), 0.18f);
                        }
                    }
            StandSpirit.Play(p, "grid", 0.75f);
            SbDiscoGridFx.Show(p, Mathf.Clamp(SbP7Cfg.CdRange.Value, 2f, 40f));
            // Pitch 1 when at least one bullet was destroyed, 0.9 otherwise.
            Sfx.Play("sb_grid", 0.8f, n > 0 ? 1f : 0.9f);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void SbDiscoSquare(int ownerID, float x, float y)
        {
            // Half-size 1.4, so the four beams outline a 2.8-unit square around the volley's start
            // point.
            Vector2 c = new Vector2(x, y);
            Color col = SbColors.A(SbColors.Grid, 0.8f);
            Fx.Beam(c + new Vector2(-1.4f, -1.4f), c + new Vector2(1.4f, -1.4f), 0.08f, col, 0.45f);
            Fx.Beam(c + new Vector2(-1.4f, 1.4f), c + new Vector2(1.4f, 1.4f), 0.08f, col, 0.45f);
            Fx.Beam(c + new Vector2(-1.4f, -1.4f), c + new Vector2(-1.4f, 1.4f), 0.08f, col, 0.45f);
            Fx.Beam(c + new Vector2(1.4f, -1.4f), c + new Vector2(1.4f, 1.4f), 0.08f, col, 0.45f);
            Fx.Flash(c, 2.6f, SbColors.A(SbColors.Grid, 0.45f), 0.3f);
        }
    }

    // Short-lived grid drawn around the owner when Chocolate Disco fires: it spreads
    // out, fades in, then fades away.
    public class SbDiscoGridFx : UnityEngine.MonoBehaviour
    {
        /// <summary>
        /// Six cells need seven lines each way, so there are fourteen renderers.
        /// </summary>
        private const int Cells = 6;
        private const float Life = 0.75f;

        private SpriteRenderer[] lines;
        private Vector2 centre;
        private float size;
        private float age;

        internal static void Show(Player owner, float range)
        {
            // No grid is drawn for an owner whose body is not visible.
            if (owner == null || !BodyVisibility.Visible(owner)) return;
            var go = new GameObject("SV_SbDiscoGrid");
            var fx = go.AddComponent<SbDiscoGridFx>();
            fx.centre = owner.transform.position;
            // Half-width of the grid, capped at 10 however large the range.
            fx.size = Mathf.Min(range, 10f);
            fx.lines = new SpriteRenderer[(Cells + 1) * 2];
            // Lines start fully transparent, and the line sprites are created with the grid
            // object's transform passed as parent.
            for (int i = 0; i < fx.lines.Length; i++)
                fx.lines[i] = Fx.MakeSprite("SV_SbDiscoLine", Fx.BeamSprite, SbColors.A(SbColors.Grid, 0f), 11, go.transform);
            // Placing once here gives the lines positions before the first Update; at age 0 the
            // alpha is 0.
            fx.Place();
        }

        private void Place()
        {
            float r = size;
            // With size 10, step is 20 / 6 ≈ 3.33, putting lines at −10, −6.67, … , 10 before
            // spread scales them.
            float step = r * 2f / Cells;
            float t = Mathf.Clamp01(age / Life);
            // Alpha peaks at 0.6 halfway through the lifetime, at 0.375 s.
            float a = Mathf.Sin(t * Mathf.PI) * 0.6f;   // fades in, then out
            // The grid grows from 40% to full size over the first third of its life, about 0.25 s,
            // then holds.
            float spread = Mathf.SmoothStep(0.4f, 1f, Mathf.Clamp01(t * 3f));
            for (int i = 0; i <= Cells; i++)
            {
                float off = (-r + step * i) * spread;
                var v = lines[i];
                // The first Cells + 1 entries are vertical lines and the rest horizontal; index i
                // in each half shares the same offset.
                var hz = lines[(Cells + 1) + i];
                Fx.Stretch(v, centre + new Vector2(off, -r * spread), centre + new Vector2(off, r * spread), 0.1f);
                Fx.Stretch(hz, centre + new Vector2(-r * spread, off), centre + new Vector2(r * spread, off), 0.1f);
                v.color = hz.color = SbColors.A(SbColors.Grid, a);
            }
        }

        private void Update()
        {
            // At Life the whole object is destroyed, which ends the effect; otherwise the lines
            // are placed again for the new age.
            age += Time.deltaTime;
            if (age >= Life)
            {
                Destroy(gameObject);
                return;
            }
            Place();
        }
    }
}
