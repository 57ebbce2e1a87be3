/*
 * Runs a shield double-press ability that moves the user, and optionally players on other teams,
 * back to positions recorded a moment earlier. It also restores the user's lost health and sends
 * each step to other clients through static RPC methods. A live counter gates two Harmony
 * postfixes, which pass gun fire and non-player projectile hits to a balloon stand. A card and its
 * config entries describe that stand. Helpers pick enemies and sprites, and nail-bullet effects
 * draw muzzle and impact swirls plus a per-bullet component that redraws a nail, a whorl and two
 * helix strands every frame.
 */
namespace StandverseCards.Sections.SteelBallRun;
using System.Collections.Generic;
using HarmonyLib;
using Photon.Pun;
using StandverseCards.Cards;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;
using Players = StandverseCards.Util.Players;

/// <summary>Mandom. On a double block press, puts the user and (optionally) foes back where they were a moment ago.</summary>
public class SbMandomEffect : Technique
{
    /// <summary>
    /// Each instance adds itself in Awake and removes itself in OnDestroy, so RearmAll can reach
    /// every one; destroyed entries are skipped by the null check.
    /// </summary>
    private static readonly List<SbMandomEffect> AllMd = new List<SbMandomEffect>();

    /// <summary>
    /// Cine-clock time before which another rewind is refused; zero means ready.
    /// </summary>
    private float readyAt;

    protected override void Awake()
    {
        base.Awake();
        AllMd.Add(this);
    }

    private void OnDestroy() => AllMd.Remove(this);

    /// <summary>
    /// Clears the cooldown and any pending first press on every registered instance.
    /// </summary>
    internal static void RearmAll()
    {
        foreach (SbMandomEffect m in AllMd)
        {
            if (m == null) continue;
            m.readyAt = 0f;
            m.lastPress = -10f;
        }
    }

    /// <summary>
    /// Cine time of the first press of a pending pair; -10 means none is pending, so the next press
    /// always starts a new pair.
    /// </summary>
    private float lastPress = -10f;

    private void Update()
    {
        // Only the local owner's input drives the ability; other clients see its results through
        // the RPCs below.
        if (!IsLocal || data == null || data.input == null || !data.input.shieldWasPressed) return;

        float now = Cutscene.Cine.Now;
        // With a 0.3 s window, presses at 5.0 and 5.2 pair up (gap 0.2), while a press at 5.5
        // after one at 5.0 just becomes the new first press. The window is floored at 0.1 s.
        if (now - lastPress > Mathf.Max(0.1f, SbCfg.MdWindow.Value))
        {
            lastPress = now;
            return;
        }
        // The pair is consumed before the checks below, so a double press during cooldown, stun or
        // death is simply lost and a third press starts a fresh pair.
        lastPress = -10f;

        if (!Alive || data.isStunned || now < readyAt) return;
        if (Core.StandRules.Evolved(player, "Mandom")) return;
        if (TimeStop.IsFrozen(player)) return;
        Rewind();
    }

