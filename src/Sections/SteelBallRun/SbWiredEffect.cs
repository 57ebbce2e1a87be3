using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.SteelBallRun
{
    // "Wired": after a block, with a foe in range, a volley of hooks drops down over that foe.
    // Each hook falls from overhead, then is hauled back up off the map. The first enemy a hook
    // meets is caught: damaged and, unless blocking, hauled upward. Each hook is driven by its
    // owner; catches travel by RPC so every machine shows the same volley.
    public class SbWiredEffect : BlockTechnique
    {
        private float readyAt;

        /// <summary>
        /// Clearing readyAt lets the next qualifying block throw at once.
        /// </summary>
        internal void Rearm() { readyAt = 0f; }

        /// <summary>
        /// Hooks are separate objects, so they are removed here, or they would keep falling after
        /// the effect is gone.
        /// </summary>
        protected override void OnDestroy() { base.OnDestroy(); SbHook.EndFor(player); }

        protected override void OnBlock()
        {
            // One throw per cooldown: the prompt can be pressed every frame, so unguarded this
            // fires a fresh volley (and nets two spawns) per frame.
            // Outside controls the input still reads as pressed every frame, so hold the arming
            // until the controls return.
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player) || data.isStunned) return;
            // An evolved Wired never throws, but hooks already out keep running.
            if (StandRules.Evolved(player, "Wired")) return; // set in stone
            Player target = SbAim.Nearest(player, transform.position, Mathf.Clamp(SbSbrCfg.WdRange.Value, 5f, 80f));
            if (target == null) return;
            // The cooldown is spent only once a target exists, so a block with nobody in range
            // costs nothing.
            readyAt = Time.time + Mathf.Max(0.5f, SbSbrCfg.WdCooldown.Value);
            // The hook count is 1 to 6 from config, plus up to 2 more from SbHoly. With F = 0.5
            // that adds 1.
            int n = Mathf.Clamp(SbSbrCfg.WdHooks.Value, 1, 6) + Mathf.RoundToInt(2f * SbHoly.F(player));
            Vector2 at = (Vector2)target.transform.position;
            // The start height sits 15 above the target but stays 1 below the map top. The hooks
            // fall to 5 below the target.
            float top = Mathf.Min(MapBounds.Top - 1f, at.y + 15f), bottom = at.y - 5f;
            // The ids are reserved once, and the same first id is sent to every peer, so hook ids
            // and the volley key match on all machines.
            int first = SbOrb.ReserveIds(n);
            float gap = Mathf.Clamp(SbSbrCfg.WdSpread.Value, 0.3f, 5f);
            SbWdDrop(player.playerID, first, n, at.x, top, bottom, gap); // local setup BEFORE the fan-out
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbWiredEffect), nameof(SbWdDrop),
                player.playerID, first, n, at.x, top, bottom, gap);
            SbLog.Once("wd_drop", $"Wired: {n} hooks dropped over player {target.playerID}.");
        }

        // Every machine builds the same volley locally.
        [UnboundRPC]
        public static void SbWdDrop(int ownerID, int firstId, int n, float x, float startY, float bottomY, float spread)
        {
            Player p = Players.ById(ownerID);
            if (p == null || p.data == null || p.data.dead) return;
            StandSpirit.Play(p, "summon", 0.5f, Vector2.up);
            for (int i = 0; i < n; i++)
            {
                // The hooks are centred on x. With n = 3 and spread 2, dx is -2, 0, 2.
                float dx = (i - (n - 1) * 0.5f) * spread;
                // Outer hooks start higher (0.8 per unit of offset), so the volley lands as a V.
                SbHook.Create(p, firstId, firstId + i, new Vector2(x + dx, startY + Mathf.Abs(dx) * 0.8f), bottomY);
            }
            Sfx.Play("sb_reel", 0.75f, Random.Range(0.95f, 1.05f));
        }

        // A hook met its target: it holds there, and the catch is shown at the target.
        [UnboundRPC]
        public static void SbWdCaught(int ownerID, int id, int targetID)
        {
            Player t = Players.ById(targetID);
            // The hook is looked up by owner and id, so the catch finds the same hook on every
            // machine.
            SbHook.Caught(ownerID, id, t);
            if (t == null) return;
            Vector2 at = (Vector2)t.transform.position;
            Fx.Flash(at, 2.2f, SbColors.A(new Color(0.8f, 0.7f, 1f), 0.6f), 0.15f);
            Fx.Sparks(at, Vector2.up, 120f, 8, 3f, 9f, SbColors.A(new Color(0.9f, 0.85f, 1f), 0.9f), 0.25f, 0.1f);
            Sfx.Play("sb_hook", 0.85f, Random.Range(0.95f, 1.08f));
        }
    }

    // The hook's own drive (the owner computes contact; everyone draws).
    public class SbHook : MonoBehaviour
    {
        private Player owner, held;
        private int ownerId, drop, id;
        private bool isOwner, rising;
        private Vector2 pos;
        private float bottom, top, age, holdFor;
        private float sway;
        private SpriteRenderer hook, wire, glow;
        private static readonly List<SbHook> All = new List<SbHook>();
        /// <summary>
        /// This is keyed by owner and volley, so a foe is caught at most once per volley, even when
        /// several hooks cross him.
        /// </summary>
        private static readonly Dictionary<long, HashSet<int>> CaughtByDrop = new Dictionary<long, HashSet<int>>();

        internal static readonly Color Wire = new Color(0.86f, 0.84f, 0.96f, 0.9f);

        internal static void Create(Player owner, int drop, int id, Vector2 from, float bottomY)
        {
            var go = new GameObject("SV_SbHook");
            var h = go.AddComponent<SbHook>();
            h.owner = owner; h.ownerId = owner.playerID; h.drop = drop; h.id = id;
            h.isOwner = Players.IsLocal(owner.data);
            // A hook is destroyed once it rises past 2 above the map top. The wire is drawn up to
            // the same point.
            h.pos = from; h.top = MapBounds.Top + 2f; h.bottom = bottomY;
            h.sway = UnityEngine.Random.value * 6f;
            h.wire = SbSbrUtil.Line("SV_SbHookWire", Wire, 15, go.transform);
            h.glow = Fx.MakeSprite("SV_SbHookGlow", Visuals.GlowSprite, SbColors.A(new Color(0.7f, 0.6f, 1f), 0.4f), 14, go.transform);
            h.hook = Fx.MakeSprite("SV_SbHookBody", Fx.Sprite("sb_hook", 0.5f, 0.85f) ?? Visuals.DotSprite, Color.white, 17, go.transform);
            All.Add(h);
            h.Draw();
        }

        internal static void Caught(int ownerId, int id, Player target)
        {
            foreach (SbHook h in All)
                if (h != null && h.ownerId == ownerId && h.id == id) { h.held = target; h.rising = true; h.holdFor = 0.45f; }
        }

        internal static void EndFor(Player owner)
        {
            foreach (SbHook h in All.ToArray()) if (h != null && (owner == null || h.owner == owner)) Destroy(h.gameObject);
        }

        /// <summary>
        /// Volley keys are cleared only here, so the catch records last until ClearAll.
        /// </summary>
        internal static void ClearAll() { EndFor(null); All.Clear(); CaughtByDrop.Clear(); }

        private void OnDestroy() { All.Remove(this); }

        private void Update()
        {
            // The owner dying or going inactive takes the hook with him.
            if (owner == null || owner.data == null || owner.data.dead || !owner.gameObject.activeInHierarchy) { Destroy(gameObject); return; }
            if (TimeStop.IsFrozen(owner)) return; // paused while the owner is frozen
            float dt = Time.deltaTime;
            age += dt;
            float fall = Mathf.Clamp(SbSbrCfg.WdFall.Value, 5f, 80f);
            if (held != null && holdFor > 0f)
            {
                holdFor -= dt; // dangling from the caught — no contact while holding
                // If the held foe dies, the hook stays where it last was until the hold ends.
                if (held.data != null && !held.data.dead) pos = (Vector2)held.transform.position + Vector2.up * (Players.Radius(held) * 0.8f);
            }
            else if (!rising)
            {
                pos.y -= fall * dt;
                if (pos.y <= bottom) rising = true;
                // Only the owner's copy tests contact. Other machines learn of catches through
                // SbWdCaught.
                if (isOwner) Contact();
            }
            else
            {
                pos.y += fall * 1.2f * dt;
                // The 4s age limit ends hooks even if they never reach the top.
                if (pos.y >= top || age > 4f) { Destroy(gameObject); return; }
            }
            Draw();
        }

        // First foe to meet the hook; each foe is caught at most once per volley.
        private void Contact()
        {
            // The owner id goes in the high 32 bits and the drop id in the low 32 bits. The uint
            // cast stops a negative drop id from sign-filling the high bits.
            long dkey = ((long)ownerId << 32) | (uint)drop;
            if (!CaughtByDrop.TryGetValue(dkey, out var caught)) CaughtByDrop[dkey] = caught = new HashSet<int>();
            foreach (Player t in SbSbrUtil.Enemies(owner))
            {
                if (caught.Contains(t.playerID)) continue;
                if ((((Vector2)t.transform.position) - pos).magnitude > Players.Radius(t) + 0.8f) continue;
                caught.Add(t.playerID);
                Catch(t);
                SbWiredEffect.SbWdCaught(ownerId, id, t.playerID);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbWiredEffect), nameof(SbWiredEffect.SbWdCaught), ownerId, id, t.playerID);
                // One catch per frame at most. The hook stops testing once held is set.
                return;
            }
        }

        private void Catch(Player t)
        {
            bool blocking = SbAim.Blocking(t); // a foe holding block is not hauled
            float dmg = Mathf.Max(0f, SbSbrCfg.WdDamage.Value) * SbAim.DamageScale(owner);
            SbNet.Damage(owner, t, dmg, Vector2.up, false);
            if (!blocking)
            {
                // Hauled up. Scale the haul down when the foe is already near the ceiling so it
                // rises a little and holds, never climbing past it.
                float haul = Mathf.Clamp(SbSbrCfg.WdHaul.Value, 0f, 40f);
                float clear = MapBounds.Top - t.transform.position.y;
                // Within 10 of the ceiling, the haul shrinks to between 10% and 70%. A foe 5 below
                // the top gets 0.5 × 0.6 + 0.1 = 40% of the haul.
                if (clear < 10f) haul *= Mathf.Clamp01(clear / 10f) * 0.6f + 0.1f;
                SbNet.Knock(t, new Vector2(0f, haul), true, 0.6f);
            }
            SbLog.Once("wd_catch", $"Wired: a hook caught player {t.playerID} ({dmg:0} damage{(blocking ? ", blocked" : ", hauled up")}).");
        }

        private void Draw()
        {
            float s = SbAim.Scale(owner);
            transform.position = new Vector3(pos.x, pos.y, 0f);
            float a = Mathf.Sin(age * 5f + sway) * 6f;
            hook.transform.position = new Vector3(pos.x, pos.y, 0f);
            hook.transform.localScale = Vector3.one * 0.9f * s;
            hook.transform.rotation = Quaternion.Euler(0f, 0f, a);
            glow.transform.position = hook.transform.position;
            glow.transform.localScale = Vector3.one * 1.4f * s;
            Fx.Stretch(wire, pos, new Vector2(pos.x, top), 0.07f * s);
        }
    }
}
