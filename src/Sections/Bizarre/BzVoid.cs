/*
 * Cream turns a block into a short void roll. On the local owner, OnBlock checks cooldown and
 * state, works out the start and map-clamped end, and sends BzCreamRollRpc to itself and the other
 * clients; there each client may carve a tunnel and shows the sphere, and only the owner's client
 * starts the movement. While the roll window lasts, the owner's Update strikes each enemy within
 * reach once, with unblockable damage, a launch and the erase effects. BzVoidBallFx rides on the
 * rolling player: it hides the stand spirit, spins and pulses, eats nearby bullets and leaves a
 * trail, and restores the spirit when removed.
 */
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Terrain;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Cream: blocking rolls the owner as a void sphere that erases terrain, bullets and the enemies it meets.
    /// </summary>
    public class BzCream : BlockTechnique
    {
        private float readyAt;
        private float rollUntil;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            BzLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            BzLive.Remove();
            if (player != null)
            {
                BzMove.End(player, BzMove.KindRoll);
            }
        }

        /// <summary>
        /// Every live Cream registers here so RearmAll can clear all cooldowns at once.
        /// </summary>
        internal static readonly System.Collections.Generic.List<BzCream> All = new System.Collections.Generic.List<BzCream>();

        /// <summary>Combat reset: the roll is ready again.</summary>
        internal static void RearmAll()
        {
            foreach (BzCream cream in All)
            {
                if (cream == null)
                {
                    continue;
                }

                cream.readyAt = 0f;
                cream.rollUntil = 0f;
            }
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player) ||
                StandRules.Evolved(player, "Cream"))
            {
                return;
            }

            // Cooldown is clamped to 1–7 s and starts as soon as the roll is triggered.
            readyAt = Time.time + Mathf.Clamp(BzCfg.CrCooldown.Value, 1f, 7f);

            float seconds = Mathf.Clamp(BzCfg.CrSeconds.Value, 0.15f, 1.5f);
            float speed = Mathf.Clamp(BzCfg.CrSpeed.Value, 8f, 70f);

            Vector2 dir = AimOwner();
            Vector2 start = transform.position;
            // Example: speed 30 for 0.5 s aims 15 units ahead, and MapBounds.Clamp (passed 1.5)
            // may pull the end back.
            Vector2 end = MapBounds.Clamp(start + dir * speed * seconds, 1.5f);

            // Cream erases terrain in the sphere's path: a tunnel at least wide enough for the owner.
            float ownRadius = Players.Radius(player);
            // The tunnel is never narrower than 1.4 times the owner's radius plus 0.15: radius 1
            // forces at least 1.55 even if the setting is 0.5.
            float tunnel = Mathf.Max(Mathf.Clamp(BzCfg.CrTunnelRadius.Value, 0.4f, 3f), ownRadius * 1.4f + 0.15f);
            bool carve = BzCfg.CrCarve.Value;

            BzCreamRollRpc(player.playerID, start.x, start.y, end.x, end.y, seconds, speed, carve, tunnel);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzCream), nameof(BzCreamRollRpc), player.playerID, start.x, start.y,
                    end.x, end.y, seconds, speed, carve, tunnel);
            }

            // Cleared per roll, so each enemy can be struck once per roll.
            struck.Clear();
            // The 0.05 s margin keeps hit checks running slightly past the roll itself.
            rollUntil = Time.time + seconds + 0.05f;
            BzLog.Once("cream_roll", string.Format("Cream: first void roll ({0:0.00}s at {1:0} u/s, erase walls {2}).", seconds, speed, carve));
        }

        private readonly HashSet<int> struck = new HashSet<int>();

        private void Update()
        {
            if (!IsLocal || Time.time >= rollUntil || !Alive)
            {
                return;
            }

            // Reach is the owner's radius plus the clamped 0–4 setting; each enemy's own radius is
            // added below.
            float reach = Players.Radius(player) + Mathf.Clamp(BzCfg.CrReach.Value, 0f, 4f);
            Vector2 here = transform.position;

            foreach (Player enemy in BzAim.Enemies(player))
            {
                if (struck.Contains(enemy.playerID) ||
                    Vector2.Distance(here, enemy.transform.position) > reach + Players.Radius(enemy))
                {
                    continue;
                }

                struck.Add(enemy.playerID);
                Vector2 away = (Vector2)enemy.transform.position - here;
                // TrueDamage turns a zero away vector into straight up.
                BzNet.TrueDamage(enemy, player, away,
                    Mathf.Max(0f, BzCfg.CrDamage.Value) * BzNet.Scale(player));
                // Adds a push of 6 away and 4 up with 0.3 s of flying and ignoring blocks; an
                // enemy exactly at the centre gets only the upward 4.
                BzNet.Launch(enemy, away.normalized * 6f + Vector2.up * 4f, 0.3f, false, true);

                BzCreamEraseRpc(enemy.playerID, player.playerID);
                if (Players.Networked)
                {
                    NetworkingManager.RPC_Others(typeof(BzCream), nameof(BzCreamEraseRpc), enemy.playerID, player.playerID);
                }

                BzLog.Once("cream_hit", "Cream: the void sphere erased part of a foe for the first time.");
            }
        }

        [UnboundRPC]
        public static void BzCreamRollRpc(int ownerID, float sx, float sy, float ex, float ey, float seconds, float speed, bool carve, float tunnel)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null || owner.data.dead)
            {
                return;
            }

            Vector2 start = new Vector2(sx, sy);
            Vector2 end = new Vector2(ex, ey);
            Vector2 delta = end - start;
            Vector2 dir = delta.sqrMagnitude > 0.0001f ? delta.normalized : Vector2.right;
            // Duration is clamped again on every receiver to 0.1–2 s.
            float clamped = Mathf.Clamp(seconds, 0.1f, 2f);

            if (Players.IsLocal(owner.data))
            {
                // Speed is recomputed from the distance actually covered, so a map-shortened roll
                // keeps its duration: 9 units over 0.5 s gives 18 u/s.
                BzMove.StartRoll(owner, dir, delta.magnitude / clamped, clamped);
            }

            // Rolls of 0.5 units or less carve nothing.
            if (carve && delta.magnitude > 0.5f)
            {
                try
                {
                    int cut = TerrainCarve.CarveCapsule(start, end, Mathf.Clamp(tunnel, 0.3f, 3.5f), CarveFilter.All, 1.3f);
                    if (cut > 0)
                    {
                        BzLog.Once("cream_carve", string.Format("Cream erased terrain for the first time ({0} piece(s)).", cut));
                    }
                }
                catch (System.Exception e)
                {
                    BzLog.Warn("cream_carve", "Cream carve: " + e.Message);
                }
            }

            BzVoidBallFx.Begin(owner, dir, clamped);
            Sfx.Play("bz_void", 1f, Random.Range(0.95f, 1.05f), 0f);
        }

        /// <summary>Effects and sound of the sphere erasing a foe.</summary>
        [UnboundRPC]
        public static void BzCreamEraseRpc(int targetID, int ownerID)
        {
            Player enemy = Players.ById(targetID);
            if (enemy == null)
            {
                return;
            }

            Vector2 at = enemy.transform.position;
            Fx.Spawn(BzSprites.VoidBall, at, 0f, 0.6f, 2.4f, BzColors.A(Color.white, 0.9f), 0.3f, 19);
            Fx.Ring(at, 0.4f, 3f, BzColors.A(BzColors.Void, 0.9f), 0.3f);
            Fx.Sparks(at, Vector2.up, 360f, 14, 4f, 12f, BzColors.A(BzColors.Void, 0.95f), 0.35f, 0.14f);
            Fx.Shake(Vector2.up * 0.6f);
            Sfx.Play("bz_erase", 0.9f, Random.Range(0.95f, 1.05f), 0f);
        }
    }

    /// <summary>The owner's body rolling as the void sphere: spinning void ball, trail, bullet-eating aura.</summary>
    public class BzVoidBallFx : MonoBehaviour
    {
        private Player owner;
        private float until;
        private float trailTimer;
        private float clock;
        private SpriteRenderer ball;
        private SpriteRenderer rim;
        private Vector2 dir;

        internal static void Begin(Player p, Vector2 dir, float seconds)
        {
            if (p == null)
            {
                return;
            }

            // A roll started during another replaces the old effect instead of stacking.
            BzVoidBallFx old = p.GetComponent<BzVoidBallFx>();
            if (old != null)
            {
                Destroy(old);
            }

            BzVoidBallFx fx = p.gameObject.AddComponent<BzVoidBallFx>();
            fx.owner = p;
            fx.dir = dir;
            fx.until = Time.time + seconds;

            // Dividing by the player's scale keeps the child sprites the same size in the world
            // however the player is scaled.
            float counter = 1f / Mathf.Max(0.01f, p.transform.localScale.x);
            fx.rim = BzSprites.Make("VoidRim", Visuals.GlowSprite, BzColors.A(BzColors.Void, 0.85f), 30, p.transform);
            fx.ball = BzSprites.Make("VoidBall", BzSprites.VoidBall, Color.white, 31, p.transform);
            float size = Players.Radius(p) * 3.2f * counter;
            fx.ball.transform.localScale = new Vector3(size, size, 1f);
            // The rim is 1.5 times the ball, 4.8 times the radius, the same base size Update
            // pulses around; orders 30 and 31 draw the ball above it.
            fx.rim.transform.localScale = new Vector3(size * 1.5f, size * 1.5f, 1f);

            StandSpirit sp = StandSpirit.Of(p);
            if (sp != null)
            {
                sp.Hide();
            }

            Fx.Ring(p.transform.position, 3f, 0.3f, BzColors.A(BzColors.Void, 0.9f), 0.2f);
        }

        private void Update()
        {
            if (owner == null || Time.time >= until || owner.data == null || owner.data.dead)
            {
                Destroy(this);
                return;
            }

            float dt = Time.deltaTime;
            clock += dt;

            if (ball != null)
            {
                // Spins 720 degrees per second, clockwise when rolling right and counter-clockwise
                // when rolling left; a zero x counts as right.
                ball.transform.localRotation = Quaternion.Euler(0f, 0f, -clock * 720f * Mathf.Sign(dir.x == 0f ? 1f : dir.x));
            }

            if (rim != null)
            {
                float counter = 1f / Mathf.Max(0.01f, owner.transform.localScale.x);
                // Pulses the rim by up to 10% either way.
                float pulse = 1f + 0.1f * Mathf.Sin(clock * 30f);
                float size = Players.Radius(owner) * 4.8f * counter * pulse;
                rim.transform.localScale = new Vector3(size, size, 1f);
            }

            Vector2 here = owner.transform.position;

            try
            {
                // A zero-length capsule at the body: bullets within the owner's radius plus the
                // 0–4 setting are erased.
                Bullets.EraseInCapsule(here, here, Players.Radius(owner) + Mathf.Clamp(BzCfg.CrEraseRadius.Value, 0f, 4f),
                    owner, BzColors.Void);
            }
            catch (System.Exception ex)
            {
                BzLog.Warn("cream_erase", "Cream bullet erase: " + ex.Message);
            }

            trailTimer -= dt;
            if (trailTimer > 0f)
            {
                return;
            }

            // Trail puffs are spawned every 0.02 s, behind the direction of travel.
            trailTimer = 0.02f;
            Vector2 behind = -dir;
            Fx.Spawn(Visuals.DotSprite, here + behind * 0.6f + UnityEngine.Random.insideUnitCircle * 0.5f,
                0f, 0.5f, 0.05f, BzColors.A(UnityEngine.Random.value < 0.5f ? BzColors.VoidDeep : BzColors.Void, 0.9f), 0.35f, 16);
            Fx.Spark(here + UnityEngine.Random.insideUnitCircle * 0.9f, behind * 4f + UnityEngine.Random.insideUnitCircle * 2f,
                0.14f, BzColors.A(BzColors.Void, 0.9f), 0.3f, 17);
        }

        private void OnDisable()
        {
            // Disabling the player ends the effect, so OnDestroy cleans up the sprites and shows
            // the spirit again.
            Destroy(this);
        }

        private void OnDestroy()
        {
            if (ball != null)
            {
                Destroy(ball.gameObject);
            }

            if (rim != null)
            {
                Destroy(rim.gameObject);
            }

            if (owner != null)
            {
                StandSpirit sp = StandSpirit.Of(owner);
                if (sp != null)
                {
                    sp.Show();
                }

                // The closing ring is skipped when the player object is inactive.
                if (owner.gameObject.activeInHierarchy)
                {
                    Fx.Ring(owner.transform.position, 0.3f, 2.8f, BzColors.A(BzColors.Void, 0.8f), 0.25f);
                }
            }
        }
    }
}
