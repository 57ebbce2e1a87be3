/*
 * Keeps a player visibly burning until a deadline on the cutscene clock. Mark finds or adds one
 * PbBurning per player, pushes its deadline forward and flashes once. Update then spawns one
 * effect every 0.07 s until the deadline passes or the player is gone, and then switches the
 * component off. ClearAll zeroes every deadline so that each component disables itself on its next
 * Update.
 */
using UnityEngine;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.PhantomBlood
{
    /// <summary>
    /// A burning player keeps visibly burning for the burn: soft glow wisps for Hamon Breathing, scarlet
    /// sparks for Hamon Overdrive. Driven by an until-timestamp and self-disabling - rest state adds nothing.
    /// </summary>
    public class PbBurning : MonoBehaviour
    {
        private Player player;
        private float until;
        private float timer;
        private bool scarlet;

        internal static void Mark(Player p, float seconds, bool scarlet)
        {
            // One component per player is reused by every later burn on that player.
            PbBurning burning = p.GetComponent<PbBurning>() ?? p.gameObject.AddComponent<PbBurning>();
            burning.player = p;
            // A deadline only moves later. With until 5, Now 4 and seconds 0.5, the new value is
            // 4.5, so 5 is kept. The colour flag below always takes the latest call's value.
            burning.until = Mathf.Max(burning.until, Cutscene.Cine.Now + seconds);
            burning.scarlet = scarlet;
            burning.enabled = true;
            // The deadline is still set for a hidden player; only the opening flash is skipped.
            if (!BodyVisibility.Visible(p)) return;
            Fx.Flash(p.transform.position, Players.Radius(p) * 3f, PbColors.A(scarlet ? PbColors.Scarlet : PbColors.BloodHot, 0.7f), 0.15f);
        }

        internal static void ClearAll()
        {
            foreach (PbBurning burning in FindObjectsOfType<PbBurning>()) burning.until = 0f;
        }

        private void Update()
        {
            // Disabling stops Update from running, so an idle component costs nothing until Mark
            // enables it again.
            if (player == null || Cutscene.Cine.Now >= until) { enabled = false; return; }
            timer -= Time.deltaTime;
            if (timer > 0f || !BodyVisibility.Visible(player)) return;
            // Visible emission is paced at one effect every 0.07 s. While the body is hidden, the
            // timer stays at or below zero.
            timer = 0.07f;
            float r = Players.Radius(player);
            Vector2 at = (Vector2)player.transform.position + UnityEngine.Random.insideUnitCircle * r * 0.8f;
            if (scarlet)
                Fx.Spark(at, new Vector2(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(3f, 6f)), 0.16f,
                    UnityEngine.Random.value < 0.5f ? PbColors.Scarlet : PbColors.Sun, 0.35f, 18);
            else
                Fx.Drift(Visuals.GlowSprite, at, new Vector2(UnityEngine.Random.Range(-0.6f, 0.6f), UnityEngine.Random.Range(1.5f, 2.6f)),
                    r * 0.5f, PbColors.A(Color.white, 0.4f), 0.5f, 0f, 17);
        }
    }
}
