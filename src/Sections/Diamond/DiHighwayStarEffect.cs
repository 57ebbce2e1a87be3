/*
 * Runs a chase-then-latch loop for the local owner. Update picks the nearest rival in range,
 * launches a footprint missile, and starts the chase animation. When the chase reaches the body,
 * Caught either ends the hunt or latches on and starts Drain, which deals unblockable damage and
 * heals the owner once per interval until time runs out or the target blocks. Each state change
 * runs locally through the static RPC method and is then sent to other peers when networked.
 * DiLatchFx is the per-target marker those RPCs add and remove, keyed by owner id, with a static
 * list used for round-wide clearing.
 */
namespace StandverseCards.Sections.Diamond;

using System.Collections;
using System.Collections.Generic;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

/// <summary>Highway Star: footprints chase the nearest rival in range; when they catch
/// the rival, the spirit latches on and siphons health to the caster until the latch
/// time runs out. The latched rival blocking shakes it off. Every networked bit is an
/// `[UnboundRPC]` on this type.</summary>
public class DiHighwayStarEffect : Technique
{
    /// <summary>
    /// Cine.Now time before which Update won't start a hunt. Launching, ending or failing a hunt
    /// sets it to now plus HsEvery, floored at 0.5 s.
    /// </summary>
    private float readyAt;
    /// <summary>
    /// The rival being drained. While it is set, Update starts no new hunt, and Drain stops if it
    /// stops matching its own target.
    /// </summary>
    private Player latched;
    /// <summary>
    /// Handle of the running Drain, kept so Caught and ReleaseOn can stop it.
    /// </summary>
    private Coroutine drain;
    private static readonly List<DiHighwayStarEffect> AllFx = new();

    /// <summary>New round: hunts come off cooldown a beat after spawn; every latch and
    /// its FX is gone.</summary>
    internal static void RearmAll()
    {
        foreach (var c in Object.FindObjectsOfType<DiHighwayStarEffect>())
        {
            c.readyAt = Cine.Now + 1f;
            c.latched = null;
            c.drain = null;
            // StopAllCoroutines skips Drain's cleanup tail, so the fields are reset by hand above
            // and ClearAll removes every latch marker.
            c.StopAllCoroutines();
        }
        DiLatchFx.ClearAll();
    }

