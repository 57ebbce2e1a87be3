using System.Collections.Generic;
using UnityEngine;
using UnboundLib;
using UnboundLib.GameModes;
using UnboundLib.Networking;
using StandverseCards.Cutscene;
using StandverseCards.Core;
using StandverseCards.Util;

namespace StandverseCards.Sections.JoJolands
{
    // ----------------------------------------------------------------
    // "THE MATTEKUDASAI": block an attack and the stand pins the
    // nearest enemy — far away it WIRES toward them and drags the user in;
    // close up a FAKE WALL forms across the gap until it crumbles.
    // ----------------------------------------------------------------
    public class JdMattekudasaiEffect : BlockTechnique
    {
        /// <summary>
        /// Every live Mattekudasai component, for reset.
        /// </summary>
        internal static readonly List<JdMattekudasaiEffect> All = new List<JdMattekudasaiEffect>();
        // How many drags are currently running.
        internal static int Dashing;

        protected override void Awake()
        {
            base.Awake();
            All.Add(this);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            All.Remove(this);
            StopDash();
        }

        // A disabled body ends its drag.
        private void OnDisable() { StopDash(); }

        // Resets the cooldown and ends any running drag.
        internal static void RearmAll()
        {
            foreach (var m in All)
            {
                if (m == null) continue;
                m.readyAt = 0f;
                m.StopDash();
            }
        }

        /// <summary>
        /// Only a running drag decrements the counter, so repeated calls after the drag has ended
        /// do not miscount.
        /// </summary>
        private void StopDash() { if (dashTarget >= 0) Dashing = Mathf.Max(0, Dashing - 1); dashTarget = -1; dashUntil = 0f; }

        private float readyAt;
        private int dashTarget = -1;
        private float dashUntil;

        protected override void OnBlock()
        {
            if (!IsLocal || !Alive || Cine.Now < readyAt) return;
            if (StandRules.Evolved(player, "THE MATTEKUDASAI")) return;
            if (TimeStop.IsFrozen(player)) return;
            // Only enemies within 70 units qualify; with none, nothing happens and no cooldown is
            // spent.
            Player target = JdAim.Nearest(player, (Vector2)transform.position, 70f);
            if (target == null) return;
            readyAt = Cine.Now + Mathf.Clamp(JdCfg.MkCooldown.Value, 0.5f, 7f);
            Vector2 me = (Vector2)transform.position;
            Vector2 foe = (Vector2)target.transform.position;
            float dist = Vector2.Distance(me, foe);
            if (dist > Mathf.Clamp(JdCfg.MkWireBeyond.Value, 3f, 40f))
            {
                float speed = Mathf.Clamp(JdCfg.MkWireSpeed.Value, 10f, 80f);
                // Time to cover the gap less the 2.5-unit stop distance: 22.5 units at speed 30
                // gives 0.75 s, clamped between 0.1 s and the configured cap.
                float seconds = Mathf.Clamp((dist - 2.5f) / speed, 0.1f, Mathf.Clamp(JdCfg.MkWireSeconds.Value, 0.1f, 1.5f));
                // Re-targeting while a drag is already running does not count it twice.
                if (dashTarget < 0) Dashing++;
                dashTarget = target.playerID;
                dashUntil = Cine.Now + seconds;
                JdMkWire(player.playerID, target.playerID, seconds);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(JdMattekudasaiEffect), nameof(JdMkWire), player.playerID, target.playerID, seconds);
                JdLog.Once("mk_wire", "THE MATTEKUDASAI: became a wire and yanked its user for the first time.");
            }
            else
            {
                Vector2 mid = (me + foe) * 0.5f;
                Vector2 along = (foe - me).sqrMagnitude > 0.01f ? (foe - me).normalized : Vector2.right;
                Vector2 up = new Vector2(-along.y, along.x);
                // The wall's normal is flipped to point upward, so its ends are ordered bottom to
                // top whichever side the foe is on.
                if (up.y < 0f) up = -up;
                float half = Mathf.Clamp(JdCfg.MkWallHeight.Value, 1f, 10f) * 0.5f;
                // A wall of height h stands across the midpoint, from h/2 below to h/2 above.
                Vector2 a = mid - up * half, b = mid + up * half;
                float life = Mathf.Clamp(JdCfg.MkWallSeconds.Value, 0.2f, 4f);
                JdMkWall(player.playerID, a.x, a.y, b.x, b.y, life);
                if (Players.Networked) NetworkingManager.RPC_Others(typeof(JdMattekudasaiEffect), nameof(JdMkWall), player.playerID, a.x, a.y, b.x, b.y, life);
                JdLog.Once("mk_wall", "THE MATTEKUDASAI: became a fake wall for the first time.");
            }
        }

