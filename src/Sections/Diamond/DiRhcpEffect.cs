/*
 * Implements a Stand that charges toward one armed electric shot, and a set of timed player
 * statuses that hook into movement, gravity, input and damage. The local owner's block, bullet-hit
 * and passive-timer paths all feed AddCharge. AddCharge arms StandGun and broadcasts the count to
 * DiRhcpAura, which draws the charge ring on every client. Zips, arcs and charge changes run
 * locally first and then go out as Unbound RPCs, so every client renders the same effects.
 * DiStatus keeps per-kind expiry times plus a shared FoldCount, which the Harmony prefixes read as
 * a cheap gate before looking up any component. DiReturn clears one attacker's effects from a
 * player when Return to Zero fires.
 */
using System.Collections.Generic;
using HarmonyLib;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;
using UnboundLib;
using UnboundLib.Networking;
using UnityEngine;

namespace StandverseCards.Sections.Diamond
{
    // ------------------------- Red Hot Chili Pepper (alt) --------------------------

    // Blocks that shock foes, landed regular shots and a passive timer build charges
    // toward one armed electric shot. Blocking zips the player along the aim up to
    // DiCfg.RcZipRange (wall-stopped) and the zip trail shocks every foe it crosses.
    // The armed shot chains lightning to foes near the impact.
    public class DiRhcpEffect : DiBlockHit
    {
        /// <summary>
        /// Stays -1 until Register succeeds, and StandsDown treats a negative value as "ability
        /// off", so an unregistered gun never charges or zips.
        /// </summary>
        internal static int Kind = -1;

        internal static void Register()
        {
            // Config multipliers are clamped before registration, so an RcDamageMult of 6
            // registers as 4 and an RcSpeedMult of 0.2 registers as 0.5.
            Kind = StandGun.Register(new StandGun.Kind
            {
                Name = "Red Hot Chili Pepper",
                DamageMult = Mathf.Clamp(DiCfg.RcDamageMult.Value, 1f, 4f),
                SpeedMult = Mathf.Clamp(DiCfg.RcSpeedMult.Value, 0.5f, 4f),
                Glow = DiColors.A(DiColors.Volt, 0.85f),
                GlowSize = 1.1f,
                OnBullet = (bullet, owner) =>
                {
                    // The trail component is added only once, even if OnBullet runs again for the
                    // same bullet object.
                    if (bullet.GetComponent<DiZapTrail>() == null) bullet.AddComponent<DiZapTrail>();
                    // Firing the armed shot resets the owner's ring locally; charges were already
                    // set to 0 when the shot armed.
                    var auraCmp = owner != null ? owner.GetComponent<DiRhcpAura>() : null;
                    if (auraCmp != null) auraCmp.Set(0, false);   // zap spent, ring back to empty
                    Sfx.Play("di_zap", 0.7f, 1.15f, 0f);
                },
                OnHit = (owner, target, point, _) => Chain(owner, target, point),
                OnHitFx = (owner, target, point) =>
                {
                    Fx.Flash(point, 2.6f, DiColors.A(DiColors.Volt, 0.9f), 0.15f);
                    // Four short random arcs, each 1.2 to 2.4 units long, burst out of the impact
                    // point.
                    for (int i = 0; i < 4; i++)
                        DiFx.Lightning(point, point + Random.insideUnitCircle.normalized
                            * Random.Range(1.2f, 2.4f), DiColors.A(DiColors.Volt, 0.9f), 0.1f, 0.15f, 4);
                    Sfx.Play("di_zap", 0.9f, 1f, 0f);
                },
            });
            // A negative result means the StandGun registry refused the kind, so the ability stays
            // inert for the session.
            if (Kind < 0)
                DiLog.Warn("rhcp_kind", "Red Hot Chili Pepper could not register its gun empowerment (StandGun full).");
        }

        /// <summary>
        /// Resets every live instance, and the passive timer restarts at least 0.5 s from now so no
        /// charge lands the instant a round starts.
        /// </summary>
        internal static void ResetAll()
        {
            foreach (var fx in Object.FindObjectsOfType<DiRhcpEffect>())
            {
                fx.charges = 0;
                fx.zipReady = 0f;
                fx.nextPassive = Cine.Now + Mathf.Max(0.5f, DiCfg.RcPassive.Value);
            }
            foreach (var aura in Object.FindObjectsOfType<DiRhcpAura>()) aura.Set(0, false);
        }

