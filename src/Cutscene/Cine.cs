using System;
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using InControl;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnboundLib;
using UnboundLib.Networking;

namespace StandverseCards.Cutscene {
    /// <summary>
    /// The shared cutscene kit: a card claims a moment, a short authored cast plays, and the card resolves after.
    /// One runtime for every mod, inert until a card asks for it. An outcome is a value the card reads after.
    /// </summary>
    internal static class Cine {

        /// <summary>
        /// Full and Quick pick the cut of one play; the Mode constants are the player's preference
        /// and must stay in the same 0..2 order the clamp below relies on.
        /// </summary>
        internal const int Full = 0, Quick = 1;
        internal const int ModeFull = 0, ModeShort = 1, ModeOff = 2;

        // This assembly, and the namespace the cutscene code is actually loaded under. Read the assembly rather than assume
        // a fixed layout: the cinematic data class sits in the same namespace.
        internal static readonly string ModName = typeof(Cine).Assembly.GetName().Name;
        internal static readonly string Ns = typeof(Cine).Namespace;
        /// <summary>
        /// Strips a trailing ".Cutscene", so "A.B.Cutscene" gives "A.B"; any other namespace is
        /// used unchanged.
        /// </summary>
        internal static readonly string Root = Ns.EndsWith(".Cutscene") ? Ns.Substring(0, Ns.Length - ".Cutscene".Length) : Ns;

        private static ManualLogSource log;
        /// <summary>
        /// Created on first use, so a log line written before Init still has a source.
        /// </summary>
        internal static ManualLogSource Log => log = log ?? BepInEx.Logging.Logger.CreateLogSource("Cutscene " + ModName);

        internal static string ModKey = "?";

        /// <summary>
        /// Keys already logged; Once and Warn print each key a single time for the life of the
        /// process, so a per-frame failure cannot flood the log.
        /// </summary>
        private static readonly HashSet<string> Logged = new HashSet<string>();

        private static string[] ids = new string[0];
        private static Func<string, string> jsonOf;
        private static readonly Dictionary<string, CineDoc> Docs = new Dictionary<string, CineDoc>();
        private static readonly Dictionary<string, CineHooks> HooksById = new Dictionary<string, CineHooks>();
        private static CineHooks defaultHooks;
        internal static readonly Dictionary<string, CineProvider> Providers = new Dictionary<string, CineProvider>();

        internal static event Action<CineRun, string> OnEvent;

        internal static CineDriver Driver;
        private static bool inited;

