/*
 * Steamroller drops are created through Send, which works out the damage on the caller. Send runs
 * ScRollerRpc locally and on the other clients, keyed by owner id plus a per-machine counter. Each
 * frame, Update advances a phase: a plain drop falls faster and faster, while a merged drop hovers
 * until the owner's time stop ends and then slams at a fixed speed. Only the owner's client checks
 * hits, striking each enemy at most once across the crush and the landing blast. It then
 * broadcasts the impact so every client snaps the roller down, plays the blast effects and lets it
 * crumble.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnityEngine;

namespace StandverseCards.Sections.Stardust
{
    /// <summary>
    /// Road Roller: a steamroller dropped onto a point. It crushes the enemies it passes
    /// through and sets off a blast where it lands. A ground marker shows the impact
    /// point. The merged drop hovers while the owner's time stop runs, then slams down.
    /// </summary>
    public class ScRoller : MonoBehaviour
    {
        private const float Aspect = 0.625f;   // sprite is 800x500

        /// <summary>
        /// Holds every live roller, so the impact RPC can find its roller by owner and id, and
        /// ClearAll can remove them all.
        /// </summary>
        private static readonly List<ScRoller> All = new List<ScRoller>();
        private static int nextId = 1;

        private Player owner;
        private int ownerId;
        private int id;
        private bool isOwner;
        private bool merged, unblockable;
        private Phase phase;
        /// <summary>
        /// y is the roller's centre. impactY is the ground point where its bottom comes to rest,
        /// hoverY is where a merged drop waits, and vy is its downward speed.
        /// </summary>
        private float x, y, impactY, hoverY, vy;
        private float damage;
        private float width;
        private float flown;
        private float crumbleAge;
        private float waitAge;
        private float clock;
        private float trailTimer;
        /// <summary>
        /// Ids of players already struck by this roller, shared by the crush and the blast so no
        /// one is damaged twice.
        /// </summary>
        private readonly HashSet<int> hit = new HashSet<int>();
        private SpriteRenderer body, glow, marker;

        private enum Phase { Fall, Hover, Slam, Crumble }

        // ---- entry points ----

        internal static void Drop(Player owner, Vector2 at)
        {
            Send(owner, at, false);
        }

        internal static void DropMerged(Player owner)
        {
            Vector2 o = (Vector2)owner.transform.position;
            Player t = ScAim.Nearest(owner, o, 200f, false);
            Vector2 at = t != null ? (Vector2)t.transform.position
                       : o + Vector2.right * Mathf.Sign(owner.data.aimDirection.x + 0.001f) * 8f;
            Send(owner, at, true);
        }

        private static void Send(Player owner, Vector2 at, bool merged)
        {
            // Ids come from this machine's counter, so they are unique only together with the
            // owner id, which is why the impact lookup checks both.
            int rid = nextId++;
            float top = MapBounds.Top + 3f;
            // Damage is computed once here, including the owner's scale, and sent as a value so
            // every client uses the same number.
            float damage = (merged ? ScCfg.RdDamage.Value : ScCfg.RrDamage.Value)
                         * ScNet.Scale(owner);
            bool unblockable = merged && ScCfg.RdUnblockable.Value;
            // The sender builds its own roller directly; RPC_Others builds it on the other
            // clients.
            ScRollerRpc(owner.playerID, rid, at.x, at.y, top, damage, merged, unblockable);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScRoller), nameof(ScRollerRpc),
                    owner.playerID, rid, at.x, at.y, top, damage, merged, unblockable);
        }

        internal static void ClearAll()
        {
            // The list is copied first. Destroy only takes effect later, and each OnDestroy then
            // removes its roller from the list.
            foreach (ScRoller s in All.ToArray())
                if (s != null) UnityEngine.Object.Destroy(s.gameObject);
            All.Clear();
        }

        // ---- RPC ----

        [UnboundLib.Networking.UnboundRPC]
        public static void ScRollerRpc(int ownerID, int rid, float x, float targetY,
                                       float top, float damage, bool merged,
                                       bool unblockable)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null) return;

            GameObject go = new GameObject("SV_ScRoller");
            ScRoller s = go.AddComponent<ScRoller>();
            s.owner = owner;
            s.ownerId = ownerID;
            s.id = rid;
            s.isOwner = Players.IsLocal(owner.data);
            s.merged = merged;
            s.unblockable = unblockable;
            s.width = Mathf.Clamp(ScCfg.RrWidth.Value, 1.5f, 10f);
            s.x = x;
            s.impactY = targetY;
            // The merged roller's bottom hovers at least 1.5 units above the target. Example:
            // width 4 and hover 2 give HalfH 1.25, so hoverY = targetY + 3.25.
            s.hoverY = targetY + Mathf.Max(1.5f, ScCfg.RdHover.Value) + s.width * Aspect * 0.5f;
            // The roller starts above the map top, or at least 12 units above the target.
            s.y = Mathf.Max(top, targetY + 12f);
            // A plain drop starts falling at 8; a merged one starts still and hovers first.
            s.vy = merged ? 0f : 8f;
            s.damage = damage;
            s.phase = merged ? Phase.Hover : Phase.Fall;

            // Glow behind the roller.
            s.glow = ScSprites.Make("RollerGlow", Visuals.GlowSprite,
                ScColors.A(ScColors.Gold, 0.35f), 15, go.transform);

            // The roller itself.
            s.body = ScSprites.Make("RollerBody", ScSprites.Roller, Color.white, 18, go.transform);

            // Ground marker at the impact point.
            s.marker = ScSprites.Make("RollerMark", Fx.RingSprite,
                ScColors.A(new Color(1f, 0.3f, 0.15f), 0.7f), 14, null);

            All.Add(s);
            s.Draw();
            Sfx.Play("sc_whistle", 0.8f, 1f, 0f);

            // Beam up from the Stand.
            StandSpirit stand = StandSpirit.Of(owner);
            if (stand != null) stand.Flash(1.2f);
            Fx.Beam(StandSpirit.PositionOf(owner), StandSpirit.PositionOf(owner) + Vector2.up * 12f,
                0.5f, ScColors.A(ScColors.Gold, 0.8f), 0.25f);
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void ScRollerImpactRpc(int ownerID, int rid, float x, float y)
        {
            // Every client, the owner included, snaps its matching roller so its bottom rests on
            // the impact point, then starts the crumble.
            foreach (ScRoller s in All)
            {
                if (s == null || s.ownerId != ownerID || s.id != rid) continue;
                s.y = y + s.HalfH;
                s.BeginCrumble();
            }

            // The blast effects play even when no matching roller exists here.
            Vector2 at = new Vector2(x, y);
            float rad = Mathf.Max(1f, ScCfg.RrBlastRadius.Value);
            Fx.Ring(at, 0.5f, rad * 2.4f, ScColors.A(ScColors.Ember, 0.6f), 0.35f);
            Fx.Flash(at, rad * 1.6f, ScColors.A(ScColors.Flame, 0.35f), 0.2f);
            Fx.Sparks(at, Vector2.up, 160f, 18, 6f, 16f,
                ScColors.A(new Color(0.75f, 0.65f, 0.5f), 0.9f), 0.45f, 0.18f);
            Fx.Shake(Vector2.down * 2.2f);
            Sfx.Play("sc_roller", 1f, 1f, 0f);
        }

        // Half the drawn height (same formula Draw uses).
        private float HalfH { get { return width * Aspect * 0.5f; } }

        // ---- update ----

        private void Update()
        {
            float dt = Time.deltaTime;
            clock += dt;

            // A missing owner ends the roller at once in any phase.
            if (owner == null) { Destroy(gameObject); return; }

            switch (phase)
            {
                case Phase.Hover: TickHover(dt); break;
                case Phase.Fall:
                case Phase.Slam: TickFall(dt); break;
                case Phase.Crumble:
                    crumbleAge += dt;
                    // The crumble lasts 0.6 s, the same span Draw uses to fade the body out.
                    if (crumbleAge > 0.6f) { Destroy(gameObject); return; }
                    break;
            }
            Draw();
        }

        private void TickHover(float dt)
        {
            // Hovers while the owner's time stop runs.
            if (TimeStop.IsStopping(owner))
            {
                // Moves toward hoverY at up to 60 units per second, coming down from its high
                // starting point while the stop lasts.
                y = Mathf.MoveTowards(y, hoverY, 60f * dt);
                return;
            }
            phase = Phase.Slam;
            // The slam keeps a constant 55, because only the Fall phase speeds up.
            vy = 55f;
        }

        private void TickFall(float dt)
        {
            // While ScTime.Held reports true, a plain drop does not move, and flown does not count
            // up.
            if (phase == Phase.Fall && ScTime.Held(owner, flown, 0.25f)) return;

            flown += dt;
            if (phase == Phase.Fall)
                vy = Mathf.Min(60f, vy + 70f * dt);

            // The owner computes the crush; result goes out with the impact.
            float bottom = y - HalfH;
            float step = vy * dt;
            // When this frame's step would pass the ground, the roller is placed exactly on it
            // instead of overshooting.
            if (bottom - step <= impactY)
            {
                y = impactY + HalfH;
                // A final crush check runs at the landing spot before Land, so players crushed
                // there are in hit and skip the blast.
                if (isOwner) OwnerCrush();
                Land();
                return;
            }
            y -= step;
            if (isOwner) OwnerCrush();
            Trail(dt);
        }

        // ---- crush (owner only) ----

        private void OwnerCrush()
        {
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null) return;
            foreach (Player p in pm.players)
            {
                if (!ScNet.IsEnemy(owner, p) || hit.Contains(p.playerID)) continue;
                Vector2 at = p.transform.position;
                float r = Players.Radius(p);
                // Box test: the player's circle must overlap the roller's rectangle, width/2 + r
                // across and HalfH + r up and down.
                if (Mathf.Abs(at.x - x) > width * 0.5f + r) continue;
                if (Mathf.Abs(at.y - y) > HalfH + r) continue;
                hit.Add(p.playerID);
                // Pushes the player away from the roller's centre and downward. For a player to
                // the right, this is (1, -0.6) normalized ≈ (0.86, -0.51). The 0.001 sends a
                // player at the exact centre to the right.
                Vector2 dir = new Vector2(Mathf.Sign(at.x - x + 0.001f), -0.6f).normalized;
                Strike(p, damage, dir * Mathf.Max(0f, ScCfg.RrLaunch.Value));
                ScLog.Once("roller_crush", string.Format(
                    "Road Roller crushed an enemy for the first time ({0:0} damage, unblockable {1}).",
                    damage, unblockable));
            }
        }

        private void Strike(Player t, float dmg, Vector2 launch)
        {
            if (unblockable)
                ScNet.TrueDamage(t, owner, Vector2.down, dmg);
            else
            {
                // A blocking target takes neither damage nor launch from a blockable roller.
                if (ScNet.Blocking(t)) return;
                ScNet.Damage(t, owner, Vector2.down, dmg);
            }
            ScNet.Launch(t, launch, 0.5f, true, unblockable);
        }

        private void Land()
        {
            // A non-owner waits for the impact RPC. It runs each frame the roller sits at the
            // ground, and after 0.5 s without that RPC it crumbles on its own.
            if (!isOwner)
            {
                waitAge += Time.deltaTime;
                if (waitAge > 0.5f) BeginCrumble();
                return;
            }

            // Blast around the landing point.
            float rad = Mathf.Max(1f, ScCfg.RrBlastRadius.Value);
            float blast = Mathf.Max(0f, ScCfg.RrBlastDamage.Value) * ScNet.Scale(owner);
            Vector2 at = new Vector2(x, impactY);
            foreach (Player p in PlayerManager.instance.players)
            {
                if (!ScNet.IsEnemy(owner, p) || hit.Contains(p.playerID)) continue;
                Vector2 d = (Vector2)p.transform.position - at;
                // The blast reaches any enemy whose body circle touches the radius around the
                // landing point.
                if (d.magnitude > rad + Players.Radius(p)) continue;
                hit.Add(p.playerID);
                // The launch points away from the blast and upward at 70% of the crush launch.
                Strike(p, blast, (d.normalized + Vector2.up).normalized
                                 * Mathf.Max(0f, ScCfg.RrLaunch.Value) * 0.7f);
            }

            // Calling the impact handler locally starts the owner's own crumble, so Land does not
            // run again on the owner.
            ScRollerImpactRpc(ownerId, id, x, impactY);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(ScRoller), nameof(ScRollerImpactRpc),
                    ownerId, id, x, impactY);
        }

        private void BeginCrumble()
        {
            // Guards against a second call from the impact RPC and the non-owner timeout both
            // firing.
            if (phase == Phase.Crumble) return;
            phase = Phase.Crumble;
            crumbleAge = 0f;
            if (marker != null) marker.enabled = false;
        }

        private void Trail(float dt)
        {
            trailTimer -= dt;
            if (trailTimer > 0f) return;
            // One spark streak every 0.03 s at most, starting from a random point along the
            // roller's top edge.
            trailTimer = 0.03f;
            float half = width * 0.45f;
            Vector2 p = new Vector2(x + UnityEngine.Random.Range(-half, half), y + HalfH);
            Fx.Beam(p, p + Vector2.up * UnityEngine.Random.Range(1.5f, 3.5f), 0.12f,
                ScColors.A(Color.white, 0.5f), 0.12f);
        }

        private void Draw()
        {
            transform.position = new Vector3(x, y, 0f);
            // A hovering roller rocks up to 3 degrees; a crumbling one turns 25 degrees per
            // second.
            float tilt = phase == Phase.Hover
                       ? Mathf.Sin(clock * 3f) * 3f
                       : phase == Phase.Crumble ? crumbleAge * 25f : 0f;
            transform.rotation = Quaternion.Euler(0f, 0f, tilt);

            if (body != null)
            {
                body.transform.localScale = new Vector3(width, width, 1f);
                Color c = Color.white;
                if (phase == Phase.Crumble) c.a = Mathf.Clamp01(1f - crumbleAge / 0.6f);
                body.color = c;
            }

            if (glow != null)
            {
                float g = width * 1.3f * (1f + 0.06f * Mathf.Sin(clock * 12f));
                glow.transform.localScale = new Vector3(g, g * 0.8f, 1f);
                // The glow vanishes at once when the crumble starts, while the body fades over 0.6
                // s.
                glow.color = ScColors.A(ScColors.Gold,
                    phase == Phase.Crumble ? 0f : 0.35f);
            }

            if (marker != null && marker.enabled)
            {
                marker.transform.position = new Vector3(x, impactY, 0f);
                float m = width * (0.9f + 0.15f * Mathf.Sin(clock * 14f));
                marker.transform.localScale = new Vector3(m, m * 0.35f, 1f);
            }
        }

        private void OnDestroy()
        {
            All.Remove(this);
            // The marker is a separate object, so it is destroyed here along with the roller.
            if (marker != null) UnityEngine.Object.Destroy(marker.gameObject);
        }
    }
}
