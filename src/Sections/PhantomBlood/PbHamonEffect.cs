/*
 * Hamon Breathing as a per-player cooldown that turns one shot into a Hamon Ripple, plus the tags,
 * hit effects and Harmony hooks that empowered bullets share. Once the breath interval has passed,
 * the local owner arms the Ripple kind on StandGun. StandGun then hands the next bullet to
 * OnRippleBullet, which scales its damage, restarts the breath through NoteRipple, tags the bullet
 * and, for the local owner, fires a Red Stone beam at most once per burst. Blades tags are added
 * when a gun sets up a projectile. When a hit lands, every client plays the tag's visuals, but
 * only the side with control of the bullet runs OwnerHit for a living foe. That call handles
 * piercing, extra damage to vampires, burning and blinding. Static state is shared across players:
 * the instance list, and the LastBeam and BladeHits maps keyed by playerID, which ClearAll
 * empties.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cutscene;
using StandverseCards.Sections.BattleTendency;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnityEngine;

namespace StandverseCards.Sections.PhantomBlood
{
    // Hamon Breathing: a breath builds in the user and arms the next shot as a Hamon Ripple.
    // Ripples deal extra damage (more against sun-weak foes) and fire Heat Impulse's beam.
    // Scarlet Overdrive cuts the breath; Shining Arm's blades light up every shot.
    public class PbHamonEffect : Technique
    {
        /// <summary>
        /// Starting 100 seconds in the past makes the breath ready at once unless the interval is
        /// longer than that.
        /// </summary>
        private float lastRipple = -100f;
        /// <summary>
        /// Countdown between aura puffs, used only while the breath is ready.
        /// </summary>
        private float auraTimer;
        /// <summary>
        /// Readiness on the last visible frame, so the breath-in burst plays once on the rising
        /// edge rather than every frame.
        /// </summary>
        private bool wasReady;
        /// <summary>
        /// Every live instance, so RearmAll can reach each one; Awake adds and OnDestroy removes.
        /// </summary>
        private static readonly List<PbHamonEffect> All = new List<PbHamonEffect>();

        /// <summary>
        /// Same test that Update uses to arm the shot, with Alive added for callers outside Update.
        /// </summary>
        internal bool Ready => Alive && Cine.Now - lastRipple >= Interval(player);

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // Only the owning client armed the kind, so only it disarms; a negative kind means
            // registration failed and there is nothing to disarm.
            if (IsLocal && PbShots.RippleKind >= 0)
            {
                StandGun.Disarm(player, PbShots.RippleKind);
            }
        }

        /// <summary>
        /// Makes every breath ready again and clears wasReady, so each visible fighter replays the
        /// breath-in burst on its next frame.
        /// </summary>
        internal static void RearmAll()
        {
            foreach (PbHamonEffect effect in All)
            {
                if (effect != null)
                {
                    effect.lastRipple = -100f;
                    effect.wasReady = false;
                }
            }
        }

        /// <summary>
        /// Base interval, then the Scarlet cut is subtracted, then the Red Stone factor is applied,
        /// with a floor of 0.8s. For example, a base of 3 with a cut of 1 and a factor of 0.5 gives
        /// (3 - 1) × 0.5 = 1.0s. A base of 1 with a cut of 1 falls to 0 and is raised to 0.8.
        /// </summary>
        internal static float Interval(Player p)
        {
            float value = Mathf.Max(0.3f, PbCfg.HbBreath.Value);
            if (p != null && p.GetComponent<PbScarletEffect>() != null)
            {
                value -= Mathf.Max(0f, PbCfg.SoBreathCut.Value);
            }
            if (p != null && p.GetComponent<BtRedStoneEffect>() != null)
            {
                value *= Mathf.Clamp(BtCfg.RsBreath.Value, 0.1f, 2f);
            }
            return Mathf.Max(0.8f, value);
        }

        /// <summary>
        /// The extra copies add on top of the base multiplier, and the result never falls below 1.
        /// For example, HbDamage 1.5 and 0.25 per copy with 3 capped copies gives 1.5 + 0.25 × 2 =
        /// 2.0.
        /// </summary>
        internal static float RippleMultiplier(Player p)
        {
            int copies = Copies.Capped<PbHamonEffect>(p, PbCfg.HbMaxCopies.Value);
            return Mathf.Max(1f, PbCfg.HbDamage.Value + Mathf.Max(0f, PbCfg.HbDamagePerCopy.Value) * (copies - 1));
        }

        /// <summary>
        /// Restarts the breath after a Ripple fires; players without Hamon are ignored. Clearing
        /// wasReady lets the burst play again next time the breath is ready.
        /// </summary>
        internal static void NoteRipple(Player p)
        {
            PbHamonEffect effect = p != null ? p.GetComponent<PbHamonEffect>() : null;
            if (effect == null)
            {
                return;
            }
            effect.lastRipple = Cine.Now;
            effect.wasReady = false;
        }

        /// <summary>
        /// Readies the breath without touching wasReady. The burst therefore plays only if the
        /// breath was not already showing as ready.
        /// </summary>
        internal void Refill()
        {
            lastRipple = -100f;
        }

        private void Update()
        {
            if (!Alive)
            {
                return;
            }
            // Alive was checked above, so this is the same test as Ready.
            bool ready = Cine.Now - lastRipple >= Interval(player);

            // Arming waits until the player is no longer frozen in time and the Ripple kind is not
            // already armed. This keeps the shot from being re-armed every frame while it waits to
            // be fired.
            if (ready && IsLocal && PbShots.RippleKind >= 0 && !TimeStop.IsFrozen(player)
                && !StandGun.IsArmed(player, PbShots.RippleKind))
            {
                StandGun.Arm(player, PbShots.RippleKind, 1, 30f);
            }

            // Returning here leaves wasReady unchanged. A breath that becomes ready while the
            // fighter is hidden still plays its burst when they reappear.
            if (!BodyVisibility.Visible(player))
            {
                return; // an invisible fighter doesn't show off a breath
            }

            Vector2 chest = (Vector2)transform.position;
            float rad = Players.Radius(player);
            // Rising edge: one ring, a spark burst and the breath sound, louder for the local
            // player.
            if (ready && !wasReady)
            {
                Fx.Ring(chest, rad * 0.8f, rad * 3.2f, PbColors.A(PbColors.RippleHot, 0.85f), 0.3f);
                Fx.Sparks(chest, Vector2.up, 360f, 8, 3f, 7f, PbColors.Ripple, 0.3f, 0.1f);
                Sfx.Play("pb_breath", IsLocal ? 0.55f : 0.3f, UnityEngine.Random.Range(0.97f, 1.04f));
            }
            wasReady = ready;

            // While not ready, the aura timer is frozen rather than counted down.
            if (!ready)
            {
                return;
            }
            auraTimer -= Time.deltaTime;
            if (auraTimer > 0f)
            {
                return;
            }
            // While ready, one faint ring and one rising spark appear about every 0.16s.
            auraTimer = 0.16f;
            Fx.Ring(chest, rad * 1.1f, rad * 2.3f, PbColors.A(PbColors.Ripple, 0.45f), 0.42f);
            Fx.Spark(chest + UnityEngine.Random.insideUnitCircle * rad, new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(2f, 4f)), 0.09f, PbColors.RippleHot, 0.35f, 17);
        }
    }

    // ---- a tag on empowered shots: its flags, glow and trail -------------------------
    public class PbShotTag : MonoBehaviour
    {
        /// <summary>
        /// The owner is used as a fallback shooter when the bullet's own player reference is
        /// missing at hit time.
        /// </summary>
        internal Player Owner;
        private int flags;
        private bool scarlet;
        private SpriteRenderer glow;
        private float trail;

        /// <summary>
        /// Flags are bits (Ripple 1, Called 2, Blades 4), so a single bullet can hold several at
        /// once.
        /// </summary>
        internal bool Has(int f) => (flags & f) != 0;

        internal void Init(Player owner, int f, bool burns)
        {
            Owner = owner;
            // Flags are OR-ed in, so tagging a bullet twice, for example Blades and then Ripple,
            // keeps both. The scarlet choice comes from the latest Init.
            flags |= f;
            scarlet = burns;
            // The glow sprite is created once per bullet and reused on later Inits.
            if (glow == null)
            {
                glow = Fx.MakeSprite("SV_PbShotGlow", Visuals.GlowSprite, Color.white, 16, transform);
                glow.transform.localPosition = Vector3.zero;
            }
            // Colour priority is Ripple (scarlet or normal), then Called (pink), then plain light
            // for Blades only.
            glow.color = Has(PbShots.Ripple) ? PbColors.A(scarlet ? PbColors.Scarlet : PbColors.Ripple, 0.85f)
                : Has(PbShots.Called) ? PbColors.A(new Color(1f, 0.55f, 0.85f, 1f), 0.85f)
                : PbColors.A(PbColors.Light, 0.7f);
        }

        private void Update()
        {
            if (glow != null)
            {
                // Ripple glows pulse larger. The pulse swings between 0.9 and 1.05 times the base,
                // at a fast sine rate.
                float pulse = (Has(PbShots.Ripple) ? 1.3f : 0.9f) * (0.9f + 0.15f * Mathf.Sin(Cine.Now * 32f));
                Vector3 scale = transform.lossyScale;
                // Dividing by the bullet's world scale keeps the glow the same size on screen
                // however large the bullet is. A near-zero scale is treated as 1 to avoid a huge
                // result.
                float k = Mathf.Abs(scale.x) > 0.001f ? 1f / Mathf.Abs(scale.x) : 1f;
                glow.transform.localScale = new Vector3(pulse * k, pulse * k, 1f);
            }

            trail -= Time.deltaTime;
            if (trail > 0f)
            {
                return;
            }
            // Trail effects are emitted about every 0.045s.
            trail = 0.045f;
            Vector2 at = transform.position;
            if (Has(PbShots.Ripple))
            {
                Fx.Ring(at, 0.2f, 1.1f, PbColors.A(scarlet ? PbColors.Scarlet : PbColors.Ripple, 0.55f), 0.25f);
                if (scarlet)
                {
                    Fx.Spark(at, UnityEngine.Random.insideUnitCircle * 3f + Vector2.up * 2f, 0.14f, PbColors.Sun, 0.3f, 17);
                }
            }
            // A Called star replaces the Blades star, which otherwise appears on about half of the
            // trail ticks.
            if (Has(PbShots.Called))
            {
                Fx.Star(at, 0.9f, new Color(1f, 0.75f, 0.92f, 0.9f), 0.15f);
            }
            else if (Has(PbShots.Blades) && UnityEngine.Random.value < 0.5f)
            {
                Fx.Star(at, 0.7f, PbColors.A(PbColors.Light, 0.85f), 0.12f);
            }
        }

        // Hit visuals — a sound wave on contact; Called Shots speak louder, Shining Arm Blades flare.
        internal void OnHitVisual(Vector2 at, Vector2 dir, bool foe, bool blocked, Player target)
        {
            if (Has(PbShots.Ripple))
            {
                // Hits that are not on a foe, such as walls, allies or the shooter, get rings at
                // half size and fewer sparks, and play no sound.
                float mult = foe ? 1f : 0.5f;
                Color ripple = scarlet ? PbColors.Scarlet : PbColors.Ripple;
                Fx.Ring(at, 0.3f, 3.6f * mult, PbColors.A(ripple, 0.9f), 0.3f);
                Fx.Ring(at, 0.2f, 2.4f * mult, PbColors.A(PbColors.RippleHot, 0.9f), 0.22f);
                Fx.Ring(at, 0.1f, 5f * mult, PbColors.A(ripple, 0.45f), 0.42f);
                Fx.Star(at, 2.6f * mult, PbColors.RippleHot, 0.22f);
                Fx.Sparks(at, -dir, 120f, foe ? 12 : 5, 5f, 13f, ripple, 0.3f, 0.11f);
                if (foe)
                {
                    Sfx.Play("pb_ripple", 0.75f, UnityEngine.Random.Range(0.95f, 1.08f));
                    // Smoke rises from the hit point only on sun-weak targets, matching the extra
                    // damage OwnerHit deals them.
                    if (target != null && PbVamp.SunWeak(target))
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            Fx.Drift(Visuals.GlowSprite, at + UnityEngine.Random.insideUnitCircle * 0.6f,
                                new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(2f, 4f)),
                                0.8f, PbColors.A(PbColors.Smoke, 0.6f), 0.6f, 0f, 17);
                        }
                    }
                }
            }
            // Called and Blades flourishes only play on foes; a blocked Called shot shows a bigger
            // star and ring.
            if (Has(PbShots.Called) && foe)
            {
                Fx.Star(at, blocked ? 4.2f : 3f, new Color(1f, 0.8f, 0.95f, 1f), 0.3f);
                Fx.Ring(at, 0.4f, blocked ? 5f : 3.5f, new Color(1f, 0.55f, 0.85f, 0.85f), 0.3f);
                Sprite speech = Fx.Sprite("bt_speech", 0.5f, 0.5f);
                // The speech sprite may fail to load; the flourish then goes without it.
                if (speech != null)
                {
                    Fx.Spawn(speech, at + Vector2.up * 1.6f, 0f, 1.2f, 2f, Color.white, 0.5f, 20);
                }
                Sfx.Play("bt_called_hit", 0.8f, 1f);
            }
            if (Has(PbShots.Blades) && foe)
            {
                Fx.Sparks(at, -dir, 60f, 6, 6f, 14f, PbColors.Light, 0.2f, 0.1f);
                Fx.Star(at, 1.6f, PbColors.Light, 0.15f);
            }
        }
    }

    // ---- kind registrations + owner-side hit effects ---------------------------------
    internal static class PbShots
    {
        /// <summary>
        /// Distinct bits so the flags can be combined in one PbShotTag int.
        /// </summary>
        internal const int Ripple = 1;
        internal const int Called = 2;
        internal const int Blades = 4;
        /// <summary>
        /// Both stay -1 until Register succeeds; every user checks for a negative value before
        /// arming.
        /// </summary>
        internal static int RippleKind = -1;
        internal static int CalledKind = -1;
        /// <summary>
        /// Time of each player's last Heat Impulse beam, used to collapse a burst into one beam.
        /// </summary>
        private static readonly Dictionary<int, float> LastBeam = new Dictionary<int, float>();
        /// <summary>
        /// Each shooter's unblocked Blades hits since their last blind. This counts across all
        /// targets, not per target.
        /// </summary>
        private static readonly Dictionary<int, int> BladeHits = new Dictionary<int, int>();

        internal static void Register()
        {
            RippleKind = StandGun.Register(new StandGun.Kind { Name = "Hamon Ripple", OnBullet = OnRippleBullet });
            CalledKind = StandGun.Register(new StandGun.Kind { Name = "Called Shot", OnBullet = OnCalledBullet });
            if (RippleKind < 0 || CalledKind < 0)
            {
                PbLog.WarnOnce("kinds", "StandGun is full: Ripple / called shots can't be empowered.");
            }
        }

        /// <summary>
        /// Empties both per-player maps, so the next Ripple fires a beam and the blind count starts
        /// from zero.
        /// </summary>
        internal static void ClearAll()
        {
            BladeHits.Clear();
            LastBeam.Clear();
        }

        /// <summary>
        /// Time that one trigger pull spends firing. For example, 3 bursts 0.1s apart give 2 × 0.1
        /// + 0.12 = 0.32s; with no gun the result is 0.12s.
        /// </summary>
        internal static float AttackSpan(Player p)
        {
            Gun gun = p != null && p.data != null && p.data.weaponHandler != null ? p.data.weaponHandler.gun : null;
            if (gun == null)
            {
                return 0.12f;
            }
            return Mathf.Max(0, gun.bursts - 1) * Mathf.Max(0f, gun.timeBetweenBullets) + 0.12f;
        }

        /// <summary>
        /// Everything before the local check runs for any owner, so remote copies also restart the
        /// breath and get the tag and glow. Only the beam is limited to the owner's client.
        /// </summary>
        private static void OnRippleBullet(GameObject bullet, Player owner)
        {
            if (bullet == null || owner == null)
            {
                return;
            }
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null)
            {
                // The damage is multiplied before the breath restarts. This order does not matter
                // to RippleMultiplier, which depends only on copies.
                hit.damage *= PbHamonEffect.RippleMultiplier(owner);
            }
            PbHamonEffect.NoteRipple(owner);
            Tag(bullet, owner, Ripple);
            if (!Players.IsLocal(owner.data))
            {
                return;
            }
            // Without an entry the first Ripple always fires the beam.
            // Bullets from one burst share a single Heat Impulse beam, not one beam each.
            if (LastBeam.TryGetValue(owner.playerID, out float last) && Cine.Now - last < AttackSpan(owner))
            {
                return;
            }
            // Record the beam only once it is going to fire, so skipped bullets in the same burst
            // don't push the window forward.
            LastBeam[owner.playerID] = Cine.Now;
            PbLog.Once("ripple", string.Format("Hamon Breathing: first Ripple shot fired (x{0:0.##} damage).", PbHamonEffect.RippleMultiplier(owner)));
            BtRedStoneEffect beam = owner.GetComponent<BtRedStoneEffect>();
            if (beam != null)
            {
                beam.FireBeam(); // Heat Impulse's beam rides the same shot
            }
        }

        private static void OnCalledBullet(GameObject bullet, Player owner)
        {
            if (bullet == null || owner == null)
            {
                return;
            }
            ProjectileHit hit = bullet.GetComponent<ProjectileHit>();
            if (hit != null)
            {
                // Called shots scale damage by NlDamage, floored at 1 so they never weaken a shot.
                hit.damage *= Mathf.Max(1f, BtCfg.NlDamage.Value);
            }
            BtNextLineEffect.NoteCalled(owner);
            Tag(bullet, owner, Called);
            if (Players.IsLocal(owner.data))
            {
                PbLog.Once("called", "Your Next Line Is: first called shot fired.");
            }
        }

        internal static void Tag(GameObject bullet, Player owner, int flags)
        {
            // An existing tag is reused so its flags combine. Whether the Ripple burns is fixed
            // when the bullet is tagged, not when it hits.
            PbShotTag tag = bullet.GetComponent<PbShotTag>() ?? bullet.AddComponent<PbShotTag>();
            tag.Init(owner, flags, owner.GetComponent<PbScarletEffect>() != null);
        }

        // ---- the owner-side hit: pierce / vampire burn / fire / blind ------
        internal static void OwnerHit(ProjectileHit hit, PbShotTag tag, Player shooter, Player target, Vector2 dir, bool wasBlocked)
        {
            // Damage is the bullet's damage times its deal multiplier, floored at 0. The vampire
            // factor applies only to Ripples on sun-weak targets.
            float dmg = Mathf.Max(0f, hit.damage * hit.dealDamageMultiplierr);
            bool ripple = tag.Has(Ripple);
            bool called = tag.Has(Called);
            float vamp = ripple && PbVamp.SunWeak(target) ? Mathf.Max(1f, PbCfg.HbVampire.Value) : 1f;

            // A blocked Called shot goes through the block with its full damage, times the vampire
            // factor. For example, 50 damage against a vampire with HbVampire 2 pierces for 100. A
            // blocked Ripple that is not Called does nothing extra.
            if (called && wasBlocked)
            {
                PbNet.PierceDamage(target, shooter, dir, dmg * vamp);
                PbLog.Once("pierce", string.Format("Your Next Line Is: a called shot went through player {0}'s block ({1:0} damage).", target.playerID, dmg * vamp));
            }
            else if (!wasBlocked && vamp > 1f)
            {
                // On an unblocked hit the normal hit already dealt the base damage, so only the
                // surplus is added. For example, with 50 damage and a factor of 2, 50 more is
                // dealt.
                PbAim.Damage(shooter, target, dir, dmg * (vamp - 1f));
                PbLog.Once("vampire", string.Format("Hamon Breathing: the Ripple burned a vampire (player {0}) for double damage.", target.playerID));
            }

            if (ripple && !wasBlocked && shooter.GetComponent<PbScarletEffect>() != null)
            {
                int owned = Copies.Capped<PbScarletEffect>(shooter, PbCfg.SoMaxCopies.Value);
                // The burn grows with each extra Scarlet copy and scales with the shooter's gun.
                // For example, 20 base and 10 per copy with 2 copies at scale 1 gives 30 over
                // SoSeconds.
                float burn = (Mathf.Max(0f, PbCfg.SoBurn.Value) + Mathf.Max(0f, PbCfg.SoBurnPerCopy.Value) * (owned - 1)) * PbAim.GunScale(shooter);
                PbNet.Burn(target, shooter, burn, PbCfg.SoSeconds.Value, true);
                PbLog.Once("scarlet", string.Format("Scarlet Overdrive: a Ripple shot set player {0} ablaze ({1:0} over {2:0.#}s).", target.playerID, burn, PbCfg.SoSeconds.Value));
            }

            if (tag.Has(Blades) && !wasBlocked)
            {
                // A missing entry reads as 0. With SaEvery 3, hits go 1, 2, then the third blinds
                // the target and resets the count to 0.
                BladeHits.TryGetValue(shooter.playerID, out int hits);
                hits++;
                if (hits >= Mathf.Max(1, BtCfg.SaEvery.Value))
                {
                    hits = 0;
                    PbNet.Blind(target, Mathf.Max(0.05f, BtCfg.SaBlind.Value));
                    PbLog.Once("blind", string.Format("Shining Arm Blades: the light blinded player {0} for the first time.", target.playerID));
                }
                BladeHits[shooter.playerID] = hits;
            }
        }
    }

    // ---- bullet setup: Shining Arm Blades glow -------------
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class PbBulletSetupPatch
    {
        /// <summary>
        /// Runs after the gun sets up each projectile, so every bullet from a Blades holder is
        /// tagged even when nothing else empowers it.
        /// </summary>
        private static void Postfix(Gun __instance, GameObject obj)
        {
            if (obj == null || __instance == null || __instance.player == null)
            {
                return;
            }
            try
            {
                Player shooter = __instance.player;
                if (shooter.GetComponent<BtBladesEffect>() != null)
                {
                    PbShots.Tag(obj, shooter, PbShots.Blades);
                }
            }
            catch (Exception e)
            {
                PbLog.WarnOnce("bulletsetup", "Bullet setup: " + e.Message);
            }
        }
    }

    // ---- the owner judged a hit: this is where empowered shots pierce / ignite / brighten
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class PbBulletHitPatch
    {
        /// <summary>
        /// Harmony injects the bullet's private hasControl field. Visuals run on every client,
        /// while the damage-side effects run only where the bullet has control, so they are applied
        /// once.
        /// </summary>
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, Vector2 vel, int viewID, bool wasBlocked)
        {
            if (__instance == null)
            {
                return;
            }
            try
            {
                PbShotTag tag = __instance.GetComponent<PbShotTag>();
                if (tag == null)
                {
                    return;
                }
                Player shooter = __instance.ownPlayer != null ? __instance.ownPlayer : tag.Owner;
                Player target = null;
                // A view ID of -1 means the hit was not on a player, so the target stays null and
                // the hit can never count as a foe.
                if (viewID != -1)
                {
                    PhotonView view = PhotonView.Find(viewID);
                    target = view != null ? view.GetComponent<Player>() : null;
                }
                bool foe = shooter != null && target != null && target != shooter && target.teamID != shooter.teamID;
                // A near-zero velocity would normalize badly, so a default direction is used for
                // the spark spray instead.
                Vector2 dir = vel.sqrMagnitude > 0.01f ? vel.normalized : Vector2.right;
                tag.OnHitVisual(hitPoint, dir, foe, wasBlocked, target);

                // A dead target or one without data is skipped after the visuals, so it takes no
                // pierce, burn or blind.
                if (!___hasControl || !foe || target.data == null || target.data.dead)
                {
                    return;
                }
                PbShots.OwnerHit(__instance, tag, shooter, target, dir, wasBlocked);
            }
            catch (Exception e)
            {
                PbLog.WarnOnce("bullethit", "Bullet hit: " + e.Message);
            }
        }
    }
}