        internal static void Init(BaseUnityPlugin plugin, string modKey) {
            // A second Init, even with another modKey, is ignored; the first key and driver stay.
            if (inited)
                return;
            inited = true;
            ModKey = modKey ?? "?";

            try {
                // The cinematic data class is generated into this mod with the same Ids/Json shape in every copy.
                var data = typeof(Cine).Assembly.GetType(Ns + ".CineData");
                if (data != null) {
                    // With no Ids field the list stays empty, so Has and Doc return false and null
                    // for every id and the kit does nothing.
                    ids = data.GetField("Ids", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(null) as string[] ?? new string[0];
                    var json = data.GetMethod("Json", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic, null, new[] { typeof(string) }, null);
                    if (json != null)
                        jsonOf = (id) => json.Invoke(null, new object[] { id }) as string;
                }
                // One driver object per assembly, named after it, kept across scene loads so runs
                // keep ticking through a map change.
                var go = new GameObject("DalvovikCine_" + ModName);
                UnityEngine.Object.DontDestroyOnLoad(go);
                Driver = go.AddComponent<CineDriver>();
                CineHostLink.Connect();
                CineHostLink.Register(ModName, ids.Length);
                Log.LogInfo(string.Format("[CINE] {0}: cutscene kit ready ({1} cinematics, host {2}).", ModName, ids.Length, CineHostLink.HostMod));
            } catch (Exception e) {
                // If anything throws here, Driver may stay null and nothing is registered, but
                // Init is already marked done and will not retry.
                Log.LogWarning(string.Format("[CINE] {0}: init failed, cinematics stay off: {1}", ModName, e));
            }
        }

        /// <summary>Install this card's hooks for one cinematic by id. Pass null for <paramref name="id"/> to set the card default.</summary>
        internal static void SetHooks(string id, CineHooks hooks) {
            // A null id stores the hooks as the default for every cinematic without its own.
            if (id != null)
                HooksById[id] = hooks;
            else
                defaultHooks = hooks;
            // Hooks that override Freeze get the freeze patch installed now rather than at the first freeze.
            try {
                var freeze = hooks?.GetType().GetMethod(nameof(CineHooks.Freeze), BindingFlags.NonPublic | BindingFlags.Instance);
                // Only a subclass that declares its own Freeze triggers the patch; the base
                // default never does.
                if (freeze != null && freeze.DeclaringType != typeof(CineHooks))
                    CineFreeze.EnsurePatched();
            } catch (Exception e) {
                Log.LogWarning("[CINE] freeze: early patch failed (it patches at the first freeze): " + e.Message);
            }
        }

        /// <summary>What to put between the rule lines for one beat kind: make(beat, host) returns the object, tick animates it. Register once at init.</summary>
        internal static void RegisterProvider(string kind, Func<string, Transform, GameObject> make, Action<GameObject, float, float> tick = null) {
            // An empty kind or a missing make is ignored silently; a later call with the same kind
            // replaces the earlier provider.
            if (string.IsNullOrEmpty(kind) || make == null)
                return;
            Providers[kind] = new CineProvider { Make = make, Tick = tick };
        }

        /// <summary>Whether this mod ships that cinematic, without going through the network. Cheap enough to ask often.</summary>
        internal static bool Has(string id) => Doc(id) != null;

        /// <summary>The cinematic's parsed text, null if this mod doesn't ship it. Cached.</summary>
        internal static CineDoc Doc(string id) {
            if (id == null)
                return null;
            if (Docs.TryGetValue(id, out var cached))
                return cached;
            CineDoc doc = null;
            try {
                string json = jsonOf?.Invoke(id);
                if (json != null)
                    doc = CineDoc.Load(json);
            } catch (Exception e) {
                Warn("doc:" + id, "[CINE] " + ModName + ": cinematic '" + id + "' failed to load: " + e.Message);
            }
            // A failed or absent doc is cached as null too, so a missing id is looked up and
            // warned about once, not on every call.
            return Docs[id] = doc;
        }

        internal static bool Held => CineHostLink.Held;

        /// <summary>The frame time a piece should animate by: zero while held.</summary>
        internal static float Dt(float dt) => Held ? 0f : dt;

        internal static bool Frozen => CineFreeze.Active;

        /// <summary>What a card's own code reads as "time": game time less the offset the host link keeps.</summary>
        internal static float Now => Time.time - CineHostLink.Get(48);

        // ------------------------------------------------------------------ the switchboard

        internal static bool Playing => CineHostLink.Get(2) > 0.5f;
        internal static bool SuppressFlashes => CineHostLink.Get(10) > 0.5f;
        /// <summary>The resolved player preference: full, short, or off. Clamped so a stale slot can't pick a nonexistent mode.</summary>
        internal static int Mode => Mathf.Clamp((int)CineHostLink.Get(3), ModeFull, ModeOff);

        /// <summary>Whether this player has the long cast available to play.</summary>
        internal static bool CanPlayLong(Player caster) => caster != null && CineHostLink.Long(caster.playerID, false);

        /// <summary>
        /// Pulse the running cinematic's named trigger: the run this caster plays. Returns the pulse's value, 0 when it didn't
        /// fire.
        /// </summary>
        internal static float Signal(int casterID, string name) {
            for (int i = 0; i < Runs.Count; i++) {
                var r = Runs[i];
                // Only the first matching live run in list order gets the pulse; later runs for
                // the same caster are skipped.
                if (r.CasterID == casterID && !r.Ended && r.TrySignal(name, out float v))
                    return v;
            }
            return 0f;
        }

        /// <summary>The run this caster plays, or null. What a client reads to reflect the host's answer, never to decide anything.</summary>
        internal static CineRun RunOf(int casterID) {
            // Walks backwards so the newest live run of this caster wins.
            for (int i = Runs.Count - 1; i >= 0; i--)
                if (Runs[i].CasterID == casterID && !Runs[i].Ended)
                    return Runs[i];
            return null;
        }

        // One sequence counter per caster instead of a static across everyone. The pair is what names a play.
        private static readonly Dictionary<int, int> SeqByCaster = new Dictionary<int, int>();
        internal static int NextSeq(int casterID) {
            SeqByCaster.TryGetValue(casterID, out int n);
            // The first play of a caster gets 1, so 0 never names a play.
            return SeqByCaster[casterID] = n + 1;
        }
        // Advance this caster's counter to a sequence that arrived from the network, so the next local play can't reuse one.
        private static void NoteSeq(int casterID, int seq) {
            SeqByCaster.TryGetValue(casterID, out int n);
            // Only moves forward; an older sequence arriving late leaves the counter alone.
            if (seq > n)
                SeqByCaster[casterID] = seq;
        }

        internal static readonly List<CineRun> Runs = new List<CineRun>();

        /// <summary>
        /// Run the caster's play locally and pass it on.
        /// </summary>
        internal static CineRun Start(Player caster, Player target, string id,
                int cut = Full, int variant = 0,
                Vector2? a = null, Vector2? b = null, string extra = null, CineHooks hooks = null,
                float hold = -1f, int flip = 0) {
            if (caster == null || Doc(id) == null)
                return null;
            int seq = NextSeq(caster.playerID);
            // One seed for the whole network: the draw's scatter must be the same shape on every screen.
            int seed = UnityEngine.Random.Range(1, int.MaxValue);
            int targetID = target != null ? target.playerID : -1;
            // Flags for what was asked, so a play that names either a fixed point or a facing is replayed the same everywhere.
            int flags = (a.HasValue ? 1 : 0) | (b.HasValue ? 2 : 0)
                      | (flip > 0 ? 4 : flip < 0 ? 8 : 0);
            var pa = a ?? Vector2.zero;
            var pb = b ?? Vector2.zero;
            // Capped at 200 characters before both the local play and the RPC, so every seat sees
            // the same text.
            if (extra != null && extra.Length > 200)
                extra = extra.Substring(0, 200);

            // The local run starts before the RPC is sent, so the caster's screen never waits on
            // the network.
            var run = Play(caster.playerID, targetID, seq, id, cut, variant, seed, hold, pa.x, pa.y, pb.x, pb.y, flags, extra ?? "", hooks);
            if (Networked)
                NetworkingManager.RPC_Others(typeof(CineNet), nameof(CineNet.RPCA_DalvovikCine),
                    caster.playerID, targetID, seq, id, cut, variant, seed, hold, pa.x, pa.y, pb.x, pb.y, flags, extra ?? "");
            return run;
        }

        /// <summary>
        /// Re-run a cinematic we received from the network. Same seed so the draw matches everywhere.
        /// </summary>
        internal static CineRun PlayLocal(int casterID, int targetID, int seq, string id,
                int cut = Full, int variant = 0, int seed = 1, float hold = -1f,
                Vector2? a = null, Vector2? b = null, string extra = null, CineHooks hooks = null, int flip = 0) {
            int flags = (a.HasValue ? 1 : 0) | (b.HasValue ? 2 : 0) | (flip > 0 ? 4 : flip < 0 ? 8 : 0);
            var pa = a ?? Vector2.zero;
            var pb = b ?? Vector2.zero;
            return Play(casterID, targetID, seq, id, cut, variant, seed, hold, pa.x, pa.y, pb.x, pb.y, flags, extra ?? "", hooks);
        }

        /// <summary>The one place a cinematic's flags turn back into its options, so a seat that replays it gets exactly what the caster had.</summary>
        internal static CineRun Play(int casterID, int targetID, int seq, string id, int cut, int variant, int seed, float hold,
                                     float x0, float y0, float x1, float y1, int flags, string extra, CineHooks hooks) {
            try {
                // Noted even if the play is then dropped, so a local play can never reuse a
                // sequence already seen for this caster.
                NoteSeq(casterID, seq);
                // A repeat of the same caster, sequence and id returns the existing run instead of
                // starting a second one.
                for (int i = 0; i < Runs.Count; i++)
                    if (Runs[i].CasterID == casterID && Runs[i].Seq == seq && Runs[i].Id == id)
                        return Runs[i];
                var doc = Doc(id);
                if (doc == null) {
                    Warn("missing:" + id, "[CINE] " + ModName + ": no cinematic '" + id + "' in this mod.");
                    return null;
                }
                // A Quick request on a doc with no quick cut falls back to Full on every seat
                // alike.
                if (cut == Quick && !doc.HasQuick)
                    cut = Full;
                var caster = PlayerById(casterID);
                // An unknown caster id, or any negative id, starts nothing; a missing target only
                // leaves the target null.
                if (caster == null)
                    return null;
                if (hooks == null)
                    HooksById.TryGetValue(id, out hooks);
                hooks = hooks ?? defaultHooks;
                // Explicit hooks win, then those set for the id, then the card default, then the default CineHooks.
                var run = new CineRun(doc, caster, PlayerById(targetID), targetID, seq, cut, variant, seed, hold, x0, y0, x1, y1, flags, extra, hooks ?? new CineHooks());
                Runs.Add(run);
                run.Begin();
                return run;
            } catch (Exception e) {
                Warn("play:" + id, string.Format("[CINE] {0}: '{1}' couldn't start: {2}", ModName, id, e));
                return null;
            }
        }

        /// <summary>End everything a player is running. When their card leaves play, its pose must not outlive it.</summary>
        internal static void AbortFor(Player p) {
            if (p == null)
                return;
            for (int i = Runs.Count - 1; i >= 0; i--)
                if (i < Runs.Count && Runs[i].Caster == p)
                    Runs[i].Abort("card removed");
        }

        internal static void Abort(CineRun run, string reason = "aborted") {
            if (run == null || run.Ended)
                return;
            run.Abort(reason);
            // Aborted locally first, then told to others; a run already ended sends nothing.
            if (Networked)
                NetworkingManager.RPC_Others(typeof(CineNet), nameof(CineNet.RPCA_DalvovikCineAbort), run.CasterID, run.Seq, reason ?? "");
        }

        internal static void AbortAll(string reason) {
            for (int i = Runs.Count - 1; i >= 0; i--)
                if (i < Runs.Count)
                    Runs[i].Abort(reason);
        }

        internal static CineRun Find(int casterID, int seq) {
            // Newest first, by caster and sequence only, not by id.
            for (int i = Runs.Count - 1; i >= 0; i--)
                if (Runs[i].CasterID == casterID && Runs[i].Seq == seq)
                    return Runs[i];
            return null;
        }

        internal static void Fire(CineRun run, string name) {
            // A throwing subscriber is logged once and does not stop the run.
            try { OnEvent?.Invoke(run, name); }
            catch (Exception e) { Warn("onevent", string.Format("[CINE] {0}: an OnEvent handler threw: {1}", ModName, e)); }
        }

        /// <summary>
        /// Offline mode or not being in a room keeps every send local.
        /// </summary>
        internal static bool Networked => !PhotonNetwork.OfflineMode && PhotonNetwork.InRoom;

        /// <summary>Whether this player is the one asking, not a seat that received it. The authority for what is this screen's to show.</summary>
        internal static bool IsLocal(Player p) => p != null && p.data != null && (p.data.view == null || p.data.view.IsMine);

        internal static Player PlayerById(int id) {
            if (id < 0 || PlayerManager.instance == null)
                return null;
            var list = PlayerManager.instance.players;
            for (int i = 0; i < list.Count; i++)
                if (list[i] != null && list[i].playerID == id)
                    return list[i];
            return null;
        }

        internal static void Once(string key, string line) { if (Logged.Add(key)) Log.LogInfo(line); }
        internal static void Warn(string key, string line) { if (Logged.Add("w:" + key)) Log.LogWarning(line); }
    }