    private void Rewind()
    {
        // Rewind span clamped to 0.3–3.5 s; t is the past moment used to look up positions and
        // health.
        float back = Mathf.Clamp(SbCfg.MdRewind.Value, 0.3f, 3.5f);
        float t = Cutscene.Cine.Now - back;
        // The cooldown starts here, before any player is checked, so a rewind that moves nobody
        // still costs it; floored at 0.5 s.
        readyAt = Cutscene.Cine.Now + Mathf.Max(0.5f, SbP7Cfg.MdRewindCooldown.Value);

        // The user always moves back; other players only when foes are included and on another team.
        int moved = 0;
        PlayerManager pm = PlayerManager.instance;
        if (pm != null && pm.players != null)
        {
            foreach (Player p in pm.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy) continue;
                // Other players are skipped unless foes are included and they are on a different
                // team; teammates are never moved.
                if (p != player && !(SbCfg.MdRewindFoes.Value && p.teamID != player.teamID)) continue;

                // A player with no recorded sample at t stays where they are.
                if (!SbHistory.At(p, t, out Vector2 place, out _)) continue;
                // Old spots that now overlap terrain within 85% of the player's radius, or that
                // fail the map-bounds check, are skipped so nobody is placed inside a wall.
                if (Technique.OverlapsTerrain(place, Players.Radius(p) * 0.85f)) continue;
                if (!MapBounds.Contains(place, -0.5f)) continue;

                // Applied locally first, then sent to the other clients, which run the same static
                // method.
                SbMandomWarp(p.playerID, place.x, place.y);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbMandomEffect), nameof(SbMandomWarp),
                    p.playerID, place.x, place.y);
                moved++;
            }
        }

        // We restore the health we had back then.
        float healed = 0f;
        // Heals only when past health beats current by more than 0.5: 100 then and 60 now heals
        // 40, while 60 then and 100 now heals nothing, so health gained since is never taken away.
        if (SbHistory.At(player, t, out _, out float healthBack) && healthBack > data.health + 0.5f)
        {
            healed = healthBack - data.health;
            SbMandomHeal(player.playerID, healed);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbMandomEffect), nameof(SbMandomHeal),
                player.playerID, healed);
        }

        // Also arms SbLucky for the user with a window clamped to 0.5–6 s.
        SbLucky.Arm(player, Mathf.Clamp(SbP7Cfg.MdForesightWindow.Value, 0.5f, 6f));
        SbMandomFx(player.playerID);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(SbMandomEffect), nameof(SbMandomFx), player.playerID);

        SbLog.Once("mandom", $"Mandom: rewound {back:0.#}s ({moved} players moved, healed {healed:0}).");
    }

    // ---------------- synced state ----------------
    // The caster applies the rewind and tells the rest.

    [UnboundRPC]
    public static void SbMandomWarp(int playerID, float x, float y)
    {
        // Runs on every client, caster included; an unknown or dead player is ignored, including
        // one who died before the message arrived.
        Player p = Players.ById(playerID);
        if (p == null || p.data == null || p.data.dead) return;

        Vector2 from = p.transform.position;
        Vector2 to = new Vector2(x, y);

        // Visibility is read before the move, at the old spot.
        bool seen = Core.BodyVisibility.Visible(p);
        Warp.MoveTo(p, to);
        // Only the client that owns the moved player cuts its velocity to 15%, so it does not
        // carry its current momentum into the restored spot.
        if (Players.IsLocal(p.data)) Warp.ScaleVelocity(p, 0.15f);

        // A hidden player snaps to the old pose without a trail.
        if (!seen) return;

        // Five glows at 0, 25, 50, 75 and 100% of the path, alpha rising from 0.18 at the start to
        // 0.58 at the destination.
        for (int i = 0; i <= 4; i++)
            Fx.Spawn(Visuals.GlowSprite, Vector2.Lerp(from, to, i / 4f), 0f, 1.6f, 1.1f,
                SbColors.A(SbColors.Watch, 0.18f + 0.1f * i), 0.35f, 12);
        Fx.Beam(from, to, 0.12f, SbColors.A(SbColors.Watch, 0.6f), 0.3f);
        Fx.Ring(to, 1.8f, 0.3f, SbColors.A(SbColors.Watch, 0.85f), 0.3f);
    }

    [UnboundRPC]
    public static void SbMandomHeal(int playerID, float amount)
    {
        Player p = Players.ById(playerID);
        // Non-positive amounts are dropped, so this call can never deal damage.
        if (p == null || p.data == null || p.data.dead || p.data.healthHandler == null || amount <= 0f) return;
        p.data.healthHandler.Heal(amount);
    }

    [UnboundRPC]
    public static void SbMandomFx(int ownerID)
    {
        Player owner = Players.ById(ownerID);
        if (owner == null) return;
        Vector2 at = StandSpirit.PositionOf(owner);

        // If Play reports false, the spirit flashes instead, when one exists.
        if (!StandSpirit.Play(owner, "rewind", 0.8f))
        {
            StandSpirit sp = StandSpirit.Of(owner);
            if (sp != null) sp.Flash(1.4f);
        }

        // The clock sprite is optional; without it only the rings and the sound play.
        Sprite clock = Fx.Sprite("sb_clock", 0.5f, 0.5f);
        if (clock != null)
            Fx.Spinner(clock, at + Vector2.up * 0.6f, 2.4f, Color.white, 0.8f, -540f, 19);

        // The two rings use mirrored size arguments, 0.4 to 6 and 6 to 0.4, in different colours.
        Fx.Ring(at, 0.4f, 6f, SbColors.A(SbColors.Watch, 0.7f), 0.45f);
        Fx.Ring(at, 6f, 0.4f, SbColors.A(Color.white, 0.5f), 0.45f);
        Sfx.Play("sb_rewind", 0.9f, 1f, 0f);
    }
}

