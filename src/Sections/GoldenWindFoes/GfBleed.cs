/*
 * Damage-over-time bleeds live in one static list keyed by dealer and target. Apply fills the list
 * and Tick, run each frame by GfDriver, sends a fixed slice of damage through GfNet.Damage until
 * each entry's deadline passes. GfIceBlockFx is a per-player cosmetic that grows an ice cube and a
 * frost glow around a frozen body and shatters when its time runs out. Three Harmony prefixes ask
 * GfMove whether a character is held. If so, they replace its velocity step, skip its gravity or
 * blank its input, and they fall back to the game's own code whenever GfMove is idle or throws.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // Drains life over time through the exact-damage door.

    internal static class GfBleed
    {
        /// <summary>
        /// One running bleed from a single dealer on a single target. Next is the time of the next
        /// tick and Until is the deadline that Next must not pass.
        /// </summary>
        private sealed class Entry
        {
            public Player Dealer, Target;
            public float PerTick, Next, Until;
        }

        /// <summary>
        /// Ticks four times a second, so durations are rounded to quarter-second steps.
        /// </summary>
        private const float TickEvery = 0.25f;

        private static readonly List<Entry> All = new List<Entry>();

        // Spreads the total over the seconds. Called again, the entry takes the larger per-tick
        // amount and the later deadline.
        internal static void Apply(Player dealer, Player target, float total, float seconds)
        {
            // Dead targets and non-positive amounts or durations add nothing.
            if (dealer == null || target == null || target.data == null || target.data.dead || total <= 0f || seconds <= 0f) return;
            // Example: a total of 10 over 2 seconds gives 8 ticks; 0.1 seconds still gives one
            // tick.
            int ticks = Mathf.Max(1, Mathf.RoundToInt(seconds / TickEvery));
            Entry e = All.Find(x => x.Dealer == dealer && x.Target == target);
            if (e == null)
            {
                // Only a new entry sets Next, so renewing a running bleed keeps its tick rhythm.
                e = new Entry { Dealer = dealer, Target = target, Next = Cine.Now + TickEvery };
                All.Add(e);
            }
            // The multiplier drops the old per-tick amount once the deadline has passed, so an
            // expired entry takes the new amount outright. In the example each tick deals 1.25.
            e.PerTick = Mathf.Max(e.PerTick * (Cine.Now < e.Until ? 1f : 0f), total / ticks);
            // The extra 0.01 keeps the last tick. With 8 ticks from time 0, Until is 2.01, so the
            // tick due at 2.0 still fires; Next then moves to 2.25, past Until, and the entry is
            // removed.
            e.Until = Mathf.Max(e.Until, Cine.Now + ticks * TickEvery + 0.01f);
        }

        // Called from GfDriver.Update. Iterating backwards lets finished entries be removed in place.
        internal static void Tick()
        {
            if (All.Count == 0) return;
            float now = Cine.Now;
            for (int i = All.Count - 1; i >= 0; i--)
            {
                Entry e = All[i];
                Player p = e.Target;
                // Removal compares Next with Until rather than with the clock, so the number of
                // ticks survives delays.
                if (e.Dealer == null || p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy || e.Next > e.Until)
                {
                    All.RemoveAt(i);
                    continue;
                }
                // While the dealer is time-stopped the tick waits without moving Next, so the
                // damage is deferred rather than lost. After a long frame only one tick fires per
                // call, and the rest follow on later frames.
                if (now < e.Next || TimeStop.IsFrozen(e.Dealer)) continue;
                e.Next += TickEvery;
                GfNet.Damage(p, e.Dealer, Vector2.down, e.PerTick);
            }
        }

        /// <summary>
        /// Drops every bleed this dealer caused, on any target.
        /// </summary>
        internal static void ClearFrom(Player dealer)
        {
            All.RemoveAll(e => e.Dealer == dealer);
        }

        internal static void ClearAll()
        {
            All.Clear();
        }
    }

    // A cube of ice around a frozen foe, drawn by a cosmetic component that removes itself
    // when disabled, so nothing is left behind.
    public class GfIceBlockFx : MonoBehaviour
    {
        private Player player;
        private float until, born;
        private SpriteRenderer ice, frost;

        internal static void Show(Player p, float seconds)
        {
            if (p == null) return;
            // Reuses the component already on the player, so a second freeze extends the first
            // instead of stacking cubes.
            GfIceBlockFx fx = p.GetComponent<GfIceBlockFx>() ?? p.gameObject.AddComponent<GfIceBlockFx>();
            fx.player = p;
            // Resetting born replays the grow-in animation on each refresh, while until only ever
            // moves later.
            fx.born = Cine.Now;
            fx.until = Mathf.Max(fx.until, Cine.Now + seconds);
            // The sprites are made once, as children of the player, and live until OnDestroy.
            if (fx.ice == null)
            {
                fx.ice = GfSprites.Make("IceBlock", GfSprites.IceBlock, GfColors.A(GfColors.Ice, 0.75f), 19, p.transform);
                fx.frost = GfSprites.Make("IceFrost", Visuals.GlowSprite, GfColors.A(GfColors.Ice, 0.45f), 18, p.transform);
            }
            Fx.Sparks(p.transform.position, Vector2.up, 360f, 10, 3f, 8f, GfColors.A(GfColors.Ice, 0.95f), 0.35f, 0.14f);
        }

        private void Update()
        {
            if (player == null || Cine.Now >= until)
            {
                Shatter();
                return;
            }
            bool visible = BodyVisibility.Visible(player);
            // Dividing by the player's own scale undoes the parent scaling on these child sprites,
            // so the cube follows the body radius.
            float r = Players.Radius(player) / Mathf.Max(0.01f, player.transform.localScale.x);
            // The cube grows from 60% to full size over 0.12 seconds; with radius 1, halfway gives
            // 3.1 × 0.8 = 2.48.
            float grow = Mathf.Clamp01((Cine.Now - born) / 0.12f);
            if (ice != null)
            {
                ice.enabled = visible;
                float s = r * 3.1f * (0.6f + 0.4f * grow);
                ice.transform.localScale = new Vector3(s, s, 1f);
            }
            if (frost != null)
            {
                frost.enabled = visible;
                // The frost pulses by 5% either way.
                float s = r * 4.4f * (1f + 0.05f * Mathf.Sin(Cine.Now * 9f));
                frost.transform.localScale = new Vector3(s, s, 1f);
            }
        }

        private void Shatter()
        {
            // Sparks and sound play only when the body can be seen; the component is removed
            // either way.
            if (player != null && BodyVisibility.Visible(player))
            {
                Fx.Sparks(player.transform.position, Vector2.up, 360f, 12, 4f, 10f, GfColors.A(GfColors.Ice, 0.95f), 0.35f, 0.15f);
                Sfx.Play("gf_shatter", 0.6f, Random.Range(1.05f, 1.2f));
            }
            Destroy(this);
        }

        /// <summary>
        /// Disabling the player removes this component, and OnDestroy then removes the sprites.
        /// </summary>
        private void OnDisable() { Destroy(this); }

        private void OnDestroy()
        {
            if (ice != null) Destroy(ice.gameObject);
            if (frost != null) Destroy(frost.gameObject);
        }
    }

    // While a foe is frozen they may not move and may not shoot: these patches take over
    // movement, gravity and input while GfMove holds them.
    [HarmonyLib.HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class GfVelocityPatch
    {
        /// <summary>
        /// Harmony fills the three-underscore parameters from the private fields of the same names.
        /// Returning false skips the game's FixedUpdate, which happens only when GfMove.Tick
        /// reports that it handled the velocity.
        /// </summary>
        private static bool Prefix(ref Vector2 ___velocity, bool ___simulated, bool ___isKinematic, CharacterData ___data)
        {
            if (GfMove.Active == 0 || ___data == null) return true;
            try
            {
                // Inactive, non-simulated or kinematic bodies keep the game's own movement.
                if (!___data.isPlaying || !___simulated || ___isKinematic) return true;
                return !GfMove.Tick(___data, ref ___velocity);
            }
            catch (System.Exception ex)
            {
                GfLog.Warn("vel", "Movement patch: " + ex.Message);
                return true;
            }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class GfGravityPatch
    {
        private static bool Prefix(CharacterData ___data)
        {
            if (GfMove.Active == 0 || ___data == null) return true;
            // Returning false leaves out the gravity step for a held character.
            try { return !GfMove.SkipGravity(___data); }
            catch (System.Exception ex) { GfLog.Warn("grav", "Gravity patch: " + ex.Message); return true; }
        }
    }

    [HarmonyLib.HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class GfInputPatch
    {
        private static bool Prefix(GeneralInput __instance, CharacterData ___data)
        {
            if (GfMove.Active == 0 || ___data == null) return true;
            try
            {
                if (!GfMove.InputLocked(___data)) return true;
                // Input is cleared and the game's Update is skipped, so the held player neither
                // moves nor fires.
                __instance.ResetInput();
                return false;
            }
            catch (System.Exception ex)
            {
                GfLog.Warn("input", "Freeze input lock: " + ex.Message);
                return true;
            }
        }
    }
}