        // ---- the reel: steers the user's velocity toward the pinned target until
        //      the drag times out, the target is gone, or the user is close enough.
        internal bool Dash(ref Vector2 velocity)
        {
            if (dashTarget < 0) return false;
            Player t = Players.ById(dashTarget);
            if (t == null || t.data == null || t.data.dead || Cine.Now >= dashUntil || !Alive)
            { velocity *= 0.4f; StopDash(); return false; }       // target is gone — end the drag where it is
            Vector2 to = (Vector2)t.transform.position - (Vector2)transform.position;
            // 2.5 units is the same stop distance used to time the drag.
            if (to.magnitude <= 2.5f)
            { velocity *= 0.4f; StopDash(); return false; }        // close enough - hand control back, end it where it is
            float speed = Mathf.Clamp(JdCfg.MkWireSpeed.Value, 10f, 80f);
            // Overwrites velocity each physics step; the small upward term offsets gravity so the
            // path stays straight.
            velocity = to.normalized * speed + Vector2.up * 20f * Time.fixedDeltaTime;
            if (data != null) data.sinceGrounded = 0f;     // no "grounded" jump out of the drag
            return true;
        }

        // The stand reels the user in with the casting pose and a wire snap.
        [UnboundRPC]
        public static void JdMkWire(int ownerID, int targetID, float seconds)
        {
            Player owner = Players.ById(ownerID);
            Player target = Players.ById(targetID);
            if (owner == null || target == null) return;
            StandSpirit.Play(owner, "wire", seconds + 0.2f, (Vector2)target.transform.position - (Vector2)owner.transform.position, target);
            var go = new GameObject("SV_JdWire");
            go.AddComponent<JdWireFx>().Begin(owner, target, seconds);
            Sfx.Play("jd_wire", 0.8f);
        }

        // Runs on every client.
        [UnboundRPC]
        public static void JdMkWall(int ownerID, float ax, float ay, float bx, float by, float seconds)
        {
            Player owner = Players.ById(ownerID);
            if (owner == null) return;
            Vector2 a = new Vector2(ax, ay), b = new Vector2(bx, by);
            StandSpirit.PlayAt(owner, "wall", seconds + 0.2f, (a + b) * 0.5f);
            var go = new GameObject("SV_JdFakeWall");
            go.AddComponent<JdFakeWall>().Begin(owner, a, b, seconds);
            Sfx.Play("jd_wall", 0.85f);
        }
    }

    // The wire: a filament from the stand to the target; it only shows the string.
    public class JdWireFx : MonoBehaviour
    {
        private Player owner;
        private Player target;
        private float until;
        private float age;

        /// <summary>
        /// The wire outlives the drag by 0.12 s so the snap stays visible at the end.
        /// </summary>
        internal void Begin(Player o, Player t, float seconds) { owner = o; target = t; until = Cine.Now + seconds + 0.12f; }

        private void Update()
        {
            age += Time.deltaTime;
            if (owner == null || target == null || Cine.Now >= until || owner.data == null || owner.data.dead)
            { Destroy(gameObject); return; }
            Vector2 from = StandSpirit.FrontOf(owner);
            Vector2 to = (Vector2)target.transform.position;
            // The string reaches full length over 0.08 s, and only then sparks at the target.
            float extend = Mathf.Clamp01(age / 0.08f);
            Fx.Beam(from, Vector2.Lerp(from, to, extend), 0.07f, JdColors.A(new Color(0.78f, 0.8f, 0.84f), 0.95f), 0.03f);
            if (extend >= 1f) Fx.Spark(to, Vector2.zero, 0.18f, JdColors.A(JdColors.Lime, 0.9f), 0.05f, 19);
        }
    }
}