    /// <summary>A provider supplies a rule's center object: make builds it, tick (optional) animates it, both on the scaled rule-space stage.</summary>
    internal sealed class CineProvider {
        internal Func<string, Transform, GameObject> Make;
        internal Action<GameObject, float, float> Tick;
    }

    internal static class CineNet {
        [UnboundRPC]
        public static void RPCA_DalvovikCine(int casterID, int targetID, int seq, string id, int cut, int variant, int seed, float hold,
                                        float x0, float y0, float x1, float y1, int flags, string extra) {
            // Passes null hooks, so a receiver uses the hooks set for the id on its own side.
            Cine.Play(casterID, targetID, seq, id, cut, variant, seed, hold, x0, y0, x1, y1, flags, extra ?? "", null);
        }

        [UnboundRPC]
        public static void RPCA_DalvovikCineMash(int casterID, int seq, int fromID, int count) {
            var run = Cine.Find(casterID, seq);
            // A mash for a run already gone or not yet started is dropped.
            if (run != null)
                run.OnMash(fromID, count);
        }

        [UnboundRPC]
        public static void RPCA_DalvovikCineResolve(int casterID, int seq, int outcome, float margin, string extra) {
            var run = Cine.Find(casterID, seq);
            if (run != null)
                run.OnResolve(outcome, margin, extra, local: false);
        }