/// <summary>Counts live Tubular Bells stands.</summary>
internal static class SbLive
{
    /// <summary>
    /// Number of live stands; the patches below return at once while it is zero.
    /// </summary>
    internal static int Count;
    internal static void Add() => Count++;
    /// <summary>
    /// Floored so an extra Remove cannot take the count below zero.
    /// </summary>
    internal static void Remove() => Count = Mathf.Max(0, Count - 1);
}

/// <summary>Shared target choices for stands that project toward one chosen player.</summary>
internal static class SbMoreAim
{
    /// <summary>
    /// Lazily yields, in player-manager order, each player SbAim.IsEnemy counts as a foe of owner;
    /// yields nothing when the manager, its list or the owner is missing.
    /// </summary>
    internal static IEnumerable<Player> Enemies(Player owner)
    {
        PlayerManager pm = PlayerManager.instance;
        if (pm == null || pm.players == null || owner == null) yield break;
        foreach (Player p in pm.players)
            if (SbAim.IsEnemy(owner, p)) yield return p;
    }
}

/// <summary>Sprites for the needles and balloons, with fallbacks.</summary>
internal static class SbMoreSprites
{
    /// <summary>
    /// Each read asks Fx for the sprite again and falls back to a generic sprite when it is
    /// missing.
    /// </summary>
    internal static Sprite Needle => Fx.Sprite("sb_needle", 0.5f, 0.5f) ?? Fx.BeamSprite;
    internal static Sprite Balloon => Fx.Sprite("sb_balloon", 0.5f, 0.5f) ?? Visuals.GlowSprite;

    internal static SpriteRenderer Make(string name, Sprite s, Color c, int order, Transform parent = null) =>
        Fx.MakeSprite("SV_Sb" + name, s, c, order, parent);
}

/// <summary>A metal balloon that hits a wall pops into needles.</summary>
[HarmonyPatch(typeof(ProjectileHit), "RPCA_DoHit")]
internal static class SbBalloonWallPatch
{
    /// <summary>
    /// Harmony fills ___hasControl from the hit's private hasControl field; viewID -1 is treated as
    /// striking nothing with a view.
    /// </summary>
    private static void Postfix(ProjectileHit __instance, bool ___hasControl, int viewID)
    {
        if (SbLive.Count == 0 || __instance == null) return;
        try
        {
            // A hit on a player is not a wall pop.
            PhotonView view = viewID != -1 ? PhotonView.Find(viewID) : null;
            // Hits on a player are left to normal damage handling; only non-player hits pop the
            // balloon.
            if (view != null && view.GetComponent<Player>() != null) return;

            // Projectiles without the balloon component are ignored; exceptions are logged instead
            // of thrown so the game's own hit handling keeps running.
            SbBalloon balloon = __instance.GetComponent<SbBalloon>();
            if (balloon != null) balloon.WallPop(___hasControl);
        }
        catch (System.Exception e) { SbLog.Warn("balloon_hit", "Balloon hit: " + e); }
    }
}

