/*
 * Turns an enemy's shot near a player into a delayed ground strike under the shooter. The static
 * Heard passes each shot to every instance. On the owning client only, Listen checks range and
 * cooldown, finds the ground below the shooter, stores one Pending strike and broadcasts a ripple.
 * When the delay runs out, Update checks whether the shooter is still over that spot, damages and
 * launches them on a hit, and broadcasts the claw with the hit flag. BzRippleFx and BzClawFx are
 * short-lived visuals that destroy their own objects.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Geb hears the trigger. A foe firing within range puts a ripple on the ground under the shooter; a beat later a water claw comes up there,
    /// damaging the shooter and launching them into the air if they are still standing on that spot.
    /// </summary>
    public class BzGeb : MonoBehaviour
    {
        /// <summary>
        /// Static registry of live instances, used by Heard and RearmAll.
        /// </summary>
        internal static readonly List<BzGeb> All = new List<BzGeb>();

        Player player;
        float readyAt;
        /// <summary>
        /// The single strike waiting to land; while it is set, further shots are not heard.
        /// </summary>
        Pending pending;

        void Awake() { player = GetComponent<Player>(); All.Add(this); BzLive.Add(); }
        void OnDestroy() { All.Remove(this); BzLive.Remove(); }
        /// <summary>
        /// Clears the cooldown and drops any strike that is waiting to land.
        /// </summary>
        internal static void RearmAll() { foreach (var g in All) if (g != null) { g.readyAt = 0f; g.pending = null; } }

        /// <summary>A trigger pull anywhere: each Geb in range marks the shooter's ground.</summary>
        internal static void Heard(Player shooter)
        {
            foreach (var g in All) if (g != null) g.Listen(shooter);
        }

        void Listen(Player shooter)
        {
            // Only the owning client, while alive, schedules strikes, so each claw is resolved
            // once and reaches the other clients by RPC.
            if (player == null || player.data == null || !Players.IsLocal(player.data) || player.data.dead) return;
            if (pending != null || Time.time < readyAt) return;
            if (!BzNet.IsEnemy(player, shooter) || TimeStop.IsFrozen(player)) return;
            float range = Mathf.Clamp(BzCfg.GeRange.Value, 3f, 60f);
            if (Vector2.Distance(player.transform.position, shooter.transform.position) > range) return;
            // The cooldown starts when the shot is heard, not when the claw lands, so it also
            // covers the delay.
            readyAt = Time.time + Mathf.Clamp(BzCfg.GeCooldown.Value, 1f, 7f);
            // Searches downward from just above the shooter for the ground the claw will rise
            // from.
            var g = BzAim.GroundBelow((Vector2)shooter.transform.position + Vector2.up * 0.3f, 14f);
            float delay = Mathf.Clamp(BzCfg.GeDelay.Value, 0.05f, 1.5f);
            pending = new Pending { Target = shooter, Spot = g, At = Time.time + delay };
            // Played locally first and then sent to others; the delay goes along so the ripple
            // lasts until the claw appears.
            BzGeRippleRpc(player.playerID, g.x, g.y, delay);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BzGeb), nameof(BzGeRippleRpc), player.playerID, g.x, g.y, delay);
            BzLog.Once("ge_hear", "Geb heard a foe fire for the first time.");
        }

        void Update()
        {
            if (pending == null || Time.time < pending.At) return;
            // The strike is cleared before the checks, so if the owner has died or is frozen when
            // it falls due, it is dropped rather than retried.
            var p = pending; pending = null;
            if (player == null || player.data == null || player.data.dead || TimeStop.IsFrozen(player)) return;
            var tg = p.Target;
            bool hit = false;
            if (BzNet.IsEnemy(player, tg))
            {
                var tp = (Vector2)tg.transform.position;
                float width = Mathf.Clamp(BzCfg.GeWidth.Value, 0.3f, 5f) + Players.Radius(tg);
                // The shooter must be within GeWidth plus their radius horizontally, and between 1
                // below and 7 above the spot: with width 1, radius 0.5 and the spot at (10, 0), a
                // shooter at (11.2, 3) is hit and one at (11.6, 3) is not; a blocking shooter is
                // never hit.
                hit = Mathf.Abs(tp.x - p.Spot.x) <= width && tp.y >= p.Spot.y - 1f && tp.y <= p.Spot.y + 7f && !BzNet.Blocking(tg);
                if (hit)
                {
                    // Damage is GeDamage, floored at zero and scaled by BzNet.Scale for the owner.
                    BzNet.Damage(tg, player, Vector2.up, Mathf.Max(0f, BzCfg.GeDamage.Value) * BzNet.Scale(player));
                    BzNet.Launch(tg, Vector2.up * Mathf.Clamp(BzCfg.GeLaunch.Value, 0f, 40f), 0.5f, true);
                }
            }
            // The claw is shown whether or not it hit; the flag only adds the screen shake.
            BzGeClawRpc(player.playerID, p.Spot.x, p.Spot.y, hit);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(BzGeb), nameof(BzGeClawRpc), player.playerID, p.Spot.x, p.Spot.y, hit);
            if (hit) BzLog.Once("ge_hit", "Geb's water claw struck a foe for the first time.");
        }

        [UnboundRPC]
        public static void BzGeRippleRpc(int ownerID, float x, float y, float delay)
        {
            var at = new Vector2(x, y);
            var go = new GameObject("SV_BzGebRipple");
            go.transform.position = at;
            var rip = go.AddComponent<BzRippleFx>();
            // Clamped to the same range as in Listen, so any incoming delay still gives a bounded
            // ripple.
            rip.Init(Mathf.Clamp(delay, 0.05f, 1.5f));
            Sfx.Play("bz_drip", 0.8f, UnityEngine.Random.Range(0.9f, 1.1f));
        }

        [UnboundRPC]
        public static void BzGeClawRpc(int ownerID, float x, float y, bool hit)
        {
            var at = new Vector2(x, y);
            var claw = BzSprites.Make("GebClaw", BzSprites.Claw, Color.white, 18, null);
            claw.transform.position = at;
            claw.gameObject.AddComponent<BzClawFx>().Init(claw);
            for (int i = 0; i < 14; i++)
                Fx.Spark(at + new Vector2(UnityEngine.Random.Range(-1.2f, 1.2f), 0.2f),
                    new Vector2(UnityEngine.Random.Range(-4f, 4f), UnityEngine.Random.Range(8f, 18f)),
                    0.2f, BzColors.A(UnityEngine.Random.value < 0.5f ? BzColors.Water : Color.white, 0.9f), 0.45f, 17);
            if (hit) Fx.Shake(Vector2.up * 0.8f);
            Sfx.Play("bz_water", 1f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        /// <summary>
        /// Holds the shooter, the ground point, and the Time.time at which the claw comes up.
        /// </summary>
        sealed class Pending { public Player Target; public Vector2 Spot; public float At; }
    }

    /// <summary>Expanding ripple rings and splashes on the shooter's ground (visual only).</summary>
    public class BzRippleFx : MonoBehaviour
    {
        float life, age, next;
        internal void Init(float seconds) { life = seconds; }

        void Update()
        {
            age += Time.deltaTime;
            // The ripple lives exactly as long as the delay it was given.
            if (age >= life) { Destroy(gameObject); return; }
            if (age < next) return;
            // Every 0.08 seconds this spawns a ring squashed to 35% height and one rising spark;
            // next starts at 0, so the first frame already spawns one.
            next = age + 0.08f;
            var at = (Vector2)transform.position;
            var ring = Fx.Spawn(Fx.RingSprite, at, 0f, 0.4f, 3.2f, BzColors.A(BzColors.Water, 0.85f), 0.35f, 15);
            if (ring != null) ring.transform.localScale = new Vector3(ring.transform.localScale.x, ring.transform.localScale.y * 0.35f, 1f);
            Fx.Spark(at + new Vector2(UnityEngine.Random.Range(-1f, 1f), 0f), new Vector2(0f, UnityEngine.Random.Range(1f, 3f)), 0.1f, BzColors.A(Color.white, 0.8f), 0.25f, 16);
        }
    }

    /// <summary>A rising, swaying column of water drawn by the sprite (visual only).</summary>
    public class BzClawFx : MonoBehaviour
    {
        SpriteRenderer sr;
        float age;
        /// <summary>
        /// Seconds for the claw to grow, stay full and shrink; it is destroyed 0.1 seconds after
        /// the shrink ends, at 0.62 seconds.
        /// </summary>
        const float Rise = 0.12f, Hold = 0.15f, Fall = 0.25f;

        internal void Init(SpriteRenderer r) { sr = r; Apply(); }
        void Update()
        {
            age += Time.deltaTime;
            if (sr == null || age >= Rise + Hold + Fall + 0.1f) { Destroy(gameObject); return; }
            Apply();
        }
        void Apply()
        {
            // k goes from 0 to 1 over Rise, stays at 1 through Hold, and falls back to 0 over
            // Fall: at age 0.06 it is 0.5, and at age 0.395 it is 1 − (0.395 − 0.27)/0.25 = 0.5.
            float k = age < Rise ? age / Rise : (age < Rise + Hold ? 1f : 1f - (age - Rise - Hold) / Fall);
            float sway = 1f + 0.15f * Mathf.Sin(age * 40f);
            // Height is 3 times k and never under 0.05, while width sways 15% around 2.3; alpha
            // stays at 1 until the fall, then follows k.
            sr.transform.localScale = new Vector3(2.3f * sway, 3f * Mathf.Max(0.05f, k), 1f);
            sr.color = new Color(1, 1, 1, age < Rise + Hold ? 1f : k);
        }
    }
}
