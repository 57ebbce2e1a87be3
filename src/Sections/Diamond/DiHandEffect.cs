/*
 * A block technique for The Hand. On a local block it checks the cooldown and finds the closest
 * enemy along a swipe capsule. It then chooses a landing spot beside the user for that foe, or,
 * with no foe, a spot ahead for the user. One RPC, run locally and on the other clients, erases
 * bullets, optionally carves terrain, plays the visuals and teleports the pulled player. Damage
 * and the self-launch velocity are applied only on the blocking client.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Terrain;
using StandverseCards.Util;

namespace StandverseCards.Sections.Diamond
{
    /// <summary>
    /// Block: The Hand swipes ahead, erasing bullets (and optionally terrain) and pulling the first foe, or yourself, through the gap.
    /// </summary>
    public class DiHandEffect : BlockTechnique
    {
        /// <summary>
        /// Cine.Now time when the next swipe is allowed; 0 means ready.
        /// </summary>
        private float readyAt;

        internal static void RearmAll()
        {
            // Resets the cooldown on every instance found in the scene.
            foreach (var h in FindObjectsOfType<DiHandEffect>()) h.readyAt = 0f;
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            // These early returns come before readyAt is set, so a blocked swipe costs no
            // cooldown.
            if (StandRules.Evolved(player, "The Hand") || TimeStop.IsFrozen(player)) return;
            readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.HaCooldown.Value);

            var aim = AimOwner();
            var from = StandSpirit.PositionOf(player);
            // Reach is clamped to between 2 and 25 units.
            float reach = Mathf.Clamp(DiCfg.HaReach.Value, 2f, 25f);
            var end = from + aim * reach;
            var foe = FirstInSwipe(from, end, aim, Mathf.Max(0.3f, DiCfg.HaWidth.Value));

            int pulled = -1;
            var spot = Vector2.zero;
            // pulled is -1 for nobody, the foe's id, or the user's own id. A foe with no free
            // landing spot means nobody is pulled, and the user is not pulled either.
            if (foe != null && FreeSpot(foe, aim, out spot)) pulled = foe.playerID;
            else if (foe == null && SelfSpot(aim, out spot)) pulled = player.playerID;

            bool carve = DiCfg.HaCarve.Value;
            // Carving runs only when the length exceeds 0.7, since the capsule starts 0.6 ahead
            // and ends at least 0.7 ahead.
            float carveLength = Mathf.Clamp(DiCfg.HaCarveLength.Value, 0f, reach);
            var carveFrom = from + aim * 0.6f;
            var carveTo = from + aim * Mathf.Max(0.7f, carveLength);
            float carveRadius = Mathf.Clamp(DiCfg.HaCarveRadius.Value, 0.2f, 2f);
            bool doCarve = carve && carveLength > 0.7f;

            DiHandSwipe(player.playerID, from.x, from.y, end.x, end.y, pulled, spot.x, spot.y,
                doCarve, carveFrom.x, carveFrom.y, carveTo.x, carveTo.y, carveRadius);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHandEffect), nameof(DiHandSwipe),
                    player.playerID, from.x, from.y, end.x, end.y, pulled, spot.x, spot.y,
                    doCarve, carveFrom.x, carveFrom.y, carveTo.x, carveTo.y, carveRadius);

            // Damage goes only to a pulled foe who is not blocking; -aim pushes them back toward
            // the user.
            if (foe != null && pulled >= 0 && pulled != player.playerID && !DiAim.Blocking(foe))
                DiNet.Damage(player, foe, -aim, Mathf.Max(0f, DiCfg.HaDamage.Value) * DiAim.Scale(player));
            if (pulled == player.playerID)
                DiNet.SetVelocity(player, aim * 6f);

            DiLog.Once(pulled == player.playerID ? "hand_self" : "hand",
                $"The Hand: first swipe (pulled {(pulled >= 0 ? "player " + pulled : "nobody")}, erase terrain {carve}).");
        }

        private Player FirstInSwipe(Vector2 from, Vector2 to, Vector2 aim, float width)
        {
            Player best = null;
            float bestAlong = float.MaxValue;
            foreach (var p in DiAim.Enemies(player))
            {
                var at = (Vector2)p.transform.position;
                // Keeps foes within the swipe width plus their body radius of the segment, then
                // takes the one with the smallest distance along the aim.
                if (Bullets.DistanceToSegment(at, from, to) > width + Players.Radius(p)) continue;
                float along = Vector2.Dot(at - from, aim);
                if (along < bestAlong)
                {
                    best = p;
                    bestAlong = along;
                }
            }
            return best;
        }

        private bool FreeSpot(Player foe, Vector2 aim, out Vector2 spot)
        {
            var self = (Vector2)transform.position;
            float gap = Mathf.Max(1.2f, DiCfg.HaGap.Value);
            float radius = Players.Radius(foe) * 1.05f;
            // Limits the downward part of the aim to -0.2 before renormalizing, so a steep
            // downward aim does not place the foe into the floor.
            var flat = new Vector2(aim.x, Mathf.Max(aim.y, -0.2f)).normalized;
            // Candidates are tried in order: straight ahead, flattened ahead, ahead and up, then
            // directly above.
            var candidates = new[]
            {
                Technique.Ahead(self, aim, gap),
                Technique.Ahead(self, flat, gap),
                self + flat * gap * 0.7f + Vector2.up * 1f,
                self + Vector2.up * 2f
            };
            foreach (var c in candidates)
            {
                // Spots closer than 1 unit to the user are skipped.
                if (Vector2.Distance(c, self) < 1f) continue;
                if (!MapBounds.Contains(c, -1f) || Technique.OverlapsTerrain(c, radius)) continue;
                spot = c;
                return true;
            }
            spot = Vector2.zero;
            return false;
        }

        private bool SelfSpot(Vector2 aim, out Vector2 spot)
        {
            var self = (Vector2)transform.position;
            float radius = Players.Radius(player);
            float pull = Mathf.Clamp(DiCfg.HaSelfPull.Value, 0f, 15f);
            spot = self;
            if (pull < 1f) return false;
            Vector2 hit;
            // free is the clear distance along the aim before terrain.
            float free = Technique.CastTerrain(self, aim, pull + radius, out hit);
            // Steps back from the furthest clear point in 0.4 steps down to 1. Example: pull 8,
            // free 5, radius 1 starts at 3.85 and tries 3.45, 3.05 and so on down to 1.05.
            for (float dist = Mathf.Min(pull, free - radius - 0.15f); dist >= 1f; dist -= 0.4f)
            {
                var c = self + aim * dist;
                if (MapBounds.Contains(c, -1f) && !Technique.OverlapsTerrain(c, radius * 0.95f))
                {
                    spot = c;
                    return true;
                }
            }
            return false;
        }

        [UnboundRPC]
        public static void DiHandSwipe(int ownerID, float ox, float oy, float ex, float ey, int targetID,
            float tx, float ty, bool carve, float cax, float cay, float cbx, float cby, float cr)
        {
            var owner = Players.ById(ownerID);
            if (owner == null || owner.data == null) return;
            var from = new Vector2(ox, oy);
            var end = new Vector2(ex, ey);
            // Falls back to pointing right when the start and end points coincide.
            var dir = (end - from).sqrMagnitude > 1e-4f ? (end - from).normalized : Vector2.right;

            // Each step has its own try, so a failed erase or carve does not stop the visuals or
            // the teleport.
            try { Bullets.EraseInCapsule(from, end, Mathf.Max(0.3f, DiCfg.HaWidth.Value), owner, DiColors.Void); }
            catch (System.Exception ex2) { DiLog.Warn("hand_erase", "The Hand bullet erase: " + ex2.Message); }

            if (carve)
            {
                try
                {
                    int pieces = TerrainCarve.CarveCapsule(new Vector2(cax, cay), new Vector2(cbx, cby), cr,
                        CarveFilter.All, 1.3f);
                    if (pieces > 0)
                        DiLog.Once("hand_carve", $"The Hand erased terrain for the first time ({pieces} piece(s)).");
                }
                catch (System.Exception ex2) { DiLog.Warn("hand_carve", "The Hand carve: " + ex2.Message); }
            }

            // When the erase animation cannot play, the stand strikes a point 2.4 units ahead
            // instead.
            if (!StandSpirit.Play(owner, "erase", 0.42f, dir, null))
            {
                var spirit = StandSpirit.Of(owner);
                if (spirit != null) spirit.Strike(from + dir * 2.4f, 0.3f);
            }
            SwipeFx(from, end, dir);

            var target = Players.ById(targetID);
            if (target != null && target.data != null && !target.data.dead)
            {
                var was = (Vector2)target.transform.position;
                var to = new Vector2(tx, ty);
                Warp.MoveTo(target, to);
                // Only the client where the target is local zeroes its velocity after the warp.
                if (Players.IsLocal(target.data)) Warp.ScaleVelocity(target, 0f);
                Fx.Ring(was, 2.4f, 0.1f, DiColors.A(DiColors.Void, 0.9f), 0.25f);
                Fx.Flash(to, 2.6f, DiColors.A(DiColors.Void, 0.8f), 0.2f);
                Fx.Beam(was, to, 0.5f, new Color(0.05f, 0.05f, 0.12f, 0.75f), 0.25f);
                // The shake pushes along the swipe for a self-pull and against it for a pulled
                // foe.
                if (target == owner) Fx.Shake(dir * 0.6f);
                else Fx.Shake(dir * -0.8f);
            }
            Sfx.Play("di_hand", 0.95f, UnityEngine.Random.Range(0.95f, 1.05f));
        }

        private static void SwipeFx(Vector2 from, Vector2 end, Vector2 aim)
        {
            var side = new Vector2(-aim.y, aim.x);
            bool upright;
            var strip = Fx.StripSprite("di_void", out upright);
            if (strip != null)
            {
                var sr = Fx.MakeSprite("SV_DiVoid", strip, Color.white, 16);
                Fx.PlaceStrip(sr, upright, from, end, 1.4f);
                sr.gameObject.AddComponent<DiFade>().Init(sr, 0.45f);
            }
            else
            {
                Fx.Beam(from, end, 1.2f, new Color(0.03f, 0.03f, 0.1f, 0.9f), 0.45f);
            }
            // Four thin lines at -0.48, -0.16, 0.16 and 0.48 units across the swipe.
            for (int i = -1; i <= 2; i++)
            {
                var off = side * (i - 0.5f) * 0.32f;
                Fx.Beam(from + off, end + off, 0.08f, DiColors.A(DiColors.Void, 0.95f), 0.3f);
            }
            for (int i = 0; i < 12; i++)
            {
                var at = Vector2.Lerp(from, end, UnityEngine.Random.value);
                // Sparks fly back toward the origin with some sideways scatter, as if drawn into
                // the swipe.
                Fx.Spark(at, (from - at).normalized * UnityEngine.Random.Range(4f, 10f)
                    + side * UnityEngine.Random.Range(-2f, 2f), 0.12f, DiColors.A(DiColors.Void, 0.9f), 0.3f, 18);
            }
            Fx.Flash(from, 2f, DiColors.A(DiColors.Void, 0.7f), 0.15f);
        }
    }
}