    /// <summary>Drops the owner's latch on the target (putting the hunt on cooldown) and
    /// removes the latch FX.</summary>
    internal static void ReleaseOn(Player target, int ownerId)
    {
        var owner = Players.ById(ownerId);
        var c = owner != null ? owner.GetComponent<DiHighwayStarEffect>() : null;
        if (c != null && c.latched == target)
        {
            // Stopping the coroutine skips Drain's tail, so no DiHsEnd is sent from here; only the
            // local marker is released below.
            if (c.drain != null) c.StopCoroutine(c.drain);
            c.drain = null;
            c.latched = null;
            c.readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.HsEvery.Value);
        }
        // Runs even when the owner or its component is gone, so a marker can still be removed.
        DiLatchFx.Release(target, ownerId);
    }

    protected override void Awake()
    {
        base.Awake();
        AllFx.Add(this);
    }

    private void OnDestroy()
    {
        AllFx.Remove(this);
        // Removes every marker this owner left on any player, since Drain's own release dies with
        // the component.
        if (player != null) DiLatchFx.ReleaseOwner(player.playerID);
    }

    private void Update()
    {
        // Checks only every fifth frame; at 60 fps that is about 12 target searches per second.
        if (!IsLocal || !Alive || Cine.Now < readyAt || Time.frameCount % 5 != 0) return;
        if (StandRules.Evolved(player, "Highway Star") || !DiAim.CanAct(player)) return;
        // Only one hunt at a time: none while latched or while a footprint missile of this owner
        // is still alive.
        if (latched != null || DiMissile.Count(player, DiMissileKind.Footprints) > 0) return;
        var target = DiAim.Nearest(player, transform.position, Mathf.Max(2f, DiCfg.HsRange.Value), false);
        if (target == null) return;
        // Cooldown starts at launch, so a chase that never catches still waits HsEvery before the
        // next.
        readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.HsEvery.Value);
        var from = StandSpirit.PositionOf(player);
        var dir = ((Vector2)target.transform.position - from).normalized;
        DiMissile.Spawn(player, DiMissileKind.Footprints, target, from, dir);
        // Chase life is clamped to 0.5–10 s here and clamped again to 0.3–6 s for the animation;
        // e.g. HsChaseLife 8 gives a life of 8 but an animation of 6.
        var life = Mathf.Clamp(DiCfg.HsChaseLife.Value, 0.5f, 10f);
        // Applied locally first, because RPC_Others only reaches the other peers.
        DiHsChase(player.playerID, target.playerID, life);
        if (Players.Networked)
            NetworkingManager.RPC_Others(typeof(DiHighwayStarEffect), nameof(DiHsChase), player.playerID, target.playerID, life);
        DiLog.Once("hs_chase", $"Highway Star: first chase after player {target.playerID}.");
    }

    /// <summary>The hunt reached the body: latch on and siphon until the latch time runs
    /// out (or the rival gets shaken).</summary>
    internal void Caught(Player target, bool shaken)
    {
        if (!IsLocal || target == null) return;
        readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.HsEvery.Value);
        // A shaken catch, a dead owner, or a non-enemy target ends at once with shaken=true, so
        // peers show the shake-off sparks.
        if (shaken || !Alive || !DiAim.IsEnemy(player, target))
        {
            DiHsEnd(player.playerID, target.playerID, true);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHighwayStarEffect), nameof(DiHsEnd), player.playerID, target.playerID, true);
            return;
        }
        var secs = Mathf.Clamp(DiCfg.HsLatchSeconds.Value, 0.3f, 4f);
        latched = target;
        DiHsLatch(player.playerID, target.playerID, secs);
        if (Players.Networked)
            NetworkingManager.RPC_Others(typeof(DiHighwayStarEffect), nameof(DiHsLatch), player.playerID, target.playerID, secs);
        // Replaces any earlier drain so only one coroutine siphons at a time.
        if (drain != null) StopCoroutine(drain);
        drain = StartCoroutine(Drain(target, secs));
        DiLog.Once("hs_latch", $"Highway Star: first latch on player {target.playerID}.");
    }

    private IEnumerator Drain(Player target, float secs)
    {
        // Ticks come every 0.1–2 s. E.g. a 2 s latch with 0.5 s ticks fires at about 0.5, 1.0, 1.5
        // and 2.0 s: the final wait starts before end and is not cut short.
        var every = Mathf.Clamp(DiCfg.HsDrainEvery.Value, 0.1f, 2f);
        var end = Cine.Now + secs;
        var shaken = false;
        while (Cine.Now < end)
        {
            var wait = 0f;
            while (wait < every)
            {
                yield return null;
                // While the owner is frozen, the interval does not advance and end is pushed back
                // by TimeStop.Shift.
                if (!TimeStop.IsFrozen(player)) wait += Time.deltaTime;
                else end += TimeStop.Shift(Time.deltaTime);
                // A block on any frame shakes the latch off before the next tick.
                if (DiAim.Blocking(target)) { shaken = true; break; }
            }
            // Checked after each wait, so a change during the wait ends the latch without a final
            // tick.
            if (shaken || !Alive || !DiAim.IsEnemy(player, target) || latched != target) break;
            // Damage is max(0, HsDrain) × DiAim.Scale, and the owner heals the same amount.
            var dmg = Mathf.Max(0f, DiCfg.HsDrain.Value) * DiAim.Scale(player);
            DiNet.Unblockable(player, target, (Vector2)target.transform.position - (Vector2)transform.position, dmg);
            DiNet.Heal(player, dmg);
            DiHsTick(player.playerID, target.playerID);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHighwayStarEffect), nameof(DiHsTick), player.playerID, target.playerID);
        }
        // The tail runs only when the loop exits by itself, not when the coroutine is stopped from
        // outside.
        drain = null;
        latched = null;
        readyAt = Cine.Now + Mathf.Max(0.5f, DiCfg.HsEvery.Value);
        if (target != null)
        {
            DiHsEnd(player.playerID, target.playerID, shaken);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiHighwayStarEffect), nameof(DiHsEnd), player.playerID, target.playerID, shaken);
            if (shaken) DiLog.Once("hs_shaken", $"Highway Star was shaken off by player {target.playerID}'s block.");
        }
    }

    // ---------------- RPCs ----------------

    [UnboundRPC]
    public static void DiHsChase(int ownerID, int targetID, float seconds)
    {
        var owner = Players.ById(ownerID);
        var target = Players.ById(targetID);
        // A missing or dead owner plays nothing; a missing target leaves the direction at zero.
        if (owner == null || owner.data == null || owner.data.dead) return;
        StandSpirit.Play(owner, "split", Mathf.Clamp(seconds, 0.3f, 6f),
            target != null ? (Vector2)(target.transform.position - owner.transform.position) : Vector2.zero);
        if (BodyVisibility.Visible(owner))
            Fx.Ring(StandSpirit.PositionOf(owner), 0.2f, 1.8f, DiColors.A(DiColors.Highway, 0.8f), 0.25f);
    }

    [UnboundRPC]
    public static void DiHsLatch(int ownerID, int targetID, float seconds)
    {
        var owner = Players.ById(ownerID);
        var target = Players.ById(targetID);
        if (owner == null || target == null || target.data == null || target.data.dead) return;
        var dir = (Vector2)(target.transform.position - owner.transform.position);
        // If the latch animation can't play, the spirit chases the target for the same time
        // instead.
        if (!StandSpirit.Play(owner, "latch", seconds, dir, target))
        {
            var s = StandSpirit.Of(owner);
            if (s != null) s.Chase(target, seconds);
        }
        // The marker is attached whether or not the target is visible; only the flash and sound
        // depend on visibility.
        DiLatchFx.Attach(target, ownerID, seconds);
        if (!BodyVisibility.Visible(target)) return;
        Fx.Flash(target.transform.position, 2f, DiColors.A(DiColors.Highway, 0.75f), 0.15f);
        Sfx.Play("di_latch", 0.8f, 1f);
    }

    [UnboundRPC]
    public static void DiHsTick(int ownerID, int targetID)
    {
        var owner = Players.ById(ownerID);
        var target = Players.ById(targetID);
        if (owner == null || target == null || !BodyVisibility.Visible(target)) return;
        var at = (Vector2)target.transform.position;
        var hand = (Vector2)owner.transform.position;
        for (var i = 0; i < 4; i++)
            Fx.Spark(at + UnityEngine.Random.insideUnitCircle * 0.4f, (hand - at).normalized * UnityEngine.Random.Range(6f, 10f),
                0.12f, DiColors.A(DiColors.Highway, 0.9f), 0.35f, 18);
        Fx.Flash(hand, 1f, DiColors.A(new Color(0.55f, 1f, 0.6f), 0.5f), 0.12f);
        Sfx.Play("di_drain", 0.45f, UnityEngine.Random.Range(0.95f, 1.08f));
    }

    [UnboundRPC]
    public static void DiHsEnd(int ownerID, int targetID, bool shaken)
    {
        var owner = Players.ById(ownerID);
        var target = Players.ById(targetID);
        // Releases the marker and cancels a running latch or split animation, so a chase that ends
        // early also stops.
        if (target != null) DiLatchFx.Release(target, ownerID);
        if (owner != null && StandSpirit.IsPlaying(owner, "latch")) StandSpirit.Of(owner).Cancel();
        if (owner != null && StandSpirit.IsPlaying(owner, "split")) StandSpirit.Of(owner).Cancel();
        if (target == null || !BodyVisibility.Visible(target)) return;
        var at = (Vector2)target.transform.position;
        // A normal end shows nothing extra; only a shake-off gets sparks and a step sound.
        if (shaken)
        {
            Fx.Sparks(at, Vector2.up, 360f, 10, 4f, 9f, DiColors.A(DiColors.Highway, 0.9f), 0.3f, 0.12f);
            Sfx.Play("di_steps", 0.5f, 1.3f);
        }
    }
}