/// <summary>Tells the Tubular Bells stand that its owner fired.</summary>
[HarmonyPatch(typeof(Gun), "Attack")]
internal static class SbBellsAttackPatch
{
    /// <summary>
    /// __result is Attack's return value; only attacks that returned true, and were not forced, are
    /// counted.
    /// </summary>
    private static void Postfix(Gun __instance, bool __result, bool forceAttack)
    {
        // Forced attacks are not counted.
        if (SbLive.Count == 0 || !__result || forceAttack || __instance == null || __instance.player == null) return;
        try
        {
            SbTubularBells bells = __instance.player.GetComponent<SbTubularBells>();
            // Players without the stand component are ignored.
            if (bells != null) bells.OnFired();
        }
        catch (System.Exception e) { SbLog.Warn("bells_attack", "Attack count: " + e); }
    }
}

/// <summary>Tubular Bells card.</summary>
public class SbTubularBellsCard : ComponentCard<SbTubularBells>
{
    protected override string Art => "sb_tubularbells";
    protected override string Section => "STEEL BALL RUN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;
    protected override string GetTitle() => "Tubular Bells";
    /// <summary>
    /// Clamped to 1–10; with the default of 3 the text reads "Every 3rd shot".
    /// </summary>
    protected override string GetDescription() =>
        "Stand. Every " + Ordinal(Mathf.Clamp(SbMoreCfg.TbEvery.Value, 1, 10)) + " shot is a metal balloon that pops into needles.";
    protected override CardInfoStat[] GetStats() => new CardInfoStat[]
    {
        S.Good("Needles", SbFmt.Num(SbMoreCfg.TbNeedles.Value) + "x" + SbFmt.Num(SbMoreCfg.TbNeedleDamage.Value)),
        S.Good("Balloon Dmg", SbFmt.Mult(SbMoreCfg.TbDamage.Value)),
        S.Good("Needle Pin",
            "-" + Mathf.RoundToInt(Mathf.Clamp01(SbP7Cfg.TbPinSlow.Value) * 100f) + "%")
    };
    protected override CardThemeColor.CardThemeColorType GetTheme() =>
        CardThemeColor.CardThemeColorType.MagicPink;

    /// <summary>
    /// Only 1, 2 and 3 get special suffixes, which is enough for the clamped range 1–10.
    /// </summary>
    private static string Ordinal(int n) => n == 1 ? "1st" : n == 2 ? "2nd" : n == 3 ? "3rd" : n + "th";
}

internal static class SbMoreCfg
{
    /// <summary>
    /// Shared prefix, so every entry lands in the config section "STEEL BALL RUN - Tubular Bells".
    /// </summary>
    internal const string S = "STEEL BALL RUN - ";

    internal static BepInEx.Configuration.ConfigEntry<float> TbSpeed, TbDamage, TbPopSeconds,
        TbNeedleDamage, TbNeedleSpeed, TbTurnRate;
    internal static BepInEx.Configuration.ConfigEntry<int> TbEvery, TbNeedles;

    /// <summary>
    /// Must run before any entry is read; until then the fields are null and reading the card text
    /// would throw.
    /// </summary>
    internal static void Bind(BepInEx.Configuration.ConfigFile c)
    {
        TbEvery = c.Bind(S + "Tubular Bells", "EveryNthShot", 3, "Every Nth shot is a metal balloon.");
        TbSpeed = c.Bind(S + "Tubular Bells", "BalloonSpeedMultiplier", 0.4f, "Balloon speed multiplier (it floats).");
        TbDamage = c.Bind(S + "Tubular Bells", "BalloonDamageMultiplier", 1.2f, "Balloon hit damage multiplier.");
        TbPopSeconds = c.Bind(S + "Tubular Bells", "PopSeconds", 1.6f, "A balloon that hits nothing pops after this long.");
        TbTurnRate = c.Bind(S + "Tubular Bells", "TurnDegreesPerSecond", 220f, "How hard a balloon drifts toward the nearest foe.");
        TbNeedles = c.Bind(S + "Tubular Bells", "Needles", 6, "Metal needles a popping balloon releases.");
        TbNeedleDamage = c.Bind(S + "Tubular Bells", "NeedleDamage", 8f, "Damage per needle.");
        TbNeedleSpeed = c.Bind(S + "Tubular Bells", "NeedleSpeed", 30f, "Needle speed.");
    }
}

