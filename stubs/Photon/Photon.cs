// Stand-in for Photon PUN (networking): one machine, offline room, master client; views found by id, RPCs run here.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; } = true;
        public static bool InRoom => true;
        public static bool IsMasterClient => true;

        /// <summary>Prefabs by name for Instantiate (the game registers e.g. its bullet); an unknown name gives an empty object.</summary>
        public static Dictionary<string, GameObject> Prefabs { get; } = new Dictionary<string, GameObject>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            GameObject go;
            if (Prefabs.TryGetValue(prefabName, out var prefab) && prefab != null) go = UnityEngine.Object.Instantiate(prefab, position, rotation);
            else
            {
                go = new GameObject(prefabName);
                go.transform.position = position;
                go.transform.rotation = rotation;
            }
            var view = go.GetComponent<PhotonView>() ?? go.AddComponent<PhotonView>();
            view.InstantiationData = data;
            return go;
        }
    }

    public class PhotonView : MonoBehaviour
    {
        private static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        private static int lastId;
        private int viewId;

        public int ViewID
        {
            get { if (viewId == 0) ViewID = ++lastId; return viewId; }
            set { if (viewId != 0) views.Remove(viewId); viewId = value; if (value != 0) views[value] = this; }
        }
        public bool IsMine => true;
        public object[] InstantiationData { get; set; }

        protected virtual void Awake() { _ = ViewID; }
        protected virtual void OnDestroy() { if (viewId != 0 && views.TryGetValue(viewId, out var v) && v == this) views.Remove(viewId); }

        public static PhotonView Find(int viewID) => views.TryGetValue(viewID, out var v) && v != null ? v : null;

        /// <summary>Runs the [PunRPC] method of that name on every component of this object, here; no one else is connected.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            if (target == RpcTarget.Others || target == RpcTarget.OthersBuffered) return;
            foreach (var c in GetComponents<MonoBehaviour>())
                foreach (var m in c.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                    if (m.Name == methodName && m.IsDefined(typeof(PunRPC), true) && m.GetParameters().Length == (parameters?.Length ?? 0))
                        m.Invoke(m.IsStatic ? null : c, parameters);
        }
    }
}
