/*
 * Tracks, for each owner, how many magnetize stacks it holds on each foe and until when, and turns
 * a hit on a fully charged foe into a pull toward the owner. OnHit runs on the hitting client: it
 * works out the next stack count and duration, applies them locally through BzBaMagnetRpc, and
 * sends the same call to the other clients when networked, so every client writes the same charge.
 * Charges expire lazily, because StacksOn drops an entry the first time it is read after its end
 * time. Strongest ranks foes by those counts, and ResetAll empties every owner's table through the
 * shared static list.
 */
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Bizarre
{
    // ============================================================
    // BASTET
    // ============================================================

    /// <summary>
    /// On the owner: counts the magnetize stacks it has put on each foe.
    /// </summary>
    public class BzBastet : MonoBehaviour
    {
        /// <summary>
        /// Registry of live instances: Awake adds to it, OnDestroy removes from it, and ResetAll
        /// walks it.
        /// </summary>
        internal static readonly List<BzBastet> All = new List<BzBastet>();
        /// <summary>
        /// Keyed by the target's playerID and held per owner, so two owners charge the same foe
        /// independently.
        /// </summary>
        private readonly Dictionary<int, Charge> charges = new Dictionary<int, Charge>();

        private Player player;

        private void Awake()
        {
            player = GetComponent<Player>();
            All.Add(this);
            BzLive.Add();
        }

        private void OnDestroy()
        {
            All.Remove(this);
            BzLive.Remove();
        }

        /// <summary>
        /// Clears every charge on every owner.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (BzBastet b in All)
            {
                if (b != null)
                {
                    b.charges.Clear();
                }
            }
        }

        internal int StacksOn(Player t)
        {
            Charge c;
            if (t == null || !charges.TryGetValue(t.playerID, out c))
            {
                return 0;
            }
            // A charge that has expired is removed here, on read, and reports zero stacks.
            if (Time.time >= c.Until)
            {
                charges.Remove(t.playerID);
                return 0;
            }
            return c.Stacks;
        }

        /// <summary>The most-loaded foe within <paramref name="range"/>, the nearest on a tie.</summary>
        internal Player Strongest(Vector2 from, float range, out int stacks)
        {
            stacks = 0;
            Player best = null;
            // Starting at range squared lets the first in-range foe with stacks always win,
            // because any s > 0 beats the initial 0.
            float bestDist = range * range;
            foreach (Player t in BzAim.Enemies(player))
            {
                int s = StacksOn(t);
                if (s <= 0)
                {
                    continue;
                }
                // Squared distances avoid a square root, so range is squared to match.
                float d = ((Vector2)t.transform.position - from).sqrMagnitude;
                if (d > range * range)
                {
                    continue;
                }
                // Example: A has 3 stacks at distance 4 and B has 3 at distance 2, so B wins the
                // tie; C with 4 stacks at distance 9 and range 10 beats both.
                if (s > stacks || (s == stacks && d < bestDist))
                {
                    best = t;
                    stacks = s;
                    bestDist = d;
                }
            }
            return best;
        }

        internal void OnHit(Player owner, Player target)
        {
            if (TimeStop.IsFrozen(owner))
            {
                // a frozen second lands nothing, stacks included
                return;
            }
            // The clamp matches the 1–6 clamp in the RPC. With config 8 and 6 stacks already, next
            // = min(6, 7) = 6.
            int max = Mathf.Clamp(BzCfg.BaMaxStacks.Value, 1, 6);
            int now = StacksOn(target);
            int next = Mathf.Min(max, now + 1);
            float seconds = Mathf.Clamp(BzCfg.BaSeconds.Value, 0.5f, 6f);

            // Applied locally first; RPC_Others goes only to the other clients, so the sender does
            // not apply it twice.
            BzBaMagnetRpc(owner.playerID, target.playerID, next, seconds);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(BzBastet), nameof(BzBaMagnetRpc),
                    owner.playerID, target.playerID, next, seconds);
            }

            // Tests the count before this hit. With max 3, hits one to three build the charge and
            // the fourth hit snaps the foe.
            if (now >= max)
            {
                // already fully charged: the foe snaps toward the owner
                Vector2 dir = (Vector2)owner.transform.position - (Vector2)target.transform.position;
                float pull = Mathf.Clamp(BzCfg.BaPull.Value, 0f, 25f);
                // There is no pull when it is configured to zero or when the foe is within one
                // unit of the owner.
                if (pull > 0f && dir.sqrMagnitude > 1f)
                {
                    BzNet.Launch(target, dir.normalized * pull, 0.20f, false, false);
                }
                BzLog.Once("ba_snap", "Bastet: a fully magnetized foe snapped toward its user for the first time.");
            }
            BzLog.Once("ba_hit", string.Format("Bastet magnetized a foe for the first time ({0} stack(s)).", next));
        }

        /// <summary>
        /// Sets the stacks on the target and shows them, on every client.
        /// </summary>
        [UnboundRPC]
        public static void BzBaMagnetRpc(int ownerID, int targetID, int stacks, float seconds)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            BzBastet bastet = owner != null ? owner.GetComponent<BzBastet>() : null;
            if (bastet == null || target == null)
            {
                return;
            }
            // Overwrites rather than adds, so the count the sender computed is what every client
            // stores, and the timer restarts.
            bastet.charges[targetID] = new Charge
            {
                Stacks = Mathf.Clamp(stacks, 1, 6),
                Until = Time.time + Mathf.Clamp(seconds, 0.2f, 8f)
            };
            BzMagnetFx.Show(target, Mathf.Clamp(stacks, 1, 6), Mathf.Clamp(seconds, 0.2f, 8f));
            // Pitch rises 0.1 per stack, from 1.0 at one stack to 1.5 at six.
            Sfx.Play("bz_magnet", 0.6f, 0.9f + 0.1f * stacks, 0f);
        }

        private sealed class Charge
        {
            public int Stacks;
            public float Until;
        }
    }
}