        /// <summary>
        /// The ability stops once the player has evolved past this Stand, or if registration
        /// failed.
        /// </summary>
        bool StandsDown => StandRules.Evolved(player, "Red Hot Chili Pepper") || Kind < 0;

        int charges;       // charges toward the next electric shot
        /// <summary>
        /// Both fields hold Cine.Now timestamps: the next passive charge tick and the earliest time
        /// another zip may start.
        /// </summary>
        float nextPassive, zipReady;

        /// <summary>
        /// The aura is created here so a DiRcCharge RPC that arrives for this player always finds a
        /// ring to update.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            if (GetComponent<DiRhcpAura>() == null) gameObject.AddComponent<DiRhcpAura>();
        }

        /// <summary>
        /// The aura lives on the same GameObject, so it is removed here to keep its pips from
        /// outliving the ability.
        /// </summary>
        protected override void OnDestroy()
        {
            base.OnDestroy();
            var aura = GetComponent<DiRhcpAura>();
            if (aura != null) Object.Destroy(aura);
        }

        /// <summary>
        /// Only the owning client works out the zip and its damage; other clients just replay the
        /// result through DiRcZip and DiRcArc.
        /// </summary>
        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || StandsDown || Cine.Now < zipReady || TimeStop.IsFrozen(player)) return;
            var aim = AimOwner();
            var origin = (Vector2)transform.position;
            float r = Players.Radius(player);

            // The zip range is clamped to between 1 and 15 units whatever the config says.
            float max = Mathf.Clamp(DiCfg.RcZipRange.Value, 1f, 15f);
            // The terrain cast reaches one body radius past the range so that a wall just beyond
            // the landing spot is still detected.
            float wall = Technique.CastTerrain(origin, aim, max + r, out _);
            // The landing spot keeps the body radius plus 0.15 of clearance from the wall.
            // Example: max 8, wall 5, r 0.5 gives want = min(8, 4.35) = 4.35.
            float want = Mathf.Min(max, wall - r - 0.15f);
            // Step back from the wall until the body fits inside the map.
            var target = origin;
            bool found = false;
            // The search walks back from the wall in 0.4 steps (4.35, 3.95, … 1.15) and stops
            // below 1, so a zip is never shorter than 1 unit.
            for (float s = want; s >= 1f; s -= 0.4f)
            {
                var tp = origin + aim * s;
                // A candidate is rejected if it falls outside the map or if a slightly shrunk body
                // (0.95 r) would overlap terrain.
                if (!MapBounds.Contains(tp) || Technique.OverlapsTerrain(tp, r * 0.95f)) continue;
                target = tp; found = true; break;
            }
            // When no spot fits, nothing happens and the cooldown is not spent.
            if (!found) return;

            zipReady = Cine.Now + Mathf.Max(0.5f, DiCfg.RcZipCooldown.Value);
            // The zip is applied locally first, and only then sent to the other clients.
            DiRcZip(player.playerID, origin.x, origin.y, target.x, target.y);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiRhcpEffect), nameof(DiRcZip),
                    player.playerID, origin.x, origin.y, target.x, target.y);
            // This must run after DiRcZip, which zeroes the local player's velocity; in the other
            // order the forward carry would be wiped out.
            DiNet.SetVelocity(player, aim * 9f);   // small forward carry

            // Zip trail: foes the line crosses are shocked.
            float damage = Mathf.Max(0f, DiCfg.RcZipDamage.Value) * DiAim.Scale(player);
            int hit = 0;
            foreach (var foe in DiAim.Enemies(player))
            {
                // Foes are tested against the whole origin-to-target segment, not just the end
                // point, so anyone the line passes through counts.
                float dist = Bullets.DistanceToSegment((Vector2)foe.transform.position, origin, target);
                // The hit width is the foe's own radius plus 0.8 units.
                if (dist > Players.Radius(foe) + 0.8f) continue;
                // A blocking foe takes no damage, but it still gets the arc and still counts
                // toward charges.
                if (!DiAim.Blocking(foe)) DiNet.Damage(player, foe, aim, damage);
                DiRcArc(target.x, target.y, foe.playerID);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(DiRhcpEffect), nameof(DiRcArc),
                        target.x, target.y, foe.playerID);
                hit++;
            }
            // Each shocked foe adds one charge until the shot arms. Example: need 3 and charges 1
            // with three foes crossed; the second charge arms the shot and the third is skipped.
            for (int i = 0; i < hit && !StandGun.IsArmed(player, Kind); i++) AddCharge();
            DiLog.Once("rhcp_zip", $"Red Hot Chili Pepper: first zip ({Vector2.Distance(origin, target):0.0} units, {hit} foe(s) shocked).");
        }

        [UnboundRPC]
        public static void DiRcZip(int playerID, float ax, float ay, float bx, float by)
        {
            // This runs on every client, and a dead or missing player is ignored.
            var p = Players.ById(playerID);
            if (p == null || p.data == null || p.data.dead) return;
            var from = new Vector2(ax, ay);
            var to = new Vector2(bx, by);
            Warp.MoveTo(p, to);
            // Only the owning client zeroes the velocity, since the owner's client drives that
            // body's physics.
            if (Players.IsLocal(p.data)) Warp.ScaleVelocity(p, 0f);
            StandSpirit.Play(p, "zip", 0.35f, to - from);
            // A hidden body is still moved and its spirit still plays; only the lightning and
            // sound are held back.
            if (!BodyVisibility.Visible(p)) return;   // hidden body: no lightning or sound
            DiFx.Lightning(from, to, DiColors.A(DiColors.Volt, 0.95f), 0.22f, 0.22f, 9);
            DiFx.Lightning(from, to, DiColors.A(DiColors.Volt, 0.7f), 0.1f, 0.18f, 6);
            Fx.Flash(from, 1.8f, DiColors.A(DiColors.Volt, 0.7f), 0.12f);
            Fx.Flash(to, 2.2f, DiColors.A(DiColors.Volt, 0.85f), 0.15f);
            Sfx.Play("di_zap", 0.85f, 1.25f, 0f);
        }

        /// <summary>
        /// Passive charging runs on the owner's client only; an RcPassive of zero or less turns it
        /// off.
        /// </summary>
        void Update()
        {
            if (!IsLocal || !Alive || StandsDown) return;
            float interval = DiCfg.RcPassive.Value;
            if (interval <= 0f || Cine.Now < nextPassive) return;
            // The next tick is scheduled before the CanAct check, so a tick that arrives while the
            // player cannot act is used up rather than retried every frame.
            nextPassive = Cine.Now + Mathf.Max(0.5f, interval);
            if (DiAim.CanAct(player) && !StandGun.IsArmed(player, Kind)) AddCharge();
        }

        // A regular shot landing also credits a charge.
        internal override void OnBulletHit(Player target, Vector2 point, ProjectileHit bullet)
        {
            if (StandsDown) return;
            // The armed electric shot never charges the next one.
            if (StandGun.KindOf(bullet.gameObject) == Kind) return;
            if (StandGun.IsArmed(player, Kind)) return;
            AddCharge();
        }

        /// <summary>
        /// Runs on the owner's client. The count wraps to 0 when full. Example: with need 4,
        /// charges go 1, 2, 3, and the fourth charge arms the shot and broadcasts 0 with armed =
        /// true.
        /// </summary>
        void AddCharge()
        {
            // The required count is clamped to between 1 and 10, so need 1 arms the shot on every
            // charge.
            int need = Mathf.Clamp(DiCfg.RcHits.Value, 1, 10);
            charges++;
            bool full = false;
            if (charges >= need)
            {
                charges = 0;
                full = true;
                // Arms exactly one shot, with a window of at least one second; DiRhcpAura.Set uses
                // the same clamp for its display timeout.
                StandGun.Arm(player, Kind, 1, Mathf.Max(1f, DiCfg.RcWindow.Value));
                DiLog.Once("rhcp_armed", "Red Hot Chili Pepper: first full charge (lightning shot armed).");
            }
            // The new count goes to every client so that all rings match.
            DiRcCharge(player.playerID, charges, full);
            if (Players.Networked)
                NetworkingManager.RPC_Others(typeof(DiRhcpEffect), nameof(DiRcCharge), player.playerID, charges, full);
        }

        /// <summary>
        /// Called from the armed shot's OnHit. The struck target is skipped because the bullet
        /// already hit it; every other foe within range of the impact takes chain damage, pushed
        /// away from the impact point.
        /// </summary>
        static void Chain(Player owner, Player target, Vector2 point)
        {
            float range = Mathf.Max(0f, DiCfg.RcChainRange.Value);
            float dmg = Mathf.Max(0f, DiCfg.RcChainDamage.Value) * DiAim.Scale(owner);
            foreach (var foe in DiAim.Enemies(owner))
            {
                if (foe == target) continue;
                // Range is measured from the impact point, not from the shooter.
                if (Vector2.Distance((Vector2)foe.transform.position, point) > range) continue;
                DiNet.Damage(owner, foe, (Vector2)foe.transform.position - point, dmg);
                DiRcArc(point.x, point.y, foe.playerID);
                if (Players.Networked)
                    NetworkingManager.RPC_Others(typeof(DiRhcpEffect), nameof(DiRcArc), point.x, point.y, foe.playerID);
            }
            DiLog.Once("rhcp_hit", $"Red Hot Chili Pepper: first lightning shot hit player {target.playerID}.");
        }

        /// <summary>
        /// Runs on every client. It updates the ring, and only when the shot arms does it add the
        /// spirit cue and sound.
        /// </summary>
        [UnboundRPC]
        public static void DiRcCharge(int playerID, int charges, bool armed)
        {
            var p = Players.ById(playerID);
            if (p == null) return;
            var aura = p.GetComponent<DiRhcpAura>();
            if (aura != null) aura.Set(charges, armed);
            if (!armed) return;
            // If the spirit has no "charge" animation to play, it flashes instead, so arming is
            // always visible.
            if (!StandSpirit.Play(p, "charge", 0.6f))
            {
                var spirit = StandSpirit.Of(p);
                if (spirit != null) spirit.Flash(1.2f);
            }
            if (BodyVisibility.Visible(p)) Sfx.Play("di_charge", 0.8f, 1f, 0f);
        }

        /// <summary>
        /// The arc's end point is read from the foe's position on each client, so it follows where
        /// that client currently shows the foe.
        /// </summary>
        [UnboundRPC]
        public static void DiRcArc(float x, float y, int targetID)
        {
            var foe = Players.ById(targetID);
            if (foe == null) return;
            var from = new Vector2(x, y);
            var to = (Vector2)foe.transform.position;
            DiFx.Lightning(from, to, DiColors.A(DiColors.Volt, 0.95f), 0.14f, 0.2f, 8);
            Fx.Flash(to, 1.8f, DiColors.A(DiColors.Volt, 0.8f), 0.12f);
        }
    }

    // Charge pips orbit the player; once the shot is armed, three pulsing pips
    // and small arcs crackle around them until the window runs out.
    public class DiRhcpAura : MonoBehaviour
    {
        /// <summary>
        /// Display-only state: it changes only through Set, plus the expiry check in LateUpdate.
        /// </summary>
        Player player;
        int charges;
        bool armed;
        /// <summary>
        /// armedUntil is computed from each client's own clock, so the ring times out on its own
        /// rather than waiting for a message.
        /// </summary>
        float armedUntil, nextArc;
        /// <summary>
        /// A pool of pip sprites that only grows; extra pips are disabled rather than destroyed.
        /// </summary>
        readonly List<SpriteRenderer> pips = new List<SpriteRenderer>();

        internal void Set(int charges, bool armed)
        {
            // A negative count is shown as zero pips.
            this.charges = Mathf.Max(0, charges);
            this.armed = armed;
            this.armedUntil = armed ? Cine.Now + Mathf.Max(1f, DiCfg.RcWindow.Value) : 0f;
        }

        void Awake()
        {
            player = GetComponent<Player>();
        }

        void LateUpdate()
        {
            if (player == null) return;
            bool vis = BodyVisibility.Visible(player);
            // The armed look ends once the local window passes, even if the shot was never fired.
            if (armed && Cine.Now > armedUntil) armed = false;
            // Armed shows 3 pips, otherwise the charge count capped at 6 (charges 8 shows 6), and
            // a hidden body shows none.
            int shown = vis ? (armed ? 3 : Mathf.Min(charges, 6)) : 0;
            while (pips.Count < shown)
                pips.Add(Fx.MakeSprite("SV_DiVoltPip", Visuals.GlowSprite, DiColors.A(DiColors.Volt, 0.9f), 18));

            var c = (Vector2)player.transform.position;
            float orbit = Players.Radius(player) + 0.45f;
            for (int i = 0; i < pips.Count; i++)
            {
                bool on = i < shown;
                pips[i].enabled = on;
                if (!on) continue;
                // Pips spin at 4 rad/s and are spaced evenly; with 3 pips each sits 2π/3 apart.
                float ang = Cine.Now * 4f + i * Mathf.PI * 2f / Mathf.Max(1, shown);
                pips[i].transform.position = new Vector3(c.x + Mathf.Cos(ang) * orbit, c.y + Mathf.Sin(ang) * orbit, 0f);
                // Armed pips pulse between 0.4 and 0.7 in scale, while charging pips stay at 0.4.
                pips[i].transform.localScale = Vector3.one
                    * (armed ? 0.55f + 0.15f * Mathf.Sin(Cine.Now * 30f + i) : 0.4f);
            }

            // Crackle arcs appear at most every 0.09 s, and only while the shot is armed and the
            // body is visible.
            if (!armed || !vis || Cine.Now < nextArc) return;
            nextArc = Cine.Now + 0.09f;
            float a = Random.Range(0f, Mathf.PI * 2f);
            // Each arc is a chord spanning 1.6 rad on a circle at 80% of the orbit radius,
            // starting at a random angle.
            DiFx.Lightning(c + new Vector2(Mathf.Cos(a), Mathf.Sin(a)) * orbit * 0.8f,
                c + new Vector2(Mathf.Cos(a + 1.6f), Mathf.Sin(a + 1.6f)) * orbit * 0.8f,
                DiColors.A(DiColors.Volt, 0.85f), 0.07f, 0.09f, 3);
        }

        /// <summary>
        /// Disabling the component only hides the pips; LateUpdate shows them again once it
        /// resumes.
        /// </summary>
        void OnDisable()
        {
            foreach (var pip in pips)
                if (pip != null) pip.enabled = false;
        }

        /// <summary>
        /// The pips are separate GameObjects, so they are destroyed here rather than left in the
        /// scene.
        /// </summary>
        void OnDestroy()
        {
            foreach (var pip in pips)
                if (pip != null) Object.Destroy(pip.gameObject);
            pips.Clear();
        }
    }

    // A live Stand bullet draws a trail of small jittering lightning branches.
    public class DiZapTrail : MonoBehaviour
    {
        /// <summary>
        /// The last point a trail segment was drawn from.
        /// </summary>
        Vector2 last;
        float next;
        bool started;

        void Update()
        {
            var p = (Vector2)transform.position;
            // The first frame only records the position, so no segment is drawn from the origin
            // point.
            if (!started) { started = true; last = p; return; }
            if (Cine.Now < next) return;
            next = Cine.Now + 0.03f;
            // A segment is drawn only when the bullet moved more than 0.2 units (squared 0.04)
            // since the last tick, and last is updated either way, so any smaller movement is
            // dropped.
            if ((p - last).sqrMagnitude > 0.04f)
                DiFx.Lightning(last, p, DiColors.A(DiColors.Volt, 0.85f), 0.09f, 0.12f, 3);
            last = p;
        }
    }

    // ------------------------------- Statuses ---------------------------------

    // Timed statuses on a player (melt, drunk, fold), each remembering who put it
    // there. Melt drips, drunk bubbles, and a folded player is wrapped in paper.
    public class DiStatus : MonoBehaviour
    {
        /// <summary>
        /// The enum values index the three per-kind arrays below, so there must be exactly three
        /// kinds.
        /// </summary>
        internal enum Kind { Melt, Drunk, Fold }

        /// <summary>
        /// Each entry is a Cine.Now expiry time; 0 or any past time means the status is inactive.
        /// </summary>
        readonly float[] until = new float[3];
        readonly float[] strength = new float[3];
        /// <summary>
        /// The player id of whoever last applied each kind, with -1 meaning nobody.
        /// </summary>
        readonly int[] ownerOf = { -1, -1, -1 };
        Player player;
        SpriteRenderer paper, glowA;
        float nextDrip, nextBubble, foldStart, seed;
        bool foldCounted;

        // Every live instance, for the round-end reset.
        static readonly List<DiStatus> All = new List<DiStatus>();
        /// <summary>
        /// The number of instances whose fold is currently counted; the Harmony prefixes skip all
        /// work while it is 0.
        /// </summary>
        internal static int FoldCount;   // Folded players right now (hold / lock gates)

        /// <summary>
        /// Dead targets are ignored. The duration is clamped to 0.05–4 s and can only extend the
        /// current expiry. Strength and owner are always replaced. Example: 2 s left, then Apply
        /// for 1 s keeps 2 s but takes the new strength and owner.
        /// </summary>
        internal static void Apply(Player target, Kind kind, int ownerId, float seconds, float amount)
        {
            if (target == null || target.data == null || target.data.dead) return;
            var s = target.GetComponent<DiStatus>() ?? target.gameObject.AddComponent<DiStatus>();
            int k = (int)kind;
            // The fold animation restarts only for a fresh fold; refreshing an active one keeps
            // its start time.
            if (kind == Kind.Fold && !s.Active(Kind.Fold)) s.foldStart = Cine.Now;
            s.until[k] = Mathf.Max(s.until[k], Cine.Now + Mathf.Clamp(seconds, 0.05f, 4f));
            s.strength[k] = amount;
            s.ownerOf[k] = ownerId;
            // Recount runs right away so that FoldCount gates the patches from this frame onward.
            s.Recount();
        }

        internal static bool Has(Player p, Kind kind)
        {
            var s = p != null ? p.GetComponent<DiStatus>() : null;
            return s != null && s.Active(kind);
        }

        internal static float Strength(Player p, Kind kind)
        {
            var s = p != null ? p.GetComponent<DiStatus>() : null;
            return (s != null && s.Active(kind)) ? s.strength[(int)kind] : 0f;
        }

        // Return to Zero: drop every effect with this ownerId.
        internal static void ClearFrom(Player target, int ownerId)
        {
            var s = target != null ? target.GetComponent<DiStatus>() : null;
            if (s == null) return;
            // Only kinds last applied by this owner expire, and a re-application by someone else
            // keeps its status.
            for (int i = 0; i < 3; i++) if (s.ownerOf[i] == ownerId) s.until[i] = 0f;
            s.Recount();
        }

        // Effect reset (round end): nobody is left folded or melting.
        internal static void ClearAll()
        {
            // The list is copied before destroying, and FoldCount is zeroed directly. The Max(0,
            // …) in Recount keeps later OnDestroy decrements from pushing it below zero.
            foreach (var s in All.ToArray()) if (s != null) Object.Destroy(s);
            All.Clear();
            FoldCount = 0;
        }

        /// <summary>
        /// Active while now is strictly before the expiry.
        /// </summary>
        internal bool Active(Kind kind) => Cine.Now < until[(int)kind];

        // Keep FoldCount synced with the fold timer + how many instances hold one.
        void Recount()
        {
            // foldCounted records whether this instance is currently counted, so each instance
            // adds at most one to FoldCount.
            bool a = Active(Kind.Fold);
            if (a && !foldCounted) FoldCount++;
            if (!a && foldCounted) FoldCount = Mathf.Max(0, FoldCount - 1);
            foldCounted = a;
        }

        void Awake()
        {
            player = GetComponent<Player>();
            // A random 0–10 phase keeps the wobble and bubble motion from lining up across
            // players.
            seed = Random.value * 10f;
            All.Add(this);
        }

        void Update()
        {
            // A dead or removed player takes its statuses with it.
            if (player == null || player.data == null || player.data.dead) { Object.Destroy(this); return; }
            Recount();   // fold timer runs out without any other gate firing
            bool melt = Active(Kind.Melt), drunk = Active(Kind.Drunk), fold = Active(Kind.Fold);
            // Once all three statuses have run out, the component removes itself.
            if (!(melt || drunk || fold)) { Object.Destroy(this); return; }

            bool vis = BodyVisibility.Visible(player);
            var c = (Vector2)transform.position;
            float r = Players.Radius(player);
            // DrawFold runs before the visibility return so that it can hide the paper when the
            // body is hidden.
            DrawFold(vis, c, r);
            if (!vis) return;

            if (melt && Cine.Now >= nextDrip)
            {
                nextDrip = Cine.Now + 0.09f;
                Fx.Spark(c + new Vector2(Random.Range(-r, r) * 0.8f, -r * 0.2f),
                    Vector2.down * Random.Range(2f, 5f), 0.13f, DiColors.A(DiColors.Melt, 0.85f), 0.35f, 18);
            }
            if (drunk && Cine.Now >= nextBubble)
            {
                nextBubble = Cine.Now + 0.16f;
                Fx.Ring(c + new Vector2(Mathf.Sin(Cine.Now * 5f + seed) * r * 0.6f, r + 0.35f),
                    0.05f, 0.35f, DiColors.A(DiColors.Amber, 0.75f), 0.4f);
            }
        }

        /// <summary>
        /// The paper grows over 0.12 s and narrows in the last 0.1 s. Example: at the start open is
        /// 0.2, after 0.12 s it is 1, and with 0.05 s left it is 0.6. The height stays at 3 r
        /// throughout.
        /// </summary>
        void DrawFold(bool vis, Vector2 c, float r)
        {
            if (!Active(Kind.Fold))
            {
                if (paper != null) paper.enabled = false;
                if (glowA != null) glowA.enabled = false;
                return;
            }
            // The sprites are created on the first fold and reused after that.
            if (paper == null)
            {
                paper = Fx.MakeSprite("SV_DiPaper", Fx.Sprite("di_paper") ?? Visuals.DotSprite,
                    Color.white, 30);
                glowA = Fx.MakeSprite("SV_DiPaperGlow", Visuals.GlowSprite,
                    DiColors.A(DiColors.Enigma, 0.4f), 29);
                BodyVisibility.SortWithBody(player, paper, false);
                BodyVisibility.SortWithBody(player, glowA, false);
            }
            paper.enabled = glowA.enabled = vis;
            if (!vis) return;

            float grow = Mathf.Clamp01((Cine.Now - foldStart) / 0.12f);
            float left = until[(int)Kind.Fold] - Cine.Now;
            float unfold = Mathf.Clamp01(1f - left / 0.1f);        // last beat: it unfolds away
            float open = Mathf.Lerp(0.2f, 1f, grow) * (1f - 0.8f * unfold);
            float size = r * 3f;
            paper.transform.position = new Vector3(c.x, c.y, 0f);
            paper.transform.localScale = new Vector3(size * open, size, 1f);
            // The paper rocks by up to ±4 degrees.
            paper.transform.rotation = Quaternion.Euler(0f, 0f, 4f * Mathf.Sin(Cine.Now * 9f + seed));
            glowA.transform.position = paper.transform.position;
            glowA.transform.localScale = Vector3.one * size * 1.3f;
        }

        void OnDisable()
        {
            // Zeroing the timers makes a disabled status drop out of FoldCount; re-enabling it
            // shows nothing until Apply runs again.
            for (int i = 0; i < 3; i++) until[i] = 0f;
            Recount();   // a disabled status no longer counts as folded
            if (paper != null) paper.enabled = false;
            if (glowA != null) glowA.enabled = false;
        }

        void OnDestroy()
        {
            // The timers are cleared before Recount so that this instance's fold is removed from
            // FoldCount.
            for (int i = 0; i < 3; i++) until[i] = 0f;
            Recount();
            All.Remove(this);
            if (paper != null) Object.Destroy(paper.gameObject);
            if (glowA != null) Object.Destroy(glowA.gameObject);
        }
    }

    // Local player's movement under statuses: fold freezes it and skips the
    // original update, melt drags it, drunk makes it wobble.
    [HarmonyPatch(typeof(PlayerVelocity), "FixedUpdate")]
    static class DiStatusMovePatch
    {
        /// <summary>
        /// Only the local player is affected; any other player, or a player without DiStatus, runs
        /// the original unchanged.
        /// </summary>
        static bool Prefix(CharacterData ___data, ref Vector2 ___velocity)
        {
            try
            {
                if (___data == null || ___data.player == null || !Players.IsLocal(___data)) return true;
                var s = ___data.player.GetComponent<DiStatus>();
                if (s == null) return true;
                if (s.Active(DiStatus.Kind.Fold))
                {
                    ___velocity = Vector2.zero;
                    // sinceGrounded is held at 0 while folded.
                    ___data.sinceGrounded = 0f;
                    return false;   // skip the original: no controlled horizontal move
                }
                if (s.Active(DiStatus.Kind.Melt))
                {
                    // Melt strength is clamped to 0–0.8, so x velocity is scaled by at least 0.8
                    // each fixed step. Example: strength 0.8 gives ×0.8 per step, compounding.
                    float slow = Mathf.Clamp(DiStatus.Strength(___data.player, DiStatus.Kind.Melt), 0f, 0.8f);
                    ___velocity.x *= 1f - 0.25f * slow;   // heavy drag
                }
                if (s.Active(DiStatus.Kind.Drunk))
                {
                    float wobble = DiStatus.Strength(___data.player, DiStatus.Kind.Drunk);
                    // The drunk sway is offset by playerID so that players drift out of phase, and
                    // it adds strength × fixedDeltaTime per step.
                    ___velocity.x += Mathf.Sin(Cine.Now * 6.2f + ___data.player.playerID)
                        * wobble * Time.fixedDeltaTime;
                }
            }
            catch (System.Exception e) { DiLog.Warn("status_move", "Status movement failed: " + e.Message); }
            // After melt or drunk, and after any caught exception, the original movement update
            // still runs.
            return true;
        }
    }

    // Folded target: no gravity either — hold the exact spot. Runs only while
    // someone is folded.
    [HarmonyPatch(typeof(Gravity), "FixedUpdate")]
    static class DiFoldGravityPatch
    {
        static bool Prefix(CharacterData ___data)
        {
            // The FoldCount check is a fast path that avoids a component lookup on every gravity
            // tick.
            if (DiStatus.FoldCount == 0) return true;
            try
            {
                // Gravity is skipped only for the local player while folded.
                return !(___data != null && ___data.player != null && Players.IsLocal(___data)
                    && DiStatus.Has(___data.player, DiStatus.Kind.Fold));
            }
            catch (System.Exception e) { DiLog.Warn("fold_grav", "Fold gravity hold failed: " + e.Message); return true; }
        }
    }

    // Folded local player: input is reset and the input update is skipped while
    // the fold lasts.
    [HarmonyPatch(typeof(GeneralInput), "Update")]
    static class DiFoldInputPatch
    {
        static bool Prefix(GeneralInput __instance, CharacterData ___data)
        {
            if (DiStatus.FoldCount == 0) return true;
            try
            {
                if (___data == null || ___data.player == null || !Players.IsLocal(___data)) return true;
                if (!DiStatus.Has(___data.player, DiStatus.Kind.Fold)) return true;
                // Input is reset before the update is skipped, so nothing held down from before
                // the fold keeps acting.
                __instance.ResetInput();
                return false;   // reset every input until the hold ends
            }
            catch (System.Exception e) { DiLog.Warn("fold_input", "Fold input lock failed: " + e.Message); return true; }
        }
    }

    // Folded target: DiCfg.EnDamageTaken is a multiplier on incoming damage.
    [HarmonyPatch(typeof(HealthHandler), "DoDamage")]
    static class DiFoldDamagePatch
    {
        /// <summary>
        /// Unlike the other patches this one has no local check, so it scales damage for any folded
        /// player. Example: an EnDamageTaken of 1.5 turns a damage vector of length 30 into 45.
        /// </summary>
        static void Prefix(CharacterData ___data, ref Vector2 damage)
        {
            if (DiStatus.FoldCount == 0) return;
            try
            {
                if (___data == null || ___data.player == null) return;
                if (!DiStatus.Has(___data.player, DiStatus.Kind.Fold)) return;
                damage = damage * Mathf.Clamp(DiCfg.EnDamageTaken.Value, 0f, 3f);
            }
            catch (System.Exception e) { DiLog.Warn("fold_dmg", "Fold damage scale failed: " + e.Message); }
        }
    }

    // Return to Zero: every Diamond effect the returner put on their target swaps back.
    internal static class DiReturn
    {
        /// <summary>
        /// The flag keeps OnReturned from being subscribed twice if Hook is called more than once.
        /// </summary>
        static bool hooked;

        internal static void Hook()
        {
            if (hooked) return;
            hooked = true;
            StandCounters.ReturnedToZero += OnReturned;
        }

        static void OnReturned(Player returner, Player attacker)
        {
            try
            {
                if (returner == null || attacker == null) return;
                // Each clear below is limited to effects placed by this attacker on the returner.
                int attackerId = attacker.playerID;
                DiStatus.ClearFrom(returner, attackerId);
                DiBombMark.ClearOn(returner, attackerId);
                // Note the argument order: attacker first, then returner.
                DiKillerQueenEffect.Defuse(attacker, returner);
                DiGlyph.ClearOn(returner, attackerId);
                DiHeavy.ClearOn(returner, attackerId);
                DiHighwayStarEffect.ReleaseOn(returner, attackerId);
                DiLog.Once("rtz", $"Return to Zero undid player {attackerId}'s Diamond effects on player {returner.playerID}.");
            }
            catch (System.Exception e) { DiLog.Warn("rtz", "Return to Zero cleanup: " + e.Message); }
        }
    }
}
