/*
 * Cancels a killing blow once per charge: it grants a short invulnerability window, rewinds the
 * owner to an earlier position and health, and plants a timed bomb on the player who dealt the
 * hit. Intercept decides whether a hit is cancelled and spends a charge. Saved plays the effects
 * and, on the owner's client only, applies the rewind and arms the bomb, sending both to the other
 * clients through RPCs. Update sets the bomb off when its fuse runs out, and OnReturned clears
 * bombs aimed at a given player across every live instance. The Over Heaven cards build their text
 * from config values, and OhCine plays a full Golden Spin cut once per player until Rearm clears
 * the record.
 */
using UnityEngine;
using UnboundLib;
using UnboundLib.Networking;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Cutscene;
using StandverseCards.Cards;
using System.Collections.Generic;

namespace StandverseCards.Sections.OverHeaven {
public class OhBtdEffect : Technique, IOhReset {
    /// <summary>
    /// Saves left. Awake fills this, and ResetPoint refills it only when battleStart is true, so
    /// saves used in one point stay used in later points of the same battle.
    /// </summary>
    private int charges = 1;
    /// <summary>
    /// playerID of the player who carries the pending bomb, or -1 when there is none. Only the
    /// local owner's Update acts on it.
    /// </summary>
    private int bombTarget = -1;
    /// <summary>
    /// Both times are on the Cine.Now clock, and every comparison in this class uses that same
    /// clock.
    /// </summary>
    private float invulnerableUntil, bombAt;
    private SpriteRenderer icon;

    /// <summary>
    /// Registry that lets the static OnReturned reach every instance. Awake adds to it and
    /// OnDestroy removes from it.
    /// </summary>
    private static readonly List<OhBtdEffect> Live = new List<OhBtdEffect>();

    /// <summary>
    /// Config clamped to 1..3, so 0 still gives one save and 5 gives three.
    /// </summary>
    private int ChargesPerPoint => Mathf.Clamp(OhCfg.BtdCharges.Value, 1, 3);

    protected override void Awake() {
        base.Awake();
        OhReset.All.Add(this);
        Live.Add(this);
        charges = ChargesPerPoint;
    }
    private void OnDestroy() {
        OhReset.All.Remove(this);
        Live.Remove(this);
        // The icon is a separate world sprite made in DrawIcon, so it must be destroyed here along
        // with this component.
        if (icon != null) Destroy(icon.gameObject);
    }
    /// <summary>
    /// Only hides the icon. DrawIcon turns it back on once the component runs again.
    /// </summary>
    private void OnDisable() { if (icon != null) icon.enabled = false; }

    public void ResetPoint(bool battleStart) {
        invulnerableUntil = 0f; bombTarget = -1;
        if (battleStart) charges = ChargesPerPoint;
    }

    /// <summary>
    /// Returns true to let the damage through and false to cancel it. Checks run in order, and only
    /// a lethal, unblocked, unsurvivable hit with a charge left gets past them all. Example: health
    /// 30 and damage (20,25), whose magnitude is about 32, gives 30 - 32 &lt; 0, so one charge is
    /// spent.
    /// </summary>
    internal bool Intercept(Vector2 damage, bool lethal, bool ignoreBlock, Player dealer) {
        if (data == null || damage == Vector2.zero) return true;
        // During the invulnerability window every hit from another player is dropped.
        // Self-inflicted hits fall through to the checks below.
        if (Cine.Now < invulnerableUntil && dealer != player) return false;
        if (!lethal || data.dead || !data.isPlaying) return true;
        // A hit into an active block is left to the block unless it ignores blocking.
        if (data.block != null && data.block.IsBlocking() && !ignoreBlock) return true;
        // The vector's magnitude is used as the damage amount.
        if (data.health - damage.magnitude > 0f) return true;
        if (charges <= 0) return true;

        charges--;
        // A negative config value gives a zero-length window.
        invulnerableUntil = Cine.Now + Mathf.Max(0f, OhCfg.BtdInvulnerable.Value);
        // Keeps the owner above zero until the rewind sets the final health.
        if (data.health < 1f) data.health = 1f;
        Saved(dealer);
        return false;
    }

