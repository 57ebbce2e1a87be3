// Stand-in for Photon PUN (networking): one machine, offline room, master client; views found by id.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Photon.Pun
{
    public static class PhotonNetwork
    {
        public static bool OfflineMode { get; set; } = true;
        public static bool InRoom => true;
        public static bool IsMasterClient => true;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            // PUN loads the prefab named here from Resources. Here the result is an empty object
            // whose only component is a PhotonView, and group and data are ignored.
            var go = new GameObject(prefabName);
            go.transform.position = position;
            go.transform.rotation = rotation;
            go.AddComponent<PhotonView>();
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

        protected virtual void Awake() { _ = ViewID; }
        protected virtual void OnDestroy() { if (viewId != 0 && views.TryGetValue(viewId, out var v) && v == this) views.Remove(viewId); }

        public static PhotonView Find(int viewID) => views.TryGetValue(viewID, out var v) && v != null ? v : null;
    }
}
