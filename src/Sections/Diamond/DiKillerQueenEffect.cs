namespace StandverseCards.Sections.Diamond;

using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

/// <summary>Killer Queen: a bullet hit plants its owner's touch bomb on the shot target;
/// blocking detonates it. With no bomb on anyone, a block clicks the owner's touch-bomb
/// mines left on the map, or else primes a touch-bomb shot that leaves a mine where it
/// hits terrain (one per shot, one mine at a time).</summary>
public class DiKillerQueenEffect : DiBlockHit
{
    /// <summary>Gun kind for primed touch-bomb shots. Negative = registration failed →
    /// priming sits quiet.</summary>
    internal static int BombKind = -1;

    private Player bombTarget;
    private float bombUntil;
    private float replantAt;
    private static readonly HashSet<int> SpentShots = new();

    internal static void Register()
    {
        BombKind = StandGun.Register(new StandGun.Kind
        {
            Name = "Killer Queen Touch Bomb",
            DamageMult = 1f,
            Glow = DiColors.A(DiColors.Lilac, 0.8f),
            GlowSize = 1f,
            OnBullet = (bullet, owner) =>
            {
                if (bullet.GetComponent<DiBombShotFx>() == null)
                    bullet.AddComponent<DiBombShotFx>();
                Sfx.Play("di_plant", 0.45f, 1.25f);
            }
        });
        if (BombKind < 0)
            DiLog.Warn("kq_kind", "Killer Queen could not register its touch-bomb shot (StandGun full).");
    }

    /// <summary>New round: bombs are forgotten, the local gun disarms and spent shots
    /// are cleared.</summary>
    internal static void ResetAll()
    {
        foreach (var c in Object.FindObjectsOfType<DiKillerQueenEffect>())
        {
            c.bombTarget = null;
            c.bombUntil = 0f;
            c.replantAt = 0f;
            if (c.player != null && c.IsLocal && BombKind >= 0)
                StandGun.Disarm(c.player, BombKind);
        }
        SpentShots.Clear();
    }

    /// <summary>Forget the owner's touch bomb if it sits on this target.</summary>
    internal static void Defuse(Player owner, Player target)
    {
        var c = owner != null ? owner.GetComponent<DiKillerQueenEffect>() : null;
        if (c != null && c.bombTarget == target) c.bombTarget = null;
    }

