using System.Collections.Generic;
using StandverseCards.Cards;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWindFoes
{
    /// <summary>
    /// Fixed Footing: an air-jump pins the user in place for a couple of
    /// seconds (longer with more copies), then the card waits out its cooldown. Jumping
    /// again, losing the lock or dying ends the hang. Four pins radiate from the body,
    /// colored to the Kraft dial. With Kraft Work and Fixed Bullet Hail, the hang also
    /// begins the Kraft fix, and releasing the hang fires it.
    /// </summary>
    public class GfFixedFooting : GfAirJumpTechnique
    {
        /// <summary>
        /// Every live instance registers here so RearmAll can reset cooldowns and hangs across all
        /// players at once; OnDestroy removes it again.
        /// </summary>
        internal static readonly List<GfFixedFooting> All = new();

        float readyAt;
        float hangStart;
        bool hanging;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
            GfLive.Add();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            GfLive.Remove();
            if (player != null)
            {
                // A card removed mid-hang would otherwise leave its owner locked in place with
                // nothing left to end it.
                GfMove.End(player, GfMove.KindHang);
                // Kraft hold state is cleared only when Kraft Work is absent, so a Kraft Work card
                // still on the player keeps its own fix.
                if (player.GetComponent<GfKraftWork>() == null) GfKraftHold.ClearPlayer(player);
            }
        }

        internal static void RearmAll()
        {
            foreach (var ff in All)
            {
                if (ff == null) continue;
                ff.readyAt = 0f;
                ff.hanging = false;
            }
        }

        protected override void OnAirJump()
        {
            // One hang at a time, no new hang during cooldown, and an evolved Kraft Work user
            // never gets one.
            if (hanging || Cine.Now < readyAt || StandRules.Evolved(player, "Kraft Work")) return;
            int copies = Copies.Capped<GfFixedFooting>(player, Mathf.Max(1, GfCfg.FfMaxCopies.Value));
            // With a base of 2 and 0.5 per extra copy, three copies give 2 + 0.5 × 2 = 3 seconds,
            // always held within 0.3 to 4 seconds.
            float seconds = Mathf.Clamp(GfCfg.FfSeconds.Value + GfCfg.FfSecondsPerCopy.Value * (copies - 1), 0.3f, 4f);
            // The cooldown starts counting after the hang, so with a 3 s hang and a 4 s cooldown
            // the next hang is possible 7 s from now.
            readyAt = Cine.Now + Mathf.Clamp(GfCfg.FfCooldown.Value, 1f, 7f) + seconds;
            hanging = true;
            hangStart = Cine.Now;
            GfMove.StartHang(player, seconds);
            // The local call plays the pins and sound here, and RPC_Others repeats it on the other
            // clients.
            GfFfHangRpc(player.playerID, seconds);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfFixedFooting), nameof(GfFfHangRpc), player.playerID, seconds);

            // With Kraft Work and Fixed Bullet Hail, the air-jump begins the Kraft fix on
            // the spot; releasing the hang then fires it.
            var kw = player.GetComponent<GfKraftWork>();
            // The fix runs half a second past the hang so it is still active when the hang ends
            // and fires it; the !Fixing check keeps a running fix from being restarted.
            if (kw != null && player.GetComponent<GfFixedBulletHail>() != null && !kw.Fixing)
                kw.BeginFix(seconds + 0.5f, Mathf.Clamp(GfCfg.FhRingRadius.Value / 40f, 0f, 0.2f), true);
            GfLog.Once("ff_hang", $"Fixed Footing: first mid-air fix ({seconds:0.0}s, {copies} cop{(copies == 1 ? "y" : "ies")}).");
        }

        protected override void Update()
        {
            base.Update();
            // Only the owning client decides when the hang ends and broadcasts the drop.
            if (!IsLocal || !hanging) return;
            bool jumped = data != null && data.input != null && data.input.jumpWasPressed
                && Cine.Now - hangStart > 0.15f; // ignore the press that began the hang
            // The hang lasts until a fresh jump, the lock expiring or death, whichever comes
            // first.
            if (!jumped && GfMove.Has(player, GfMove.KindHang) && Alive) return;
            hanging = false;
            GfMove.End(player, GfMove.KindHang);
            GfFfDropRpc(player.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GfFixedFooting), nameof(GfFfDropRpc), player.playerID);
            // If Work is fixing, releasing fires the fused hail.
            var kw = player.GetComponent<GfKraftWork>();
            if (kw != null && kw.Fixing && player.GetComponent<GfFixedBulletHail>() != null)
                kw.ReleaseNow(true);
        }

        [UnboundRPC]
        public static void GfFfHangRpc(int ownerID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            // A dead owner gets no pins or sound, but the drop RPC still removes any leftover
            // effect.
            if (owner == null || owner.data == null || owner.data.dead) return;
            GfPinFx.Show(owner, seconds);
            // The spirit takes a small horizontal offset toward the side the owner aims at, and
            // sits below the body.
            StandSpirit.Play(owner, "fix", 0.5f, new Vector2(GfKingCrimsonEffect.AimOf(owner).x >= 0f ? 0.3f : -0.3f, -1f));
            Sfx.Play("gf_fix", 0.75f, 1.25f);
        }

        [UnboundRPC]
        public static void GfFfDropRpc(int ownerID)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            var fx = owner.GetComponent<GfPinFx>();
            if (fx != null) Destroy(fx);
        }
    }

    /// <summary>Marker: with Kraft Work, lets Fixed Footing begin and release the Kraft fix.</summary>
    public class GfFixedBulletHail : MonoBehaviour
    {
    }

    /// <summary>The four-pin ring: radiates from the fixed body, Kraft-violet, with a
    /// gently pulsing ring so the hold reads while it lasts.</summary>
    public class GfPinFx : MonoBehaviour
    {
        Player player;
        float until;
        float clock;
        SpriteRenderer ring;
        SpriteRenderer[] pins;

        internal static void Show(Player p, float seconds)
        {
            var fx = p.GetComponent<GfPinFx>() ?? p.gameObject.AddComponent<GfPinFx>();
            fx.player = p;
            // The extra 0.1 s keeps the pins up until the drop RPC arrives, rather than letting
            // them vanish just before it.
            fx.until = Cine.Now + seconds + 0.1f;
            // A repeat Show only moves the end time; sprites are built once, so pins are never
            // duplicated.
            if (fx.ring != null) return; // already pinned — just extend the hold
            fx.ring = GfSprites.Make("PinRing", Fx.RingSprite, GfColors.A(GfColors.Kraft, 0.55f), 18, p.transform);
            fx.pins = new SpriteRenderer[4];
            for (int i = 0; i < 4; i++) fx.pins[i] = GfSprites.Make("Pin", GfSprites.Pin, Color.white, 19, p.transform);
            Fx.Ring(p.transform.position, 2.6f, 0.4f, GfColors.A(GfColors.Kraft, 0.9f), 0.2f);
        }

        void Update()
        {
            if (player == null || Cine.Now >= until) { Destroy(this); return; }
            clock += Time.deltaTime;
            bool visible = BodyVisibility.Visible(player);
            // Sprites are children of the player, so dividing by its x scale keeps their size the
            // same in world units; the 0.01 floor avoids dividing by zero.
            float flip = 1f / Mathf.Max(0.01f, player.transform.localScale.x);
            float r = Players.Radius(player) * flip;
            if (ring != null)
            {
                ring.enabled = visible;
                // The ring is 3.6 body radii wide and pulses ±4%, about 1.3 cycles per second.
                float p = r * 3.6f * (1f + 0.04f * Mathf.Sin(clock * 8f));
                ring.transform.localScale = new Vector3(p, p, 1f);
            }
            for (int i = 0; i < pins.Length; i++)
            {
                var pin = pins[i];
                if (pin == null) continue;
                pin.enabled = visible;
                // The pins sit at 45°, 135°, 225° and 315° and are turned 180° so they point in
                // toward the body.
                float ang = 45f + i * 90f;
                var dir = new Vector2(Mathf.Cos(ang * Mathf.Deg2Rad), Mathf.Sin(ang * Mathf.Deg2Rad));
                pin.transform.localPosition = dir * r * 1.55f;
                pin.transform.localRotation = Quaternion.Euler(0f, 0f, ang + 180f);
                float s = 0.7f * flip;
                pin.transform.localScale = new Vector3(s, s, 1f);
            }
        }

        /// <summary>
        /// A disabled player would freeze the effect, so it is removed at once; OnDestroy then
        /// cleans up the child sprites.
        /// </summary>
        void OnDisable() { Destroy(this); }

        void OnDestroy()
        {
            if (ring != null) Destroy(ring.gameObject);
            if (pins != null)
                foreach (var pin in pins)
                    if (pin != null) Destroy(pin.gameObject);
        }
    }
}
