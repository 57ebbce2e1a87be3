/*
 * Two block techniques cast the same ice wave. Gently Weeps passes no freeze time, so foes inside
 * are chilled; Absolute Zero passes one, so they are frozen through GfWhiteAlbum.TryFreeze. Gently
 * Weeps stands aside when its bearer also has Absolute Zero. GfIceWave.Cast counts enemy bullets
 * in range, runs GfIceWaveRpc locally and on other clients to erase them and draw the wave,
 * applies the status, then fires up to the shard cap back at the nearest foe. Each technique keeps
 * its own cooldown, which RearmAll clears.
 */
using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;

namespace StandverseCards.Sections.GoldenWindFoes
{
    // Blocking sends out a chilling ice wave; a bearer who also holds Absolute Zero casts that instead.
    public class GfGentlyWeeps : BlockTechnique
    {
        internal static readonly List<GfGentlyWeeps> All = new List<GfGentlyWeeps>();
        /// <summary>
        /// Time from which the next wave may be cast; 0 means ready.
        /// </summary>
        private float readyAt;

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
        }

        internal static void RearmAll()
        {
            foreach (GfGentlyWeeps g in All)
            {
                if (g != null) g.readyAt = 0f;
            }
        }

        protected override void OnBlock()
        {
            // Only the local, living owner who is not time-stopped casts, and only outside the
            // cooldown.
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            // Returning before readyAt is set leaves this cooldown untouched, since Absolute
            // Zero's block casts the wave instead.
            if (GetComponent<GfAbsoluteZero>() != null) return;
            readyAt = Cine.Now + Mathf.Clamp(GfCfg.GwCooldown.Value, 1f, 7f);
            int copies = StandverseCards.Cards.Copies.Capped<GfGentlyWeeps>(player, Mathf.Max(1, GfCfg.GwMaxCopies.Value));
            // Example: a base radius of 4 and 1 per extra copy with 3 copies gives 6, clamped to
            // 1..15.
            float radius = Mathf.Clamp(GfCfg.GwRadius.Value + GfCfg.GwRadiusPerCopy.Value * (copies - 1), 1f, 15f);
            // A freeze time of 0 makes the wave chill instead of freeze.
            GfIceWave.Cast(player, radius, Mathf.Clamp(GfCfg.GwMaxShards.Value, 0, 16), 0f);
            GfLog.Once("gw_block", string.Format("Gently Weeps: first air freeze (radius {0:0.0}).", radius));
        }
    }

    // Blocking sends out an ice wave that freezes the foes inside it.
    public class GfAbsoluteZero : BlockTechnique
    {
        internal static readonly List<GfAbsoluteZero> All = new List<GfAbsoluteZero>();
        private float readyAt;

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
        }

        internal static void RearmAll()
        {
            foreach (GfAbsoluteZero z in All)
            {
                if (z != null) z.readyAt = 0f;
            }
        }

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt || TimeStop.IsFrozen(player)) return;
            readyAt = Cine.Now + Mathf.Clamp(GfCfg.AzCooldown.Value, 1f, 7f);
            float radius = Mathf.Clamp(GfCfg.AzRadius.Value, 1f, 18f);
            // A positive freeze time, clamped to 0.1..2 seconds, makes the wave freeze.
            GfIceWave.Cast(player, radius, Mathf.Clamp(GfCfg.AzMaxShards.Value, 0, 16), Mathf.Clamp(GfCfg.AzFreezeSeconds.Value, 0.1f, 2f));
            GfLog.Once("az_block", string.Format("Absolute Zero: first freezing wave (radius {0:0.0}).", radius));
        }
    }

    public static class GfIceWave
    {
        // Cast by both GentlyWeeps and AbsoluteZero: erases enemy bullets in the area, returns
        // them as ice shards aimed at the nearest foe, up to a cap, and chills or freezes the
        // foes inside.
        internal static void Cast(Player owner, float radius, int maxShards, float freezeSeconds)
        {
            // Enemy bullets are counted before the RPC erases them, since the shard count comes
            // from this number.
            Vector2 origin = owner.transform.position;
            int count = 0;
            foreach (Bullets.Entry e in Bullets.AllNoCopy())
            {
                if (e.Go == null || !Bullets.IsEnemyOf(e, owner)) continue;
                if (Vector2.Distance(e.Go.transform.position, origin) <= radius) count++;
            }
            // Run locally first, then sent to the others, so each client erases and draws once.
            GfIceWaveRpc(owner.playerID, origin.x, origin.y, radius, freezeSeconds > 0f);
            if (Players.Networked)
                UnboundLib.NetworkingManager.RPC_Others(typeof(GfIceWave), "GfIceWaveRpc", owner.playerID,
                    origin.x, origin.y, radius, freezeSeconds > 0f);

            // Status lands on every foe inside the area; a foe that is blocking gets nothing.
            foreach (Player foe in GfAim.Enemies(owner))
            {
                // The foe's own radius is added, so a body that only touches the edge still
                // counts.
                if (Vector2.Distance(foe.transform.position, origin) > radius +
                        StandverseCards.Util.Players.Radius(foe)) continue;
                if (GfNet.Blocking(foe)) continue;
                // TryFreeze refuses a foe whose last freeze still runs; Chill adds one to the
                // count.
                if (freezeSeconds > 0f) GfWhiteAlbum.TryFreeze(owner, foe, freezeSeconds);
                else GfWhiteAlbum.Chill(owner, foe);
            }

            // Example: 7 bullets caught with a cap of 5 give 5 shards; a cap of 0 turns shards
            // off.
            int shards = Mathf.Min(count, maxShards);
            if (shards <= 0) return;
            Player target = GfAim.Nearest(owner, origin, 35f, false);
            // With no foe found, the shards go straight up.
            Vector2 dir = target != null ? (Vector2)target.transform.position - origin : Vector2.up;
            // Shard damage scales with the dealer's damage.
            float dmg = Mathf.Max(0f, GfCfg.GwShardDamage.Value) * GfNet.Scale(owner);
            // The spread widens by 14 degrees per shard up to 90: 4 shards fan over 56 degrees,
            // and 7 or more over 90.
            GfOrb.Volley(owner, GfOrbKind.Ice, GfAim.SpiritOrigin(owner), dir, shards,
                Mathf.Min(90f, 14f * shards), Mathf.Max(5f, GfCfg.GwShardSpeed.Value), dmg, target, 5);
            GfLog.Once("gw_shards", string.Format("White Album threw frozen bullets back as ice shards for the first time ({0}).", shards));
        }

        [UnboundLib.Networking.UnboundRPC]
        public static void GfIceWaveRpc(int ownerID, float x, float y, float radius, bool big)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            Vector2 o = new Vector2(x, y);
            // The radius is clamped on arrival, so a remote value stays within 0.5..20.
            float r = Mathf.Clamp(radius, 0.5f, 20f);
            try { Bullets.EraseInCapsule(o, o, r, owner, GfColors.Ice); }
            catch (System.Exception ex) { GfLog.Warn("wave_erase", "Ice wave bullet erase: " + ex.Message); }
            // big marks a freezing wave, which gets longer rings, a brighter flash, more dust, a
            // shake and the freeze sound.
            Fx.Ring(o, 0.6f, r * 2f, GfColors.A(GfColors.Ice, 0.95f), big ? 0.45f : 0.35f);
            Fx.Ring(o, 0.3f, r * 1.6f, GfColors.A(Color.white, 0.7f), 0.3f);
            Fx.Flash(o, r * 1.2f, GfColors.A(GfColors.Ice, big ? 0.4f : 0.28f), 0.25f);
            // Diamond dust riding outward across the whole ring
            int count = big ? 26 : 16;
            for (int i = 0; i < count; i++)
            {
                // Dust is spaced evenly around the circle; 16 particles lie 22.5 degrees apart.
                float a = i * Mathf.PI * 2f / count;
                Vector2 d = new Vector2(Mathf.Cos(a), Mathf.Sin(a));
                Fx.Drift(GfSprites.IceShard, o + d * r * Random.Range(0.4f, 0.95f),
                    d * Random.Range(1F, 4F), Random.Range(0.3f, 0.6f), Color.white, 0.45f,
                    Random.Range(-200f, 200f), 17);
            }
            // Without a cast animation the spirit flashes instead.
            if (!StandSpirit.Play(owner, "gently_weeps", big ? 1f : 0.8f))
            {
                StandSpirit s = StandSpirit.Of(owner);
                if (s != null) s.Flash(1f);
            }
            if (big) Fx.Shake(Vector2.up * 0.7f);
            Sfx.Play(big ? "gf_freeze" : "gf_chill", 1f, big ? 0.85f : 1f);
        }
    }
}
