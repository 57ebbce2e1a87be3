using System.Collections.Generic;
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.Bizarre
{
    /// <summary>
    /// Zero Gravity: a Jumpin' Jack Flash hit takes the hit player's gravity away for a moment and gives them a small upward push,
    /// with a cooldown per target.
    /// </summary>
    public class BzJumpinJackFlash : MonoBehaviour
    {
        internal static readonly List<BzJumpinJackFlash> All = new List<BzJumpinJackFlash>();

        readonly Dictionary<int, float> readyAt = new Dictionary<int, float>();
        Player player;

        void Awake() { player = GetComponent<Player>(); All.Add(this); BzLive.Add(); }
        void OnDestroy()
        {
            All.Remove(this); BzLive.Remove();
            // Zero-gravity effects this player applied are cleared when the power is removed.
            if (player != null) BzMove.ClearFrom(player.playerID);
        }
        internal static void ResetAll() { foreach (var j in All) if (j != null) j.readyAt.Clear(); }

        internal void OnHit(Player owner, Player target)
        {
            if (TimeStop.IsFrozen(owner)) return;
            // A target not yet in the map reads as zero, so a first hit is never blocked.
            float ready; readyAt.TryGetValue(target.playerID, out ready);
            if (Time.time < ready) return;
            float sec = Mathf.Clamp(BzCfg.JjSeconds.Value, 0.2f, 3f);
            // The next zero-gravity hit on this target is possible only after the effect plus the
            // cooldown; with 1 s and 2 s, that is 3 s after this hit.
            readyAt[target.playerID] = Time.time + sec + Mathf.Clamp(BzCfg.JjCooldown.Value, 0.5f, 7f);
            BzStatusNet.ZeroG(owner, target, sec, Mathf.Clamp(BzCfg.JjLift.Value, 0f, 12f));
            BzNet.Launch(target, Vector2.up * 4f, 0.2f, false);
            BzLog.Once("jj_hit", $"Jumpin' Jack Flash: first zero-gravity hit ({sec:0.0}s).");
        }
    }

    /// <summary>A thin spark trail for a weightless player (visual only).</summary>
    public class BzWeightlessTrail : MonoBehaviour
    {
        float timer;
        void Update()
        {
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            timer = 0.06f;
            Fx.Spark((Vector2)transform.position + UnityEngine.Random.insideUnitCircle * 0.15f, UnityEngine.Random.insideUnitCircle * 0.6f,
                0.08f, BzColors.A(UnityEngine.Random.value < 0.5f ? BzColors.Space : Color.white, 0.75f), 0.4f, 15);
        }
    }
}