/// <summary>Colours and swirl effects for the spinning nail bullets, by tier 1-4.</summary>
internal static class SbNailFx
{
    /// <summary>
    /// Minimum seconds between muzzle effects for one player, so rapid fire doesn't stack swirls.
    /// </summary>
    private const float MuzzleGap = 0.06f;

    internal static readonly Color Body = new Color(0.25f, 0.44f, 0.71f, 1f);
    internal static readonly Color Edge = new Color(0.5f, 0.81f, 0.9f, 1f);
    internal static readonly Color Ice = new Color(0.8f, 0.92f, 0.96f, 1f);
    internal static readonly Color Pip = new Color(0.42f, 0.66f, 0.93f, 1f);
    internal static readonly Color GoldAccent = new Color(1f, 0.8f, 0.3f, 1f);
    /// <summary>
    /// Per player id, the cine time before which further muzzle effects are suppressed.
    /// </summary>
    private static readonly Dictionary<int, float> NextMuzzle = new Dictionary<int, float>();
    private static readonly Color TrailBlue = new Color(0.16f, 0.3f, 0.68f, 1f);

    internal static Color Tint(int tier)
    {
        // Out-of-range tiers are clamped, so 0 uses tier 1's colour and 7 uses tier 4's.
        switch (Mathf.Clamp(tier, 1, 4))
        {
            case 2: return new Color(0.45f, 0.74f, 0.95f, 1f);
            case 3: return new Color(0.55f, 0.62f, 1f, 1f);
            case 4: return new Color(0.45f, 0.7f, 1f, 1f);
            default: return new Color(0.42f, 0.62f, 0.92f, 1f);
        }
    }

    /// <summary>
    /// Degrees per second: 900, 1200, 1500 and 1800 for tiers 1 to 4.
    /// </summary>
    internal static float SpinRate(int tier) => 900f + 300f * (Mathf.Clamp(tier, 1, 4) - 1);

    internal static void Dress(GameObject bullet, int tier)
    {
        // A bullet already carrying the spin component is skipped, so dressing it twice doesn't
        // stack visuals.
        if (bullet == null || bullet.GetComponent<SbNailSpin>() != null) return;
        SpawnedAttack attack = bullet.GetComponent<SpawnedAttack>();
        if (attack != null) attack.SetColor(TrailBlue);
        bullet.AddComponent<SbNailSpin>().Init(tier);
    }

