using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Cutscene;
using StandverseCards.Sections.PhantomBlood;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.BattleTendency
{
    /// <summary>
    /// Boiling Blood Veins (bt_veins): when the bearer is hurt, they lash back with one
    /// blood beam. On the owner's machine it fires at the dealer if that enemy is within
    /// BvRange, else at the nearest enemy in BvRange, with cooldown BvCooldown.
    /// </summary>
    public class BtVeinsEffect : Technique
    {
        /// <summary>
        /// The live-instance count lets the damage hook skip its health snapshot when no Veins
        /// exists anywhere.
        /// </summary>
        internal static int Count;
        internal float readyAt;

        protected override void Awake()
        {
            base.Awake();
            Count++;
        }

        /// <summary>
        /// Clamped at zero so an unmatched destroy cannot push the count negative.
        /// </summary>
        private void OnDestroy() => Count = Mathf.Max(0, Count - 1);

        /// <summary>Re-arms every Veins bearer.</summary>
        internal static void RearmAll()
        {
            foreach (var v in FindObjectsOfType<BtVeinsEffect>()) v.readyAt = 0f;
        }

        internal void OnHurt(Player dealer)
        {
            // Only the bearer's own machine reacts, and not while dead, on cooldown or frozen in
            // stopped time.
            if (!IsLocal || !Alive || Cine.Now < readyAt || Core.TimeStop.IsFrozen(player)) return;
            var range = Mathf.Max(1f, BtCfg.BvRange.Value);
            var center = (Vector2)transform.position;
            Player target = null;
            // The attacker is preferred only when it is an enemy inside range; self-damage or a
            // distant attacker falls back to the nearest enemy in range.
            if (PbAim.IsEnemy(player, dealer) && ((Vector2)dealer.transform.position - center).magnitude <= range)
                target = dealer;
            else
                target = PbAim.Nearest(player, center, range);
            if (target == null) return;

            // Cooldown starts only once a target is found and is at least 0.5 s, so a hurt with no
            // target in range does not spend it.
            readyAt = Cine.Now + Mathf.Max(0.5f, BtCfg.BvCooldown.Value);
            var dir = (Vector2)target.transform.position - center;
            // Block state is read before the damage call, so burn is decided by whether the target
            // blocked this hit.
            var blocked = PbAim.IsBlocking(target);
            PbAim.Damage(player, target, dir, Mathf.Max(0f, BtCfg.BvDamage.Value) * DamageScale(Gun));
            if (!blocked)
            {
                // burn the target; +BvBurnPerCopy per extra Veins copy, capped at BvMaxCopies
                var copies = Copies.Capped<BtVeinsEffect>(player, BtCfg.BvMaxCopies.Value);
                // With BvBurn 2, BvBurnPerCopy 1 and three copies (under the cap), burn is (2 + 1
                // × 2) × DamageScale; a single copy adds nothing extra.
                var burnDamage = (Mathf.Max(0f, BtCfg.BvBurn.Value) +
                                  Mathf.Max(0f, BtCfg.BvBurnPerCopy.Value) * (copies - 1)) * DamageScale(Gun);
                PbNet.Burn(target, player, burnDamage, BtCfg.BvBurnSeconds.Value, false);
            }
            // The visual runs locally and is sent only to the other clients, so each machine draws
            // it once.
            BtVeinsLash(player.playerID, target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(BtVeinsEffect), nameof(BtVeinsLash), player.playerID, target.playerID);
            PbLog.Once("veins", string.Format("Boiling Blood Veins: first lash at player {0}{1}.",
                target.playerID, blocked ? " (blocked)" : ""));
        }

        /// <summary>Everyone: a thick bundled strand between the two captains, lingering sparks.</summary>
        [UnboundRPC]
        public static void BtVeinsLash(int playerID, int targetID)
        {
            var owner = Players.ById(playerID);
            var target = Players.ById(targetID);
            if (owner == null || target == null) return;
            var a = (Vector2)owner.transform.position;
            var b = (Vector2)target.transform.position;
            var span = b - a;
            var len = span.magnitude;
            // Coincident players give no usable direction, so nothing is drawn.
            if (len < 0.1f) return;
            var unit = span / len;
            // three overlapping jagged strands, slightly offset lateral
            var offset = new Vector2(-unit.y, unit.x);
            for (var s = 0; s < 3; s++)
            {
                var from = a + offset * ((s - 1) * 0.25f);
                // The middle strand wanders half as far, keeping the bundle tight around its
                // centre line.
                var wander = Random.Range(0.35f, 0.75f) * (s == 1 ? 0.5f : 1f);
                var phase = Random.Range(0f, 6.28f);
                const int segments = 7;
                for (var i = 1; i <= segments; i++)
                {
                    var t = i / (float)segments;
                    var to = Vector2.Lerp(a, b, t) +
                        offset * Mathf.Sin(t * Mathf.PI * 2f + phase) * wander * Mathf.Sin(t * Mathf.PI);
                    Core.Fx.Beam(from, to, 0.2f,
                        PbColors.A(i % 2 == 0 ? PbColors.Blood : PbColors.BloodHot, 0.95f), 0.3f);
                    from = to;
                }
            }
            Core.Fx.Star(b, 2.2f, PbColors.BloodHot, 0.22f);
            Core.Fx.Sparks(b, -unit, 120f, 10, 5f, 12f, PbColors.BloodHot, 0.3f, 0.11f);
            // lingering blood sparks drifting and fading at the contact point
            for (var i = 0; i < 6; i++)
                Core.Fx.Drift(Visuals.GlowSprite, b + Random.insideUnitCircle * 0.6f,
                    new Vector2(Random.Range(-1.5f, 1.5f), Random.Range(2f, 4f)), 0.9f,
                    PbColors.A(Color.white, 0.4f), 0.6f, 0f, 17);
            Core.Fx.Flash(a, 2f, PbColors.A(PbColors.Blood, 0.6f), 0.15f);
            Sfx.Play("bt_veins", 0.85f, Random.Range(0.95f, 1.06f));
        }
    }

    /// <summary>Blades visuals: light glints flicker around the bearer while the body is visible.</summary>
    public class BtBladesEffect : Technique
    {
        private float timer;

        private void Update()
        {
            if (!Alive || !Core.BodyVisibility.Visible(player)) return;
            timer -= Time.deltaTime;
            if (timer > 0f) return;
            timer = Random.Range(0.35f, 0.7f);
            var r = Players.Radius(player);
            Core.Fx.Star((Vector2)transform.position + new Vector2(Random.Range(-1f, 1f) * r * 1.1f,
                Random.Range(-0.3f, 0.5f) * r), r * 1.4f, PbColors.A(PbColors.Light, 0.9f), 0.2f);
        }
    }

    /// <summary>
    /// Hook for Boiling Blood Veins: the private HealthHandler.DoDamage prefix snapshots
    /// health and the postfix calls the damaged character's Veins component if health dropped.
    /// </summary>
    [HarmonyLib.HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    internal static class BtHurtPatch
    {
        private static void Prefix(CharacterData ___data, out float __state)
        {
            // NaN marks "no snapshot", for when no Veins exists or the data is null.
            __state = BtVeinsEffect.Count > 0 && ___data != null ? ___data.health : float.NaN;
        }

        private static void Postfix(CharacterData ___data, Player damagingPlayer, float __state)
        {
            // Only a real health drop, more than 0.5, counts as a hurt; healing, zero damage and
            // tiny changes are ignored.
            if (float.IsNaN(__state) || ___data == null || ___data.health >= __state - 0.5f) return;
            try
            {
                // The bearer's own machine alone triggers the lash, which matches the IsLocal
                // check in OnHurt.
                if (!Players.IsLocal(___data)) return;
                var veins = ___data.GetComponent<BtVeinsEffect>();
                if (veins != null) veins.OnHurt(damagingPlayer);
            }
            catch (System.Exception e)
            {
                PbLog.WarnOnce("hurt", "Boiling Blood Veins hook: " + e.Message);
            }
        }
    }
}