/// <summary>Footprints scattered around a latched rival until the latch ends; stripped
/// once the rival is dead.</summary>
public class DiLatchFx : MonoBehaviour
{
    /// <summary>
    /// Created lazily in Update, one per spot.
    /// </summary>
    private readonly List<SpriteRenderer> prints = new();
    /// <summary>
    /// Six spots, each x and y in [-0.7, 0.7] times the player radius, with z holding a rotation in
    /// degrees.
    /// </summary>
    private readonly List<Vector3> spots = new();
    private Player player;
    private int ownerId;
    private float until;
    private static readonly List<DiLatchFx> All = new();

    internal static void Attach(Player t, int ownerId, float seconds)
    {
        // Removes this owner's earlier marker first, so each owner has at most one marker per
        // target.
        Release(t, ownerId);
        var fx = t.gameObject.AddComponent<DiLatchFx>();
        fx.ownerId = ownerId;
        // Lives 0.2 s past the latch time, so the prints stay until the end RPC arrives or the
        // time lapses.
        fx.until = Cine.Now + seconds + 0.2f;
    }

    internal static void Release(Player t, int ownerId)
    {
        if (t == null) return;
        foreach (var fx in t.GetComponents<DiLatchFx>())
            if (fx.ownerId == ownerId) Destroy(fx);
    }

