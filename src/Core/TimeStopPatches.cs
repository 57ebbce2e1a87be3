/*
 * Harmony prefixes that let TimeStop hold bullet trails, player movement, gravity and input, plus
 * two helpers. Each prefix returns true to run the original method and false to skip it. All
 * except the trail patch step aside unless TimeStop.Active is set, and they log any exception and
 * let the original run. Unstoppable marks bullets with named child objects and keeps a depth count
 * in AppDomain data. Warp moves a player or rescales their velocity through private fields.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnboundLib;
using Photon.Pun;

namespace StandverseCards.Core
{
    [HarmonyPatch(typeof(RayCastTrail), "Update")]
    internal static class TsBulletTrailPatch
    {
        private static readonly AccessTools.FieldRef<RayCastTrail, float> SpawnTime = SpawnRef();

        /// <summary>
        /// If the private timeAtSpawn field cannot be found, SpawnTime stays null and held trails
        /// still freeze, without that field being touched.
        /// </summary>
        private static AccessTools.FieldRef<RayCastTrail, float> SpawnRef()
        {
            try { return AccessTools.FieldRefAccess<RayCastTrail, float>("timeAtSpawn"); }
            catch { return null; }
        }

        /// <summary>
        /// Cheapest checks come first. With no held trails nothing changes. Once unscaled time,
        /// which ignores Time.timeScale, passes HoldDeadline, every held trail is released and this
        /// one updates normally.
        /// </summary>
        private static bool Prefix(RayCastTrail __instance)
        {
            if (TimeStop.HeldTrails.Count == 0) return true;
            if (Time.unscaledTime > TimeStop.HoldDeadline) { TimeStop.ForceReleaseAll(); return true; }
            if (!TimeStop.HeldTrails.Contains(__instance)) return true;
            // On each skipped Update, a held trail's spawn time is reset to the current game time.
            if (SpawnTime != null)
                try { SpawnTime(__instance) = Time.time; } catch { }
            return false;
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    internal static class TsPlayerHoldPatch
    {
        /// <summary>
        /// Priority.Last runs this prefix after other prefixes on FixedUpdate. Harmony injects the
        /// private data and velocity fields, and the ref lets HoldPlayer change the velocity; a
        /// true result skips FixedUpdate.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        private static bool Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            if (!TimeStop.Active) return true;
            try { return !TimeStop.HoldPlayer(___data, ref ___velocity); }
            catch (Exception e) { StandLog.Warn("ts_hold_player", "Time stop player hold failed: " + e); return true; }
        }
    }

    [HarmonyPatch(typeof(PlayerVelocity), "AddForce", new Type[] { typeof(Vector2), typeof(ForceMode2D) })]
    internal static class TsPlayerForcePatch
    {
        // Only the (Vector2, ForceMode2D) overload is patched; when CaptureForce returns true,
        // AddForce does not apply the force.
        private static bool Prefix(CharacterData ___data, float ___mass, Vector2 force, ForceMode2D forceMode)
        {
            if (!TimeStop.Active) return true;
            try { return !TimeStop.CaptureForce(___data, force, forceMode, ___mass); }
            catch (Exception e) { StandLog.Warn("ts_force", "Time stop force capture failed: " + e); return true; }
        }
    }

    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    internal static class TsGravityPatch
    {
        private static bool Prefix(CharacterData ___data)
        {
            if (!TimeStop.Active) return true;
            try { return !TimeStop.IsFrozenLocal(___data); }
            catch (Exception e) { StandLog.Warn("ts_gravity", "Time stop gravity hold failed: " + e); return true; }
        }
    }

    [HarmonyPatch(typeof(GeneralInput), "Update")]
    internal static class TsInputPatch
    {
        private static bool Prefix(GeneralInput __instance, CharacterData ___data)
        {
            if (!TimeStop.Active) return true;
            try
            {
                // ResetInput runs before the skip, so the input object is not left holding its
                // last values while frozen.
                if (!TimeStop.IsFrozenLocal(___data)) return true;
                __instance.ResetInput();
                return false;
            }
            catch (Exception e) { StandLog.Warn("ts_input", "Time stop input lock failed: " + e); return true; }
        }
    }

    internal static class Unstoppable
    {
        internal const string Marker = "DalvovikUnstoppable";
        internal const string DomainFlag = "CollapsesDomains";

        /// <summary>
        /// A bullet is tagged when it has a direct child named Marker; CollapsesDomains also needs
        /// a DomainFlag child under that marker.
        /// </summary>
        internal static bool Is(GameObject bullet)
        {
            return bullet != null && bullet.transform.Find(Marker) != null;
        }

        internal static bool Is(Component c) { return c != null && Is(c.gameObject); }

        internal static bool CollapsesDomains(GameObject bullet)
        {
            if (bullet == null) return false;
            Transform m = bullet.transform.Find(Marker);
            return m != null && m.Find(DomainFlag) != null;
        }

        /// <summary>
        /// Repeat calls reuse the existing children, and a later call with false never removes a
        /// DomainFlag already added.
        /// </summary>
        internal static void TagBullet(GameObject bullet, bool collapsesDomains)
        {
            if (bullet == null) return;
            Transform m = bullet.transform.Find(Marker);
            if (m == null)
            {
                GameObject tag = new GameObject(Marker);
                tag.transform.SetParent(bullet.transform, false);
                m = tag.transform;
            }
            if (collapsesDomains && m.Find(DomainFlag) == null)
                new GameObject(DomainFlag).transform.SetParent(m, false);
        }

        /// <summary>
        /// The depth is stored in AppDomain data under this key, so any code in the same AppDomain
        /// that reads the key sees the same count.
        /// </summary>
        private const string DepthKey = "dalvovik.unstoppable.depth";

        internal static bool Damaging
        {
            get
            {
                try { object o = AppDomain.CurrentDomain.GetData(DepthKey); return o is int i && i > 0; }
                catch (Exception) { return false; }
            }
        }

        internal static void Begin() { Shift(+1); }
        internal static void End() { Shift(-1); }

        /// <summary>
        /// The count never drops below 0, so an End without a matching Begin leaves it at 0; any
        /// exception is swallowed. Damaging is true only while the count is above 0.
        /// </summary>
        private static void Shift(int by)
        {
            try
            {
                object o = AppDomain.CurrentDomain.GetData(DepthKey);
                int cur = (o is int i) ? i : 0;
                AppDomain.CurrentDomain.SetData(DepthKey, Mathf.Max(0, cur + by));
            }
            catch (Exception) { }
        }
    }

    internal static class Warp
    {
        private static readonly System.Reflection.FieldInfo LastPosField = AccessTools.Field(typeof(PlayerCollision), "lastPos");
        private static readonly System.Reflection.FieldInfo VelocityField = AccessTools.Field(typeof(PlayerVelocity), "velocity");

        /// <summary>
        /// Keeps the player's z, sets lastPos to the destination and skips wall checks for two
        /// frames; for players not controlled locally, movement sync pauses for 0.3 seconds.
        /// </summary>
        internal static void MoveTo(Player p, Vector2 pos)
        {
            if (p == null) return;
            Transform tr = p.transform;
            tr.position = new Vector3(pos.x, pos.y, tr.position.z);
            PlayerCollision col = p.GetComponent<PlayerCollision>();
            if (col != null)
            {
                if (LastPosField != null) LastPosField.SetValue(col, pos);
                col.IgnoreWallForFrames(2);
            }
            if (!StandverseCards.Util.Players.IsLocal(p.data))
            {
                SyncPlayerMovement move = p.GetComponent<SyncPlayerMovement>();
                if (move != null) move.SetDontSyncFor(0.3f);
            }
        }

        /// <summary>
        /// Multiplies the private velocity by k, so 0.5 halves it and 0 stops it; nothing changes
        /// if any link or the field is missing.
        /// </summary>
        internal static void ScaleVelocity(Player p, float k)
        {
            if (p == null || p.data == null || p.data.playerVel == null || VelocityField == null) return;
            Vector2 v = (Vector2)VelocityField.GetValue(p.data.playerVel);
            VelocityField.SetValue(p.data.playerVel, v * k);
        }
    }
}
