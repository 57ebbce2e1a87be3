/*
 * Stabs with a straight line each time the bearer's gun fires, when a cooldown allows. The
 * component subscribes OnShoot to its current gun's ShootPojectileAction and rebinds when that gun
 * changes. OnShoot checks the gates and charges the cooldown; Stab then traces the line, damages
 * and knocks back the nearest enemy it touches, and sends the line's ends to every client.
 * ScFingerRpc plays the Spirit animation and spawns ScFingerFx, which draws the line extending,
 * holding and retracting before destroying itself. More copies of the card shorten the cooldown
 * and raise the damage.
 */
using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.Stardust
{
    public class ScStarFinger : Technique
    {
        private float readyAt;
        private Gun boundGun;
        /// <summary>
        /// Live instances, so RearmAll can reset every cooldown.
        /// </summary>
        internal static readonly List<ScStarFinger> All = new List<ScStarFinger>();

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        internal static void RearmAll()
        {
            foreach (var b in All)
            {
                if (b != null) b.readyAt = 0f;
            }
        }

        private void Start() { BindGun(); }

        private void Update()
        {
            // Every 30 frames, checks whether Gun has changed, so a new gun gets the handler.
            if (Time.frameCount % 30 == 0) BindGun();
        }

        private void BindGun()
        {
            var gun = Gun;
            if (gun == boundGun) return;
            // Unsubscribes from the old gun first so it stops calling OnShoot.
            UnbindGun();
            boundGun = gun;
            // Each bound gun is subscribed once, because BindGun returns early when the gun is
            // unchanged.
            if (boundGun != null) boundGun.ShootPojectileAction += OnShoot;
        }

        private void UnbindGun()
        {
            if (boundGun != null) boundGun.ShootPojectileAction -= OnShoot;
            boundGun = null;
        }

        private void OnDestroy()
        {
            UnbindGun();
            All.Remove(this);
        }

        internal static int CopiesOf(Player p)
        {
            // Number of copies, capped at SfMaxCopies.
            return Cards.Copies.Capped<ScStarFinger>(p, ScCfg.SfMaxCopies.Value);
        }

        internal static float Cooldown(Player p)
        {
            // Each copy past the first multiplies the cooldown by SfCooldownPerCopy (0.2..1), with
            // a floor of 0.5 s. Example: base 4 with factor 0.75 and three copies gives 4 × 0.5625
            // = 2.25 s.
            return Mathf.Max(0.5f,
                ScCfg.SfCooldown.Value * Mathf.Pow(
                    Mathf.Clamp(ScCfg.SfCooldownPerCopy.Value, 0.2f, 1f), CopiesOf(p) - 1));
        }

        private void OnShoot(GameObject bullet)
        {
            try
            {
                // No stab on non-local instances, during the cooldown, or while the bearer is
                // frozen.
                if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
                // The cooldown is charged before Stab runs, so it still holds if Stab throws.
                readyAt = Cine.Now + Cooldown(player);
                Stab();
            }
            catch (Exception e) { ScLog.Warn("finger", "Star Finger: " + e); }
        }

        private void Stab()
        {
            var aim = AimOwner();
            var origin = ScAim.SpiritOrigin(player, true);
            float reach = Mathf.Max(1f, ScCfg.SfLength.Value);

            // Reach is cut to the distance CastTerrain returns along the aim.
            float dist = CastTerrain(origin, aim, reach, out Vector2 _);
            Vector2 end = origin + aim * dist;

            float halfWidth = Mathf.Max(0.1f, ScCfg.SfWidth.Value) * 0.5f;
            Player hit = null;
            float along = float.MaxValue;
            foreach (var o in PlayerManager.instance.players)
            {
                if (!ScNet.IsEnemy(player, o)) continue;
                // A player counts as touched when its centre lies within its radius plus half the
                // line width of the segment.
                if (Bullets.DistanceToSegment(o.transform.position, origin, end)
                    > Players.Radius(o) + halfWidth) continue;
                // Keeps the touched enemy whose centre projects shortest along the aim, which is
                // the one nearest the hand.
                float t = Vector2.Dot((Vector2)o.transform.position - origin, aim);
                if (t < along)
                {
                    along = t;
                    hit = o;
                }
            }

            // A blocking target takes no damage or knockback; the line still draws to its full
            // end, and the clients are told the stab was blocked.
            bool blocked = hit != null && ScNet.Blocking(hit);
            if (hit != null && !blocked)
            {
                // Damage grows linearly with copies. Example: base 20 with 0.5 per copy and three
                // copies gives 20 × 2 = 40, then multiplied by ScNet.Scale.
                float dmg = ScCfg.SfDamage.Value
                            * (1f + Mathf.Max(0f, ScCfg.SfDamagePerCopy.Value) * (CopiesOf(player) - 1))
                            * ScNet.Scale(player);
                ScNet.Damage(hit, player, aim, dmg);
                ScNet.Launch(hit, aim * Mathf.Max(0f, ScCfg.SfKnock.Value), 0.2f, false, false);
                // On a hit the line ends at the target's centre, but never shorter than 0.5.
                end = origin + aim * Mathf.Max(0.5f, along);
            }

            int hitID = hit != null ? hit.playerID : -1;
            ScFingerRpc(player.playerID, origin.x, origin.y, end.x, end.y, hitID, blocked);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScStarFinger), nameof(ScFingerRpc),
                    player.playerID, origin.x, origin.y, end.x, end.y, hitID, blocked);
            ScLog.Once("finger", $"Star Finger stabbed for the first time " +
                $"(reach {dist:0.0}, hit {(hit != null ? hit.playerID.ToString() : "none")}).");
        }

        [UnboundRPC]
        public static void ScFingerRpc(int ownerID, float ox, float oy, float ex, float ey,
            int hitID, bool blocked)
        {
            var owner = Players.ById(ownerID);
            if (owner == null) return;
            var origin = new Vector2(ox, oy);
            var end = new Vector2(ex, ey);
            // If the star_finger clip cannot play, the Spirit strikes a quarter of the way along
            // the line instead.
            if (!StandSpirit.Play(owner, "star_finger", 0.45f, end - origin))
            {
                var spirit = StandSpirit.Of(owner);
                if (spirit != null) spirit.Strike(Vector2.Lerp(origin, end, 0.25f), 0.3f);
            }
            // The impact effect is shown only for a hit that was not blocked.
            ScFingerFx.Spawn(origin, end, hitID >= 0 && !blocked);
            Sfx.Play("sc_finger", 0.85f, UnityEngine.Random.Range(0.95f, 1.08f));
        }
    }

    /// <summary>A thin line that snaps out from the Spirit's hand along the aim line, holds, and pulls
    /// back.</summary>
    public class ScFingerFx : MonoBehaviour
    {
        /// <summary>
        /// Phases in seconds: extend 0.07, hold 0.08, retract 0.12; the effect lasts 0.27 s in
        /// total.
        /// </summary>
        private const float Out = 0.07f;
        private const float Hold = 0.08f;
        private const float Back = 0.12f;

        private Vector2 a;
        private Vector2 b;
        private bool hit;
        private bool impactDone;
        private float age;
        private float width;
        private SpriteRenderer core;
        private SpriteRenderer glow;
        private SpriteRenderer tip;

        internal static void Spawn(Vector2 from, Vector2 to, bool hit)
        {
            var holder = new GameObject("SV_ScFinger");
            var f = holder.AddComponent<ScFingerFx>();
            f.a = from;
            f.b = to;
            f.hit = hit;
            f.width = Mathf.Max(0.1f, ScCfg.SfWidth.Value);
            f.glow = ScSprites.Make("FingerGlow", Core.Fx.BeamSprite,
                ScColors.A(ScColors.Platinum, 0.35f), 15, holder.transform);
            f.core = ScSprites.Make("FingerCore", Core.Fx.BeamSprite,
                ScColors.Lit(ScColors.Platinum, 0.55f, 0.95f), 16, holder.transform);
            f.tip = ScSprites.Make("FingerTip", Util.Visuals.StarSprite,
                ScColors.Lit(ScColors.Platinum, 0.7f, 1f), 17, holder.transform);
            // Positions the new sprites at once, at near-zero length, rather than waiting for the
            // first Update.
            f.Place(0.01f);
        }

        private void Update()
        {
            age += Time.deltaTime;
            float k;
            if (age < Out) k = age / Out;
            else if (age < Out + Hold) k = 1f;
            else if (age < Out + Hold + Back) k = 1f - (age - Out - Hold) / Back;
            else
            {
                Destroy(gameObject);
                return;
            }

            // The impact effect fires once, on the first frame at full extension.
            if (!impactDone && age >= Out)
            {
                impactDone = true;
                var dir = (b - a).normalized;
                if (hit) StandFx.Impact(b, dir, 1f, ScColors.Lit(ScColors.Platinum, 0.4f, 0.95f), true);
                else Fx.Star(b, 1.2f, ScColors.Lit(ScColors.Platinum, 0.6f, 0.9f), 0.25f);
            }
            // k never drops below 0.01, so the stretched sprites keep a nonzero length.
            Place(Mathf.Max(0.01f, k));
        }

        private void Place(float k)
        {
            Vector2 tipAt = Vector2.Lerp(a, b, k);
            // The glow is 2.2 times the core's width.
            Fx.Stretch(glow, a, tipAt, width * 2.2f);
            Fx.Stretch(core, a, tipAt, width);
            tip.transform.position = new Vector3(tipAt.x, tipAt.y, 0f);
            // The tip's scale pulses between 0.6 and 1.2 while it spins at 720 degrees per second.
            float twinkle = 0.9f + 0.3f * Mathf.Sin(age * 40f);
            tip.transform.localScale = new Vector3(twinkle, twinkle, 1f);
            tip.transform.rotation = Quaternion.Euler(0f, 0f, age * 720f);
        }
    }
}