    private void Saved(Player dealer) {
        OhLog.Once("btd", "Bites the Dust cancelled a killing blow.");
        // The effects are wrapped so that a failing visual can't stop the rewind and bomb steps
        // below.
        try {
            Sfx.Play("oh_rewind");
            Fx.Shake(Vector2.up * 1.2f);
            var spirit = StandSpirit.Of(player);
            if (spirit != null) spirit.Flash(2f);
            if (BodyVisibility.Visible(player)) {
                Vector2 c = transform.position;
                Fx.Flash(c, 5f, OhColors.A(OhColors.Pink, 0.7f), 0.25f);
                var ic = Fx.Sprite("oh_clock");
                if (ic != null) Fx.Spinner(ic, c, 4f, OhColors.A(Color.white, 0.85f), 0.6f, -1440f);
            }
        } catch (System.Exception ex) { OhLog.Warn("btd_fx", "Bites the Dust visual: " + ex); }

        // Only the owning client computes the rewind and bomb. Other clients get them through the
        // RPCs.
        if (!IsLocal) return;
        Vector2 from = (Vector2)transform.position;
        // Rewind length is clamped to 0.2..3 s. With no history sample the owner stays in place at
        // current health.
        if (!OhHistory.Ago(player, Mathf.Clamp(OhCfg.BtdRewind.Value, 0.2f, 3f), out Vector2 to, out float hp)) {
            to = from; hp = data.health;
        }
        // Health is the recorded value raised to the configured fraction of max, then clamped to
        // [1, max(1, maxHealth)]. Example: maxHealth 100, fraction 0.4 and recorded 15 give
        // max(15, 40) = 40, while recorded 120 gives 100.
        hp = Mathf.Clamp(Mathf.Max(hp, data.maxHealth * Mathf.Clamp01(OhCfg.BtdMinHealth.Value)), 1f, Mathf.Max(1f, data.maxHealth));
        // Applied here with a direct call, then sent with identical arguments so all clients land
        // on the same spot and health.
        OhBtdRewind(player.playerID, to.x, to.y, hp, from.x, from.y);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhBtdEffect), nameof(OhBtdRewind), new object[] { player.playerID, to.x, to.y, hp, from.x, from.y });