    internal static void Muzzle(Player owner, Vector2 at, Vector2 dir, int tier)
    {
        if (owner == null) return;
        // A missing entry reads as 0, so a player's first muzzle effect always plays.
        NextMuzzle.TryGetValue(owner.playerID, out float until);
        if (Cutscene.Cine.Now < until) return;
        NextMuzzle[owner.playerID] = Cutscene.Cine.Now + MuzzleGap;

        // A near-zero direction falls back to right so Normalize and Atan2 get a usable vector.
        if (dir.sqrMagnitude < 0.0001f) dir = Vector2.right;
        dir.Normalize();
        tier = Mathf.Clamp(tier, 1, 4);
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;
        float spin = SpinRate(tier);
        Sprite swirl = Fx.Sprite("sb_nailspin", 0.5f, 0.5f);
        Sprite ring = Fx.Sprite("sb_nailring", 0.5f, 0.5f) ?? Fx.RingSprite;

        SbSwirlPool.Spawn(swirl, at + dir * 0.1f, angle, 0.42f, 0.2f, 0.75f + 0.12f * tier, -spin * 1.2f,
            SbColors.A(Ice, 0.8f), 0.2f + 0.03f * tier, 18);
        // Tier N spawns N rings stepping 0.32 along the barrel, alternating spin direction and
        // colour; at tier 3 they sit at 0.18, 0.5 and 0.82 with alpha 0.8, 0.7 and 0.6.
        for (int i = 0; i < tier; i++)
        {
            Color c = i % 2 == 0 ? Edge : Tint(tier);
            SbSwirlPool.Spawn(ring, at + dir * (0.18f + 0.32f * i), angle, 0.55f, 0.2f, 0.65f + 0.22f * i + 0.08f * tier,
                (i % 2 == 0 ? spin : -spin) * 0.8f, SbColors.A(c, 0.8f - 0.1f * i), 0.22f + 0.05f * i, 17);
        }
        // Tier 4 alone adds a gold ring.
        if (tier >= 4)
            SbSwirlPool.Spawn(ring, at + dir * 0.5f, angle, 0.55f, 0.3f, 1.5f, -spin, SbColors.A(GoldAccent, 0.7f), 0.3f, 16);
    }

    internal static void Impact(Vector2 at, int tier)
    {
        tier = Mathf.Clamp(tier, 1, 4);
        float spin = SpinRate(tier);
        Sprite swirl = Fx.Sprite("sb_nailspin", 0.5f, 0.5f);
        Sprite ring = Fx.Sprite("sb_nailring", 0.5f, 0.5f) ?? Fx.RingSprite;
        // A random angle keeps repeated impacts from looking identical.
        float angle = Random.Range(0f, 360f);

        SbSwirlPool.Spawn(swirl, at, angle, 1f, 0.3f, 0.9f + 0.25f * tier, -spin * 0.8f, SbColors.A(Edge, 0.85f), 0.28f + 0.05f * tier, 17);
        SbSwirlPool.Spawn(ring, at, angle, 1f, 0.2f, 0.7f + 0.2f * tier, spin * 0.7f, SbColors.A(Tint(tier), 0.7f), 0.25f + 0.04f * tier, 16);
        if (tier >= 4)
            SbSwirlPool.Spawn(ring, at, angle, 1f, 0.4f, 1.9f, -spin * 0.6f, SbColors.A(GoldAccent, 0.65f), 0.36f, 16);
    }
}

/// <summary>A blue spinning nail riding a bullet, with a whorl ahead of it and a double helix behind.</summary>
public class SbNailSpin : MonoBehaviour
{
    /// <summary>
    /// Samples per helix strand; both buffers and both line renderers are sized to this.
    /// </summary>
    private const int Points = 26;

    private static readonly AnimationCurve StrandWidth = new AnimationCurve(new Keyframe(0f, 1f), new Keyframe(1f, 0.25f));
    /// <summary>
    /// Cached per tier; index 0 is never filled because tiers are clamped to 1–4.
    /// </summary>
    private static readonly Gradient[] FrontGrad = new Gradient[5];
    private static readonly Gradient[] BackGrad = new Gradient[5];
    private static readonly Color Deep = new Color(0.16f, 0.31f, 0.58f, 1f);
    private static readonly Color Deeper = new Color(0.1f, 0.2f, 0.45f, 1f);

    private int tier = 1;
    private float clock;
    /// <summary>
    /// Distance moved since the first LateUpdate; it caps the helix length so the trail never
    /// reaches behind the spawn point.
    /// </summary>
    private float travelled;
    private float spinW;
    private float helixW;
    private float len;
    private float amp0;
    private float amp1;
    private float turns;
    private float whorlSize;
    private float whorlRate;
    private MoveTransform move;
    private Vector2 lastPos;
    private bool started;
    private SpriteRenderer nail;
    private SpriteRenderer whorl;
    private Transform disc;
    private LineRenderer front;
    private LineRenderer back;
    private readonly Vector3[] bufA = new Vector3[Points];
    private readonly Vector3[] bufB = new Vector3[Points];

