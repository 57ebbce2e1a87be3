using System;
using System.Collections.Generic;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.SteelBallRun
{
    /// <summary>
    /// The Saint's Corpse. Once a round has opened, and after a short delay, the
    /// local owner's corpse drops one holy part somewhere away from them. Any
    /// player who touches it takes it (SbHoly) and is healed. A part is only dealt
    /// while it is neither held nor already on the ground.
    /// </summary>
    public class SbCorpseEffect : MonoBehaviour
    {
        internal static int Live;

        private Player player;
        // When the body appears.
        private float spawnAt = -1f;
        private static readonly List<SbCorpseEffect> AllCorpse = new List<SbCorpseEffect>();

        void Awake()
        {
            player = GetComponent<Player>();
            AllCorpse.Add(this);
            Live++;
        }

        void OnDestroy()
        {
            AllCorpse.Remove(this);
            Live--;
            SbRelic.EndFor(player);
        }

        // ---- the round is open ----

        /// <summary>
        /// Schedules every locally owned corpse to drop its part ScAppear seconds from now.
        /// </summary>
        internal static void ArmAll()
        {
            foreach (SbCorpseEffect sc in AllCorpse)
            {
                if (sc == null || sc.player == null || sc.player.data == null)
                {
                    continue;
                }
                // Only the local owner's corpse is armed; remote corpses are set to -1 so they
                // never drop a part themselves. The delay is clamped to 0..10 seconds.
                sc.spawnAt = Players.IsLocal(sc.player.data) ? Time.time + Mathf.Clamp(SbSbrCfg.ScAppear.Value, 0f, 10f) : -1f;
            }
        }

        /// <summary>
        /// Cancels every pending drop.
        /// </summary>
        internal static void DisarmAll()
        {
            foreach (SbCorpseEffect sc in AllCorpse)
            {
                if (sc != null)
                {
                    sc.spawnAt = -1f;
                }
            }
        }

        void Update()
        {
            if (spawnAt < 0f || Time.time < spawnAt || player == null || player.data == null)
            {
                return;
            }
            // Cleared before the checks below, so a drop that is skipped because the owner is
            // dead, remote or not playing is not retried later in the round.
            spawnAt = -1f;
            if (player.data.dead || !Players.IsLocal(player.data) || !player.data.isPlaying)
            {
                return;
            }
            Spawn();
        }

        /// <summary>
        /// The dealing rule. Living corpse owners are ordered by player id; an owner
        /// at index n is dealt the n-th part that is neither held nor on the ground.
        /// Returns -1 when there is no such part.
        /// </summary>
        int ChoosePart()
        {
            List<int> ids = new List<int>();
            foreach (SbCorpseEffect sc in AllCorpse)
            {
                if (sc == null || sc.player == null || sc.player.data == null || sc.player.data.dead)
                {
                    continue;
                }
                ids.Add(sc.player.playerID);
            }
            ids.Sort();

            // An owner that is not found in the list (for example dead by now) falls back to index
            // 0 and competes for the first free part.
            int from = Mathf.Max(0, ids.IndexOf(player.playerID));
            int slot = 0;
            // Parts are numbered 0..8. With owners of ids 2, 5 and 7 and parts 0 and 1 held, the
            // owner of id 5 (index 1) gets part 3: the second free part after 2.
            for (int part = 0; part < 9; part++)
            {
                if (SbHoly.IsHeld(part) || SbRelic.OnGround(part))
                {
                    continue;
                }
                // slot counts only free parts, so the index applies to the free list and not to
                // the part numbers.
                if (slot++ == from)
                {
                    return part;
                }
            }
            return -1;
        }

        void Spawn()
        {
            int part = ChoosePart();
            // Every part is held or already on the ground: nothing to deal.
            if (part < 0)
            {
                SbLog.Once("sc_all_held", "Saint's Corpse: all nine corpse parts are held; no new part appears (a kill takes one).");
                return;
            }

            // It drops toward the middle of the map, never below its owner,
            // ScDistance away.
            Rect bounds = MapBounds.Get();
            Vector2 mine = player.transform.position;
            Vector2 fromHere = bounds.center - mine;
            // Clamping y at zero keeps the drop from ever going below its owner, even when the map
            // centre is lower.
            fromHere.y = Mathf.Max(fromHere.y, 0f);
            // When the owner stands at or near the centre there is no usable direction, so the
            // part goes straight up.
            Vector2 dir = fromHere.sqrMagnitude > 0.5f ? fromHere.normalized : Vector2.up;

            // Distance is clamped to 2..30 units, and the extra 1.5 units up lift it off the
            // floor.
            Vector2 to = mine + dir * Mathf.Clamp(SbSbrCfg.ScDistance.Value, 2f, 30f) + Vector2.up * 1.5f;
            to = MapBounds.Clamp(to, 3f);
            to = SbSbrUtil.OpenAir(to, 0.8f);

            // The id is paired with the owner's player id, and that pair is what Remove and the
            // pick RPC use to find this relic on every machine.
            int id = SbOrb.ReserveIds(1);
            // Runs locally as well as on the others, so every machine creates the same relic with
            // the same id and position.
            SbScSpawn(player.playerID, id, to.x, to.y, part);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbCorpseEffect), nameof(SbScSpawn), player.playerID, id, to.x, to.y, part);
            }
            SbLog.Once("sc_spawn", $"Saint's Corpse: the {SbHoly.NameOf(part)} appeared {Vector2.Distance(mine, to):0.#} units from its owner.");
        }

        [UnboundRPC]
        public static void SbScSpawn(int ownerID, int id, float x, float y, int part)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null || owner.data == null)
            {
                return;
            }
            // -1 as returnTo means a part that comes from a corpse is not handed back to anyone
            // when it is put away.
            SbRelic.Create(owner, id, new Vector2(x, y), part, -1);
            Sfx.Play("sb_relic", 0.7f, 1f);
            SbHolyText.Show(new Vector2(x, y) + Vector2.down * 1.3f, SbHoly.NameOf(part), SbHoly.Gold, 0.8f, 1.4f);
        }

        /// <summary>
        /// A relic was touched: it goes to whoever touched it, who is healed.
        /// </summary>
        [UnboundRPC]
        public static void SbScPick(int ownerID, int id, int pickerID, float x, float y, int part)
        {
            // The relic is removed before the picker is checked, so it disappears even when the
            // picker is no longer found on this machine.
            SbRelic.Remove(ownerID, id);

            Player picker = Players.ById(pickerID);
            Vector2 at = new Vector2(x, y);
            Fx.Flash(at, 3.4f, SbColors.A(SbHoly.Gold, 0.8f), 0.25f);
            Fx.Ring(at, 0.4f, 3.6f, SbColors.A(SbHoly.Gold, 0.9f), 0.35f);
            Sfx.Play("sb_relic", 0.9f, 1.3f);

            if (picker == null || picker.data == null)
            {
                return;
            }
            SbHoly.Give(pickerID, part);
            // A dead picker still gets the part, but is not healed.
            if (!picker.data.dead)
            {
                float heal = Mathf.Max(0f, SbSbrCfg.ScHeal.Value);
                if (heal > 0f && picker.data.healthHandler != null)
                {
                    picker.data.healthHandler.Heal(heal);
                }
            }
            SbHolyFx.Arrive(picker, at, part, true);
            SbLog.Once("sc_pick", $"Saint's Corpse: player {pickerID} took the {SbHoly.NameOf(part)} ({(pickerID == ownerID ? "its owner" : "another player")}); they hold {SbHoly.Parts(picker)}.");
        }
    }

    /// <summary>
    /// One golden relic resting somewhere in the map, the part it holds, and
    /// whose corpse it came out of. Any contact by any player takes it.
    /// </summary>
    public class SbRelic : MonoBehaviour
    {
        internal static readonly Color Halo = SbHoly.Gold;

        private Player owner;
        private int ownerId;
        private int id;
        private int part;
        private int returnTo = -1;
        private bool isOwner;
        private bool done;

        private Vector2 pos;
        private float age;
        private float sparkTimer;
        private SpriteRenderer body, glow, rays;

        private static readonly List<SbRelic> All = new List<SbRelic>();

        internal static void Create(Player owner, int id, Vector2 at, int part, int returnTo)
        {
            GameObject go = new GameObject("SV_SbRelic");
            SbRelic c = go.AddComponent<SbRelic>();
            c.owner = owner;
            c.ownerId = owner.playerID;
            c.id = id;
            // Part indices outside 0..8 are clamped, so at worst they become the first or last
            // part.
            c.part = Mathf.Clamp(part, 0, 8);
            c.returnTo = returnTo;
            // Only the machine that owns the corpse checks for contact; the others wait for the
            // pick RPC.
            c.isOwner = Players.IsLocal(owner.data);
            c.pos = at;

            c.rays = Fx.MakeSprite("SV_SbRelicRays", Visuals.StarSprite, SbColors.A(Halo, 0.55f), 13, go.transform);
            c.glow = Fx.MakeSprite("SV_SbRelicGlow", Visuals.GlowSprite, SbColors.A(Halo, 0.6f), 14, go.transform);
            c.body = Fx.MakeSprite("SV_SbRelicBody", SbHoly.PartSprite(c.part), Color.white, 16, go.transform);
            All.Add(c);

            Fx.Ring(at, 3f, 0.4f, SbColors.A(Halo, 0.85f), 0.35f);
            c.Draw();
        }

        /// <summary>
        /// A relic of this part still resting on the ground.
        /// </summary>
        internal static bool OnGround(int part)
        {
            foreach (SbRelic r in All)
            {
                if (r != null && !r.done && r.part == part)
                {
                    return true;
                }
            }
            return false;
        }

        internal static void Remove(int ownerId, int id)
        {
            // Iterates over a copy because OnDestroy removes entries from All.
            foreach (SbRelic r in All.ToArray())
            {
                if (r != null && r.ownerId == ownerId && r.id == id)
                {
                    Destroy(r.gameObject);
                }
            }
        }

        /// <summary>
        /// Puts relics away, handing each back to the player it returns to, if any.
        /// </summary>
        /// <param name="owner">
        /// When set, only that one corpse's relics; null puts them all away.
        /// </param>
        internal static void EndFor(Player owner)
        {
            foreach (SbRelic r in All.ToArray())
            {
                if (r == null)
                {
                    continue;
                }
                // A null owner matches every relic.
                if (owner != null && r.owner != owner)
                {
                    continue;
                }
                // GiveBack marks the relic done, so it can never be handed back twice.
                r.GiveBack();
                Destroy(r.gameObject);
            }
        }

        internal static void ClearAll()
        {
            EndFor(null);
            // All is cleared here because Destroy only runs OnDestroy at the end of the frame.
            All.Clear();
        }

        /// <summary>
        /// Removes every relic without handing any back.
        /// </summary>
        internal static void Wipe()
        {
            foreach (SbRelic r in All.ToArray())
            {
                if (r != null)
                {
                    Destroy(r.gameObject);
                }
            }
            All.Clear();
        }

        void GiveBack()
        {
            // Relics with returnTo below zero (every corpse drop) are destroyed without being
            // handed back.
            if (done || returnTo < 0)
            {
                return;
            }
            done = true;
            if (Players.ById(returnTo) != null)
            {
                SbHoly.Give(returnTo, part);
            }
        }

        void OnDestroy()
        {
            All.Remove(this);
        }

        void Update()
        {
            // Losing the owner removes the relic without handing it back.
            if (owner == null)
            {
                Destroy(gameObject);
                return;
            }
            age += Time.deltaTime;

            if (isOwner && !done)
            {
                Contact();
            }
            Draw();
        }

        // ---------- contact ----------

        void Contact()
        {
            Player taker = null;
            PlayerManager pm = PlayerManager.instance;
            if (pm == null || pm.players == null)
            {
                return;
            }
            // The same bob offset as Draw, so contact matches where the relic is drawn.
            Vector2 c = pos + Vector2.up * (Mathf.Sin(age * 2.2f) * 0.25f);
            // Anyone may take it; the owner is preferred when several touch it.
            foreach (Player p in pm.players)
            {
                if (p == null || p.data == null || p.data.dead || !p.gameObject.activeInHierarchy)
                {
                    continue;
                }
                // Reach is the player's radius plus 0.9 units.
                if (((Vector2)p.transform.position - c).magnitude > Players.Radius(p) + 0.9f)
                {
                    continue;
                }
                // The first player in range wins unless the owner is also in range, in which case
                // the owner takes it.
                if (taker == null || p == owner)
                {
                    taker = p;
                }
            }
            if (taker == null)
            {
                return;
            }

            // Set before the RPCs so that later frames never send a second pick for the same
            // relic.
            done = true;
            SbCorpseEffect.SbScPick(ownerId, id, taker.playerID, c.x, c.y, part);
            if (Players.Networked)
            {
                NetworkingManager.RPC_Others(typeof(SbCorpseEffect), nameof(SbCorpseEffect.SbScPick), ownerId, id, taker.playerID, c.x, c.y, part);
            }
        }

        // ---------- render ----------

        void Draw()
        {
            Vector2 c = pos + Vector2.up * (Mathf.Sin(age * 2.2f) * 0.25f);
            transform.position = new Vector3(c.x, c.y, 0f);

            // The relic grows in from zero to full size over its first 0.3 seconds.
            float grow = Mathf.Clamp01(age / 0.3f);
            body.transform.localScale = Vector3.one * (0.60f * 2.25f) * grow;
            body.transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Sin(age * 1.6f) * 8f);
            glow.transform.localScale = Vector3.one * (2.8f + 0.35f * Mathf.Sin(age * 4f)) * grow;
            rays.transform.localScale = Vector3.one * 3.4f * grow;
            rays.transform.rotation = Quaternion.Euler(0f, 0f, age * 25f);

            sparkTimer -= Time.deltaTime;
            if (sparkTimer > 0f)
            {
                return;
            }
            // Roughly eight sparks a second.
            sparkTimer = 0.12f;
            Fx.Spark(c + UnityEngine.Random.insideUnitCircle * 0.8f, Vector2.up * 1.5f, 0.1f, SbColors.A(Halo, 0.9f), 0.5f, 17);
        }
    }
}
