/*
 * Cages a player inside a box of string lines or prison bars for a limited time. Begin clamps the
 * duration and sizes the box from config. It computes the box centre, runs SoCageRpc locally and,
 * in networked play, sends the same values to other clients. SoCageRpc records an Info entry in
 * the shared Active list, spawns a SoCageFx visual and starts cage motion on the client that owns
 * the target. IsCaged, ReleaseBy and ClearAll read and prune that list. SoCageFx animates the cage
 * coming in, fades its sprites over the last Fade seconds and destroys itself when its life ends
 * or the target is gone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.StoneOcean {
    /// <summary>
    /// Strings and prison bars around a player - Jail House Lock.
    /// </summary>
    internal static class SoCage {
        /// <summary>
        /// Until is an absolute Cine.Now time. Fx is held so ReleaseBy and ClearAll can destroy the
        /// visual early.
        /// </summary>
        private sealed class Info { public int OwnerID; public int TargetID; public float Until; public SoCageFx Fx; }
        private static readonly List<Info> Active = new List<Info>();

        internal static void Begin(Player owner, Player target, float seconds, bool strings) {
            if (owner == null || target == null || target.data == null || target.data.dead) return;
            // The config values only enlarge the box, because width never drops below 1.6 and
            // height never below 1.8.
            float width = Mathf.Max(1.6f, SoCfg.GdWidth.Value);
            float height = Mathf.Max(1.8f, SoCfg.GdHeight.Value);
            float radius = Players.Radius(target);
            // The centre is lifted so the box bottom sits 0.05 below the player's lower edge. For
            // example, with height 1.8 and radius 0.5 the offset is 0.9 - 0.5 - 0.05 = 0.35, so
            // the box spans from pos.y - 0.55 to pos.y + 1.25.
            Vector2 c = (Vector2)target.transform.position + Vector2.up * (height * 0.5f - radius - 0.05f);
            // The duration is clamped to 0.2 to 4 seconds, so a request of 10 becomes 4.
            float s = Mathf.Clamp(seconds, 0.2f, 4f);
            // The local call runs directly and RPC_Others reaches only the other clients, so every
            // client builds the cage from the same centre, size and duration.
            SoCageRpc(owner.playerID, target.playerID, c.x, c.y, width, height, s, strings);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(SoCage), nameof(SoCageRpc), owner.playerID, target.playerID, c.x, c.y, width, height, s, strings);
        }

        /// <summary>True while the player is caged.</summary>
        internal static bool IsCaged(Player t) {
            if (t == null || Active.Count == 0) return false;
            float now = Cine.Now;
            // The time check is needed because expired entries stay in the list until the next
            // SoCageRpc or a clear.
            foreach (Info x in Active) if (x.TargetID == t.playerID && now < x.Until) return true;
            return false;
        }

        [UnboundRPC]
        public static void SoCageRpc(int ownerID, int targetID, float cx, float cy, float w, float h, float seconds, bool strings) {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            // Expired entries and any earlier entry for this target are dropped, so each target
            // keeps at most one entry.
            Active.RemoveAll(i => i.Until <= Cine.Now || i.TargetID == targetID);
            Rect box = new Rect(cx - w * 0.5f, cy - h * 0.5f, w, h);
            SoCageFx fx = SoCageFx.Spawn(target, box, seconds, strings);
            Active.Add(new Info { OwnerID = ownerID, TargetID = targetID, Until = Cine.Now + seconds, Fx = fx });
            // Only the client that controls the caged player starts the motion restriction.
            if (Players.IsLocal(target.data)) SoMotion.StartCage(target, box, seconds, ownerID);
            // The string sound uses a fixed pitch of 0.85, while the bar sound picks a random
            // pitch between 0.95 and 1.05.
            Sfx.Play(strings ? "so_web" : "so_cage", 0.95f, strings ? 0.85f : UnityEngine.Random.Range(0.95f, 1.05f), 0f);
            SoLog.Once(strings ? "cage_strings" : "cage_bars", $"{(strings ? "String" : "Prison")} cage closed on player {targetID} for {seconds:0.0}s.");
        }

        /// <summary>Removes every cage set by this owner.</summary>
        internal static void ReleaseBy(int ownerID) {
            // Visuals are destroyed before the entries are removed, while the Info references
            // still exist.
            foreach (Info i in Active) if (i.OwnerID == ownerID && i.Fx != null) UnityEngine.Object.Destroy(i.Fx.gameObject);
            Active.RemoveAll(i => i.OwnerID == ownerID);
            SoMotion.ReleaseBy(ownerID);
        }

        /// <summary>Round reset: all cages removed.</summary>
        internal static void ClearAll() {
            // All visuals are destroyed regardless of owner before the list is emptied.
            foreach (Info i in Active) if (i.Fx != null) UnityEngine.Object.Destroy(i.Fx.gameObject);
            Active.Clear();
        }
    }

    /// <summary>
    /// The visual for Jail House Lock: string lines or prison bars around the caged player for the duration.
    /// </summary>
    public class SoCageFx : MonoBehaviour {
        private Player target;
        private Rect box;
        private float life;
        /// <summary>
        /// age is the time since spawn, and the object is destroyed once it reaches life.
        /// </summary>
        private float age;
        private bool strings;
        /// <summary>
        /// landed makes the landing sparks and shake fire only once.
        /// </summary>
        private bool landed;
        /// <summary>
        /// parts and colors are parallel lists. colors keeps each renderer's base colour, so the
        /// fade scales the original alpha each frame instead of compounding.
        /// </summary>
        private readonly List<SpriteRenderer> parts = new List<SpriteRenderer>();
        private readonly List<Color> colors = new List<Color>();
        private const float Drop = 0.14f; // seconds to crash down from above
        /// <summary>
        /// Fade is the length of the final fade-out window in seconds.
        /// </summary>
        private const float Fade = 0.22f;

        internal static SoCageFx Spawn(Player target, Rect box, float seconds, bool strings) {
            GameObject go = new GameObject(strings ? "SV_SoStringCage" : "SV_SoPrisonCage");
            SoCageFx fx = go.AddComponent<SoCageFx>();
            fx.target = target;
            fx.box = box;
            fx.life = seconds;
            fx.strings = strings;
            // The root sits at the box centre, and every child is placed in local coordinates from
            // -w/2 to w/2 and -h/2 to h/2.
            go.transform.position = box.center;
            fx.Build();
            SoFx.Track(go);
            return fx;
        }

        private void Add(SpriteRenderer sr, Color c) {
            parts.Add(sr);
            colors.Add(c);
        }

        private void Build() {
            float w = box.width, h = box.height;
            // In strings mode no bars sprite is requested. In prison mode a missing sprite also
            // falls back to the drawn lines in the else branch.
            Sprite bars = strings ? null : Fx.Sprite("so_bars", 0.5f, 0.5f);
            if (bars != null) {
                // Prison mode: the bars sprite stretched to the box.
                SpriteRenderer b = Fx.MakeSprite("SV_SoBarsSprite", bars, Color.white, 17, transform);
                Vector2 bs = bars.bounds.size;
                // The scale is box size divided by sprite size, with a 0.01 floor on the divisor.
                // A 1 by 2 sprite in a 1.6 by 1.8 box gets a scale of 1.6 by 0.9.
                b.transform.localScale = new Vector3(w / Mathf.Max(0.01f, bs.x), h / Mathf.Max(0.01f, bs.y), 1f);
                Add(b, Color.white);
            } else {
                // Vertical lines with a cross bar at the top and bottom.
                Color c = strings ? SoColors.A(SoColors.StringHot, 0.95f) : SoColors.A(SoColors.Bars, 1f);
                float wdt = strings ? 0.09f : 0.2f;
                int count = strings ? 7 : 5;
                for (int i = 0; i < count; i++) {
                    // The lines are evenly spaced from edge to edge. With count 5 and w 1.6, x
                    // takes the values -0.8, -0.4, 0, 0.4 and 0.8, and count - 1 is never zero.
                    float x = -w * 0.5f + w * i / (count - 1);
                    Add(Line(new Vector2(x, -h * 0.5f), new Vector2(x, h * 0.5f), wdt, c), c);
                }
                // The top and bottom cross bars overhang each side by 0.1 and are 1.6 times
                // thicker than the vertical lines.
                Add(Line(new Vector2(-w * 0.5f - 0.1f, h * 0.5f), new Vector2(w * 0.5f + 0.1f, h * 0.5f), wdt * 1.6f, c), c);
                Add(Line(new Vector2(-w * 0.5f - 0.1f, -h * 0.5f), new Vector2(w * 0.5f + 0.1f, -h * 0.5f), wdt * 1.6f, c), c);
            }
            // Because bars is null in strings mode, these shapes are added on top of the vertical
            // lines from the else branch.
            if (strings) {
                // Strings: two diagonals, a middle line and a web sprite.
                Color line = SoColors.A(SoColors.String, 0.75f);
                Add(Line(new Vector2(-w * 0.5f, -h * 0.5f), new Vector2(w * 0.5f, h * 0.5f), 0.06f, line), line);
                Add(Line(new Vector2(-w * 0.5f, h * 0.5f), new Vector2(w * 0.5f, -h * 0.5f), 0.06f, line), line);
                Add(Line(new Vector2(-w * 0.5f, 0f), new Vector2(w * 0.5f, 0f), 0.06f, line), line);
                Sprite sq = SoFx.Tex("so_web", Fx.RingSprite);
                SpriteRenderer web = Fx.MakeSprite("SV_SoCageWeb", sq, SoColors.A(SoColors.StringHot, 0.6f), 16, transform);
                // The web is square, sized to 1.1 times the shorter side of the box.
                web.transform.localScale = new Vector3(Mathf.Min(w, h) * 1.1f, Mathf.Min(w, h) * 1.1f, 1f);
                Add(web, SoColors.A(SoColors.StringHot, 0.6f));
            }
            // The container faintly glows so the occupied zone reads even with the cage art.
            SpriteRenderer glow = Fx.MakeSprite("SV_SoCageGlow", Visuals.GlowSprite,
                strings ? SoColors.A(SoColors.String, 0.18f) : new Color(0.3f, 0.9f, 0.6f, 0.12f), 14, transform);
            glow.transform.localScale = new Vector3(w * 1.6f, h * 1.6f, 1f);
            Add(glow, glow.color);
        }

        /// <summary>
        /// The sprite is placed at a, rotated by the angle of b - a, given an x-scale equal to the
        /// distance and a y-scale equal to the width. From (0,-0.9) to (0,0.9) this gives 90
        /// degrees and a length of 1.8.
        /// </summary>
        private SpriteRenderer Line(Vector2 a, Vector2 b, float width, Color c) {
            SpriteRenderer sr = Fx.MakeSprite("SV_SoCageBar", Fx.BeamSprite, c, 17, transform);
            Vector2 d = b - a;
            sr.transform.localPosition = new Vector3(a.x, a.y, 0f);
            sr.transform.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            sr.transform.localScale = new Vector3(d.magnitude, width, 1f);
            return sr;
        }

        private void Update() {
            age += Time.deltaTime;
            // A null, dead or inactive target ends the visual immediately, even if time remains.
            bool gone = target == null || target.data == null || target.data.dead || !target.gameObject.activeInHierarchy;
            if (age >= life || gone) { Destroy(gameObject); return; }
            // Drop: strings contract onto the body; prison drops from above and crashes into place.
            Vector2 cp = box.center;
            if (strings) {
                float t = Mathf.Clamp01(age / Drop);
                // The string cage grows from 0.2 to full scale over the Drop time of 0.14 seconds.
                transform.localScale = new Vector3(Mathf.Lerp(0.2f, 1f, t), Mathf.Lerp(0.2f, 1f, t), 1f);
                transform.position = cp;
            } else {
                float t = Mathf.Clamp01(age / Drop);
                // The height above the centre is (1 - t*t) * 5, which gives 5 at t = 0, 3.75 at t
                // = 0.5 and 0 at t = 1, so the fall speeds up as it lands.
                transform.position = cp + Vector2.up * (1f - t * t) * 5f;
                if (!landed && t >= 1f) {
                    landed = true;
                    Fx.Sparks(new Vector2(cp.x, box.yMin), Vector2.up, 150f, 12, 5f, 12f, new Color(1f, 0.95f, 0.75f, 1f), Fade, 0.1f);
                    Fx.Shake(Vector2.down * 0.4f);
                }
                // After landing, the cage jitters sideways by up to 0.05 until age reaches 0.34,
                // which is Drop plus 0.2.
                if (landed && age < Drop + 0.2f) transform.position = cp + new Vector2(Mathf.Sin(age * 90f) * 0.05f, 0f);
            }
            // The fade factor stays at 1 until the last 0.22 seconds. For example, with life 2 and
            // age 1.89 the factor is 0.11 / 0.22 = 0.5.
            float fade = Mathf.Clamp01((life - age) / Fade);
            for (int i = 0; i < parts.Count; i++) {
                // Renderers destroyed elsewhere are skipped.
                if (parts[i] == null) continue;
                Color c = colors[i];
                c.a *= fade;
                parts[i].color = c;
            }
        }
    }
}
