using System;
using System.Collections.Generic;
using System.Reflection;
using StandverseCards.Core;
using StandverseCards.Sections.Stardust;
using StandverseCards.Sections.StardustFoes;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.StoneOcean
{
    // Every live instance of one technique type, for the section's resets.
    internal static class SoRegistry<T> where T : class
    {
        internal static readonly List<T> All = new List<T>();

        // Runs over a copy, so an action that adds or removes instances does not break the loop.
        internal static void ForEach(Action<T> action)
        {
            foreach (T t in All.ToArray())
                if (t != null)
                    try { action(t); }
                    catch (Exception e) { SoLog.Warn(typeof(T).Name + " reset", e); }
        }
    }

    // A Stone Ocean technique, listed in SoRegistry<T> while it lives.
    public abstract class SoTechnique<T> : Technique where T : SoTechnique<T>
    {
        protected override void Awake()
        {
            base.Awake();
            SoRegistry<T>.All.Add((T)this);
        }

        protected virtual void OnDestroy() { SoRegistry<T>.All.Remove((T)this); }

        protected bool Has(string title) { return CardGate.Has(player, title); }
    }

    // As SoTechnique, driven by the block button (OnBlock, Started).
    public abstract class SoBlockTechnique<T> : BlockTechnique where T : SoBlockTechnique<T>
    {
        protected override void Awake()
        {
            base.Awake();
            SoRegistry<T>.All.Add((T)this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SoRegistry<T>.All.Remove((T)this);
        }

        protected bool Has(string title) { return CardGate.Has(player, title); }
    }

    // ---- Targets, damage, heals and launches: the Stardust foes' SxNet does the same jobs -----
    internal static class SoNet
    {
        // Null when the field is not found; launches then do nothing.
        internal static readonly FieldInfo VelocityField = SxNet.VelocityField;

        internal static bool IsEnemy(Player owner, Player t) => SxNet.IsEnemy(owner, t);

        // A block raised within the last 0.3 seconds counts.
        internal static bool Blocking(Player t) => SxNet.Blocking(t);

        internal static bool CanAct(Player p) => SxNet.Alive(p) && !TimeStop.IsFrozen(p);

        internal static float Scale(Player p) => SxNet.Scale(p);

        // Blockable: the game's own damage call.
        internal static void Damage(Player owner, Player target, Vector2 dir, float dmg) => SxNet.Damage(target, owner, dir, dmg);

        // Damage no block cancels, applied on every client.
        internal static void TrueDamage(Player target, Player dealer, Vector2 dir, float dmg) => SxNet.TrueDamage(target, dealer, dir, dmg);

        // Heals on this client only; callers run it from their own RPCs.
        internal static void HealLocal(Player p, float amount)
        {
            if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null || amount <= 0f) return;
            try { p.data.healthHandler.Heal(amount); }
            catch (Exception e) { SoLog.Warn("Heal", e); }
        }

        // replace: the push overwrites the current motion; otherwise it adds to it.
        internal static void Launch(Player target, Vector2 velocity, float flying, bool replace = true, bool ignoreBlock = false) =>
            SxNet.Launch(target, velocity, flying, replace, ignoreBlock);

        // Only the client that owns the body moves it.
        [UnboundRPC]
        public static void SoLaunchRpc(int targetID, float vx, float vy, float flying, bool replace = true, bool ignoreBlock = false) =>
            SxNet.SxLaunchRpc(targetID, vx, vy, flying, replace, ignoreBlock);

        internal static Player Nearest(Player owner, Vector2 from, float range, bool needLine) => ScAim.Nearest(owner, from, range, needLine);

        // The first terrain straight below within depth: its point and surface normal.
        internal static bool GroundBelow(Vector2 from, float depth, out Vector2 pos, out Vector2 normal)
        {
            return Technique.CastTerrainHit(from, Vector2.down, depth, out pos, out normal);
        }

        // Counter-clockwise by deg degrees.
        internal static Vector2 Rotate(Vector2 v, float deg) => SxAim.Rotate(v, deg);
    }
}