    internal int Tier => tier;

    /// <summary>
    /// Tier scales every visual value; tier 2 gives a 2.0-long trail with 3 turns and an amplitude
    /// growing from 0.12 at the head to 0.34 at the tail.
    /// </summary>
    internal void Init(int t)
    {
        tier = Mathf.Clamp(t, 1, 4);
        move = GetComponent<MoveTransform>();
        spinW = 32f + 6f * tier;
        helixW = 18f + 4f * tier;
        len = 1.2f + 0.4f * tier;
        amp0 = 0.08f + 0.02f * tier;
        amp1 = 0.22f + 0.06f * tier;
        turns = 2f + 0.5f * tier;
        whorlSize = 0.42f + 0.1f * tier;
        whorlRate = SbNailFx.SpinRate(tier);

        // Created unparented and placed in world space each frame, so the bullet's own transform
        // doesn't rotate or scale it; OnDestroy removes it.
        nail = Fx.MakeSprite("SV_SbNail", Fx.Sprite("sb_nail", 0.5f, 0.5f) ?? Visuals.StarSprite, Color.white, 17, null);

        Sprite spin = Fx.Sprite("sb_nailspin", 0.5f, 0.5f);
        if (spin != null)
        {
            Color tint = SbColors.A(SbNailFx.Ice, 0.55f + 0.05f * tier);
            // The whorl sits inside a separate disc, so the disc can be squashed and aimed while
            // the whorl spins within it.
            disc = new GameObject("SV_SbNailDisc").transform;
            whorl = Fx.MakeSprite("SV_SbNailWhorl", spin, tint, 18, disc);
        }

        // Strands reuse the nail's material, else one from Visuals; with neither, no helix exists
        // and LateUpdate stops after the whorl.
        Material mat = nail != null && nail.sharedMaterial != null ? nail.sharedMaterial : Visuals.SpriteMaterial(gameObject);
        if (mat != null)
        {
            front = Strand("SV_SbNailHelixA", mat, 18, Front(tier), 0.055f + 0.008f * tier);
            back = Strand("SV_SbNailHelixB", mat, 16, Back(tier), 0.05f + 0.006f * tier);
        }

        // Hidden until the first LateUpdate has placed every part at the bullet.
        SetVisible(false);
        SbLog.Once("nail_spin_" + tier, $"Tusk Act {tier}: blue spinning nail dressed for the first time.");
    }

    private static LineRenderer Strand(string name, Material mat, int order, Gradient g, float width)
    {
        LineRenderer lr = new GameObject(name).AddComponent<LineRenderer>();
        lr.useWorldSpace = true;
        lr.positionCount = Points;
        lr.sharedMaterial = mat;
        lr.sortingLayerName = "Front";
        lr.sortingOrder = order;
        lr.numCapVertices = 2;
        lr.widthCurve = StrandWidth;
        lr.widthMultiplier = width;
        lr.colorGradient = g;
        lr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        lr.receiveShadows = false;
        return lr;
    }

    /// <summary>
    /// Built lazily once per tier and shared by every bullet of that tier.
    /// </summary>
    private static Gradient Front(int t) =>
        FrontGrad[t] ?? (FrontGrad[t] = Fade(Color.Lerp(SbNailFx.Body, SbNailFx.Tint(t), 0.25f), Deep, 0.9f));

    private static Gradient Back(int t) => BackGrad[t] ?? (BackGrad[t] = Fade(Deep, Deeper, 0.8f));

    /// <summary>
    /// Alpha runs from the given value at the head to 60% of it at the middle and zero at the tail.
    /// </summary>
    private static Gradient Fade(Color head, Color tail, float alpha)
    {
        Gradient g = new Gradient();
        g.SetKeys(
            new[] { new GradientColorKey(head, 0f), new GradientColorKey(tail, 1f) },
            new[] { new GradientAlphaKey(alpha, 0f), new GradientAlphaKey(alpha * 0.6f, 0.5f), new GradientAlphaKey(0f, 1f) });
        return g;
    }

