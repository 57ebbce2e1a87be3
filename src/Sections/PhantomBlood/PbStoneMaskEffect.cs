/*
 * Stone Mask heals its holder each frame unless the holder is sun-weak and under open sky. Only
 * the owning client checks the sky, casting upward every 0.2s. It broadcasts the result only when
 * it changes or after a resync, and the RPC sets the exposed flag on every client. Healing and
 * visuals then run on each client from that shared flag. ResyncAll clears the sent flag so each
 * owner repeats its current state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Sections.PhantomBlood
{
    // Stone Mask: the holder regenerates health. Under the open sky a sun-weak holder stops
    // regenerating and sunlight begins to smoke the body. Roofs and caves save the holder.
    public class PbStoneMaskEffect : Technique
    {
        /// <summary>
        /// Set only by the PbMaskSky RPC, so all clients agree on it.
        /// </summary>
        private bool exposed;
        /// <summary>
        /// Whether the owner has broadcast since spawn or the last resync; false forces the next
        /// check to send.
        /// </summary>
        private bool sent;
        /// <summary>
        /// The last broadcast state, compared against so only changes are sent.
        /// </summary>
        private bool lastSent;
        private float checkTimer;
        private float fxTimer;
        private static readonly List<PbStoneMaskEffect> All = new List<PbStoneMaskEffect>();

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        private void OnDestroy()
        {
            All.Remove(this);
        }

        // A fresh joiner missed the broadcasts that were already spent — ask each owner to speak again.
        internal static void ResyncAll()
        {
            foreach (PbStoneMaskEffect eff in All)
            {
                if (eff != null)
                {
                    eff.sent = false;
                }
            }
        }

        /// <summary>
        /// Both conditions are needed: a holder who is not sun-weak still regenerates in open sky.
        /// </summary>
        private bool SunHurts => exposed && PbVamp.SunWeak(player);

        private void Update()
        {
            if (!Alive)
            {
                return;
            }
            if (IsLocal)
            {
                CheckSky();
            }
            // Regen is per second, scaled by the game's time handler delta, and runs on every
            // client's copy of the holder.
            float regen = Mathf.Max(0f, PbCfg.SmRegen.Value);
            HealthHandler health = data.healthHandler;
            if (!SunHurts && regen > 0f && health != null && data.health < data.maxHealth)
            {
                health.Heal(regen * TimeHandler.deltaTime);
            }
            Visual();
        }

        private void CheckSky()
        {
            checkTimer -= Time.deltaTime;
            if (checkTimer > 0f)
            {
                return;
            }
            checkTimer = 0.2f;
            // The cast starts at the top of the body and runs upward for at least 2 units. For
            // example, with height 6, a cast that reaches 6 means open sky, and a roof hit at 4
            // means covered.
            Vector2 top = (Vector2)transform.position + Vector2.up * Players.Radius(player);
            float height = Mathf.Max(2f, PbCfg.SmRoofHeight.Value);
            float reach = CastTerrain(top, Vector2.up, height, out _);
            bool open = reach >= height - 0.001f;
            // Sends only on a change of state or after a resync.
            if (sent && open == lastSent)
            {
                return;
            }
            sent = true;
            lastSent = open;
            PbMaskSky(player.playerID, open);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(PbStoneMaskEffect), nameof(PbMaskSky), new object[] { player.playerID, open });
            }
            if (open)
            {
                PbLog.Once("sun", "Stone Mask: under the open sky (regen stopped, smoking).");
            }
            else
            {
                PbLog.Once("roof", "Stone Mask: under a roof (regeneration on).");
            }
        }

        [UnboundRPC]
        public static void PbMaskSky(int playerID, bool open)
        {
            Player p = Players.ById(playerID);
            PbStoneMaskEffect eff = p != null ? p.GetComponent<PbStoneMaskEffect>() : null;
            if (eff == null)
            {
                return;
            }
            // The sun flash and sound play only on the step from safe to burning, not on every
            // repeated broadcast.
            bool wasHurting = eff.SunHurts;
            eff.exposed = open;
            if (!wasHurting && eff.SunHurts && BodyVisibility.Visible(p))
            {
                Fx.Flash(p.transform.position, Players.Radius(p) * 3.5f, PbColors.A(PbColors.Sun, 0.5f), 0.2f);
                Sfx.Play("pb_mask", 0.45f, UnityEngine.Random.Range(0.95f, 1.05f));
            }
        }

        private void Visual()
        {
            if (!BodyVisibility.Visible(player))
            {
                return;
            }
            fxTimer -= Time.deltaTime;
            if (fxTimer > 0f)
            {
                return;
            }
            float rad = Players.Radius(player);
            Vector2 chest = (Vector2)transform.position;
            // Sun damage gives dense smoke about every 0.1s with occasional sparks; otherwise a
            // faint blood glow appears about every 0.55s.
            if (SunHurts)
            {
                // The mask is a prison in the light: smoke boils off the skin, the eyes flicker.
                fxTimer = 0.1f;
                Fx.Drift(Visuals.GlowSprite, chest + new Vector2(UnityEngine.Random.Range(-rad, rad), rad * 0.4f),
                    new Vector2(UnityEngine.Random.Range(-0.5f, 0.5f), UnityEngine.Random.Range(2f, 3.4f)), rad * 0.9f,
                    PbColors.A(PbColors.Smoke, 0.45f), 0.7f, 0f, 12);
                if (UnityEngine.Random.value < 0.3f)
                {
                    Fx.Spark(chest + UnityEngine.Random.insideUnitCircle * rad, new Vector2(0f, 3f), 0.08f, PbColors.Sun, 0.3f, 17);
                }
            }
            else
            {
                fxTimer = 0.55f;
                Fx.Spawn(Visuals.GlowSprite, chest, 0f, rad * 2f, rad * 3.2f, PbColors.A(PbColors.Blood, 0.22f), 0.5f, 11);
            }
        }
    }
}
