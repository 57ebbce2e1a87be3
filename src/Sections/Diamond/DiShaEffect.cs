/*
 * Tracks timed bomb marks on players and runs Sheer Heart Attack's automatic tank launches.
 * DiBombMark lives on a player's object, registers itself in a static list so marks can be cleared
 * by owner, by target or all at once, and draws a pulsing icon and halo until its time runs out or
 * the player dies. DiShaEffect polls on the local client and fires one tank missile at a time once
 * its cooldown has passed and a target is in range.
 */
namespace StandverseCards.Sections.Diamond
{
    using System; using System.Collections; using System.Collections.Generic; using System.Linq; using BepInEx; using UnboundLib; using UnboundLib.Cards; using UnboundLib.GameModes; using UnityEngine; using UnityEngine.UI; using TMPro; using HarmonyLib; using System.Reflection; using StandverseCards.Core; using StandverseCards.Util; using StandverseCards.Cutscene;
    public class DiBombMark : MonoBehaviour
    {
        /// <summary>
        /// All holds every living mark so the static Clear methods can find them; ownerId
        /// identifies who placed the mark, and start and until bound its lifetime.
        /// </summary>
        private static readonly List<DiBombMark> All = new List<DiBombMark>(); private int ownerId; private float until; private float start; private Player player; private SpriteRenderer icon, halo;
        internal void Init(int owner, float seconds) { ownerId = owner; start = Cine.Now; until = Cine.Now + seconds; }
        /// <summary>
        /// Loops over a snapshot because OnDestroy removes entries from All.
        /// </summary>
        internal static void ClearOwner(int owner) { foreach (var m in All.ToArray()) if (m != null && m.ownerId == owner) Destroy(m); }
        internal static void ClearOn(Player target, int owner) { foreach (var m in All.ToArray()) if (m != null && m.ownerId == owner && m.player == target) Destroy(m); }
        internal static void ClearAll() { foreach (var m in All.ToArray()) if (m != null) Destroy(m); All.Clear(); }
        /// <summary>
        /// The mark must sit on a Player's object; without one, player stays null and the first
        /// Update destroys the mark.
        /// </summary>
        private void Awake() { player = GetComponent<Player>(); All.Add(this); }
        private void Update()
        {
            if (player == null || Cine.Now >= until || player.data == null || player.data.dead) { Destroy(this); return; }
            // Sprites are created lazily on the first live frame.
            if (icon == null) { halo = Fx.MakeSprite("SV_DiBombHalo", Fx.RingSprite, DiColors.A(DiColors.Lilac, 0.6f), 17, null); icon = Fx.MakeSprite("SV_DiBombIcon", Fx.Sprite("di_bomb", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 18, null); }
            bool vis = BodyVisibility.Visible(player);
            icon.enabled = halo.enabled = vis; if (!vis) return;
            // The pulse speeds up in the last two seconds: rate 4 gives a sine period of 0.5 s,
            // rate 9 about 0.22 s; p then swings between 0 and 1.
            float remain = until - Cine.Now; float rate = remain < 2f ? 9f : 4f;
            float p = 0.5f + 0.5f * Mathf.Sin((Cine.Now - start) * rate * Mathf.PI);
            Vector2 at = player.transform.position;
            float radius = Players.Radius(player);
            // With p in 0..1, the icon scale runs from 0.75 to 0.87 and floats 0.65 units above
            // the body's edge.
            icon.transform.position = new Vector3(at.x, at.y + radius + 0.65f, 0f); icon.transform.localScale = Vector3.one * (0.75f + 0.12f * p);
            halo.transform.position = new Vector3(at.x, at.y, 0f); halo.transform.localScale = Vector3.one * radius * (2.4f + 0.4f * p);
            halo.color = DiColors.A(DiColors.Lilac, 0.25f + 0.4f * p);
        }
        private void OnDisable() { if (icon != null) icon.enabled = false; if (halo != null) halo.enabled = false; }
        private void OnDestroy() { All.Remove(this); if (icon != null) Destroy(icon.gameObject); if (halo != null) Destroy(halo.gameObject); }
    }
    /// <summary>Sheer Heart Attack: launches a tank at the nearest target in range whenever none is out and the cooldown has passed.</summary>
    public class DiShaEffect : Technique
    {
        private float readyAt;
        /// <summary>
        /// Delays every instance's next launch by one second.
        /// </summary>
        internal static void RearmAll() { foreach (var s in FindObjectsOfType<DiShaEffect>()) s.readyAt = Cine.Now + 1f; }
        private void Update()
        {
            // Runs only on the owning client and only every sixth frame to keep the nearest-target
            // search cheap.
            if (!IsLocal || !Alive || Cine.Now < readyAt || Time.frameCount % 6 != 0) return;
            if (DiAim.Has(player, "Stray Cat") || !DiAim.CanAct(player)) return;
            // Only one tank may be out at a time.
            if (DiMissile.Count(player, DiMissileKind.Tank) > 0) return;
            Vector2 origin = StandSpirit.PositionOf(player);
            // Range is clamped to at least 3 units; the cooldown below is clamped to at least 1
            // second.
            Player target = DiAim.Nearest(player, origin, Mathf.Max(3f, DiCfg.ShaRange.Value), false); if (target == null) return;
            readyAt = Cine.Now + Mathf.Max(1f, DiCfg.ShaCooldown.Value);
            Vector2 dir = (((Vector2)target.transform.position) - origin).normalized;
            // The aim is tilted downward before normalising: a target straight right, dir (1,0),
            // becomes (1,-0.3) and then about (0.958,-0.287).
            DiMissile.Spawn(player, DiMissileKind.Tank, target, origin, (dir + Vector2.down * 0.3f).normalized);
            DiLog.Once("sha", "Sheer Heart Attack: first tank launched at player " + target.playerID + ".");
        }
    }
}