        if (!OhNet.Hittable(player, dealer)) return;
        // The fuse is clamped to 0.2..3 s, and bombAt marks when the fuse runs out.
        float fuse = Mathf.Clamp(OhCfg.BtdFuse.Value, 0.2f, 3f);
        bombTarget = dealer.playerID;
        bombAt = Cine.Now + fuse;
        // The local call shows the aura and tick sound. The RPC does the same for the others.
        OhBtdBomb(player.playerID, dealer.playerID, fuse);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhBtdEffect), nameof(OhBtdBomb), new object[] { player.playerID, dealer.playerID, fuse });
    }

    /// <summary>
    /// The icon is drawn every frame. Detonation needs a pending target, the local owner, an
    /// elapsed fuse, and an owner not frozen by TimeStop, so a frozen owner's bomb waits past its
    /// fuse. Any exception clears the pending bomb so it isn't retried every frame.
    /// </summary>
    private void Update() {
        try {
            DrawIcon();
            if (bombTarget < 0 || !IsLocal || Cine.Now < bombAt || TimeStop.IsFrozen(player)) return;
            Detonate();
        } catch (System.Exception ex) { bombTarget = -1; OhLog.Warn("btd_bomb", "Bites the Dust bomb: " + ex); }
    }

    /// <summary>
    /// bombTarget is cleared before the hit check, so a missing or unhittable target just cancels
    /// the bomb.
    /// </summary>
    private void Detonate() {
        Player target = Players.ById(bombTarget);
        bombTarget = -1;
        if (!OhNet.Hittable(player, target)) return;
        // The direction toward the target gets an upward bias of 0.6 before normalising. A target
        // straight to the right gives (1, 0.6), about (0.86, 0.51) after normalising.
        Vector2 dir = (OhNet.DirTo(transform.position, target.transform.position) + Vector2.up * 0.6f).normalized;
        // Bomb damage is the config value, floored at 0, times DamageScale(Gun). The same
        // direction is used for the damage and for the launch.
        OhNet.Unblockable(player, target, Mathf.Max(0f, OhCfg.BtdBomb.Value) * DamageScale(Gun), dir, false);
        OhNet.Launch(target, dir * Mathf.Max(0f, OhCfg.BtdLaunch.Value), 0.5f);
        OhBtdBoom(player.playerID, target.playerID, false);
        if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhBtdEffect), nameof(OhBtdBoom), new object[] { player.playerID, target.playerID, false });
        OhLog.Once("btd_boom", "Bites the Dust bomb went off.");
    }

    /// <summary>
    /// Clears every live bomb aimed at the returner. The bomb aura is ended even when no bomb
    /// matched.
    /// </summary>
    internal static void OnReturned(Player returner, Player attacker) {
        if (returner == null) return;
        bool any = false;
        foreach (OhBtdEffect e in Live) {
            if (e == null) continue;
            if (e.bombTarget == returner.playerID) { e.bombTarget = -1; any = true; }
        }
        OhAura.End(returner, OhAura.Style.Bomb);
        if (any) OhLog.Once("btd_defused", "Return to Zero defused a Bites the Dust bomb.");
    }

    /// <summary>
    /// Runs on every client. Unknown or dead players are ignored.
    /// </summary>
    [UnboundRPC]
    public static void OhBtdRewind(int playerID, float x, float y, float hp, float fromX, float fromY) {
        Player p = Players.ById(playerID);
        if (p == null || p.data == null || p.data.dead) return;
        Vector2 to = new Vector2(x, y), from = new Vector2(fromX, fromY);
        OhFx.RewindTrail(p, from, to, Mathf.Clamp(OhCfg.BtdRewind.Value, 0.2f, 3f), OhColors.Pink);
        Warp.MoveTo(p, to);
        // Velocity is zeroed only on the client where this player is local.
        if (Players.IsLocal(p.data)) Warp.ScaleVelocity(p, 0f);
        // Health is clamped again on the receiving side with the same bounds as in Saved.
        p.data.health = Mathf.Clamp(hp, 1f, Mathf.Max(1f, p.data.maxHealth));
    }

    [UnboundRPC]
    public static void OhBtdBomb(int ownerID, int targetID, float fuse) {
        Player target = Players.ById(targetID);
        if (target == null || target.data == null || target.data.dead) return;
        // The aura lasts 0.1 s beyond the fuse so it still covers the detonation moment. OhBtdBoom
        // or OnReturned ends it.
        OhAura.Show(target, OhAura.Style.Bomb, fuse + 0.1f, OhColors.Pink);
        Sfx.Play("oh_tick", 0.8f);
    }

    [UnboundRPC]
    public static void OhBtdBoom(int ownerID, int targetID, bool blocked) {
        Player target = Players.ById(targetID);
        if (target == null) return;
        OhAura.End(target, OhAura.Style.Bomb);
        Vector2 c = target.transform.position;
        Sfx.Play("oh_bomb", blocked ? 0.6f : 1f);
        if (blocked) {
            Fx.Ring(c, 0.4f, 3f, OhColors.A(Color.white, 0.8f), 0.25f);
            return;
        }
        Fx.Flash(c, 6f, OhColors.A(OhColors.Pink, 0.9f), 0.25f);
        Fx.Ring(c, 0.5f, 6.5f, OhColors.A(OhColors.Pink, 0.9f), 0.35f);
        Fx.Sparks(c, Vector2.up, 360f, 18, 8f, 18f, OhColors.A(new Color(1f, 0.75f, 0.85f), 0.95f), 0.4f, 0.16f);
        Fx.Shake(Vector2.up * 1.2f);
    }

    /// <summary>
    /// The icon shows while the owner is alive, visible and has a charge left. It is created on
    /// first need, using the ring sprite if the clock sprite is missing.
    /// </summary>
    private void DrawIcon() {
        bool show = Alive && charges > 0 && BodyVisibility.Visible(player);
        if (!show) { if (icon != null) icon.enabled = false; return; }
        if (icon == null) {
            Sprite s = Fx.Sprite("oh_clock");
            icon = Visuals.MakeWorldSprite("SV_OhBtdIcon", null, s ?? Fx.RingSprite, Color.white, 0, 22);
        }
        icon.enabled = true;
        float rad = Players.Radius(player);
        float t = Cine.Now;
        // The icon sits 1.6 radii to the right and 2 radii up, bobbing 0.06 units. Its scale is
        // 0.9 radius and it rocks ±10 degrees.
        icon.transform.position = transform.position + new Vector3(rad * 1.6f, rad * 2f + 0.06f * Mathf.Sin(t * 3f), 0f);
        icon.transform.localScale = Vector3.one * rad * 0.9f;
        icon.transform.rotation = Quaternion.Euler(0f, 0f, 10f * Mathf.Sin(t * 2f));
        // During invulnerability, alpha swings between 0 and 1 at sin(30t) as a blink.
        icon.color = Cine.Now < invulnerableUntil
            ? new Color(1f, 1f, 1f, 0.5f + 0.5f * Mathf.Sin(t * 30f))
            : new Color(1f, 0.85f, 0.92f, 0.9f);
    }
}

/// <summary>
/// Each card sets its art, section, rarity and text. Where Stats is overridden, it writes config
/// values into the gun.
/// </summary>
public class OhArrowCard : ComponentCard<OhArrowEffect> {
    protected override string Art => "oh_arrow";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Uncommon;

    protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) {
        gun.damage = OhCfg.ArDamage.Value;
        gun.projectileSpeed = OhCfg.ArBulletSpeed.Value;
    }
    protected override string GetTitle() { return "Stand Arrow"; }
    /// <summary>
    /// Config values are read when the text is requested, so the text follows config changes.
    /// </summary>
    protected override string GetDescription() { return "Item. Every " + OhFmt.Secs(OhCfg.ArEvery.Value) + " your next shot is a golden arrow. Unlocks Requiems."; }
    protected override CardInfoStat[] GetStats() {
        return new[] { S.Good("Damage", S.Pct(OhCfg.ArDamage.Value)), S.Good("Bullet Speed", S.Pct(OhCfg.ArBulletSpeed.Value)), S.Good("Arrow Shot", OhFmt.Mult(OhCfg.ArShotDamage.Value)) };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
}

public class OhGerCard : ComponentCard<OhGerEffect> {
    protected override string Art => "oh_ger";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
    protected override string GetTitle() { return "Gold Experience Requiem"; }
    protected override string GetDescription() { return "Return to Zero: undo a hit, send its dealer back and silence them."; }
    protected override CardInfoStat[] GetStats() {
        return new[] { S.Good("Recharge", OhFmt.Secs(OhCfg.GerRecharge.Value)), S.Good("Rewind", OhFmt.Secs(OhCfg.GerRewind.Value)), S.Good("Gold Shots", UnityEngine.Mathf.Max(1, OhCfg.GerShots.Value).ToString()) };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
}

public class OhScrCard : ComponentCard<OhScrEffect> {
    protected override string Art => "oh_scr";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;

    protected override void Stats(Gun gun, CharacterStatModifiers stats, Block block) {
        // Attack speed is floored at 0.2. GetStats shows its reciprocal as fire rate, so 0.5
        // displays as the percentage for 2.
        gun.attackSpeed = UnityEngine.Mathf.Max(0.2f, OhCfg.ScrAttackSpeed.Value);
        gun.projectileSpeed = OhCfg.ScrBulletSpeed.Value;
    }
    protected override string GetTitle() { return "Silver Chariot Requiem"; }
    protected override string GetDescription() { return "Block: swap places with the nearest foe and turn their soul around."; }
    protected override CardInfoStat[] GetStats() {
        return new[] { S.Good("Fire Rate", S.Pct(1f / UnityEngine.Mathf.Max(0.2f, OhCfg.ScrAttackSpeed.Value))), S.Good("Swap Cooldown", OhFmt.Secs(OhCfg.ScrCooldown.Value)), S.Good("Swapped Soul", OhFmt.Secs(OhCfg.ScrMirror.Value)) };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.TechWhite; }
}

public class OhBtdCard : ComponentCard<OhBtdEffect> {
    protected override string Art => "oh_btd";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
    protected override string GetTitle() { return "Bites the Dust"; }
    protected override string GetDescription() { return "Once a point a killing blow rewinds you " + OhFmt.Secs(OhCfg.BtdRewind.Value) + ". The killer gets a bomb."; }
    protected override CardInfoStat[] GetStats() {
        // The fraction is clamped to 0..1 and shown as a percent, so 0.4 becomes "40%", matching
        // the floor used in Saved.
        return new[] { S.Good("Rewind", OhFmt.Secs(OhCfg.BtdRewind.Value)), S.Good("Min Health", UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Clamp01(OhCfg.BtdMinHealth.Value) * 100f) + "%"), S.Good("Bomb", OhFmt.Num(OhCfg.BtdBomb.Value)) };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.MagicPink; }
}

public class OhTwohCard : ComponentCard<OhTwohEffect> {
    protected override string Art => "oh_twoh";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
    protected override string GetTitle() { return "The World Over Heaven"; }
    protected override string GetDescription() { return "Block: everything The World does, plus an overwrite punch and heal."; }
    protected override CardInfoStat[] GetStats() {
        // The displayed time stop is capped at 3 s.
        return new[] { S.Good("Time Stop", OhFmt.Secs(UnityEngine.Mathf.Min(OhCfg.TwSeconds.Value, 3f))), S.Good("Overwrite", OhFmt.Num(OhCfg.TwPunch.Value)), S.Good("Cooldown", OhFmt.Secs(OhCfg.TwCooldown.Value)) };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.FirepowerYellow; }
}

