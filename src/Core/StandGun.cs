using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace StandverseCards.Core
{
    // Toolkit-wide gun empowerment. A registered kind is armed on a local player; the next gun attack carries it as a tag in the
    // low mantissa bits of damageM (set in the Attack prefix), the bullet set-up reads the tag back, restores the damage scale and
    // applies the kind's damage/speed factors, glow and callbacks, and the bullet's hit runs the kind's hit callbacks.
    internal static class StandGun
    {
        /// <summary>
        /// Five kind bits cap the registry at 32.
        /// </summary>
        private const int MaxKinds = 32;
        // Tag layout: the low 14 mantissa bits are overwritten with a 9-bit signature and a 5-bit kind index.
        private const uint LowMask = 0x3FFFu;
        private const uint SigMask = 0x3FE0u;
        private const uint Sig = 21u << 5;
        private const uint KindMask = 0x1Fu;
        private const string PulseFist = "Pulse Fist";

        private static Gun notedGun;
        private static float notedDamageM = 1f;

        // An empowerment kind: its callbacks, bullet factors and glow.
        internal sealed class Kind
        {
            public Action<GameObject, Player> OnBullet;
            public Action<Player, Player, Vector2, GameObject> OnHit;
            public Action<Player, Player, Vector2> OnHitFx;
            public string Name = "";
            public float DamageMult = 1f;
            public float SpeedMult = 1f;
            public Color Glow = Color.clear;
            public float GlowSize = 0.9f;
        }

        private sealed class Armed
        {
            public int Kind;
            public int Shots;        // Int32.MaxValue = a window kind: not spent per shot
            public float Until;
            public float At;         // when it was granted (the latest grant picks the shot's kind)
        }

        [StructLayout(LayoutKind.Explicit)]
        private struct FloatBits
        {
            [FieldOffset(0)] public float F;
            [FieldOffset(0)] public uint U;
        }

        private static readonly List<StandGun.Kind> Kinds = new List<StandGun.Kind>();
        private static readonly Dictionary<int, List<Armed>> ByPlayer = new Dictionary<int, List<Armed>>();

        internal static int KindCount { get { return Kinds.Count; } }

        // Whether any local empowerment is armed -- the hook sites' cheap early-out.
        internal static bool AnyArmed { get { return ByPlayer.Count > 0; } }

        // Register an empowerment kind; the index is what Arm takes. Built at load.
        internal static int Register(Kind kind)
        {
            if (kind == null) return -1;
            if (Kinds.Count >= MaxKinds) { StandLog.Warn("gun_full", "StandGun is full (" + MaxKinds + " kinds); '" + kind.Name + "' was not registered."); return -1; }
            Kinds.Add(kind);
            return Kinds.Count - 1;
        }

        // Arm: the next `shots` gun attacks of `p` (local) fire as kind; a fresh grant of a kind replaces only that kind's charges.
        // The seconds budget ends the arm too, even if the shots never come.
        internal static void Arm(Player p, int kind, int shots, float seconds = 6f)
        {
            Add(p, kind, Mathf.Max(1, shots), seconds);
        }

        // Window kinds: no shot budget, every attack within the seconds fires as kind.
        internal static void Window(Player p, int kind, float seconds)
        {
            Add(p, kind, int.MaxValue, seconds);
        }

        private static void Add(Player p, int kind, int shots, float seconds)
        {
            // Only local players can be armed, since only the local gun's Attack prefix tags
            // shots.
            if (p == null || p.data == null || !StandverseCards.Util.Players.IsLocal(p.data) || kind < 0 || kind >= Kinds.Count) return;
            List<Armed> list;
            if (!ByPlayer.TryGetValue(p.playerID, out list)) ByPlayer[p.playerID] = list = new List<Armed>();
            // A kind's new grant replaces its old charges; other kinds' charges stay.
            list.RemoveAll(a => a.Kind == kind);   // a fresh grant replaces only this kind's charges
            // The time budget is floored at 0.05 s so a zero or negative value still arms briefly.
            list.Add(new Armed { Kind = kind, Shots = shots, Until = StandverseCards.Cutscene.Cine.Now + Mathf.Max(0.05f, seconds), At = StandverseCards.Cutscene.Cine.Now });
            StandLog.Once("gun_arm_" + kind, "Gun empowerment '" + Kinds[kind].Name + "' armed for the first time ("
                + (shots == int.MaxValue ? "window" : shots + " shots") + ", " + seconds.ToString("0.0") + "s).");
        }

        internal static void Disarm(Player p, int kind = -1)
        {
            List<Armed> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return;
            if (kind < 0) list.Clear();
            else list.RemoveAll(a => a.Kind == kind);
            // An empty list is removed so AnyArmed reports false.
            if (list.Count == 0) ByPlayer.Remove(p.playerID);
        }

        // Match teardown: every armed empowerment goes at once.
        internal static void DisarmAll()
        {
            ByPlayer.Clear();
        }

        // Charges of `kind` left on p (0 = not armed).
        internal static int ShotsLeft(Player p, int kind)
        {
            Armed a = Find(p, kind);
            return a == null ? 0 : a.Shots;
        }

        // Whether p carries any (or the given) live empowerment.
        internal static bool IsArmed(Player p, int kind = -1)
        {
            List<Armed> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return false;
            float now = StandverseCards.Cutscene.Cine.Now;
            foreach (Armed a in list)
                if ((kind < 0 || a.Kind == kind) && a.Shots > 0 && now < a.Until) return true;
            return false;
        }

        // Writes the kind into damageM's low mantissa bits; zero, NaN and infinite values are left as they are.
        internal static float Tag(float damageM, int kind)
        {
            // Zero, NaN and infinity are special bit patterns that the mantissa rewrite would turn
            // into a different value, so they pass through untouched.
            if (kind < 0 || kind >= Kinds.Count || damageM == 0f || float.IsNaN(damageM) || float.IsInfinity(damageM)) return damageM;
            FloatBits bits = new FloatBits { F = damageM };
            // Only mantissa bits change, so the scale moves by a relative amount below about 2^-9;
            // sign and exponent stay.
            bits.U = (bits.U & ~LowMask) | Sig | (uint)kind;
            return bits.F;
        }

        // The empowerment kind a bullet carries (-1 = none).
        internal static int KindOf(GameObject bullet)
        {
            StandShot shot = bullet != null ? bullet.GetComponent<StandShot>() : null;
            return shot != null ? shot.Kind : -1;
        }

        // A glow sprite riding the bullet, sized in world units regardless of the bullet's scale.
        internal static void AddGlow(GameObject bullet, Color c, float size = 0.9f)
        {
            if (bullet == null || c.a <= 0f) return;
            SpriteRenderer glow = StandverseCards.Util.Visuals.MakeWorldSprite("SV_StandShotGlow", bullet.transform, StandverseCards.Util.Visuals.GlowSprite, c, 0, 12);
            glow.transform.localPosition = Vector3.zero;
            float s = size / Mathf.Max(0.05f, Mathf.Abs(bullet.transform.lossyScale.x));
            glow.transform.localScale = new Vector3(s, s, 1f);
        }

        private static Armed Find(Player p, int kind)
        {
            List<Armed> list;
            if (p == null || !ByPlayer.TryGetValue(p.playerID, out list)) return null;
            float now = StandverseCards.Cutscene.Cine.Now;
            foreach (Armed a in list)
                if (a.Kind == kind && a.Shots > 0 && now < a.Until) return a;
            return null;
        }

        // Records the damage scale an Attack arrived with, before later prefixes change it.
        internal static void NoteScaled(Gun gun, float damageM)
        {
            notedGun = gun;
            notedDamageM = damageM;
        }

        // A shot another mod has changed since the note is left alone; otherwise only a neutral scale (or a Pulse Fist holder's) is ours.
        private static bool Unmarked(Gun gun, Player p, float damageM)
        {
            // With no note for this gun, the current value is compared against itself and counts
            // as unchanged.
            float noted = ReferenceEquals(notedGun, gun) ? notedDamageM : damageM;   // damageM when no note landed
            // The note is cleared after one read so a stale note cannot match a later attack.
            notedGun = null;                                                         // one shot, one note
            if (damageM != noted) return false;                                      // another mod scaled this shot
            // Only a neutral scale of 1 is tagged, unless the owner holds Pulse Fist.
            return damageM == 1f || CardGate.Has(p, PulseFist);
        }

        // Tags the shot with the latest live empowerment of the gun's local owner; returns its kind, or -1 when none applies.
        internal static int TagShot(Gun gun, ref float damageM)
        {
            Player p = gun != null ? gun.player : null;
            List<Armed> list;
            if (p == null || p.data == null || !ByPlayer.TryGetValue(p.playerID, out list) || !StandverseCards.Util.Players.IsLocal(p.data)) return -1;
            float now = StandverseCards.Cutscene.Cine.Now;
            // Spent and expired grants are pruned here, and an emptied player entry is dropped so
            // AnyArmed stays cheap.
            list.RemoveAll(a => a.Shots <= 0 || now >= a.Until);
            if (list.Count == 0) { ByPlayer.Remove(p.playerID); return -1; }
            Armed pick = null;
            foreach (Armed f in list)
                if (pick == null || f.At >= pick.At) pick = f;
            if (!Unmarked(gun, p, damageM))
            {
                StandLog.Once("gun_skip", string.Format("A shot another mod already marked (damageM {0:R}) was left alone; '{1}' rides a later shot.", damageM, Kinds[pick.Kind].Name));
                return -1;
            }
            damageM = Tag(damageM, pick.Kind);
            return pick.Kind;
        }

        // A successful empowered attack uses one charge (window kinds are not counted).
        internal static void Spend(Gun gun, int kind)
        {
            Armed a = Find(gun != null ? gun.player : null, kind);
            if (a == null) return;
            // Window kinds use int.MaxValue as a budget and are never decremented.
            if (a.Shots != int.MaxValue) a.Shots--;
            StandLog.Once("gun_shot_" + kind, "Empowered shot '" + Kinds[kind].Name + "' fired for the first time.");
        }

        // Reads a tag back: the kind (-1 = untagged) and the damage scale with the tag bits cleared.
        private static int Decode(float damageM, out float untagged)
        {
            untagged = damageM;
            FloatBits bits = new FloatBits { F = damageM };
            // A value whose bits happen to match the signature without being tagged would decode
            // as a kind; the kind range check below narrows that.
            if ((bits.U & SigMask) != Sig) return -1;
            int kind = (int)(bits.U & KindMask);
            if (kind >= Kinds.Count) return -1;
            bits.U &= ~LowMask;
            untagged = bits.F;
            return kind;
        }

        // Per-projectile set-up: undoes the tag on the bullet's damage, applies the kind's factors, marks it and adds the glow.
        internal static void SetupBullet(Gun gun, GameObject obj, float damageM)
        {
            float untagged;
            int index = Decode(damageM, out untagged);
            if (index < 0) return;
            Kind spec = Kinds[index];
            Player owner = gun != null ? gun.player : null;
            ProjectileHit hit = obj.GetComponent<ProjectileHit>();
            // untagged / damageM undoes the tag's tiny change to the bullet damage before the
            // kind's factor is applied; the factor is floored at 0.
            if (hit != null) hit.damage *= untagged / damageM * Mathf.Max(0f, spec.DamageMult);
            if (spec.SpeedMult != 1f)
            {
                MoveTransform move = obj.GetComponent<MoveTransform>();
                // Speed factor is floored at 0.05 so a bullet always keeps moving.
                if (move != null) move.localForce *= Mathf.Max(0.05f, spec.SpeedMult);
            }
            StandShot shot = obj.GetComponent<StandShot>() ?? obj.AddComponent<StandShot>();
            shot.Kind = index;
            shot.Owner = owner;
            AddGlow(obj, spec.Glow, spec.GlowSize);
            StandLog.Once("gun_bullet_" + index, string.Format("Empowered bullet '{0}' set up for the first time (owner {1}).", spec.Name, owner != null ? owner.playerID : -1));
            if (spec.OnBullet == null) return;
            try { spec.OnBullet(obj, owner); }
            catch (Exception ex) { StandLog.Warn("gun_onbullet_" + index, "'" + spec.Name + "' OnBullet: " + ex); }
        }

        // An empowered bullet hit an enemy player: effects everywhere, the gameplay callback only where the bullet has control.
        internal static void BulletHit(ProjectileHit hit, bool hasControl, Vector2 point, int viewID)
        {
            StandShot shot = hit.GetComponent<StandShot>();
            if (shot == null || shot.Kind < 0 || shot.Kind >= Kinds.Count) return;
            Player owner = shot.Owner != null ? shot.Owner : hit.ownPlayer;
            PhotonView view = PhotonView.Find(viewID);
            Player victim = view != null ? view.GetComponent<Player>() : null;
            // Self hits and teammates run no callbacks.
            if (owner == null || victim == null || victim == owner || victim.teamID == owner.teamID) return;
            Kind spec = Kinds[shot.Kind];
            if (spec.OnHitFx != null)
            {
                try { spec.OnHitFx(owner, victim, point); }
                catch (Exception ex) { StandLog.Warn("gun_onhitfx_" + shot.Kind, "'" + spec.Name + "' OnHitFx: " + ex); }
            }
            // Effects run on every client; the gameplay callback only where the bullet has
            // control, so it runs once.
            if (!hasControl || spec.OnHit == null) return;
            StandLog.Once("gun_hit_" + shot.Kind, "Empowered bullet '" + spec.Name + "' hit an enemy for the first time.");
            try { spec.OnHit(owner, victim, point, hit.gameObject); }
            catch (Exception ex) { StandLog.Warn("gun_onhit_" + shot.Kind, "'" + spec.Name + "' OnHit: " + ex); }
        }
    }

    // Notes the damage scale before the tagging prefix runs, so a change by another mod in between can be seen.
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class StandGunNotePatch
    {
        /// <summary>
        /// Priority 300 runs before the tagging prefix at 0, so anything another mod does in
        /// between shows up as a changed value.
        /// </summary>
        [HarmonyPriority(300)]
        private static void Prefix(Gun __instance, bool forceAttack, float damageM)
        {
            if (forceAttack || !StandGun.AnyArmed) return;
            StandGun.NoteScaled(__instance, damageM);
        }
    }

    // Tags the attack's damage scale with the armed kind and spends a charge when the attack went through.
    [HarmonyPatch(typeof(Gun), "Attack")]
    internal static class StandGunAttackPatch
    {
        [HarmonyPriority(0)]
        private static void Prefix(Gun __instance, bool forceAttack, ref float damageM, out int __state)
        {
            __state = -1;
            if (forceAttack || !StandGun.AnyArmed) return;
            try { __state = StandGun.TagShot(__instance, ref damageM); }
            catch (Exception ex) { StandLog.Warn("gun_tag", "Gun empowerment tag failed: " + ex); }
        }

        private static void Postfix(Gun __instance, bool __result, int __state)
        {
            // A charge is spent only when the attack actually fired.
            if (__state < 0 || !__result) return;
            try { StandGun.Spend(__instance, __state); }
            catch (Exception ex) { StandLog.Warn("gun_spend", "Gun empowerment spend failed: " + ex); }
        }
    }

    // The per-projectile seam: sets up tagged bullets.
    [HarmonyPatch(typeof(Gun), "ApplyProjectileStats")]
    internal static class StandGunBulletPatch
    {
        private static void Postfix(Gun __instance, GameObject obj, float damageM)
        {
            // With no kinds registered nothing can be tagged, so set-up is skipped.
            if (obj == null || StandGun.KindCount == 0) return;
            try { StandGun.SetupBullet(__instance, obj, damageM); }
            catch (Exception ex) { StandLog.Warn("gun_setup", "Empowered bullet setup failed: " + ex); }
        }
    }

    // Resolves empowered bullets' hits on players (blocked hits and hits on nothing are skipped).
    [HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
    internal static class StandGunHitPatch
    {
        private static void Postfix(ProjectileHit __instance, bool ___hasControl, Vector2 hitPoint, int viewID, bool wasBlocked)
        {
            // viewID -1 means the hit struck no object with a view.
            if (__instance == null || viewID == -1 || wasBlocked || StandGun.KindCount == 0) return;
            try { StandGun.BulletHit(__instance, ___hasControl, hitPoint, viewID); }
            catch (Exception ex) { StandLog.Warn("gun_hit", "Empowered bullet hit failed: " + ex); }
        }
    }
}
