using System;
using System.Collections.Generic;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Random = UnityEngine.Random;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Terrain;
using StandverseCards.Util;

namespace StandverseCards.Sections.StardustFoes
{
    // "Anubis": a sword. Holding fire swings a slash along the aim: every enemy within the reach
    // and arc is cut and knocked back. An enemy who blocks the swing teaches the blade instead —
    // each lesson (up to a cap) raises the damage and shortens the next swing. Optionally the
    // blade also carves through the first wall along the aim.
    //
    // Owner-computed: the swing, the lessons and any wall cut cross the wire, and every machine
    // draws the slash and re-carves the cut locally. A weapon HUD shows the lessons as pips and
    // the swing cooldown as a ring.
    public class SxAnubis : Technique
    {
        internal static readonly List<SxAnubis> All = new List<SxAnubis>();
        internal static readonly Color Ink = new Color(0.86f, 0.72f, 0.38f, 0.95f);

        private Weapons.WeaponHud hud;
        private float readyAt, swingLen = 0.45f;
        private int learned;

        protected override void Awake() { base.Awake(); All.Add(this); SxLive.Add(); }

        private void Start() { hud = Weapons.WeaponKit.Claim(player, "Anubis", 1, Ink, 2, 0, this, true, true, 0); }

        private void OnDestroy() { All.Remove(this); SxLive.Remove(); Weapons.WeaponKit.Release(player, "Anubis"); }

        // The round/battle settles: the lessons and the cooldown are forgotten.
        internal static void ResetAll()
        {
            // This is static over every instance, so peers' copies reset too.
            foreach (SxAnubis a in All) if (a != null) { a.learned = 0; a.readyAt = 0f; }
        }

        private static int MaxLearn => Mathf.Clamp(SxCfg.AnMaxLearn.Value, 0, 10);

        private void Update()
        {
            if (data == null) return;
            float left = Mathf.Max(0f, readyAt - Cine.Now);
            // The ring shows the cooldown left as a fraction of the last swing length. Pips are
            // drawn against at least 1, so a cap of 0 still draws.
            if (hud != null) hud.Show(!data.dead && BodyVisibility.Visible(player)).Pips(learned, Mathf.Max(1, MaxLearn)).Ring(swingLen > 0f ? left / swingLen : 0f).Pulse(learned >= MaxLearn && MaxLearn > 0);
            if (!IsLocal || !Alive || data.input == null) return;
            if (!Weapons.WeaponKit.TriggerFree(player) || TimeStop.IsFrozen(player)) return;
            // Holding fire repeats the swing each time the cooldown ends, not only on a fresh
            // press.
            if (!data.input.shootWasPressed && !data.input.shootIsPressed) return;
            if (Cine.Now < readyAt) return;
            if (StandRules.Evolved(player, "Anubis")) return; // set in stone
            Swing();
        }