public class OhMihCard : ComponentCard<OhMihEffect> {
    protected override string Art => "oh_mih";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
    protected override string GetTitle() { return "Made in Heaven"; }
    protected override string GetDescription() { return "Block: accelerate time for " + OhFmt.Secs(OhCfg.MhSeconds.Value) + ". Enemy shots near you crawl."; }
    protected override CardInfoStat[] GetStats() {
        // The attack speed factor is clamped to 0.2..1 and shown as its reciprocal, so 0.5 reads
        // as the multiplier for 2.
        return new[] { S.Good("Fire Rate", OhFmt.Mult(1f / UnityEngine.Mathf.Clamp(OhCfg.MhAttackSpeed.Value, 0.2f, 1f))), S.Good("Move Speed", S.Pct(OhCfg.MhMove.Value)), S.Good("Cooldown", OhFmt.Secs(OhCfg.MhCooldown.Value)) };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.ColdBlue; }
}

public class OhTuskCard : ComponentCard<OhTuskEffect> {
    protected override string Art => "oh_tusk4";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
    protected override string GetTitle() { return "Tusk Act 4"; }
    protected override string GetDescription() { return "Keeps your earlier Acts. Fire+block when charged: Infinite Rotation."; }
    protected override CardInfoStat[] GetStats() {
        // Ready In is the recharge time minus the starting charge, PassiveSeconds × (1 -
        // StartCharge). Rotation is tick damage over the tick gap, clamped to 0.1..2 s, so 5
        // damage every 0.25 s shows 20/s.
        return new[] { S.Good("Ready In", OhFmt.Secs(OhTuskEffect.PassiveSeconds * (1f - OhTuskEffect.StartCharge))), S.Good("Recharge", OhFmt.Secs(OhTuskEffect.PassiveSeconds)), S.Good("Rotation", OhFmt.Num(UnityEngine.Mathf.Max(0f, OhCfg.TkTickDamage.Value) / UnityEngine.Mathf.Clamp(OhCfg.TkTickGap.Value, 0.1f, 2f)) + "/s") };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.NatureBrown; }
}

public class OhLoveTrainCard : ComponentCard<OhLoveTrainEffect> {
    protected override string Art => "oh_love_train";
    protected override string Section => "OVER HEAVEN";
    protected override CardInfo.Rarity NormalRarity => CardInfo.Rarity.Rare;
    protected override string GetTitle() { return "D4C Love Train"; }
    protected override string GetDescription() { return "Block: Love Train, hits land on your foe. Between trains: D4C's hop."; }
    protected override CardInfoStat[] GetStats() {
        return new[] { S.Good("Love Train", OhFmt.Secs(OhCfg.LtSeconds.Value)), S.Good("Cooldown", OhFmt.Secs(OhCfg.LtCooldown.Value)), S.Good("Saint's Corpse", UnityEngine.Mathf.RoundToInt(UnityEngine.Mathf.Clamp01(OhCfg.LtPassive.Value) * 100f) + "%") };
    }
    protected override CardThemeColor.CardThemeColorType GetTheme() { return CardThemeColor.CardThemeColorType.DefensiveBlue; }
}

/// <summary>
/// Registers the Golden Spin hooks under Id. FullUsed records which players have had the full cut,
/// and Rearm clears that record.
/// </summary>
internal static class OhCine {
    internal const string Id = "sv_golden_spin";

    internal static void Init() { Cine.SetHooks(Id, Hooks); }
    internal static void Rearm() { FullUsed.Clear(); }

    internal static void OnInfiniteShot(Player p, Vector2 at) {
        // Does nothing when no cinematic is registered under Id.
        if (p == null || p.data == null || p.data.dead || !Cine.Has(Id)) return;
        // The full cut needs mode 0, no earlier full cut for this player, and CanPlayLong.
        // Otherwise the quick cut (mode 1) plays.
        bool full = Cine.Mode == 0 && !FullUsed.Contains(p.playerID) && Cine.CanPlayLong(p);
        // The player is marked before Start, so the full cut counts as used even if Start returns
        // null.
        if (full) FullUsed.Add(p.playerID);
        // The nearest foe within 200 units becomes the target.
        Player target = OhNet.Nearest(p, p.transform.position, 200f);
        if (Cine.Start(p, target, Id, full ? 0 : 1, 0, at) != null)
            OhLog.Once("golden_spin_cine", "Tusk Act 4: the Golden Spin cinematic (" + (full ? "full" : "quick") + " cut) for the Infinite Rotation.");
    }

    private static readonly HashSet<int> FullUsed = new HashSet<int>();
    private static readonly GoldenSpinHooks Hooks = new GoldenSpinHooks();
    /// <summary>
    /// Freeze returns true for every cinematic these hooks handle.
    /// </summary>
    private sealed class GoldenSpinHooks : CineHooks { internal override bool Freeze(CineDoc doc) { return true; } }
}
}