    internal static void ReleaseOwner(int ownerId)
    {
        foreach (var fx in All.ToArray())
            if (fx != null && fx.ownerId == ownerId) Destroy(fx);
    }

    internal static void ClearAll()
    {
        foreach (var fx in All.ToArray())
            if (fx != null) Destroy(fx);
        // Destroy is deferred to the end of the frame, so the list is emptied here rather than
        // left to OnDestroy.
        All.Clear();
    }

    private void Awake()
    {
        player = GetComponent<Player>();
        All.Add(this);
        // Seeded with the instance id, so the layout is fixed for this component's lifetime.
        var rng = new System.Random(GetInstanceID());
        for (var k = 0; k < 6; k++)
            spots.Add(new Vector3((float)(rng.NextDouble() * 1.4 - 0.7), (float)(rng.NextDouble() * 1.4 - 0.7), (float)(rng.NextDouble() * 360)));
    }

    private void Update()
    {
        // Destroys itself on expiry, when its player is gone, or when that player is dead;
        // OnDestroy then removes the sprites.
        if (player == null || Cine.Now >= until || player.data == null || player.data.dead)
        {
            Destroy(this);
            return;
        }
        var sprite = Fx.Sprite("di_foot", 0.5f, 0.5f);
        while (prints.Count < spots.Count)
        {
            // Falls back to the dot sprite when the footprint sprite isn't found.
            var r = Fx.MakeSprite("SV_DiPrint", sprite ?? Visuals.DotSprite, DiColors.A(DiColors.Highway, 0.9f), 18);
            BodyVisibility.SortWithBody(player, r, false);
            prints.Add(r);
        }
        var visible = BodyVisibility.Visible(player);
        var center = (Vector2)player.transform.position;
        var dist = Players.Radius(player);
        for (var k = 0; k < prints.Count; k++)
        {
            prints[k].enabled = visible;
            if (!visible) continue;
            var s = spots[k];
            prints[k].transform.position = new Vector3(center.x + s.x * dist, center.y + s.y * dist, 0f);
            prints[k].transform.rotation = Quaternion.Euler(0f, 0f, s.z);
            // Scale pulses between 0.26 and 0.34, with each print's phase offset by its index.
            prints[k].transform.localScale = Vector3.one * (0.3f + 0.04f * Mathf.Sin(Cine.Now * 10f + k));
        }
    }

    /// <summary>
    /// Hides the prints while the component is disabled.
    /// </summary>
    private void OnDisable()
    {
        foreach (var r in prints)
            if (r != null) r.enabled = false;
    }

    private void OnDestroy()
    {
        All.Remove(this);
        foreach (var r in prints)
            if (r != null) Destroy(r.gameObject);
        prints.Clear();
    }
}