        [UnboundRPC]
        public static void RPCA_DalvovikCineAbort(int casterID, int seq, string reason) {
            var run = Cine.Find(casterID, seq);
            if (run != null)
                run.Abort(string.IsNullOrEmpty(reason) ? "owner abort" : reason);
        }

        internal static void SendMash(CineRun run, int fromID, int count) {
            // The sender's own run gets the count first, so it never waits on the network.
            run.OnMash(fromID, count);
            if (Cine.Networked)
                NetworkingManager.RPC_Others(typeof(CineNet), nameof(RPCA_DalvovikCineMash), run.CasterID, run.Seq, fromID, count);
        }

        internal static void SendResolve(CineRun run, int outcome, float margin, string extra) {
            // local true marks this seat as the one that decided; others then get the same
            // outcome.
            run.OnResolve(outcome, margin, extra, local: true);
            if (Cine.Networked)
                NetworkingManager.RPC_Others(typeof(CineNet), nameof(RPCA_DalvovikCineResolve), run.CasterID, run.Seq, outcome, margin, extra ?? "");
        }
    }

    /// <summary>
    /// Ticks every run once per frame. LateUpdate runs after every Update, so a cinematic's frame overwrites whatever a card
    /// wrote before. It watches the round epoch too: when it changes, every run is ended before it can resolve against a
    /// round that is over.
    /// </summary>
    internal sealed class CineDriver : MonoBehaviour {
        private float lastEpoch = -1f;

