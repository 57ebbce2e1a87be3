/*
 * A Harmony patch on HealthHandler.DoDamage saves the health before the call. Afterwards, if the
 * local player's own health fell by more than 0.5, it calls OnHurt on that character's
 * PbVeinsEffect. OnHurt picks a target, applies damage and, if the target is not blocking, applies
 * a burn through PbNet. It then draws the lash locally and relays it by RPC. The static Count lets
 * the prefix skip reading health when no effect exists. PbBladesEffect is a separate idle visual.
 */
using HarmonyLib;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.PhantomBlood
{
    // Boiling Blood Veins: whenever the carrier is hurt, a crimson lash snaps to the
    // attacker, or failing that to the nearest foe in range.
    //
    // Unless the foe blocks, the lash sets it burning, harder for each extra copy.
    public class PbVeinsEffect : Technique
    {
        // How many of this effect exist; the hurt hook skips the bookkeeping at zero.
        internal static int Count;
        internal float readyAt;

        protected override void Awake()
        {
            base.Awake();
            Count++;
        }

        private void OnDestroy()
        {
            // Floored at 0, so an extra destroy cannot drive the count negative.
            Count = Mathf.Max(0, Count - 1);
        }

        internal static void RearmAll()
        {
            // Searches the scene instead of keeping a list, and makes every instance ready at
            // once.
            foreach (PbVeinsEffect fx in Object.FindObjectsOfType<PbVeinsEffect>())
                fx.readyAt = 0f;
        }

        // Called by the damage hook when the carrier's health falls. Only the local
        // carrier reacts: damage that did not land on it draws no lash.
        internal void OnHurt(Player dealer)
        {
            // Also refused while on cooldown or while TimeStop reports the carrier frozen.
            if (!IsLocal || !Alive || Time.time < readyAt || TimeStop.IsFrozen(player))
                return;

            float range = Mathf.Max(1f, PbCfg.BvRange.Value);
            Vector2 mine = transform.position;

            Player target = null;
            // The dealer is chosen only if it is an enemy within range. Otherwise the nearest
            // enemy in range is chosen. With no one in range there is no lash and no cooldown is
            // spent.
            if (PbAim.IsEnemy(player, dealer) && ((Vector2)dealer.transform.position - mine).magnitude <= range)
                target = dealer;
            if (target == null)
                target = PbAim.Nearest(player, mine, range);
            if (target == null)
                return;

            // The cooldown, floored at 0.5 seconds, starts only once a target exists.
            readyAt = Time.time + Mathf.Max(0.5f, PbCfg.BvCooldown.Value);

            Vector2 dir = (Vector2)target.transform.position - mine;
            // Blocking is read before the damage is applied, so the burn decision uses the
            // target's state at the moment of the lash.
            bool blocked = PbAim.IsBlocking(target);
            PbAim.Damage(player, target, dir,
                Mathf.Max(0f, PbCfg.BvDamage.Value) * DamageScale(Gun));

            if (!blocked)
            {
                // The copy count is capped by BvMaxCopies, and burn = base + perCopy × (copies −
                // 1). For example, base 4, per copy 2 and 3 copies give 8.
                int copies = Cards.Copies.Capped<PbVeinsEffect>(player, PbCfg.BvMaxCopies.Value);
                float burn = Mathf.Max(0f, PbCfg.BvBurn.Value)
                           + Mathf.Max(0f, PbCfg.BvBurnPerCopy.Value) * (copies - 1);
                PbNet.Burn(target, player, burn, PbCfg.BvBurnSeconds.Value);
            }

            PbVeinsLash(player.playerID, target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(PbVeinsEffect), nameof(PbVeinsLash),
                    player.playerID, target.playerID);

            PbLog.Once("veins", $"Boiling Blood Veins: first lash at player {target.playerID}" +
                (blocked ? " (blocked)" : "") + ".");
        }

        [UnboundRPC]
        public static void PbVeinsLash(int playerID, int targetID)
        {
            Player owner = Players.ById(playerID);
            Player target = Players.ById(targetID);
            if (owner == null || target == null)
                return;

            Vector2 a = owner.transform.position;
            Vector2 b = target.transform.position;
            Vector2 delta = b - a;
            float length = delta.magnitude;
            // Players closer than 0.1 get no lash, since the axis could not be normalized.
            if (length < 0.1f)
                return;
            Vector2 axis = delta / length;
            Vector2 side = new Vector2(-axis.y, axis.x);

            // Three strands start 0.25 apart sideways, and the middle one bulges half as much.
            // Each strand is seven segments along a sine wave. The sin(uπ) envelope brings all
            // three together exactly at the target.
            int strands = 3;
            for (int s = 0; s < strands; s++)
            {
                Vector2 from = a + side * ((s - 1) * 0.25f);
                float bulge = Random.Range(0.35f, 0.75f) * (s == 1 ? 0.5f : 1f);
                float phase = Random.Range(0f, 6.28f);

                int joints = 7;
                for (int k = 1; k <= joints; k++)
                {
                    float u = k / (float)joints;
                    Vector2 to = Vector2.Lerp(a, b, u)
                               + side * (Mathf.Sin(u * Mathf.PI * 2f + phase) * bulge * Mathf.Sin(u * Mathf.PI));
                    Fx.Beam(from, to, 0.2f, PbColors.A(k % 2 == 0 ? PbColors.Blood : PbColors.BloodHot, 0.95f), 0.3f);
                    from = to;
                }
            }

            Fx.Star(b, 2.2f, PbColors.BloodHot, 0.22f);
            Fx.Sparks(b, -axis, 120f, 10, 5f, 12f, PbColors.BloodHot, 0.3f, 0.11f);

            // Six faint glows drift upward from around the target.
            for (int i = 0; i < 6; i++)
                Fx.Drift(Visuals.GlowSprite,
                    b + Random.insideUnitCircle * 0.6f,
                    new Vector2(Random.Range(-1.5f, 1.5f), Random.Range(2f, 4f)),
                    0.9f, PbColors.A(Color.white, 0.4f), scale: 0.6f, order: 17);
            Fx.Flash(a, 2f, PbColors.A(PbColors.Blood, 0.6f), 0.15f);
            Sfx.Play("pb_veins", 0.85f, Random.Range(0.95f, 1.06f));
        }
    }

    // Idle look: crimson flecks flicker around the carrier while its body is visible.
    public class PbBladesEffect : Technique
    {
        private float timer;

        private void Update()
        {
            // Runs only while the carrier is alive and its body is visible.
            if (!Alive || !BodyVisibility.Visible(player))
                return;

            timer -= Time.deltaTime;
            if (timer > 0f)
                return;
            // The next fleck comes after a random 0.35–0.7 seconds.
            timer = Random.Range(0.35f, 0.7f);

            float r = Players.Radius(player);
            // A fleck lands within ±1.1 radii horizontally and between −0.3 and +0.5 radii
            // vertically of the centre.
            Fx.Star((Vector2)transform.position
                    + new Vector2(Random.Range(-1f, 1f) * r * 1.1f, Random.Range(-0.3f, 0.5f) * r),
                r * 1.4f, PbColors.A(PbColors.Light, 0.9f), 0.2f);
        }
    }

    // Hooks the owner's health drops. Postfix: the hit has already landed, and the
    // change in health is what says it did.
    [HarmonyPatch(typeof(HealthHandler), nameof(HealthHandler.DoDamage))]
    internal static class PbHurtPatch
    {
        private static void Prefix(CharacterData ___data, out float __state)
        {
            // Stores the health in __state. It stores NaN instead when no effect exists or the
            // data is missing, and the postfix reads NaN as skip.
            __state = PbVeinsEffect.Count > 0 && ___data != null ? ___data.health : float.NaN;
        }

        private static void Postfix(CharacterData ___data, Player damagingPlayer, float __state)
        {
            // Health must drop by more than 0.5. For example, a fall from 100 to 99.6 is ignored
            // because 99.6 ≥ 99.5.
            if (float.IsNaN(__state) || ___data == null || ___data.health >= __state - 0.5f)
                return;

            try
            {
                // Only drops on the local player's own character lead to a lash.
                if (!Players.IsLocal(___data))
                    return;
                PbVeinsEffect fx = ___data.GetComponent<PbVeinsEffect>();
                if (fx != null)
                    fx.OnHurt(damagingPlayer);
            }
            catch (System.Exception ex)
            {
                // The error is logged once and swallowed, so it never reaches the code that called
                // DoDamage.
                PbLog.WarnOnce("hurt", "Boiling Blood Veins hook: " + ex.Message);
            }
        }
    }
}
