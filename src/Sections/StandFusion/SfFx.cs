/*
 * Plays visual and sound effects and repeats them on the other clients through Unbound RPCs that
 * carry only numbers, colour indices and player IDs. Send and Line first run the RPC body directly
 * on the calling client, then send it to the others when networked, so the caller draws its own
 * copy once. The receiving handlers clamp sizes and durations and turn indices and IDs back into
 * colours and players. They catch any exception and log it as a warning, so a failing effect never
 * escapes the network callback. Draw chooses what to show by the kind constant.
 */
using System;
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.StandFusion
{
    /// Cross-section effects. Everything detectable by others is rebuilt on
    /// every client from plain numbers.
    internal static class SfFx
    {
        /// <summary>
        /// These are the kind codes Draw handles; any other value draws and plays nothing.
        /// </summary>
        internal const int Boom = 0, Burst = 1, Bloom = 2, Jackpot = 3, Reel = 4,
            Rip = 6, Steal = 7, Lunge = 8, KiShot = 9;

        /// <summary>
        /// The targetID and ownerID default to -1 and are sent through unchanged; only the Steal
        /// kind uses the owner.
        /// </summary>
        internal static void Send(int kind, Vector2 at, float size, int colorIndex,
            int targetID = -1, int ownerID = -1)
        {
            // The effect is drawn here first, so it shows even offline; RPC_Others then covers
            // everyone else without sending the caller a second copy.
            SfFxRpc(kind, at.x, at.y, size, colorIndex, targetID, ownerID);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SfFx), nameof(SfFxRpc),
                    kind, at.x, at.y, size, colorIndex, targetID, ownerID);
            }
        }

        [UnboundRPC]
        public static void SfFxRpc(int kind, float x, float y, float size,
            int colorIndex, int targetID, int ownerID)
        {
            try
            {
                // Every client clamps the size to 0.1–20, so all clients draw the same extreme
                // value the same way.
                Draw(kind, new Vector2(x, y), Mathf.Clamp(size, 0.1f, 20f), SfColors.Index(colorIndex),
                    Players.ById(targetID), Players.ById(ownerID));
            }
            catch (Exception e)
            {
                SfLog.Warn("fx_" + kind, "Effect: " + e.Message);
            }
        }

        private static void Draw(int kind, Vector2 at, float size, Color c, Player target, Player owner)
        {
            switch (kind)
            {
                case Boom:
                    Fx.Flash(at, size * 2.6f, SfColors.Lit(c, 0.5f, 0.95f), 0.22f);
                    Fx.Ring(at, 0.4f, size * 2.2f, SfColors.A(c, 0.85f), 0.35f);
                    Fx.Ring(at, 0.2f, size * 1.4f, SfColors.A(Color.white, 0.7f), 0.2f);
                    Fx.Sparks(at, Vector2.up, 360f, 18, 5f, 14f, SfColors.A(c, 0.95f), 0.4f, 0.16f);
                    // Shake strength is a quarter of the size, capped at 1.2: size 4 gives 1.0,
                    // and size 6 or more gives 1.2.
                    Fx.Shake(Vector2.up * Mathf.Min(1.2f, size * 0.25f));
                    Sfx.Play("sf_boom", 0.8f, UnityEngine.Random.Range(0.9f, 1.05f), 0f);
                    break;

                case Burst:
                    Fx.Flash(at, size * 2.2f, SfColors.Lit(c, 0.4f, 0.9f), 0.2f);
                    Fx.Ring(at, 0.3f, size * 2f, SfColors.A(c, 0.85f), 0.3f);
                    for (int i = 0; i < 8; i++)
                    {
                        // The eight rays sit 45° apart. Each runs from 0.3 units out to a distance
                        // equal to the size.
                        float a = i * 45f * Mathf.Deg2Rad;
                        Vector2 d = new(Mathf.Cos(a), Mathf.Sin(a));
                        Fx.Beam(at + d * 0.3f, at + d * size, 0.12f, SfColors.A(c, 0.85f), 0.16f);
                    }

                    Sfx.Play("sf_shine", 0.6f, UnityEngine.Random.Range(0.95f, 1.1f), 0f);
                    break;

                case Bloom:
                    Fx.Flash(at, size * 2f, SfColors.A(SfColors.Gold, 0.8f), 0.25f);
                    for (int i = 0; i < 7; i++)
                    {
                        // Seven rays about 51° apart, each jittered by up to ±12°. Every client
                        // rolls its own jitter and ray length, so the bloom's exact shape differs
                        // between clients.
                        float a = (i * 51f + UnityEngine.Random.Range(-12f, 12f)) * Mathf.Deg2Rad;
                        Vector2 d = new(Mathf.Cos(a), Mathf.Sin(a));
                        Fx.Beam(at, at + d * size * UnityEngine.Random.Range(0.8f, 1.3f),
                            0.14f, SfColors.A(SfColors.Life, 0.9f), 0.4f);
                    }

                    Fx.Sparks(at, Vector2.up, 360f, 12, 1.5f, 5f, SfColors.A(SfColors.Gold, 0.9f), 0.6f, 0.14f);
                    Sfx.Play("sf_bloom", 0.7f, 1f, 0f);
                    break;

                case Jackpot:
                    // Jackpot ignores the size argument and always uses a fixed flash and ring.
                    Fx.Flash(at, 4f, SfColors.A(SfColors.Gold, 0.9f), 0.3f);
                    Fx.Ring(at, 0.5f, 6f, SfColors.A(SfColors.Clover, 0.8f), 0.45f);
                    for (int i = 0; i < 14; i++)
                    {
                        // Fourteen stars are thrown upward with a random spread, alternating gold
                        // and clover by even and odd index.
                        Fx.Drift(Visuals.StarSprite, at,
                            UnityEngine.Random.insideUnitCircle * 7f + Vector2.up * 4f,
                            0.35f, SfColors.A(i % 2 == 0 ? SfColors.Gold : SfColors.Clover, 0.95f),
                            0.8f, 400f, 15);
                    }

                    Sfx.Play("sf_jackpot", 0.9f, 1f, 0f);
                    break;

                case Reel:
                    Fx.Ring(at, 0.3f, 1.6f, SfColors.A(SfColors.Gold, 0.7f), 0.25f);
                    Fx.Star(at + Vector2.up * 1.2f, 0.8f, SfColors.A(SfColors.Clover, 0.9f), 0.25f);
                    Sfx.Play("sf_reel", 0.5f, UnityEngine.Random.Range(0.95f, 1.1f), 0f);
                    break;

                case Rip:
                    Fx.Flash(at, 2.4f, SfColors.A(SfColors.Blood, 0.85f), 0.2f);
                    Fx.Sparks(at, Vector2.up, 360f, 16, 4f, 12f, SfColors.A(SfColors.Nail, 0.95f), 0.35f, 0.12f);
                    // When the "sf_saw" sprite is not found, the plain ring sprite spins in its
                    // place.
                    Fx.Spinner(Fx.Sprite("sf_saw", 0.5f, 0.5f) ?? Fx.RingSprite, at, 1.8f,
                        SfColors.A(SfColors.Nail, 0.95f), 0.35f, 900f, 16);
                    Sfx.Play("sf_rip", 0.75f, 1f, 0f);
                    break;

                case Steal:
                    Fx.Spinner(Fx.Sprite("sf_disc", 0.5f, 0.5f) ?? Fx.RingSprite, at, 1.2f,
                        SfColors.A(SfColors.Disc, 0.95f), 0.35f, 720f, 16);
                    // The tether beam back to the shooter is drawn only when the owner ID resolved
                    // to a player on this client.
                    if (owner != null)
                    {
                        Fx.Beam(at, owner.transform.position, 0.08f, SfColors.A(SfColors.Violet, 0.75f), 0.25f);
                    }

                    Sfx.Play("sf_disc", 0.6f, 1f, 0f);
                    break;

                case Lunge:
                    Fx.Flash(at, 2f, SfColors.A(SfColors.Kyber, 0.8f), 0.15f);
                    Sfx.Play("sf_saber", 0.85f, 1f, 0f);
                    break;

                // KiShot is the only kind here that plays no sound.
                case KiShot:
                    Fx.Flash(at, size * 2f, SfColors.A(SfColors.Ki, 0.9f), 0.18f);
                    Fx.Ring(at, 0.3f, size * 1.8f, SfColors.A(Color.white, 0.75f), 0.25f);
                    Fx.Sparks(at, Vector2.up, 360f, 10, 3f, 9f, SfColors.A(SfColors.Ki, 0.9f), 0.3f, 0.12f);
                    break;
            }
        }

        /// <summary>
        /// Works like Send for a straight beam: it draws locally, then sends the same numbers to
        /// the other clients.
        /// </summary>
        internal static void Line(Vector2 a, Vector2 b, int colorIndex, float width, float seconds)
        {
            SfLineRpc(a.x, a.y, b.x, b.y, colorIndex, width, seconds);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SfFx), nameof(SfLineRpc),
                    a.x, a.y, b.x, b.y, colorIndex, width, seconds);
            }
        }

        [UnboundRPC]
        public static void SfLineRpc(float ax, float ay, float bx, float by,
            int colorIndex, float width, float seconds)
        {
            try
            {
                Vector2 a = new(ax, ay), b = new(bx, by);
                // Duration is clamped to 0.05–2 s and width to 0.02–2, so every client draws the
                // same values however extreme the input.
                float t = Mathf.Clamp(seconds, 0.05f, 2f);
                float w = Mathf.Clamp(width, 0.02f, 2f);
                Color c = SfColors.Index(colorIndex);
                // Three layered beams. For width 0.1 and 0.5 s they are a faint halo 0.24 wide
                // lasting 0.6 s, a core 0.1 wide lasting 0.5 s, and a white centre 0.035 wide
                // lasting 0.4 s.
                Fx.Beam(a, b, w * 2.4f, SfColors.A(c, 0.35f), t * 1.2f);
                Fx.Beam(a, b, w, SfColors.A(c, 0.95f), t);
                Fx.Beam(a, b, w * 0.35f, SfColors.A(Color.white, 0.9f), t * 0.8f);
                Fx.Flash(b, 1.6f, SfColors.A(c, 0.85f), 0.15f);
            }
            catch (Exception e)
            {
                SfLog.Warn("line", "Line effect: " + e.Message);
            }
        }
    }
}
