/*
 * Counts zips per owner–target pair on the owner's client and, once the count reaches the
 * configured cap, unzips the target: true damage, a launch, and unzip visuals sent to every
 * client. Bullet hits enter through OnBulletHit, and Ari Ari Ari calls AddZip directly as a combo.
 * Below the cap, GwZipMarkRpc shows the running count on every client.
 */
using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.GoldenWind
{
    // Zipper (passive): bullets that touch an enemy zip a tab. After the window
    // runs out, the marks reset. At the cap: UNZIPPED — that marked enemy parts
    // into two halves clear of each other, true damage + launch. With A-Ra-Ra
    // taken, the burst and the launch multiply.
    public class GwArrivederci : MonoBehaviour
    {
        private sealed class Zips
        {
            public int Count;
            public float Last;
        }

        /// <summary>
        /// Keyed by owner × 1000 + target; owner 2 hitting target 5 uses key 2005.
        /// </summary>
        private static readonly Dictionary<long, Zips> State = new Dictionary<long, Zips>();

        internal static void OnBulletHit(Player owner, Player target)
        {
            if (owner.GetComponent<GwArrivederci>() == null) return;
            if (TimeStop.IsFrozen(owner)) return;
            AddZip(owner, target, false);
        }

        // Ability layers (Ari Ari Ari) add zips too.
        internal static void AddZip(Player owner, Player target, bool fromCombo)
        {
            if (owner == null || target == null || owner.data == null || !Players.IsLocal(owner.data)
                || target.data == null || target.data.dead) return;
            // Combo zips skip this check, so Ari Ari Ari adds zips even without GwArrivederci.
            if (!fromCombo && owner.GetComponent<GwArrivederci>() == null) return;

            var key = owner.playerID * 1000L + target.playerID;
            float now = Cine.Now;
            // A pair quiet for longer than the window starts over; with a 2 s window and the last
            // zip 2.5 s ago, this hit counts as 1.
            if (!State.TryGetValue(key, out var z) || now - z.Last > Mathf.Max(0.5f, GwCfg.ArWindow.Value))
            {
                z = new Zips();
                State[key] = z;
            }
            z.Count++;
            z.Last = now;

            int need = Mathf.Clamp(GwCfg.ArZips.Value, 1, 10);
            if (z.Count >= need)
            {
                // The count resets before unzipping, so the next hit starts a fresh chain. No mark
                // update is sent, because GwUnzipRpc clears the marks.
                z.Count = 0;
                Unzip(owner, target);
            }
            else
            {
                GwZipMarkRpc(target.playerID, z.Count, need);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(GwArrivederci), nameof(GwZipMarkRpc),
                        target.playerID, z.Count, need);
            }
        }

        private static void Unzip(Player owner, Player target)
        {
            bool combo = owner.GetComponent<GwAriAri>() != null;
            // With ArDamage 40, scale 1 and AaBurstBonus 0.5, an owner who has GwAriAri deals 60.
            float dmg = Mathf.Max(0f, GwCfg.ArDamage.Value) * GwOwn.Scale(owner)
                        * (combo ? 1f + Mathf.Max(0f, GwCfg.AaBurstBonus.Value) : 1f);

            Vector2 dir = (Vector2)target.transform.position - (Vector2)owner.transform.position;
            if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
            dir.Normalize();

            // Fatal zip: true damage.
            GwNet.TrueDamage(owner, target, dir, dmg);
            GwUnzipRpc(target.playerID, dir.x, dir.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(GwArrivederci), nameof(GwUnzipRpc), target.playerID, dir.x, dir.y);

            float launch = Mathf.Max(0f, GwCfg.ArLaunch.Value) * (combo ? 1.3f : 1f);
            // The push is tilted upward by 0.4 before normalizing, so the target is thrown up and
            // away from the owner.
            if (launch > 0f) GwNet.Launch(target, (dir + Vector2.up * 0.4f).normalized * launch, 0.45f);

            GwLog.Once("arrivederci", "Arrivederci: player " + target.playerID + " came apart for " +
                                      dmg.ToString("0") + " (combo " + combo + ").");
        }

        internal static void ClearAll() { State.Clear(); }

        [UnboundRPC]
        public static void GwZipMarkRpc(int targetID, int count, int need)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null || target.data.dead) return;
            GwZipMarks.Set(target, count, need);
            Fx.Flash(target.transform.position, 1f, GwColors.A(GwColors.Zipper, 0.7f), 0.12f);
            Sfx.Play("gw_zip", 0.3f, 1.35f + 0.1f * count);
        }

        [UnboundRPC]
        public static void GwUnzipRpc(int targetID, float dx, float dy)
        {
            Player target = Players.ById(targetID);
            if (target == null || target.data == null) return;
            // Clears the marks on every client, since no mark update follows an unzip.
            GwZipMarks.Clear(target);
            try { GwUnzipFx.Spawn(target.transform.position, new Vector2(dx, dy)); }
            catch (Exception ex) { GwLog.Warn("Unzip fx", ex); }
            Sfx.Play("gw_unzip", 0.9f, UnityEngine.Random.Range(0.95f, 1.05f));
        }
    }
}
