using UnityEngine;
using HarmonyLib;
using UnboundLib;
using StandverseCards.Core;
using StandverseCards.Util;
using StandverseCards.Weapons;
using System.Collections.Generic;
using UnboundLib.Networking;

namespace StandverseCards.Sections.OverHeaven
{
    // Tusk Act 4: the Infinite Rotation. Horse Power fills over time, faster
    // with the fighter's momentum and with landed hits. Once full, fire +
    // block casts the Infinite Rotation: a shot that spends no ammo.
    // While full, the owner breaks opponent time stops (MoverFor) and can
    // ride walls: moving into a surface in the air since the last landing
    // drives the velocity along it for a limited time, refilled on ground.
    public class OhTuskEffect : Technique, IOhReset
    {
        // the run's own speed
        internal const float RunVelocity = 13.7f;
        private const int PowerSteps = 10;

        float power;
        bool full;
        int castFrame = -1;
        int sentStep;
        Vector2 seenVel;
        float shownPower; // peers' HUD sync
        bool rectOn;        // the rectangle's light (peer display of shown steps)
        float rectClock;
        SpriteRenderer rect, rectGlow;
        bool charged;
        SpriteRenderer horse;
        float horseAlpha;
        float horseClock;
        Vector2 horseLastPos;
        float horseFacing = 1f;
        const int HorseFrames = 6;
        const int RectStages = 6;
        WeaponHud hud;
        Gun hudGun;
        GunAmmo hudAmmo;
        static readonly Sprite[] HorseFrameSprites = new Sprite[HorseFrames];
        static readonly Sprite[] RectFrames = new Sprite[RectStages];
        // lazy + bounded: if a GunAmmo field is renamed the display just
        // shows no ammo, never a throw
        static AccessTools.FieldRef<TO, TF> Ref<TO, TF>(string field) where TO : class
        {
            // A missing field gives null; callers check for null before reading.
            try { return AccessTools.FieldRefAccess<TO, TF>(field); }
            catch (System.Exception e)
            {
                OhLog.Warn("tusk_ammo_ref", "Tusk Act 4: no " + typeof(TO).Name + "." + field + " (" + e.Message + "); the nail display shows no ammo.");
                return null;
            }
        }
        static readonly AccessTools.FieldRef<GunAmmo, int> CurrentAmmo = Ref<GunAmmo, int>("currentAmmo");
        static readonly AccessTools.FieldRef<GunAmmo, UnityEngine.UI.Image> ReloadRing = Ref<GunAmmo, UnityEngine.UI.Image>("reloadRing");
        static Sprite Frame(Sprite[] cache, string prefix, int index, int first)
        {
            int k = index - first;
            if (k < 0 || k >= cache.Length) return null;
            // Frames load on first use and stay cached for all instances; indexes outside the
            // cache give null.
            return cache[k] != null ? cache[k] : (cache[k] = Fx.Sprite(prefix + index, 0.5f, 0.5f));
        }