        private void LateUpdate() {
            CineFreeze.Tick();
            // Slot 11 is read as the round epoch; the first reading is only stored, so starting up
            // never aborts.
            float epoch = CineHostLink.Get(11);
            if (lastEpoch < 0f)
                lastEpoch = epoch;
            if (epoch != lastEpoch) {
                lastEpoch = epoch;
                Cine.AbortAll("round end");
            }
            if (Cine.Runs.Count == 0)
                return;
            // What the cinematics animate by: real time, so the frame's own stillness never clocks it.
            float realDt = Time.unscaledDeltaTime;
            // Offline with the game's time stopped, the runs get no real time and are told to fall back on their own timing.
            bool fallbackTime = !Cine.Networked && TimeHandler.timeScale < 0.01f;
            for (int i = 0; i < Cine.Runs.Count; i++)
                Cine.Runs[i].Tick(fallbackTime ? 0f : realDt, fallbackTime);
            // Ended runs are removed after all have ticked and backwards, so removal never skips a
            // run.
            for (int i = Cine.Runs.Count - 1; i >= 0; i--)
                if (Cine.Runs[i].Ended)
                    Cine.Runs.RemoveAt(i);
        }

        private void OnDestroy() => Cine.AbortAll("driver destroyed");

        internal readonly CineAudio Audio = new CineAudio();

    }
}