    private bool StandsDown => DiAim.Has(player, "Stray Cat");

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (player != null) DiBombMark.ClearOwner(player.playerID);
    }

    internal override void OnBulletHit(Player target, Vector2 point, ProjectileHit bullet)
    {
        // Stray Cat switches the whole ability off, and a recent detonation blocks planting until
        // replantAt passes.
        if (StandsDown || Cine.Now < replantAt) return;
        var life = Mathf.Clamp(DiCfg.KqSeconds.Value, 1f, 15f);
        // A fresh bomb on the same target is not re-planted while more than half its life remains,
        // so every hit doesn't resend the RPC.
        if (target == bombTarget && Cine.Now < bombUntil && bombUntil - Cine.Now > life * 0.5f) return;
        bombTarget = target;
        bombUntil = Cine.Now + life;
        DiKqPlant(player.playerID, target.playerID, life);
        if (Players.Networked)
            NetworkingManager.RPC_Others(typeof(DiKillerQueenEffect), nameof(DiKqPlant), player.playerID, target.playerID, life);
        DiLog.Once("kq_plant", $"Killer Queen: first bomb planted on player {target.playerID}.");
    }

    internal override void OnBulletTerrain(Vector2 point, Vector2 normal, ProjectileHit bullet)
    {
        if (StandsDown || BombKind < 0 || bullet == null) return;
        if (StandGun.KindOf(bullet.gameObject) != BombKind) return;
        // Each primed bullet can lay only one mine, even if it hits terrain more than once.
        if (!SpentShots.Add(bullet.gameObject.GetInstanceID())) return;
        // Any earlier mine of this owner is ended without exploding, so only one mine exists at a
        // time.
        foreach (var m in DiMissile.Of(player, DiMissileKind.Mine)) m.End(0); // one mine, your own
        // A near-zero normal falls back to straight up; the mine sits 0.3 units off the surface.
        var n = normal.sqrMagnitude > 0.01f ? normal.normalized : Vector2.up;
        DiMissile.Spawn(player, DiMissileKind.Mine, null, point + n * 0.3f, n);
        DiLog.Once("kq_mine", "Killer Queen: first touch bomb left on the map by a primed shot.");
    }

    protected override void OnBlock()
    {
        // Order of a block: detonate the body bomb first, else click the mines, else prime a shot.
        if (!IsLocal || !Alive || StandsDown || TimeStop.IsFrozen(player)) return; // frozen body, nothing to click
        if (bombTarget != null && Cine.Now < bombUntil && DiAim.IsEnemy(player, bombTarget))
        {
            var target = bombTarget;
            // The bomb is cleared before the blast so a chain of hits in the explosion cannot
            // detonate it again.
            bombTarget = null;
            replantAt = Cine.Now + Mathf.Max(0f, DiCfg.KqReplant.Value);
            DiKqClick(player.playerID, target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiKillerQueenEffect), nameof(DiKqClick), player.playerID, target.playerID);
            DiBlast.Explode(player, target.transform.position, DiCfg.KqRadius.Value,
                Mathf.Max(0f, DiCfg.KqDamage.Value) * DiAim.Scale(player),
                DiCfg.KqKnock.Value, DiCfg.KqUnblockable.Value, DiBlast.Style.Bomb);
            DiLog.Once("kq_boom", $"Killer Queen: first detonation on player {target.playerID}.");
            return;
        }
        // no touch bomb on anyone — a block also clicks the mines left on the map
        var owned = DiMissile.Of(player, DiMissileKind.Mine);
        if (owned.Count > 0)
        {
            // Target id -1 tells peers this is a mine click with no body to aim at.
            DiKqClick(player.playerID, -1);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiKillerQueenEffect), nameof(DiKqClick), player.playerID, -1);
            foreach (var m in owned) m.Detonate();
            DiLog.Once("kq_mine_click", "Killer Queen: first touch bomb clicked from afar.");
            return;
        }
        // Priming does nothing if registration failed or a primed shot is already loaded.
        if (BombKind < 0 || StandGun.IsArmed(player, BombKind)) return;
        StandGun.Arm(player, BombKind, 1, Mathf.Clamp(DiCfg.KqPrimeSeconds.Value, 1f, 10f));
        var aim = AimOwner();
        DiKqPrime(player.playerID, aim.x, aim.y);
        if (Players.Networked)
            NetworkingManager.RPC_Others(typeof(DiKillerQueenEffect), nameof(DiKqPrime), player.playerID, aim.x, aim.y);
        DiLog.Once("kq_prime", "Killer Queen: first primed shot (touch bomb).");
    }

    // ---------------- RPCs ----------------

    /// <summary>Peer: plant a touch bomb on a body (removing the caster's previous one).</summary>
    [UnboundRPC]
    public static void DiKqPlant(int ownerID, int targetID, float seconds)
    {
        // Each caster keeps at most one bomb marker; the old one is removed even when the new
        // target turns out to be invalid.
        DiBombMark.ClearOwner(ownerID);
        var target = Players.ById(targetID);
        if (target == null || target.data == null || target.data.dead) return;
        target.gameObject.AddComponent<DiBombMark>().Init(ownerID, seconds);
        if (BodyVisibility.Visible(target))
        {
            Fx.Flash(target.transform.position, 1.6f, DiColors.A(DiColors.Lilac, 0.7f), 0.15f);
            Sfx.Play("di_plant", 0.55f, 1f);
        }
    }

    /// <summary>Peer: the caster clicked — clear their bomb marker, play the spirit's
    /// click toward the target (or a flash), and the click sound. A -1 target is a
    /// click of the mines left on the map.</summary>
    [UnboundRPC]
    public static void DiKqClick(int ownerID, int targetID)
    {
        // The marker is cleared before the null check so it still goes away when the owner has
        // left.
        DiBombMark.ClearOwner(ownerID);
        var owner = Players.ById(ownerID);
        if (owner == null || owner.data == null) return;
        var target = Players.ById(targetID);
        var dir = target != null ? (Vector2)(target.transform.position - owner.transform.position) : Vector2.zero;
        if (!StandSpirit.Play(owner, "click", 0.55f, dir))
        {
            var s = StandSpirit.Of(owner);
            if (s != null) s.Flash(1f);
        }
        if (BodyVisibility.Visible(owner))
        {
            var front = StandSpirit.FrontOf(owner);
            Fx.Flash(front, 1.2f, DiColors.A(DiColors.Lilac, 0.9f), 0.12f);
            Fx.Ring(front, 0.1f, 1.4f, DiColors.A(DiColors.Lilac, 0.9f), 0.18f);
        }
        Sfx.Play("di_click", 0.9f, 1f);
    }

    /// <summary>Peer: the priming touch — the spirit plays its touch toward the aim, a
    /// violet ring and flash show just past the body, and the plant sound plays.</summary>
    [UnboundRPC]
    public static void DiKqPrime(int ownerID, float ax, float ay)
    {
        var owner = Players.ById(ownerID);
        if (owner == null || owner.data == null || owner.data.dead) return;
        StandSpirit.Play(owner, "touch", 0.5f, new Vector2(ax, ay));
        if (!BodyVisibility.Visible(owner)) return;
        // The ring and flash sit 0.8 units from the body along the aim.
        var tip = (Vector2)owner.transform.position + new Vector2(ax, ay).normalized * 0.8f;
        Fx.Ring(tip, 0.6f, 0.1f, DiColors.A(DiColors.Lilac, 0.85f), 0.25f);
        Fx.Flash(tip, 0.9f, DiColors.A(DiColors.Lilac, 0.7f), 0.15f);
        Sfx.Play("di_plant", 0.5f, 1.1f);
    }
}

/// <summary>Trailing violet sparks on a primed touch-bomb shot in flight.</summary>
public class DiBombShotFx : MonoBehaviour
{
    private float next;

    private void Update()
    {
        if (Cine.Now < next) return;
        // Sparks are emitted about every 0.06 seconds whatever the frame rate.
        next = Cine.Now + 0.06f;
        Fx.Spark(transform.position, UnityEngine.Random.insideUnitCircle * 1.5f, 0.12f,
            DiColors.A(DiColors.Lilac, 0.85f), 0.2f, 18);
    }
}