        private void Swing()
        {
            // Every lesson speeds the next swing: each learn scales the cooldown down by AnLearnHaste,
            // so the more you teach him, the faster he swings.
            float haste = Mathf.Pow(1f - Mathf.Clamp(SxCfg.AnLearnHaste.Value, 0f, 0.2f), learned);
            // The swing length is clamped to 0.15–1.2s after the speed and lesson scaling.
            swingLen = Mathf.Clamp(SxCfg.AnSwing.Value * Mathf.Clamp(AttackSpeedFactor(Gun), 0.5f, 1.6f) * haste, 0.15f, 1.2f);
            readyAt = Cine.Now + swingLen;
            Vector2 aim = AimOwner();
            Vector2 me = transform.position;
            float range = Mathf.Clamp(SxCfg.AnRange.Value, 1f, 8f);
            float half = Mathf.Clamp(SxCfg.AnArc.Value, 10f, 360f) * 0.5f;

            // The blade passes through walls: the segment from the first wall along the aim is
            // carved, a little past the reach. Open air leaves nothing to cut.
            Vector2 ca, cb; float cr;
            bool cut = WallCut(me, aim, range, out ca, out cb, out cr);

            // Damage grows linearly per lesson. With base 10, AnLearn 0.2 and 2 lessons, it is 10
            // × 1.4 = 14, before SxNet.Scale.
            float damage = Mathf.Max(0f, SxCfg.AnDamage.Value) * SxNet.Scale(player) * (1f + Mathf.Max(0f, SxCfg.AnLearn.Value) * learned);
            float kb = Mathf.Clamp(SxCfg.AnKnock.Value, 0f, 40f);
            int hits = 0, taught = 0;
            foreach (Player p in SxAim.Enemies(player))
            {
                Vector2 d = (Vector2)p.transform.position - me;
                if (d.magnitude > range + Players.Radius(p)) continue;
                // Foes within 0.2 of the blade skip the arc test, since an angle to a near-zero
                // vector is meaningless.
                if (d.sqrMagnitude > 0.04f && Vector2.Angle(aim, d) > half) continue;
                // Blocking foes take no damage or knock; they only count as lessons.
                if (SxNet.Blocking(p)) { taught++; continue; } // a blocked slash is a lesson
                SxNet.Damage(p, player, d, damage);
                if (kb > 0f) SxNet.Launch(p, d.normalized * kb + Vector2.up * 2f, 0.25f, false, false);
                hits++;
            }
            // Lessons are capped at MaxLearn. Each blocking foe in one swing adds one.
            int n = Mathf.Min(MaxLearn, learned + taught);
            // The lessons are stored through this local call, not directly, so owner and peers
            // take the same path.
            SxAnSwingRpc(player.playerID, aim.x, aim.y, swingLen, n, hits > 0, taught > 0, cut, ca.x, ca.y, cb.x, cb.y, cr);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SxAnubis), nameof(SxAnSwingRpc), player.playerID, aim.x, aim.y, swingLen, n, hits > 0, taught > 0, cut, ca.x, ca.y, cb.x, cb.y, cr);
            SxLog.Once("an_swing", "Anubis: first slash.");
            if (hits > 0) SxLog.Once("an_cut", "Anubis: a slash cut a foe for the first time.");
            if (taught > 0) SxLog.Once("an_learn", $"Anubis learned from a blocked slash for the first time ({n} lesson(s)).");
        }

        // The first wall on the aim line: carve from its face to a little past the far end of the
        // reach. Returns false where the blade has nothing to cut (walls turned off, or open air).
        private bool WallCut(Vector2 me, Vector2 aim, float range, out Vector2 a, out Vector2 b, out float r)
        {
            a = b = Vector2.zero; r = 0f;
            if (!SxCfg.AnCutWalls.Value) return false;
            if (!TerrainCarve.Raycast(me, aim, range, out var hit)) return false;
            r = Mathf.Clamp(Players.Radius(player) + 0.2f, 0.5f, 1.6f);
            a = hit.point - aim * 0.1f;  // from just in front of the face
            b = me + aim * (range + r);  // past the far end of the swing's reach
            Vector2 d = b - a;
            // If the wall face is within 0.5 of the far end, the carve is stretched to 0.5 so the
            // capsule has some length.
            if (d.sqrMagnitude < 0.25f) b = a + aim * 0.5f;  // touching / embedded
            return true;
        }

        // Everyone draws the same swing — and the wall cut, if any, is re-carved here.
        [UnboundRPC]
        public static void SxAnSwingRpc(int ownerID, float ax, float ay, float seconds, int learnedNow, bool cut, bool clang, bool carve, float cax, float cay, float cbx, float cby, float cr)
        {
            // Performed on every machine, so every peer sees the same cut.
            if (carve) Cut(new Vector2(cax, cay), new Vector2(cbx, cby), cr);
            Player p = Players.ById(ownerID);
            var tech = p != null ? p.GetComponent<SxAnubis>() : null;
            if (p == null) return;
            Vector2 dir = new Vector2(ax, ay); dir = dir.sqrMagnitude > 0.0001f ? dir.normalized : Vector2.right;
            float len = Mathf.Clamp(seconds, 0.12f, 1.5f);
            if (tech != null)
            {
                bool first = learnedNow > tech.learned;
                // Max keeps the count from going back if an older swing arrives late.
                tech.learned = Mathf.Max(tech.learned, learnedNow);
                tech.swingLen = len;
                if (!Players.IsLocal(tech.data)) tech.readyAt = Cine.Now + len;
                if (first) Fx.Ring(p.transform.position, 0.3f, 2.2f, SxColors.A(Ink, 0.6f), 0.3f);
            }
            StandSpirit.Play(p, "slash", Mathf.Min(len, 0.42f), dir);
            float range = Mathf.Clamp(SxCfg.AnRange.Value, 1f, 8f);
            Vector2 o = p.transform.position;
            var blade = SxSprites.Make("AnSlash", SxSprites.Slash, SxColors.A(SxColors.Blade, 0.75f), 19);
            blade.transform.position = o + dir * 0.4f;
            blade.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
            blade.gameObject.AddComponent<SxSlashFx>().Init(blade, range, Mathf.Min(len, 0.25f));
            if (clang) Fx.Sparks(o + dir * range * 0.7f, -dir, 120f, 8, 4f, 10f, SxColors.A(Color.white, 0.85f), 0.2f, 0.1f);
            Sfx.Play(clang ? "sx_clang" : "sx_anubis", cut ? 1f : 0.7f, Random.Range(0.95f, 1.08f));
        }

        // The blade parts the world: a capsule along the swing, through every platform.
        private static void Cut(Vector2 a, Vector2 b, float r)
        {
            try
            {
                int n = TerrainCarve.CarveCapsule(a, b, Mathf.Clamp(r, 0.3f, 1.6f), CarveFilter.All, 1.3f);
                if (n > 0) SxLog.Once("an_wall", $"Anubis cut through a wall for the first time ({n} piece(s)).");
            }
            catch (Exception ex) { SxLog.Warn("an_wall", "Anubis wall cut failed: " + ex.Message); }
            Vector2 d = b - a;
            float len = d.magnitude;
            // A zero-length cut has no direction for sparks; the carve itself has already run.
            if (len < 0.01f) return;
            d /= len;
            Vector2 perp = new Vector2(-d.y, d.x);
            for (int i = 0; i < 8; i++)
                Fx.Spark(a + d * len * (i + 0.5f) / 8f, perp * Random.Range(-8f, 8f) + d * Random.Range(1f, 4f), 0.12f, SxColors.A(SxColors.Blade, 0.85f), 0.25f, 17);
            Fx.Shake(d * 0.5f);
        }
    }
}