        protected override void Awake()
        {
            base.Awake();
            OhReset.All.Add(this);
            wallLeft = WallSeconds;
        }
        // the owner's PlayerVelocity mapped to its effect
        internal static readonly System.Collections.Generic.Dictionary<PlayerVelocity, OhTuskEffect> Riders =
            new System.Collections.Generic.Dictionary<PlayerVelocity, OhTuskEffect>();
        PlayerVelocity registered;
        void Start()
        {
            // tagging only the owner
            if (IsLocal && data != null && data.playerVel != null) { registered = data.playerVel; Riders[registered] = this; }
            // the shared bead-HUD instance, priority 1
            hud = Weapons.WeaponKit.Claim(player, "Tusk Act 4", 1, OhColors.A(StandverseCards.Sections.SteelBallRun.SbNailFx.Pip, 0.95f), 3, 0, this, false, true, 1);
        }
        void OnDestroy()
        {
            OhReset.All.Remove(this);
            if (registered != null) Riders.Remove(registered);
            if (player != null) OhRotations.RemoveOwner(player.playerID);
            if (player != null) Weapons.WeaponKit.Release(player, "Tusk Act 4");
            if (rect != null) Destroy(rect.gameObject);
            if (rectGlow != null) Destroy(rectGlow.gameObject);
            if (horse != null) Destroy(horse.gameObject);
        }
        void OnDisable()
        {
            // Clearing the ride times makes the next enable send a fresh wall state.
            wallOn = false; sentRide = false; lastRideAt = -10f;
            rectOn = false;
            if (rect != null) rect.enabled = false;
            if (rectGlow != null) rectGlow.enabled = false;
            if (horse != null) horse.enabled = false;
            horseAlpha = 0f;
        }
        public void ResetPoint(bool battleStart)
        {
            power = StartCharge;
            full = false;
            charged = false;
            sentStep = 0;
            shownPower = StartCharge;
            rectOn = false;
            horseAlpha = 0f;
            wallLeft = WallSeconds;
            lastRideAt = -10f;
            sentRide = false;
            wallOn = false;
        }
        // settings
        static float WallSeconds { get => Mathf.Clamp(OhCfg.TkWallSeconds.Value, 0f, 4f); }
        internal static float ChargeSeconds { get => Mathf.Clamp(OhCfg.TkChargeSeconds.Value, 0.5f, 10f); }
        internal static float PassiveSeconds { get => Mathf.Clamp(OhCfg.TkPassiveSeconds.Value, 1f, 60f); }
        internal static float StartCharge { get => Mathf.Clamp(OhCfg.TkStartCharge.Value, 0f, 0.95f); }
        void Update()
        {
            try
            {
                WallVisual();
                if (IsLocal) { SendRideState(); HorsePower(); }
                HudAndRect();
            }
            catch (System.Exception e) { OhLog.Warn("tusk", "Tusk Act 4: " + e); }
        }
        internal void SeeVelocity(Vector2 v) => seenVel = v;

