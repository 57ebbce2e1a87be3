/*
 * On a block, the local owner's Ratt picks a spot and calls DiRtPlant, which runs on this client
 * and, in a networked game, on the others. DiRtPlant builds a DiRattTurret that registers itself
 * in a static per-player map. Only the owning client's Update reads that map and fires darts from
 * the turret's muzzle at the nearest enemy. Melt sends a slow to the target through DiRtMelt on
 * each client. A turret destroys itself when its time runs out or its owner is dead or inactive,
 * and it removes its map entry only while it is still the current one.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;

namespace StandverseCards.Sections.Diamond
{
    // Ratt: blocking plants a turret on the nearest surface. While it stands, the turret
    // fires darts at the nearest enemy in range; a dart that connects slows its target.
    public class DiRattEffect : BlockTechnique
    {
        /// <summary>
        /// readyAt and nextDart are Cine times: before readyAt a block plants nothing, and before
        /// nextDart no dart fires.
        /// </summary>
        private float readyAt;
        private float nextDart;

        // Put the plant and dart clocks back to zero for every Ratt.
        internal static void RearmAll()
        {
            // Setting both clocks to zero lets the next block plant at once and lets a standing
            // turret fire on its next frame with a target.
            foreach (DiRattEffect e in UnityEngine.Object.FindObjectsOfType<DiRattEffect>())
            {
                e.readyAt = 0f;
                e.nextDart = 0f;
            }
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Destroying the technique also destroys this player's turret through the shared map.
            if (player != null) DiRattTurret.RemoveOwner(player.playerID);
        }

        protected override void OnBlock()
        {
            // Only the owner's client plants. A block during the cooldown or while dead does
            // nothing.
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (StandRules.Evolved(player, "Ratt") || TimeStop.IsFrozen(player)) return;
            // The cooldown starts before the spot is found and is never shorter than 0.5 s.
            readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.RtCooldown.Value);

            // Plant on the nearest surface (wall, floor or ceiling).
            Vector2 at, n;
            FindSpot(out at, out n);

            // Turret lifetime is held between 0.5 and 10 seconds.
            float seconds = Mathf.Clamp(DiCfg.RtSeconds.Value, 0.5f, 10f);
            // Each new plant delays the first dart by 0.35 s, even if an earlier turret was due to
            // fire sooner.
            nextDart = Cine.Now + 0.35f;
            // DiRtPlant removes the owner's previous turret first, so a player has at most one
            // turret.
            DiRtPlant(player.playerID, at.x, at.y, n.x, n.y, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiRattEffect), nameof(DiRtPlant),
                    player.playerID, at.x, at.y, n.x, n.y, seconds);
            DiLog.Once("ratt_plant", $"Ratt: first plant at ({at.x:0.0}, {at.y:0.0}).");
        }

        // A short reach-scaled sweep of surfaces around the fighter's body; falls back to
        // the nearest ground below.
        private void FindSpot(out Vector2 at, out Vector2 normal)
        {
            Vector2 from = transform.position;
            // Reach is the clamped setting plus the body radius: a setting of 3 and a radius of
            // 0.5 sweep 3.5 units.
            float reach = Mathf.Clamp(DiCfg.RtPlantReach.Value, 0.5f, 8f) + Players.Radius(player);
            float best = reach;
            at = from;
            normal = Vector2.up;
            bool found = false;
            // Eight rays at 45° steps, counterclockwise from the right, keep the nearest hit that
            // has a usable normal.
            for (int i = 0; i < 8; i++)
            {
                float ang = i * 45f * Mathf.Deg2Rad;
                Vector2 dir = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                if (Technique.CastTerrainHit(from, dir, reach, out Vector2 h, out Vector2 nn)
                    && Vector2.Distance(from, h) < best && nn.sqrMagnitude > 0.01f)
                {
                    best = Vector2.Distance(from, h);
                    at = h;
                    normal = nn.normalized;
                    found = true;
                }
            }
            // If no ray hits, the turret falls back to ground up to 14 units straight down.
            if (!found
                && Technique.CastTerrainHit(from, Vector2.down, 14f, out Vector2 g, out Vector2 gn)
                && gn.sqrMagnitude > 0.01f)
            {
                at = g;
                normal = gn.normalized;
                found = true;
            }
            // With no surface at all, the mount point is the body's bottom edge and the normal
            // stays up.
            if (!found) at = from - Vector2.up * Players.Radius(player);
            // Mount the turret off the surface, out along its outward normal.
            at = at + normal * 0.32f;
        }

        private void Update()
        {
            if (!IsLocal || !Alive || Cine.Now < nextDart) return;
            DiRattTurret turret = DiRattTurret.Of(player.playerID);
            if (turret == null || !DiAim.CanAct(player)) return;
            Vector2 muzzle = turret.Muzzle;
            // The range floors at 2. nextDart advances only when a target is found, so a waiting
            // turret fires as soon as an enemy enters range.
            Player target = StandTargets.Nearest(player, muzzle,
                Mathf.Max(2f, DiCfg.RtRange.Value), true);
            if (target == null) return;

            nextDart = Cine.Now + Mathf.Max(0.15f, DiCfg.RtEvery.Value);
            Vector2 dir = ((Vector2)target.transform.position - muzzle).normalized;
            // The dart spawns 0.2 past the muzzle toward the target.
            DiMissile.Spawn(player, DiMissileKind.Dart, target, muzzle + dir * 0.2f, dir);
            DiLog.Once("ratt_fire", $"Ratt: first dart at player {target.playerID}.");
        }

        // A dart's tar slow lands on whoever it connects with.
        internal static void Melt(Player owner, Player target)
        {
            if (owner == null || target == null) return;
            // The slow is held between 0 and 0.8 and its duration between 0.1 and 4 seconds.
            float slow = Mathf.Clamp(DiCfg.RtSlow.Value, 0f, 0.8f);
            float sec = Mathf.Clamp(DiCfg.RtSlowSeconds.Value, 0.1f, 4f);
            DiRtMelt(owner.playerID, target.playerID, slow, sec);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiRattEffect), nameof(DiRtMelt),
                    owner.playerID, target.playerID, slow, sec);
        }

        [UnboundRPC]
        public static void DiRtPlant(int ownerID, float x, float y, float nx, float ny, float seconds)
        {
            Player p = Players.ById(ownerID);
            // Each client ignores a plant for a missing or dead owner, so no turret is built
            // there.
            if (p == null || p.data == null || p.data.dead) return;
            DiRattTurret.RemoveOwner(ownerID);
            GameObject go = new GameObject("SV_DiRatt");
            DiRattTurret t = go.AddComponent<DiRattTurret>();
            t.Init(p, new Vector2(x, y), new Vector2(nx, ny), seconds);
            Vector2 to = new Vector2(x, y) - (Vector2)p.transform.position;
            StandSpirit.Play(p, "plant", 0.45f, to);
            // An invisible owner still gets the turret and the spirit animation, but no ring, dust
            // or sound.
            if (!BodyVisibility.Visible(p)) return;
            Fx.Ring(new Vector2(x, y), 0.2f, 1.6f, DiColors.A(DiColors.Ratt, 0.85f), 0.3f);
            StandFx.Dust(new Vector2(x, y) - new Vector2(nx, ny) * 0.3f,
                new Vector2(nx, ny), 0.8f, DiColors.A(DiColors.Ratt, 0.7f));
            Sfx.Play("di_plant", 0.6f, 0.75f);
        }

        // Applies the slow as a Melt status on the target.
        [UnboundRPC]
        public static void DiRtMelt(int ownerID, int targetID, float slow, float seconds)
        {
            Player victim = Players.ById(targetID);
            if (victim == null || victim.data == null || victim.data.dead) return;
            // The slow is applied on every client that runs this, but the sizzle plays only where
            // the victim is visible.
            DiStatus.Apply(victim, DiStatus.Kind.Melt, ownerID, seconds, slow);
            if (!BodyVisibility.Visible(victim)) return;
            Sfx.Play("di_sizzle", 0.4f, 0.8f);
        }
    }

    // The planted turret: a body mounted on the surface and a barrel that tracks the
    // nearest enemy. It lasts while its owner lives and its time has not run out.
    public class DiRattTurret : MonoBehaviour
    {
        /// <summary>
        /// Maps a player ID to that player's turret. Entries for destroyed turrets compare equal to
        /// null, which Of and RemoveOwner check.
        /// </summary>
        private static readonly Dictionary<int, DiRattTurret> ByOwner = new Dictionary<int, DiRattTurret>();

        private Player owner;
        private int ownerId;
        private Vector2 at;    // mount point
        private Vector2 normal;
        private float until;
        private float born;

        private SpriteRenderer body;
        private SpriteRenderer barrel;
        private SpriteRenderer glow;
        private Vector2 aim = Vector2.right;
        private float kickAt = -10f;   // when the last shot fired, for the recoil push

        /// <summary>
        /// The muzzle sits 0.18 out from the mount point along the surface normal.
        /// </summary>
        internal Vector2 Muzzle { get { return at + normal * 0.18f; } }

        internal static DiRattTurret Of(int ownerId)
        {
            DiRattTurret t;
            return ByOwner.TryGetValue(ownerId, out t) && t != null ? t : null;
        }

        internal static void RemoveOwner(int ownerId)
        {
            DiRattTurret old;
            if (ByOwner.TryGetValue(ownerId, out old) && old != null)
                UnityEngine.Object.Destroy(old.gameObject);
            // The entry is removed even when its turret is already destroyed.
            ByOwner.Remove(ownerId);
        }

        internal static void ClearAll()
        {
            // The loop runs over a copy of the values. After Clear, each turret's OnDestroy finds
            // no entry for its ID and leaves the map alone.
            foreach (DiRattTurret t in new List<DiRattTurret>(ByOwner.Values))
                if (t != null) UnityEngine.Object.Destroy(t.gameObject);
            ByOwner.Clear();
        }

        // A shot snaps the barrel to its direction and starts the ~0.12 s recoil.
        internal static void Kick(int ownerId, Vector2 dir)
        {
            DiRattTurret t = Of(ownerId);
            if (t == null) return;
            // A zero direction keeps the previous aim rather than snapping to nothing.
            t.aim = dir.sqrMagnitude > 0.0001f ? dir.normalized : t.aim;
            t.kickAt = Cine.Now;
            // The muzzle flash appears only while the body renderer is enabled.
            if (t.body != null && t.body.enabled)
                Fx.Flash(t.Muzzle + t.aim * 0.45f, 0.7f, DiColors.A(DiColors.Melt, 0.85f), 0.08f);
        }

        internal void Init(Player p, Vector2 pos, Vector2 n, float seconds)
        {
            owner = p;
            ownerId = p.playerID;
            at = pos;
            // A near-zero normal falls back to up.
            normal = n.sqrMagnitude > 0.01f ? n.normalized : Vector2.up;
            born = Cine.Now;
            until = Cine.Now + seconds;
            // This overwrites any entry for the same owner, making this turret the one that Of
            // returns.
            ByOwner[ownerId] = this;

            glow = Fx.MakeSprite("SV_DiRattGlow", Visuals.GlowSprite,
                DiColors.A(DiColors.Ratt, 0.35f), 15);
            barrel = Fx.MakeSprite("SV_DiRattBarrel",
                Fx.Sprite("di_ratt_barrel", 0.12f, 0.5f) ?? Fx.BeamSprite, Color.white, 16);
            body = Fx.MakeSprite("SV_DiRattBody",
                Fx.Sprite("di_ratt_body", 0.5f, 0.3f) ?? Visuals.DotSprite, Color.white, 17);
            DiLog.Once("ratt_turret", "Ratt: first planted turret drawn.");
        }

        private void Update()
        {
            // The turret lives while, and only while, its owner is alive and its time runs.
            if (owner == null || Cine.Now >= until || owner.data == null
                || owner.data.dead || !owner.gameObject.activeInHierarchy)
            { UnityEngine.Object.Destroy(gameObject); return; }
            // A frozen owner's turret has its time extended by the freeze.
            if (TimeStop.Active && TimeStop.IsFrozen(owner))
                until += TimeStop.Shift(Time.deltaTime);

            // The barrel turns toward the nearest enemy in range.
            Player target = StandTargets.Nearest(owner, Muzzle, Mathf.Max(2f, DiCfg.RtRange.Value), true);
            if (target != null)
            {
                Vector2 to = ((Vector2)target.transform.position - Muzzle).normalized;
                // The barrel eases toward the target: at 60 fps the factor is 0.2, covering about
                // a fifth of the turn each frame.
                aim = Vector2.Lerp(aim, to, Mathf.Clamp01(Time.deltaTime * 12f)).normalized;
            }

            // The turret grows in over 0.18 s and shrinks over its last 0.25 s. Halfway through
            // the grow-in (0.09 s), grow is 0.5 and the body scale is 0.45.
            float rise = Mathf.Clamp01((Cine.Now - born) / 0.18f);
            float fade = Mathf.Clamp01((until - Cine.Now) / 0.25f);
            float grow = rise * fade;
            // kick is 1 at the moment of a shot and falls to 0 after 0.12 s.
            float kick = Mathf.Clamp01(1f - (Cine.Now - kickAt) / 0.12f);           // recoil spring
            // On a floor the normal (0, 1) gives 90 - 90 = 0, so the body stands upright; on a
            // ceiling it gives -180.
            float tilt = Mathf.Atan2(normal.y, normal.x) * Mathf.Rad2Deg - 90f;

            body.transform.position = new Vector3(at.x, at.y, 0f);
            body.transform.rotation = Quaternion.Euler(0f, 0f, tilt);
            body.transform.localScale = Vector3.one * 0.9f * grow;

            // During recoil the barrel slides back along the aim by up to 0.12.
            Vector2 barrelAt = Muzzle - aim * 0.12f * kick;
            float turn = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            barrel.transform.position = new Vector3(barrelAt.x, barrelAt.y, 0f);
            barrel.transform.rotation = Quaternion.Euler(0f, 0f, turn);
            // When aiming left the y scale is negated, so the rotated barrel sprite is not drawn
            // upside down.
            barrel.transform.localScale = new Vector3(0.9f * grow, (aim.x >= 0f ? 0.9f : -0.9f) * grow, 1f);

            glow.transform.position = body.transform.position;
            // The glow swells by up to 0.25 during recoil.
            glow.transform.localScale = Vector3.one * (1.1f + 0.25f * kick) * grow;
        }

        private void OnDestroy()
        {
            DiRattTurret cur;
            // The entry is removed only if it still points here, so a replacement turret that
            // registered in Init keeps its entry.
            if (ByOwner.TryGetValue(ownerId, out cur) && cur == this) ByOwner.Remove(ownerId);
            if (body != null) UnityEngine.Object.Destroy(body.gameObject);
            if (barrel != null) UnityEngine.Object.Destroy(barrel.gameObject);
            if (glow != null) UnityEngine.Object.Destroy(glow.gameObject);
        }
    }

}