    private void LateUpdate()
    {
        Vector2 pos = transform.position;
        if (!started)
        {
            started = true;
            lastPos = pos;
            SetVisible(true);
        }

        clock += Time.deltaTime;
        travelled += (pos - lastPos).magnitude;
        lastPos = pos;

        Vector2 vel = move != null ? (Vector2)move.velocity : Vector2.zero;
        // Falls back to the transform's forward when MoveTransform is missing or nearly still,
        // then to right.
        if (vel.sqrMagnitude < 0.01f) vel = transform.forward;
        if (vel.sqrMagnitude < 0.0001f) vel = Vector2.right;
        Vector2 dir = vel.normalized;
        Vector2 side = new Vector2(-dir.y, dir.x);
        float angle = Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg;

        if (nail != null)
        {
            // The cosine fakes a 3D spin: the nail's height shrinks to 30% when edge-on and its
            // sprite flips when the cosine goes negative.
            float flip = Mathf.Cos(clock * spinW);
            Transform nt = nail.transform;
            nt.position = new Vector3(pos.x, pos.y, 0f);
            nt.rotation = Quaternion.Euler(0f, 0f, angle);
            nt.localScale = new Vector3(0.75f, 0.75f * (0.3f + 0.7f * Mathf.Abs(flip)), 1f);
            nail.flipY = flip < 0f;
        }

        if (disc != null)
        {
            Vector2 ahead = pos + dir * 0.22f;
            disc.position = new Vector3(ahead.x, ahead.y, 0f);
            disc.rotation = Quaternion.Euler(0f, 0f, angle);
            // The disc is squashed to about a third of its height so the whorl reads as a ring
            // seen side-on.
            disc.localScale = new Vector3(whorlSize * 0.34f, whorlSize, 1f);
            whorl.transform.localRotation = Quaternion.Euler(0f, 0f, -whorlRate * clock);
        }

        if (front == null) return;

        // The trail is capped by distance travelled, so a fresh bullet shows a short helix that
        // grows to len.
        float trail = Mathf.Min(len, travelled);
        float phase = clock * helixW;
        float sweep = turns * 2f * Mathf.PI;
        for (int i = 0; i < Points; i++)
        {
            float u = i / (Points - 1f);
            Vector2 spine = pos - dir * (u * trail);
            // Amplitude widens from amp0 at the head to amp1 at the tail; subtracting u*sweep from
            // the phase makes the wave travel, and the two strands take opposite offsets so they
            // cross as a double helix.
            float offset = Mathf.Sin(phase - u * sweep) * Mathf.Lerp(amp0, amp1, u);
            Vector2 a = spine + side * offset;
            Vector2 b = spine - side * offset;
            bufA[i] = new Vector3(a.x, a.y, 0f);
            bufB[i] = new Vector3(b.x, b.y, 0f);
        }
        front.SetPositions(bufA);
        back.SetPositions(bufB);
    }

    private void SetVisible(bool on)
    {
        if (nail != null) nail.enabled = on;
        if (whorl != null) whorl.enabled = on;
        if (front != null) front.enabled = on;
        if (back != null) back.enabled = on;
    }

    /// <summary>
    /// Parts live on their own objects, so they are hidden here along with the bullet.
    /// </summary>
    private void OnDisable() => SetVisible(false);

    private void OnEnable()
    {
        // Re-shown only after the first LateUpdate has placed them.
        if (started) SetVisible(true);
    }

    /// <summary>
    /// None of the parts is a child of the bullet, so each is destroyed explicitly; the whorl goes
    /// with its disc.
    /// </summary>
    private void OnDestroy()
    {
        if (nail != null) Destroy(nail.gameObject);
        if (disc != null) Destroy(disc.gameObject);
        if (front != null) Destroy(front.gameObject);
        if (back != null) Destroy(back.gameObject);
    }
}