        // the rate side: the fighter's momentum, 0..1 (a fast fall can read
        // more) folded into the rate - a settled fighter gets the passive
        // trickle, a runner the ChargeSeconds pace
        float Momentum()
        {
            float sp = data.stats != null ? Mathf.Clamp(data.stats.movementSpeed, 0.3f, 3f) : 1f;
            float run = RunVelocity * sp;
            float share = Mathf.Clamp(OhCfg.TkRunShare.Value, 0.3f, 1.2f);
            // Riding a wall within the last 0.15s counts as full momentum, so the meter fills on
            // the wall.
            if (Cutscene.Cine.Now - lastRideAt < 0.15f) return 1f; // wallrunning is running - the rectangle fills on the wall
            // a fast fall counts as momentum
            if (data.isGrounded) return Mathf.Abs(seenVel.x) >= run * share ? 1f : 0f;
            // A fall faster than TkFallSpeed returns the fall boost, which is at least 1 and can
            // reach 4, so a steep drop can charge faster than a run.
            if (seenVel.y <= -Mathf.Clamp(OhCfg.TkFallSpeed.Value, 4f, 60f))
                return Mathf.Clamp(OhCfg.TkFallBoost.Value, 1f, 4f);
            return Mathf.Abs(seenVel.x) >= run * share ? 1f : 0f;
        }
        // OPPONENT-stop only: our own stop never blocks Horse Power
        bool InEnemyStop() => StandverseCards.Core.TimeStop.Active && !StandverseCards.Core.TimeStop.IsStopping(player);
        void HorsePower()
        {
            // A frozen or dead owner neither charges nor casts.
            if (!Alive || OhShots.StandKind < 0 || TimeStop.IsFrozen(player)) return;
            if (full)
            {
                if (Casting(player)) Cast();
                return;
            }
            if (InEnemyStop()) return; // no charging during an opponent's stop (own stops still charge)
            // Two rates add: the passive trickle fills in PassiveSeconds and full momentum adds a
            // fill in ChargeSeconds. Example: passive 20s, charge 4s, running at HolyRate 1 gives
            // 0.05 + 0.25 = 0.3 per second, so full in about 3.3s.
            power += Time.deltaTime * HolyRate * (1f / PassiveSeconds + Momentum() / ChargeSeconds);
            CheckFull();
        }
        // the cast view: full (or cast this frame) AND a fresh block AND a
        // shot held, read from the owner's input only
        internal static bool Casting(Player p)
        {
            var e = p != null ? p.GetComponent<OhTuskEffect>() : null;
            GeneralInput input = e != null && e.IsLocal ? e.data.input : null;
            // Only the local owner's input counts; on a peer e.IsLocal is false and this always
            // returns false.
            return input != null && (e.full || e.castFrame == Time.frameCount)
                && input.shieldWasPressed && input.shootIsPressed;
        }
        void Cast()
        {
            Gun g = data.weaponHandler != null ? data.weaponHandler.gun : null;
            if (g == null || !g.gameObject.activeInHierarchy) return;
            bool fired;
            try { fired = g.Attack(0f, true, StandGun.Tag(1f, OhShots.StandKind), 1f, false); }
            catch (System.Exception e) { OhLog.Warn("tusk_cast", "Tusk Act 4: the Infinite Rotation shot failed: " + e.Message); return; }
            // A shot that did not fire leaves power and full untouched, so the player can try
            // again next frame.
            if (!fired) return; // nothing fired: stay full
            full = false;
            // castFrame lets Casting still report true on the frame of the cast, after full has
            // already been cleared.
            castFrame = Time.frameCount;
            power = 0f;
            SendPower(true);
            OhLog.Once("tusk_cast", "Tusk Act 4: fire + block cast the Infinite Rotation.");
        }
        // +HP only for our own landed bullet (a teammate's is theirs)
        internal static void OnNailLanded(Player owner)
        {
            var e = owner != null ? owner.GetComponent<OhTuskEffect>() : null;
            // Only the local owner adds hit power; a full meter, no stand kind or an opponent's
            // time stop ignore the hit.
            if (e == null || !e.IsLocal || !e.Alive || e.full || OhShots.StandKind < 0 || e.InEnemyStop()) return;
            e.power += Mathf.Clamp(OhCfg.TkPerHit.Value, 0f, 1f) * e.HolyRate;
            OhLog.Once("tusk_hit_power", "Tusk Act 4: a landed hit added " + OhCfg.TkPerHit.Value.ToString("0.##") + " Horse Power.");
            e.CheckFull();
        }
        // Holy power scales Horse Power's rate
        float HolyRate { get => 1f + 0.5f * StandverseCards.Sections.SteelBallRun.SbHoly.F(player); }
        void CheckFull()
        {
            // Clamping first keeps a hit bonus from pushing power past 1, so the HUD and the sent
            // step never exceed full.
            power = Mathf.Clamp01(power);
            // The !full test makes the full RPC and log fire once per charge, even if CheckFull
            // runs again at 1.
            if (power >= 1f && !full)
            {
                full = true;
                // The owner calls the RPC handler on itself so its own charged flag and burst
                // match what peers get.
                OhTkFull(player.playerID, true);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhTuskEffect), nameof(OhTkFull), player.playerID, true);
                OhLog.Once("tusk_arm", "Tusk Act 4: Horse Power full (on its own in " + PassiveSeconds.ToString("0.#") + "s, faster with momentum and hits); fire + block casts the Infinite Rotation.");
            }
            SendPower(false);
        }
        // the stop break: a charged Tusk moves through stops
        internal static float MoverFor(Player p)
        {
            if (p == null || !OhCfg.TkBreakStops.Value) return 0f;
            var e = p.GetComponent<OhTuskEffect>();
            return e != null && e.charged ? 1f : 0f;
        }
        void SendPower(bool force)
        {
            // The 0.0001 epsilon keeps float error from dropping a step: 0.7 * 10 can land just
            // under 7 and floor to 6. Example: power 0.7 gives step 7, power 1 gives step 10.
            int step = Mathf.FloorToInt(power * PowerSteps + 0.0001f);
            shownPower = power;
            // Peers get a message only when the tenth-step changes, so a full charge sends at most
            // about ten power RPCs; a cast forces the send so the drop to zero always reaches
            // peers.
            if (!force && step == sentStep) return;
            sentStep = step;
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhTuskEffect), nameof(OhTkPower), player.playerID, step);
        }
        [UnboundRPC]
        public static void OhTkPower(int playerID, int step)
        {
            var p = Players.ById(playerID);
            var e = p != null ? p.GetComponent<OhTuskEffect>() : null;
            if (e == null) return;
            e.shownPower = Mathf.Clamp01(step / (float)PowerSteps);
            // 0 = the cast/reset's drain
            if (step == 0) { e.rectOn = false; e.charged = false; }
        }
        [UnboundRPC]
        public static void OhTkFull(int playerID, bool on)
        {
            var p = Players.ById(playerID);
            var e = p != null ? p.GetComponent<OhTuskEffect>() : null;
            // A dead player gets no gold look, so a late full message cannot light a corpse.
            if (e == null || p.data == null || p.data.dead) return;
            e.rectOn = on;
            e.charged = on;
            if (!on) return;
            e.shownPower = 1f;
            e.rectClock = 0f;
            if (!BodyVisibility.Visible(p)) return;
            Vector2 barrel = e.Fingertip(out Vector2 aim);
            Sprite golden = Fx.Sprite("oh_goldrect", 0.5f, 0.5f);
            if (golden != null) Fx.Spinner(golden, barrel, 2.6f * Players.Radius(p), OhColors.A(OhColors.Gold, 0.9f), 0.45f, -200f, 19);
            Fx.Ring(barrel, 0.2f, 2.4f, OhColors.A(OhColors.Gold, 0.85f), 0.35f);
            Fx.Sparks(barrel, Vector2.up, 360f, 12, 4f, 11f, OhColors.A(OhColors.Gold, 0.9f), 0.35f, 0.12f);
            if (e.horse != null && e.horseAlpha > 0.05f) Fx.Beam(e.horse.transform.position, barrel, 0.22f, OhColors.A(OhColors.Gold, 0.7f), 0.25f);
            Sfx.Play("oh_nail", 0.7f, 0.75f, 0f);
        }
        // the cast beat: clears the charged look and plays the Infinite
        // Rotation's stand clip and effects
        internal static void OnInfiniteShot(Player owner, Vector2 at, Vector2 dir)
        {
            var e = owner != null ? owner.GetComponent<OhTuskEffect>() : null;
            if (e != null) { e.rectOn = false; e.charged = false; e.shownPower = 0f; e.horseAlpha = 0f; }
            if (owner == null || !BodyVisibility.Visible(owner)) return;
            StandSpirit.Play(owner, "infinite", 0.7f, dir);
            Sprite storm = Fx.Sprite("oh_infinite", 0.5f, 0.5f);
            if (storm != null)
                Fx.Spinner(storm, at, 3.2f, OhColors.A(Color.white, 0.85f), 0.4f, -900f, 19);
            Fx.Ring(at, 0.3f, 3.4f, OhColors.A(OhColors.Gold, 0.85f), 0.3f);
            Fx.Shake(dir * 0.8f);
            Sfx.Play("oh_nail", 1f, 0.8f, 0f);
            OhLog.Once("tusk_fire", "Tusk Act 4 fired the Infinite Rotation.");
        }

        // the HUD bead group (the shared WeaponHud)
        void HudAndRect()
        {
            bool vis = data != null && !data.dead && BodyVisibility.Visible(player);
            float shown = IsLocal ? power : shownPower;
            bool gold = IsLocal ? full : rectOn;
            if (hud != null)
            {
                // GunAmmo is cached per gun swap
                Gun gun = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
                if (gun != hudGun) { hudGun = gun; hudAmmo = gun != null ? gun.GetComponentInChildren<GunAmmo>(true) : null; }
                int max = hudAmmo != null ? Mathf.Max(0, hudAmmo.maxAmmo) : 0;
                // Without the ammo field the beads show a full magazine rather than throwing.
                int now = hudAmmo != null && CurrentAmmo != null ? Mathf.Clamp(CurrentAmmo(hudAmmo), 0, max) : max;
                // while reloading the ring shows the reload ring's fill and
                // the beads go dark
                bool reloading = gun != null && gun.isReloading;
                UnityEngine.UI.Image ringImg = reloading && hudAmmo != null && ReloadRing != null ? ReloadRing(hudAmmo) : null;
                float fill = reloading ? (ringImg != null ? Mathf.Clamp01(ringImg.fillAmount) : 0f)
                    : (gold ? 1f : shown);
                Color lit = gold ? OhColors.Gold
                    : Color.Lerp(StandverseCards.Sections.SteelBallRun.SbNailFx.Pip, OhColors.Gold, 0.45f * shown);
                hud.Show(vis && gun != null && gun.gameObject.activeInHierarchy)
                    .Pips(reloading ? 0 : now, max).Ring(fill).Tint(OhColors.A(lit, 0.95f))
                    .Pulse(gold && !reloading);
            }
            Horse(vis, shown, gold);
            HandRect(vis, shown, gold);
        }
        // the live barrel - falls back to the body when there is no gun
        internal Vector2 Fingertip(out Vector2 aim)
        {
            Gun g = data != null && data.weaponHandler != null ? data.weaponHandler.gun : null;
            Transform barrel = g != null ? g.shootPosition : null;
            aim = barrel != null ? (Vector2)barrel.forward : Vector2.right;
            if (aim.sqrMagnitude < 0.01f) aim = Vector2.right;
            aim.Normalize();
            return barrel != null ? (Vector2)barrel.position : (Vector2)transform.position;
        }
        // a NEW renderer (never the gun's own sprite): the rect hooked at
        // the fingertip
        void HandRect(bool vis, float shown, bool gold)
        {
            // Below gold the stage stays under RectStages, so the last stage only shows at full.
            // Example: shown 0.5 gives stage 3 of 6; below 1/6 the stage is 0 and the rect hides.
            int stage = gold ? RectStages : Mathf.Clamp(Mathf.FloorToInt(shown * RectStages), 0, RectStages - 1);
            if (!vis || stage <= 0)
            {
                if (rect != null) rect.enabled = false;
                if (rectGlow != null) rectGlow.enabled = false;
                return;
            }
            if (rect == null)
            {
                rectGlow = Fx.MakeSprite("SV_OhTkRectGlow", Util.Visuals.GlowSprite, OhColors.A(OhColors.Gold, 0.3f), 18);
                rect = Fx.MakeSprite("SV_OhTkRect", Fx.Sprite("oh_goldrect_b1", 0.5f, 0.5f) ?? Fx.RingSprite, Color.white, 19);
            }
            var stageSprite = Frame(RectFrames, "oh_goldrect_b", stage, 1) ?? Fx.Sprite("oh_goldrect", 0.5f, 0.5f);
            if (stageSprite != null && rect.sprite != stageSprite) rect.sprite = stageSprite;
            rect.enabled = true;
            rectGlow.enabled = gold;
            rectClock += Time.deltaTime;
            Vector2 hand = Fingertip(out Vector2 aim);
            float r = Players.Radius(player);
            // a soft ring around the hand. Gold = full power: bigger,
            // brighter, pulsing, with glitter off its ring
            float pulse = Mathf.Sin(rectClock * 6f);
            float rot = Mathf.Atan2(aim.y, aim.x) * Mathf.Rad2Deg;
            rect.transform.position = new Vector3(hand.x, hand.y, 0f);
            rect.transform.rotation = Quaternion.Euler(0f, 0f, gold ? rot : -rectClock * 50f);
            rect.transform.localScale = Vector3.one * (gold ? 2.3f : 1.7f + 0.5f * shown) * r * (gold ? 1f + 0.04f * pulse : 1f);
            rect.color = OhColors.A(Color.white, gold ? 0.85f + 0.1f * pulse : 0.45f + 0.4f * shown);
            if (!gold) return;
            rectGlow.transform.position = rect.transform.position;
            rectGlow.transform.localScale = Vector3.one * 3.2f * r;
            rectGlow.color = OhColors.A(OhColors.Gold, 0.3f + 0.1f * pulse);
            // glitter iff gold
            if (Random.value < Time.deltaTime * 14f)
            {
                float ang = Random.Range(0f, Mathf.PI * 2f);
                Vector2 o = new Vector2(Mathf.Cos(ang), Mathf.Sin(ang));
                Fx.Spark(hand + o * r * 1.1f, new Vector2(-o.y, o.x) * 4f, 0.1f, OhColors.A(OhColors.Gold, 0.85f), 0.3f, 17);
            }
        }

        // the running horse: 6 frames at 11 fps scaled by the run. It
        // appears while Horse Power is charging (not at gold - the Spinner
        // is that frame) and brightens as it charges.
        void Horse(bool vis, float shown, bool gold)
        {
            bool want = vis && !gold && shown > 0.03f;
            float dt = Time.deltaTime;
            horseAlpha = Mathf.MoveTowards(horseAlpha, want ? 0.3f + 0.55f * shown : 0f, dt * 3f);
            // The horse fades at 3 alpha per second, so it lingers briefly after charging stops.
            if (horseAlpha <= 0.01f || !vis) { if (horse != null) horse.enabled = false; return; }
            if (horse == null)
                horse = Fx.MakeSprite("SV_OhTkHorse", Fx.Sprite("oh_horse_0", 0.5f, 0.5f) ?? Util.Visuals.GlowSprite, Color.white, 4);
            // pace read from the body's motion, capped
            Vector2 pos = transform.position;
            Vector2 delta = pos - horseLastPos;
            horseLastPos = pos;
            float speed = dt > 0f ? delta.magnitude / dt : 0f;
            // Facing only flips on real horizontal motion, so a pure vertical move keeps the last
            // facing.
            if (Mathf.Abs(delta.x) > 0.01f) horseFacing = Mathf.Sign(delta.x);
            // Pace is held to 0.45..1.5 of the run speed, so a still player still trots slowly.
            float pace = Mathf.Clamp(speed / Mathf.Max(1f, RunVelocity), 0.45f, 1.5f);
            horseClock += dt * 11f * pace;
            int frame = Mathf.FloorToInt(horseClock) % HorseFrames;
            var frameSprite = Frame(HorseFrameSprites, "oh_horse_", frame, 0);
            if (frameSprite != null && horse.sprite != frameSprite) horse.sprite = frameSprite;
            float r = Players.Radius(player);
            // trotting bounce: a light vertical breath of the gait
            float bounce = Mathf.Abs(Mathf.Sin(horseClock * Mathf.PI / HorseFrames * 2f)) * 0.12f * r;
            Vector2 at = pos + new Vector2(-horseFacing * 1.15f * r, -0.25f * r + bounce);
            horse.enabled = true;
            horse.transform.position = new Vector3(at.x, at.y, 0f);
            float s = 3.6f * r;
            horse.transform.localScale = new Vector3(horseFacing * s, s, 1f); // faces the run
            horse.color = OhColors.A(Color.white, horseAlpha);
            // a golden wake mote now and then
            if (Random.value < dt * 10f * shown)
                Fx.Spark(at + new Vector2(-horseFacing * 0.9f * r, -0.6f * r), new Vector2(-horseFacing * 3f, 1f), 0.09f, OhColors.A(OhColors.Gold, 0.7f), 0.3f, 17);
        }

        // ---- the Act 4 climb (driver reads what this computes: local-only) ----
        float wallLeft;
        float lastRideAt = -10f;
        bool sentRide;
        bool wallOn;
        Vector2 rideNormal = Vector2.right;
        internal void RideTick(ref Vector2 velocity)
        {
            if (data == null || player == null) return;
            // Touching ground refills the wall time; air time since the last landing spends it.
            if (data.isGrounded) { wallLeft = WallSeconds; return; }
            // sinceJump below 0.2s blocks the ride so a jump off a wall is not pulled back onto
            // it.
            if (!Alive || wallLeft <= 0f || data.isStunned || data.sinceJump < 0.2f || data.input == null) return;
            // no wallride while a stand movement mode is active
            if (StandMove.ModeOf(player) != 0) return;
            Vector2 input = data.input.direction;
            // A stick press under 0.2 in length counts as no intent.
            if (input.sqrMagnitude < 0.04f) return;
            float r = Players.Radius(player);
            if (!StandMove.FindSurface(transform.position, r + 0.35f, true, out Vector2 normal, out float gap)) return;
            // intent must point into the surface
            if (Vector2.Dot(input.normalized, -normal) < 0.35f) return;
            // tangent: a wall climbs the press vertically; a ceiling levels
            // off into a run along it
            Vector2 tangent = normal.y > -0.7f
                ? (input.y < -0.5f ? Vector2.down : Vector2.up)
                : (Mathf.Abs(input.x) > 0.3f ? new Vector2(Mathf.Sign(input.x), 0f) : Vector2.zero);
            // Removing the normal part keeps the drive along the surface even when the found
            // normal is tilted.
            tangent -= normal * Vector2.Dot(tangent, normal);
            if (tangent.sqrMagnitude > 0.0001f) tangent.Normalize();
            float sp = data.stats != null ? Mathf.Clamp(data.stats.movementSpeed, 0.3f, 3f) : 1f;
            float run = RunVelocity * sp * Mathf.Clamp(OhCfg.TkWallSpeed.Value, 0.2f, 2f); // run speed x player speed x tunable
            // dt uses game time scale, so the upward lift shrinks to nothing when time is stopped.
            float dt = Time.fixedDeltaTime * Mathf.Max(0f, TimeHandler.timeScale);
            // a spring toward the surface holds the runner against it
            float slack = gap - r;
            // The spring pulls harder the further the body sits from the surface, clamped to
            // -6..8. Example: slack 0.1 gives 0.1 * 12 + 1.5 = 2.7 toward the wall.
            velocity = tangent * run - normal * Mathf.Clamp(slack * 12f + 1.5f, -6f, 8f) + Vector2.up * 20f * dt;
            // keep the doubled-gravity residue off the wall
            data.sinceGrounded = 0f;
            // Wall time drains in real fixed steps, so slowed time does not extend the ride.
            wallLeft -= Time.fixedDeltaTime;
            lastRideAt = Cutscene.Cine.Now;
            rideNormal = normal;
            OhLog.Once("tusk_wall", "Tusk Act 4 rode a wall for the first time (speed " + run.ToString("0.0") + ").");
        }
        // the wallride look, from the ledger: the stand's wallride clip
        // (re-checked every 0.25s), sparks along the wall
        Vector2 wallNormal = Vector2.right;
        void SendRideState()
        {
            // The 0.12s window keeps the ride shown across fixed steps that skip a tick; only
            // changes are sent.
            bool on = Alive && Cutscene.Cine.Now - lastRideAt < 0.12f;
            if (on == sentRide) return;
            sentRide = on;
            // The owner applies its own wall state directly, the same as peers get it by RPC.
            OhTkWall(player.playerID, on, rideNormal.x, rideNormal.y);
            if (Players.Networked) NetworkingManager.RPC_Others(typeof(OhTuskEffect), nameof(OhTkWall), player.playerID, on, rideNormal.x, rideNormal.y);
        }
        [UnboundRPC]
        public static void OhTkWall(int playerID, bool on, float nx, float ny)
        {
            var p = Players.ById(playerID);
            var t = p != null ? p.GetComponent<OhTuskEffect>() : null;
            if (t == null) return;
            t.wallOn = on;
            t.wallNormal = new Vector2(nx, ny).sqrMagnitude > 0.01f ? new Vector2(nx, ny).normalized : Vector2.right;
            t.nextWallClip = 0f;
            if (!on && StandSpirit.IsPlaying(p, "wallride")) StandSpirit.Of(p)?.Cancel();
            if (on && BodyVisibility.Visible(p))
            {
                float r = Players.Radius(p);
                StandFx.Dust((Vector2)p.transform.position - t.wallNormal * r, t.wallNormal, 1f, OhColors.Gold);
            }
        }
        float nextWallClip, nextSpark;
        void WallVisual()
        {
            if (!wallOn || player == null || data == null || data.dead) return;
            var spirit = StandSpirit.Of(player);
            if (spirit != null) spirit.SetWall(wallNormal);
            if (Cutscene.Cine.Now >= nextWallClip)
            {
                nextWallClip = Cutscene.Cine.Now + 0.25f;
                if (!StandSpirit.IsPlaying(player, "wallride")) StandSpirit.Play(player, "wallride", 2f, default(Vector2), null);
            }
            if (Cutscene.Cine.Now < nextSpark || !BodyVisibility.Visible(player)) return;
            nextSpark = Cutscene.Cine.Now + 0.12f;
            Vector2 pos = transform.position, d = pos - lastSparkPos;
            lastSparkPos = pos;
            if (d.sqrMagnitude < 0.0004f) return;
            Fx.Sparks(pos - wallNormal * Players.Radius(player), -d.normalized + wallNormal * 0.6f, 50f, 2, 2f, 5f, OhColors.A(OhColors.Gold, 0.7f), 0.18f, 0.08f);
        }
        Vector2 lastSparkPos;
        // ---- visual (any client) ----
        [UnboundRPC]
        public static void OhTkPierce(int targetID, float x, float y)
        {
            Vector2 at = new Vector2(x, y);
            StandverseCards.Sections.SteelBallRun.SbNailFx.Impact(at, 4);
            Fx.Ring(at, 0.2f, 2.6f, OhColors.A(StandverseCards.Sections.SteelBallRun.SbNailFx.Edge, 0.75f), 0.25f);
            Fx.Sparks(at, Vector2.up, 360f, 10, 6f, 14f, OhColors.A(OhColors.Gold, 0.85f), 0.3f, 0.12f);
            Sfx.Play("oh_nail", 1f, 0.9f, 0f);
        }
    }
}
